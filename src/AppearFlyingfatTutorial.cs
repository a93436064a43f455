/*
 * Shows a one-time tutorial for the flyingfat enemy. Its first appearance pauses the game and
 * opens a top-right-arrow tooltip at a fixed map position. Closing that tooltip completes the
 * tutorial and resumes play.
 */
using UnityEngine;
using System.Runtime.Serialization;

[DataContract ]
[System.Serializable]
public class AppearFlyingfatTutorial : BaseTutorial
{
	
	[System.NonSerializedAttribute]
	private bool started = false;

	protected override void Init() {
		base.Init();
		type = TutorialType.AppearFlyingfat;
		// The enemy-appear listener is registered only when the profile's check for this type
		// returns false.
		if(!ProfileService.instance.tutorialData.CheckTutorial(type)) {
			EventDispatcher.instance.Subscribe(EventTypes.NewEnemyAppear, NewEnemyAppearHandler);
		}
	}

	public override void CloseTip () {
		Debug.Log ("CloseTip");
		// Before the tooltip has been opened, CloseTip neither completes the tutorial nor resumes
		// the game.
		if (started) {
			Debug.Log("Complete");
			Complete();
			GameService.instance.Play();
		} 
	}
	
	private void LevelWasLoadedHandler() {
		StartTutorial();
	}
	
	private void NewEnemyAppearHandler(object _object) {
		// Only the first flyingfat enemy starts the tutorial; the payload is cast directly to
		// EnemyType.
		if(!started && ((EnemyType)_object) == EnemyType.flyingfat) {
			StartTutorial();
		}
	}
	
	protected override void StartTutorial() {
		base.StartTutorial();
		started = true;
		GameService.instance.Pause();
		Vector3 mapPosition = new Vector3(60, 242);
		tooltip = Instantiate(Resources.Load("ui.new_tooltip")) as GameObject;
		tooltip.GetComponent<NewTooltip>().Open(Tooltip.ArrowPos.TopRight, Tooltip.TextType.AppearFlyingfat, Vector3.zero, this);
		tooltip.GetComponent<ZoomUIAdapter>().mapPosition = mapPosition;
	}
	
	protected override void Unsubscribe() {
		base.Unsubscribe();
		EventDispatcher.instance.Unsubscribe(EventTypes.NewEnemyAppear, NewEnemyAppearHandler);
	}
}
