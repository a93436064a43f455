/*
 * Runs the buy button for one tower type in a tower place's build menu. ReInit, called through
 * SetPlace, computes the price, and the money handler greys the price label when the player can't
 * afford it. The first click spawns a preview tower from a prefab and hides the current tower. A
 * second click on the same button builds the tower, paying in money or, after a dialog, in money
 * plus gold. A mouse-down anywhere else cancels the preview through MissclickHandler, which stays
 * subscribed to the global mouse dispatcher only while a preview exists.
 */
using System;
using System.Collections;
using Common;
using UnityEngine;

internal class BuyTowerScreenButton : BaseBehaviour
{
	public UpgradeTypes towerType;

	public tk2dSprite sprite;

	public string enableName;

	public string disableName;

	public string okName;

	public string lockedName;

	private UpgradeDescriptor descriptor;

	public bool locked;

	/// <summary>
	/// Tracks whether the price label is in its affordable colour, so the money handler only
	/// recolours on a change between affordable and not.
	/// </summary>
	private bool showButton;

	public MouseEventReceiver mouseEventReceiver;

	public string prefabName;

	public tk2dTextMesh priceLabel;

	public Transform uiCamera;

	public Transform overUICamera;

	public TowerTargetPlace place;

	/// <summary>
	/// The preview tower instance made by the first click, then placed by the confirm step or
	/// destroyed by a missclick.
	/// </summary>
	public GameObject go;

	public GameObject priceBlock;

	public Color enableColor;

	public Color disableColor;

	public tk2dFontData enableFont;

	/// <summary>
	/// Price as last computed by ReInit; this is the amount checked and charged on confirm.
	/// </summary>
	private int price;

	public GameObject TowerDescriptionPanel;

	public GameObject TowerBlock;

	/// <summary>
	/// Price divisor from the bought tower-cost upgrade; for an upgrade value of 25 it is 1.25, so
	/// a base price of 100 shows as 80.
	/// </summary>
	private float coef = 1f;

	/// <summary>
	/// Share of the existing tower's upgrade chain credited back when building over a live tower.
	/// </summary>
	public float decreaseCoef = 1f;
	private void Start()
	{
		CommonEvents.GameMoneyChanged += this.LevelMoneyCountChangedHandler;
		priceLabel.text = string.Empty;
		// Base price and lock state come from the level 1 upgrade descriptor of this tower type.
		descriptor = GameService.instance.shopDescriptorCollection.GetUpgradeDescriptor(towerType, UpgradeLevels.Level_1);
		locked = descriptor.IsLocked();
		CastleDescriptor boughtCastleDescriptor = ProfileService.instance.purchasesData.GetBoughtCastleDescriptor(CastleUpgrades.TowersCost);
		if (boughtCastleDescriptor != null)
		{
			this.coef = 1f + (float)boughtCastleDescriptor.value / 100f;
		}
		if (!locked)
		{
			priceBlock.SetActive(true);
			sprite.SetSprite(enableName);
			priceLabel.text = ((int)((float)descriptor.gamePrice / this.coef)).ToString();
			cachedCollider.enabled = true;
			priceLabel.font = enableFont;
		}
		else
		{
			priceBlock.SetActive(false);
			sprite.SetSprite(lockedName);
			cachedCollider.enabled = false;
		}
		showButton = true;
		// Runs the money handler once so the label colour matches the current money before any
		// change event.
		LevelMoneyCountChangedHandler(ProfileService.instance.currentLevelData.money);
		mouseEventReceiver.onDown += ClickHandler;
	}

	private void OnDestroy()
	{
		CommonEvents.GameMoneyChanged -= this.LevelMoneyCountChangedHandler;
		mouseEventReceiver.onDown -= ClickHandler;
	}

