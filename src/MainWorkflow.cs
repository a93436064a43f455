/*
 * Runs the game's scene flow from one persistent instance: the first copy to wake registers with
 * GameService, loads the save and survives scene loads, and later copies destroy themselves. Menu
 * and map are built from Resources on first use and reused. Leaving a level stores a loadType and
 * loads StartScene, and OnLevelWasLoaded acts on that value before resetting it to Default.
 */
using Common;
using Common.Marketing;
using Common.Statistic;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

class MainWorkflow : MonoBehaviour
{
    public GameObject FirstLevelSplash;

    /// <summary>
    /// Mission name set before each load of the Level scene and read again when returning to the
    /// map to pick its world.
    /// </summary>
    public string LoadedMission { get; set; }

    const string mainMenuPrefab = "ui.main.menu";
    const string mapPrefab = "ui.map";
    
    GameObject _mainMenu;
    GameObject _map;

    GameObject mainMenu
    {
        get
        {
            // Unity's overloaded null comparison also treats a destroyed object as null, so a menu
            // that was destroyed is instantiated again from the prefab.
            if (_mainMenu == null)
            {
                _mainMenu = Instantiate(Resources.Load(mainMenuPrefab)) as GameObject;
            }
            return _mainMenu;
        }
    }

    GameObject map
    {
        get
        {
            if (_map == null)
            {
                _map = Instantiate(Resources.Load(mapPrefab)) as GameObject;
            }
            return _map;
        }
    }

    public GameObject GetMap()
    {
        return _map;
    }

    /// <summary>
    /// True when no save file existed in Awake; SplashClosed then sends the player straight into
    /// mission_01 instead of the menu.
    /// </summary>
    bool firstTimeExecuted;
    /// <summary>
    /// Tells OnLevelWasLoaded what to show after the next StartScene load; the methods that leave a
    /// level set it before loading, and it returns to Default once handled.
    /// </summary>
    StartSceneLoadType loadType = StartSceneLoadType.Default;

    public tk2dTextMesh statsMesh;

    void Awake()
    {
        bool hasSave = SaveLoader.isSaveFileExists();
        firstTimeExecuted = !hasSave;

        // Only the first instance registers and loads the save; a copy created when StartScene
        // loads again is destroyed, so it shows no menu and counts no play time.
        if (GameService.instance.mainWorkflow == null)
        {
        	DontDestroyOnLoad (gameObject);
            GameService.instance.mainWorkflow = this;
            SaveLoader.Load();
        }
        else
        {
            enabled = false;
            Destroy(gameObject);
            return;
        }

        // Each window is opened and closed at once, and its object is then kept across scene
        // loads.
        var window = WindowManager.instance.OpenWindow(WindowTypes.Bank);
        WindowManager.instance.TryClose(WindowTypes.Bank);
        DontDestroyOnLoad(window.gameObject);

        window = WindowManager.instance.OpenWindow(WindowTypes.PauseMenu);
        WindowManager.instance.TryClose(WindowTypes.PauseMenu);
        DontDestroyOnLoad(window.gameObject);

        window = WindowManager.instance.OpenWindow(WindowTypes.MagicShop);
        WindowManager.instance.TryClose(WindowTypes.MagicShop);
        DontDestroyOnLoad(window.gameObject);

        window = WindowManager.instance.OpenWindow(WindowTypes.UpgradesShop);
        WindowManager.instance.TryClose(WindowTypes.UpgradesShop);
        DontDestroyOnLoad(window.gameObject);
    }

    void OnLevelWasLoaded()
    {
        if (GameService.instance.mainWorkflow != this)
        {
            return;
        }
        switch (loadType)
        {
            case StartSceneLoadType.Default:
                break;
            case StartSceneLoadType.MainMenu:
                ShowMainMenu();
                break;
            case StartSceneLoadType.Map:
                FromLevelToMapComplete();
                break;
            case StartSceneLoadType.NextLevel:
                FromLevelToMapIncomplete();
                break;
        }
        loadType = StartSceneLoadType.Default;
    }

    void OnEnable()
    {
        // Started by name, because StopCoroutine with a string only stops coroutines started with
        // that same string.
        StartCoroutine("AddPlayTime");
    }

    void OnDisable()
    {
        StopCoroutine("AddPlayTime");
    }

