/*
 * Fills the shop's info panel for the selected tower upgrade, bonus or castle item and carries out
 * purchases from its buttons. Each Init overload stores its descriptor and element, and the buy
 * handlers cast currentDescriptor back to the type they need, so a handler acts only after the
 * matching Init. Payment goes through commonData.TrySpendStars or TrySpendGold, then purchasesData
 * records the purchase and currentElement.ReInit redraws the tab. When stars fall short a dialog
 * offers to pay the rest in gold at one gold per ten missing stars; when gold falls short the
 * BankMap window opens with Init(1).
 */
using System;
using UnityEngine;

internal class ShopElementInfo : BaseBehaviour
{  

    public tk2dTextMesh name;
    public tk2dTextMesh description;
    public tk2dTextMesh additString;
    public tk2dTextMesh currentValue;
    public tk2dTextMesh nextValue;
    public tk2dTextMesh goldPrice;
    public tk2dTextMesh starsPrice;
    public tk2dTextMesh warning;
    public tk2dTextMesh bonusUpgradePriceGold;
    public tk2dTextMesh buyBonusPriceGold;
    public tk2dTextMesh buyBonusCountGold;
    public tk2dSprite icon;
    public Table commonTable;
    public Table goalsTable;
    public GameObject machineGoal;
    public GameObject rifleGoal;
    public GameObject airGoal;
    public GameObject buyUpgradeForGoldButton;
    public GameObject buyUpgradeForStarsButton;
    public GameObject buyBonusButtonGold;
    public GameObject bonusUpgradeButtonGold;
    public GameObject graybuttonGold;
    public GameObject graybuttonStars;
    public GameObject goals;
    /// <summary>
    /// needLevel, unlockImmed and buyPreviousText are string keys looked up with
    /// LanguageDispatcher; needLevel and unlockImmed are used as format strings.
    /// </summary>
    public string needLevel;
    public string unlockImmed;
    public string buyPreviousText;
    public GameObject remoteActionPercentObject;
    public tk2dTextMesh remoteActionPercentText;
    public Color disableArrowColor = new Color(0.60546875f, 0.73828125f, 0.58203125f, 1f);

    /// <summary>
    /// Set by each Init overload and read by every buy handler; its runtime type decides which
    /// handlers do anything.
    /// </summary>
    private IShopDescriptor currentDescriptor;
    /// <summary>
    /// The element whose ReInit refreshes the tab after a purchase.
    /// </summary>
    private ShopBuyElement currentElement;

    public void Init(UpgradeDescriptor descriptor, ShopUpgradeElement element)
    {
        this.currentDescriptor = descriptor;
        this.currentElement = element;
        this.name.text = LanguageDispatcher.instance.GetString(descriptor.name);
        this.description.text = LanguageDispatcher.instance.GetString(descriptor.description);
        this.warning.gameObject.SetActive(false);
        int price = descriptor.ShopPrice;
        starsPrice.text = descriptor.ShopPrice.ToString();
        // Read once here and used at the end for the percent badge.
        var actionPr = descriptor.GetActionedPercent();

        price = descriptor.GoldShopPrice;
        goldPrice.text = price.ToString();
        
        // hitCoefficients needs at least seven entries; indices 0, 1 and 6 switch the rifle,
        // machine and air goal icons.
        if (descriptor.hitCoefficients[0] > 0)
            this.rifleGoal.SetActive(true);
        else
            this.rifleGoal.SetActive(false);
        if (descriptor.hitCoefficients[1] > 0)
            this.machineGoal.SetActive(true);
        else
            this.machineGoal.SetActive(false);
        if (descriptor.hitCoefficients[6] > 0)
            this.airGoal.SetActive(true);
        else
            this.airGoal.SetActive(false);
        // Tower items never show the bonus buy button and always show the goals block.
        this.buyBonusButtonGold.SetActive(false);
        this.goals.SetActive(true);
        this.additString.gameObject.SetActive(false);
        // The next unbought item of this type; the previous entry of its descriptor decides
        // whether it can be bought yet.
        var purchase = ProfileService.instance.purchasesData.GetNextPurchaseItem(descriptor.type);
        var prevDescr = purchase.GetDescriptor();

        if (descriptor.IsLocked())
        {
            this.buyUpgradeForStarsButton.SetActive(false);
            this.warning.gameObject.SetActive(true);
            // The shown level is unlockLevels[0] + 1, so a stored 4 appears as 5.
            this.warning.text = string.Format(LanguageDispatcher.instance.GetString(this.needLevel), descriptor.unlockLevels[0] + 1);
        }
        else if (purchase.bought)
        {
            // A bought next item hides the stars button and the price icon, with no warning.
            this.buyUpgradeForStarsButton.SetActive(false);
            this.icon.gameObject.SetActive(false);
        }
        else
        {
            this.icon.gameObject.SetActive(true);
            // Buying is allowed when there is no previous level or that level, looked up by type
            // and upgradeLevel, is already bought; otherwise the warning asks for the previous
            // one.
            if (prevDescr.previous == null || ProfileService.instance.purchasesData.GetPurchaseItem(prevDescr.previous.type, prevDescr.previous.upgradeLevel).bought)
            {
                this.buyUpgradeForStarsButton.SetActive(true);
                this.buyUpgradeForStarsButton.GetComponent<tk2dButton>().enabled = true;
                // The same stars button serves castles; messageName picks BuyUpgrade here and
                // BuyCastleUpgrade in the castle overload.
                this.buyUpgradeForStarsButton.GetComponent<tk2dButton>().messageName = "BuyUpgrade";
                this.warning.gameObject.SetActive(false);
            }
            else
            {
                this.buyUpgradeForStarsButton.SetActive(false);
                this.buyUpgradeForStarsButton.GetComponent<tk2dButton>().enabled = false;
                this.warning.gameObject.SetActive(true);
                this.warning.text = LanguageDispatcher.instance.GetString(this.buyPreviousText);
            }
        }
        // Both tables are repositioned only after all rows have been toggled.
        this.goalsTable.Reposition();
        this.commonTable.Reposition();

        // The percent badge appears only while the stars button is active and the percent is
        // non-zero; its text is set either way.
        this.remoteActionPercentObject.SetActive(buyUpgradeForStarsButton.activeSelf && actionPr != 0);
        this.remoteActionPercentText.text = actionPr.ToString() + "%";
    }

