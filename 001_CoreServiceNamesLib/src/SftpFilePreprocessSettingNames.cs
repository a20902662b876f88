/*
 * Provides setting keys for the preprocessor: five folder keys and a MaxWait key, with the folder
 * keys gathered in one list.
 */
namespace CoreServiceNamesLib
{
    public class SftpFilePreprocessSettingNames
    {

        public const string In = "In";
        public const string OutOk = "OutOk";
        public const string OutError = "OutError";
        public const string LogOk = "LogOk";
        public const string LogError = "LogError";
        public const string MaxWait = "MaxWait";

        /// <summary>
        /// Holds the five folder keys and leaves out MaxWait, so a loop over this list visits only
        /// the folder settings.
        /// </summary>
        public static System.Collections.Generic.List<string> EnfocusPitStopServerFolderNames = new System.Collections.Generic.List<string>()
        {
            In,
            OutOk,
            OutError,
            LogOk,
            LogError
        };
    }
}
