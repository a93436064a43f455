/*
 * Pauses the game and shows a boss tip at a fixed map position the first time bosses appear;
 * closing the tip completes the tutorial, which removes its subscription, and resumes play.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

[Serializable]
[DataContract]
public class BossesTutorial : BaseTutorial
{
	[NonSerialized]
	private bool started = false;

	public BossesTutorial()
	{

	}

	protected override void Init()
	{
		base.Init();
		
		type = TutorialType.Bosses;
		
		if (!ProfileService.instance.tutorialData.CheckTutorial(type))
		{
			EventDispatcher.instance.Subscribe(EventTypes.BossesAppear, BossesAppearHandler);
		}
	}
	
	public override void CloseTip()
	{
		Debug.Log("CloseTip");
		
		if (started)
		{
			Debug.Log("Complete");
			// Complete runs before Play, so the tip closes and the handler is removed before the
			// game resumes.
			Complete();
			GameService.instance.Play();
			return;
		}
	}
	
	private void BossesAppearHandler()
	{
		// The flag keeps a later boss appearance from opening a second tip.
		if (!started)
		{
			StartTutorial();
		}
	}
	
	protected override void StartTutorial()
	{
		base.StartTutorial();
		
		started = true;
		
		GameService.instance.Pause();
		
		Vector3 position = new Vector3(300f, 70f);
		
		tooltip = GameObject.Instantiate(Resources.Load("ui.new_tooltip")) as GameObject;
		tooltip.GetComponent<NewTooltip>().Open(Tooltip.ArrowPos.Right, Tooltip.TextType.BossesTutor, Vector3.zero, this);
		tooltip.GetComponent<ZoomUIAdapter>().mapPosition = position;
	}
	
	protected override void Unsubscribe()
	{
		base.Unsubscribe();
		
		EventDispatcher.instance.Unsubscribe(EventTypes.BossesAppear, BossesAppearHandler);
	}
}
