/*
 * Data holder for one in-app billing product: its name, description, identifier, a price string, a
 * currency code and a whole-number price.
 */
namespace Syvaza.Purchase
{
    public class InAppBillingProduct
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string ProductId { get; set; }
        public string LocalizedPrice { get; set; }
        public string CurrencyCode { get; set; }
        public long MicrosPrice { get; set; }
    }
}
