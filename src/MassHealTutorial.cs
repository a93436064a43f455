/*
 * Teaches mass healing when several towers are badly damaged, but only after the repair tutorial
 * has been done. RepairTutorialDone sets a flag, and each FewHealth event after that retries
 * StartTutorial. StartTutorial shows the hint only when more than one placed tower is below three
 * quarters of its maximum health. Pressing the mass-heal button then resumes the paused game and
 * completes the tutorial.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization;


[Serializable]
[DataContract]
public class MassHealTutorial : BaseTutorial
{
    [NonSerialized] private BaseTower tower;
    [NonSerialized] private bool started = false;
    
    /// <summary>
    /// This is the only DataMember here, so the repair flag is part of the tutorial's serialized
    /// data while the other fields are not.
    /// </summary>
    [DataMember]
    private bool repairTutorialDone;

    protected override void Init()
    {
        base.Init();
        type = TutorialType.MassHeal;
        if (ProfileService.instance.tutorialData.CheckTutorial(type) == true)//tutorial has been already passed
            return;

        EventDispatcher.instance.Subscribe(EventTypes.FewHealth, FewHealthHandler);
        EventDispatcher.instance.Subscribe(EventTypes.MassHealButtonPressed, MassHealButtonPressedHandler);
        EventDispatcher.instance.Subscribe(EventTypes.RepairTutorialDone, RepairTutorialDoneHandler);
    }

    protected override void StartTutorial()
    {
        base.StartTutorial();
        // Counts placed towers below 75% of their max health. For example, health of 60 and 70 out
        // of 100 gives a count of 2, which starts the hint, while a single damaged tower gives 1,
        // which does not.
        int towersWithLowHealth = 0;
        foreach(var place in GameService.instance.levelManager.towerPlaces){
            if(place.Tower!= null && place.Tower.health< (place.Tower.MaxHealth * 0.75f)){
                towersWithLowHealth++;
            }
        }
        // When too few towers qualify, started stays false, so the next FewHealth event tries
        // again.
        if(towersWithLowHealth >1){
            started = true;
            GameService.instance.Pause();
            Vector3 position = GameObject.Find("0.RepairButton").transform.position;
            tooltip = Instantiate(Resources.Load("ui.tooltip")) as GameObject;
            tooltip.GetComponent<Tooltip>().Open(360, Tooltip.ArrowPos.BottomLeft, Tooltip.TextType.MassHealTutor, new Vector3(position.x + 145, position.y + 200, position.z), this);
        }
    }

    public void RepairTutorialDoneHandler()
    {
        // Only the first RepairTutorialDone matters, so the handler removes itself.
        EventDispatcher.instance.Unsubscribe(EventTypes.RepairTutorialDone, RepairTutorialDoneHandler);
        repairTutorialDone = true;
    }

    public void FewHealthHandler(object o)
    {
        // FewHealth is ignored until the repair flag is set, and again once the hint has been
        // shown.
        if (!started && repairTutorialDone)
        {
            StartTutorial();
        }
    }

    public void MassHealButtonPressedHandler()
    {
        if (started)
        {
            GameService.instance.Play();
            Complete();
        }
    }


    protected override void Unsubscribe()
    {
        EventDispatcher.instance.Unsubscribe(EventTypes.FewHealth, FewHealthHandler);
        EventDispatcher.instance.Unsubscribe(EventTypes.MassHealButtonPressed, MassHealButtonPressedHandler);
        EventDispatcher.instance.Unsubscribe(EventTypes.RepairTutorialDone, RepairTutorialDoneHandler);
        base.Unsubscribe();
    }


}
