/*
 * Keeps a session with the Belnotia backend and offers signed requests, server time and gift
 * messages to the rest of the game. Awake fills Settings from a bundled JSON config, with a
 * platform-specific section overriding it. Start then runs GetSessionId, which first loops
 * GetSettings until the remote services XML has been merged into Settings. After that it logs in,
 * or registers when no user id is stored, and keeps the session key. ReadyState is derived from
 * those results plus network reachability, and NeverReady is sticky once a fatal error is seen.
 * CheckErrors classifies every response and can reset the session, which restarts GetSessionId, so
 * callers wait on ReadyState and retry when told to.
 */
using Assets.Scripts.Common;
using Assets.Scripts.Language;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using UnityEngine;

namespace Common.Belnotia
{
	public class BelnotiaServices : SingletonMonoBehaviour<BelnotiaServices>
	{
		/// <summary>
		/// Values 0 to 2 are produced locally by CheckErrors; the rest are codes parsed from the
		/// server's errorCode field.
		/// </summary>
		public enum ErrorType
		{
			NoError = 0,
			ErrorUnknown = 1,
			ErrorWaitForBelnotiaReady = 2,
			ErrorUnknownApplication = 100,
			ErrorWrongLoginCredentials = 1001,
			ErrorUserExist = 1002,
			ErrorUserNotExist = 1003,
			ErrorUserDefended = 1004,
			ErrorInvalidSessionKey = 1005
		}

		public enum State
		{
			Ready,
			NotReady,
			NeverReady
		}

		public delegate void OnTimeGottenDelegate(DateTimeOffset time);

		/// <summary>
		/// Retry intervals in seconds, passed to WaitForSeconds.
		/// </summary>
		public const int ShortRequestRepeatTimer = 5;

		public const int RequestRepeatTimer = 30;

		public const int LongRequestRepeatTimer = 90;

		/// <summary>
		/// Bundled JSON whose top-level fields seed Settings; a "platformSpecific" object holds
		/// per-build overrides keyed by build type name.
		/// </summary>
		public TextAsset JsomConfig;

		public static OnTimeGottenDelegate OnTimeGotten = delegate
		{
		};

		private State _readyState = State.NotReady;

		/// <summary>
		/// Recomputed on every read: NeverReady never changes here, NotReady becomes Ready once
		/// settings, a session id and a network connection all exist, and Ready falls back to
		/// NotReady when any of them is lost.
		/// </summary>
		public State ReadyState
		{
			get
			{
				if (_readyState == State.NeverReady)
				{
					return _readyState;
				}
				if (_readyState != State.Ready)
				{
					bool signedIn = SettingsGotten && !string.IsNullOrEmpty(SessionId);
					bool online = Application.internetReachability != NetworkReachability.NotReachable;
					if (signedIn && online)
					{
						_readyState = State.Ready;
					}
				}
				else if (!SettingsGotten || string.IsNullOrEmpty(SessionId) || Application.internetReachability == NetworkReachability.NotReachable)
				{
					_readyState = State.NotReady;
				}
				return _readyState;
			}
			private set
			{
				_readyState = value;
			}
		}

		private string SessionId
		{
			get;
			set;
		}

		private bool SettingsGotten
		{
			get;
			set;
		}

		/// <summary>
		/// String configuration merged from the JSON asset and then the services XML; later sources
		/// overwrite earlier keys, and lookups of a missing key throw.
		/// </summary>
		public Dictionary<string, string> Settings
		{
			get;
			private set;
		}

		protected override void Awake()
		{
			// Created before anything else so Configure has a dictionary to write into.
			Settings = new Dictionary<string, string>();
			base.Awake();
			if (JsomConfig)
			{
				OnePF.JSON json = new OnePF.JSON(JsomConfig.text);
				Configure(json);
				OnePF.JSON platformSpecific = json.ToJSON("platformSpecific");
				// For example, when CurrentType's name matches a key inside platformSpecific, that
				// object's fields replace the general values of the same name.
				string key = SingletonMonoBehaviour<BuildVersions>.Instance.CurrentType.ToString();
				if (platformSpecific.fields.ContainsKey(key))
				{
					Configure(platformSpecific.ToJSON(key));
				}
			}
		}

		private void Configure(OnePF.JSON config)
		{
			foreach (KeyValuePair<string, object> field in config.fields)
			{
				if (field.Key != "platformSpecific")
				{
					// Every value is stored as a string; the nested platformSpecific object is
					// skipped and handled separately in Awake.
					Settings[field.Key] = config.ToString(field.Key);
				}
			}
		}

