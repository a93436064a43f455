/*
 * Pauses the game and points to the protective barrage button when FreezeTutorStart fires. It then
 * resumes play and completes when that button is pressed or the hint is closed. The started flag
 * makes the start happen only once, and it keeps button presses or closes that come before the
 * start from completing anything.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization;


[Serializable]
[DataContract]
public class FreezeTutorial : BaseTutorial
{
    /// <summary>
    /// Guards all three handlers and stays false until StartTutorial runs.
    /// </summary>
    [NonSerialized] private bool started = false;

    protected override void Init()
    {
        base.Init();
        type = TutorialType.Freeze;
        if (ProfileService.instance.tutorialData.CheckTutorial(type) == true)//tutorial has been already passed
            return;

        EventDispatcher.instance.Subscribe(EventTypes.FreezeTutorStart, FreezeTutorStartHandler);
        EventDispatcher.instance.Subscribe(EventTypes.FreezeButtonPressed, FreezeButtonPressedHandler);
    }

    protected override void StartTutorial()
    {
        base.StartTutorial();
        started = true;
        GameService.instance.Pause();
        // The button is found by its scene name, and the tooltip sits 145 to the right of it and
        // 200 above it.
        Vector3 position = GameObject.Find("2.ProtectiveBarrageButton").transform.position;
        tooltip = Instantiate(Resources.Load("ui.tooltip")) as GameObject;
        tooltip.GetComponent<Tooltip>().Open(360, Tooltip.ArrowPos.BottomLeft, Tooltip.TextType.FreezeTutor, new Vector3(position.x + 145, position.y + 200, position.z), this);
    }

    public void FreezeTutorStartHandler()
    {
        if (!started)
        {
            StartTutorial();
        }
    }

    public void FreezeButtonPressedHandler()
    {
        // Either this handler or CloseTip ends the pause from StartTutorial and completes the
        // tutorial.
        if (started)
        {
            GameService.instance.Play();
            Complete();
        }
    }

    public override void CloseTip()
    {
        // Closing the hint without pressing the button also resumes play and completes.
        if (started)
        {
            GameService.instance.Play();
            Complete();
        }
    }

    protected override void Unsubscribe()
    {
        EventDispatcher.instance.Unsubscribe(EventTypes.FreezeTutorStart, FreezeTutorStartHandler);
        EventDispatcher.instance.Unsubscribe(EventTypes.FreezeButtonPressed, FreezeButtonPressedHandler);
        base.Unsubscribe();
    }
}
