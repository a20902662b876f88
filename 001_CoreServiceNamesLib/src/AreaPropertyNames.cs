/*
 * Holds two dotted property keys, both under the AREA prefix.
 */
namespace CoreServiceNamesLib
{
    public class AreaPropertyNames
    {
        public const string DefaultDocument = "AREA.Document.Name";

        public const string DefaultAttachment = "AREA.Attachment.Name";
    }
}
