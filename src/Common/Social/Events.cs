/*
 * Static social-network event hooks; each starts as a no-op lambda, so invoking it before any
 * handler is added does not hit a null delegate.
 */
namespace Common.Social
{
    public class Events
    {
        public delegate void NewPlayerInvitedDelegate(User friend);
        public static NewPlayerInvitedDelegate NewPlayerInvited = new NewPlayerInvitedDelegate(friend => { });

        public delegate void PlayerLoginedDelegate(NetworkType where);
        public static PlayerLoginedDelegate PlayerLogined = new PlayerLoginedDelegate(where => { });

        public delegate void PostDoneDelegate(NetworkType where);
        public static PostDoneDelegate PostDone = new PostDoneDelegate(where => { });
    }
}
