// Stand-in for Unity Purchasing (UnityEngine.Purchasing), the billing service: its store answers every purchase unpaid,
// unless a test's own call to UnityPurchasing.PayForNextPurchase says the user paid for it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable }

    public enum PurchaseProcessingResult { Complete, Pending }

    public enum PurchaseFailureReason { UserCancelled, PaymentDeclined }

    public enum InitializationFailureReason { NoProductsAvailable }

    public class ProductDefinition
    {
        public string id;
        public ProductType type;
    }

    public class ProductMetadata
    {
        public string localizedPriceString;
        public decimal localizedPrice;
        public string isoCurrencyCode;
    }

    public class Product
    {
        public ProductDefinition definition;
        public ProductMetadata metadata;
        public string transactionID;
        public string receipt;
    }

    public class ProductCollection
    {
        public Product[] all;
        public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct;
    }

    public interface IExtensionProvider
    {
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() { return instance; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule module) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            Products.Add(new ProductDefinition { id = id, type = type });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        private static readonly HashSet<string> paidFor = new HashSet<string>();

        // What the user does in the store's payment sheet; only a test calls it.
        public static void PayForNextPurchase(string productId) { paidFor.Add(productId); }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.Products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            // No store catalogue is reachable here, so every product carries the test price of Unity's own fake store.
            var products = builder.Products.Select(d => new Product { definition = d,
                metadata = new ProductMetadata { localizedPriceString = "$0.01", localizedPrice = 0.01m, isoCurrencyCode = "USD" } });
            // The extensions argument is null here, while Unity passes an extension provider.
            listener.OnInitialized(new Store(listener, new ProductCollection { all = products.ToArray() }), null);
        }

        private class Store : IStoreController
        {
            private readonly IStoreListener listener;
            public ProductCollection products { get; private set; }

            public Store(IStoreListener listener, ProductCollection products)
            {
                this.listener = listener;
                this.products = products;
            }

            public void InitiatePurchase(string productId)
            {
                Product product = products.WithID(productId);
                if (!paidFor.Remove(productId))
                {
                    Debug.Log("Billing: " + productId + " was not paid for");
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                product.transactionID = Guid.NewGuid().ToString("N");
                string purchase = LitJson.JsonMapper.ToJson(new Dictionary<string, string> { { "orderId", product.transactionID }, { "productId", productId } });
                string payload = LitJson.JsonMapper.ToJson(new Dictionary<string, string> { { "json", purchase }, { "signature", string.Empty } });
                // The receipt has the shape of Unity's Google Play receipt, with a Payload holding
                // json and signature, but the signature is always empty.
                product.receipt = LitJson.JsonMapper.ToJson(new Dictionary<string, string> { { "Store", "GooglePlay" }, { "TransactionID", product.transactionID }, { "Payload", payload } });
                Debug.Log("Billing: " + productId + " paid, transaction " + product.transactionID);
                // The listener's result is ignored, so a purchase answered Pending is neither kept
                // nor delivered again. Unity holds such a purchase until ConfirmPendingPurchase
                // and replays it on the next initialization.
                listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
            }

            public void ConfirmPendingPurchase(Product product)
            {
                Debug.Log("Billing: confirmed " + product.definition.id);
            }
        }
    }
}