	private void ReInit()
	{
		descriptor = GameService.instance.shopDescriptorCollection.GetUpgradeDescriptor(towerType, UpgradeLevels.Level_1);
		locked = descriptor.IsLocked();
		CastleDescriptor boughtCastleDescriptor = ProfileService.instance.purchasesData.GetBoughtCastleDescriptor(CastleUpgrades.TowersCost);
		if (boughtCastleDescriptor != null)
		{
			this.coef = 1f + (float)boughtCastleDescriptor.value / 100f;
		}
		// A place that holds a non-dead tower of this same type keeps the button locked, so the
		// same tower can't be bought there again.
		if (place.Tower != null)
		{
			locked = (locked || place.Tower.type == towerType && !(place.Tower.state == TowerStates.Died));
		}
		if (!locked)
		{
			priceBlock.SetActive(true);
			cachedCollider.enabled = true;
			if (showButton)
			{
				sprite.SetSprite(enableName);
			}
			else
			{
				sprite.SetSprite(enableName);
			}
			price = 0;
			// Building over a live tower subtracts the discounted cost of its whole upgrade chain.
			// With chain prices 100 and 60, decreaseCoef 0.5 and a new price of 80, the result is
			// -50 - 30 + 80 = 0. Any negative result is clamped to 0.
			if (place.Tower != null && place.Tower.state != TowerStates.Died)
			{
				UpgradeDescriptor upgradeDescriptor = place.Tower.descriptor;
				while (upgradeDescriptor != null)
				{
					price -= (int)((float)upgradeDescriptor.gamePrice * this.decreaseCoef);
					upgradeDescriptor = upgradeDescriptor.previous;
				}
				price += (int)((float)descriptor.gamePrice / this.coef);
				if (price < 0)
				{
					price = 0;
				}
			}
			else
			{
				price = (int)((float)descriptor.gamePrice / this.coef);
			}
			priceLabel.text = price.ToString();
			priceLabel.font = enableFont;
		}
		else
		{
			priceBlock.SetActive(false);
			sprite.SetSprite(lockedName);
			cachedCollider.enabled = false;
		}
		LevelMoneyCountChangedHandler(ProfileService.instance.currentLevelData.money);
	}

	public void SetPlace(TowerTargetPlace _place)
	{
		place = _place;
		ReInit();
	}

	private void LevelMoneyCountChangedHandler(int amount)
	{
		// Skipped while a preview is pending, shown by the ok sprite, and for locked buttons. The
		// collider stays enabled in both branches, so an unaffordable tower can still be clicked
		// and reach the gold dialog.
		if (!(sprite.spriteId == sprite.GetSpriteIdByName(okName)) && !locked)
		{
			if (amount >= price)
			{
				if (!showButton)
				{
					sprite.SetSprite(enableName);
					cachedCollider.enabled = true;
					showButton = true;
					priceLabel.color = enableColor;
					if (SingletonMonoBehaviour<BuildVersions>.Instance.IsDebug)
					{
						Debug.Log("Changed color to white");
					}
				}
			}
			else if (showButton)
			{
				sprite.SetSprite(enableName);
				cachedCollider.enabled = true;
				showButton = false;
				priceLabel.color = disableColor;
				if (SingletonMonoBehaviour<BuildVersions>.Instance.IsDebug)
				{
					Debug.Log("Changed color to gray");
				}
			}
		}
	}

