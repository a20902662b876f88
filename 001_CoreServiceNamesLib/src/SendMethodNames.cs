/*
 * Names the send methods, lists all four in AllNames, and keeps a narrower ActiveNames list.
 */
namespace CoreServiceNamesLib
{
    public class SendMethodNames
    {
        public const string EPostApi = "EPost API";

        public const string Filesystem = "Filesystem";

        public const string Sftp = "SFTP";

        public const string EMail = "EMail";

        public static System.Collections.Generic.List<string> AllNames = new System.Collections.Generic.List<string>()
        {
            EPostApi,
            Filesystem,
            Sftp,
            EMail
        };

        /// <summary>
        /// Leaves out EPostApi, so "EPost API" passes a Contains check against AllNames but fails
        /// one against this list. That value also equals OutputNames.EPostApi.
        /// </summary>
        public static System.Collections.Generic.List<string> ActiveNames = new System.Collections.Generic.List<string>()
        {
            Filesystem,
            Sftp,
            EMail
        };
    }
}
