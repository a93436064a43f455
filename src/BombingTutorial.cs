/*
 * Runs the bombing tutorial once a start event arrives. It pauses the game and shows a tip beside
 * the bombing button, then swaps in a centered tip when the button is pressed. It completes and
 * resumes play when the bombing fires or the tip is closed. The started flag keeps the start event
 * from reopening it, and Complete removes the three subscriptions.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

[Serializable]
[DataContract]
public class BombingTutorial : BaseTutorial
{
	[NonSerialized]
	private bool started = false;

	public BombingTutorial()
	{

	}

	protected override void Init()
	{
		base.Init();

		type = TutorialType.Bombing;

		if (!ProfileService.instance.tutorialData.CheckTutorial(type))
		{
			EventDispatcher.instance.Subscribe(EventTypes.BombingTutorStart, BombingTutorStartHandler);
			EventDispatcher.instance.Subscribe(EventTypes.BombingButtonPressed, BombingButtonPressedHandler);
			EventDispatcher.instance.Subscribe(EventTypes.BombingFire, BombingFireHandler);
		}
	}

	protected override void StartTutorial()
	{
		base.StartTutorial();

		started = true;

		GameService.instance.Pause();

		// Looked up by object name, so the scene must contain an object with exactly this name;
		// the tip sits 145 right of it and 200 above it.
		Vector3 pos = GameObject.Find("3.SquashingButton").transform.position;

		tooltip = GameObject.Instantiate(Resources.Load("ui.tooltip")) as GameObject;
		tooltip.GetComponent<Tooltip>().Open(360f, Tooltip.ArrowPos.BottomLeft, Tooltip.TextType.BombingTutor, new Vector3(pos.x + 145f, pos.y + 200f, pos.z), this);
	}

	public void BombingTutorStartHandler()
	{
		if (!started)
		{
			StartTutorial();
		}
	}

	public void BombingButtonPressedHandler()
	{
		if (started)
		{
			// The previous tip is closed through its Tooltip component before the new one replaces
			// the field.
			if (tooltip != null)
			{
				tooltip.GetComponent<Tooltip>().CloseByCompleted();
			}

			Vector3 uiPosition = GameService.instance.screenUIController.transform.position;

			tooltip = GameObject.Instantiate(Resources.Load("ui.tooltip")) as GameObject;
			tooltip.GetComponent<Tooltip>().Open(360f, Tooltip.ArrowPos.None, Tooltip.TextType.BombingTutor1, new Vector3(uiPosition.x, uiPosition.y, uiPosition.z), this);
		}
	}

	public void BombingFireHandler()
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

	protected override void Unsubscribe()
	{
		EventDispatcher.instance.Unsubscribe(EventTypes.BombingTutorStart, BombingTutorStartHandler);
		EventDispatcher.instance.Unsubscribe(EventTypes.BombingButtonPressed, BombingButtonPressedHandler);
		EventDispatcher.instance.Unsubscribe(EventTypes.BombingFire, BombingFireHandler);

		base.Unsubscribe();
	}

}