    public void Init(BonusDescriptor descriptor, ShopBonusElement element)
    {
        this.currentDescriptor = descriptor;
        this.currentElement = element;
        this.name.text = LanguageDispatcher.instance.GetString(descriptor.name);
        // The bonus's current level indexes both the description and price_gold arrays of the
        // magic descriptor.
        int level = ProfileService.instance.purchasesData.GetBonusItem(descriptor.type)._level;
        var prDes = GameService.instance.shopDescriptorCollection.GetMagicDescriptor(descriptor.type);
        this.description.text = LanguageDispatcher.instance.GetString(prDes.description[level]);
        // Bonus items hide the stars button, the price icon and the goals block.
        this.buyUpgradeForStarsButton.SetActive(false);
       
        this.buyBonusButtonGold.SetActive(true);
        this.bonusUpgradeButtonGold.SetActive(true);
        this.icon.gameObject.SetActive(false);
        this.goals.SetActive(false);
        // Same unlock test as ShopBonusElement.EnableThis.
        if (ProfileService.instance.commonData.completedLevels >= descriptor.minLevels ||
            ProfileService.instance.purchasesData.GetBonusItem(descriptor.type).bought)
        {
            this.warning.gameObject.SetActive(false);
            // Unlocked: the buy button shows the regular price and the count added per purchase,
            // with a plus sign.
            this.buyBonusPriceGold.text = descriptor.price.ToString();
            this.buyBonusCountGold.text = "+" + descriptor.count;
            this.additString.gameObject.SetActive(false);
            // Another level exists while level + 1 is below the description count: with three
            // descriptions, level 1 shows price_gold[1] and level 2 hides the upgrade button.
            if (level + 1 < prDes.description.Length)
            {
                this.bonusUpgradePriceGold.text = prDes.price_gold[level].ToString();
            }
            else
            {
                this.bonusUpgradeButtonGold.SetActive(false);
                remoteActionPercentObject.SetActive(false);
            }
        }
        else
        {
            this.warning.gameObject.SetActive(true);
            // Unlike the tower overload, minLevels is shown without adding one.
            this.warning.text = string.Format(LanguageDispatcher.instance.GetString(this.needLevel), descriptor.minLevels);
            this.buyBonusButtonGold.SetActive(true);
            this.bonusUpgradeButtonGold.SetActive(false);
            remoteActionPercentObject.SetActive(false);
            // Before unlocking, the buy button shows the unlock price and unlock bonus instead of
            // the normal price and count.
            this.buyBonusPriceGold.text = descriptor.unlockPrice.ToString();
            this.buyBonusCountGold.text = "+" + descriptor.unlockBonus;
            this.additString.gameObject.SetActive(true);
            this.additString.text = string.Format(LanguageDispatcher.instance.GetString(this.unlockImmed), descriptor.unlockPrice, descriptor.unlockBonus);
        }
        this.commonTable.Reposition();
    }

