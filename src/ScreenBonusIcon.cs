/*
 * Drives one bonus button in the level HUD. It works out whether the bonus is locked from
 * completed levels or purchase, shows the stock count and a plus marker when stock is empty, and
 * registers itself with the parent BonusController, which decides whether a click activates the
 * bonus. Each frame it advances a cooldown timer and shows progress by vertically clipping the
 * icon and toggling a cooldown backdrop. Lock state is worked out again on the first Update after
 * each enable, so changes made while hidden are picked up.
 */
using System;
using UnityEngine;

internal class ScreenBonusIcon : BaseBehaviour
{
	public BonusController parent;

	public BonusTypes bonusType;

	public tk2dClippedSprite sprite;

	public tk2dTextMesh countLabel;

	public GameObject lockObject;

	public GameObject plusObject;

	public GameObject cooldownBack;

	public GameObject progressBarSprite;

	public ShaderBarController barController;

	public Vector3 selectionEffectOffset;

	public string normalIconName;

	public string grayIconName;

	public string disableIconName;

	public string startCooldownSound;

	public string bonusActivateSound;

	public BonusItem bonusItem;

	public bool locked;

	private tk2dClippedSprite clippedSprite;

	/// <summary>
	/// Set per activation by StartCooldown; bonus types without a case there keep the previous
	/// value.
	/// </summary>
	private float cooldownDuration = 3f;

	/// <summary>
	/// Negative means idle. StartCooldown sets a small positive value because CooldownUpdate only
	/// advances the timer while it is above zero.
	/// </summary>
	private float cooldownTimer = -1f;

	public GameObject bonusClickedEffectPrefab;

	public GameObject bonusClickedEffect;

	public Vector3 bonusClickedEffectOffset;

	private bool firstTime = true;

	/// <summary>
	/// Creates the click effect once, matching the prefab's scale. Its sorting order is one above
	/// this icon's renderer, so the effect draws in front of it.
	/// </summary>
	public void Awake()
	{
		this.bonusClickedEffect = (UnityEngine.Object.Instantiate(this.bonusClickedEffectPrefab) as GameObject);
		this.bonusClickedEffect.transform.localScale = this.bonusClickedEffectPrefab.transform.localScale;
		this.bonusClickedEffect.transform.position = base.transform.position;
		this.bonusClickedEffect.SetActive(false);
		this.bonusClickedEffect.GetComponent<ParticleSystem>().Stop(true);
		EffectsController effectsController = this.bonusClickedEffect.GetComponent<EffectsController>();
		if (effectsController != null)
		{
			effectsController.SetDeepAndLayer(base.renderer.sortingLayerName, base.renderer.sortingOrder + 1);
		}
	}

	public void Start()
	{
		this.firstTime = true;
		this.LockProcedure();
		this.clippedSprite = base.GetComponent<tk2dClippedSprite>();
		this.bonusItem = ProfileService.instance.purchasesData.GetBonusItem(this.bonusType);
		this.countLabel.text = this.bonusItem.count.ToString();
		EventDispatcher.instance.Subscribe(EventTypes.BonusItemCountChanged, new EventDispatcher.EventDelegate(this.BonusItemCountChangedHandler));
		this.parent.AddBonusIcon(this);
		if (this.bonusType == BonusTypes.Ressurection)
		{
			CommonEvents.TowerDestroyed += this.TowerDestroyedHandler;
		}
		this.cooldownTimer = -1f;
		this.bonusClickedEffect.GetComponent<ParticleSystem>().Stop(true);
	}

	public void OnEnable()
	{
		this.firstTime = true;
	}

	public bool IsCoolDownActive()
	{
		// True from the start of a cooldown until the timer passes its duration and is reset to
		// -1.
		return this.cooldownTimer >= 0f && this.cooldownTimer < this.cooldownDuration;
	}

	public bool IsCanBeUsedInThisMoment()
	{
		bool result = true;
		// Only Repair has a usage condition: some tower that is not dead must be below max health.
		// Every other type is always usable.
		if (this.bonusItem.bonusType == BonusTypes.Repair)
		{
			bool anyTowerDamaged = false;
			foreach (BaseTower baseTower in GameService.instance.levelManager.towers)
			{
				if (baseTower.health < baseTower.MaxHealth && baseTower.state != TowerStates.Died)
				{
					anyTowerDamaged = true;
					break;
				}
			}
			result = anyTowerDamaged;
		}
		return result;
	}

