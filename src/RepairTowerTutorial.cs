/*
 * Teaches the player to repair a damaged tower. When a low-health event delivers a tower, the game
 * pauses, the tower is lit and a tooltip is pinned to a map point 20 units below it. Opening that
 * tower's menu moves the tooltip to the repair sprite. After that, a tower-repaired notification
 * turns off the repair highlight, fires RepairTutorialDone, completes the tutorial and resumes
 * play. The handlers are subscribed only if the tutorial is not yet recorded as done.
 */
using System.Runtime.Serialization;
using UnityEngine;

[System.Serializable]
[DataContract]
public class RepairTowerTutorial : BaseTutorial
{
    [System.NonSerialized]
    BaseTower tower;

    protected override void Init()
    {
        base.Init();
        this.type = TutorialType.RepairTower;

        if (!ProfileService.instance.tutorialData.CheckTutorial(type))
        {
            EventDispatcher.instance.Subscribe(EventTypes.FewHealth, FewHealthHandler);
            EventDispatcher.instance.Subscribe(EventTypes.TowerMenuOpened, TowerMenuOpenedHandler);
            CommonEvents.TowerRepaired += RepairTowerHandler;
        }
    }

    protected override void StartTutorial()
    {
        base.StartTutorial();
        tooltip = Object.Instantiate(Resources.Load("ui.new_tooltip")) as GameObject;
        tooltip.GetComponent<NewTooltip>().Open(Tooltip.ArrowPos.TopRight, Tooltip.TextType.ClickToRepair, Vector3.zero);
        tooltip.GetComponent<ZoomUIAdapter>().mapPosition = new Vector3(tower.cachedTransform.position.x, tower.cachedTransform.position.y - 20);
    }

    void FewHealthHandler(object o)
    {
        GameService.instance.Pause();
        // Unsubscribes at once, so only the first low-health event starts the lesson.
        EventDispatcher.instance.Unsubscribe(EventTypes.FewHealth, FewHealthHandler);
        tower = o as BaseTower;
        tower.Light();

        StartTutorial();
    }

    void TowerMenuOpenedHandler(object o)
    {
        // A menu opened for a tower that is not the lit one leaves the tooltip unchanged.
        if (tower == o as BaseTower)
        {
            tower.StopLight();
            WindowPanelController wpc = WindowManager.instance.GetWindowController(WindowTypes.TowerMenu);
            (wpc.mainWindowScript as TowerMenu).LightRepair();

            CloseTooltip();
            tooltip = Object.Instantiate(Resources.Load("ui.new_tooltip")) as GameObject;
            // The arrow offset is based on the button offset rather than the tower offset, because
            // the target is now a menu sprite.
            tooltip.GetComponent<NewTooltip>().arrowOffset = NewTooltip.BUTTON_OFFSET * 1.6f;
            Vector3 position = (wpc.mainWindowScript as TowerMenu).repairSprite.gameObject.transform.position;

            tooltip.GetComponent<NewTooltip>().Open(Tooltip.ArrowPos.BottomRight, Tooltip.TextType.ClickToRepair1, position);
            tooltip.GetComponent<ZoomUIAdapter>().targetTransform = (wpc.mainWindowScript as TowerMenu).repairSprite.gameObject.transform;
            tooltip.GetComponent<ZoomUIAdapter>().offset = new Vector3(0, 0);
        }
    }

    /// <summary>
    /// Completes on any tower repair once the lesson has started; the parameter is not compared
    /// with the lit tower.
    /// </summary>
    void RepairTowerHandler(BaseTower tower)
    {
        // A repair that happens before any low-health event is ignored, because no tower has been
        // chosen yet.
        if (this.tower == null)
            return;
        WindowPanelController wpc = WindowManager.instance.GetWindowController(WindowTypes.TowerMenu);
        (wpc.mainWindowScript as TowerMenu).StopLightRepair();
        EventDispatcher.instance.FireEvent(EventTypes.RepairTutorialDone);
        Complete();
        if (this.tower != null)
            GameService.instance.Play();
    }

    /// <summary>
    /// Removes the low-health, menu and repair subscriptions before the base cleanup.
    /// </summary>
    protected override void Unsubscribe()
    {
        EventDispatcher.instance.Unsubscribe(EventTypes.FewHealth, FewHealthHandler);
        EventDispatcher.instance.Unsubscribe(EventTypes.TowerMenuOpened, TowerMenuOpenedHandler);
        CommonEvents.TowerRepaired -= RepairTowerHandler;
        base.Unsubscribe();
    }
}
