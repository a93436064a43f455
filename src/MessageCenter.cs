using UnityEngine;

/// <summary>
/// The messages the services sent the player.
/// </summary>
public class MessageCenter : Common.SingletonMonoBehaviour<MessageCenter>
{
    public void OpenMessageCenter()
    {
    }
}
