/*
 * Walks the player through reviving a dead tower. The first TowerDeath outside mission_01 stores
 * the dead tower, pauses the game and points to the resurrection button. Pressing that button
 * replaces the hint with one anchored on the dead tower's map position. ReanimationUsed then
 * completes the tutorial, resumes play and unblocks input. The started flag ties the handlers
 * together, so the later two do nothing until the first has run.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization;

[Serializable]
[DataContract]
public class ReanimationTutorial : BaseTutorial
{
    [NonSerialized]
    private bool started;

    /// <summary>
    /// Set from the first TowerDeath event that starts the tutorial, and the second hint is
    /// anchored on it.
    /// </summary>
    [NonSerialized]
    private BaseTower tower;

    protected override void Init()
    {
        base.Init();
        type = TutorialType.Reanimation;
        if (ProfileService.instance.tutorialData.CheckTutorial(type) == true)//tutorial has been already passed
            return;

        EventDispatcher.instance.Subscribe(EventTypes.TowerDeath, TowerDeathHandler);
        EventDispatcher.instance.Subscribe(EventTypes.ReanimationButtonPressed, ReanimationButtonPressedHandler);
        EventDispatcher.instance.Subscribe(EventTypes.ReanimationUsed, ReanimationUsedHandler);
    }


    private void TowerDeathHandler(object _object)
    {
        // Only the first death counts, and deaths in mission_01 never start the tutorial.
        if (started || ProfileService.instance.currentLevelData.MissionName == "mission_01")
            return;
        // The as cast leaves tower null when the event carries something other than a BaseTower,
        // and the tower hint is then skipped.
        tower = _object as BaseTower;
        StartTutorial();
    }

    private void ReanimationUsedHandler()
    {
        if (started)
        {
            Debug.Log("Complete");
            Complete();
            
            // Play undoes the Pause from StartTutorial.
            GameService.instance.Play();
            UnblockGame();

        }
    }

    private void ReanimationButtonPressedHandler()
    {
        if (started)
        {
            

            // Closes the first hint as completed before the tower hint takes its place in the
            // tooltip field.
            if (tooltip != null)
                tooltip.GetComponent<Tooltip>().CloseByCompleted();

            if (tower == null)
                return;

            Vector3 position = tower.transform.position;
            
            tooltip = Instantiate(Resources.Load("ui.new_tooltip")) as GameObject;
            tooltip.GetComponent<NewTooltip>().arrowOffset = NewTooltip.TOWER_OFFSET;
            // Open receives (0, 0), and the tower's position goes to the ZoomUIAdapter instead.
            tooltip.GetComponent<NewTooltip>().Open(Tooltip.ArrowPos.TopRight, Tooltip.TextType.ReanimationTutor1, new Vector3(0, 0), this);
            tooltip.GetComponent<ZoomUIAdapter>().mapPosition = position;
        }
    }

    protected override void StartTutorial()
    {
        base.StartTutorial();
        started = true;
        GameService.instance.Pause();
        Vector3 position = GameObject.Find("1.RessurectionButton").transform.position;
        tooltip = Instantiate(Resources.Load("ui.tooltip")) as GameObject;
        tooltip.GetComponent<Tooltip>().Open(360, Tooltip.ArrowPos.BottomLeft, Tooltip.TextType.ReanimationTutor, new Vector3(position.x + 145, position.y + 200, position.z), this);
    }

    protected override void Unsubscribe()
    {
        base.Unsubscribe();
        EventDispatcher.instance.Unsubscribe(EventTypes.TowerDeath, TowerDeathHandler);
        EventDispatcher.instance.Unsubscribe(EventTypes.ReanimationButtonPressed, ReanimationButtonPressedHandler);
        EventDispatcher.instance.Unsubscribe(EventTypes.ReanimationUsed, ReanimationUsedHandler);
    }
}
