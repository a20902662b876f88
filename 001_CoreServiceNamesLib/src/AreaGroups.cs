/*
 * Holds dotted group names in three pairs, Default, BZL.DE and BZL.XQ, each pair with a Document
 * and an Attachment entry.
 */
namespace CoreServiceNamesLib
{
    public class AreaGroups
    {
        /// <summary>
        /// Starts with "Default." rather than "AREA.", so it never equals
        /// AreaPropertyNames.DefaultDocument.
        /// </summary>
        public const string DefaultDocument = "Default.Document";
        
        public const string DefaultAttachment = "Default.Attachment";

        public const string BzlDeDocument = "BZL.DE.Document";

        public const string BzlDeAttachment = "BZL.DE.Attachment";

        public const string BzlXqDocument = "BZL.XQ.Document";
        
        public const string BzlXqAttachment = "BZL.XQ.Attachment";
    }
}
