/*
 * Runs a staged tutorial that guides the player from a lit FireMan tower through its tower menu to
 * the purchase panel's rifleman button. Init subscribes to five events only if the tutorial is not
 * already recorded as done. The third-wave event starts the lesson, and each later handler acts
 * only when step holds the value the previous stage left, so events arriving out of order are
 * ignored. Each stage closes the previous tooltip, blocks input except around one target and opens
 * a new tooltip aimed at it. The final stage unblocks input, completes the tutorial and resumes
 * play.
 */
using System.Linq;
using System.Runtime.Serialization;
using UnityEngine;

[System.Serializable]
[DataContract]
public class RearmTutorialSecond : BaseTutorial
{

    [System.NonSerialized]
    bool isStarted;
    [System.NonSerialized]
    int step;

    [System.NonSerialized]
    BaseTower tower;

    protected override void Init()
    {
        Debug.Log("RearmSecond init");
        base.Init();
        this.type = TutorialType.RearmSecond;

        if(!ProfileService.instance.tutorialData.CheckTutorial(type))
        {
            EventDispatcher.instance.Subscribe(EventTypes.ThirdWave4LevelCompleted, ThirdWave4LevelCompletedHandler);
            EventDispatcher.instance.Subscribe(EventTypes.TowerMenuOpened, TowerMenuOpenedHandler);
            EventDispatcher.instance.Subscribe(EventTypes.BuyTowerMenuOpened, Step1);
            EventDispatcher.instance.Subscribe(EventTypes.BuyTowerButtonPressed, Step2);
            EventDispatcher.instance.Subscribe(EventTypes.BuyTowerButtonConfirmPressed, Step3);
        }
    }

    protected override void StartTutorial()
    {
        base.StartTutorial();
        Debug.Log("RearmSecond.StartTutorial()");

        // Picks the first tower whose name starts with FireMan. If none exists, the method returns
        // while still subscribed, so the next third-wave event tries again.
        tower = GameService.instance.levelManager.towers.AsEnumerable().FirstOrDefault(a => a.name.StartsWith("FireMan"));

        if(tower == null)
        {
            return;
        }

        isStarted = true;

        // Dropped only after a tower is found, so later third-wave events cannot restart the
        // lesson.
        EventDispatcher.instance.Unsubscribe(EventTypes.ThirdWave4LevelCompleted, ThirdWave4LevelCompletedHandler);

        GameService.instance.Pause();
        tower.Light();

        Vector3 towerPosition = new Vector3(tower.cachedTransform.position.x, tower.cachedTransform.position.y, 0);

        Vector3 boardPosition = towerPosition + new Vector3(0, 2000, 1);
        this.BlockGameExcepting(boardPosition, 1, true);

        tooltip = Object.Instantiate(Resources.Load("ui.new_tooltip")) as GameObject;
        tooltip.GetComponent<NewTooltip>().arrowOffset = NewTooltip.TOWER_OFFSET;
        tooltip.GetComponent<NewTooltip>().Open(Tooltip.ArrowPos.TopRight, Tooltip.TextType.RearmSecond, towerPosition, this);
        tooltip.GetComponent<ZoomUIAdapter>().mapPosition = towerPosition;

        step = 1;
    }

    void ThirdWave4LevelCompletedHandler()
    {
        Debug.Log("ThirdWave4LevelCompletedHandler");

        if (!isStarted)
        {
            StartTutorial();
        }
    }

    void TowerMenuOpenedHandler(object o)
    {
        // Acts only while stage 1 waits and only for the lit tower's menu; a menu for another
        // tower does not match the non-null tower.
        if (step == 1)
            if (tower == o as BaseTower)
            {
            CloseTooltip();
            tower.StopLight();
                WindowPanelController wpc = WindowManager.instance.GetWindowController(WindowTypes.TowerMenu);
            (wpc.mainWindowScript as TowerMenu).LightRepair();
            // Input is blocked except around the menu's sell button, and the new tooltip tracks
            // that button's transform.
            BlockGameExcepting((wpc.mainWindowScript as TowerMenu).sellButton.transform, 1.3f, new Vector3(-12, 3f, 0));
            tooltip = Object.Instantiate(Resources.Load("ui.new_tooltip")) as GameObject;
                tooltip.GetComponent<NewTooltip>().arrowOffset = NewTooltip.TOWER_OFFSET * 1.6f;
                Vector3 tooltipPosition = (wpc.mainWindowScript as TowerMenu).sellButton.transform.position;
                tooltip.GetComponent<NewTooltip>().Open(Tooltip.ArrowPos.Right, Tooltip.TextType.RearmSecond1, tooltipPosition);
                tooltip.GetComponent<ZoomUIAdapter>().targetTransform = (wpc.mainWindowScript as TowerMenu).sellButton.transform;

                step = 2;
        }
    }

