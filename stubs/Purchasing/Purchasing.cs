// Stand-in for Unity IAP (UnityEngine.Purchasing): initializes with the configured products at a plain price and answers
// every purchase unpaid (OnPurchaseFailed, no receipt). Only test code may set StandInStore.Paid.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.Purchasing
{
    // Test-only switch, visible to the test assembly alone: while Paid is false (always, outside tests) no purchase goes
    // through and no product has a receipt.
    public static class StandInStore
    {
        internal static bool Paid;

        public const decimal Price = 1.99m;
    }

    public enum ProductType { NonConsumable }

    public enum FakeStoreUIMode { DeveloperUser }

    public enum PurchaseProcessingResult { Complete, Pending }

    public enum PurchaseFailureReason { PaymentDeclined, ProductUnavailable, DuplicateTransaction }

    public enum InitializationFailureReason { NoProductsAvailable }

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
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }

        internal ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            storeSpecificId = id;
            this.type = type;
        }
    }

    public class ProductMetadata
    {
        public decimal localizedPrice { get; private set; }
        public string localizedPriceString { get; private set; }

        internal ProductMetadata(decimal price)
        {
            localizedPrice = price;
            // Every product gets StandInStore.Price with a dollar sign, so 1.99m shows as "$1.99",
            // while the real store supplies each product's localized price.
            localizedPriceString = "$" + price.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }

    public class Product
    {
        internal bool receipt;

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        /// <summary>
        /// This is always true here, while the real store reports whether the product can be
        /// bought.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
        public bool hasReceipt { get { return receipt && StandInStore.Paid; } }

        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }
    }

    public class ProductCollection
    {
        internal readonly List<Product> all = new List<Product>();

        public Product WithID(string id)
        {
            return all.Find(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }

        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }
    }

    public class StandardPurchasingModule
    {
        static StandardPurchasingModule s_Instance;

        // Kept as set; the stand-in store answers the same either way.
        public bool useFakeStoreAlways { get; set; }
        public FakeStoreUIMode useFakeStoreUIMode { get; set; }

        public static StandardPurchasingModule Instance()
        {
            return s_Instance ?? (s_Instance = new StandardPurchasingModule());
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        /// <summary>
        /// The module is ignored here, while the real builder is set up from it.
        /// </summary>
        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (products.Find(p => p.id == id) == null)
                products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            StandInStoreController controller = new StandInStoreController(listener);
            foreach (ProductDefinition definition in builder.products)
                controller.products.all.Add(new Product(definition, new ProductMetadata(StandInStore.Price)));
            listener.OnInitialized(controller, controller);
        }
    }

    sealed class StandInStoreController : IStoreController, IExtensionProvider, IAppleExtensions
    {
        readonly IStoreListener m_Listener;
        readonly ProductCollection m_Products = new ProductCollection();

        public StandInStoreController(IStoreListener listener)
        {
            m_Listener = listener;
        }

        public ProductCollection products
        {
            get { return m_Products; }
        }

        public void InitiatePurchase(Product product)
        {
            if (product == null || !m_Products.all.Contains(product))
            {
                m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                return;
            }
            if (!StandInStore.Paid)
            {
                m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            product.receipt = true;
            // The returned PurchaseProcessingResult is ignored here, while Unity IAP keeps a
            // Pending purchase open until it is confirmed.
            m_Listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            return this is T extension ? extension : default(T);
        }

        public void RestoreTransactions(Action<bool> callback)
        {
            foreach (Product product in m_Products.all.ToArray())
            {
                if (product.hasReceipt)
                    m_Listener.ProcessPurchase(new PurchaseEventArgs(product));
            }
            callback(true);
        }
    }
}
