using System;
using System.Collections.Generic;
using Assets.Scripts.GameModeSceneScripts.GameContentScripts;
using Common;
using Common.Belnotia;
using Common.Marketing;
using Common.Purchases;
using Common.Social.Facebook;
using Common.Social.Twitter;
using Common.Statistic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The host's part of loading a scene: the root objects the scene would hold, with their inspector
/// fields, woken together once all exist; a level's HUD view comes last. Objects kept from an earlier
/// load (DontDestroyOnLoad) are not made again.
/// </summary>
public static class Scenes
{
    static readonly List<GameObject> roots = new List<GameObject>();

    public static void Build(string scene)
    {
        roots.Clear();
        if (scene == "StartScene") BuildStartScene();
        else if (scene == "Level") BuildLevel();
        else throw new ArgumentException("No scene " + scene);
        foreach (var root in roots) root.SetActive(true);
        roots.Clear();
        if (scene == "Level") Object.Instantiate(Resources.Load("ui.hud"));
        // The menus and the map are not zoomed: their camera's zoom waits switched off, as the
        // options' restart leaves it; only a level's camera zooms.
        else Camera.main.GetComponent<ZoomMechanicsSwitcher>().activeZoomMechanics.Active = false;
    }

    static GameObject Root(string name, params Type[] components)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        foreach (var c in components) go.AddComponent(c);
        roots.Add(go);
        return go;
    }

    static bool Kept<T>() where T : Object
    {
        return Object.FindObjectOfType<T>() != null;
    }

    static void Cameras()
    {
        // First, so that the cameras' CameraInitializator finds CamerasManager when they wake.
        Root("Input", typeof(CamerasManager), typeof(MouseDispatcher));
        var main = Root("Main Camera", typeof(Camera), typeof(ZoomForCamera_Mouse), typeof(ZoomForCamera_TouchScreen), typeof(ZoomMechanicsSwitcher), typeof(CameraInitializator));
        main.tag = "MainCamera";
        main.transform.position = new Vector3(0, 0, -1000);
        main.GetComponent<Camera>().cullingMask = 1;
        main.GetComponent<CameraInitializator>().camera = main.GetComponent<Camera>();
        var ui = Root("UI Camera", typeof(Camera), typeof(CameraInitializator));
        ui.transform.position = new Vector3(0, 2000, -1000);
        var uiCamera = ui.GetComponent<Camera>();
        uiCamera.cullingMask = ~1;
        uiCamera.depth = 1;
        ui.GetComponent<CameraInitializator>().camera = uiCamera;
    }

    static void BuildStartScene()
    {
        Cameras();
        Root("EffectManager", typeof(EffectManager));
        // Not kept across loads: the scene makes it anew each time it loads.
        Root("PlatformAchievements", typeof(PlatformAchievements));
        if (Kept<MainWorkflow>()) return;

        // The build's flavour, which Unity's build set in the inspector: GAME_BUILD (a Types name)
        // and GAME_CHEATS=1.
        var build = Root("BuildVersions", typeof(BuildVersions)).GetComponent<BuildVersions>();
        var buildType = Environment.GetEnvironmentVariable("GAME_BUILD");
        if (!string.IsNullOrEmpty(buildType)) build.CurrentType = (BuildVersions.Types)Enum.Parse(typeof(BuildVersions.Types), buildType);
        build.IsCheatsEnabled = Environment.GetEnvironmentVariable("GAME_CHEATS") == "1";
        Root("ExceptionHandler", typeof(ExceptionHandler));
        Root("InnAppSystem", typeof(InnAppSystem)).GetComponent<InnAppSystem>().JsonConfig = Resources.Load<TextAsset>("config/purchases");
        Root("PurchaseConsumer", typeof(PurchaseConsumer)).GetComponent<PurchaseConsumer>().JsonConfig = Resources.Load<TextAsset>("config/purchases");
        Root("BelnotiaServices", typeof(BelnotiaServices)).GetComponent<BelnotiaServices>().JsomConfig = Resources.Load<TextAsset>("config/belnotia");
        Root("BelnotiaBilling", typeof(BelnotiaBilling));
        var facebook = Root("FBManager", typeof(FBManager));
        Root("TWManager", typeof(TWManager));
        var report = Root("ReportSystem", typeof(ReportSystem));
        var reporters = new List<Transform>();
        foreach (var type in new[] { typeof(FlurryReporter), typeof(ParseStatistic), typeof(ParseDB) })
        {
            var r = Child(report, type.Name);
            r.gameObject.AddComponent(type);
            reporters.Add(r);
        }
        reporters.Add(facebook.transform);
        report.GetComponent<ReportSystem>().Reporters = reporters.ToArray();
        Root("Mopub", typeof(Mopub));
        Root("ParseInitialize", typeof(ParseInitialize));
        Root("ParseProfileSaver", typeof(ParseProfileSaver));
        Root("MyAchievementSystem", typeof(MyAchievementSystem));
        Root("RemoteActionsReceiver", typeof(RemoteActionsReceiver));
        Root("SpecialOffers", typeof(SpecialOfferController), typeof(SpecialOfferLogic));

        // MainWorkflow first: it loads the save, whose volumes SoundManager reads as it wakes.
        var workflow = Root("MainWorkflow", typeof(MainWorkflow), typeof(SoundManager), typeof(VideoForChiters));
        workflow.GetComponent<MainWorkflow>().FirstLevelSplash = (GameObject)Resources.Load("ui.first.splash");
    }

    static void BuildLevel()
    {
        Cameras();
        Root("EffectManager", typeof(EffectManager));
        Root("TimeManager", typeof(TimeManager));
        Root("AttackMarkerManager", typeof(AttackMarkerManager));
        var bastion = Root("Bastion", typeof(Bastion));
        bastion.GetComponent<Bastion>().overlay = Child(bastion, "Overlay").gameObject.AddComponent<tk2dSprite>();
        var level = Root("LevelManager", typeof(NewWaveManager), typeof(NewLevelManager));
        var levelManager = level.GetComponent<NewLevelManager>();
        levelManager.waveManager = level.GetComponent<NewWaveManager>();
        levelManager.backgroundSprite = Child(level, "Background").gameObject.AddComponent<tk2dSprite>();
        levelManager.backgroundSprite1 = Child(level, "Background1").gameObject.AddComponent<tk2dSprite>();
        levelManager.towerTargetsParent = Child(level, "TowerPlaces");
        levelManager.towersParent = Child(level, "Towers");
        levelManager.waveManager.attackersParent = Child(level, "Attackers");
    }

    static Transform Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child.transform;
    }
}
