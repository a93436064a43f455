/*
 * Points the player at the mission_06_2 level card the first time the between-levels shop opens
 * after that mission is unlocked. StartTutorial unsubscribes before it searches for the card, so
 * if the card is missing the attempt ends with no retry. Otherwise a tooltip is placed on the
 * WindowContent layer and parented to the card. Closing the tip completes the tutorial.
 */
using System.Runtime.Serialization;
using UnityEngine;

[System.Serializable]
[DataContract]
public class ShortWayTutorial : BaseTutorial
{
    protected override void Init()
    {
        base.Init();
        this.type = TutorialType.ShortWay;

        if (!ProfileService.instance.tutorialData.CheckTutorial(type))
        {
            EventDispatcher.instance.Subscribe(EventTypes.OpenShopBeetweenLevels, OpenShopBeetweenLevelsHandler);
        }
    }

    void OpenShopBeetweenLevelsHandler()
    {
        // The tutorial stays subscribed until a shop opening finds mission_06_2 opened.
        if(ProfileService.instance.MissionsData["mission_06_2"].opened)
        {
            StartTutorial();
        }
    }

    protected override void StartTutorial()
    {
        EventDispatcher.instance.Unsubscribe(EventTypes.OpenShopBeetweenLevels, OpenShopBeetweenLevelsHandler);

        GameObject cardGo = null;
        var cards = GameObject.FindObjectsOfType<LevelCard>();
        foreach (var card in cards)
        {
            if (card.MissionName == "mission_06_2")
            {
                cardGo = card.gameObject;
                break;
            }
        }

        if (cardGo == null)
        {
            return;
        }

        Vector3 position = cardGo.transform.position;
        tooltip = Object.Instantiate(Resources.Load("ui.tooltip")) as GameObject;
        // Sets the layer on the tooltip and its direct children only; deeper descendants keep
        // their own layer.
        tooltip.layer = LayerMask.NameToLayer("WindowContent");
        
        foreach(Transform t in tooltip.transform)
        {
            t.gameObject.layer = tooltip.layer;
        }
        
        tooltip.GetComponent<Tooltip>().Open(360, Tooltip.ArrowPos.TopRight, Tooltip.TextType.ShortWayTutor, new Vector3(position.x - 153, position.y - 190, -10), this);
        // Parented to the card after opening, so the tooltip moves with the card.
        tooltip.transform.parent = cardGo.transform;
    }

    public override void CloseTip()
    {
        Debug.Log("CloseTip");
        // The finished check stops Complete from running again if the tip is closed a second time.
        if(!finished)
        {
            Debug.Log("Complete");
            Complete();
        }
    }

    protected override void Unsubscribe()
    {
        EventDispatcher.instance.Unsubscribe(EventTypes.OpenShopBeetweenLevels, OpenShopBeetweenLevelsHandler);
        base.Unsubscribe();
    }
}
