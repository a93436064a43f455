/*
 * Wraps the Prime31 Facebook plugin as a singleton. It initializes the plugin, logs in with read
 * permissions, turns the current user and friends into User objects, loads avatars, posts messages
 * and scores, and forwards statistic events as an IReporter. Most plugin calls answer through
 * callbacks. GetMe and GetFriends therefore return what is already cached or null, and the results
 * arrive later in Me and Friends and through the Events login and friends-list notifications. An
 * opened session calls GetMe(true), so Me gets filled after login.
 */
using System.Collections.Generic;
using Prime31;
using UnityEngine;
using System;

namespace Common.Social.Facebook
{
    public class FBManager : SingletonMonoBehaviour<FBManager>, Statistic.IReporter
    {
        public string GroupUrl = "https://www.facebook.com/ExampleGamePage";
        public string ImageUrl = "http://www.games.example/images/banner.png";
        public string GameUrl = "http://short.example/game";

        /// <summary>
        /// Filled by the first successful GetFriends callback. It stays null until then, and after
        /// an error, so the next GetFriends call tries again.
        /// </summary>
        public List<User> Friends;
        /// <summary>
        /// Filled by GetMe's profile callback; null until that request succeeds.
        /// </summary>
        public User Me;

        private void OnEnable()
        {
            // The listener is added and Init runs only when the component is not already present,
            // so re-enabling does not initialize the plugin again.
            if (!GetComponent<FacebookEventListener>())
            {
                gameObject.AddComponent<FacebookEventListener>();
                Init();
            }
            FacebookManager.sessionOpenedEvent += SessionOpenedEvent;
            FacebookManager.reauthorizationSucceededEvent += ReauthorizationWithPublishPermitsDone;
        }
        private void OnDisable()
        {
            FacebookManager.sessionOpenedEvent -= SessionOpenedEvent;
            FacebookManager.reauthorizationSucceededEvent -= ReauthorizationWithPublishPermitsDone;
        }

        private void SessionOpenedEvent()
        {
            // A new session raises the shared login event and then requests the profile that fills
            // Me.
            Common.Social.Events.PlayerLogined(NetworkType.Facebook);
            GetMe(true);
        }

        private void ReauthorizationWithPublishPermitsDone()
        {
        }

        public void Init()
        {
            Debug.Log("initializing facebook");
            FacebookCombo.init();
        }

        public void Login()
        {
            Debug.Log("facebook login");
            var readPermissions = new[] { "email" };
            FacebookCombo.loginWithReadPermissions(readPermissions);
        }

        private void ReauthWithPublishPermissions()
        {
            var publishPermissions = new[] { "publish_actions", "publish_stream" };
            FacebookCombo.reauthorizeWithPublishPermissions(publishPermissions, FacebookSessionDefaultAudience.Friends);
        }

        public void LoadUserAvatar(User user)
        {
            // An avatar that is already loaded is not fetched again. A fetched texture reaches the
            // user through SetAvatar, which raises AvatarLoaded.
            if (user.Avatar != null)
                return;

            Debug.Log("start load avatar of " + user.Name);
            global::Facebook.instance.fetchProfileImageForUserId(user.Id, new System.Action<Texture2D>(tex =>
            {
                if (tex != null)
                {
                    user.SetAvatar(tex);
                }
                else
                {
                    Debug.LogError(user.Name + " avatar can't be loaded");
                }

            }));
        }

