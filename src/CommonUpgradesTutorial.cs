/*
 * Shows a one-time hint at the MagicButton in the between-levels shop once the player has
 * completed at least four levels. The level count is checked each time the shop closes. On the
 * first close that qualifies, the handler unsubscribes itself and shows the hint, and closing the
 * hint completes the tutorial.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization;


[Serializable]
[DataContract]
public class CommonUpgradesTutorial : BaseTutorial
{
    protected override void Init()
    {
        
        Debug.Log("CommonUpgradesTutorial.Init() -------------------------------------------------");
        base.Init();
        type = TutorialType.CommonUpgrades;
        if (ProfileService.instance.tutorialData.CheckTutorial(type) == true)//tutorial has been already passed
            return;

        EventDispatcher.instance.Subscribe(EventTypes.CloseShopBeetweenLevels, CloseShopBeetweenLevelsHandler);
    }



    private void CloseShopBeetweenLevelsHandler()
    {
        // For example, with 3 completed levels nothing happens and the handler stays subscribed,
        // while with 4 or more it unsubscribes and starts the hint.
        if (ProfileService.instance.commonData.completedLevels >= 4)
        {
            EventDispatcher.instance.Unsubscribe(EventTypes.CloseShopBeetweenLevels, CloseShopBeetweenLevelsHandler);
            StartTutorial();
        }
    }

    protected override void StartTutorial()
    {
        base.StartTutorial();
        Debug.Log("CommonUpgradesTutorial.StartTutorial");
        GameObject coinsButton = GameObject.Find("MagicButton");
        // If the button is missing, no hint appears and the tutorial stays unfinished, and this
        // handler has already unsubscribed, so it will not retry.
        if (coinsButton == null)
        {
            return;
        }
        
        Vector3 position = coinsButton.transform.position;
        
        
        tooltip = Instantiate(Resources.Load("ui.tooltip")) as GameObject;
        // Moves the tooltip onto the WindowContent layer; the foreach below covers its direct
        // children only, not deeper descendants.
        tooltip.layer = LayerMask.NameToLayer("WindowContent");

        foreach (Transform child in tooltip.transform)
        {
            child.gameObject.layer = tooltip.layer;
        }


        // The tooltip is placed 153 to the left of the button and 200 above it at z -10, then
        // parented to the button.
        tooltip.GetComponent<Tooltip>().Open(360, Tooltip.ArrowPos.BottomRight, Tooltip.TextType.CommonUpgradesShop, new Vector3(position.x - 153, position.y + 200, -10), this);
        tooltip.transform.parent = coinsButton.transform;

    }

    public override void CloseTip()
    {
        Debug.Log("CloseTip");
        // The finished guard keeps a repeated close from calling Complete a second time.
        if (!finished)
        {
            Debug.Log("Complete");
            this.Complete();
        }
    }

    protected override void Unsubscribe()
    {
        EventDispatcher.instance.Unsubscribe(EventTypes.CloseShopBeetweenLevels, CloseShopBeetweenLevelsHandler);
        base.Unsubscribe();
    }

}
