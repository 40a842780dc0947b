// Stand-in for UnityEngine.Purchasing (Unity IAP): the types and members the game calls. Initialize answers at once with every product for sale; the store answers UNPAID: each purchase fails (OnPurchaseFailed, PaymentDeclined) unless a test itself sets UnityPurchasing.testAnswersPaid, and then the purchase goes through with a Google Play order id.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum PurchaseProcessingResult { Complete, Pending }

    public interface IPurchasingModule { }
    public interface IStoreExtension { }
    public interface IAppleExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }
    public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule s_instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() => s_instance;
    }

    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly Dictionary<string, string> _ids = new Dictionary<string, string>(); // store -> id
        public void Add(string id, params string[] stores) { foreach (var s in stores) _ids[s] = id; }
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _ids.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ProductDefinition
    {
        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
        public ProductDefinition(string id, ProductType type) : this(id, id, type) { }
        public ProductDefinition(string id, string storeSpecificId, ProductType type) { this.id = id; this.storeSpecificId = storeSpecificId; this.type = type; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> _products = new List<ProductDefinition>();
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();
        public ConfigurationBuilder AddProduct(string id, ProductType type) { _products.Add(new ProductDefinition(id, type)); return this; }
        /// <summary>
        /// The store IDs are dropped, so storeSpecificId always equals id here; Unity uses the id
        /// given for the store in use.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs) => AddProduct(id, type);
    }

    public class Product
    {
        internal Product(ProductDefinition definition) { this.definition = definition; }
        public ProductDefinition definition { get; }
        public bool availableToPurchase { get; internal set; }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
        public bool hasReceipt => !string.IsNullOrEmpty(receipt);
    }

    public class ProductCollection
    {
        internal ProductCollection(Product[] all) { this.all = all; }
        public Product[] all { get; }
        public Product WithID(string id) => Array.Find(all, p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
        public Product purchasedProduct { get; }
    }

    public static class UnityPurchasing
    {
        internal static IStoreListener s_listener;
        internal static ConfigurationBuilder s_builder;
        /// <summary>Test-only: set by a test's own call to make purchases answer paid. Off by default; nothing else sets it.</summary>
        public static bool testAnswersPaid;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            s_listener = listener;
            s_builder = builder;
            var products = builder._products.ConvertAll(d => new Product(d) { availableToPurchase = true }).ToArray();
            listener.OnInitialized(new StoreController(listener, new ProductCollection(products)), new NoExtensions());
        }

        class StoreController : IStoreController
        {
            readonly IStoreListener _listener;
            int _orders;
            public StoreController(IStoreListener listener, ProductCollection products) { _listener = listener; this.products = products; }
            public ProductCollection products { get; }
            public void InitiatePurchase(Product product)
            {
                if (!testAnswersPaid) { _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); return; }
                product.transactionID = "GPA.0000-0000-0000-" + (++_orders).ToString("00000");
                product.receipt = "{\"Store\":\"GooglePlay\",\"TransactionID\":\"" + product.transactionID + "\"}";
                // The value ProcessPurchase returns is ignored, so a Pending answer never leaves
                // the purchase pending; in Unity it waits for ConfirmPendingPurchase.
                _listener.ProcessPurchase(new PurchaseEventArgs(product));
            }
        }

        class NoExtensions : IExtensionProvider { public T GetExtension<T>() where T : IStoreExtension => default; }
    }
}
