/*
 * Guides the player through buying a first tower with a chain of tooltips driven by dispatcher
 * events. Init starts the opening hint at once unless the profile marks the tutorial as passed. It
 * then listens for the buy menu opening, the buy button and its confirmation, and each of these
 * puts the next hint into the shared tooltip field. Input is blocked except for a chosen target
 * during the early hints and unblocked at the last one. Only that last hint arms CloseTip, which
 * completes the tutorial and fires BuyTowerTutorialDone for the tutorials waiting on it.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization;


[Serializable]
[DataContract]
public class BuyTowerTutorial : BaseTutorial
{
    /// <summary>
    /// Step3 sets this to 4, and CloseTip does nothing while it holds any other value, so closing
    /// an earlier hint never finishes the tutorial.
    /// </summary>
    [NonSerialized]
    private int tooltipIndex;

    protected override void Init()
    {
        base.Init();
        type = TutorialType.BuyTower;
        if (ProfileService.instance.tutorialData.CheckTutorial(type) == true)//tutorial has been already passed
            return;
        // The opening hint is shown right away, before the step handlers below are subscribed.
        LevelWasLoadedHandler();
        
        EventDispatcher.instance.Subscribe(EventTypes.BuyTowerMenuOpened, Step1);
        EventDispatcher.instance.Subscribe(EventTypes.BuyTowerButtonPressed, Step2);
        EventDispatcher.instance.Subscribe(EventTypes.BuyTowerButtonConfirmPressed, Step3);
        EventDispatcher.instance.Subscribe(EventTypes.BuildTower, BuildTowerHandler);
    }

    public override void CloseTip()
    {
        Debug.Log("CloseTip");
        switch (tooltipIndex)
        {
            // Firing BuyTowerTutorialDone after Complete is what lets ClickPlayTutorial set its
            // built flag and show its play-button hint.
            case 4:
                Debug.Log("Complete");
                this.Complete();
                EventDispatcher.instance.FireEvent(EventTypes.BuyTowerTutorialDone);
                break;
        }
    }

    public void Step1(object param)
    {
        Vector3 position = GameService.instance.screenUIController.purchasePanel.riflemanButton.transform.position;
        // Leaves only the rifleman button usable, passing 1.3 and an offset along to
        // BlockGameExcepting.
        BlockGameExcepting(GameService.instance.screenUIController.purchasePanel.riflemanButton.transform, 1.3f, new Vector3(-13, -9, 0));

        Debug.Log("Step1");
        tooltip = Instantiate(Resources.Load("ui.tooltip")) as GameObject;
        tooltip.GetComponent<Tooltip>().Open(360, Tooltip.ArrowPos.Right, Tooltip.TextType.BuyTower1, position, this);
        // Parenting makes the tooltip move with the button, and the local position then replaces
        // the world position given to Open: 360 to the left of the button's origin and 40 below
        // it.
        tooltip.transform.parent = GameService.instance.screenUIController.purchasePanel.riflemanButton.transform;
        tooltip.transform.localPosition = new Vector3(-360, -40);
    }

    public void Step2(object param)
    {
        Debug.Log("Step2");
        tooltip = Instantiate(Resources.Load("ui.tooltip")) as GameObject;
        Vector3 position = GameService.instance.screenUIController.purchasePanel.riflemanButton.transform.position;
        // This uses the same placement as Step1 with the second text, and the block set in Step1
        // stays in force.
        tooltip.GetComponent<Tooltip>().Open(360, Tooltip.ArrowPos.Right, Tooltip.TextType.BuyTower2, position, this);
        tooltip.transform.parent = GameService.instance.screenUIController.purchasePanel.riflemanButton.transform;
        tooltip.transform.localPosition = new Vector3(-360, -40);
    }

    public void Step3(object param)
    {
        // Lifts the block from Step1 so the whole screen takes input again before the closing
        // hint.
        UnblockGame();

        Debug.Log("Step3");
        tooltip = Instantiate(Resources.Load("ui.tooltip")) as GameObject;
        Vector3 position = GameService.instance.screenUIController.transform.position;
        // The tooltip is centred on the screen UI with no arrow, unlike the anchored hints before
        // it.
        tooltip.GetComponent<Tooltip>().Open(360, Tooltip.ArrowPos.None, Tooltip.TextType.BuyTower3, position, this);
        tooltipIndex = 4;
    }

    private void LevelWasLoadedHandler()
    {
        StartTutorial();
    }

    private void BuildTowerHandler(object _object)
    {
    }

    protected override void StartTutorial()
    {
        base.StartTutorial();
        Vector3 position = new Vector3(272, -40, 0);
        BlockGameExcepting(new Vector3(272, 1962, 0), 1f, true);
        tooltip = Instantiate(Resources.Load("ui.new_tooltip")) as GameObject;
        tooltip.GetComponent<NewTooltip>().arrowOffset = NewTooltip.TOWER_OFFSET;
        tooltip.GetComponent<NewTooltip>().Open(Tooltip.ArrowPos.BottomRight, Tooltip.TextType.BuyTower, position, this);
        // The ZoomUIAdapter receives the same position, (272, -40, 0), that was passed to Open.
        tooltip.GetComponent<ZoomUIAdapter>().mapPosition = position;

    }

    protected override void Unsubscribe()
    {
        // Drops every step handler so no further hint can open once the tutorial has ended.
        base.Unsubscribe();
        EventDispatcher.instance.Unsubscribe(EventTypes.LevelWasLoaded, LevelWasLoadedHandler);
        EventDispatcher.instance.Unsubscribe(EventTypes.BuildTower, BuildTowerHandler);
        EventDispatcher.instance.Unsubscribe(EventTypes.BuyTowerMenuOpened, Step1);
        EventDispatcher.instance.Unsubscribe(EventTypes.BuyTowerButtonPressed, Step2);
        EventDispatcher.instance.Unsubscribe(EventTypes.BuyTowerButtonConfirmPressed, Step3);
    }
}
