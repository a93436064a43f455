/*
 * Runs a multi-step hulk tutorial as a state machine on the step field. A first hulk appearance
 * pauses the game, picks the tower place with the highest y position and shows an intro tip.
 * Closing that tip points at the chosen place. Tower-menu and buy events then move the tooltip
 * along a sell-button or buy-button chain. A buy confirmation, or closing the last tip, completes
 * the tutorial and resumes play. Events that come in the wrong step are ignored.
 */
using UnityEngine;
using System.Runtime.Serialization;

[DataContract ]
[System.Serializable]
public class AppearHulkTutorial : BaseTutorial
{

	/// <summary>
	/// Progress counter: 0 means waiting for a hulk and 1 means the intro tip is shown. With no
	/// tower on the chosen place it then runs 2, 3, 4; with a tower it runs 2, 3, 4, 5 because of
	/// the extra sell-button step. Completion sets it to a value that no handler checks.
	/// </summary>
	[System.NonSerializedAttribute]
	private int step = 0;

	/// <summary>
	/// Set only when the chosen place already holds a tower; its presence shifts every later step
	/// check up by one.
	/// </summary>
	[System.NonSerializedAttribute]
	private BaseTower tower;

	/// <summary>
	/// The tower place with the highest y position, chosen in StartTutorial.
	/// </summary>
	[System.NonSerializedAttribute]
	private TowerTargetPlace place;

	protected override void Init() {
		base.Init();
		type = TutorialType.AppearHulk;
		// All six listeners are added only when the profile check for this type returns false.
		if(!ProfileService.instance.tutorialData.CheckTutorial(type)) {
			EventDispatcher.instance.Subscribe(EventTypes.NewEnemyAppear, NewEnemyAppearHandler);

			EventDispatcher.instance.Subscribe(EventTypes.TowerMenuOpened, TowerMenuOpenedHandler);
			EventDispatcher.instance.Subscribe(EventTypes.BuildTower, BuildTowerHandler);
			EventDispatcher.instance.Subscribe(EventTypes.BuyTowerMenuOpened, Step1);
			EventDispatcher.instance.Subscribe(EventTypes.BuyTowerButtonPressed, Step2);
			EventDispatcher.instance.Subscribe(EventTypes.BuyTowerButtonConfirmPressed, Step3);
		}
	}

	public override void CloseTip () {
		Debug.Log ("CloseTip");
		// After the intro tip is closed, a new tooltip is placed 20 units below the chosen tower
		// place.
		if (step == 1) {
			Vector3 mapPosition = place.cachedTransform.position;
			tooltip = Instantiate(Resources.Load("ui.new_tooltip")) as GameObject;
			tooltip.GetComponent<NewTooltip>().Open(Tooltip.ArrowPos.TopRight, Tooltip.TextType.SniperTutor, Vector3.zero, this);
			tooltip.GetComponent<ZoomUIAdapter>().mapPosition = new Vector3 (place.cachedTransform.position.x, place.cachedTransform.position.y-20);
			step = 2;
		} 
		else if( ( step == 4 && tower == null ) || ( step == 5 && tower != null ) ) {
			Debug.Log("Complete");
			step = 100500;
			Complete();
			GameService.instance.Play();
		} 
	}

	private void TowerMenuOpenedHandler(System.Object o)
	{
		// Reacts only in step 2, and only when the opened menu's object equals the recorded tower;
		// the tooltip then sits 70 units left of the menu's sell button.
		if (step == 2 && tower == o as BaseTower) {
			CloseTooltip();
			Vector3 mapPosition = tower.cachedTransform.position;
			WindowPanelController towerMenu = WindowManager.instance.GetWindowController(WindowTypes.TowerMenu);
			tooltip = Instantiate(Resources.Load("ui.new_tooltip")) as GameObject;
			tooltip.GetComponent<NewTooltip>().Open(Tooltip.ArrowPos.Right, Tooltip.TextType.SniperTutor1, Vector3.zero, this);
			tooltip.GetComponent<ZoomUIAdapter>().targetTransform = (towerMenu.mainWindowScript as TowerMenu).sellButton.transform;
			tooltip.GetComponent<ZoomUIAdapter>().offset = new Vector3 (-70, 2);
			step = 3;
		}
	}

