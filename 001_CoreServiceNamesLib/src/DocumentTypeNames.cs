/*
 * Names three document type values and lists them in AllNames. ShipmentSent is its own value, so a
 * check for "Shipment" does not match it.
 */
namespace CoreServiceNamesLib
{
    public class DocumentTypeNames
    {
        public const string Document = "Document";
        public const string Shipment = "Shipment";
        public const string ShipmentSent = "ShipmentSent";

        public static System.Collections.Generic.List<string> AllNames = new System.Collections.Generic.List<string>()
        {
            Document,
            Shipment,
            ShipmentSent
        };
    }
}
