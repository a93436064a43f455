/*
 * Runs the bank window: it holds fixed tables of health, silver and supply packages paid for with
 * gold, and it spends the profile's gold when a BankButton forwards a click. Each purchase
 * compares the profile's gold with the package Price. On success it deducts the price and adds the
 * package result to lives, level money or a bonus count; when gold is short it calls Init(1).
 * While the window is open it listens to static currency-change events so the counters follow
 * changes made elsewhere, and OnDestroy removes those handlers.
 */
using Common;
using Common.Statistic;
using System.Collections.Generic;
using UnityEngine;

class BankController : MainWindowScript
{
    public List<BankButton> buttons;

    /// <summary>
    /// Keeps subscriptions balanced: repeated open notifications add each handler once, and a close
    /// removes them only if they were added.
    /// </summary>
    private bool handlersAdded = false;

    public CounterLabel goldLabel;

    [HideInInspector]
    public Dictionary<BuyHealthPackages, PurchasePackage> healthPackages
        = new Dictionary<BuyHealthPackages, PurchasePackage>
        {
            { BuyHealthPackages.HealthPackage1, new PurchasePackage( 1, 1) },
            { BuyHealthPackages.HealthPackage2, new PurchasePackage( 5, 5) },
            { BuyHealthPackages.HealthPackage3, new PurchasePackage( 9, 10) }
        };

    public CounterLabel lifesLabel;

    [HideInInspector]
    public Dictionary<BuyMoneyPackages, PurchasePackage> moneyPackages
        = new Dictionary<BuyMoneyPackages, PurchasePackage>
        {
            { BuyMoneyPackages.MoneyPackage1, new PurchasePackage( 1, 50) },
            { BuyMoneyPackages.MoneyPackage2, new PurchasePackage( 2, 100) },
            { BuyMoneyPackages.MoneyPackage3, new PurchasePackage( 3, 200) },
            { BuyMoneyPackages.MoneyPackage4, new PurchasePackage( 5, 500) },
            { BuyMoneyPackages.MoneyPackage5, new PurchasePackage( 9, 1000) },
            { BuyMoneyPackages.MoneyPackage6, new PurchasePackage( 15, 2000) }
        };

    public bool onMap;

    public CounterLabel silverLabel;

    public CounterLabel starsLabel;

    [HideInInspector]
    public Dictionary<BuySupplyPackages, PurchasePackage> supplyPackages
        = new Dictionary<BuySupplyPackages, PurchasePackage>
        {
            { BuySupplyPackages.SupplyPackage1, new PurchasePackage( 5, 1, "SupplyPackage1") },
            { BuySupplyPackages.SupplyPackage2, new PurchasePackage( 10, 1, "SupplyPackage2") },
            { BuySupplyPackages.SupplyPackage3, new PurchasePackage( 20, 1, "SupplyPackage3") },
            { BuySupplyPackages.SupplyPackage4, new PurchasePackage( 25, 1, "SupplyPackage4") }
        };

    public BankTabsController tabsController;

    /// <summary>
    /// Tab 0 is the default; the purchase handlers pass 1 when gold runs short, and the tabs
    /// controller receives that number.
    /// </summary>
    public void Init(int tabNum = 0)
    {
        UpdateLabels();
        tabsController.Init(tabNum);
    }

    private void UpdateLabels()
    {

        if (goldLabel != null && goldLabel.gameObject.active)
        {
            goldLabel.Count(ProfileService.instance.commonData.gold);
        }

        // On the map only the gold and stars counters are updated; inside a level the silver and
        // lives counters are updated instead of stars.
        if (onMap)
        {
            if (starsLabel != null && starsLabel.gameObject.active)
            {
                starsLabel.Count(ProfileService.instance.commonData.stars);
            }
        }
        else
        {
            if (silverLabel != null && silverLabel.gameObject.active)
            {
                silverLabel.Count(ProfileService.instance.currentLevelData.money);
            }

            if (lifesLabel != null && lifesLabel.gameObject.active)
            {
                lifesLabel.Count(ProfileService.instance.currentLevelData.lives);
            }
        }
    }

