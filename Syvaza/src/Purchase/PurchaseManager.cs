/*
 * Runs the app's single in-app purchase through the InAppBilling plugin. BuyAsync connects to the
 * store, fetches the product's price, asks the user through an action sheet to buy or restore,
 * then purchases. WasItemPurchased restores by checking past purchases for the same ProductID.
 * Both methods resolve INavigationService from the app's Autofac container for alerts and the
 * progress dialog, and both record ownership by setting "IsBought" in
 * Application.Current.Properties. Each connects before any store call and disconnects in a finally
 * block, so every exit path closes the connection.
 */
using System;
using System.Linq;
using Autofac;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Syvaza.Services;
using Xamarin.Forms;

namespace Syvaza.Purchase
{
    /// <summary>
    /// Reached as one shared object through Instance(); it holds no state of its own beyond the
    /// constants and the ProductID property.
    /// </summary>
    public class PurchaseManager
    {
        /// <summary>
        /// Only forces the shared instance to be created, so later Instance() calls return that
        /// same object.
        /// </summary>
        internal static void Init()
        {
            Instance();
        }

        /// <summary>
        /// Yes and Restore are passed to the action sheet as button labels, and BuyAsync compares
        /// the returned label against Cancel and Restore to choose a branch.
        /// </summary>
        public const string Yes = "YES";
        public const string No = "NO";

        public const string Cancel = "Cancel";
        public const string Restore = "Restore";

        static PurchaseManager _instance;
        readonly PurchaseManager CurrentPage;

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        internal static PurchaseManager Instance()
        {
            if (_instance == null)
            {
                _instance = new PurchaseManager();
            }
            
            return _instance;
        }

        /// <summary>
        /// Returns true only when the store lists a past in-app purchase whose ProductId equals
        /// ProductID, and success sets IsBought without an alert. Every other path returns false,
        /// usually after an "Error" alert.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> WasItemPurchased()
        {
            INavigationService navService = App.Instance.Container.Resolve<INavigationService>();
            
            var billing = CrossInAppBilling.Current;
            try
            {
                // If the connection fails, the method returns false here, and the finally block
                // still calls DisconnectAsync.
                var connected = await billing.ConnectAsync();
                if (!connected)
                {
                    await App.Instance.Container.Resolve<INavigationService>().DisplayAlert("Error", "Cannot connect", "OK");
                    return false;
                }
                var purchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase);
                // purchases may be null. The ?. then yields null, and null == true is false, so a
                // null list falls through to "Restoring failed" just like an empty one.
                if (purchases?.Any(p => p.ProductId == ProductID) == true)
                {
                    Application.Current.Properties["IsBought"] = true;
                    return true;
                }
                await App.Instance.Container.Resolve<INavigationService>().DisplayAlert("Error", "Restoring failed", "OK");
                return false;
            }
            catch (Plugin.InAppBilling.Abstractions.InAppBillingPurchaseException purchaseEx)
            {
                //e.g. ItemUnavailable, UserCancelled, ...
                navService.HideProgressDialog();
                var message = string.Empty;
                // Maps each listed PurchaseError to alert text. An unlisted value leaves message
                // empty, and the method returns false with no alert. AlreadyOwned also sets
                // IsBought, yet the method still returns false and shows its text under the
                // "Error" title.
                switch (purchaseEx.PurchaseError)
                {
                    case Plugin.InAppBilling.Abstractions.PurchaseError.BillingUnavailable:
                        message = "BillingUnavailable";
                        break;
                    case Plugin.InAppBilling.Abstractions.PurchaseError.DeveloperError:
                        message = "DeveloperError";
                        break;
                    case Plugin.InAppBilling.Abstractions.PurchaseError.ItemUnavailable:
                        message = "ItemUnavailable";
                        break;
                    case Plugin.InAppBilling.Abstractions.PurchaseError.GeneralError:
                        message = "GeneralError";
                        break;
                    case Plugin.InAppBilling.Abstractions.PurchaseError.UserCancelled:
                        message = "User Cancelled.";
                        break;
                    case Plugin.InAppBilling.Abstractions.PurchaseError.AppStoreUnavailable:
                        message = "AppStoreUnavailable.";
                        break;
                    case Plugin.InAppBilling.Abstractions.PurchaseError.PaymentNotAllowed:
                        message = "PaymentNotAllowed.";
                        break;
                    case Plugin.InAppBilling.Abstractions.PurchaseError.PaymentInvalid:
                        message = "PaymentInvalid";
                        break;
                    case Plugin.InAppBilling.Abstractions.PurchaseError.InvalidProduct:
                        message = "InvalidProduct";
                        break;
                    case Plugin.InAppBilling.Abstractions.PurchaseError.ProductRequestFailed:
                        message = "ProductRequestFailed";
                        break;
                    case Plugin.InAppBilling.Abstractions.PurchaseError.RestoreFailed:
                        message = "RestoreFailed";
                        break;
                    case Plugin.InAppBilling.Abstractions.PurchaseError.ServiceUnavailable:
                        message = "ServiceUnavailable";
                        break;
                    case Plugin.InAppBilling.Abstractions.PurchaseError.AlreadyOwned:
                        message = "You bought this ability in the previous session. Feature will be activated.";
                        Application.Current.Properties["IsBought"] = true;
                        break;
                }
                if (string.IsNullOrWhiteSpace(message))
                {
                    return false;
                }
                await App.Instance.Container.Resolve<INavigationService>().DisplayAlert("Error",message, "OK");
                return false;
            }
            catch (Exception)
            {
                // Any other exception gives a generic alert and false.
                await App.Instance.Container.Resolve<INavigationService>().DisplayAlert("Error", "Unknown issue", "OK");
                return false;
            }
            finally
            {
                // Runs after every return above, including the early one on a failed connect, so
                // each ConnectAsync is paired with a DisconnectAsync.
                await billing.DisconnectAsync();
            }
        }

