/*
 * Stand-in for Unity IAP (UnityEngine.Purchasing), a billing service, plain: there is no store
 * here, so nothing is ever paid. Initialize answers OnInitialized on the next frame with the
 * products the builder asked for; their metadata knows no prices (empty currency, price 0).
 * InitiatePurchase answers OnPurchaseFailed(product, PaymentDeclined) a second later.
 * Test-only switch: StoreStandIn.Paid. Only test code may set it; when true, InitiatePurchase
 * answers ProcessPurchase instead, with the product holding a receipt and a transaction id.
 */
using System;
using System.Collections.Generic;
using SdkStandIns;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// FOR TESTS ONLY: nothing outside the tests may set Paid. While false (the default) every
    /// purchase fails unpaid.
    /// </summary>
    public static class StoreStandIn
    {
        public static bool Paid;
    }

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
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        DuplicateTransaction,
        Unknown
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }

    public class ProductDefinition
    {
        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }

        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            storeSpecificId = id;
            this.type = type;
        }
    }

    public class ProductMetadata
    {
        public string isoCurrencyCode { get; } = string.Empty;
        public decimal localizedPrice { get; }
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public bool availableToPurchase => true;
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
        public bool hasReceipt => !string.IsNullOrEmpty(receipt);

        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata();
        }
    }

    public class ProductCollection
    {
        public Product[] all { get; }

        internal ProductCollection(Product[] products)
        {
            all = products;
        }

        public Product WithID(string id)
        {
            return Array.Find(all, product => product.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }

        internal PurchaseEventArgs(Product product)
        {
            purchasedProduct = product;
        }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreExtension
    {
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public class StandardPurchasingModule
    {
        private StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            Products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new StandInStore(listener, builder.Products.ConvertAll(definition => new Product(definition)).ToArray());
            SdkRunner.Later(0f, () =>
            {
                Debug.Log("[Store] initialized with " + store.products.all.Length + " products");
                listener.OnInitialized(store, store);
            });
        }
    }

    internal class StandInStore : IStoreController, IExtensionProvider
    {
        private readonly IStoreListener _listener;
        private int _transactions;

        public ProductCollection products { get; }

        internal StandInStore(IStoreListener listener, Product[] products)
        {
            _listener = listener;
            this.products = new ProductCollection(products);
        }

        public void InitiatePurchase(Product product)
        {
            Debug.Log("[Store] purchase of " + product.definition.id + " started");
            SdkRunner.Later(1f, () =>
            {
                if (!StoreStandIn.Paid)
                {
                    Debug.Log("[Store] purchase of " + product.definition.id + " declined: not paid");
                    _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }

                _transactions++;
                product.transactionID = "test-transaction-" + _transactions;
                product.receipt = "test-receipt-" + product.definition.id + "-" + _transactions;
                Debug.Log("[Store] purchase of " + product.definition.id + " paid (test switch)");
                _listener.ProcessPurchase(new PurchaseEventArgs(product));
            });
        }

        public void ConfirmPendingPurchase(Product product)
        {
            Debug.Log("[Store] purchase of " + product.definition.id + " confirmed");
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            return default;
        }
    }
}
