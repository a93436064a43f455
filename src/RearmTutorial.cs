/*
 * Teaches rearming a rifleman tower as a flamethrower on the map whose prefab is 1_3, using a
 * chain of hints gated by the step field. After the first wave it pauses the game with a centred
 * message, and closing that message lights the rifleman tower. Opening that tower's menu points at
 * the sell button, and the buy menu, buy button and confirmation then lead to the flamethrower and
 * finish the tutorial, resuming play. Each handler acts only at its own step and advances it, so
 * events arriving out of order are ignored. It listens to the same buy events as BuyTowerTutorial
 * but does nothing with them before step 2.
 */
using UnityEngine;
using System.Linq;
using System;
using System.Runtime.Serialization;

[Serializable]
[DataContract]
public class RearmTutorial : BaseTutorial
{
    [NonSerialized]
    private bool isStarted;

    /// <summary>
    /// Holds 0 before the first close and 1 to 4 through the chain, then a value no guard matches
    /// after completion, so no step can run again.
    /// </summary>
    [NonSerialized]
    private int step;

    /// <summary>
    /// The first tower whose name starts with Rifleman, picked at start; TowerMenuOpenedHandler
    /// compares the opened tower with it by reference.
    /// </summary>
    [NonSerialized]
    private BaseTower tower;

    protected override void Init()
    {
        Debug.Log("Rearm init");
        base.Init();
        type = TutorialType.Rearm;
        if (ProfileService.instance.tutorialData.CheckTutorial(type) == true)//tutorial has been already passed
            return;

        EventDispatcher.instance.Subscribe(EventTypes.FirstWaveCompleted, FirstWaveCompletedHandler);
        EventDispatcher.instance.Subscribe(EventTypes.TowerMenuOpened, TowerMenuOpenedHandler);
        EventDispatcher.instance.Subscribe(EventTypes.BuyTowerMenuOpened, Step1);
        EventDispatcher.instance.Subscribe(EventTypes.BuyTowerButtonPressed, Step2);
        EventDispatcher.instance.Subscribe(EventTypes.BuyTowerButtonConfirmPressed, Step3);
    }



    protected override void StartTutorial()
    {
        base.StartTutorial();
        // FirstOrDefault gives null when no Rifleman tower exists yet.
        tower = GameService.instance.levelManager.towers.AsEnumerable().FirstOrDefault(a => a.name.StartsWith("Rifleman"));
        if(tower == null){
            // Returning here leaves isStarted false and keeps the FirstWaveCompleted subscription,
            // so the next completed wave tries again.
            return;
        }
        isStarted = true;
        EventDispatcher.instance.Unsubscribe(EventTypes.FirstWaveCompleted, FirstWaveCompletedHandler);
        // The game stays paused through every step until Step3 calls Play.
        GameService.instance.Pause();
        Vector3 mid = GameService.instance.screenUIController.transform.position;

        tooltip = Instantiate(Resources.Load("ui.tooltip")) as GameObject;
        tooltip.GetComponent<Tooltip>().Open(360, Tooltip.ArrowPos.None, Tooltip.TextType.Rearm, mid, this);
    }

    private void FirstWaveCompletedHandler()
    {
        
        // Starts only on the map whose prefab is 1_3, and only once.
        if (!isStarted && GameService.instance.levelManager.missionDescriptor.mapPrefabName == "1_3")
        {
            StartTutorial();
        }
    }

    public override void CloseTip()
    {
        Debug.Log("CloseTip");
        // Only the first close advances the chain; closes at any step other than 0 do nothing.
        if (isStarted && step == 0)
        {
            tower.Light();
            tooltip = Instantiate(Resources.Load("ui.new_tooltip")) as GameObject;
            Vector3 position = tower.cachedTransform.position;
            // The tower hint uses 1.3 times the button arrow offset, while the later hints use
            // 1.6.
            tooltip.GetComponent<NewTooltip>().arrowOffset = NewTooltip.BUTTON_OFFSET * 1.3f;
            tooltip.GetComponent<NewTooltip>().Open(Tooltip.ArrowPos.TopRight, Tooltip.TextType.Rearm1, position, this);
            tooltip.GetComponent<ZoomUIAdapter>().mapPosition = position;
            step = 1;
        }
       
    }