        public User GetMe(bool loginIfNot)
        {
            // When Me is unset and loginIfNot is false, nothing is requested and null is returned.
            if (Me == null && loginIfNot)
            {
                Debug.Log("facebook GetMe called buy we isn't logined in, starting login process ");
                Debug.Log(string.IsNullOrEmpty(global::Facebook.instance.accessToken) ? "no facebook access token" : "facebook access token present");
                // Without an access token, the login flow starts instead of the profile request
                // and the caller gets null; once the session opens, SessionOpenedEvent calls GetMe
                // again.
                if (string.IsNullOrEmpty(global::Facebook.instance.accessToken))
                {
                    Login();
                    return null;
                }

                // The profile arrives in a callback, so the Me returned below can still be null
                // for this call.
                global::Facebook.instance.getMe((error, result) =>
                {
                    // On failure the error is only logged and Me stays null.
                    if (error != null || result == null)
                    {
                        CompletionHandler(error, result);
                        return;
                    }

                    Me = new User
                    {
                        Id = result.id,
                        IsMe = true,
                        IsPlayThisGame = true,
                        Name = result.name
                    };
                    Debug.Log("me Graph Request finished: ");
                    Debug.Log(result);
                    Events.PlayerLogined(Me);

                });

            }
            return Me;
        }
        public List<User> GetFriends()
        {
            if (Friends != null)
                return Friends;
            // The first call starts the request and returns null. The list arrives through
            // Events.OnFriendsListGotten, and later calls return the cached list.
            global::Facebook.instance.getFriends((string error, FacebookFriendsResult friends) =>
            {
                if (error != null)
                {
                    Debug.LogError("error fetching friends: " + error);
                    return;
                }
                Debug.Log(friends);
                Friends = new List<User>();
                foreach (var item in friends.data)
                {
                    // Every friend is marked IsPlayThisGame, and Network is not set here.
                    var user = new User
                        {
                            Id = item.id,
                            IsPlayThisGame = true,
                            Name = item.name
                        };
                    Friends.Add(user);
                }
                Events.OnFriendsListGotten(Friends);
            });

            return null;
        }

        public void PostMessage(string message)
        {
            var capt = LanguageDispatcher.instance.GetString("facebookCaptionText");
            var imagecaption = LanguageDispatcher.instance.GetString("facebookImageCaption");
            global::Facebook.instance.postMessageWithLinkAndLinkToImage(message, GameUrl, capt, ImageUrl, imagecaption, PostCompletionHandler);
        }
        public void PostScore(int score)
        {
            global::Facebook.instance.postScore(score, didPost =>
            {
                Debug.Log("score did post: " + didPost);
            });
        }

        private void PostCompletionHandler(string error, object result)
        {
            CompletionHandler(error, result);
            if (error == null && result != null)
            {
                Common.Social.Events.PostDone(NetworkType.Facebook);
            }
        }

        private void CompletionHandler(string error, object result)
        {
            if (error != null)
            {
                Debug.LogError(error);
                return;
            }
            if (result != null)
                Prime31.Utils.logObject(result);
            else
            {
                Debug.LogError("null facebook result");
            }
        }

        public void ReportEvent(string eventName, Dictionary<string, object> param)
        {
            // There are three paths. With no parameters the event is sent bare. A Purchases event
            // carrying purchaseName is sent with its numeric price. Any other event is sent with
            // its parameters as given.
            if (param == null)
                FacebookCombo.logEvent(eventName, null);
            else if (eventName == "Purchases" && param.ContainsKey("purchaseName"))
            {
                try
                {

                    // An unknown or non-string purchase name makes Enum.Parse throw an
                    // ArgumentException, and an unreadable price causes a FormatException. Either
                    // one is logged and the event is not sent.
                    var p = (Common.Purchases.PurchaseNames)Enum.Parse(typeof(Common.Purchases.PurchaseNames),
                                                        param["purchaseName"] as string);
                    // The price is read without its currency and with a comma taken as the decimal
                    // point, whatever the device's culture, e.g. "$1.99" or "1,99 €" becomes 1.99.
                    var price = double.Parse(SingletonMonoBehaviour<Common.Purchases.InnAppSystem>.Instance.GetPrice(p, false).Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                    FacebookCombo.logEvent(eventName, price, param);
                }
                catch (ArgumentException ae)
                {
                    Debug.LogError(ae.Message);
                }
                catch (FormatException fe)
                {
                    Debug.LogError(fe.Message);
                }
            }
            else
            {
                FacebookCombo.logEvent(eventName, param);
            }
        }
    }
}