    IEnumerator AddPlayTime()
    {
        // Real time ignores timeScale; every 15 seconds adds 0.25, so starting at 0 s the
        // deadlines are 15, 30, 45 and by 31 s AllPlayTime has grown by 0.5.
        float timeToChange = Time.realtimeSinceStartup + 15;
        while (true)
        {
            if (Time.realtimeSinceStartup > timeToChange && ProfileService.instance != null)
            {
                
                ProfileService.instance.StatData.AllPlayTime += 0.25f;
                timeToChange += 15;
            }
            yield return null;
        }
    }

    void Start()
    {
        SplashClosed();
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }

    void Update()
    {
        // The level is won once the wave index has passed the last wave while lives remain and the
        // screen UI is active; FinishLevel deactivates that UI, so this check fires only once per
        // level.
        if (ProfileService.instance.currentLevelData != null && GameService.instance.levelManager != null && GameService.instance.levelManager.waveManager != null && GameService.instance.screenUIController.gameObject.activeInHierarchy &&
            GameService.instance.levelManager.waveManager.currentWave >= GameService.instance.levelManager.waveManager.waves.Count &&
            ProfileService.instance.currentLevelData.lives > 0)
        {
            FinishLevel();
            return;
        }
        if (SingletonMonoBehaviour<BuildVersions>.Instance.IsCheatsEnabled)
        {
            // With cheats on, a third finger touching down also toggles the cheat panel.
            if (Input.GetButtonUp("Cheats") || (Input.touchCount == 3 && Input.GetTouch(2).phase == TouchPhase.Began))
                Cheats.OpenOrClose();
        }
        // GetButton is true on every frame the button is held, unlike GetButtonUp above, so the
        // XML reload repeats while it stays down.
        if (SingletonMonoBehaviour<BuildVersions>.Instance.IsCheatsEnabled && Input.GetButton("ReloadXML"))
        {
            Cheats.ReloadLevelXML();
        }
    }

    void SplashClosed()
    {
        // Without a save the menu is skipped and mission_01 starts after its splash; otherwise the
        // menu appears and music starts.
        if (firstTimeExecuted)
        {
            StartCoroutine(GoToLevel1());
        }
        else
        {
            ShowMainMenu();
            GameService.instance.soundManager.PlayMusic();
        }
    }

    IEnumerator GoToLevel1()
    {
    	Instantiate(FirstLevelSplash);
        yield return null;
    	ToLevel ("mission_01");
    }

    public void ShowMainMenu()
    {
        var menu = mainMenu;
        menu.SetActive(true);


        GameService.instance.soundManager.SetMusic("music_menu");
        var profile = ProfileService.instance;
        if (profile != null)
        {
            // A due gift with a non-empty reward array opens DailyPresents; in every other case
            // the PayerId unit is tried, and the CbfreeId unit only if that fails in a free build.
            if (profile.dailyGifts.GivePresent())
            {
                int[] rewards = profile.dailyGifts.GetReward();
                if (rewards != null && rewards.Length > 0)
                {
                    var resultWindow = WindowManager.instance.OpenWindow(WindowTypes.DailyPresents);
                    var window = (DailyPresents)resultWindow.mainWindowScript;
                    window.Init();
                }
                else if (!SingletonMonoBehaviour<Mopub>.Instance.MopubUnits[Mopub.PayerId].TryToShow() && SingletonMonoBehaviour<BuildVersions>.Instance.IsFree)
                {
                    SingletonMonoBehaviour<Mopub>.Instance.MopubUnits[Mopub.CbfreeId].TryToShow();
                }
            } 
            else if (!SingletonMonoBehaviour<Mopub>.Instance.MopubUnits[Mopub.PayerId].TryToShow() && SingletonMonoBehaviour<BuildVersions>.Instance.IsFree)
            {
                SingletonMonoBehaviour<Mopub>.Instance.MopubUnits[Mopub.CbfreeId].TryToShow();
            }
        }

        CommonEvents.PlayerPlayAgain(ProfileService.instance.everyDayManager.PlayDaysInARow);
    }

    public void FromMainMenuToMap()
    {
        var map = this.map;
        map.SetActive(true);
        var controller = map.GetComponent<Map>();
        controller.Init();
    }

    public void FromMapToMainMenu()
    {
        var map = this.map;
        map.SetActive(false);
        ShowMainMenu();
    }

