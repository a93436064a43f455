/*
 * Base for the game's tutorials, holding the persisted type and finished flag plus shared helpers.
 * A single fade object, created lazily in Init and shared by all tutorials, blocks input except
 * around a target. Blocking also locks and minimizes the camera zoom, and unblocking re-enables
 * it. StartTutorial hooks window events so the tooltip hides while windows are open, and Complete
 * undoes those hooks, the subclass subscriptions and any block. Accentuation raises renderers
 * above others and records their old sorting in a static table for the revert.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Runtime.Serialization;

/// <summary>
/// The data contract serializer needs the listed subclasses declared to read them back from a value
/// typed as BaseTutorial.
/// </summary>
[KnownType(typeof(BuyTowerTutorial))]
[KnownType(typeof(ClickPlayTutorial))]
[KnownType(typeof(RepairTowerTutorial))]
[KnownType(typeof(UpgradeTowerTutorial))]
[KnownType(typeof(FirstWaveCompletedTutorial))]
[KnownType(typeof(ShortWayTutorial))]
[KnownType(typeof(SkipWaveTutorial))]
[KnownType(typeof(BossesTutorial))]
[KnownType(typeof(BombingTutorial))]
[KnownType(typeof(FreezeTutorial))]
[KnownType(typeof(MassHealTutorial))]
[KnownType(typeof(ReanimationTutorial))]
[KnownType(typeof(AppearFlyingfatTutorial))]
[KnownType(typeof(AppearPhoenixTutorial))]
[KnownType(typeof(AppearWingsTutorial))]
[KnownType(typeof(AppearHulkTutorial))]
[KnownType(typeof(AppearCrowsTutorial))]
[KnownType(typeof(AppearDemomanTutorial))]
[KnownType(typeof(AppearDogTutorial))]
[KnownType(typeof(AppearToxicTutorial))]
[KnownType(typeof(AppearDogwalkerTutorial))]
[KnownType(typeof(CommonUpgradesTutorial))]
[KnownType(typeof(FirstShopTutorial))]
[KnownType(typeof(RearmTutorial))]
[KnownType(typeof(RearmTutorialSecond))]
[Serializable]
[DataContract]
public class BaseTutorial
{
	/// <summary>
	/// Static, so every tutorial shares one fade object; Init creates it once.
	/// </summary>
	private static GameObject clickBlocker = null;

	private class SortingParams
	{
		public string sortingLayerName;
		public int sortingOrder;
	}

	/// <summary>
	/// Keyed by object. The revert removes the entry, so an object can be accentuated again; Add
	/// throws only if it is accentuated twice without a revert between.
	/// </summary>
	private static Dictionary<GameObject, SortingParams> objectsSortingParams = new Dictionary<GameObject, SortingParams>();

	/// <summary>
	/// Only DataMember fields are written by the data contract serializer, so type and finished
	/// persist and the rest starts from defaults on load.
	/// </summary>
	[DataMember]
	public TutorialType type;
	[DataMember]
	public bool finished = false;

	[NonSerialized]
	protected GameObject tooltip;

	/// <summary>
	/// Tutorials are no behaviours, so they create their views through the engine's Instantiate.
	/// </summary>
	protected static UnityEngine.Object Instantiate(UnityEngine.Object original)
	{
		return UnityEngine.Object.Instantiate(original);
	}

	/// <summary>
	/// Remembers that the fade was on when a window opened, so that OnWindowClosed turns it back
	/// on; the flag is per instance while the fade is shared.
	/// </summary>
	private bool clickBlockerActive;
	private GameObject blockedObject;
	private Vector3 prevPosition;
	private bool blockedObjectWasMoved;

	public BaseTutorial()
	{
	}

	private void LevelWasLoadedHandler()
	{
		Reinit();
	}

	protected virtual void Init()
	{
		// Unity's bool check is also false for a destroyed object, so a destroyed fade is created
		// anew.
		if (!clickBlocker)
		{
			GameObject blockerPrefab = Resources.Load("TutorialFade") as GameObject;
			clickBlocker = (GameObject)GameObject.Instantiate(blockerPrefab);
			clickBlocker.SetActive(false);
		}
	}

	public void Reinit()
	{
		// Unsubscribing before Init keeps the subclass handlers from being registered twice.
		Unsubscribe();
		Init();
	}

	protected void Complete()
	{
		CommonEvents.WindowOpened -= OnWindowOpened;
		CommonEvents.WindowClosed -= OnWindowClosed;

		// Persisted, and it makes StartTutorial in other tutorials skip this one's tooltip.
		finished = true;
		CloseTooltip();
		Unsubscribe();
		UnblockGame();
	}

	public void CloseTooltip()
	{
		if (tooltip != null)
		{
			// The view carries either a Tooltip or a NewTooltip; with neither, the second
			// GetComponent returns null and the call throws. The field is not cleared after
			// closing.
			Tooltip t = tooltip.GetComponent<Tooltip>();
			if (t != null)
			{
				t.CloseByCompleted();
			}
			else
			{
				tooltip.GetComponent<NewTooltip>().CloseByCompleted();
			}
		}
	}

	public void OnWindowOpened(WindowTypes windowType)
	{
		if (tooltip != null)
		{
			tooltip.SetActive(false);

			if (clickBlocker != null && clickBlocker.activeSelf)
			{
				clickBlockerActive = true;
				clickBlocker.SetActive(false);
			}
		}
	}

	public void OnWindowClosed(WindowTypes windowType)
	{
		// Restores only when no window is left on top, so closing one of two stacked windows keeps
		// the tooltip hidden.
		if (WindowManager.instance.TopWindow == null && tooltip != null)
		{
			tooltip.SetActive(true);

			if (clickBlockerActive && clickBlocker != null)
			{
				clickBlocker.SetActive(true);
				clickBlockerActive = false;
			}
		}
	}

	protected virtual void StartTutorial()
	{
		CommonEvents.WindowOpened += OnWindowOpened;
		CommonEvents.WindowClosed += OnWindowClosed;

		foreach (BaseTutorial tut in ProfileService.instance.tutorialData.tutorials)
		{
			// Hides the tooltip of every other unfinished tutorial so only this one is visible.
			if (tut != this && !tut.finished && tut.tooltip != null)
			{
				tut.tooltip.SetActive(false);
			}
		}
	}

	protected virtual void Unsubscribe()
	{
	}

	public virtual void CloseTip()
	{
		Debug.Log("CloseTip");
	}

	public void AccentuateObject(GameObject obj)
	{
		// Objects carrying a Tooltip keep their sorting, and so does their whole subtree, since
		// the return comes before the recursion.
		if (obj.GetComponent<Tooltip>() != null)
		{
			return;
		}

		SortingParams sp = new SortingParams();

		sp.sortingLayerName = obj.renderer.sortingLayerName;
		sp.sortingOrder = obj.renderer.sortingOrder;
		// Add throws if the object is already recorded, and every object in the subtree must have
		// a renderer.
		objectsSortingParams.Add(obj, sp);

		obj.renderer.sortingLayerName = "HealthBars";
		// A sorting order of 5 on any layer becomes 205 on the HealthBars layer.
		obj.renderer.sortingOrder = sp.sortingOrder + 200;

		foreach (Transform t in obj.transform)
		{
			AccentuateObject(t.gameObject);
		}
	}

	public void RevertObjectAccentuation(GameObject obj)
	{
		if (obj.GetComponent<Tooltip>() != null)
		{
			return;
		}

		// Reads the saved values, so the object must have been accentuated first; an unknown key
		// throws.
		obj.renderer.sortingLayerName = objectsSortingParams[obj].sortingLayerName;
		obj.renderer.sortingOrder = objectsSortingParams[obj].sortingOrder;
		objectsSortingParams.Remove(obj);

		foreach (Transform t in obj.transform)
		{
			RevertObjectAccentuation(t.gameObject);
		}
	}

	public void BlockGameExcepting(Transform targetTransform, float scale, Vector3 offset = default(Vector3))
	{
		// Clears any previous block first, which also drops the previous target transform.
		UnblockGame();

		clickBlocker.GetComponent<ZoomUIAdapter>().targetTransform = targetTransform;
		clickBlocker.GetComponent<ZoomUIAdapter>().offset = offset;

		float z = clickBlocker.transform.position.z;
		clickBlocker.transform.localScale = new Vector3(scale, scale, scale);
		clickBlocker.SetActive(true);

		ZoomForCamera camera = Camera.main.GetComponent<ZoomMechanicsSwitcher>().activeZoomMechanics;
		// Camera zoom stays locked until UnblockGame sets Active back.
		camera.Active = false;
		camera.Minimize();

		EventDispatcher.instance.FireEvent(EventTypes.BlockingGameExcepting, type);
	}

	public void BlockGameExcepting(Vector3 attentionPosition, float scale, bool ActivateFade = true)
	{
		UnblockGame();

		Vector3 targetZoom = attentionPosition;
		// Attention points above 1000 in y are shifted down 2000 for the map position only; y 1500
		// gives a map y of -500, while the transform below keeps 1500.
		if (attentionPosition.y > 1000f)
		{
			targetZoom.y -= 2000f;
		}

		clickBlocker.GetComponent<ZoomUIAdapter>().mapPosition = targetZoom;

		float z = clickBlocker.transform.position.z;
		clickBlocker.transform.localScale = new Vector3(scale, scale, scale);
		clickBlocker.transform.position = new Vector3(attentionPosition.x, attentionPosition.y, z);
		// With ActivateFade false, the fade stays hidden, but the camera is still locked and the
		// event still fires.
		clickBlocker.SetActive(ActivateFade);

		ZoomForCamera camera = Camera.main.GetComponent<ZoomMechanicsSwitcher>().activeZoomMechanics;
		camera.Active = false;
		camera.Minimize();

		EventDispatcher.instance.FireEvent(EventTypes.BlockingGameExcepting, type);
	}

	public void UnblockGame()
	{
		// Does nothing when no fade exists; otherwise it hides the fade, stops it following a
		// target and re-enables camera zoom.
		if (clickBlocker)
		{
			clickBlocker.SetActive(false);
			clickBlocker.GetComponent<ZoomUIAdapter>().targetTransform = null;

			ZoomForCamera camera = Camera.main.GetComponent<ZoomMechanicsSwitcher>().activeZoomMechanics;
			camera.Active = true;
		}
	}

}
