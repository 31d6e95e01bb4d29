// Stand-in for Unity IAP (UnityEngine.Purchasing): a billing stand-in; it answers on a later frame, and every purchase is answered unpaid unless a test's own call armed it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Facebook.MiniJSON;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public enum PurchaseProcessingResult { Complete, Pending }

    public static class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }

    public static class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    public static class MiniJson
    {
        public static object JsonDecode(string json)
        {
            return Json.Deserialize(json);
        }

        public static string JsonEncode(object json)
        {
            return Json.Serialize(json);
        }
    }

    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly Dictionary<string, string> m_Ids = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (var store in stores)
            {
                m_Ids[store] = id;
            }
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return m_Ids.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type, bool enabled = true)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
            this.enabled = enabled;
        }

        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
        public bool enabled { get; private set; }

        public override bool Equals(object obj)
        {
            return obj is ProductDefinition other && other.id == id;
        }

        public override int GetHashCode()
        {
            return id.GetHashCode();
        }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
        public decimal localizedPrice { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public string receipt { get; internal set; }
        public bool availableToPurchase { get { return definition.enabled; } }
    }

    public class ProductCollection
    {
        internal readonly List<Product> m_Products = new List<Product>();

        public Product WithID(string id)
        {
            return m_Products.Find(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product)
        {
            purchasedProduct = product;
        }

        public Product purchasedProduct { get; private set; }
    }

    public interface IStoreExtension { }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
        void FetchAdditionalProducts(HashSet<ProductDefinition> additionalProducts, Action successCallback, Action<InitializationFailureReason> failCallback);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public class StandardPurchasingModule
    {
        public static readonly Dictionary<string, decimal> Prices = new Dictionary<string, decimal>();
        public const decimal DefaultPrice = 0.99m;
        static string s_ArmedProductId;

        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }

        /// <summary>
        /// Not part of Unity IAP: arms a single purchase of one product id; a later call replaces
        /// the armed id, and the purchase that succeeds clears it.
        /// </summary>
        public static void SucceedNextPurchase(string productId)
        {
            s_ArmedProductId = productId;
        }

        internal static bool TakeArmed(string productId)
        {
            if (s_ArmedProductId != productId)
            {
                return false;
            }
            s_ArmedProductId = null;
            return true;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> m_Products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            // Only the GooglePlay id from storeIDs is used, falling back to the product id,
            // whatever the platform; Unity IAP picks the id for the store in use.
            string storeId = storeIDs == null ? null : storeIDs.FirstOrDefault(p => p.Key == GooglePlay.Name).Value;
            m_Products.Add(new ProductDefinition(id, storeId ?? id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new StoreStandIn(listener);
            store.Add(builder.m_Products);
            // Initialization always succeeds, so OnInitializeFailed is never called, unlike Unity
            // IAP when purchasing is unavailable.
            StoreStandIn.Later(() => listener.OnInitialized(store, store));
        }
    }

    internal class StoreStandIn : IStoreController, IExtensionProvider, IAppleExtensions
    {
        class Dispatcher : MonoBehaviour
        {
            public readonly List<Action> Queue = new List<Action>();

            void Update()
            {
                var due = Queue.ToList();
                Queue.Clear();
                due.ForEach(a => a());
            }
        }

        static Dispatcher s_Dispatcher;
        readonly IStoreListener m_Listener;
        readonly List<Product> m_Pending = new List<Product>();

        public StoreStandIn(IStoreListener listener)
        {
            m_Listener = listener;
            products = new ProductCollection();
        }

        public ProductCollection products { get; private set; }

        internal void Add(IEnumerable<ProductDefinition> definitions)
        {
            foreach (var definition in definitions.Where(d => products.WithID(d.id) == null))
            {
                decimal price;
                // Prices come from the Prices table or DefaultPrice, always in USD, instead of
                // from the store.
                if (!StandardPurchasingModule.Prices.TryGetValue(definition.id, out price))
                {
                    price = StandardPurchasingModule.DefaultPrice;
                }
                var metadata = new ProductMetadata { localizedPrice = price, isoCurrencyCode = "USD", localizedPriceString = "$" + price.ToString("0.00", CultureInfo.InvariantCulture) };
                products.m_Products.Add(new Product { definition = definition, metadata = metadata });
            }
        }

        internal static void Later(Action action)
        {
            if (s_Dispatcher == null)
            {
                var go = new GameObject("PurchasingStandIn");
                Object.DontDestroyOnLoad(go);
                s_Dispatcher = go.AddComponent<Dispatcher>();
            }
            s_Dispatcher.Queue.Add(action);
        }

        public void InitiatePurchase(Product product)
        {
            Later(() =>
            {
                if (m_Pending.Contains(product))
                {
                    m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending);
                }
                else if (StandardPurchasingModule.TakeArmed(product.definition.id))
                {
                    product.receipt = Receipt(product);
                    if (m_Listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Pending)
                    {
                        m_Pending.Add(product);
                    }
                }
                else
                {
                    m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                }
            });
        }

        static string Receipt(Product product)
        {
            string json = Json.Serialize(new Dictionary<string, object>
            {
                { "orderId", "GPA." + Guid.NewGuid() },
                { "productId", product.definition.storeSpecificId },
                { "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
                { "purchaseState", 0 },
                { "purchaseToken", Guid.NewGuid().ToString("N") }
            });
            string signature;
            using (var sha = SHA256.Create())
            {
                // The signature is a bare SHA-256 of the json in Base64, not a Google Play RSA
                // signature, so the receipt only copies the real shape.
                signature = Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(json)));
            }
            string payload = Json.Serialize(new Dictionary<string, object> { { "json", json }, { "signature", signature } });
            return Json.Serialize(new Dictionary<string, object> { { "Store", GooglePlay.Name }, { "TransactionID", Guid.NewGuid().ToString("N") }, { "Payload", payload } });
        }

        public void ConfirmPendingPurchase(Product product)
        {
            m_Pending.Remove(product);
        }

        public void FetchAdditionalProducts(HashSet<ProductDefinition> additionalProducts, Action successCallback, Action<InitializationFailureReason> failCallback)
        {
            Add(additionalProducts);
            // Always succeeds; failCallback is never called.
            Later(successCallback);
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            return this is T extension ? extension : default(T);
        }

        public void RestoreTransactions(Action<bool> callback)
        {
            // Always reports success without passing any earlier purchase to ProcessPurchase,
            // where Apple's restore delivers the restored purchases that way.
            Later(() => callback(true));
        }
    }
}