		private void Start()
		{
			StartCoroutine(GetSessionId());
		}

		private IEnumerator GetSettings()
		{
			// Returns without work when already loaded or permanently failed; GetSessionId's loop
			// decides whether to call again.
			if (ReadyState == State.NeverReady || SettingsGotten)
			{
				yield break;
			}
			yield return StartCoroutine(WaitForInternetConnection());
			Debug.Log("belnotia UpdateSettings request");
			bool isDebugServer = SingletonMonoBehaviour<BuildVersions>.Instance.IsDebug || SingletonMonoBehaviour<BuildVersions>.Instance.IsCheatsEnabled;
			// Debug and cheat builds read the debug services configuration.
			WWW getXml = new WWW((!isDebugServer) ? Settings["servicesConfigUrl"] : Settings["servicesDebugConfigUrl"]);
			yield return getXml;
			if (!string.IsNullOrEmpty(getXml.error))
			{
				Debug.LogWarning("can't download belnotia services xml. " + getXml.error);
				// Waits 30 seconds before returning, so GetSessionId's loop retries at that pace
				// instead of every frame.
				yield return new WaitForSeconds(RequestRepeatTimer);
				yield break;
			}
			Debug.Log("belnotia UpdateSettings done. " + getXml.text);
			XmlDocument xml = new XmlDocument();
			xml.LoadXml(getXml.text);
			XmlNode root = xml.GetElementsByTagName("Services")[0];
			if (root == null)
			{
				Debug.LogError("wrong services.xml from belnotia");
				ReadyState = State.NeverReady;
				yield break;
			}
			foreach (XmlNode node in root)
			{
				// Each child element of <Services> becomes a setting named after the element,
				// overwriting any JSON value with that name.
				Settings[node.Name] = node.InnerText;
			}
			SettingsGotten = true;
		}

		private WWW SignOrLogInRequest()
		{
			Debug.Log("belnotia SignOrLogIn request");
			string url = Settings["loginService"] + Settings["applicationSlug"];
			Dictionary<string, string> requestParams = new Dictionary<string, string>
			{
				{
					"device_id",
					SystemInfo.deviceUniqueIdentifier
				},
				{
					"platform",
					Settings["platform"]
				}
			};
			string belnotiaUserId = ProfileService.instance.commonData.belnotiaUserId;
			// A stored user id means the device was already registered, so it logs in as that
			// user; otherwise it registers and the response supplies a new id.
			if (!string.IsNullOrEmpty(belnotiaUserId))
			{
				url += "/login/simple";
				requestParams["user_id"] = belnotiaUserId;
			}
			else
			{
				url += "/register/simple";
			}
			return new WWW(url, PrepareParams(requestParams));
		}

		private IEnumerator GetSessionId()
		{
			while (!SettingsGotten)
			{
				yield return StartCoroutine(GetSettings());
			}
			if (ReadyState == State.NeverReady || !string.IsNullOrEmpty(SessionId))
			{
				yield break;
			}
			yield return StartCoroutine(WaitForInternetConnection());
			WWW sessionRequest = SignOrLogInRequest();
			yield return sessionRequest;
			ErrorType error = CheckErrors(sessionRequest);
			// A transport error is retried after 30 seconds; a session error already started a
			// fresh GetSessionId inside CheckErrors, so this run just ends.
			if (error == ErrorType.ErrorWaitForBelnotiaReady)
			{
				if (!string.IsNullOrEmpty(sessionRequest.error))
				{
					yield return new WaitForSeconds(RequestRepeatTimer);
					StartCoroutine(GetSessionId());
				}
				yield break;
			}
			if (error != ErrorType.NoError)
			{
				// Any other error, such as wrong credentials or an unknown application, stops all
				// further attempts.
				ReadyState = State.NeverReady;
				yield break;
			}
			OnePF.JSON json = new OnePF.JSON(sessionRequest.text);
			if (string.IsNullOrEmpty(ProfileService.instance.commonData.belnotiaUserId))
			{
				string userId = json.ToString("user_id");
				if (string.IsNullOrEmpty(userId))
				{
					Debug.LogError("can't get user id from belnotia");
					ReadyState = State.NeverReady;
					yield break;
				}
				Debug.Log("belnotia user id gotten. " + userId);
				ProfileService.instance.commonData.belnotiaUserId = userId;
				// The new user id is saved at once so later launches log in instead of registering
				// again.
				SaveLoader.Save(true);
			}
			string sessionKey = json.ToString("session_key");
			if (string.IsNullOrEmpty(sessionKey))
			{
				Debug.LogError("can't get session_key from belnotia");
				ReadyState = State.NeverReady;
				yield break;
			}
			Debug.Log("belnotia session id gotten.");
			SessionId = sessionKey;
			// Setting Ready explicitly agrees with the getter, which would derive Ready anyway now
			// that settings and a session id exist.
			ReadyState = State.Ready;
		}

