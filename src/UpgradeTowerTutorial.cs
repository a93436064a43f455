/*
 * Teaches the player to upgrade a tower once it reaches its top experience level and the next
 * upgrade is affordable. The experience handler checks that the upgrade named by the tower's first
 * next entry is bought and that level money is at least its game price plus 5. If both hold, it
 * pauses the game, lights the tower and starts the lesson. Starting either jumps straight to the
 * menu stage when that tower's menu is already open, or blocks input around the tower and pins a
 * tooltip to it. The menu stage highlights the first upgrade button, and a build-tower event for
 * the same tower ends the lesson and resumes play.
 */
using System.Runtime.Serialization;
using UnityEngine;

[System.Serializable]
[DataContract]
public class UpgradeTowerTutorial : BaseTutorial
{
    [System.NonSerialized]
    BaseTower tower;

    protected override void Init()
    {
        base.Init();
        this.type = TutorialType.UpgradeTower;
        
        if(!ProfileService.instance.tutorialData.CheckTutorial(type))
        {
            EventDispatcher.instance.Subscribe(EventTypes.MaxLevelExper, MaxLevelExperHandler);
            EventDispatcher.instance.Subscribe(EventTypes.TowerMenuOpened, TowerMenuOpenedHandler);
            EventDispatcher.instance.Subscribe(EventTypes.BuildTower, BuildTowerHandler);
        }
    }

    protected override void StartTutorial()
    {
        base.StartTutorial();

        WindowPanelController wpc = WindowManager.instance.GetWindowController(WindowTypes.TowerMenu);
        // With the menu already open for this tower, the menu stage runs directly instead of
        // waiting for a menu-opened event.
        if (wpc.gameObject.activeInHierarchy && (wpc.mainWindowScript as TowerMenu).Tower == tower) {
            TowerMenuOpenedHandler(tower);
            return;
        }
        
        this.BlockGameExcepting(tower.cachedTransform, 1f, new Vector3(0,2009,0));

        tooltip = Object.Instantiate(Resources.Load("ui.new_tooltip")) as GameObject;
        tooltip.GetComponent<NewTooltip>().arrowOffset = NewTooltip.TOWER_OFFSET;
        tooltip.GetComponent<NewTooltip>().Open(Tooltip.ArrowPos.TopRight, Tooltip.TextType.ClickToUpgrade, Vector3.zero, this);
        tooltip.GetComponent<ZoomUIAdapter>().mapPosition = new Vector3(tower.cachedTransform.position.x, tower.cachedTransform.position.y);
    }

    void MaxLevelExperHandler(object o)
    {
        // Example: with a game price of 100, money must be at least 105. At 104 nothing happens,
        // and the handler stays subscribed for the next event.
        if(ProfileService.instance.purchasesData.GetPurchaseItem((o as BaseTower).descriptor.next[0].type, (o as BaseTower).descriptor.next[0].upgradeLevel).bought &&
           ProfileService.instance.currentLevelData.money >= ProfileService.instance.purchasesData.GetPurchaseItem((o as BaseTower).descriptor.next[0].type, (o as BaseTower).descriptor.next[0].upgradeLevel).GetDescriptor().gamePrice + 5){
            GameService.instance.Pause();
            tower = o as BaseTower;
            tower.Light();
            // Removed here instead of in Unsubscribe, so only the first qualifying tower starts
            // the lesson.
            EventDispatcher.instance.Unsubscribe(EventTypes.MaxLevelExper, MaxLevelExperHandler);
            StartTutorial();
        }
    }

    void TowerMenuOpenedHandler(object o)
    {
        if (tower == o as BaseTower)
        {
            tower.StopLight();
            WindowPanelController wpc = WindowManager.instance.GetWindowController(WindowTypes.TowerMenu);
            (wpc.mainWindowScript as TowerMenu).LightUpgrade();
            // Input is blocked except around the first upgrade button, and the tooltip tracks that
            // button's transform.
            this.BlockGameExcepting((wpc.mainWindowScript as TowerMenu).updateButtons[0].transform, 1.3f, new Vector3(-13, -9f, 0));

            tooltip = Object.Instantiate(Resources.Load("ui.new_tooltip")) as GameObject;
            tooltip.GetComponent<NewTooltip>().arrowOffset = NewTooltip.TOWER_OFFSET * 1.3f;
            tooltip.GetComponent<NewTooltip>().Open(Tooltip.ArrowPos.Right, Tooltip.TextType.ClickToUpgrade1, Vector3.zero);
            tooltip.GetComponent<ZoomUIAdapter>().targetTransform = (wpc.mainWindowScript as TowerMenu).updateButtons[0].transform;
            tooltip.GetComponent<ZoomUIAdapter>().offset = new Vector3(-15, -10);
        }
    }

    void BuildTowerHandler(object o)
    {
        // Only a build event that carries the lit tower ends the lesson.
        if (tower == o as BaseTower)
        {
            WindowPanelController wpc = WindowManager.instance.GetWindowController(WindowTypes.TowerMenu);
            (wpc.mainWindowScript as TowerMenu).StopLightUpgrade();
            UnblockGame();
            Complete();
            GameService.instance.Play();
        }
    }

    /// <summary>
    /// The experience subscription is not removed here; its handler drops it when the lesson
    /// starts.
    /// </summary>
    protected override void Unsubscribe()
    {
        EventDispatcher.instance.Unsubscribe(EventTypes.TowerMenuOpened, TowerMenuOpenedHandler);
        EventDispatcher.instance.Unsubscribe(EventTypes.BuildTower, BuildTowerHandler);
        base.Unsubscribe();
    }
}
