/*
 * Points the player to the play button once the buy-tower tutorial is done, and completes when the
 * game next enters Play mode. The built flag links the two handlers, so a change into Play only
 * completes the tutorial after BuyTowerTutorialDone has arrived. If the game is already in Play
 * when that event fires, no hint is shown, yet the next change into Play still completes the
 * tutorial.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization;


[Serializable]
[DataContract]
public class ClickPlayTutorial : BaseTutorial
{
    /// <summary>
    /// This is not a DataMember, so it is not part of the tutorial's serialized data and starts
    /// false until BuyTowerTutorialDone fires.
    /// </summary>
    [NonSerialized]
    private bool built;

    protected override void Init()
    {
        Debug.Log("ClickPlayTutorial Init");
        base.Init();
        type = TutorialType.ClickPlay;
        if (ProfileService.instance.tutorialData.CheckTutorial(type) == true)//tutorial has been already passed
            return;

        EventDispatcher.instance.Subscribe(EventTypes.BuyTowerTutorialDone, BuyTowerTutorialDoneHandler);
        EventDispatcher.instance.Subscribe(EventTypes.GameModeChanged, GameModeChangedHandler);
    }

    private void BuyTowerTutorialDoneHandler()
    {
        built = true;
        if (GameService.instance.mode != GameModes.Play)
        {
            StartTutorial();
        }
    }

    private void GameModeChangedHandler()
    {
        if (GameService.instance.mode == GameModes.Play && built == true)
        {
            Complete();
            // Stops the light effect on the play button's sprite once Play mode is reached.
            GameService.instance.screenUIController.playButtonGo.GetComponent<tk2dSprite>().StopLight();
        }
    }

    protected override void StartTutorial()
    {
        base.StartTutorial();

        tooltip = Instantiate(Resources.Load("ui.tooltip")) as GameObject;
        // The position given to Open is replaced by the local position set after parenting below.
        tooltip.GetComponent<Tooltip>().Open(360, Tooltip.ArrowPos.BottomRight, Tooltip.TextType.ClickPlay, new Vector3(-100, 100));
        tooltip.transform.parent = GameService.instance.screenUIController.playButtonGo.transform;
        tooltip.transform.localPosition = new Vector3(-150, 200);

        // Blocks input everywhere except the play button, so pressing it is the only way forward.
        BlockGameExcepting(GameService.instance.screenUIController.playButtonGo.transform, 1f);

    }

    protected override void Unsubscribe()
    {
        EventDispatcher.instance.Unsubscribe(EventTypes.BuyTowerTutorialDone, BuyTowerTutorialDoneHandler);
        EventDispatcher.instance.Unsubscribe(EventTypes.GameModeChanged, GameModeChangedHandler);
        base.Unsubscribe();
    }
}