	private void CooldownUpdate()
	{
		if (this.cooldownTimer > 0f)
		{
			this.cooldownTimer += GameService.instance.timeManager.LastDeltaTime;
			if (this.cooldownTimer > this.cooldownDuration)
			{
                if (this.bonusItem.bonusType == BonusTypes.Freeze)
                {
                    this.parent.StopFireWorksEffect();
                }
				this.cooldownTimer = -1f;
			}
		}

		// The backdrop shows during a cooldown, and also for an unlocked bonus that can't be used
		// right now.
		bool showCooldownBack = this.IsCoolDownActive() || (!this.locked && !this.IsCanBeUsedInThisMoment());
		if (this.cooldownBack.activeSelf != showCooldownBack)
		{
			this.cooldownBack.SetActive(showCooldownBack);
		}

		float fill = 1f;
		if (this.IsCoolDownActive())
		{
			// The clip height grows with elapsed time; with a 4 s duration and 1 s elapsed, the
			// top 0.25 of the icon is shown.
			fill = this.cooldownTimer / this.cooldownDuration;
		}
		else if (!this.locked && !this.IsCanBeUsedInThisMoment())
		{
			fill = 0f;
		}
		else
		{
			fill = 1f;
		}
		this.clippedSprite.ClipRect = new Rect(0f, 0f, 1f, fill);
	}

	public void StartCooldown()
	{
		// Duration comes from the descriptor arrays, indexed by the bonus's bought level; Meteor
		// instead uses the parent's airstrike duration.
		int level = ProfileService.instance.purchasesData.GetBonusItem(this.bonusItem.bonusType)._level;
		switch (this.bonusItem.bonusType)
		{
		case BonusTypes.Repair:
		{
			RepairingMagicDescriptor repairingMagicDescriptor = GameService.instance.shopDescriptorCollection.GetMagicDescriptor(this.bonusItem.bonusType) as RepairingMagicDescriptor;
			this.cooldownDuration = repairingMagicDescriptor.repair_time[level];
			break;
		}
		case BonusTypes.Ressurection:
		{
			RessurectMagicDescriptor ressurectMagicDescriptor = GameService.instance.shopDescriptorCollection.GetMagicDescriptor(this.bonusItem.bonusType) as RessurectMagicDescriptor;
			this.cooldownDuration = ressurectMagicDescriptor.immortal_time[level];
			break;
		}
		case BonusTypes.Freeze:
		{
			FreezeMagicDescriptor freezeMagicDescriptor = GameService.instance.shopDescriptorCollection.GetMagicDescriptor(this.bonusItem.bonusType) as FreezeMagicDescriptor;
			this.cooldownDuration = freezeMagicDescriptor.time[level];
			break;
		}
		case BonusTypes.Meteor:
			this.cooldownDuration = this.parent.AirstrikeDuration;
			break;
		}
		this.cooldownTimer = 0.01f;
		if (!string.IsNullOrEmpty(this.startCooldownSound))
		{
			GameService.instance.soundManager.PlaySound(this.startCooldownSound);
		}
	}

	private void LockProcedure()
	{
		if (this.bonusType == BonusTypes.Ressurection)
		{
			Debug.Log("123");
		}
		bool unlocked = true;
		CurrentLevelData currentLevelData = ProfileService.instance.currentLevelData;
		if (currentLevelData != null)
		{
			int minLevels = GameService.instance.shopDescriptorCollection.GetBonusDescriptor(this.bonusType).minLevels;
			bool playingEarlyMission = false;
			// Checks whether the current mission is one of the first missions, mission_01 up to
			// mission_0N, where N is minLevels capped at 9. In those missions one extra completed
			// level is needed. With minLevels 3 while playing mission_02, an unbought bonus
			// unlocks only after 4 completed levels.
			for (int i = 1; i <= Mathf.Min(9, minLevels); i++)
			{
				string missionName = "mission_0" + i.ToString();
				if (currentLevelData.MissionName == missionName)
				{
					playingEarlyMission = true;
					break;
				}
			}
			int extraLevel = (!playingEarlyMission) ? 0 : 1;
			unlocked = (this.bonusItem.bought || ProfileService.instance.commonData.completedLevels >= GameService.instance.shopDescriptorCollection.GetBonusDescriptor(this.bonusType).minLevels + extraLevel);
		}
		else
		{
			unlocked = (ProfileService.instance.commonData.completedLevels >= GameService.instance.shopDescriptorCollection.GetBonusDescriptor(this.bonusType).minLevels || this.bonusItem.bought);
		}
		if (unlocked)
		{
			this.lockObject.SetActive(false);
			this.locked = false;
			this.SwitchToNormal();
			if (this.bonusItem.count == 0)
			{
				this.plusObject.SetActive(true);
			}
			else
			{
				this.plusObject.SetActive(false);
				// Resurrection with stock starts disabled; TowerDestroyedHandler enables it once a
				// tower has been destroyed.
				if (this.bonusType == BonusTypes.Ressurection)
				{
					this.DisableButton();
				}
			}
		}
		else
		{
			this.locked = true;
			this.SwitchToGray();
			this.lockObject.SetActive(true);
			this.plusObject.SetActive(false);
		}
	}

	private void Update()
	{
		// Runs once after Start and after every OnEnable, and syncs Resurrection with the level's
		// destroyed-tower count.
		if (this.firstTime)
		{
			this.LockProcedure();
			this.firstTime = false;
			if (this.bonusType == BonusTypes.Ressurection)
			{
				this.TowerDestroyedHandler(ProfileService.instance.currentLevelData.destroyedTowers);
			}
		}
		this.CooldownUpdate();
	}

