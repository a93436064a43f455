/*
 * Declares a Twitter-only PlayerLogined delegate and TWManager, a singleton over the TwitterCombo
 * plugin. On each enable TWManager makes sure the listener component exists, subscribes to the
 * login event and initializes the plugin with the consumer settings from BuildVersions. A
 * successful login builds a User whose Id and Name are both the username. It then raises the
 * shared and the Twitter login events.
 */
using UnityEngine;

namespace Common.Social.Twitter
{
    public class Events
    {
        public delegate void PlayerLoginedDelegate(User player);
        /// <summary>
        /// Starts as a no-op, so raising it with no subscribers does not throw.
        /// </summary>
        public static PlayerLoginedDelegate PlayerLogined = (User player) => { };
    }

    public class TWManager : SingletonMonoBehaviour<TWManager>
    {
        public string HashTag = "#zombieslineofdefense";
        public string ShortUrl = "http://short.example/game";
        public string GroupUrl = "https://twitter.com/ExampleStudio";

        private User _me;

        private void OnEnable()
        {
            if (!GetComponent<TwitterEventListener>())
                gameObject.AddComponent<TwitterEventListener>();
            TwitterManager.loginSucceededEvent += OnLogin;
            // Unlike the Facebook manager, initialization runs on every enable.
            Init();
        }
        private void OnDisable()
        {
            TwitterManager.loginSucceededEvent -= OnLogin;
        }

        private void OnLogin(string userName)
        {
            Debug.Log("player " + userName + " loggined in twitter");
            _me = new User
                      {
                          IsMe = true,
                          IsPlayThisGame = true,
                          Name = userName,
                          Id = userName,
                          Network = NetworkType.Twitter
                      };
            // The shared network-level event is raised before the Twitter event that carries the
            // user.
            Common.Social.Events.PlayerLogined(NetworkType.Twitter);
            Events.PlayerLogined(_me);
        }

        private void Init()
        {
            string consumerKey = SingletonMonoBehaviour<BuildVersions>.Instance.GetSetting("twitterConsumerKey");
            string consumerSecret = SingletonMonoBehaviour<BuildVersions>.Instance.GetSetting("twitterConsumerSecret");
            TwitterCombo.init(consumerKey, consumerSecret);
        }

        public void Login()
        {
            TwitterCombo.showLoginDialog();
        }


        public User GetMe(bool loginIfNot)
        {
            if (_me != null)
                return _me;

            // If the plugin already holds a session but _me was never filled, the user is built
            // through the same path as a login event.
            if (TwitterCombo.isLoggedIn())
            {
               Debug.LogWarning("player loggined in twiter but we don't have info about him. Now login callback possibly will be called twice ");
                OnLogin(TwitterCombo.loggedInUsername());
                return _me;
            }

            // If no session exists, the login dialog opens only when asked for, and null is
            // returned either way.
            if (loginIfNot)
                Login();
            return null;
        }

        public void Post(string message)
        {
            TwitterCombo.postStatusUpdate(message);
        }

        public void PostImage(string message, string imagePath)
        {
            TwitterCombo.postStatusUpdate(message, imagePath);
        }
    }
}