		private IEnumerator WaitForReady()
		{
			if (ReadyState == State.NotReady)
			{
				Debug.Log("waiting for belnotia ready");
				yield return new WaitForSeconds(ShortRequestRepeatTimer);
			}
			// The first recheck comes after 5 seconds and later ones every 30 seconds; it ends at
			// once on Ready or NeverReady.
			while (ReadyState == State.NotReady)
			{
				yield return new WaitForSeconds(RequestRepeatTimer);
			}
		}

		/// <summary>
		/// Shared by other classes; returns immediately when the network is reachable, otherwise
		/// polls every 30 seconds.
		/// </summary>
		public static IEnumerator WaitForInternetConnection()
		{
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				Debug.Log("WaitForInternetConnection");
			}
			while (Application.internetReachability == NetworkReachability.NotReachable)
			{
				yield return new WaitForSeconds(RequestRepeatTimer);
			}
		}

		/// <summary>
		/// Adds sid to the caller's dictionary when a session exists, then signs the parameters.
		/// Keys are sorted and joined as key=value with no separator (e.g. device_id=dplatform=p),
		/// a key chosen by build type is appended, and an HMAC-SHA1 keyed with signingKey is
		/// computed. The Base64 result gets '/' replaced by '_' and '+' by '-', and is sent as
		/// "sig"; sig itself is not part of the signed text.
		/// </summary>
		public WWWForm PrepareParams(Dictionary<string, string> requestParams)
		{
			if (!string.IsNullOrEmpty(SessionId))
			{
				requestParams["sid"] = SessionId;
			}
			WWWForm wWWForm = new WWWForm();
			List<string> list = requestParams.Keys.ToList();
			list.Sort();
			string text = string.Empty;
			foreach (string item in list)
			{
				text = text + item + "=" + requestParams[item];
				wWWForm.AddField(item, requestParams[item]);
			}
			text += ((!SingletonMonoBehaviour<BuildVersions>.Instance.IsDebug && !SingletonMonoBehaviour<BuildVersions>.Instance.IsCheatsEnabled) ? Settings["signingKey"] : Settings["debugSigningKey"]);
			ASCIIEncoding aSCIIEncoding = new ASCIIEncoding();
			byte[] bytes = aSCIIEncoding.GetBytes(Settings["signingKey"]);
			byte[] bytes2 = aSCIIEncoding.GetBytes(text);
			byte[] inArray;
			using (HMACSHA1 hMACSHA = new HMACSHA1(bytes))
			{
				inArray = hMACSHA.ComputeHash(bytes2);
			}
			string value = Convert.ToBase64String(inArray).Replace('/', '_').Replace('+', '-');
			wWWForm.AddField("sig", value);
			return wWWForm;
		}

		public void GetServerTime()
		{
			StartCoroutine(ServerTimeCourutine());
		}