	public void ClickHandler(Vector3 pos)
	{
		MouseDispatcher.instance.StartWaitForInputRelease();
		// The ok sprite marks the confirm state; any other sprite means this is the first click,
		// which starts a preview.
		if (sprite.spriteId != sprite.GetSpriteIdByName(okName))
		{
			if (place.Tower != null)
			{
				place.Tower.gameObject.SetActive(false);
			}
			go = (UnityEngine.Object.Instantiate(Resources.Load(prefabName)) as GameObject);
			sprite.SetSprite(okName);
			go.transform.position = place.transform.position;
			go.GetComponent<BaseTower>().radius.gameObject.SetActive(true);
			// Subscribing here lets a click on any other receiver cancel the preview.
			MouseDispatcher.instance.onMouseDown += MissclickHandler;
			EventDispatcher.instance.FireEvent(EventTypes.BuyTowerButtonPressed, towerType);
			TowerDescriptionPanel.SetActive(true);
			TowerDescriptionPanel.GetComponent<TowerDescription>().Align(this.TowerBlock.transform.position, this.TowerBlock.collider.bounds.size);
			TowerDescriptionPanel.GetComponent<TowerDescription>().SetIcons(go);
		}
		else
		{
			// When money is short, the gold cost is one gold per 50 missing coins, rounded up. A
			// shortfall of 120 costs ceil(2.4) = 3 gold.
			if (ProfileService.instance.currentLevelData.money < this.price)
			{
				int goldPrice = (int)Math.Ceiling((this.price - ProfileService.instance.currentLevelData.money) / 50f);
				string goldAmount = ProfileService.instance.commonData.gold.ToString();
				WindowPanelController windowPanelController = WindowManager.instance.OpenWindow(WindowTypes.Dialog);
				Dialog dialog = windowPanelController.mainWindowScript as Dialog;
				dialog.Init(new Dialog.Handler(CompleteUpdate), null, DialogTextTypes.UpgradeWithGoldAndCoins, new string[]
				{
					goldAmount,
					goldPrice.ToString()
				});
				return;
			}
			TowerDescriptionPanel.SetActive(false);
			BaseTower tower = go.GetComponent<BaseTower>();
			tower.radius.gameObject.SetActive(false);
			// Moves the preview and all its children to layer 0 so the placed tower leaves the
			// overlay layer.
			this.SetLayer(go.GetComponent<BaseTower>().transform, 0);
			tower.cachedTransform.position = place.cachedTransform.position;
			Vector3 center = (tower.cachedCollider as BoxCollider).center;
			center.y = 15f;
			(tower.cachedCollider as BoxCollider).center = center;
			(tower.cachedCollider as BoxCollider).size = new Vector3(80f, 80f, 1f);
			// Only a live previous tower counts as a rebuild and passes on experience. Replacing a
			// dead one instead lowers the level's destroyed-tower count.
			bool isRebuild = place.Tower != null && place.Tower.state == TowerStates.Live;
			if (place.Tower != null && place.Tower.state == TowerStates.Died)
			{
				ProfileService.instance.currentLevelData.destroyedTowers--;
			}
			float inheritedExperience = 0f;
			if (isRebuild)
			{
				// The new tower keeps the higher of the old tower's reached and current
				// experience.
				inheritedExperience = Mathf.Max(place.Tower.reachedExperience, place.Tower.experience);
				UnityEngine.Object.Destroy(place.Tower.gameObject);
				place.Tower = null;
			}
			tower.Set(place, false);
			tower.reachedExperience = inheritedExperience;
			sprite.SetSprite(enableName);
			if (SingletonMonoBehaviour<BuildVersions>.Instance.IsDebug)
			{
				Debug.Log(ProfileService.instance.currentLevelData.money.ToString() + " " + ((int)((float)descriptor.gamePrice / this.coef)).ToString());
			}
			// Money is deducted after the tower is set, then the label colour is refreshed.
			ProfileService.instance.currentLevelData.money -= price;
			if (SingletonMonoBehaviour<BuildVersions>.Instance.IsDebug)
			{
				Debug.Log(ProfileService.instance.currentLevelData.money.ToString());
			}
			LevelMoneyCountChangedHandler(ProfileService.instance.currentLevelData.money);
			EventDispatcher.instance.FireEvent(EventTypes.BuyTowerButtonConfirmPressed, towerType);
			MouseDispatcher.instance.onMouseDown -= MissclickHandler;
			place.CloseMenu();
			CommonEvents.TowerBuy.Invoke(tower, isRebuild);
			// Pauses the new tower's animator so it doesn't animate while the game is paused.
			if (GameService.instance.mode == GameModes.Pause)
			{
				tower.animation.GetComponent<tk2dSpriteAnimator>().Paused = true;
			}
		}
	}

	/// <summary>
	/// Dialog callback. It charges all current money plus gold for the rest, or only money if money
	/// now covers the price. Without enough gold it opens the bank window instead and places
	/// nothing.
	/// </summary>
	private void CompleteUpdate()
	{
		int moneyPrice = this.price;
		int goldPrice = 0;
		if (ProfileService.instance.currentLevelData.money < moneyPrice)
		{
			goldPrice = (int)Math.Ceiling((this.price - ProfileService.instance.currentLevelData.money) / 50f);
			moneyPrice = ProfileService.instance.currentLevelData.money;
		}
		if (ProfileService.instance.commonData.gold < goldPrice)
		{
			WindowPanelController windowPanelController = WindowManager.instance.OpenWindow(WindowTypes.BankMap);
			BankController bankController = windowPanelController.mainWindowScript as BankController;
			bankController.Init(1);
		}
		else
		{
			ProfileService.instance.commonData.gold -= goldPrice;
			ProfileService.instance.currentLevelData.money -= moneyPrice;
			this.PlaceTower();
		}
	}

