using System;
using System.Collections.Generic;
using OnePF;
using UnityEngine;

namespace Common.Purchases
{
    /// <summary>
    /// The store purchases, over OpenIAB: buys a product by its name, tells who listens when one
    /// succeeds, and consumes it once it has been credited.
    /// </summary>
    public class InnAppSystem : SingletonMonoBehaviour<InnAppSystem>
    {
        public event Action<PurchaseNames> OnPurchaseSucess;

        private Inventory inventory;
        private readonly Dictionary<PurchaseNames, OnePF.Purchase> pending = new Dictionary<PurchaseNames, OnePF.Purchase>();

        protected override void Awake()
        {
            base.Awake();
            if (Instance != this)
                return;
            OpenIABEventManager.billingSupportedEvent += OnBillingSupported;
            OpenIABEventManager.queryInventorySucceededEvent += OnInventory;
            OpenIABEventManager.purchaseSucceededEvent += OnPurchaseSucceeded;
            OpenIABEventManager.purchaseFailedEvent += OnPurchaseFailed;
            OpenIAB.init(new OnePF.Options());
        }

        protected override void OnDestroy()
        {
            OpenIABEventManager.billingSupportedEvent -= OnBillingSupported;
            OpenIABEventManager.queryInventorySucceededEvent -= OnInventory;
            OpenIABEventManager.purchaseSucceededEvent -= OnPurchaseSucceeded;
            OpenIABEventManager.purchaseFailedEvent -= OnPurchaseFailed;
            base.OnDestroy();
        }

        private void OnBillingSupported()
        {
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
        /// The store's price text of a product, with or without its currency; empty while unknown.
        /// </summary>
        public string GetPrice(PurchaseNames name, bool withCurrency = true)
        {
            var details = inventory == null ? null : inventory.GetSkuDetails(name.ToString());
            if (details == null)
                return string.Empty;
            return withCurrency ? details.Price : details.PriceValue;
        }

        private void OnPurchaseSucceeded(OnePF.Purchase purchase)
        {
            PurchaseNames name;
            if (!Enum.TryParse(purchase.Sku, out name))
                name = PurchaseNames.Unknown;
            pending[name] = purchase;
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
            if (pending.TryGetValue(name, out purchase))
            {
                pending.Remove(name);
                OpenIAB.consumeProduct(purchase);
            }
        }
    }
}
