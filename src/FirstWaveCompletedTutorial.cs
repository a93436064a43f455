/*
 * Pauses the game after the first wave with a centred message and resumes play when the message is
 * closed. StartTutorial is subscribed directly to FirstWaveCompleted. The isStarted flag makes
 * CloseTip resume and complete only after the message has actually been shown.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization;
using Common;


[Serializable]
[DataContract]
public class FirstWaveCompletedTutorial : BaseTutorial
{
    /// <summary>
    /// This is not a DataMember, so it is false whenever the tutorial is rebuilt.
    /// </summary>
    [NonSerialized]
    private bool isStarted;

    protected override void Init()
    {
        Debug.Log("FirstWavePassTutorial Init");
        base.Init();
        type = TutorialType.FirstWaveCompleted;
        if (ProfileService.instance.tutorialData.CheckTutorial(type) == true)//tutorial has been already passed
            return;

        EventDispatcher.instance.Subscribe(EventTypes.FirstWaveCompleted, StartTutorial);
    }

    protected override void StartTutorial()
    {
        base.StartTutorial();


        
        // The game stays paused until CloseTip calls Play.
        GameService.instance.Pause();
        Vector3 mid = GameService.instance.screenUIController.transform.position;

        tooltip = Instantiate(Resources.Load("ui.tooltip")) as GameObject;
        tooltip.GetComponent<Tooltip>().Open(360, Tooltip.ArrowPos.None, Tooltip.TextType.FirstWaveCompleted, mid, this);

        isStarted = true;
    }


    public override void CloseTip()
    {
        // Logging here happens only in debug builds.
        if (BuildVersions.Instance.IsDebug){
            Debug.Log("CloseTip");
        }

        if (isStarted)
        {
            // Ends the pause started in StartTutorial before completing.
            GameService.instance.Play();
            if (BuildVersions.Instance.IsDebug)
            {
                Debug.Log("Complete");
            }

            this.Complete();
        }
    }

    protected override void Unsubscribe()
    {
        EventDispatcher.instance.Unsubscribe(EventTypes.FirstWaveCompleted, StartTutorial);
        base.Unsubscribe();
    }

}