		private IEnumerator ServerTimeCourutine()
		{
			yield return StartCoroutine(WaitForReady());
			if (ReadyState != State.NeverReady)
			{
				// This request is a plain GET with no session id or signature.
				WWW request = new WWW(Settings["loginService"] + Settings["applicationSlug"] + "/get_server_time");
				yield return request;
				ErrorType error = CheckErrors(request);
				if (error == ErrorType.NoError)
				{
					OnePF.JSON json = new OnePF.JSON(request.text);
					// tz_offset is read as whole hours.
					TimeSpan timeOffset = new TimeSpan(json.ToInt("tz_offset"), 0, 0);
					DateTime dateTime = DateTime.Parse(json.ToString("utc_time"), null, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
					Debug.Log("belnotia server time gotten " + dateTime + " offset " + timeOffset);
					// The parsed UTC time gives a zero-offset DateTimeOffset that is shifted to
					// the server zone, e.g. utc_time 12:00 with tz_offset 3 yields 15:00 +03:00.
					OnTimeGotten(new DateTimeOffset(dateTime).ToOffset(timeOffset));
				}
				else if (error == ErrorType.ErrorWaitForBelnotiaReady)
				{
					// Other errors, and a NeverReady state, end silently without calling
					// OnTimeGotten.
					StartCoroutine(ServerTimeCourutine());
				}
			}
		}

		/// <summary>
		/// Turns a finished request into an ErrorType and updates session state as a side effect. A
		/// transport error marks the service NotReady and asks the caller to retry, and a response
		/// without errorCode counts as success. Codes with no special case, such as billing codes
		/// 3001 to 3008, are returned unchanged.
		/// </summary>
		public ErrorType CheckErrors(WWW response)
		{
			if (!string.IsNullOrEmpty(response.error))
			{
				Debug.LogError("mng request www error. " + response.error);
				ReadyState = State.NotReady;
				return ErrorType.ErrorWaitForBelnotiaReady;
			}
			OnePF.JSON json = new OnePF.JSON(response.text);
			string text = json.ToString("errorCode");
			string text2 = json.ToString("errorMessage");
			if (string.IsNullOrEmpty(text))
			{
				return ErrorType.NoError;
			}
			Debug.LogError($"belnotia error. Code: {text}, message: {text2}");
			ErrorType errorType = (ErrorType)int.Parse(text);
			switch (errorType)
			{
			case ErrorType.ErrorUserNotExist:
				// Clearing the stored user id makes the next session request register a new user
				// instead of logging in.
				ProfileService.instance.commonData.belnotiaUserId = string.Empty;
				OnSessionNotValid();
				return ErrorType.ErrorWaitForBelnotiaReady;
			case ErrorType.ErrorInvalidSessionKey:
				OnSessionNotValid();
				return ErrorType.ErrorWaitForBelnotiaReady;
			case ErrorType.ErrorWrongLoginCredentials:
			case ErrorType.ErrorUserExist:
			case ErrorType.ErrorUserDefended:
			case ErrorType.ErrorUnknownApplication:
				// These codes cannot be recovered by retrying, so the service stops for the rest
				// of the run.
				ReadyState = State.NeverReady;
				break;
			}
			// A server-sent code of 0 is reported as ErrorUnknown so an error response is never
			// mistaken for success.
			return (errorType == ErrorType.NoError) ? ErrorType.ErrorUnknown : errorType;
		}

		private void OnSessionNotValid()
		{
			// SessionId must be cleared first, because GetSessionId exits early while a session id
			// is present.
			SessionId = null;
			StartCoroutine(GetSessionId());
			ReadyState = State.NotReady;
		}

		public void GetGifts()
		{
			Debug.Log("belnotia GetGifts");
			// Fixed to false, so the production gifts URL is always used.
			bool isDebugServer = false;
			string url = (!isDebugServer) ? (Settings["giftsUrl"] + "/get_messages") : (Settings["giftsDebugUrl"] + "/get_messages");
			WWWForm form = new WWWForm();
			// Gift requests carry only device, application and locale, with no session or
			// signature.
			form.AddField("device_id", SystemInfo.deviceUniqueIdentifier);
			form.AddField("app_id", SingletonMonoBehaviour<BuildVersions>.Instance.GetSetting("bundleId"));
			form.AddField("locale", LanguageParser.CurrentLocale());
			StartCoroutine(GetGiftCourutine(url, form));
		}

		private IEnumerator GetGiftCourutine(string url, WWWForm form)
		{
			yield return WaitForInternetConnection();
			WWW giftRequest = null;
			try
			{
				giftRequest = new WWW(url, form);
			}
			catch (Exception ex)
			{
				Debug.LogError($"Exception: {ex.Message}\n{ex.StackTrace}");
			}
			yield return giftRequest;
			try
			{
				if (giftRequest == null || !string.IsNullOrEmpty(giftRequest.error))
				{
					Debug.LogError("mng GetGifts www error. " + giftRequest.error);
					yield break;
				}
				OnePF.JSON json = new OnePF.JSON(giftRequest.text);
				string errorCode = json.ToString("errorCode");
				string errorMessage = json.ToString("errorMessage");
				if (!string.IsNullOrEmpty(errorCode))
				{
					Debug.LogError($"mng GetGifts server send error {errorCode} {errorMessage}");
					yield break;
				}
				Debug.Log("belnotia gift response " + giftRequest.text);
				// Only the "messages" object is forwarded; errors in the request or the reply are
				// logged and the gifts are dropped.
				RemoteMessagesHandler.HandleMessage(json.ToJSON("messages"));
			}
			catch (Exception ex)
			{
				Debug.LogError($"Exception: {ex.Message}\n{ex.StackTrace}");
			}
		}
	}
}
