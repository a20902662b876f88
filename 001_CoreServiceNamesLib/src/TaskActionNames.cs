/*
 * Names the actions a scheduled task can run, as constants with no list. Checking that a stored
 * action is known therefore means comparing it with each name in turn.
 */
namespace CoreServiceNamesLib
{
    public class TaskActionNames
    {
        /// <summary>
        /// Every value equals its member name, so nameof(TaskActionNames.GetOutputFeedback) gives
        /// the same text as the constant.
        /// </summary>
        public const string GetOutputFeedback = "GetOutputFeedback";
        public const string ProcessCachedDocumentsBasic = "ProcessCachedDocumentsBasic";
        public const string SendShipmentsBasic = "SendShipmentsBasic";
        /// <summary>
        /// The four send actions differ only by their suffix, Basic, Dvf, Pza or Lvz, and a
        /// comparison must match the full case-sensitive text.
        /// </summary>
        public const string SendShipmentsDvf = "SendShipmentsDvf";
        public const string SendShipmentsPza = "SendShipmentsPza";
        public const string SendShipmentsLvz = "SendShipmentsLvz";
        public const string SftpPreprocessFiles = "SftpPreprocessFiles";
        public const string SftpUploadFiles = "SftpUploadFiles";
        public const string CleanUpDocumentCache = "CleanUpDocumentCache";
        public const string CleanUpDvf = "CleanUpDvf";
        public const string ResetPaymentRunning = "ResetPaymentRunning";
        public const string SystemStatusReport = "SystemStatusReport";
        public const string GetCapiFaxReport = "GetCapiFaxReport";
        public const string GetBzlStatus = "GetBzlStatus";
    }
}
