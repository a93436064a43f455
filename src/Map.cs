/*
 * Shows the level map. Init fills the level scroll panel with one world map prefab per active
 * world and switches the view from the worlds region to the levels region. It also arms a one-shot
 * timer, so LateUpdate asks SpecialOfferLogic to check offers about a second later. Pressing
 * Escape with no window open calls FromLevelsToWorlds, which tears the level view down and hands
 * control to the main workflow. ToWorld rebuilds the panel through Init and scrolls to one world,
 * and the button handlers open the shop, options, achievements and bank windows.
 */
using UnityEngine;

class Map : BaseBehaviour
{
    private bool created = false;
    public ScrollPanel levelPanel;
    public Camera levelsCamera;
    public GameObject levelsRegion;
    public ResourcesPanel resPanel;
    public ScrollPanel worldPanel;
    public GameObject worldsRegion;
    
    private SpecialOfferLogic sol;

    private string levelElementPrefab = "ui.map.level.element";
    private string levelPagePrefab = "ui.map.level.page.element";
    private string worldElementPrefab = "ui.map.world.panel.element";
    private string worldMapPrefab = "ui.map.world";

    public float checkOffersDelay = 1f;
    /// <summary>
    /// Negative means idle; Init sets it to a small positive value so LateUpdate starts counting,
    /// and it returns to -1 after one check.
    /// </summary>
    private float checkOffersTimer = -1f;

    public void Init()
    {       
        //init levels
        levelPanel.Clear();

        foreach(WorldTypes worldType in MissionMetods.ActiveWorlds)
        {
            // The prefab name is the base name plus the world's enum value plus one, so value 0
            // gives "ui.map.world1"; the null check skips a result that isn't a GameObject.
            GameObject go = Instantiate(Resources.Load(worldMapPrefab + ((int)worldType + 1))) as GameObject;
            if(go != null)
            {
                go.GetComponent<WorldMapScript>().Init(worldType, levelsCamera);
                levelPanel.AddElement(go.transform);
            }
        }
        
        levelPanel.UpdatePoints();

        levelsCamera.enabled = true;
        levelsRegion.SetActive(true);
        worldsRegion.SetActive(false);
        resPanel.Init(false, false, true, true);

        sol = SpecialOfferLogic.Instance;
        checkOffersTimer = 0.01f;
    }

    void LateUpdate()
    {
        if (Input.GetKeyUp(KeyCode.Escape) && WindowManager.instance.TopWindow == null)
        {
            this.FromLevelsToWorlds();
        }

        if (checkOffersTimer > 0)
        {
            // Example: starting at 0.01 with a delay of 1, the check runs on the first frame whose
            // accumulated time pushes the value past 1.
            checkOffersTimer += Time.deltaTime;
            if (checkOffersTimer > checkOffersDelay)
            {
                sol.CheckOffers();
                checkOffersTimer = -1;
            }
        }
    }

    public void FromLevelsToWorlds()
    {
        levelsCamera.enabled = false;
        levelsRegion.SetActive(false);
        worldsRegion.SetActive(true);
        levelPanel.Clear();

        GameService.instance.mainWorkflow.FromMapToMainMenu();
    }

    public void ToWorld(WorldTypes worldType)
    {
        Init();

        levelsCamera.enabled = true;
        levelsRegion.SetActive(true);
        worldsRegion.SetActive(false);

        // The world's enum value is used directly as the page index of the panel.
        levelPanel.GoToIndex((int)worldType);
    }

    public void FromMapToMainMenu()
    {
    }

    #region menu click
    public void ShopButtonClick()
    {
        if (WindowManager.instance.TopWindow == null)
        {
            WindowPanelController windowPanel = WindowManager.instance.OpenWindow(WindowTypes.UpgradesShop);
            (windowPanel.mainWindowScript as Shop).Init();
        }
    }

    public void OptionsButtonClick()
    {
       WindowPanelController windowPanel= WindowManager.instance.OpenWindow(WindowTypes.Options);
       (windowPanel.mainWindowScript as OptionsController).Init();
    }

    public void AchievButtonClick()
    {
        WindowPanelController windowPanel = WindowManager.instance.OpenWindow(WindowTypes.Achievements);

        (windowPanel.mainWindowScript as AchievementWindow).Init(false);
    }

    public void mCoinButtonClick()
    {
        WindowPanelController windowPanel = WindowManager.instance.OpenWindow(WindowTypes.BankMap);

        (windowPanel.mainWindowScript as BankController).Init(1);
    }

    public void MagicButtonClick()
    {
        if (WindowManager.instance.TopWindow == null)
        {
            WindowPanelController windowPanel = WindowManager.instance.OpenWindow(WindowTypes.MagicShop);
            (windowPanel.mainWindowScript as Shop).Init();
        }
    }
    #endregion
}
