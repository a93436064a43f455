/*
 * Facebook event hooks for a player login and a received friends list, each starting as a no-op so
 * it can be invoked without subscribers.
 */
using System.Collections.Generic;

namespace Common.Social.Facebook
{
    public class Events
    {
        public delegate void PlayerLoginedDelegate(User player);
        public static PlayerLoginedDelegate PlayerLogined = new PlayerLoginedDelegate(player => { });

        public delegate void OnFriendsListGottenDelegate(List<User> friends);
        public static OnFriendsListGottenDelegate OnFriendsListGotten = new OnFriendsListGottenDelegate(friends => { });

    }
}
