using Common;
using Common.Belnotia;

/// <summary>
/// The messages the publisher's services send the player: opening it asks the services for them at
/// once (RemoteMessagesHandler credits the gifts and shows the text); offline it says so.
/// </summary>
public class MessageCenter : SingletonMonoBehaviour<MessageCenter>
{
    public void OpenMessageCenter()
    {
        if (!Utils.TryShowNoInternetDialog())
            SingletonMonoBehaviour<BelnotiaServices>.Instance.GetGifts();
    }
}
