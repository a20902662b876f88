/*
 * Defines the status strings an SFTP file record can carry, and gathers all eight of them in
 * AllNames for membership checks.
 */
namespace CoreServiceNamesLib
{
    public class SftpFileStatusNames
    {

        public const string Created = "created";
        public const string Preprocess = "preprocess";
        public const string Preprocessing = "preprocessing";
        public const string PreprocessFailed = "preprocess-failed";
        public const string Ready = "ready";
        public const string Processing = "processing";
        public const string Failed = "failed";
        public const string Success = "success";

        /// <summary>
        /// This is a static, writable list shared by every caller in the process. Its Failed value
        /// has the same text as SftpFilePreprocessStatusNames.Failed, so a bare "failed" string
        /// cannot tell the two sets apart.
        /// </summary>
        public static System.Collections.Generic.List<string> AllNames = new System.Collections.Generic.List<string>()
        {
            Created,
            Preprocess,
            Preprocessing,
            PreprocessFailed,
            Ready,
            Processing,
            Failed,
            Success
        };
    }
}