    /// <summary>
    /// Runs when the purchase menu opens after the tower-menu stage, and moves the block and
    /// tooltip to the rifleman button.
    /// </summary>
    public void Step1(object param)
    {
        if (step == 2)
        {
            CloseTooltip();
            Debug.Log("Step1");
            this.BlockGameExcepting(GameService.instance.screenUIController.purchasePanel.riflemanButton.transform, 1.3f, new Vector3(-13, -9f, 0));
                    
            tooltip = Object.Instantiate(Resources.Load("ui.new_tooltip")) as GameObject;
            tooltip.GetComponent<NewTooltip>().arrowOffset = NewTooltip.TOWER_OFFSET * 1.6f;
            Vector3 position = GameService.instance.screenUIController.purchasePanel.riflemanButton.transform.position;
            tooltip.GetComponent<NewTooltip>().Open(Tooltip.ArrowPos.Right, Tooltip.TextType.RearmSecond2, position);
            tooltip.GetComponent<ZoomUIAdapter>().targetTransform = GameService.instance.screenUIController.purchasePanel.riflemanButton.transform;
            tooltip.GetComponent<ZoomUIAdapter>().offset = new Vector3(-13, -9f, 0);
            step = 3;
        }
    }

    /// <summary>
    /// Keeps the same rifleman target as Step1 but shows a different tooltip text, waiting for the
    /// purchase confirmation.
    /// </summary>
    public void Step2(object param)
    {
        if (step == 3)
        {
            CloseTooltip();
            Debug.Log("Step2");
            this.BlockGameExcepting(GameService.instance.screenUIController.purchasePanel.riflemanButton.transform, 1.3f, new Vector3(-13, -9f, 0));
            tooltip = Object.Instantiate(Resources.Load("ui.new_tooltip")) as GameObject;
            tooltip.GetComponent<NewTooltip>().arrowOffset = NewTooltip.TOWER_OFFSET * 1.6f;
            Vector3 position = GameService.instance.screenUIController.purchasePanel.riflemanButton.transform.position;
            tooltip.GetComponent<NewTooltip>().Open(Tooltip.ArrowPos.Right, Tooltip.TextType.BuyTower2, position);
            tooltip.GetComponent<ZoomUIAdapter>().targetTransform = GameService.instance.screenUIController.purchasePanel.riflemanButton.transform;
            tooltip.GetComponent<ZoomUIAdapter>().offset = new Vector3(-13, -9f, 0);
            step = 4;
        }
    }

    /// <summary>
    /// step is set past every stage value before completing, so a repeated confirm press does
    /// nothing.
    /// </summary>
    public void Step3(object param)
    {
        if (step == 4)
        {
            Debug.Log("Complete");
            step = 100500;
            UnblockGame();
            Complete();
            GameService.instance.Play();
        }
    }

    /// <summary>
    /// Removes all five subscriptions made in Init before the base cleanup.
    /// </summary>
    protected override void Unsubscribe()
    {
        EventDispatcher.instance.Unsubscribe(EventTypes.ThirdWave4LevelCompleted, ThirdWave4LevelCompletedHandler);
        EventDispatcher.instance.Unsubscribe(EventTypes.TowerMenuOpened, TowerMenuOpenedHandler);
        EventDispatcher.instance.Unsubscribe(EventTypes.BuyTowerMenuOpened, Step1);
        EventDispatcher.instance.Unsubscribe(EventTypes.BuyTowerButtonPressed, Step2);
        EventDispatcher.instance.Unsubscribe(EventTypes.BuyTowerButtonConfirmPressed, Step3);
        base.Unsubscribe();
    }

}
