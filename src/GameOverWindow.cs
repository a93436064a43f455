/*
 * Game-over window. Init takes the between-wave level data out of ProfileService and keeps it,
 * starts the fire effects and shows text in the current language. It then hides the buttons for up
 * to 6 seconds; any mouse click shows them early. Restoring the base, with gold or for an
 * interstitial, sets lives, puts the kept data back and closes the window. While the window is
 * open, opening the Bank window hides it and closing the Bank shows it again.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Language;
using UnityEngine;
using Common;
using Common.Statistic;

internal class GameOverWindow : MainWindowScript
{
    public int RestoreCoinPrice = 50;
    public int RestoreHpForInterstitial = 5;
    /// <summary>
    /// Between-wave data removed from ProfileService in Init and handed back in RestroreBase.
    /// </summary>
    private CurrentLevelData _save;
    public GameObject fire;
    /// <summary>
    /// Set by any mouse down after Init; it ends WaitCoroutine early.
    /// </summary>
    private bool skip;
    public GameObject ButtonsBlock;
    public GameObject EngText;
    public GameObject RuText;

    /// <summary>
    /// True from Init until a restore; only then do the Bank open and close events hide or show
    /// this window.
    /// </summary>
    private bool _opened;
    public GameObject FireSystem;
    public tk2dTextMesh FullHealthTextOnButton;

    private void Awake()
    {
        CommonEvents.WindowClosed += OnBankClosed;
        CommonEvents.WindowOpened += OnBankOpened;

    }

    void OnDestroy()
    {
        CommonEvents.WindowClosed -= OnBankClosed;
        CommonEvents.WindowOpened -= OnBankOpened;
        MouseDispatcher.instance.onMouseDown -= MouseDownHandler;
    }



    public void OnBankClosed(WindowTypes windowType)
    {
        if( windowType == WindowTypes.Bank && _opened)
        {
            gameObject.SetActive(true);
        }
    }
    
    public void OnBankOpened(WindowTypes windowType)
    {
        if (windowType == WindowTypes.Bank && _opened)
        {
            gameObject.SetActive(false);
        }
    }
    
    public void Init()
    {
        // The kept data is cleared from ProfileService here and comes back only through
        // RestroreBase.
        _save = ProfileService.instance.beetweenWavesData.currentLevelData;
        ProfileService.instance.beetweenWavesData.currentLevelData = null;

        if (fire != null)
        {
            EffectsController effectsController = fire.GetComponent<EffectsController>();
            if (effectsController != null)
            {
                // Draws the fire one order above this window's renderer on the same sorting layer.
                effectsController.SetDeepAndLayer(renderer.sortingLayerName, renderer.sortingOrder + 1);
            }
        }
        if (FireSystem != null)
        {
            FireSystem.GetComponent<EffectsController>().Stop();
            FireSystem.GetComponent<EffectsController>().PlayOneSpeed();
        }

        // Russian shows RuText; any other language shows EngText.
        EngText.SetActive(LanguageParser.CurrentTranslition() != SystemLanguage.Russian);
        RuText.SetActive(LanguageParser.CurrentTranslition() == SystemLanguage.Russian);
        // Removed first so that a second Init keeps one subscription; OnDestroy removes it.
        MouseDispatcher.instance.onMouseDown -= MouseDownHandler;
        MouseDispatcher.instance.onMouseDown += MouseDownHandler;
        FullHealthTextOnButton.text = ProfileService.instance.currentLevelData.GetMaxHpWithBonus().ToString();
        ButtonsBlock.SetActive(false);
        StartCoroutine(Show());
        // Each Init shifts the window another 2000 units along x.
        Vector3 pos = gameObject.transform.position;
        pos.x += 2000;
        gameObject.transform.position = pos;
        _opened = true;
    }

    /// <summary>
    /// Yields before subtracting, so the wait lasts at least one frame, and the skip flag is
    /// checked after each step.
    /// </summary>
    private IEnumerator WaitCoroutine(float time)
    {
        float timer = time;
        while (timer > 0)
        {
            yield return null;
            timer -= Time.deltaTime;
            if (skip)
            {
                break;
            }
        }
    }

    private IEnumerator Show()
    {
        yield return StartCoroutine(WaitCoroutine(6f));

        ButtonsBlock.SetActive(true);
    }

    public void RestartButtonClick()
    {
        GameService.instance.mainWorkflow.RestartLevel();
    }
    public void MainMenuButtonClick()
    {
        GameService.instance.mainWorkflow.FromLevelToMainMenu();
    }
    public void LevelMapButtonClick()
    {
        GameService.instance.mainWorkflow.FromLevelToMap();
    }

    public void OpenShopButtonClick()
    {
        WindowPanelController controller = WindowManager.instance.OpenWindow(WindowTypes.UpgradesShop);
        (controller.mainWindowScript as Shop).Init();
    }

    /// <summary>
    /// With less gold than RestoreCoinPrice (for example 40 against 50), it opens the Bank instead.
    /// Otherwise it pays, restores full bonus HP and reports the level and wave.
    /// </summary>
    private void RestoreForGoldClicked()
    {
        if (ProfileService.instance.commonData.gold < RestoreCoinPrice)
        {
            WindowPanelController controller = WindowManager.instance.OpenWindow(WindowTypes.Bank);
            (controller.mainWindowScript as BankController).Init(1);
        }
        else
        {
            GameService.instance.screenUIController.gameObject.SetActive(true);
            ProfileService.instance.commonData.gold -= RestoreCoinPrice;
            CurrentLevelData data = ProfileService.instance.currentLevelData;
            RestroreBase(data.GetMaxHpWithBonus());
            SingletonMonoBehaviour<ReportSystem>.Instance.ReportEvent("BaseRestoredByCoins", new Dictionary<string, object>
            {
                {"level", data.MissionName}, 
                {"wave", GameService.instance.levelManager.waveManager.waveIndex}
            });
        }
    }

    private void RestoreByInterstitialClicked()
    {
        RestroreBase(RestoreHpForInterstitial);
        CurrentLevelData data = ProfileService.instance.currentLevelData;
        SingletonMonoBehaviour<ReportSystem>.Instance.ReportEvent("BaseRestoredByVideoInterstitial", new Dictionary<string, object>
        {
            {"level", data.MissionName}, 
            {"wave", GameService.instance.levelManager.waveManager.waveIndex}
        });
    }

    /// <summary>
    /// The order matters here. _opened is cleared before Close, so later Bank events no longer
    /// toggle this window, and lives are set to hp instead of added.
    /// </summary>
    private void RestroreBase(int hp)
    {
        GameService.instance.screenUIController.gameObject.SetActive(true);
        ProfileService.instance.currentLevelData.finished = false;
        ProfileService.instance.currentLevelData.lives = hp;
        ProfileService.instance.beetweenWavesData.currentLevelData = _save;

        _opened = false;

        windowController.Close();
        GameService.instance.screenUIController.ContinueProgressBar();
    }

    private void MouseDownHandler(int i, Vector3 mPos, MouseEventReceiver mouseEventReceiver)
    {
        skip = true;
    }
}