    public void FromLevelToMainMenu()
    {
        // loadType must be set before the load so OnLevelWasLoaded shows the menu; all
        // EventDispatcher listeners are cleared before StartScene loads.
        loadType = StartSceneLoadType.MainMenu;
        ProfileService.instance.currentLevelData = null;
        EventDispatcher.instance.ClearAll();
		Application.LoadLevel ("StartScene");
        if (!SingletonMonoBehaviour<Mopub>.Instance.MopubUnits[Mopub.PayerId].TryToShow() && SingletonMonoBehaviour<BuildVersions>.Instance.IsFree)
        {
            SingletonMonoBehaviour<Mopub>.Instance.MopubUnits[Mopub.CbfreeId].TryToShow();
        }
    }

    public void FromLevelToMapWithLevels()
    {
        GameService.instance.soundManager.SetMusic("music_menu");
        loadType = StartSceneLoadType.NextLevel;
        var missionName = ProfileService.instance.currentLevelData.MissionName;
        // After mission_01, mission_04 or mission_06, listeners for the two between-levels shop
        // events are kept and all others cleared; after any other mission every listener is
        // cleared.
        if (missionName == "mission_01" ||
            missionName == "mission_06" || 
            missionName == "mission_04")
        {
            var partList = new List<EventTypes>();
            partList.Add(EventTypes.CloseShopBeetweenLevels);
            partList.Add(EventTypes.OpenShopBeetweenLevels);
            EventDispatcher.instance.ClearAllExcept(partList);
        }
        else
        {
            EventDispatcher.instance.ClearAll();
        }
        Application.LoadLevel("StartScene");
    }

    /// <summary>
    /// Runs from OnLevelWasLoaded after a NextLevel load: it picks the world of the mission the
    /// current one opens, or of the current one when none opens, clears currentLevelData, shows the
    /// map on that world and opens the upgrades shop.
    /// </summary>
    public void FromLevelToMapIncomplete()
    {
        bool possibleInterstitial = false;
        if (ProfileService.instance.currentLevelData != null)
        {

            LoadedMission = GetNextLevel();
            var missionName = ProfileService.instance.currentLevelData.MissionName;
            // Same three missions as in FromLevelToMapWithLevels, so the same two shop events keep
            // their listeners here.
            possibleInterstitial = missionName == "mission_01" ||
                                   missionName == "mission_06" || 
                                   missionName == "mission_04";
            if (string.IsNullOrEmpty(LoadedMission))
            {
                LoadedMission = missionName;
            }
        }
		// If currentLevelData was already null, LoadedMission keeps the mission from the last load
		// and that world is shown.
		WorldTypes nextWorld = MissionMetods.GetWorldDescriptor(LoadedMission).worldType;

        ProfileService.instance.currentLevelData = null;

        var map = this.map;
        map.SetActive(true);
        map.GetComponent<Map>().ToWorld(nextWorld);
        if (possibleInterstitial)
        {
            var partList = new List<EventTypes>();
            partList.Add(EventTypes.CloseShopBeetweenLevels);
            partList.Add(EventTypes.OpenShopBeetweenLevels);
            EventDispatcher.instance.ClearAllExcept(partList);
        }
        else
        {
            EventDispatcher.instance.ClearAll();
        }
        var res = WindowManager.instance.OpenWindow(WindowTypes.UpgradesShop);
        ((Shop)res.mainWindowScript).InitAfterFinish();
    }

    public void FromLevelToMap()
    {
        GameService.instance.soundManager.SetMusic("music_menu");
        loadType = StartSceneLoadType.Map;
        EventDispatcher.instance.ClearAll();
		Application.LoadLevel ("StartScene");
    }

    /// <summary>
    /// Same world choice as FromLevelToMapIncomplete, but with no listener clearing and no upgrades
    /// shop.
    /// </summary>
    public void FromLevelToMapComplete()
    {
        if (ProfileService.instance.currentLevelData != null)
        {
            LoadedMission = GetNextLevel();
            if (string.IsNullOrEmpty(LoadedMission))
            {
                LoadedMission = ProfileService.instance.currentLevelData.MissionName;
            }
        }
        WorldTypes nextWorld = MissionMetods.GetWorldDescriptor(LoadedMission).worldType;

        ProfileService.instance.currentLevelData = null;
        
        var map = this.map;
        map.SetActive(true);
        map.GetComponent<Map>().ToWorld(nextWorld);
    }

