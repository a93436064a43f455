/*
 * Runs the pop-up menu for one placed tower. It prices repair, sale and upgrades from the tower's
 * descriptor, shows or hides the matching buttons, and carries out a purchase when a button is
 * clicked. Init binds the menu to a tower through SetTower, whose ActiveHandlers setter moves the
 * tower-event subscriptions, and then Reinit computes prices and fills the upgrade buttons. The
 * click handlers read the prices Reinit caches (_repairPriceInt, _sellPriceInt) and the discount
 * coef, so Reinit must run before them. Coin shortfalls on upgrades go through a confirm dialog
 * and then UpdateTowerWithCombinedPrice, which covers the rest with gold.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


class TowerMenu : MainWindowScript
{
	const string UpdateSpritePrefix = "";

    bool _activeHandlers = false;
    public UnityEngine.Vector2 oneUpButtonPos;
	public string reallyUpdateQuestion;
	public tk2dSprite repairSprite;
    public UnityEngine.GameObject sellButton;
	public tk2dTextMesh sellPrice;
    public tk2dTextMesh repairPrice;
    int _repairPriceInt;
    int _sellPriceInt;
	public string sellQuestion;
	public UnityEngine.GameObject toMaxExpButton;
    public Vector2 twoUpButtonPos;

	/// <summary>
	/// Reinit and UpdateMoneyHandler pick between these two sprite names depending on whether a
	/// repair is possible.
	/// </summary>
	public string DisableRepairSprite = "tower_button_25";

	public string EnableRepairSprite = "tower_button_24";

	/// <summary>
	/// Divisor applied to every upgrade's gamePrice; 1 means no discount. For example, a castle
	/// value of 25 gives 1.25, so a gamePrice of 100 is shown and charged as 80 (truncated by the
	/// int cast).
	/// </summary>
	float coef = 1f;
	public TowerMenuUpdateButton[] updateButtons;

    #region properties

    public BaseTower Tower { get; private set; }

    /// <summary>
    /// The setter does nothing when the value is unchanged, so subscriptions never stack. With no
    /// Tower it stays false and subscribes to nothing.
    /// </summary>
    bool ActiveHandlers {
        get {
            return _activeHandlers;
        }
        set {
            if (_activeHandlers == value)
                return;

            if (Tower != null) {
                _activeHandlers = value;
                if (value) {
                    // подвязываемся к событиям здесь
                    Tower.onMaxExp += OnMaxExpHandler;
                    Tower.onHealthChanged += OnHealthChangedHandler;
                    Tower.onDeath += OnDeathHandler;
                } else {
                    // отвязываемся от событий здесь
                    Tower.onMaxExp -= OnMaxExpHandler;
                    Tower.onHealthChanged -= OnHealthChangedHandler;
                    Tower.onDeath -= OnDeathHandler;
                }
            } else
                _activeHandlers = false;
        }
    }

    #endregion

    /// <summary>
    /// Turning handlers off before replacing Tower unsubscribes from the old tower, so its health
    /// or death events no longer reach this menu. Turning them back on subscribes to the new one.
    /// </summary>
    void SetTower(BaseTower tower) {
        if (Tower != tower){
            ActiveHandlers = false;
            Tower = tower;
            ActiveHandlers = true;
        }
    }

    // коллайдеры для крепления границ windowPanel'a
    public Transform leftProbe;
    public Transform rightProbe;
    public Transform topProbe;

    public Transform bottomProbe;
    public Transform leftMinProbe;
    public Transform topMinProbe;

	/// <summary>
	/// Must run before any click handler, because it binds the tower and, through Reinit, fills the
	/// cached prices those handlers read.
	/// </summary>
	public void Init(BaseTower tower) {
		SetTower(tower);
		// The sell button is shown only while the flamethrower Level_1 upgrade is unlocked.
		UpgradeDescriptor upgradeDescriptor = GameService.instance.shopDescriptorCollection.GetUpgradeDescriptor(UpgradeTypes.flamethrower, UpgradeLevels.Level_1);
		if (!upgradeDescriptor.IsLocked())
		{
			sellButton.SetActive(true);
		}
		else
		{
			sellButton.SetActive(false);
		}
		repairSprite.gameObject.SetActive(true);
		toMaxExpButton.SetActive(Common.SingletonMonoBehaviour<Common.BuildVersions>.Instance.IsCheatsEnabled);
		StopLightRepair();
		StopLightUpgrade();
		// When no castle upgrade has been bought, coef keeps its current value: 1 initially, or
		// whatever an earlier Init set.
		CastleDescriptor boughtCastleDescriptor = ProfileService.instance.purchasesData.GetBoughtCastleDescriptor(CastleUpgrades.TowersCost);
		if (boughtCastleDescriptor != null)
		{
			coef = 1f + boughtCastleDescriptor.value / 100f;
		}
		EventDispatcher.instance.FireEvent(EventTypes.TowerMenuOpened, Tower);
		Reinit();
        // Reads the visibility Reinit just set, so this layout code depends on Reinit running
        // first.
        var showUpgradeButton0 = updateButtons[0].gameObject.activeSelf;
        var showUpgradeButton1 = updateButtons[1].gameObject.activeSelf;

        var showFakePanelBottom = !showUpgradeButton0 && !showUpgradeButton1;
        var showFakePanelTop = showUpgradeButton0 || showUpgradeButton1;
        var showFakePanelLeft = showUpgradeButton0 || showUpgradeButton1;

        var leftProbeCurrent = leftProbe;
        // Falls back to the narrower left bound only when neither the sell button nor any upgrade
        // button is showing.
        if (!sellButton.activeSelf && !showFakePanelLeft)
            leftProbeCurrent = leftMinProbe;

        var topProbeCurrent = topProbe;
        // With no upgrade buttons, the top bound moves to topMinProbe.
        if (showFakePanelBottom)
            topProbeCurrent = topMinProbe;

        Utils.TryRolloutProbes(leftProbeCurrent, rightProbe, topProbeCurrent, bottomProbe);
	}

	/// <summary>
	/// A full Init runs only when the menu is switching to another tower. In every case, the sell,
	/// repair and upgrade buttons end up hidden.
	/// </summary>
	public void InitForDied(BaseTower tower)
	{
		if (Tower != tower)
		{
			Init(tower);
		}
		sellButton.SetActive(false);
		repairSprite.gameObject.SetActive(false);
		for (int i = 0; i < updateButtons.Length; i++)
		{
			updateButtons[i].gameObject.SetActive(false);
		}
	}

	void Reinit()
	{
		// Repair is offered only when the level has money and the tower is damaged.
		if (ProfileService.instance.currentLevelData.money > 0 && Tower.health < Tower.MaxHealth)
		{
			repairSprite.SetSprite(EnableRepairSprite);
			repairSprite.collider.enabled = true;
		}
		else
		{
			repairSprite.SetSprite(DisableRepairSprite);
			repairSprite.collider.enabled = false;
		}
		// Proportional to the missing health, then rounded up. For example, with MaxHealth 100,
		// health 75, fullGamePrice 200 and a repairCoef of 0.5, this gives 25.
		float exactRepairPrice = (Tower.MaxHealth - Tower.health) / Tower.MaxHealth * Tower.descriptor.fullGamePrice * UpgradeDescriptor.repairCoef;
		_repairPriceInt = (int)Math.Ceiling(exactRepairPrice);
		repairPrice.text = _repairPriceInt.ToString();
		// Scales with remaining health and is rounded down. For example, health 50 of 100,
		// fullGamePrice 200 and a sellCoef of 0.5 give 50.
		float exactSellPrice = Tower.descriptor.fullGamePrice * UpgradeDescriptor.sellCoef * Tower.health / Tower.MaxHealth;
		_sellPriceInt = (int)Math.Floor(exactSellPrice);
		sellPrice.text = _sellPriceInt.ToString();
		// Both buttons start hidden; TowerMenuUpdateButton.Init re-activates only those that get
		// filled below.
		updateButtons[0].Hide();
		updateButtons[1].Hide();
		// Upgrades are listed only once the tower's experience reaches its descriptor's threshold
		// and the descriptor lists next upgrades.
		if (Tower.experience >= Tower.descriptor.experience && Tower.descriptor.next != null && Tower.descriptor.next.Count != 0)
		{
			int shownButtons = 0;
			for (int i = 0; i < Tower.descriptor.next.Count; i++)
			{
				UpgradeDescriptor upgradeDescriptor = Tower.descriptor.next[i];
				var purchaseItem = ProfileService.instance.purchasesData.GetPurchaseItem(upgradeDescriptor.type, upgradeDescriptor.upgradeLevel);
				// Only upgrades the player has bought get a button, filled in order into the next
				// free slot. The label is the discounted price plus the current repair price, so
				// an upgrade also pays for repairs.
				if (purchaseItem.bought)
				{
                    updateButtons[shownButtons++].Init(upgradeDescriptor, string.Empty + upgradeDescriptor.ingameSpriteIndex, ((int)((float)upgradeDescriptor.gamePrice / coef) + _repairPriceInt).ToString());
				}
			}
            // A single shown button moves to oneUpButtonPos; two shown buttons put the first one
            // at twoUpButtonPos.
            updateButtons[0].cachedTransform.localPosition = shownButtons == 2 ? twoUpButtonPos : oneUpButtonPos;
		}
	}

    /// <summary>
    /// Opening subscribes to the money and upgrade-purchase events, and the IsDelegateSubscribed
    /// checks keep repeated opens from adding duplicate handlers. Closing removes those handlers
    /// and the tower handlers.
    /// </summary>
    protected override void OnChangeStateHandler(bool isOpened, bool isShown)
    {
        EventDispatcher eventDispatcher = EventDispatcher.instance;
        if (isOpened)
        {
            if (!Utils.IsDelegateSubscribed(CommonEvents.GameMoneyChanged, new System.Action<int>(UpdateMoneyHandler)))
            {
                CommonEvents.GameMoneyChanged += UpdateMoneyHandler;
            }
            if (!Utils.IsDelegateSubscribed(CommonEvents.BuyTowerUpgrade, new System.Action<UpgradeDescriptor>(BuyUpgradeHandler)))
            {
                CommonEvents.BuyTowerUpgrade += BuyUpgradeHandler;
            }
            // Binds the tower events again for the tower the menu last showed; Init's SetTower
            // moves them to a new tower.
            ActiveHandlers = true;
        }
        else
        {
            CommonEvents.GameMoneyChanged -= UpdateMoneyHandler;
            CommonEvents.BuyTowerUpgrade -= BuyUpgradeHandler;
            ActiveHandlers = false;
        }
    }

    void OnEnable() {
    }

    /// <summary>
    /// Passing false unsubscribes from the CommonEvents delegates and the tower events, so none of
    /// them can call into a destroyed menu.
    /// </summary>
    void OnDestroy() {
        OnChangeStateHandler(false, false);
        Debug.Log("Tower menu destroyed");
    }

    /// <summary>
    /// Refreshes only the repair button's sprite and collider from the new money amount, using the
    /// same rule as Reinit. Prices are left as they are.
    /// </summary>
    void UpdateMoneyHandler(int current)
    {
        bool canRepair = current > 0 && Tower.health < Tower.MaxHealth;
        if (repairSprite != null)
        {
            repairSprite.SetSprite(canRepair ? EnableRepairSprite : DisableRepairSprite);
        }
        if (repairSprite != null && repairSprite.collider != null)
        {
            repairSprite.collider.enabled = canRepair;
        }
    }

    void OnMaxExpHandler(){
        Reinit();
    }

    void OnHealthChangedHandler(){
        Reinit();
    }

    void OnDeathHandler(){
    }

    /// <summary>
    /// Opens the buy-tower menu of the tower's place and closes this menu.
    /// </summary>
    public void SellButtonClick()
    {
        MouseDispatcher.instance.StartWaitForInputRelease();
        float exactSellPrice = Tower.descriptor.fullGamePrice * UpgradeDescriptor.sellCoef * Tower.health / Tower.descriptor.health;
        int roundedSellPrice = (int)Math.Floor(exactSellPrice);
        Debug.Log("Sell button click");
        Tower.thisPlace.OpenBuyTowerMenu();
        Tower.CloseMenu();
    }

	/// <summary>
	/// Credits the sell price cached by the last Reinit, then destroys the tower object.
	/// </summary>
	void CompleteSell()
	{
		ProfileService.instance.currentLevelData.money += _sellPriceInt;
		GameService.instance.soundManager.PlaySound("sell_tower");
		UnityEngine.Object.Destroy(Tower.gameObject);
	}

	void Update()
	{
	}

	public void RepairButtonClick()
	{
		MouseDispatcher.instance.StartWaitForInputRelease();
        CurrentLevelData currentLevelData = ProfileService.instance.currentLevelData;
        // Reverses the repair-price formula, so the cached price buys back all the missing health.
        float repairHp = Tower.MaxHealth * (float)_repairPriceInt / (Tower.descriptor.fullGamePrice * UpgradeDescriptor.repairCoef);
        // Money must strictly exceed the price for a full repair that closes the menu. Money equal
        // to the price takes the next branch with a ratio of 1, which repairs fully and leaves
        // money at 0.
        if (currentLevelData.money > _repairPriceInt) {
            currentLevelData.money -= _repairPriceInt;
            Tower.Repair(repairHp);
            GameService.instance.soundManager.PlaySound("repair_tower");
            Tower.CloseMenu();
        } else if (currentLevelData.money > 0) {
            // Partial repair in proportion to money: 30 money against a price of 60 restores half
            // of repairHp. All money is spent, and the menu stays open and is re-priced.
            float moneyRatio = (float)currentLevelData.money / (float)_repairPriceInt;
            float hp = repairHp * moneyRatio;
            Tower.Repair(hp);
            currentLevelData.money = 0;
            GameService.instance.soundManager.PlaySound("repair_tower");
            Reinit();
        }
	}

	public void UpdateButtonClick()
	{
		UpgradeClicked(0);
	}

	public void Update1ButtonClick()
	{
		UpgradeClicked(1);
	}

	void UpgradeClicked(int button)
	{
		MouseDispatcher.instance.StartWaitForInputRelease();
        // Recomputes the same price the button label shows: the discounted gamePrice plus the
        // repair price.
        int price = (int)((float)updateButtons[button].descriptor.gamePrice / coef) + _repairPriceInt;
        if (ProfileService.instance.currentLevelData.money >= price){
            ProfileService.instance.currentLevelData.money -= price;
            // Unity names instantiated objects with a "(Clone)" suffix. Once it is stripped, a
            // name that differs from the descriptor's spriteName means the upgrade needs a
            // different prefab, so the tower object is replaced instead of upgraded in place.
            if (Tower.name.Replace("(Clone)", string.Empty) != updateButtons[button].descriptor.spriteName) {
				ChangeTower(button);
			} else {
				Tower.Upgrade(updateButtons[button].descriptor, false);
			}
			// The menu stays open only while further upgrades exist and the experience threshold
			// is already met.
			if (Tower.descriptor.next == null || Tower.descriptor.next.Count == 0 || Tower.descriptor.experience > Tower.experience)
			{
				Tower.CloseMenu();
			}
		} else {
		    // The coin shortfall is divided by 50 and rounded up. For example, a price of 230 with
		    // 100 money gives 130 / 50 = 2.6, so 3.
		    int goldPrice = (int)Math.Ceiling((price - ProfileService.instance.currentLevelData.money) / 50f);
            string goldText = ProfileService.instance.commonData.gold.ToString();
		    WindowPanelController windowPanelController = WindowManager.instance.OpenWindow(WindowTypes.Dialog);
		    Dialog dialog = windowPanelController.mainWindowScript as Dialog;
		    // Button 0 and button 1 get different confirm callbacks, which lead to
		    // UpdateTowerWithCombinedPrice with the matching index.
		    if (button == 0)
		    {
		        dialog.Init(CompleteUpdate, null, DialogTextTypes.UpgradeWithGoldAndCoins, new string[2]
		        {
		            goldText,
		            goldPrice.ToString()
		        });
		        return;
		    }
		    dialog.Init(CompleteUpdate1, null, DialogTextTypes.UpgradeWithGoldAndCoins, new string[2]
		    {
		        goldText,
		        goldPrice.ToString()
		    });
		}
	}

	/// <summary>
	/// Recurses through every descendant, so the whole hierarchy ends up on the given layer.
	/// </summary>
	public void SetLayer(Transform tr,int layer)
	{
		tr.gameObject.layer = layer;
		for (int i = 0; i < tr.childCount; i++)
		{
			SetLayer(tr.GetChild(i), layer);
		}
	}

	/// <summary>
	/// Builds the replacement tower from the prefab named by the descriptor's spriteName. It puts
	/// the new tower on the old one's place, carries over its experience, then destroys the old
	/// tower and applies the upgrade to the new one.
	/// </summary>
	void ChangeTower(int button)
	{
		bool wasMenuOpened = false;
        GameObject original = Resources.Load(updateButtons[button].descriptor.spriteName) as GameObject;
		GameObject towerObject = Instantiate(original) as GameObject;
		SetLayer(towerObject.GetComponent<BaseTower>().transform, 0);
		BaseTower newTower = towerObject.GetComponent<BaseTower>();
        newTower.cachedTransform.position = Tower.thisPlace.cachedTransform.position;
		(newTower.cachedCollider as BoxCollider).size = new Vector3(70f, 70f, 1f);
		// The place's reference is cleared before the new tower registers itself through Set.
		Tower.thisPlace.Tower = null;
		newTower.experience = Tower.experience;
		newTower.reachedExperience = Tower.reachedExperience;
        newTower.Set(Tower.thisPlace, false);
		// Read before Destroy, because the old tower can't be queried afterwards. It decides
		// whether the new tower opens its menu.
		wasMenuOpened = Tower.isOpenedMenu;
        Destroy(Tower.gameObject);
        newTower.Upgrade(updateButtons[button].descriptor, false);
        if (wasMenuOpened)
		{
			newTower.OpenMenu2();
		}
	}

	/// <summary>
	/// Raising experience to the descriptor's threshold satisfies the check in Reinit that lists
	/// upgrades.
	/// </summary>
	void ToMaxExp()
	{
		MouseDispatcher.instance.StartWaitForInputRelease();
		Tower.experience = Tower.descriptor.experience;
	}

	/// <summary>
	/// Spends all current money plus enough gold for the rest, at the same 50-per-gold rounding as
	/// the dialog. Without enough gold, it opens the bank window and buys nothing.
	/// </summary>
	void UpdateTowerWithCombinedPrice(int button)
	{
		int moneyPrice = (int)((float)updateButtons[button].descriptor.gamePrice / coef) + _repairPriceInt;
		int goldPrice = 0;
		if (ProfileService.instance.currentLevelData.money < moneyPrice)
		{
			goldPrice = (int)Math.Ceiling((moneyPrice - ProfileService.instance.currentLevelData.money) / 50f);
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
			// Gold and money are deducted before the tower changes, and the upgrade and
			// menu-closing steps then match UpgradeClicked.
			ProfileService.instance.commonData.gold -= goldPrice;
			ProfileService.instance.currentLevelData.money -= moneyPrice;
            if (Tower.name.Replace("(Clone)", string.Empty) != updateButtons[button].descriptor.spriteName) {
				ChangeTower(button);
			} else {
				Tower.Upgrade(updateButtons[button].descriptor, false);
			}
			if (Tower.descriptor.next == null || Tower.descriptor.next.Count == 0 || Tower.descriptor.experience > Tower.experience)
			{
				Tower.CloseMenu();
			}
		}
	}

	void CompleteUpdate()
	{
		UpdateTowerWithCombinedPrice(0);
	}

	void CompleteUpdate1()
	{
		UpdateTowerWithCombinedPrice(1);
	}

	void BuyUpgradeHandler(UpgradeDescriptor descr)
	{
		Reinit();
	}

	public void LightRepair()
	{
		repairSprite.Light(2f, 1f);
	}

	public void StopLightRepair()
	{
		repairSprite.StopLight();
	}

	/// <summary>
	/// Only the first upgrade button is highlighted, at the same settings LightRepair uses.
	/// </summary>
	public void LightUpgrade()
	{
        updateButtons[0].GetComponent<tk2dSprite>().Light(2f, 1f);
	}

	public void StopLightUpgrade()
	{
        updateButtons[0].GetComponent<tk2dSprite>().StopLight();
	}
}