	/// <summary>
	/// Same placement steps as the confirm branch of ClickHandler, without taking money, because
	/// CompleteUpdate has already charged the player.
	/// </summary>
	private void PlaceTower()
	{
		TowerDescriptionPanel.SetActive(false);
		BaseTower tower = go.GetComponent<BaseTower>();
		tower.radius.gameObject.SetActive(false);
		this.SetLayer(go.GetComponent<BaseTower>().transform, 0);
		tower.cachedTransform.position = place.cachedTransform.position;
		Vector3 center = (tower.cachedCollider as BoxCollider).center;
		center.y = 15f;
		(tower.cachedCollider as BoxCollider).center = center;
		(tower.cachedCollider as BoxCollider).size = new Vector3(80f, 80f, 1f);
		bool isRebuild = place.Tower != null && place.Tower.state == TowerStates.Live;
		if (place.Tower != null && place.Tower.state == TowerStates.Died)
		{
			ProfileService.instance.currentLevelData.destroyedTowers--;
		}
		float inheritedExperience = 0f;
		if (isRebuild)
		{
			inheritedExperience = Mathf.Max(place.Tower.reachedExperience, place.Tower.experience);
			UnityEngine.Object.Destroy(place.Tower.gameObject);
			place.Tower = null;
		}
		tower.Set(place, false);
		tower.reachedExperience = inheritedExperience;
		sprite.SetSprite(enableName);
		EventDispatcher.instance.FireEvent(EventTypes.BuyTowerButtonConfirmPressed, towerType);
		MouseDispatcher.instance.onMouseDown -= MissclickHandler;
		place.CloseMenu();
		CommonEvents.TowerBuy.Invoke(tower, isRebuild);
	}

	/// <summary>
	/// Sets the layer depth-first over the whole hierarchy, not just the direct children.
	/// </summary>
	public void SetLayer(Transform tr, int layer)
	{
		tr.gameObject.layer = layer;
		for (int i = 0; i < tr.childCount; i++)
		{
			this.SetLayer(tr.GetChild(i), layer);
		}
	}

	public void MissclickHandler(int but, Vector3 pos, MouseEventReceiver rec)
	{
		if (SingletonMonoBehaviour<BuildVersions>.Instance.IsDebug)
		{
			Debug.Log("Button Missclick handler");
		}
		// Returns without action when the sprite reference is gone.
		if (sprite == null)
		{
			return;
		}
		// A click on this button's own receiver is left to ClickHandler's confirm step. Any other
		// receiver cancels the preview and shows the old tower again.
		if (rec != mouseEventReceiver)
		{
			Debug.Log("Destroy(go);");
			UnityEngine.Object.Destroy(go);
			if (place.Tower != null)
			{
				place.Tower.gameObject.SetActive(true);
			}
			Debug.Log("sprite.SetSprite (enableName);");
			if (sprite.spriteId == sprite.GetSpriteIdByName(okName))
			{
				sprite.SetSprite(enableName);
			}

			Debug.Log("LevelMoneyCountChangedHandler();");
			LevelMoneyCountChangedHandler(ProfileService.instance.currentLevelData.money);
			Debug.Log("CloseMenu();");
			CloseMenu();
			TowerDescriptionPanel.SetActive(false);
		}
	}

	/// <summary>
	/// Removes the missclick subscription; the tower place is expected to call this when the menu
	/// closes.
	/// </summary>
	public void CloseMenu()
	{
		MouseDispatcher.instance.StartWaitForInputRelease();
		MouseDispatcher.instance.onMouseDown -= MissclickHandler;
	}

	/// <summary>
	/// Coroutine that waits 0.02 seconds before handing the held input to another receiver.
	/// </summary>
	private IEnumerator ChangeReceiver(MouseEventReceiver mer)
	{
		yield return new WaitForSeconds(0.02f);
		MouseDispatcher.instance.ChangeHoldingReceiver(mer);
		yield break;
	}
}