	private void BonusItemCountChangedHandler()
	{
		// A purchase made during the level unlocks the button at once.
		if (this.locked && this.bonusItem.bought)
		{
			this.SwitchToNormal();
			this.locked = false;
			this.cachedCollider.enabled = true;
			this.lockObject.SetActive(false);
		}
		if (this.plusObject.activeSelf && this.bonusItem.count > 0)
		{
			this.plusObject.SetActive(false);
			if (this.bonusType == BonusTypes.Ressurection && ProfileService.instance.currentLevelData.destroyedTowers == 0)
			{
				this.DisableButton();
			}
		}
		// An unlocked button with empty stock shows the plus marker and stays clickable, so a
		// click opens the bank.
		if (this.bonusItem.count == 0 && !this.locked)
		{
			this.plusObject.SetActive(true);
			this.SwitchToNormal();
		}
		this.countLabel.text = this.bonusItem.count.ToString();
	}

	/// <summary>
	/// Meteor only: after activation, the first mouse-down during Play starts the cooldown if the
	/// parent reports an airstrike in progress. Outside Play it returns while still subscribed.
	/// </summary>
	private void SquashingDownHandler(int Button, Vector3 position, MouseEventReceiver rec)
	{
		if (GameService.instance.mode != GameModes.Play)
		{
			return;
		}
		if (this.parent.isInAirtstriking())
		{
			this.StartCooldown();
		}
		MouseDispatcher.instance.onMouseDown -= this.SquashingDownHandler;
	}

	private void StartClickedEffectAndSound()
	{
		if (this.bonusClickedEffect == null)
		{
			return;
		}
		this.bonusClickedEffect.transform.position = base.transform.position + this.bonusClickedEffectOffset;
		this.bonusClickedEffect.SetActive(true);
		// Stopping before playing restarts the particle effect from the beginning on repeated
		// clicks.
		this.bonusClickedEffect.GetComponent<ParticleSystem>().Stop(true);
		this.bonusClickedEffect.GetComponent<ParticleSystem>().Play(true);
		if (!string.IsNullOrEmpty(this.bonusActivateSound) && this.bonusItem.count > 0)
		{
			GameService.instance.soundManager.PlaySound(this.bonusActivateSound);
		}
		if (this.bonusItem.bonusType == BonusTypes.Meteor)
		{
			MouseDispatcher.instance.onMouseDown += this.SquashingDownHandler;
		}
	}
    public void Click()
	{
		EventDispatcher.instance.FireEvent(EventTypes.UIButtonPressed);
		// With no stock, a click opens the bank window instead of asking the parent to activate
		// the bonus.
		if (this.bonusItem.count <= 0)
		{
			WindowPanelController windowPanelController = WindowManager.instance.OpenWindow(WindowTypes.Bank);
			BankController bankController = windowPanelController.mainWindowScript as BankController;
			bankController.Init(3);
		}
		else if (this.parent.BonusClick(this))
		{
			this.StartClickedEffectAndSound();
		}
	}

	public void SwitchToGray()
	{
		this.sprite.SetSprite(grayIconName);
		this.countLabel.gameObject.SetActive(false);
		this.cachedCollider.enabled = false;
		if (this.progressBarSprite != null)
		{
			this.progressBarSprite.SetActive(true);
			this.barController.Value = 1f;
		}
	}

	/// <summary>
	/// Has no effect on locked buttons. It keeps the count visible but turns off clicks and shows
	/// the disable icon.
	/// </summary>
	public void DisableButton()
	{
		if (!this.locked)
		{
			this.cachedCollider.enabled = false;
			this.countLabel.gameObject.SetActive(true);
			this.sprite.SetSprite(disableIconName);
		}
	}
    /// <summary>
    /// True when the sprite is the disable icon set by DisableButton.
    /// </summary>
    public bool isGray(){
        return this.sprite.spriteId == this.sprite.GetSpriteIdByName (disableIconName);
    }
	public void SwitchToNormal()
	{
		this.sprite.SetSprite(normalIconName);
		this.countLabel.gameObject.SetActive(true);
		this.cachedCollider.enabled = true;
		if (this.progressBarSprite != null)
		{
			this.progressBarSprite.SetActive(false);
		}
	}

	public void BonusUpdate(float _value)
	{
		this.barController.Value = _value;
	}

	public void OnDestroy()
	{
		if (this.bonusType == BonusTypes.Ressurection)
		{
			CommonEvents.TowerDestroyed -= this.TowerDestroyedHandler;
		}
	}

	/// <summary>
	/// Receives the level's destroyed-tower count: a positive count re-enables an unlocked button,
	/// and zero disables it when stock remains.
	/// </summary>
	private void TowerDestroyedHandler(int count)
	{
		if (count > 0)
		{
			if (!this.locked)
			{
				this.SwitchToNormal();
			}
		}
		else if (this.bonusItem.count != 0)
		{
			this.DisableButton();
		}
	}
}