    /// <summary>
    /// Marks the mission played and records its start before loading; a saved state for the same
    /// mission opens a dialog with LoadLevel and ForgetSavedLevel, one for another mission is
    /// dropped.
    /// </summary>
    public void ToLevel(string missionName)
    {
	    var ps = ProfileService.instance;
        if (ps == null)
        {
            return;
        }
        SingletonMonoBehaviour<SpecialOfferLogic>.Instance.recentlyPlayedMissionName = missionName;
        ps.StatData.RegStartingPlayingLevel();
        ps.MissionsData[missionName].played = true;
        if (ps.beetweenWavesData.currentLevelData != null)
        {
            if (ps.beetweenWavesData.currentLevelData.MissionName == missionName)
            {
                var resultWindow = WindowManager.instance.OpenWindow(WindowTypes.Dialog);
                var dialog = (Dialog)resultWindow.mainWindowScript;
                dialog.Init(LoadLevel, ForgetSavedLevel, DialogTextTypes.ContinuePrev);
            }
            else
            {
                LoadedMission = missionName;
                ps.beetweenWavesData = null;
                Application.LoadLevel("Level");
            }
        }
        else
        {
            LoadedMission = missionName;    
            Application.LoadLevel("Level");
        }
    }

    public void LoadLevel()
    {
        LoadedMission = ProfileService.instance.beetweenWavesData.currentLevelData.MissionName;
        Application.LoadLevel("Level");
    }

    void ForgetSavedLevel()
    {
        // Keeps the saved mission name but clears its saved level data before loading, unlike
        // LoadLevel.
        LoadedMission = ProfileService.instance.beetweenWavesData.currentLevelData.MissionName;
        ProfileService.instance.beetweenWavesData.currentLevelData = null;
        Application.LoadLevel("Level");
    }

    /// <summary>
    /// Returns the first entry of the current mission's openedLevels; with none opened or no active
    /// level it returns an empty string, which callers replace with the current mission.
    /// </summary>
    string GetNextLevel()
    {
        if (ProfileService.instance.currentLevelData != null)
        {
            string missionName = ProfileService.instance.currentLevelData.MissionName;
            MissionDescriptor descr = MissionMetods.GetMissionDescriptor(missionName);
            return descr.openedLevels.Length > 0 ? descr.openedLevels[0] : string.Empty;
        }
        return string.Empty;
    }

    public void FromLevelToTourn()
    {
        // TournWindow has no case in OnLevelWasLoaded, so StartScene loads without showing the
        // menu or the map.
        loadType = StartSceneLoadType.TournWindow;
        EventDispatcher.instance.ClearAll();
		Application.LoadLevel ("StartScene");
    }

    public void RestartLevel()
    {
        // Both saved states are cleared and LoadedMission is left unchanged, so the Level scene
        // loads again for the same mission name.
        EventDispatcher.instance.ClearAll();
        ProfileService.instance.currentLevelData = null;
        ProfileService.instance.beetweenWavesData = null;
        Application.LoadLevel("Level");
    }

    public void FinishLevel()
    {
        // Only the between-waves copy is cleared; the profile's own currentLevelData stays for the
        // coroutine, which marks it finished and logs its result.
        ProfileService.instance.beetweenWavesData.currentLevelData = null;
        GameService.instance.screenUIController.gameObject.SetActive(false);
        GameService.instance.soundManager.SetMusic("music_menu");
        VictoryWindow.InitStats();

        StartCoroutine(FinishLevelCoroutine());
    }


    IEnumerator FinishLevelCoroutine()
    {
        var ps = ProfileService.instance;
        GameService.instance.Pause();

        ps.currentLevelData.finished = true;

        GameService.instance.screenUIController.HideTopPanel(true);

        ps.StatData.LogLevelResult(ps.currentLevelData.result);

        var res = WindowManager.instance.OpenWindow(WindowTypes.VictoryWindow);
        var vw = (VictoryWindow)res.mainWindowScript;
        vw.Init();
        yield return null;
    }

    void OnApplicationFocus(bool hasFocus)
    {
        // A focus change while playing pauses the game whether focus is gained or lost; losing
        // focus also saves, and regaining it calls CheckPlayTime.
        if (GameService.instance.mode == GameModes.Play)
        {
            GameService.instance.Pause();
        }	
        if (!hasFocus)
        {
            SaveLoader.Save(false);
        }
        else
        {
            ProfileService.instance.everyDayManager.CheckPlayTime();
        }
    }
}
