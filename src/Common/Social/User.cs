/*
 * Holds a social-network user shared by the Facebook and Twitter managers. Avatar can only be set
 * through SetAvatar, which raises AvatarLoaded only for a non-null texture. LoadAvatar hands
 * Facebook users to FBManager and logs an error for any other network.
 */
using UnityEngine;

namespace Common.Social
{
    public class User
    {
        public string Id;
        public bool IsMe;
        public bool IsPlayThisGame;

        public string Name;

        public Texture2D Avatar { get; private set; }

        public NetworkType Network;

        public delegate void AvatarLoadedDelegate(User user);

        /// <summary>
        /// Starts as a no-op, so raising it with no subscribers does not throw.
        /// </summary>
        public event AvatarLoadedDelegate AvatarLoaded = (User a) => { };

        public void SetAvatar(Texture2D texture)
        {
            Avatar = texture;
            if (Avatar != null)
            {
                Debug.Log(Name + " avatar loaded");
                AvatarLoaded(this);
            }
        }

        public void LoadAvatar()
        {
            // An avatar that is already present is not fetched again, but AvatarLoaded is raised
            // anyway, so callers still get their notification.
            if (Avatar != null)
            {
                Debug.LogWarning("avatar of " + Name + " already loaded");
                AvatarLoaded(this);
                return;
            }
            switch (Network)
            {
                case NetworkType.Facebook:
                    Social.Facebook.FBManager.Instance.LoadUserAvatar(this);
                    break;
                default:
                    Debug.LogError("avatar loading not implemented for " + Name);
                    break;
            }
        }
    }
}