    public void Init(CastleDescriptor descriptor, ShopCastleElement element)
    {
        this.currentDescriptor = descriptor;
        this.additString.text = LanguageDispatcher.instance.GetString(element.additString);
        this.additString.gameObject.SetActive(true);
        this.currentElement = element;
        this.name.text = LanguageDispatcher.instance.GetString(descriptor.name);
        this.description.text = LanguageDispatcher.instance.GetString(descriptor.description);
        this.starsPrice.text = descriptor.starsPrice.ToString();
        this.goldPrice.text = descriptor.goldPrice.ToString();
        this.buyBonusButtonGold.SetActive(false);
        var purchase = ProfileService.instance.purchasesData.GetNextCastleItem(descriptor.type);
        var prevDescr = purchase.GetDescriptor();

        // A bought next item shows only the current value; otherwise current and next values are
        // shown side by side, each followed by element.finisher.
        if (purchase.bought)
        {
            this.buyUpgradeForStarsButton.SetActive(false);
            this.icon.gameObject.SetActive(false);
            this.currentValue.text = descriptor.value + element.finisher;
            this.nextValue.gameObject.SetActive(false);
        }
        else
        {
            this.nextValue.gameObject.SetActive(true);
            nextValue.text = descriptor.value + element.finisher;
            this.icon.gameObject.SetActive(true);
            this.buyUpgradeForStarsButton.SetActive(true);
            if (prevDescr.previous == null)
            {
                // With no previous level the current value starts at 0.
                this.currentValue.text = "0" + element.finisher;
            }
            else
            {
                this.currentValue.text = descriptor.previous.value + element.finisher;
            }

            // Both gray buttons are hidden while buying is possible.
            this.graybuttonStars.SetActive(false);
            this.graybuttonGold.SetActive(false);
            this.buyUpgradeForStarsButton.GetComponent<tk2dButton>().enabled = true;
            this.buyUpgradeForStarsButton.GetComponent<tk2dButton>().messageName = "BuyCastleUpgrade";
            this.warning.gameObject.SetActive(false);            
        }
        this.goalsTable.Reposition();
        this.commonTable.Reposition();
    }

    public void BuyCastleUpgrade()
    {
        CastleDescriptor descriptor = this.currentDescriptor as CastleDescriptor;
        int starsPrice = descriptor.starsPrice;
        var profileCommon = ProfileService.instance.commonData;

        // A successful star spend upgrades at once; otherwise the dialog offers the combined
        // price.
        if (ProfileService.instance.commonData.TrySpendStars(starsPrice))
        {
            UpgradeCurrentCastle();
        }
        else
        {
            // Gold covers the missing stars at one per ten, rounded up: price 255 with 130 stars
            // leaves 125 missing, 12.5, so 13 gold.
            int priceInGold = (int)Math.Ceiling((starsPrice - profileCommon.stars) * 0.1);
            WindowPanelController newWindowController = WindowManager.instance.OpenWindow(WindowTypes.Dialog);
            Dialog dialog = newWindowController.mainWindowScript as Dialog;
            // UpgradeCastleCombinedPrice runs on confirm; the current stars and the gold needed
            // are passed as the two text arguments.
            dialog.Init(UpgradeCastleCombinedPrice, null, DialogTextTypes.UpgradeWithGoldAndCoins,
                new string[] { profileCommon.stars.ToString(), priceInGold.ToString() });
        }
    }

    public void BuyCastleUpgradeGold()
    {
        // Castle gold purchase has no combined price; a failed gold spend goes straight to the
        // bank.
        CastleDescriptor descriptor = this.currentDescriptor as CastleDescriptor;
        if (ProfileService.instance.commonData.TrySpendGold(descriptor.goldPrice))
        {
            UpgradeCurrentCastle();
        }
        else
        {
            WindowPanelController newWindowController = WindowManager.instance.OpenWindow(WindowTypes.BankMap);
            (newWindowController.mainWindowScript as BankController).Init(1);
        }
    }

