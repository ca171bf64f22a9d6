// Stand-in for the Plugin.InAppBilling store service (not served here). The store always
// connects, lists every asked product at one price and answers unpaid: no purchase and no earlier
// purchases, unless a test's own call puts the product into OwnedProducts. A test may also make
// the next store call fail with a PurchaseError.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling.Abstractions;

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        public static InAppBillingImplementation Current { get; } = new InAppBillingImplementation();
    }

    public class InAppBillingImplementation
    {
        public const string Price = "1.99 USD";

        public HashSet<string> OwnedProducts { get; } = new HashSet<string>();

        public PurchaseError? NextError { get; set; }

        public Task<bool> ConnectAsync()
        {
            // Connects to nothing and always reports success, unlike the real plugin, which binds
            // to the device's store service.
            return Task.FromResult(true);
        }

        public Task DisconnectAsync()
        {
            return Task.CompletedTask;
        }

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            ThrowNextError();
            return Task.FromResult(productIds.Select(id => new InAppBillingProduct { ProductId = id, LocalizedPrice = Price }));
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            ThrowNextError();
            return Task.FromResult(OwnedProducts.Select(id => new InAppBillingPurchase { ProductId = id }).ToList().AsEnumerable());
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload)
        {
            ThrowNextError();
            // Shows no purchase flow: it returns the product only if a test put it in
            // OwnedProducts, and otherwise null, whereas the real plugin asks the store to buy it.
            return Task.FromResult(OwnedProducts.Contains(productId) ? new InAppBillingPurchase { ProductId = productId } : null);
        }

        private void ThrowNextError()
        {
            var error = NextError;
            NextError = null;
            if (error != null)
            {
                throw new InAppBillingPurchaseException(error.Value);
            }
        }
    }
}

namespace Plugin.InAppBilling.Abstractions
{
    public enum ItemType
    {
        InAppPurchase,
        Subscription
    }

    public enum PurchaseError
    {
        BillingUnavailable,
        DeveloperError,
        ItemUnavailable,
        GeneralError,
        UserCancelled,
        AppStoreUnavailable,
        PaymentNotAllowed,
        PaymentInvalid,
        InvalidProduct,
        ProductRequestFailed,
        RestoreFailed,
        ServiceUnavailable,
        AlreadyOwned
    }

    public class InAppBillingPurchaseException : System.Exception
    {
        public InAppBillingPurchaseException(PurchaseError error) : base(error.ToString())
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string LocalizedPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
    }
}
