/*
 * Verifies store purchases with the Belnotia billing service and reports each outcome through the
 * static OnVerificationDone callback. Verify builds the request parameters (app id plus a
 * platform-specific verify_info JSON string) and starts VerifyCourutine. That coroutine waits
 * until the shared BelnotiaServices instance is ready, posts the signed parameters to the billing
 * service's verify endpoint and maps the checked response to a VerificationResult. Readiness
 * follows BelnotiaServices, except that a verificationEnabled setting of "no" makes it permanently
 * NeverReady. Transient failures restart the coroutine, so one purchase can be resent until a
 * definite answer arrives.
 */
using OnePF;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Common.Belnotia
{
	public class BelnotiaBilling : SingletonMonoBehaviour<BelnotiaBilling>
	{
		/// <summary>
		/// Verification error codes from the server; they come back from
		/// BelnotiaServices.CheckErrors as that type's value and are compared here by number.
		/// </summary>
		public enum ErrorType
		{
			ErrorNotVerified = 3001,
			ErrorInvalidApplication = 3002,
			ErrorEmptySignature = 3003,
			ErrorWrongSignedData = 3004,
			ErrorUnsupportedPlatform = 3005,
			ErrorAlreadyValidated = 3006,
			ErrorMalformedVerifyInfo = 3007,
			ErrorBackendCommunicationError = 3008
		}

		public enum VerificationResult
		{
			Verified,
			NotVerified,
			Error
		}

		public delegate void OnVerificationDoneDelegate(VerificationResult result, OnePF.Purchase purchase);

		/// <summary>
		/// Starts as an empty delegate so it can be invoked without a null check when nobody has
		/// subscribed.
		/// </summary>
		public static OnVerificationDoneDelegate OnVerificationDone = delegate
		{
		};

		public BelnotiaServices.State ReadyState
		{
			get
			{
				if (SingletonMonoBehaviour<BelnotiaServices>.Instance.Settings["verificationEnabled"] == "no")
				{
					return BelnotiaServices.State.NeverReady;
				}
				return SingletonMonoBehaviour<BelnotiaServices>.Instance.ReadyState;
			}
		}

		public void Verify(OnePF.Purchase purchase)
		{
			Debug.Log("belnotia Verify request");
			// Not being ready only logs a warning here; the coroutine waits for readiness before
			// sending anything.
			if (ReadyState != BelnotiaServices.State.Ready)
			{
				Debug.LogWarning("belnotia billing not ready");
			}
			Dictionary<string, string> dictionary = new Dictionary<string, string>
			{
				{
					"app_id",
					SingletonMonoBehaviour<BuildVersions>.Instance.GetSetting("bundleId")
				}
			};
			Dictionary<string, string> dictionary2 = dictionary;
			if (SingletonMonoBehaviour<BuildVersions>.Instance.IsGoogle)
			{
				dictionary2["verify_info"] = VerifyInfoForAndroid(purchase);
			}
			else if (SingletonMonoBehaviour<BuildVersions>.Instance.IsApple)
			{
				dictionary2["verify_info"] = VerifyInfoForIos(purchase);
			}
			else
			{
				Debug.LogWarning("can't verify purchase on current platform");
				return;
			}
			StartCoroutine(VerifyCourutine(purchase, dictionary2));
		}

		private IEnumerator VerifyCourutine(OnePF.Purchase purchase, Dictionary<string, string> param)
		{
			yield return StartCoroutine(WaitForReady());
			// WaitForReady only returns on Ready or NeverReady, so NeverReady is the only state
			// left to reject.
			if (ReadyState == BelnotiaServices.State.NeverReady)
			{
				Debug.LogWarning("can't verify purchase, belnotia never ready");
				OnVerificationDone(VerificationResult.Error, purchase);
				yield break;
			}
			Debug.Log("belnotia verify info is: " + param["verify_info"]);
			BelnotiaServices belnotia = SingletonMonoBehaviour<BelnotiaServices>.Instance;
			string url = belnotia.Settings["billingService"] + belnotia.Settings["applicationSlug"] + "/verify";
			// PrepareParams adds the session id and the sig field; a WWW built with a form sends a
			// POST.
			WWW requet = new WWW(url, belnotia.PrepareParams(param));
			yield return requet;
			Debug.Log("belnotia verify request gotten. " + requet.text);
			BelnotiaServices.ErrorType error = belnotia.CheckErrors(requet);
			if (error == BelnotiaServices.ErrorType.NoError)
			{
				OnVerificationDone(VerificationResult.Verified, purchase);
			}
			else if (error == BelnotiaServices.ErrorType.ErrorWaitForBelnotiaReady)
			{
				// Connection or session problems: the restart waits for readiness again and
				// resends the same parameters.
				StartCoroutine(VerifyCourutine(purchase, param));
			}
			else if ((ErrorType)error == ErrorType.ErrorNotVerified || (ErrorType)error == ErrorType.ErrorInvalidApplication || (ErrorType)error == ErrorType.ErrorEmptySignature || (ErrorType)error == ErrorType.ErrorWrongSignedData || (ErrorType)error == ErrorType.ErrorUnsupportedPlatform || (ErrorType)error == ErrorType.ErrorAlreadyValidated || (ErrorType)error == ErrorType.ErrorMalformedVerifyInfo || (ErrorType)error == ErrorType.ErrorBackendCommunicationError)
			{
				OnVerificationDone(VerificationResult.NotVerified, purchase);
			}
			else
			{
				// Anything else, including login codes that made the service NeverReady, is
				// reported as an error.
				OnVerificationDone(VerificationResult.Error, purchase);
			}
		}

		private IEnumerator WaitForReady()
		{
			// The first recheck comes after 5 seconds and later ones every 30 seconds; it returns
			// at once when already Ready or NeverReady.
			if (ReadyState == BelnotiaServices.State.NotReady)
			{
				Debug.Log("waiting for belnotia billing ready");
				yield return new WaitForSeconds(5f);
			}
			while (ReadyState == BelnotiaServices.State.NotReady)
			{
				yield return new WaitForSeconds(30f);
			}
		}

		private string VerifyInfoForAndroid(OnePF.Purchase purchase)
		{
			// Quotes are backslash-escaped so the store JSON can sit inside a JSON string, e.g.
			// {"id":"a"} becomes {\"id\":\"a\"}; a missing JSON becomes "{}".
			string text = string.IsNullOrEmpty(purchase.OriginalJson) ? "{}" : purchase.OriginalJson.Replace("\"", "\\\"");
			return "{ \"signed_data\" : \"" + text + "\", \"signature\" : \"" + purchase.Signature + "\" }";
		}

		private string VerifyInfoForIos(OnePF.Purchase purchase)
		{
			string value = string.Empty;
			return "{ \"receipt-data\" : \"" + value + "\" }";
		}
	}
}
