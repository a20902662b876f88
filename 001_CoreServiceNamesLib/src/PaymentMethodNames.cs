/*
 * Names three payment methods as constants, with no list to check a value against.
 */
namespace CoreServiceNamesLib
{
    public class PaymentMethodNames
    {
        public const string Invoice = "Invoice";

        public const string InvoiceWithLimit = "InvoiceWithLimit";
        
        public const string Prepaid = "Prepaid";
    }
}