    protected override void OnChangeStateHandler(bool isOpened, bool isShown)
    {
        Debug.Log("Bank Cahged State");

        if (isOpened 
            && !this.handlersAdded)
        {
            Debug.Log("+ event");
            CommonEvents.StarsMoneyChanged += OnCurrency;
            CommonEvents.GoldMoneyChanged += OnCurrency;
            CommonEvents.GameMoneyChanged += OnCurrency;
            this.handlersAdded = true;
        }

        if (!isOpened
            && this.handlersAdded)
        {
            Debug.Log("- event");
            CommonEvents.StarsMoneyChanged -= OnCurrency;
            CommonEvents.GoldMoneyChanged -= OnCurrency;
            CommonEvents.GameMoneyChanged -= OnCurrency;
            this.handlersAdded = false;
        }
    }

    /// <summary>
    /// The amount the event passes is ignored; each counter is reread from the profile.
    /// </summary>
    private void OnCurrency(int amount)
    {
        this.UpdateLabels();
    }

    void OnDestroy()
    {
        // Calling the handler with isOpened false removes this object from the static events,
        // which would otherwise keep referencing it and call into it after destruction.
        OnChangeStateHandler(false,false);
    }

    public void BuyMoneyButtonClick(BuyMoneyPackages package)
    {
        ReportSystem.Instance.ReportEvent("BankButtonTapped", new System.Collections.Generic.Dictionary<string, object>
        {
            {"button", package.ToString()},
        });
        // Example: with 10 gold and a package whose Price is 5 and result 500, money grows by 500
        // and gold drops to 5; with 3 gold the else branch runs and nothing is spent.
        if (ProfileService.instance.commonData.gold >= moneyPackages[package].Price)
        {
            ProfileService.instance.currentLevelData.money += (int)moneyPackages[package].result; ;
            ProfileService.instance.commonData.gold -= moneyPackages[package].Price;
        }
        else
        {
            Init(1);
        }
    }

    public void BuyHealthButtonClick(BuyHealthPackages _package)
    {
        ReportSystem.Instance.ReportEvent("BankButtonTapped", new System.Collections.Generic.Dictionary<string, object>
        {
            {"button", _package.ToString()},
        });

        // Same rule as the money purchase, written as price <= gold: an exact match still succeeds
        // and leaves 0 gold.
        if (healthPackages[_package].Price <= ProfileService.instance.commonData.gold)
        {
            ProfileService.instance.commonData.gold -= healthPackages[_package].Price;
            ProfileService.instance.currentLevelData.lives += (int)healthPackages[_package].result;
            UpdateLabels();
        }
        else
        {
            this.Init(1);
        }
    }

    public void BuySupplyButtonClick(BonusTypes bonusType, BuySupplyPackages package)
    {
        ReportSystem.Instance.ReportEvent("BankButtonTapped", new System.Collections.Generic.Dictionary<string, object>
        {
            { "button", bonusType.ToString() + package.ToString() },
        });

        var profile = ProfileService.instance;
        var commonData = profile.commonData;
        var product = supplyPackages[package];
        var price = product.Price;

        // On success a purchase sound plays and the counters refresh; the calling BankButton then
        // rereads the bonus count for its own label.
        if (commonData.gold >= price)
        {
            commonData.gold -= price;
            profile.purchasesData.GetBonusItem(bonusType).count += (int)product.result;
            GameService.instance.soundManager.PlayClickSound("purchase");
            this.UpdateLabels();
        }
        else
        {
            Init(1);
        }
    }

    public void Close()
    {
        // The lives icon is put away only when a screen UI controller exists, the same call
        // BankTab.Show makes for tabs other than the health tab.
        if (GameService.instance.screenUIController != null)
        {
            GameService.instance.screenUIController.lives.GetComponent<ScreenLivesIcon>().Immersion();
        }
    }

    public void ShareOnFacebook()
    {
    }

    public void ShareOnTwitter()
    {
    }

    public void SubscribeOnFacebook()
    {
    }

    public void SubscribeTo()
    {
    }

    public void ShareWithFriend()
    {
    }
}
