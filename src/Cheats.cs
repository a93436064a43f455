/*
 * Builds a debug panel of buttons inside the Cheats window, and holds the handlers for the
 * built-in buttons. Each button sends the message named on it to a target object. The window's
 * Cheats component is looked up through WindowManager on first use and kept in a static field.
 * That first lookup registers the fifteen built-in buttons, and OnDestroy clears the field so the
 * next lookup builds them again. Add and Remove keep a name-to-button dictionary and lay out the
 * grid again after each change, while OpenOrClose toggles the window and ignores calls that come
 * within 0.2 seconds of the last one.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Common;
using UnityEngine.SocialPlatforms;

public class Cheats : MonoBehaviour
{	
	
	static Cheats s_instance;
	public GameObject Container;
	public GameObject DefaultButton;
	public GameObject FPSCounterPrefab;

	Dictionary<string, GameObject> _cheatButtons;
	
	public Vector2 ButtonDelta = new Vector2(380, -65);
	public int ButtonsInColumn = 5;
	public Vector2 StartPosition = new Vector2(-600, -200);
	static float lastTime;
	GameObject fpsCounter;

	static Cheats Instance()
	{
		if(s_instance != null)
		{
			return s_instance;
		}
		var window = WindowManager.instance.GetWindowController(WindowTypes.Cheats);
		s_instance = window.GetComponent<Cheats>();
		s_instance._cheatButtons = new Dictionary<string, GameObject>();

		// s_instance and the dictionary must be set before these calls, because each Add calls
		// Instance() again, which has to return early instead of recursing.
		Add(s_instance.gameObject, "AddGameMoney");
		Add(s_instance.gameObject, "Add200Coins");
		Add(s_instance.gameObject, "Add2000Coins");
		Add(s_instance.gameObject, "Add20000Stars");
		Add(s_instance.gameObject, "FinishLevel");
		Add(s_instance.gameObject, "OpenAllLevels");
		Add(s_instance.gameObject, "CompleteAllLevels");
		Add(s_instance.gameObject, "RestartTheWave");
		Add(s_instance.gameObject, "ReloadLevelXML");
		Add(s_instance.gameObject, "Wait12hours");
		Add(s_instance.gameObject, "ShowPlatformAchievements");
		Add(s_instance.gameObject, "ResetPlatformAchievements");
		Add(s_instance.gameObject, "ShowLogOnScreen");
		Add(s_instance.gameObject, "Set1Hp");
		Add(s_instance.gameObject, "ShowFPS");

		return s_instance;
	}

	/// <summary>
	/// A name that is already registered is rejected with an error and the existing button is kept.
	/// The name is used as the object name, the label, the message and the dictionary key, which is
	/// how Remove finds the button.
	/// </summary>
	public static void Add(GameObject target, string messageName)
	{
		var dict = Instance()._cheatButtons;
		if(dict.ContainsKey(messageName))
		{
			Debug.LogError("cheat already exist");
			return;
		}

		var newButton = Instantiate(s_instance.DefaultButton) as GameObject;
		newButton.name = messageName;
		var button = newButton.GetComponent<tk2dButton>();
		button.GetComponentInChildren<tk2dTextMesh>().text = messageName;
		button.targetObject = target;
		button.messageName = messageName;

		dict[messageName] = newButton;

		// The button is parented before sorting, because SortButtons sets localPosition, which is
		// relative to Container.
		newButton.transform.parent = s_instance.Container.transform;
		s_instance.SortButtons();
	}

	public static void Remove(string messageName)
	{
		var dict = Instance()._cheatButtons;
		if(!dict.ContainsKey(messageName))
		{
			Debug.LogError("cheat not exist");
			return;
		}

		Destroy(dict[messageName]);
		dict.Remove(messageName);
		s_instance.SortButtons();
	}

	public static void OpenOrClose()
	{
		// lastTime is static, so the 0.2-second guard holds even when the window is destroyed and
		// made again.
		if (Math.Abs(lastTime - Time.time) < 0.2f)
			return;
		lastTime = Time.time;

		// The window is opened only when closing fails, meaning it wasn't open. Instance() runs
		// after it so that it finds the window WindowManager made.
		if (!WindowManager.instance.TryClose(WindowTypes.Cheats))
		{
			WindowManager.instance.OpenWindow(WindowTypes.Cheats);
			Instance();
		}
	}

	/// <summary>
	/// Fills columns top to bottom in dictionary enumeration order: index i goes to column i /
	/// ButtonsInColumn and row i % ButtonsInColumn. With the defaults, i = 6 is column 1, row 1, at
	/// (-600 + 380, -200 - 65) = (-220, -265).
	/// </summary>
	void SortButtons()
	{
		int i = 0;
		foreach (var kvp in _cheatButtons)
		{
			Vector2 pos = StartPosition;
			pos.x += i / ButtonsInColumn * ButtonDelta.x;
			pos.y += i % ButtonsInColumn * ButtonDelta.y;

			kvp.Value.transform.localPosition = pos;
			i++;
		}
	}

	public void OnDestroy()
	{
		// The static reference is cleared only if it points at this component, so destroying some
		// other copy leaves the current one in place.
		if (s_instance == this) s_instance = null;
	}

	public void ShowLogOnScreen()
	{
		DebugConsole.instance.Visible = !DebugConsole.instance.Visible;
	}

	public void ShowPlatformAchievements()
	{
		Social.ShowAchievementsUI();
	}

	public void ResetPlatformAchievements()
	{
		StartCoroutine(ResetAchievements());
	}

	private IEnumerator ResetAchievements()
	{
		var r = new WWW("https://www.googleapis.com/games/v1management/achievements/reset",new WWWForm());
		
		yield return r;
	}

	public void AddGameMoney()
	{
		if(ProfileService.instance.currentLevelData != null)
			ProfileService.instance.currentLevelData.money += 1000;
	}
	
	public void Add200Coins()
	{
		if(ProfileService.instance.commonData!=null)
			ProfileService.instance.commonData.gold += 200;
	}
	
	public void Add2000Coins()
	{
		if(ProfileService.instance.commonData!=null)
			ProfileService.instance.commonData.gold += 2000;
	}

	public void Add20000Stars()
	{
		if(ProfileService.instance.commonData!=null)
			ProfileService.instance.commonData.stars += 20000;
	}

	public void FinishLevel()
	{
		GameService.instance.mainWorkflow.FinishLevel();
		WindowManager.instance.TryClose(WindowTypes.Cheats);
	}
	
	public void CompleteAllLevels()
	{
		foreach(var item in ProfileService.instance.MissionsData.Values)
		{
			item.opened = true;
			item.played = true;
			item.levelResult = LevelResult.Gold;
		}
		
		WindowManager.instance.TryClose(WindowTypes.Cheats);
	}
	
	public void OpenAllLevels()
	{
		foreach(var item in ProfileService.instance.MissionsData.Values)
		{
			item.opened = true;
		}
		
		WindowManager.instance.TryClose(WindowTypes.Cheats);
	}

	public void Wait12hours()
	{
		SpecialOfferController.Instance.RewindForward(12);
		// 12 * 60 * 60 = 43200 seconds is added to CheatCorrection, and CheckPlayTime then runs
		// with the new value.
		ProfileService.instance.everyDayManager.CheatCorrection += 12 * 60 * 60;
		ProfileService.instance.everyDayManager.CheckPlayTime();
	}
	
	public static void RestartTheWave()
	{
		Debug.Log(ProfileService.instance.beetweenWavesData.nextWaveIndex.ToString());
		// Dispatcher listeners are cleared before the "Level" scene is loaded again.
		EventDispatcher.instance.ClearAll();
		Debug.Log(ProfileService.instance.beetweenWavesData.nextWaveIndex.ToString());
		Application.LoadLevel("Level");
		Debug.Log(ProfileService.instance.beetweenWavesData.nextWaveIndex.ToString());
	}

	public static void ReloadLevelXML()
	{
		var map = ProfileService.instance.currentLevelData.MissionName;
		WorldTypes worldType = MissionMetods.GetMissionDescriptor(map).WorldType;
	
		// The current mission's world is reloaded first, so the restarted scene is built from the
		// reloaded data.
		MissionMetods.ReloadWorld(worldType);
		RestartTheWave();
	}
	public void Set1Hp()
	{
		ProfileService.instance.currentLevelData.lives = 1;
		WindowManager.instance.TryClose(WindowTypes.Cheats);
	}
	public void ShowFPS()
	{
		// With no prefab assigned, the call only closes the window.
		if( FPSCounterPrefab != null )
		{
			if( fpsCounter == null )
			{
				Transform fpsCounterPrefTransform = FPSCounterPrefab.transform;
				fpsCounter = Instantiate(FPSCounterPrefab,fpsCounterPrefTransform.position,fpsCounterPrefTransform.rotation) as GameObject;
				// The new counter starts inactive, so the toggle below switches it on the first
				// time. Every later call switches it the other way.
				if( fpsCounter != null ) 
					fpsCounter.SetActive(false);
			}
			if( fpsCounter == null )
				return;
			fpsCounter.SetActive(! fpsCounter.activeSelf );
		}
		WindowManager.instance.TryClose(WindowTypes.Cheats);
	}
}