	public void Step1(System.Object param)
	{
		// Step 2 with no tower, or step 3 with a tower: the buy menu must open on the chosen
		// place, not on some other place.
		if( ( step == 2 && tower == null ) || ( step == 3 && tower != null ) ) {
			if (param as TowerTargetPlace == place) {
				CloseTooltip();
				Debug.Log("Step1");
				tooltip = Instantiate(Resources.Load("ui.new_tooltip")) as GameObject;
				tooltip.GetComponent<NewTooltip>().Open(Tooltip.ArrowPos.Right, Tooltip.TextType.SniperTutor2, Vector3.zero, this);
				tooltip.GetComponent<ZoomUIAdapter>().targetTransform = GameService.instance.screenUIController.purchasePanel.cannonButton.transform;
				tooltip.GetComponent<ZoomUIAdapter>().offset = new Vector3 (-70, -10);
				// Adding 1 instead of setting a fixed value keeps the one-step offset: 2→3 with no
				// tower, 3→4 with a tower.
				step += 1;
			}
		}
	}

	public void Step2(System.Object param)
	{
		// Any buy-button press in step 3 (no tower) or step 4 (tower) advances the tutorial; the
		// payload is not checked.
		if( (step == 3 && tower == null) || ( step == 4 && tower != null) ) {
			CloseTooltip();
			Debug.Log("Step2");
			tooltip = Instantiate(Resources.Load("ui.new_tooltip")) as GameObject;
			tooltip.GetComponent<NewTooltip>().Open(Tooltip.ArrowPos.Right, Tooltip.TextType.BuyTower2, Vector3.zero, this);
			tooltip.GetComponent<ZoomUIAdapter>().targetTransform = GameService.instance.screenUIController.purchasePanel.cannonButton.transform;
			tooltip.GetComponent<ZoomUIAdapter>().offset = new Vector3 (-70, -10);
			step = step + 1;
		} 
	}

	public void Step3(System.Object param)
	{
		// A confirmation completes the tutorial from the same steps that CloseTip accepts, so
		// either path ends it.
		if( ( step == 4 && tower == null) || ( step == 5 && tower != null ) ) {
			Debug.Log("Complete");
			step = 100500;
			Complete();
			GameService.instance.Play();
		} 
	}

    private void BuildTowerHandler(System.Object o)
    {
        
    }
	private void NewEnemyAppearHandler(object _object) {
		// Reacts only while step is 0, so a second hulk does not restart the tutorial.
		if(step == 0 && ((EnemyType)_object) == EnemyType.hulk) {
			StartTutorial();
		}
	}

	protected override void StartTutorial() {
		base.StartTutorial();
		step = 1;
		GameService.instance.Pause();  
		float maxY = -100500;
		// Keeps the place with the largest y position, for example y 250 over y 120; on equal y
		// the earlier place stays.
		foreach (TowerTargetPlace tPlace in GameService.instance.levelManager.towerPlaces) {
			if(tPlace.cachedTransform.position.y > maxY) {
				maxY = tPlace.cachedTransform.position.y;
				place = tPlace;
			}
		}
		// A tower found here adds the sell-button step and shifts the later checks.
		if (place.Tower != null) {
			tower = place.Tower;
		}
		Vector3 mapPosition = new Vector3(27, 250);
		tooltip = Instantiate(Resources.Load("ui.new_tooltip")) as GameObject;
		tooltip.GetComponent<NewTooltip>().Open(Tooltip.ArrowPos.TopRight, Tooltip.TextType.AppearHulk, Vector3.zero, this);
		tooltip.GetComponent<ZoomUIAdapter>().mapPosition = mapPosition;
	}
	
	/// <summary>
	/// Every listener added in Init is removed here, including the handlers for the individual
	/// steps.
	/// </summary>
	protected override void Unsubscribe() {
		base.Unsubscribe();
		EventDispatcher.instance.Unsubscribe(EventTypes.NewEnemyAppear, NewEnemyAppearHandler);

		EventDispatcher.instance.Unsubscribe(EventTypes.TowerMenuOpened, TowerMenuOpenedHandler);
		EventDispatcher.instance.Unsubscribe(EventTypes.BuyTowerMenuOpened, Step1);
		EventDispatcher.instance.Unsubscribe(EventTypes.BuyTowerButtonPressed, Step2);
		EventDispatcher.instance.Unsubscribe(EventTypes.BuyTowerButtonConfirmPressed, Step3);
		EventDispatcher.instance.Unsubscribe(EventTypes.BuildTower, BuildTowerHandler);
	}
}
