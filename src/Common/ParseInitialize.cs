/*
 * Initializes Parse with keys from the build settings. On enable, it waits for network access and
 * logs in with an account keyed by the device identifier, signing that account up when the login
 * fails. Login, sign-up and the app-open analytics call all run as asynchronous tasks whose
 * results are only logged.
 */
using System.Collections;
using Parse;
using UnityEngine;

namespace Common
{
    public class ParseInitialize : ParseInitializeBehaviour
    {
        private string _deviceId;

        public override void Awake()
        {
            // The keys are set before base.Awake so the base initialization sees them.
            applicationID = SingletonMonoBehaviour<BuildVersions>.Instance.GetSetting("parseAppId");
            dotnetKey = SingletonMonoBehaviour<BuildVersions>.Instance.GetSetting("parseDotNetKey");
            base.Awake();
        }

        private void OnEnable()
        {
            StartCoroutine(LogOrSignIn());
        }

        IEnumerator LogOrSignIn()
        {
            // Polls every 5 seconds while the device has no network, so nothing below runs
            // offline.
            while (Application.internetReachability == NetworkReachability.NotReachable)
                yield return new WaitForSeconds(5f);

            _deviceId = SystemInfo.deviceUniqueIdentifier;
            var user = new ParseUser();
            // The device identifier serves as both username and password, so the same device
            // always maps to the same account.
            ParseUser.LogInAsync(_deviceId, _deviceId)
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        foreach (var exception in t.Exception.InnerExceptions)
                        {
                            var parseException = (ParseException)exception;
                            Debug.Log(parseException.Message);
                            Debug.Log(parseException.Code);
                        }
                        // Any login fault, whatever its code, leads to a sign-up with the same
                        // credentials and an email built from the device identifier.
                        user.Username = _deviceId;
                        user.Password = _deviceId;
                        user.Email = _deviceId + "@ralnotra.ru";
                        user.SignUpAsync()
                            .ContinueWith(t2 =>
                            {
                                if (t2.IsFaulted || t2.IsCanceled)
                                {
                                    // A canceled task has no exception to log.
                                    if (t2.Exception != null)
                                    foreach (var exception in t2.Exception.InnerExceptions)
                                    {
                                        var parseException = (ParseException)exception;
                                        Debug.Log(parseException.Message);
                                        Debug.Log(parseException.Code);
                                    }
                                }
                                else
                                {
                                    Debug.Log("parse sign ok");
                                }
                            });
                    }
                    else
                    {
                        Debug.Log("parse login ok");
                    }
                });

            // This call is not chained to the login task, so the app-open event is sent right
            // after the login starts, whatever its outcome.
            ParseAnalytics.TrackAppOpenedAsync();
        }
    }
}
