// Stand-in for Unity IAP (UnityEngine.Purchasing) on the Google Play store: the members the game
// calls. The store initialises with the products the code registers and answers unpaid: every
// purchase ends in IStoreListener.OnPurchaseFailed with PurchaseFailureReason.PaymentDeclined. Only a
// test's own call, StandInStore.ApproveNextPurchase(), lets the next purchase through: it then gets a
// signed receipt (PurchasingReceipt.cs) and goes to IStoreListener.ProcessPurchase. The store has no
// price list, so product metadata carries no price. Store answers come at once, in the calling frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined
    }

    public enum InitializationFailureReason
    {
        NoProductsAvailable
    }

    public interface IPurchasingModule
    {
    }

    public interface IExtensionProvider
    {
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);

        void OnInitializeFailed(InitializationFailureReason error);

        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);

        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }

        void InitiatePurchase(Product product, string payload);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static StandardPurchasingModule s_instance;

        public static StandardPurchasingModule Instance()
        {
            if (s_instance == null)
            {
                s_instance = new StandardPurchasingModule();
            }
            return s_instance;
        }
    }

    public class ConfigurationBuilder
    {
        // Product id and type in the order added; adding an id again keeps the first.
        internal readonly List<KeyValuePair<string, ProductType>> m_products = new List<KeyValuePair<string, ProductType>>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (!m_products.Exists(p => p.Key == id))
            {
                m_products.Add(new KeyValuePair<string, ProductType>(id, type));
            }
            return this;
        }
    }

    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString;
            isoCurrencyCode = currencyCode;
            this.localizedPrice = localizedPrice;
        }

        public string localizedPriceString { get; internal set; }

        public string isoCurrencyCode { get; internal set; }

        public decimal localizedPrice { get; internal set; }
    }

    public class Product
    {
        internal readonly string m_id;

        internal Product(string id, ProductMetadata metadata)
        {
            m_id = id;
            this.metadata = metadata;
            availableToPurchase = true;
        }

        public ProductMetadata metadata { get; internal set; }

        public bool availableToPurchase { get; internal set; }

        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        private readonly List<Product> m_products;

        internal ProductCollection(List<Product> products)
        {
            m_products = products;
        }

        public Product WithID(string id)
        {
            return m_products.Find(p => p.m_id == id);
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// Makes the store's controller from the builder's products and tells the listener; with no
        /// product registered, initialisation fails as Unity IAP's does.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.m_products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            List<Product> products = new List<Product>();
            foreach (KeyValuePair<string, ProductType> definition in builder.m_products)
            {
                products.Add(new Product(definition.Key, new ProductMetadata(string.Empty, string.Empty, 0m)));
            }
            listener.OnInitialized(new StandInStoreController(listener, new ProductCollection(products)), new StandInExtensionProvider());
        }
    }

    internal class StandInExtensionProvider : IExtensionProvider
    {
    }

    internal class StandInStoreController : IStoreController
    {
        private readonly IStoreListener m_listener;

        internal StandInStoreController(IStoreListener listener, ProductCollection products)
        {
            m_listener = listener;
            this.products = products;
        }

        public ProductCollection products { get; private set; }

        public void InitiatePurchase(Product product, string payload)
        {
            if (!StandInStore.m_approveNext)
            {
                StandInStore.Purchases.Add((product.m_id, payload, null, null));
                m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            StandInStore.m_approveNext = false;
            string orderId = "GPA." + Guid.NewGuid().ToString("N");
            product.receipt = StandInReceipt.Issue(product.m_id, payload, orderId, Guid.NewGuid().ToString("N"), DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            int index = StandInStore.Purchases.Count;
            StandInStore.Purchases.Add((product.m_id, payload, product.receipt, null));
            PurchaseProcessingResult result = m_listener.ProcessPurchase(new PurchaseEventArgs(product));
            StandInStore.Purchases[index] = (product.m_id, payload, product.receipt, result);
        }
    }

    /// <summary>
    /// The stand-in's own controls, for tests: no game code calls these.
    /// </summary>
    public static class StandInStore
    {
        internal static bool m_approveNext;

        /// <summary>
        /// Every purchase the store was asked for, in order: the product id, the developer payload,
        /// the receipt issued (null when the purchase was declined unpaid) and what the listener's
        /// ProcessPurchase answered (null when declined).
        /// </summary>
        public static readonly List<(string ProductId, string Payload, string Receipt, PurchaseProcessingResult? Result)> Purchases
            = new List<(string ProductId, string Payload, string Receipt, PurchaseProcessingResult? Result)>();

        /// <summary>
        /// Lets the next purchase through, as if it were paid: it gets a receipt signed as
        /// PurchasingReceipt.cs says. Only the next one; the ones after it are declined again.
        /// </summary>
        public static void ApproveNextPurchase()
        {
            m_approveNext = true;
        }

        /// <summary>
        /// Withdraws an approval not yet used and forgets the recorded purchases.
        /// </summary>
        public static void Reset()
        {
            m_approveNext = false;
            Purchases.Clear();
        }
    }
}
