/*
 * Teaches buying a tower upgrade for stars the first time the between-levels shop opens. The
 * shop-open handler unsubscribes and shows a hint over the buy-for-stars button, which it finds by
 * its scene name. The tutorial completes either when the hint is closed or when an upgrade is
 * bought, and the purchase path also stops that button's light. Unsubscribe removes both the
 * dispatcher subscription and the BuyTowerUpgrade event handler.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization;


[Serializable]
[DataContract]
public class FirstShopTutorial : BaseTutorial
{
    protected override void Init()
    {
        
        Debug.Log("FirstShopTutorial.Init() -------------------------------------------------");
        base.Init();
        type = TutorialType.FirstShop;
        if (ProfileService.instance.tutorialData.CheckTutorial(type) == true)//tutorial has been already passed
            return;
        
        Debug.Log("Subscribe");
        EventDispatcher.instance.Subscribe(EventTypes.OpenShopBeetweenLevels, OpenShopBeetweenLevelsHandler);

        // This is a C# event, not a dispatcher subscription; Unsubscribe and BuyUpgradeHandler
        // remove it.
        CommonEvents.BuyTowerUpgrade += BuyUpgradeHandler;
    }

    private void OpenShopBeetweenLevelsHandler()
    {
        // Removed before the hint is shown, so opening the shop again never shows it a second
        // time.
        EventDispatcher.instance.Unsubscribe(EventTypes.OpenShopBeetweenLevels, OpenShopBeetweenLevelsHandler);
        StartTutorial();
    }

    private void BuyUpgradeHandler(UpgradeDescriptor descr)
    {
        Debug.Log("FirstShopTutorial.BuyUpgradeHandler");
        (WindowManager.instance.GetWindowController(WindowTypes.UpgradesShop).mainWindowScript as Shop).tabsController.shopElementInfo.buyUpgradeForStarsButton.GetComponent<tk2dSprite>().StopLight();

        // The line above walks from the upgrades shop window to its buy-for-stars button to turn
        // off its light. Detaching before Complete means a later purchase cannot call Complete
        // again.
        CommonEvents.BuyTowerUpgrade -= BuyUpgradeHandler;
        Complete();
    }

    protected override void StartTutorial()
    {
        Debug.Log("FirstShopTutorial.StartTutorial");

        // Found by name in the open scene, and the hint is anchored to this button's world
        // position.
        GameObject coinsButton = GameObject.Find("5.1.buyUpgradeStarsButton");
        Vector3 position = coinsButton.transform.position;
        
        
        tooltip = Instantiate(Resources.Load("ui.tooltip")) as GameObject;
        // The tooltip and its direct children are put on the WindowContent layer.
        tooltip.layer = LayerMask.NameToLayer("WindowContent");

        foreach (Transform child in tooltip.transform)
        {
            child.gameObject.layer = tooltip.layer;
        }


        // The tooltip is offset 150 to the left of the button and 185 above it at z -10, then
        // parented so it moves with the button.
        tooltip.GetComponent<Tooltip>().Open(360, Tooltip.ArrowPos.BottomRight, Tooltip.TextType.BuyUpgrade, new Vector3(position.x - 150, position.y + 185, -10), this);
        tooltip.transform.parent = coinsButton.transform;

    }

    public override void CloseTip()
    {
        Debug.Log("CloseTip");
        // Skips Complete if the purchase path has already finished the tutorial.
        if (!finished)
        {
            Debug.Log("Complete");
            this.Complete();
        }
    }

    protected override void Unsubscribe()
    {
        EventDispatcher.instance.Unsubscribe(EventTypes.OpenShopBeetweenLevels, OpenShopBeetweenLevelsHandler);
        CommonEvents.BuyTowerUpgrade -= BuyUpgradeHandler;
        base.Unsubscribe();
    }

}
