/*
 * Walks the player through buying a tower when the first wings enemy shows up. Init subscribes to
 * enemy, tower-menu and purchase events unless the tutorial is already recorded. The first wings
 * enemy pauses the game, picks a tower place and shows the intro tip. After that, each handler
 * checks the shared step and whether the chosen place held a tower, then shows the next tooltip
 * and advances step, so events that arrive at the wrong step are ignored. Closing the last tip or
 * confirming the purchase completes the tutorial, which removes every subscription and resumes
 * play.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

[Serializable]
[DataContract]
public class AppearWingsTutorial : BaseTutorial 
{
	/// <summary>
	/// 0 waits for a wings enemy, 1 is the intro tooltip, and 2 points at the chosen place. When
	/// that place already holds a tower, the tower-menu step (3) comes first, so each later check
	/// expects one step more. 100500 after completion matches no check.
	/// </summary>
	[NonSerialized]
	private int step;
	[NonSerialized]
	private BaseTower tower;
	[NonSerialized]
	private TowerTargetPlace place;
	[NonSerialized]
	private bool is7thLevel = true;
	
	public AppearWingsTutorial()
	{

	}
	
	protected override void Init()
	{
		base.Init();
		
		type = TutorialType.AppearWings;
		
		// Subscribing only while the tutorial is unrecorded keeps a finished tutorial from
		// reacting to any of these events.
		if (!ProfileService.instance.tutorialData.CheckTutorial(type))
		{
			EventDispatcher.instance.Subscribe(EventTypes.NewEnemyAppear, NewEnemyAppearHandler);
			EventDispatcher.instance.Subscribe(EventTypes.TowerMenuOpened, TowerMenuOpenedHandler);

			EventDispatcher.instance.Subscribe(EventTypes.BuildTower, BuildTowerHandler);
			EventDispatcher.instance.Subscribe(EventTypes.BuyTowerMenuOpened, Step1);
			EventDispatcher.instance.Subscribe(EventTypes.BuyTowerButtonPressed, Step2);
			EventDispatcher.instance.Subscribe(EventTypes.BuyTowerButtonConfirmPressed, Step3);
		}
	}
	
	public override void CloseTip()
	{
		Debug.Log("CloseTip");

		// Step 1 is the intro tip from StartTutorial; closing it shows a tip anchored 30 units
		// above the chosen place, so a place at (400, 120) puts the tooltip at map position (400,
		// 150).
		if (step == 1)
		{
			Tooltip.ArrowPos arrowPos = Tooltip.ArrowPos.None;
			
			if (is7thLevel)
			{
				arrowPos = Tooltip.ArrowPos.BottomLeft;
			}
			else
			{
				arrowPos = Tooltip.ArrowPos.BottomRight;
			}
			
			tooltip = GameObject.Instantiate(Resources.Load("ui.new_tooltip")) as GameObject;
			tooltip.GetComponent<NewTooltip>().Open(arrowPos, Tooltip.TextType.RocketmanTutor, Vector3.zero, this);

			tooltip.GetComponent<ZoomUIAdapter>().mapPosition = new Vector3(place.cachedTransform.position.x, place.cachedTransform.position.y + 30f);
			
			step = 2;
		}
		else
		if ((step == 4 && tower == null) || (step == 5 && tower != null))
		{
			Debug.Log("Complete");
			step = 100500;
			Complete();
			GameService.instance.Play();
			return;
		}
	}

	private void TowerMenuOpenedHandler(object o)
	{
		// Reached only when a tower stands on the chosen place; it points at the sell button and
		// moves to step 3, after which Step1 and the later steps expect one step more.
		if (step == 2 && tower == (o as BaseTower))
		{
			CloseTooltip();
			
			WindowPanelController controller = WindowManager.instance.GetWindowController(WindowTypes.TowerMenu);
			
			tooltip = GameObject.Instantiate(Resources.Load("ui.new_tooltip")) as GameObject;
			tooltip.GetComponent<NewTooltip>().Open(Tooltip.ArrowPos.BottomLeft, Tooltip.TextType.RocketmanTutor1, Vector3.zero, this);
			// The anchor is the sell button of the opened tower menu, so that controller's main
			// window must be a TowerMenu.
			tooltip.GetComponent<ZoomUIAdapter>().targetTransform = (controller.mainWindowScript as TowerMenu).sellButton.transform;
			tooltip.GetComponent<ZoomUIAdapter>().offset = new Vector3(-11f, 57f);
			
			step = 3;
		}
	}

	public void Step1(object param)
	{
		// Waits for the buy-tower menu on the chosen place: step 2 when the place was empty, step
		// 3 after the tower menu tip; a buy menu opened on any other place leaves the step
		// unchanged.
		if ((step == 2 && tower == null) || (step == 3 && tower != null))
		{
			if ((param as TowerTargetPlace) == place)
			{
				CloseTooltip();
				Debug.Log("Step1");
				

				tooltip = GameObject.Instantiate(Resources.Load("ui.new_tooltip")) as GameObject;

				var position = GameService.instance.screenUIController.purchasePanel.cannonButton.transform.position;
				
				// Both branches target the same button with the same offset; only the arrow side
				// differs with the level layout.
				if (is7thLevel)
				{
					tooltip.GetComponent<NewTooltip>().Open(Tooltip.ArrowPos.BottomLeft, Tooltip.TextType.RocketmanTutor2, Vector3.zero, this);

					tooltip.GetComponent<ZoomUIAdapter>().targetTransform = GameService.instance.screenUIController.purchasePanel.ackAckButton.transform;

					tooltip.GetComponent<ZoomUIAdapter>().offset = new Vector3(-12f, 45f);
				}
				else
				{
					tooltip.GetComponent<NewTooltip>().Open(Tooltip.ArrowPos.BottomRight, Tooltip.TextType.RocketmanTutor2, Vector3.zero, this);

					tooltip.GetComponent<ZoomUIAdapter>().targetTransform = GameService.instance.screenUIController.purchasePanel.ackAckButton.transform;

					tooltip.GetComponent<ZoomUIAdapter>().offset = new Vector3(-12f, 45f);
				}
				
				// Moves to 3 or 4, the value Step2 expects for the same tower case.
				step++;
			}
		}
	}

	public void Step2(object param)
	{
		// Any buy-button press advances here; unlike Step1, the payload is not checked.
		if ((step == 3 && tower == null) || (step == 4 && tower != null))
		{
			CloseTooltip();
			Debug.Log("Step2");
			


			tooltip = GameObject.Instantiate(Resources.Load("ui.new_tooltip")) as GameObject;

			var position = GameService.instance.screenUIController.purchasePanel.cannonButton.transform.position;

			if (is7thLevel)
			{
		 		tooltip.GetComponent<NewTooltip>().Open(Tooltip.ArrowPos.BottomLeft, Tooltip.TextType.BuyTower2, Vector3.zero, this);

				tooltip.GetComponent<ZoomUIAdapter>().targetTransform = GameService.instance.screenUIController.purchasePanel.ackAckButton.transform;

				tooltip.GetComponent<ZoomUIAdapter>().offset = new Vector3(-12f, 45f);
			}
			else
			{
				tooltip.GetComponent<NewTooltip>().Open(Tooltip.ArrowPos.BottomRight, Tooltip.TextType.BuyTower2, Vector3.zero, this);

				tooltip.GetComponent<ZoomUIAdapter>().targetTransform = GameService.instance.screenUIController.purchasePanel.ackAckButton.transform;

				tooltip.GetComponent<ZoomUIAdapter>().offset = new Vector3(-12f, 45f);
			}
			
			// Moves to 4 or 5, the value Step3 and CloseTip treat as final.
			step++;
		}
	}

	public void Step3(object param)
	{
		if ((step == 4 && tower == null) || (step == 5 && tower != null))
		{
			Debug.Log("Complete");
			step = 100500;
			// Complete runs before Play, so the tooltip is closed and every handler is removed
			// before the game resumes.
			Complete();
			GameService.instance.Play();
		}
	}
	
	private void BuildTowerHandler(object o)
	{ 
	}

	private void NewEnemyAppearHandler(object _object)
	{
		// The payload must be a boxed EnemyType; any other type throws InvalidCastException here.
		EnemyType enemyType = (EnemyType)_object;
		
		// The step 0 check makes only the first wings enemy start the tutorial.
		if (step == 0 && enemyType == EnemyType.wings)
		{
			// The mission name picks between two layouts: on "mission_07" the lowest place is
			// chosen, elsewhere the one with the second-largest x.
			is7thLevel = ProfileService.instance.currentLevelData.MissionName == "mission_07";
			
			StartTutorial();
		}
	}
	
	protected override void StartTutorial()
	{
		base.StartTutorial();
		
		// Marks the intro tip as open; NewEnemyAppearHandler's step 0 check then stops a second
		// wings enemy from restarting the tutorial.
		step = 1;

		GameService.instance.Pause();

		if (is7thLevel)
		{
			// Keeps the place with the smallest y; on ties, the first one found stays.
			float minY = 100500f;
			foreach (TowerTargetPlace innerPlace in GameService.instance.levelManager.towerPlaces)
			{
					if (innerPlace.cachedTransform.position.y < minY)
					{
						minY = innerPlace.cachedTransform.position.y;
						place = innerPlace;
					}
			}
		}
		else
		{
			// The first pass finds the largest x and keeps that place as a fallback.
			float maxX = -100500f;
			foreach (TowerTargetPlace innerPlace in GameService.instance.levelManager.towerPlaces)
			{
					if (innerPlace.cachedTransform.position.x > maxX)
					{
						maxX = innerPlace.cachedTransform.position.x;
						place = innerPlace;
					}
			}
			
			float secondMaxX = -100500f;
			// The second pass keeps the place with the largest x strictly below maxX. With xs 100,
			// 300, 200, maxX is 300; the pass takes 100, skips 300, then takes 200, so the place
			// at x 200 wins. If every place shares the largest x, nothing matches and the first
			// pass's place stays.
			foreach (TowerTargetPlace innerPlace in GameService.instance.levelManager.towerPlaces)
			{
					if (innerPlace.cachedTransform.position.x > secondMaxX)
					{
						if (innerPlace.cachedTransform.position.x < maxX)
						{
							secondMaxX = innerPlace.cachedTransform.position.x;
							place = innerPlace;
						}
					}
			}
		}
		
		// A tower already on the place switches the flow to the longer sequence that starts with
		// the tower menu.
		if (place.Tower != null)
		{
			tower = place.Tower;
		}

		Vector3 position = Vector3.zero;
		Tooltip.ArrowPos arrowPos = Tooltip.ArrowPos.None;

		if (is7thLevel)
		{
			// Fixed map positions for the intro tip, one per layout; the arrow side matches the
			// side the later tips use.
			position = new Vector3(-376f, -150f);
			arrowPos = Tooltip.ArrowPos.BottomLeft;
		}
		else
		{
			position = new Vector3(206f, -195f);
			arrowPos = Tooltip.ArrowPos.BottomRight;
		}

		tooltip = GameObject.Instantiate(Resources.Load("ui.new_tooltip")) as GameObject;
		tooltip.GetComponent<NewTooltip>().Open(arrowPos, Tooltip.TextType.AppearWings, Vector3.zero, this);
		tooltip.GetComponent<ZoomUIAdapter>().mapPosition = position;
	}
	
	protected override void Unsubscribe()
	{
		base.Unsubscribe();
		
		// Called by Complete and Reinit; removes each handler Init added.
		EventDispatcher.instance.Unsubscribe(EventTypes.NewEnemyAppear, NewEnemyAppearHandler);
		EventDispatcher.instance.Unsubscribe(EventTypes.TowerMenuOpened, TowerMenuOpenedHandler);

		EventDispatcher.instance.Unsubscribe(EventTypes.BuyTowerMenuOpened, Step1);
		EventDispatcher.instance.Unsubscribe(EventTypes.BuyTowerButtonPressed, Step2);
		EventDispatcher.instance.Unsubscribe(EventTypes.BuyTowerButtonConfirmPressed, Step3);
		EventDispatcher.instance.Unsubscribe(EventTypes.BuildTower, BuildTowerHandler);
	}
}