    /// <summary>
    /// The purchase is recorded before ReInit so the redrawn tab reads the new state, then the
    /// event and sound follow.
    /// </summary>
    private void UpgradeCurrentCastle()
    {
        CastleDescriptor descriptor = this.currentDescriptor as CastleDescriptor;
        ProfileService.instance.purchasesData.BuyCastleUpgrade(descriptor);
        currentElement.ReInit();
        CommonEvents.BuyCastleUpgrade(descriptor);
        GameService.instance.soundManager.PlayClickSound("purchase");
    }

    /// <summary>
    /// Tower version of UpgradeCurrentCastle, with the same order of record, redraw, event and
    /// sound.
    /// </summary>
    private void UpgradeCurrentTower()
    {
        UpgradeDescriptor descriptor = this.currentDescriptor as UpgradeDescriptor;
        ProfileService.instance.purchasesData.BuyUpgrade(descriptor);
        currentElement.ReInit();
        CommonEvents.BuyTowerUpgrade(descriptor);
        GameService.instance.soundManager.PlayClickSound("purchase");
    }

    /// <summary>
    /// Runs when the dialog is confirmed, so balances are read again rather than taken from when
    /// the dialog opened.
    /// </summary>
    private void UpgradeCastleCombinedPrice()
    {
        var profileCommon = ProfileService.instance.commonData;

        CastleDescriptor descriptor = this.currentDescriptor as CastleDescriptor;
        if (descriptor != null)
        {
            int starsPrice = descriptor.starsPrice;
            // Spends at most the price in stars; only the remainder is converted to gold.
            int spendStars = profileCommon.stars >= starsPrice ? starsPrice : profileCommon.stars;
            int priceInGold = (int)Math.Ceiling((starsPrice - spendStars) * 0.1);
            // If gold is still short nothing is spent and the bank opens instead of upgrading.
            if (profileCommon.gold < priceInGold)
            {
                WindowPanelController newWindowController = WindowManager.instance.OpenWindow(WindowTypes.BankMap);
                var bankController = newWindowController.mainWindowScript as BankController;
                if (bankController)
                {
                    bankController.Init(1);
                }
                return;
            }
            // Both balances are reduced directly on commonData, not through TrySpend, after the
            // gold check above.
            profileCommon.stars -= spendStars;
            profileCommon.gold -= priceInGold;
        }
        UpgradeCurrentCastle();
    }

    /// <summary>
    /// Tower counterpart of UpgradeCastleCombinedPrice, using ShopPrice and finishing with
    /// UpgradeCurrentTower.
    /// </summary>
    private void UpgradeCombinedPrice()
    {
        var profileCommon = ProfileService.instance.commonData;

        UpgradeDescriptor descriptor = this.currentDescriptor as UpgradeDescriptor;
        if (descriptor != null)
        {
            int starsPrice = descriptor.ShopPrice;
            int spendStars = profileCommon.stars >= starsPrice ? starsPrice : profileCommon.stars;
            int priceInGold = (int)Math.Ceiling((starsPrice - spendStars) * 0.1);
            if (profileCommon.gold < priceInGold)
            {
                WindowPanelController newWindowController = WindowManager.instance.OpenWindow(WindowTypes.BankMap);
                var bankController = newWindowController.mainWindowScript as BankController;
                if (bankController)
                {
                    bankController.Init(1);
                }
                return;
            }
            profileCommon.stars -= spendStars;
            profileCommon.gold -= priceInGold;
        }
        UpgradeCurrentTower();
    }

    public void BuyUpgrade()
    {        
        var profileCommon = ProfileService.instance.commonData;

        UpgradeDescriptor descriptor = this.currentDescriptor as UpgradeDescriptor;
        if (descriptor != null)
        {
            int starsPrice = descriptor.ShopPrice;
            // Same flow as BuyCastleUpgrade: stars first, then the combined-price dialog with
            // UpgradeCombinedPrice as its confirm action.
            if (ProfileService.instance.commonData.TrySpendStars(starsPrice))
            {
                UpgradeCurrentTower();
            }
            else
            {
                int priceInGold = (int)Math.Ceiling((starsPrice - profileCommon.stars) * 0.1);            
                WindowPanelController newWindowController = WindowManager.instance.OpenWindow(WindowTypes.Dialog);
                Dialog dialog = newWindowController.mainWindowScript as Dialog;

                if (dialog != null)
                    dialog.Init(UpgradeCombinedPrice, null, DialogTextTypes.UpgradeWithGoldAndCoins,
                                new string[] { profileCommon.stars.ToString(), priceInGold.ToString() });               
            }
        }
    }

