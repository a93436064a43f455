/*
 * Credits in-game currency when an in-app purchase succeeds. Awake subscribes PurchaseSucceeded to
 * the purchase system's success event and, when a JSON config is assigned, rebuilds the Purchases
 * list from it. Each success looks up the purchase by name, adds its amount to gold or stars,
 * saves the profile and reports the purchase as processed. OnDestroy removes the subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.Purchases;
using OnePF;
using UnityEngine;

public class PurchaseConsumer : Common.SingletonMonoBehaviour<PurchaseConsumer>
{
    public List<CurrencyPurchase> Purchases;
    public TextAsset JsonConfig;

    protected override void Awake()
    {
        base.Awake();
        if (Common.Purchases.InnAppSystem.DoesInstanceExist())
        {
            SingletonMonoBehaviour<InnAppSystem>.Instance.OnPurchaseSucess += PurchaseSucceeded;
        }
        if (JsonConfig != null)
        {
            ConfigureFromJson(new JSON(JsonConfig.text));
        }
    }

    private void ConfigureFromJson(JSON json)
    {
        // A JSON config replaces any list set in the inspector rather than merging with it.
        if (Purchases.Count > 0)
        {
            Debug.LogWarning("list of purchases not empty");
            Purchases.Clear();
        }
        JSON purchases = json.ToJSON("purchases");
        foreach (var pair in purchases.fields)
        {
            JSON purchase = purchases.ToJSON(pair.Key);
            // Entries without purchaseInfo are skipped. Each entry's key must spell a
            // PurchaseNames value exactly, because the parse is case-sensitive and throws
            // otherwise.
            if (!purchase.fields.ContainsKey("purchaseInfo"))
            {
                continue;
            }
            JSON purchaseInfo = purchase.ToJSON("purchaseInfo");
            CurrencyPurchase cp = new CurrencyPurchase
            {
                Amount = purchaseInfo.ToInt("amount"),
                Currency = (MyAchievement.RewardType) Enum.Parse(typeof (MyAchievement.RewardType), purchaseInfo.ToString("currency")),
                Name = (PurchaseNames) Enum.Parse(typeof (PurchaseNames), pair.Key, false)
            };
            Purchases.Add(cp);
        }
    }

    protected override void OnDestroy()
    {
        if (InnAppSystem.DoesInstanceExist())
        {
            SingletonMonoBehaviour<InnAppSystem>.Instance.OnPurchaseSucess -= PurchaseSucceeded;
        }
        base.OnDestroy();
    }

    public CurrencyPurchase GetCurrencyPurchaseInfo(PurchaseNames purchaseName)
    {
        return Purchases.FirstOrDefault(i => i.Name == purchaseName);
    }

    private void PurchaseSucceeded(PurchaseNames purchaseName)
    {
        var purchaseInfo = GetCurrencyPurchaseInfo(purchaseName);
        // A purchase missing from the list credits nothing but is still saved and reported as
        // processed; currencies other than coins and stars are likewise not credited.
        if (purchaseInfo != null)
        {
            switch (purchaseInfo.Currency)
            {
                case MyAchievement.RewardType.Coins:
                    ProfileService.instance.commonData.gold += purchaseInfo.Amount;
                    break;
                case MyAchievement.RewardType.Stars:
                    ProfileService.instance.commonData.stars += purchaseInfo.Amount;
                    break;
            }
        }
        SaveLoader.Save(true);
        InnAppSystem.Instance.PurchaseProcessed(purchaseName);
    }
}
