/*
 * Advances scaled game time each frame and measures the frame rate. Awake registers the instance
 * in GameService. In Play mode, Update multiplies Time.deltaTime by timeScale, adds the result to
 * the level time and passes it to tickEvent subscribers; outside Play it reports a delta of 0.
 */
using System.Collections;
using UnityEngine;

internal class TimeManager : MonoBehaviour
{
    public delegate void TickDelegate(float deltaTime);

    public int Fps;
    private float _currentLevelTime;

    private float _lastTime;

    private const int LowFps = 18;

    private const int GoodFps = 25;

    public event TickDelegate tickEvent;

    private float _timeScale = 1.0f;

    public float LastDeltaTime { get; private set; }

    public bool IsLowFps
    {
        get { return Fps <= LowFps; }
    }

    public bool IsGoodFps
    {
        get { return Fps >= GoodFps; }
    }

    /// <summary>
    /// The setter fires SpeedChanged on every assignment, even when the value is unchanged.
    /// </summary>
    public float timeScale
    {
        get { return _timeScale; }
        set
        {
            _timeScale = value;
            EventDispatcher.instance.FireEvent(EventTypes.SpeedChanged);
        }
    }

    private void Awake()
    {
        GameService.instance.timeManager = this;
        _lastTime = Time.realtimeSinceStartup;
    }

    private void Update()
    {
        if (GameService.instance.mode == GameModes.Play)
        {
            LastDeltaTime = Time.deltaTime * timeScale;
            _currentLevelTime += LastDeltaTime;
            if (tickEvent != null)
            {
                tickEvent(LastDeltaTime);
            }
        }
        else
        {
            LastDeltaTime = 0;
        }
        // An instantaneous rate from the last frame only: a 0.04 s frame gives 25, which counts as
        // good, and a 0.06 s frame gives 16, which counts as low.
        Fps = (int)(1.0 / Time.deltaTime);
        float currentTime = Time.realtimeSinceStartup;
        if (currentTime - _lastTime > 1)
        {
            _lastTime = currentTime;
        }
    }

    /// <summary>
    /// Counts down by GameService.GameDeltaTime once per frame. Zero or negative seconds end before
    /// the first yield.
    /// </summary>
    public static IEnumerator WaitForGameSeconds(float seconds)
    {
        while (seconds > 0)
        {
            seconds -= GameService.GameDeltaTime();
            yield return null;
        }
    }
}
