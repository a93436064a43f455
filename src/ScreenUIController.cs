using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The level's HUD: the buy-tower menu, the play and speed button, the wave skip, the pause, the
/// lives, the counters, the bonus panel and the wave counter; it registers itself with GameService.
/// At each wave's start it shows the wave's number and its icons; it starts the level's attack
/// markers once the level is loaded and updates them each tick with the wave's time.
/// The level loads paused and the first play press lets its wave run (ForcePlay); later presses
/// switch the speed between 1 and 3. Once a wave has sent all its units (WaveReadyToEnd) the skip button shows
/// and the progress bar fills in game time; when it is full, or on skip, the next wave starts. The
/// last wave is not ended here: NewWaveManager ends it when its units are gone.
/// </summary>
internal class ScreenUIController : MonoBehaviour
{
    const float FastTimeScale = 3f;

    public TargetTowerMenu purchasePanel;
    public GameObject playButtonGo;
    public GameObject skipWaveButton;
    public GameObject lives;
    public BonusController bonusController;
    public Camera uiCamera;
    public GameObject topPanel;
    public ResourcesPanel resourcesPanel;
    public tk2dTextMesh waveLabel;
    public tk2dUIProgressBar waveProgressBar;
    public float nextWaveDelay = 10f;
    public string playSpriteName;
    public string normalSpeedSpriteName;
    public string fastSpeedSpriteName;

    private bool started;
    /// <summary>Game seconds the progress bar has run towards the next wave; below 0 when it is not running.</summary>
    private float nextWaveTimer = -1f;
    private AttackMarkerManager attackMarkerManager;
    /// <summary>Game seconds since the current wave began.</summary>
    private float waveTime;
    private readonly List<GameObject> waveIcons = new List<GameObject>();

    void Awake()
    {
        GameService.instance.screenUIController = this;
        // The camera is the scene's, not the view's: the one that draws the HUD's layer.
        if (uiCamera == null)
            foreach (var cam in Camera.allCameras)
                if ((cam.cullingMask & (1 << gameObject.layer)) != 0)
                    uiCamera = cam;
        EventDispatcher.instance.Subscribe(EventTypes.WaveReadyToEnd, WaveReadyToEndHandler);
        CommonEvents.WaveStarted += WaveStartedHandler;
        attackMarkerManager = FindObjectOfType<AttackMarkerManager>();
        EventDispatcher.instance.Subscribe(EventTypes.LevelWasLoaded, attackMarkerManager.Init);
        GameService.instance.timeManager.tickEvent += TickHandler;
    }

    void Start()
    {
        resourcesPanel.Init(true, true, false, true);
        skipWaveButton.SetActive(false);
        waveProgressBar.Value = 0f;
        EmulatePlayButtonClick();
    }

    void OnDestroy()
    {
        EventDispatcher.instance.Unsubscribe(EventTypes.WaveReadyToEnd, WaveReadyToEndHandler);
        CommonEvents.WaveStarted -= WaveStartedHandler;
        EventDispatcher.instance.Unsubscribe(EventTypes.LevelWasLoaded, attackMarkerManager.Init);
    }

    public void PlayButtonClick()
    {
        if (!started)
        {
            // Ends the pause the level was loaded in, and any left from the level before (its end
            // pauses and is not resumed before the next level loads).
            started = true;
            GameService.instance.ForcePlay();
        }
        else
        {
            TimeManager timeManager = GameService.instance.timeManager;
            timeManager.timeScale = timeManager.timeScale == FastTimeScale ? 1f : FastTimeScale;
        }
        EmulatePlayButtonClick();
    }

    /// <summary>
    /// Shows on the button what a press did (play, normal or fast speed), for presses made from code.
    /// </summary>
    public void EmulatePlayButtonClick()
    {
        string spriteName = !started ? playSpriteName
            : GameService.instance.timeManager.timeScale == FastTimeScale ? fastSpeedSpriteName : normalSpeedSpriteName;
        playButtonGo.GetComponent<tk2dSprite>().SetSprite(spriteName);
    }

    /// <summary>
    /// Starts the next wave at once; the enemies still on the map pay their money now.
    /// </summary>
    public void SkipWaveButtonClick()
    {
        EventDispatcher.instance.FireEvent(EventTypes.SkipWaveButtonPressed);
        ProfileService.instance.currentLevelData.money += GameService.instance.levelManager.GetRewardForSkip();
        StartNextWave();
    }

    public void PauseButtonClick()
    {
        WindowPanelController controller = WindowManager.instance.OpenWindow(WindowTypes.PauseMenu);
        (controller.mainWindowScript as PauseMenuController).Init();
    }

    /// <summary>
    /// Goes on filling the bar after the HUD was hidden (hiding stops it), e.g. when a lost level is
    /// restored.
    /// </summary>
    public void ContinueProgressBar()
    {
        if (nextWaveTimer >= 0f)
            StartCoroutine(FillProgressBar());
    }

    public void HideTopPanel(bool hide)
    {
        if (topPanel != null)
            topPanel.SetActive(!hide);
    }

    /// <summary>
    /// Shows the wave's number, and one icon per subwave where its path enters the screen.
    /// </summary>
    private void WaveStartedHandler(int wave)
    {
        NewWaveManager waveManager = GameService.instance.levelManager.waveManager;
        waveLabel.text = (wave + 1) + "/" + waveManager.waves.Count;
        waveTime = 0f;
        (Instantiate(Resources.Load("ui.next.wave.index")) as GameObject).GetComponent<NextWaveIndexLabel>().Init(wave + 1);
        foreach (GameObject icon in waveIcons)
            Destroy(icon);
        waveIcons.Clear();
        List<NewWaveManager.PosAngle> positions = waveManager.GetCurrentAttackersPositions();
        List<float> times = waveManager.GetCurrentAttackersTimes();
        for (int i = 0; i < positions.Count; i++)
        {
            CurrentWaveIconScript icon = (Instantiate(Resources.Load("ui.current.wave.icon")) as GameObject).GetComponent<CurrentWaveIconScript>();
            icon.transform.position = positions[i].pos;
            icon.Arrow.transform.localRotation = Quaternion.Euler(0, 0, positions[i].angle);
            icon.Type = waveManager.waves[wave].subWaves[i].type;
            icon.SetSubWaveStartTime(times[i]);
            waveIcons.Add(icon.gameObject);
        }
    }

    private void TickHandler(float deltaTime)
    {
        waveTime += deltaTime;
        attackMarkerManager.UpdateState(waveTime);
    }

    private void WaveReadyToEndHandler()
    {
        if (nextWaveTimer >= 0f)
            return;
        nextWaveTimer = 0f;
        skipWaveButton.SetActive(true);
        StartCoroutine(FillProgressBar());
    }

    private IEnumerator FillProgressBar()
    {
        while (nextWaveTimer < nextWaveDelay)
        {
            waveProgressBar.Value = nextWaveTimer / nextWaveDelay;
            yield return null;
            nextWaveTimer += GameService.GameDeltaTime();
        }
        StartNextWave();
    }

    private void StartNextWave()
    {
        StopAllCoroutines();
        nextWaveTimer = -1f;
        waveProgressBar.Value = 0f;
        skipWaveButton.SetActive(false);
        GameService.instance.levelManager.waveManager.StartNextWave();
    }
}