    private void TowerMenuOpenedHandler(object o)
    {
        // Opening the menu of any other tower is ignored.
        if (step == 1 && tower == (o as BaseTower))
        {
            CloseTooltip();
            tower.StopLight();
            // The tower menu window is fetched to light its repair control and to anchor the next
            // hint on its sell button.
            WindowPanelController towerWindow = WindowManager.instance.GetWindowController(WindowTypes.TowerMenu);
            (towerWindow.mainWindowScript as TowerMenu).LightRepair();
            tooltip = Instantiate(Resources.Load("ui.new_tooltip")) as GameObject;
            tooltip.GetComponent<NewTooltip>().arrowOffset = NewTooltip.BUTTON_OFFSET * 1.6f;
            Vector3 position = (towerWindow.mainWindowScript as TowerMenu).sellButton.transform.position;
            tooltip.GetComponent<NewTooltip>().Open(Tooltip.ArrowPos.Right, Tooltip.TextType.Rearm2, position);
            // With targetTransform and an offset, the hint is placed 15 units to the left of the
            // sell button.
            tooltip.GetComponent<ZoomUIAdapter>().targetTransform = (towerWindow.mainWindowScript as TowerMenu).sellButton.transform;
            tooltip.GetComponent<ZoomUIAdapter>().offset = new Vector3(-15, 0);
            step = 2;
        }
    }

    public void Step1(object param)
    {
        // Acts only after the sell-button hint; before that, opening the buy menu is left to other
        // listeners.
        if (step == 2)
        {
            // CloseTooltip is called on the current hint before a new one goes into the shared
            // field.
            CloseTooltip();
            Debug.Log("Step1");
            tooltip = Instantiate(Resources.Load("ui.new_tooltip")) as GameObject;
            tooltip.GetComponent<NewTooltip>().arrowOffset = NewTooltip.BUTTON_OFFSET * 1.6f;
            Vector3 position = GameService.instance.screenUIController.purchasePanel.flamethrowerButton.transform.position;
            tooltip.GetComponent<NewTooltip>().Open(Tooltip.ArrowPos.Right, Tooltip.TextType.Rearm3, position);

            tooltip.GetComponent<ZoomUIAdapter>().targetTransform = GameService.instance.screenUIController.purchasePanel.flamethrowerButton.transform;
            tooltip.GetComponent<ZoomUIAdapter>().offset = new Vector3(-15, -10);
            step = 3;
        }
        
    }

    public void Step2(object param)
    {
        
        if (step == 3)
        {
            CloseTooltip();
            Debug.Log("Step2");
            tooltip = Instantiate(Resources.Load("ui.new_tooltip")) as GameObject;
            tooltip.GetComponent<NewTooltip>().arrowOffset = NewTooltip.BUTTON_OFFSET * 1.6f;
            Vector3 position = GameService.instance.screenUIController.purchasePanel.flamethrowerButton.transform.position;
            // Reuses the BuyTower2 text from the buy-tower tutorial for this step.
            tooltip.GetComponent<NewTooltip>().Open(Tooltip.ArrowPos.Right, Tooltip.TextType.BuyTower2, position);
            tooltip.GetComponent<ZoomUIAdapter>().targetTransform = GameService.instance.screenUIController.purchasePanel.flamethrowerButton.transform;
            tooltip.GetComponent<ZoomUIAdapter>().offset = new Vector3(-15, 0);
            step = 4;
        }
    }

    public void Step3(object param)
    {
        
        if (step == 4)
        {
            Debug.Log("Complete");
            // Moving step past 4 keeps any later confirm, menu or close event from matching a
            // guard.
            step = 100500;
            this.Complete();
            GameService.instance.Play();
        }
    }

    protected override void Unsubscribe()
    {
        EventDispatcher.instance.Unsubscribe(EventTypes.FirstWaveCompleted, FirstWaveCompletedHandler);
        EventDispatcher.instance.Unsubscribe(EventTypes.TowerMenuOpened, TowerMenuOpenedHandler);
        EventDispatcher.instance.Unsubscribe(EventTypes.BuyTowerMenuOpened, Step1);
        EventDispatcher.instance.Unsubscribe(EventTypes.BuyTowerButtonPressed, Step2);
        EventDispatcher.instance.Unsubscribe(EventTypes.BuyTowerButtonConfirmPressed, Step3);
        base.Unsubscribe();
    }
}
