/*
 * Wraps OpenIAB store purchases. Awake reads the purchases config into default prices, subscribes
 * to the store's events and starts OpenIAB. Once billing is supported, it queries the inventory
 * for every product name, and the returned inventory supplies live prices. Purchase starts a store
 * purchase. On success, the purchase is kept as pending under its product name, recorded in the
 * profile's statistics, reported and announced through OnPurchaseSucess. The store purchase is
 * consumed only when PurchaseProcessed is later called with that name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Common.Statistic;
using OnePF;
using UnityEngine;

namespace Common.Purchases
{
    /// <summary>
    /// The store purchases, over OpenIAB: buys a product by its name, records and reports one that
    /// succeeds and tells who listens, and consumes it once it has been credited. The products and
    /// their default prices (shown while the store gives none) come from the purchases config.
    /// </summary>
    public class InnAppSystem : SingletonMonoBehaviour<InnAppSystem>
    {
        /// <summary>
        /// Raised after the purchase has been recorded and reported, with the parsed name, which is
        /// Unknown if the sku matched no member.
        /// </summary>
        public event Action<PurchaseNames> OnPurchaseSucess;

        public TextAsset JsonConfig;

        private readonly Dictionary<PurchaseNames, InGamePurchase> purchases = new Dictionary<PurchaseNames, InGamePurchase>();
        // The products that are no currency pack (no purchaseInfo in the config): the special offers' packs.
        private readonly HashSet<PurchaseNames> offerPacks = new HashSet<PurchaseNames>();
        /// <summary>
        /// This is null until the store answers the inventory query, and until then GetPrice falls
        /// back to the config's defaults.
        /// </summary>
        private Inventory inventory;
        /// <summary>
        /// Keeps the latest success for each name, so a later success for the same name replaces
        /// the earlier entry.
        /// </summary>
        private readonly Dictionary<PurchaseNames, OnePF.Purchase> pending = new Dictionary<PurchaseNames, OnePF.Purchase>();

        protected override void Awake()
        {
            base.Awake();
            // A duplicate that the base Awake destroys returns here, before subscribing, so only
            // the kept instance listens to the store and calls init.
            if (Instance != this)
                return;
            if (JsonConfig != null)
            {
                JSON config = new JSON(JsonConfig.text).ToJSON("purchases");
                foreach (var pair in config.fields)
                {
                    JSON entry = config.ToJSON(pair.Key);
                    // Enum.Parse throws on a config key that is not a PurchaseNames member, so
                    // config keys must match the enum names exactly.
                    var name = (PurchaseNames)Enum.Parse(typeof(PurchaseNames), pair.Key);
                    purchases[name] = new InGamePurchase { Name = name, DefaultPrice = entry.ToString("defaultPrice") };
                    if (!entry.fields.ContainsKey("purchaseInfo"))
                        offerPacks.Add(name);
                }
            }
            OpenIABEventManager.billingSupportedEvent += OnBillingSupported;
            OpenIABEventManager.queryInventorySucceededEvent += OnInventory;
            OpenIABEventManager.purchaseSucceededEvent += OnPurchaseSucceeded;
            OpenIABEventManager.purchaseFailedEvent += OnPurchaseFailed;
            OpenIAB.init(new OnePF.Options());
        }

        protected override void OnDestroy()
        {
            // A destroyed duplicate also runs this; removing a handler that was never added does
            // nothing in C#.
            OpenIABEventManager.billingSupportedEvent -= OnBillingSupported;
            OpenIABEventManager.queryInventorySucceededEvent -= OnInventory;
            OpenIABEventManager.purchaseSucceededEvent -= OnPurchaseSucceeded;
            OpenIABEventManager.purchaseFailedEvent -= OnPurchaseFailed;
            base.OnDestroy();
        }

        private void OnBillingSupported()
        {
            // Every enum name is sent as a sku, Unknown included.
            OpenIAB.queryInventory(Enum.GetNames(typeof(PurchaseNames)));
        }

        private void OnInventory(Inventory inv)
        {
            inventory = inv;
        }

        public void Purchase(PurchaseNames name)
        {
            OpenIAB.purchaseProduct(name.ToString());
        }

        /// <summary>
        /// The price text of a product ("$0.99"), or without its currency ("0.99"): the store's, else
        /// the config's default; empty when neither is known.
        /// </summary>
        public string GetPrice(PurchaseNames name, bool withCurrency = true)
        {
            // The store's details win over the config default whenever they carry a price.
            var details = inventory == null ? null : inventory.GetSkuDetails(name.ToString());
            if (details != null && !string.IsNullOrEmpty(details.Price))
                return withCurrency ? details.Price : details.PriceValue;
            InGamePurchase purchase;
            if (!purchases.TryGetValue(name, out purchase) || string.IsNullOrEmpty(purchase.DefaultPrice))
                return string.Empty;
            // Without currency, this keeps the first run of digits, dots and commas: "$0.99" gives
            // "0.99", and "1,99 €" gives "1,99".
            return withCurrency ? purchase.DefaultPrice : Regex.Match(purchase.DefaultPrice, @"[\d.,]+").Value;
        }

        private void OnPurchaseSucceeded(OnePF.Purchase purchase)
        {
            PurchaseNames name;
            // A sku that names no member is stored and reported as Unknown.
            if (!Enum.TryParse(purchase.Sku, out name))
                name = PurchaseNames.Unknown;
            pending[name] = purchase;

            float price;
            // A decimal comma becomes a dot so invariant parsing succeeds, so "1,99" gives 1.99.
            // If parsing fails, TryParse leaves price at 0.
            float.TryParse(GetPrice(name, false).Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out price);
            // True only for config products without purchaseInfo.
            bool specialOffer = offerPacks.Contains(name);
            ProfileService.instance.StatData.RegPurchase(name.ToString(), price, specialOffer);
            ReportSystem.Instance.ReportEvent("Purchases", new Dictionary<string, object>
            {
                { "purchaseName", name.ToString() }, { "price", price }, { "specialOffer", specialOffer }
            });

            if (OnPurchaseSucess != null)
                OnPurchaseSucess(name);
        }

        private void OnPurchaseFailed(int code, string message)
        {
            Debug.Log("Purchase failed: " + message);
        }

        public void PurchaseProcessed(PurchaseNames name)
        {
            OnePF.Purchase purchase;
            // Only a pending name is consumed. It is removed first, so a second call for the same
            // name, or a call for a name never bought, does nothing.
            if (pending.TryGetValue(name, out purchase))
            {
                pending.Remove(name);
                OpenIAB.consumeProduct(purchase);
            }
        }
    }
}
