/*
 * Drives one shop button, set up by whichever of CoinsPackage, healthPackage, silverPackage and
 * supplyPackage is first found not at its Unknown or None value; that choice decides the branch
 * Init takes and which click handler fits. Real-money coin packs take their price text from
 * InnAppSystem and their amounts from PurchaseConsumer. Health, silver and supply packs read
 * BankController's package tables and the profile. Update keeps polling the store price so a coin
 * button repaints when that text changes, and a one-second coroutine blocks repeat taps after a
 * coin purchase starts.
 */
using Common;
using Common.Purchases;
using Common.Statistic;
using System.Collections;
using UnityEngine;

class BankButton : MonoBehaviour
{
    public BankController controller;

    public PurchaseNames CoinsPackage;

    public BuyHealthPackages healthPackage;

    public BuyMoneyPackages silverPackage;

    public BonusTypes bonusType;

    public BuySupplyPackages supplyPackage;

    public tk2dTextMesh priceLabel;

    public tk2dTextMesh resultLabel;

    private ScalableText _scalablePrice;

    public GameObject remoteActionActiveObject;

    public tk2dTextMesh remoteActionActiveText;

    /// <summary>
    /// True while DisableButtonForSecond has the collider off. Unity stops a coroutine when its
    /// GameObject is deactivated (BankTab.Hide does this), so the coroutine may never turn the
    /// collider back on, and Init checks this flag to do it instead.
    /// </summary>
    private bool colliderDisabledForSecond = false;

    public void Init()
    {
        _scalablePrice = priceLabel.GetComponent<ScalableText>();

        // CoinsPackage 
        if (CoinsPackage != PurchaseNames.Unknown)
        {

            InnAppSystem iaptemp = InnAppSystem.Instance;
            PurchaseConsumer pc = PurchaseConsumer.Instance;
            priceLabel.text = iaptemp.GetPrice(CoinsPackage);
			// Non-breaking spaces in the price string are swapped for ordinary spaces; every
			// branch and Update apply the same step to the price text.
			priceLabel.text = priceLabel.text.Replace('\xA0', ' ');

            CurrencyPurchase cp = pc.GetCurrencyPurchaseInfo(CoinsPackage);
            // The label shows the base amount and the extra apart: a base of 100 with an extra of
            // 20 reads "100+20", and with no extra just "100".
            var amountWithoutExtra = cp.GetAmountWithoutExtra().ToString();
            var extraAmount = cp.GetActionedExtra().ToString();


            resultLabel.text = amountWithoutExtra.ToString();
            if (cp.GetActionedExtra() != 0)
            {
                resultLabel.text += "+" + extraAmount;
            }

            if (_scalablePrice != null)
            {
                _scalablePrice.Rescale();
            }
        }
        // Health
        else if (healthPackage != BuyHealthPackages.None)
        {
            priceLabel.text = controller.healthPackages[healthPackage].Price.ToString();
			priceLabel.text = priceLabel.text.Replace('\xA0', ' ');
            resultLabel.text = controller.healthPackages[healthPackage].result.ToString();
        }
        // Money
        else if (silverPackage != BuyMoneyPackages.None)
        {
            priceLabel.text = controller.moneyPackages[silverPackage].Price.ToString();
			priceLabel.text = priceLabel.text.Replace('\xA0', ' ');
            resultLabel.text = controller.moneyPackages[silverPackage].result.ToString();
        }
        else if (supplyPackage != BuySupplyPackages.None)
        {
            PurchasePackage package = controller.supplyPackages[supplyPackage];
            if (remoteActionActiveObject != null)
            {
                // The promo marker is shown only when the package reports a non-zero percent, and
                // its text gets a percent sign, so 15 becomes "15%".
                remoteActionActiveObject.SetActive(package.GetActionedPercent() != 0);
            }

            if (remoteActionActiveText != null)
            {
                remoteActionActiveText.text = package.GetActionedPercent().ToString() + '%';
            }

            priceLabel.text = package.Price.ToString();
			priceLabel.text = priceLabel.text.Replace('\xA0', ' ');
            // For supply packs the result label shows how many of that bonus the profile already
            // owns, not the package size.
            resultLabel.text = ProfileService.instance.purchasesData.GetBonusItem(bonusType).count.ToString();
        }


        if (priceLabel != null)
        {
            priceLabel.Commit();
        }

        // Restores a collider left off by an interrupted DisableButtonForSecond, so the button can
        // be tapped again after re-initialisation.
        if (colliderDisabledForSecond)
        {
            var button = GetComponentInChildren<tk2dButton>();

            button.collider.enabled = true;
            colliderDisabledForSecond = false;
        }
    }

    public bool IsBonusBought()
    {
        return ProfileService.instance.purchasesData.GetBonusItem(bonusType).bought;
    }

    public void BuyGoldButtonClick()
    {
        ReportSystem.Instance.ReportEvent("BankButtonTapped", new System.Collections.Generic.Dictionary<string, object>
        {
            {"button", CoinsPackage.ToString()},
        });
        InnAppSystem.Instance.Purchase(CoinsPackage);
        // Taps are blocked for one second so quick repeated clicks do not start the same purchase
        // again.
        StartCoroutine(DisableButtonForSecond());
    }

    private IEnumerator DisableButtonForSecond()
    {
        var button = GetComponentInChildren<tk2dButton>();

        button.collider.enabled = false;
        colliderDisabledForSecond = true;

        yield return new WaitForSeconds(1f);

        button.collider.enabled = true;
        colliderDisabledForSecond = false;
    }

    public void BuyHealthButtonClick()
    {
        controller.BuyHealthButtonClick(healthPackage);
    }

    public void BuySilverButtonClick()
    {
        controller.BuyMoneyButtonClick(silverPackage);
    }

    public void BuySupplyButtonClick()
    {
        controller.BuySupplyButtonClick(bonusType, supplyPackage);
        // The count is reread after the controller has applied the purchase, so it shows the new
        // total; if gold was short the count stays the same.
        resultLabel.text = ProfileService.instance.purchasesData.GetBonusItem(bonusType).count.ToString();
    }

    void Update()
    {
        InnAppSystem iaptemp = InnAppSystem.Instance;
        if (CoinsPackage != PurchaseNames.Unknown)
        {
            var actualPrice = iaptemp.GetPrice(CoinsPackage);
            actualPrice = actualPrice.Replace('\xA0', ' ');
            // Comparing with the displayed text means the amount labels and rescaling are redone
            // only when the store's price string differs from what is shown, not on every frame.
            if (priceLabel.text != actualPrice)
            {


                priceLabel.text = actualPrice;
                PurchaseConsumer pc = PurchaseConsumer.Instance;
                // As in Init, the extra is shown apart from the base amount.
                CurrencyPurchase cp = pc.GetCurrencyPurchaseInfo(CoinsPackage);
                resultLabel.text = cp.GetAmountWithoutExtra().ToString();
                if (cp.GetActionedExtra() != 0)
                {
                    resultLabel.text += "+" + cp.GetActionedExtra();
                }
                if (_scalablePrice != null)
                {
                    _scalablePrice.Rescale();
                }
            }
        }
    }
}
