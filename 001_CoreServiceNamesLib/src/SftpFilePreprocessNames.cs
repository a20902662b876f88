/*
 * Names the preprocessor choices for SFTP files. AllNames includes the NONE choice, while
 * ActiveNames holds only the real preprocessor.
 */
namespace CoreServiceNamesLib
{
    public class SftpFilePreprocessNames
    {

        public const string None = "NONE";
        public const string EnfocusPitStopServer = "EnfocusPitStopServer";

        public static System.Collections.Generic.List<string> AllNames = new System.Collections.Generic.List<string>()
        {
            None,
            EnfocusPitStopServer
        };

        /// <summary>
        /// Leaves out None, so "NONE" passes a Contains check against AllNames but fails one
        /// against this list.
        /// </summary>
        public static System.Collections.Generic.List<string> ActiveNames = new System.Collections.Generic.List<string>()
        {
            EnfocusPitStopServer
        };
    }
}
