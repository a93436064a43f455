/*
 * Holds game-wide state in a lazily created singleton: the current mode, manager references that
 * other code assigns, and descriptor collections built on first access. Pause and WindowPause push
 * the current mode on a stack and raise a counter; Play undoes one level, restoring the pushed
 * mode until the counter reaches zero, when it switches to Play, clears the stack and fires the
 * unpause event. ForcePlay resets the counter without touching the stack.
 */
using Common;
using UnityEngine;
using Assets.Scripts.GameModeSceneScripts.GameContentScripts;
using System.Collections.Generic;

internal class GameService
{
    private static GameService _instance;
    private int pauseCounter;
    private GameModes _mode;
    Stack<GameModes> modesStack = new Stack<GameModes>();
    private MainWorkflow _mainWorkflow;
    private DissolvingsManager _dissolvingsManager;

    public SoundManager soundManager;
    public EffectManager effectManager;
    public ScreenUIController screenUIController;
    public BonusController bonusController;

    private ShopDescriptionCollection _shopDescriptorCollection;
    private EnemyUnitDescriptorCollection _enemyUnitDescriptorCollection;

    public static GameService instance
    {
        get
        {
            return _instance ?? (_instance = new GameService());
        }
    }

    public GameModes mode
    {
        get
        {
            return _mode;
        }
        private set
        {
            // Every mode change keeps the screen awake only in Play and fires GameModeChanged, so
            // changes must go through this setter.
            _mode = value;
            Screen.sleepTimeout = _mode == GameModes.Play ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
            EventDispatcher.instance.FireEvent(EventTypes.GameModeChanged);
        }
    }

    public static float GameDeltaTime()
    {
        // Reads the delta recorded by timeManager, which must be assigned before this is called.
        return instance.timeManager.LastDeltaTime;
    }

    public MainWorkflow mainWorkflow
    {
        get
        {
            return _mainWorkflow;
        }
        set
        {
            _mainWorkflow = value;
        }
    }

    public DissolvingsManager dissolvingsManager
    {
        get
        {
            return _dissolvingsManager ?? (_dissolvingsManager = new DissolvingsManager());
        }
    }

    public TimeManager timeManager
    {
        get;
        set;
    }

    public NewLevelManager levelManager
    {
        get;
        set;
    }

    public ShopDescriptionCollection shopDescriptorCollection
    {
        get
        {
            return _shopDescriptorCollection ?? (_shopDescriptorCollection = new ShopDescriptionCollection());
        }
    }

    public EnemyUnitDescriptorCollection enemyUnitDescriptorCollection
    {
        get
        {
            return _enemyUnitDescriptorCollection ?? (_enemyUnitDescriptorCollection = new EnemyUnitDescriptorCollection());
        }
    }


    public Bastion bastion
    {
        get;
        set;
    }

    public void Play()
    {
        // Example: Pause (counter 1, pushes Play) then WindowPause (counter 2, pushes Pause); the
        // first Play drops the counter to 1 and pops Pause, the second drops it to 0, sets Play
        // and clears the stack.
        pauseCounter--;
        if (pauseCounter <= 0)
        {
            // Clamping keeps an unmatched extra Play from driving the counter negative.
            pauseCounter = 0;
            mode = GameModes.Play;
            CommonEvents.GameUnpaused();
            modesStack.Clear();
        }
        else
        {
            mode = modesStack.Pop();
        }
    }

    public void ForcePlay()
    {
        pauseCounter = 0;
        if (mode != GameModes.Play)
        {
            mode = GameModes.Play;
        }
        CommonEvents.GameUnpaused();
    }

    public void Pause()
    {
        pauseCounter++;
        modesStack.Push(mode);
        mode = GameModes.Pause;
        CommonEvents.GamePaused();
    }

    public void WindowPause()
    {
        pauseCounter++;
        modesStack.Push(mode);
        mode = GameModes.WindowPause;
        CommonEvents.GamePaused();
    }
}
