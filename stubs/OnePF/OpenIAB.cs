// Stand-in for OnePF's OpenIAB billing (OpenIAB, OpenIABEventManager, Options, Purchase, Inventory, SkuDetails): a plain stand-in written for this project from its callers.
// It answers unpaid: init reports billing supported, every purchase fails, the inventory holds no
// purchases and empty prices. Only a test can make a purchase succeed, by setting OpenIAB.TestStore
// in its own code. As from the store's app, the answers arrive as events on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace OnePF
{
    public class Options
    {
    }

    public class Purchase
    {
        public string Sku { get; internal set; }
        public string OrderId { get; internal set; }
        public string Token { get; internal set; }
        public string DeveloperPayload { get; internal set; }
        public string AppstoreName { get; internal set; }
        /// <summary>The store's signed receipt data, and its signature (empty: nothing here signs).</summary>
        public string OriginalJson { get; internal set; }
        public string Signature { get; internal set; }

        public override string ToString() { return "Purchase " + Sku + " (" + OrderId + ")"; }
    }

    public class SkuDetails
    {
        public string Sku { get; internal set; }
        /// <summary>The price as the store shows it (e.g. "$0.99"); empty here.</summary>
        public string Price { get; internal set; }
        /// <summary>The price as a number in text (e.g. "0.99"); empty here.</summary>
        public string PriceValue { get; internal set; }
        public string CurrencyCode { get; internal set; }
    }

    public class Inventory
    {
        readonly List<Purchase> purchases;

        internal Inventory(IEnumerable<Purchase> purchases) { this.purchases = purchases.ToList(); }

        /// <summary>Details of any product: the store gave no prices, so they are empty.</summary>
        public SkuDetails GetSkuDetails(string sku)
        {
            return new SkuDetails { Sku = sku, Price = "", PriceValue = "", CurrencyCode = "" };
        }
    }

    public static class OpenIAB
    {
        /// <summary>The code a failed purchase reports: billing unavailable.</summary>
        public const int BillingUnavailable = 3;

        /// <summary>
        /// Null: no store, every purchase fails. A test may set it; a purchase of a sku for which it
        /// returns true then succeeds. Nothing else sets it.
        /// </summary>
        public static Func<string, bool> TestStore;

        static readonly List<Purchase> owned = new List<Purchase>();
        static int orders;

        public static void init(Options options)
        {
            Debug.Log("OpenIAB: init (no store on this machine takes payment)");
            OpenIABEventManager.Post(() => OpenIABEventManager.RaiseBillingSupported());
        }

        public static void purchaseProduct(string sku, string developerPayload = "")
        {
            var store = TestStore;
            if (store == null || !store(sku))
            {
                Debug.Log("OpenIAB: purchase of " + sku + " failed, billing unavailable");
                OpenIABEventManager.Post(() => OpenIABEventManager.RaisePurchaseFailed(BillingUnavailable, "billing unavailable: no store on this machine"));
                return;
            }
            var order = "test." + (++orders);
            var purchase = new Purchase
            {
                Sku = sku,
                OrderId = order,
                Token = "token." + order,
                DeveloperPayload = developerPayload,
                AppstoreName = "test",
                OriginalJson = JsonText.Write(new Dictionary<string, object> { { "orderId", order }, { "productId", sku }, { "purchaseState", 0 }, { "purchaseToken", "token." + order }, { "developerPayload", developerPayload } }),
                Signature = ""
            };
            lock (owned) owned.Add(purchase);
            Debug.Log("OpenIAB: test store sold " + sku);
            OpenIABEventManager.Post(() => OpenIABEventManager.RaisePurchaseSucceeded(purchase));
        }

        public static void consumeProduct(Purchase purchase)
        {
            bool had;
            lock (owned) had = purchase != null && owned.Remove(purchase);
            if (had) OpenIABEventManager.Post(() => OpenIABEventManager.RaiseConsumeSucceeded(purchase));
            else OpenIABEventManager.Post(() => OpenIABEventManager.RaiseConsumeFailed("consume failed: the product is not owned"));
        }

        /// <summary>Raises queryInventorySucceededEvent with the owned purchases; prices are empty.</summary>
        public static void queryInventory(params string[] skus)
        {
            Inventory inventory;
            lock (owned) inventory = new Inventory(owned);
            OpenIABEventManager.Post(() => OpenIABEventManager.RaiseInventory(inventory));
        }
    }

    /// <summary>The billing events. A hidden object of this class delivers them at the next frame's Update.</summary>
    public class OpenIABEventManager : MonoBehaviour
    {
        public static event Action billingSupportedEvent;
        public static event Action<Purchase> purchaseSucceededEvent;
        public static event Action<int, string> purchaseFailedEvent;
        public static event Action<Purchase> consumePurchaseSucceededEvent;
        public static event Action<string> consumePurchaseFailedEvent;
        public static event Action<Inventory> queryInventorySucceededEvent;

        static readonly Queue<Action> pending = new Queue<Action>();
        static OpenIABEventManager live;

        internal static void RaiseBillingSupported() { var h = billingSupportedEvent; if (h != null) h(); }
        internal static void RaisePurchaseSucceeded(Purchase p) { var h = purchaseSucceededEvent; if (h != null) h(p); }
        internal static void RaisePurchaseFailed(int code, string message) { var h = purchaseFailedEvent; if (h != null) h(code, message); }
        internal static void RaiseConsumeSucceeded(Purchase p) { var h = consumePurchaseSucceededEvent; if (h != null) h(p); }
        internal static void RaiseConsumeFailed(string error) { var h = consumePurchaseFailedEvent; if (h != null) h(error); }
        internal static void RaiseInventory(Inventory inventory) { var h = queryInventorySucceededEvent; if (h != null) h(inventory); }

        internal static void Post(Action raise)
        {
            lock (pending) pending.Enqueue(raise);
            if (live) return;
            var go = new GameObject("OpenIABEventManager");
            go.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(go);
            go.AddComponent<OpenIABEventManager>();
        }

        void Awake() { live = this; }

        void Update()
        {
            // Only what was posted before this frame; what the handlers post waits for the next one.
            int n;
            lock (pending) n = pending.Count;
            for (; n > 0; n--)
            {
                Action raise;
                lock (pending) { if (pending.Count == 0) return; raise = pending.Dequeue(); }
                raise();
            }
        }

        void OnDestroy()
        {
            if (live != this) return;
            live = null;
            lock (pending) pending.Clear();
        }
    }
}