        /// <summary>
        /// Store identifier chosen by Device.RuntimePlatform: one string on iOS and another on
        /// every other platform. Both the product query and purchase in BuyAsync and the match in
        /// WasItemPurchased use it, so it must equal the id configured in each store.
        /// </summary>
        public string ProductID
        {
            get
            {
                if (Device.RuntimePlatform == Device.iOS)
                    return "syvaza.mobile.sharing";
                else
                    return "com.fensavo.syvaza.inapp";
            }
        }

        public async System.Threading.Tasks.Task BuyAsync()
        {
            INavigationService navService = App.Instance.Container.Resolve<INavigationService>();
            // Shown before connecting. Each branch below hides it itself, and the finally block
            // hides it again, so hide may be called more than once per run.
            navService.ShowProgressDialog();

            var billing = CrossInAppBilling.Current;
            try
            {
                //You must always query the billing service before we can
                //purchase an item.  this is due to android requiring the
                //call.  You could technically cache the products for as
                //long as you want, so long as you understand what is required
                //and will be region compliant in your country.
                var productIds = new string[] { ProductID };
                var connected = await billing.ConnectAsync();
                if (!connected)
                {
                    navService.HideProgressDialog();
                    await App.Instance.Container.Resolve<INavigationService>().DisplayAlert("Sorry, ", "Unable to connect to the store", "OK");
                    return;
                }

                // Only the first returned product is used. An empty result shows "No items to buy"
                // and returns, and the finally block still disconnects.
                var itemInfo = await billing.GetProductInfoAsync(ItemType.InAppPurchase, productIds);
                var item = itemInfo.FirstOrDefault();
                if (item == null)
                {
                    navService.HideProgressDialog();
                    await App.Instance.Container.Resolve<INavigationService>().DisplayAlert("Error", "No items to buy", "OK");
                    return;
                }

                //Purchase a product... you should only do this based on a user click.
                var result = await App.Instance.Container.Resolve<INavigationService>().DisplayActionSheet("In-app purchase", "Purchase the share project function for " + item.LocalizedPrice + "?", Yes, Restore);
                // The action sheet returns the tapped label. Cancel returns without purchasing,
                // and Restore hands off to WasItemPurchased, ignoring its bool. Any other result,
                // including Yes, goes on to purchase. On the Restore path, WasItemPurchased
                // connects and disconnects on its own, and this method's finally then calls
                // DisconnectAsync again.
                if (result == Cancel)
                    return;
                else if (result == Restore)
                {
                    await WasItemPurchased();
                    return;
                }
                                
                // Buys ProductID as an in-app item with a fixed payload string. A null result is
                // treated as not purchased, while errors arrive as exceptions handled below.
                var purchase = await billing.PurchaseAsync(ProductID, ItemType.InAppPurchase, "payload");

                //possibility that a null came through.
                if (purchase == null)
                {
                    //did not purchase
                    navService.HideProgressDialog();
                    await App.Instance.Container.Resolve<INavigationService>().DisplayAlert("Alert", "Did not purchase", "OK");
                }
                else
                {
                    //purchased!
                    navService.HideProgressDialog();
                    await App.Instance.Container.Resolve<INavigationService>().DisplayAlert("Success", "Item purchased", "OK");

                    // Set only on the non-null purchase path, after the success alert has been
                    // awaited.
                    Application.Current.Properties["IsBought"] = true;
                }

            }
            catch (Plugin.InAppBilling.Abstractions.InAppBillingPurchaseException purchaseEx)
            {
                //e.g. ItemUnavailable, UserCancelled, ...
                navService.HideProgressDialog();
                var message = string.Empty;
                // Same mapping as in WasItemPurchased. An unlisted error returns without an alert,
                // and AlreadyOwned marks the item bought while still showing the "Error" title.
                switch (purchaseEx.PurchaseError)
                {
                    case Plugin.InAppBilling.Abstractions.PurchaseError.BillingUnavailable :
                        message = "BillingUnavailable";
                        break;
                    case Plugin.InAppBilling.Abstractions.PurchaseError.DeveloperError:
                        message = "DeveloperError";
                        break;
                    case Plugin.InAppBilling.Abstractions.PurchaseError.ItemUnavailable:
                        message = "ItemUnavailable";
                        break;
                    case Plugin.InAppBilling.Abstractions.PurchaseError.GeneralError:
                        message = "GeneralError";
                        break;
                    case Plugin.InAppBilling.Abstractions.PurchaseError.UserCancelled:
                        message = "User Cancelled.";
                        break;
                    case Plugin.InAppBilling.Abstractions.PurchaseError.AppStoreUnavailable:
                        message = "AppStoreUnavailable.";
                        break;
                    case Plugin.InAppBilling.Abstractions.PurchaseError.PaymentNotAllowed:
                        message = "PaymentNotAllowed.";
                        break;
                    case Plugin.InAppBilling.Abstractions.PurchaseError.PaymentInvalid:
                        message = "PaymentInvalid";
                        break;
                    case Plugin.InAppBilling.Abstractions.PurchaseError.InvalidProduct:
                        message = "InvalidProduct";
                        break;
                    case Plugin.InAppBilling.Abstractions.PurchaseError.ProductRequestFailed:
                        message = "ProductRequestFailed";
                        break;
                    case Plugin.InAppBilling.Abstractions.PurchaseError.RestoreFailed:
                        message = "RestoreFailed";
                        break;
                    case Plugin.InAppBilling.Abstractions.PurchaseError.ServiceUnavailable:
                        message = "ServiceUnavailable";
                        break;
                    case Plugin.InAppBilling.Abstractions.PurchaseError.AlreadyOwned:                        
                        message = "You bought this ability in the previous session. Feature will be activated.";
                        Application.Current.Properties["IsBought"] = true;
                        break;
                }
                if (string.IsNullOrWhiteSpace(message))
                {
                    return;
                }
                await App.Instance.Container.Resolve<INavigationService>().DisplayAlert("Error", message, "OK");
            }
            catch (Exception ex)
            {
                navService.HideProgressDialog();
                // Concatenating ex puts its full ToString text, not just the message, into the
                // alert.
                await App.Instance.Container.Resolve<INavigationService>().DisplayAlert("Error", "Issue connecting: " + ex, "OK");
            }
            finally
            {
                // Hides the dialog on every path, including the Cancel and Restore returns, which
                // do not hide it themselves.
                navService.HideProgressDialog();
                await billing.DisconnectAsync();
            }
            // Reached only when the try or a catch completes without returning, after the finally
            // block has already hidden the dialog.
            navService.HideProgressDialog();
        }
    }
}
