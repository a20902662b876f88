/*
 * Lists the lowercase status strings for a file's pass through the preprocessor, and gathers all
 * five in one list.
 */
namespace CoreServiceNamesLib
{
    public class SftpFilePreprocessStatusNames
    {

        public const string None = "none";
        public const string Queued = "queued";
        public const string Processed = "processed";
        public const string Finished = "finished";
        public const string Failed = "failed";

        /// <summary>
        /// List.Contains uses case-sensitive string equality, so "Queued" or "QUEUED" would not
        /// match these lowercase values.
        /// </summary>
        public static System.Collections.Generic.List<string> EnfocusPitStopServerStatusNames = new System.Collections.Generic.List<string>()
        {
            None,
            Queued,
            Processed,
            Finished,
            Failed
        };
    }
}
