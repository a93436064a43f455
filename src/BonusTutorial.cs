/*
 * Shows the bonus tip once a bonus item count has changed. The first change sets the persisted
 * timeToShow flag and drops its own subscription. The next switch to play mode calls the play
 * button's click handlers, shows the tip with a border over the bonus panel and completes at once.
 * The tip is held in a local rather than the tooltip field, so Complete leaves it open; it links
 * back through tutorial, and CloseTip destroys the border.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

[Serializable]
[DataContract]
public class BonusTutorial : BaseTutorial
{
	[DataMember]
	public bool timeToShow = false;

	[NonSerialized]
	public GameObject border;

	public BonusTutorial()
	{

	}

	protected override void Init()
	{
		base.Init();

		type = TutorialType.Bonuses;

		if (!ProfileService.instance.tutorialData.CheckTutorial(type))
		{
			EventDispatcher.instance.Subscribe(EventTypes.BonusItemCountChanged, BonusItemCountChangedHandler);
			EventDispatcher.instance.Subscribe(EventTypes.GameModeChanged, GameModeChangedHandler);
		}
	}

	private void BonusItemCountChangedHandler()
	{
		// Persisted, so a change seen in one session still triggers the tip in a later one.
		timeToShow = true;
		EventDispatcher.instance.Unsubscribe(EventTypes.BonusItemCountChanged, BonusItemCountChangedHandler);
	}

	private void GameModeChangedHandler()
	{
		if (GameService.instance.mode == GameModes.Play && timeToShow)
		{
			GameService.instance.screenUIController.PlayButtonClick();
			GameService.instance.screenUIController.EmulatePlayButtonClick();

			StartTutorial();

			Complete();
		}
	}

	protected override void StartTutorial()
	{
		base.StartTutorial();

		GameObject bonusTooltip = GameObject.Instantiate(Resources.Load("ui.tooltip")) as GameObject;
		bonusTooltip.GetComponent<Tooltip>().Open(360f, Tooltip.ArrowPos.Right, Tooltip.TextType.BonusesText, new Vector3(250f, 2050f));
		bonusTooltip.GetComponent<Tooltip>().tutorial = this;

		border = GameObject.Instantiate(Resources.Load("ui.bonus.border")) as GameObject;
		border.transform.position = GameService.instance.screenUIController.bonusController.cachedTransform.position;
	}

	protected override void Unsubscribe()
	{
		EventDispatcher.instance.Unsubscribe(EventTypes.GameModeChanged, GameModeChangedHandler);
		EventDispatcher.instance.Unsubscribe(EventTypes.BonusItemCountChanged, BonusItemCountChangedHandler);

		base.Unsubscribe();
	}

	public override void CloseTip()
	{
		base.CloseTip();

		UnityEngine.Object.Destroy(border);
	}
}