    public void BuyUpgradeGold()
    {
        UpgradeDescriptor descriptor = this.currentDescriptor as UpgradeDescriptor;
        // The gold price is GoldShopPrice, the value Init shows in goldPrice.
        if (descriptor != null
            && ProfileService.instance.commonData.TrySpendGold(descriptor.GoldShopPrice))
        {
            UpgradeCurrentTower();
        }
        else
        {
            WindowPanelController newWindowController = WindowManager.instance.OpenWindow(WindowTypes.BankMap);
            var controller = newWindowController.mainWindowScript as BankController;
            if (controller) controller.Init(1);
        }
    }

    public void BonusUpgradeGoldClick()
    {
        BonusDescriptor descriptor = this.currentDescriptor as BonusDescriptor;
        // Does nothing unless a bonus was the last item passed to Init.
        if (descriptor == null) return;

        ProfileService profile = ProfileService.instance;

        int bonusLevel = profile.purchasesData.GetBonusItem(descriptor.type)._level;
        var proDescr = GameService.instance.shopDescriptorCollection.GetMagicDescriptor(descriptor.type);
        // The upgrade is paid at the current level's price, the same price_gold[level] that Init
        // displays.
        int goldPrice = proDescr.price_gold[bonusLevel];
        if (profile.commonData.TrySpendGold(goldPrice))
        {
            // Only a successful gold spend raises the bonus level; ReInit then redraws the tab
            // with the new level and price.
            profile.purchasesData.UpgradeBonus(descriptor);
            currentElement.ReInit();
        }
        else
        {
            WindowPanelController newWindowController = WindowManager.instance.OpenWindow(WindowTypes.BankMap);
            var controller = newWindowController.mainWindowScript as BankController;
            if (controller) controller.Init(1);

        }
    }

    public void BuyBonusButtonStarsClick()
    {
        BonusDescriptor descriptor = this.currentDescriptor as BonusDescriptor;
        if (descriptor == null) return;

        // Price and purchase flags follow the branch Init(BonusDescriptor, ...) shows: price while
        // the bonus is unlocked by level or bought, unlockPrice before.
        ProfileService profile = ProfileService.instance;
        bool unlocked = profile.commonData.completedLevels >= descriptor.minLevels ||
            profile.purchasesData.GetBonusItem(descriptor.type).bought;
        int price = unlocked ? descriptor.price : descriptor.unlockPrice;
        
        if (profile.commonData.TrySpendStars(price))
        {
            if (unlocked)
            {
                // The two flags follow the unlocked branch: true, false for a normal purchase and
                // false, true for the unlock purchase.
                profile.purchasesData.BuyBonus(descriptor, true, false);
            }
            else
            {
                profile.purchasesData.BuyBonus(descriptor, false, true);
            }
            currentElement.ReInit();
        }
        else
        {
            WindowPanelController newWindowController = WindowManager.instance.OpenWindow(WindowTypes.BankMap);
            var controller = newWindowController.mainWindowScript as BankController;
            if (controller) controller.Init(1);
        }
    }

    public void BuyBonusButtonGoldClick()
    {      
        BonusDescriptor descriptor = this.currentDescriptor as BonusDescriptor;
        if (descriptor == null) return;
        
        ProfileService profile = ProfileService.instance;
        // Unlike the stars handler, the price here depends only on bought, so a bonus unlocked by
        // completed levels but never bought is charged unlockPrice.
        bool bought = profile.purchasesData.GetBonusItem(descriptor.type).bought;
        int price = bought ? descriptor.price : descriptor.unlockPrice;

        Debug.Log(descriptor.price + " " + descriptor.unlockPrice);
        Debug.Log(price);
        
        // On success BuyBonus gets the same flag pairs as in the stars handler and the tab is
        // redrawn; on failure the bank opens.
        if (profile.commonData.TrySpendGold(price))
        {
            if (bought)
            {
                profile.purchasesData.BuyBonus(descriptor, true, false);
            }
            else
            {
                profile.purchasesData.BuyBonus(descriptor, false, true);
            }            
            currentElement.ReInit();
        }
        else
        {
            WindowPanelController newWindowController = WindowManager.instance.OpenWindow(WindowTypes.BankMap);
            var controller = newWindowController.mainWindowScript as BankController;
            if (controller) controller.Init(1);
        }
    }
}
