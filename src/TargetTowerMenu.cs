using UnityEngine;

/// <summary>
/// The buy-tower menu of a tower place: one BuyTowerScreenButton per tower kind.
/// </summary>
internal class TargetTowerMenu : MainWindowScript
{
    public GameObject riflemanButton;
    public GameObject cannonButton;
    public GameObject flamethrowerButton;
    public GameObject ackAckButton;

    public void Init(TowerTargetPlace place)
    {
        foreach (var button in new[] { riflemanButton, cannonButton, flamethrowerButton, ackAckButton })
            button.GetComponent<BuyTowerScreenButton>().SetPlace(place);
        EventDispatcher.instance.FireEvent(EventTypes.BuyTowerMenuOpened, place);
    }
}
