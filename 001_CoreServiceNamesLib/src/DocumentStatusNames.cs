/*
 * Defines the status strings for a document as it moves through creation, sending, fax, approval
 * and delivery, and gathers them in three lists for different checks. The values use underscores,
 * as in "fax_sent", unlike the hyphenated SFTP statuses.
 */
namespace CoreServiceNamesLib
{
    public class DocumentStatusNames
    {
        public const string Created = "created";
        
        public const string Sent = "sent";
        
        public const string Failed = "failed";
        
        public const string Produced = "produced";

        public const string Cached = "cached";

        public const string Cancelled = "cancelled";

        public const string Processed = "processed";
        
        public const string Processing = "processing";
        
        public const string Tested = "tested";
        
        public const string Sending = "sending";
        
        public const string FaxSent = "fax_sent";
        
        public const string FaxDelivered = "fax_delivered";
        
        public const string FaxFailed = "fax_failed";

        public const string ApproveWait = "approve_wait";

        public const string ApproveProcessing = "approve_processing";

        public const string Approved = "approved";
        
        /// <summary>
        /// Delivered and DeliveryFailed appear in BillingNames and BzlUpdateNames but not in
        /// AllNames, so Contains on AllNames returns false for them.
        /// </summary>
        public const string Delivered = "delivered";

        public const string DeliveryFailed = "delivery_failed";
        
        /// <summary>
        /// Holds sixteen statuses in declaration order, from Created to Approved.
        /// </summary>
        public static System.Collections.Generic.List<string> AllNames = new System.Collections.Generic.List<string>()
        {
            Created,
            Sent,
            Failed,
            Produced,
            Cached,
            Cancelled,
            Processed,
            Processing,
            Tested,
            Sending,
            FaxSent,
            FaxDelivered,
            FaxFailed,
            ApproveWait,
            ApproveProcessing,
            Approved            
        };
        
        /// <summary>
        /// Holds five statuses. For example, Contains(Sent) returns true, while Contains(Failed) or
        /// Contains(Cached) returns false.
        /// </summary>
        public static System.Collections.Generic.List<string> BillingNames = new System.Collections.Generic.List<string>()
        {
            Sent,
            Produced,
            Delivered,
            FaxDelivered,
            DeliveryFailed
        };
        
        /// <summary>
        /// Holds only the two delivery outcomes, and both also appear in BillingNames, so every
        /// status matched here also matches there.
        /// </summary>
        public static System.Collections.Generic.List<string> BzlUpdateNames = new System.Collections.Generic.List<string>()
        {
            Delivered,
            DeliveryFailed
        };
    }
}
