// Stand-in for Unity IAP (UnityEngine.Purchasing): billing is not rebuilt. The store initialises with the
// configured products, and every purchase fails with PurchasingUnavailable unless a test approved it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ProductUnavailable
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }

    public enum FakeStoreUIMode
    {
        Default,
        StandardUser
    }

    /// <summary>What the store calls back; IAPManager implements it.</summary>
    public interface IDetailedStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);

        void OnInitializeFailed(InitializationFailureReason error, string message);

        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent);

        void OnPurchaseFailed(Product product, PurchaseFailureDescription failureDescription);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }

        void InitiatePurchase(string productId);
    }

    public interface IExtensionProvider
    {
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            Type = type;
        }

        public string id { get; }

        internal ProductType Type { get; }
    }

    /// <summary>No store answers here: no price, no currency.</summary>
    public class ProductMetadata
    {
        internal ProductMetadata()
        {
        }

        public string localizedPriceString => "-";

        public decimal localizedPrice => 0m;

        public string isoCurrencyCode => string.Empty;
    }

    public class Product
    {
        internal Product(ProductDefinition definition, bool availableToPurchase)
        {
            this.definition = definition;
            this.availableToPurchase = availableToPurchase;
            metadata = new ProductMetadata();
        }

        public ProductDefinition definition { get; }

        public ProductMetadata metadata { get; }

        public bool availableToPurchase { get; }

        public string transactionID { get; internal set; }

        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        private readonly Product[] _all;

        internal ProductCollection(IEnumerable<Product> products)
        {
            _all = products.ToArray();
        }

        public Product[] all => _all;

        internal Product WithID(string id)
        {
            return _all.FirstOrDefault(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule _instance = new StandardPurchasingModule();

        private StandardPurchasingModule()
        {
        }

        /// <summary>
        /// Setting this changes nothing in this stub, whereas in Unity IAP it picks how the fake
        /// store used in the Editor asks the user about a purchase.
        /// </summary>
        public FakeStoreUIMode useFakeStoreUIMode { get; set; }

        public static StandardPurchasingModule Instance()
        {
            return _instance;
        }
    }

    public class ConfigurationBuilder
    {
        private readonly List<ProductDefinition> _products = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            // Every module passed in is ignored and the builder starts empty, whereas in Unity IAP
            // the builder keeps the modules and they decide which store the products are set up
            // on.
            return new ConfigurationBuilder();
        }

        /// <summary>A second AddProduct with the same id replaces the first.</summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            _products.RemoveAll(p => p.id == id);
            _products.Add(new ProductDefinition(id, type));
            return this;
        }

        internal IEnumerable<ProductDefinition> Products => _products;
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// Reports the store ready with the configured products. Callbacks go through the
        /// SynchronizationContext current here (the main thread's), or run at once without one.
        /// </summary>
        public static void Initialize(IDetailedStoreListener listener, ConfigurationBuilder builder)
        {
            var controller = new StoreController(listener, builder.Products, SynchronizationContext.Current);
            Debug.Log("UnityPurchasing.Initialize (stand-in store, no billing): " + controller.products.all.Length + " products");
            // Initialisation always succeeds here, even with no configured products, whereas Unity
            // IAP calls OnInitializeFailed with NoProductsAvailable when the store offers none of
            // them.
            controller.Deliver(() => listener.OnInitialized(controller, controller));
        }
    }

    /// <summary>Stand-in only (not a Unity IAP API), for tests: lets the next purchase of a product go through.</summary>
    public static class PurchasingStandIn
    {
        private static readonly object _gate = new object();
        private static readonly Dictionary<string, int> _approvals = new Dictionary<string, int>();

        /// <summary>The next InitiatePurchase of productId ends in ProcessPurchase instead of failing; each call approves one purchase.</summary>
        public static void ApproveNextPurchase(string productId)
        {
            lock (_gate)
            {
                _approvals.TryGetValue(productId, out int count);
                _approvals[productId] = count + 1;
            }
        }

        internal static bool TakeApproval(string productId)
        {
            lock (_gate)
            {
                if (!_approvals.TryGetValue(productId, out int count))
                {
                    return false;
                }
                if (count <= 1)
                {
                    _approvals.Remove(productId);
                }
                else
                {
                    _approvals[productId] = count - 1;
                }
                return true;
            }
        }
    }

    internal sealed class StoreController : IStoreController, IExtensionProvider
    {
        private readonly IDetailedStoreListener _listener;
        private readonly SynchronizationContext _context;

        public StoreController(IDetailedStoreListener listener, IEnumerable<ProductDefinition> definitions, SynchronizationContext context)
        {
            _listener = listener;
            _context = context;
            // Every configured product is marked available to purchase, with no metadata from a
            // store, whereas in Unity IAP the store decides which products are available.
            products = new ProductCollection(definitions.Select(d => new Product(d, true)));
        }

        public ProductCollection products { get; }

        public void InitiatePurchase(string productId)
        {
            Product product = products.WithID(productId);
            if (product == null)
            {
                var unknown = new Product(new ProductDefinition(productId, ProductType.Consumable), false);
                Debug.Log("InitiatePurchase " + productId + ": not a configured product");
                Deliver(() => _listener.OnPurchaseFailed(unknown,
                    new PurchaseFailureDescription(productId, PurchaseFailureReason.ProductUnavailable, "Unknown product id " + productId)));
                return;
            }
            if (PurchasingStandIn.TakeApproval(productId))
            {
                string transactionId = "standin-" + Guid.NewGuid().ToString("N");
                product.transactionID = transactionId;
                product.receipt = MakeReceipt(productId, transactionId);
                Debug.Log("InitiatePurchase " + productId + ": approved by the test, transaction " + transactionId);
                // What ProcessPurchase returns is dropped here, so Pending and Complete act the
                // same, whereas in Unity IAP Pending keeps the transaction open until
                // ConfirmPendingPurchase and the store hands it back again on a later start.
                Deliver(() => _listener.ProcessPurchase(new PurchaseEventArgs(product)));
                return;
            }
            Debug.Log("InitiatePurchase " + productId + ": no billing on this machine, purchase unavailable");
            Deliver(() => _listener.OnPurchaseFailed(product,
                new PurchaseFailureDescription(productId, PurchaseFailureReason.PurchasingUnavailable, "Purchasing is unavailable: no store on this machine")));
        }

        /// <summary>Posts to the context captured at Initialize; a listener exception is logged, as the store's message loop would.</summary>
        internal void Deliver(Action callback)
        {
            void Run()
            {
                try
                {
                    callback();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            if (_context != null)
            {
                _context.Post(_ => Run(), null);
            }
            else
            {
                Run();
            }
        }

        /// <summary>A receipt in the shape IAPManager reads: Payload holds "json" holding "orderId".</summary>
        private static string MakeReceipt(string productId, string transactionId)
        {
            string purchase = JsonConvert.SerializeObject(new Dictionary<string, object> { { "orderId", transactionId }, { "productId", productId } });
            string payload = JsonConvert.SerializeObject(new Dictionary<string, object> { { "json", purchase } });
            return JsonConvert.SerializeObject(new Dictionary<string, object> { { "Store", "StandIn" }, { "TransactionID", transactionId }, { "Payload", payload } });
        }
    }
}

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule
    {
    }

    public class PurchaseFailureDescription
    {
        internal PurchaseFailureDescription(string productId, PurchaseFailureReason reason, string message)
        {
            ProductId = productId;
            this.reason = reason;
            this.message = message;
        }

        internal string ProductId { get; }

        public PurchaseFailureReason reason { get; }

        public string message { get; }
    }
}
