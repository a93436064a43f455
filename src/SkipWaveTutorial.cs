/*
 * Shows a skip-wave hint on mission_02 when a wave is ready to end. The first such event on that
 * mission pauses the game and opens a tooltip near the skip-wave button. Pressing that button or
 * closing the tip resumes play and completes the tutorial. started gates both exits, so neither
 * acts before the hint appears, and it also keeps the hint from opening twice.
 */
using System.Runtime.Serialization;
using UnityEngine;

[System.Serializable]
[DataContract]
public class SkipWaveTutorial : BaseTutorial
{
    [System.NonSerialized]
    bool started;

    public SkipWaveTutorial()
    {
        
    }

    protected override void Init()
    {
        base.Init();
        this.type = TutorialType.SkipWave;

        // Subscribes only while the tutorial is not recorded as done.
        if (!ProfileService.instance.tutorialData.CheckTutorial(type))
        {
            EventDispatcher.instance.Subscribe(EventTypes.WaveReadyToEnd, WaveReadyToEndHandler);
            EventDispatcher.instance.Subscribe(EventTypes.SkipWaveButtonPressed, SkipWaveButtonPressedHandler);
        }
    }

    protected override void StartTutorial()
    {
        base.StartTutorial();

        started = true;
        GameService.instance.Pause();
        Vector3 position = GameService.instance.screenUIController.skipWaveButton.transform.position;
        tooltip = Object.Instantiate(Resources.Load("ui.tooltip")) as GameObject;
        tooltip.GetComponent<Tooltip>().Open(360, Tooltip.ArrowPos.BottomRight, Tooltip.TextType.SkipWaveTutor, new Vector3(position.x - 152, position.y + 177, position.z), this);
    }

    public void WaveReadyToEndHandler()
    {
        // Waves on other missions leave the tutorial waiting, and it stays subscribed for later
        // waves.
        if(!started)
            if(ProfileService.instance.currentLevelData.MissionName == "mission_02")
                StartTutorial();
    }

    public void SkipWaveButtonPressedHandler()
    {
        if (started)
        {
            GameService.instance.Play();
            Complete();
        }
    }

    public override void CloseTip()
    {
        if (started)
        {
            GameService.instance.Play();
            Complete();
        }
    }

    /// <summary>
    /// Removes both subscriptions made in Init before the base cleanup.
    /// </summary>
    protected override void Unsubscribe()
    {
        EventDispatcher.instance.Unsubscribe(EventTypes.WaveReadyToEnd, WaveReadyToEndHandler);
        EventDispatcher.instance.Unsubscribe(EventTypes.SkipWaveButtonPressed, SkipWaveButtonPressedHandler);
        base.Unsubscribe();
    }
}
