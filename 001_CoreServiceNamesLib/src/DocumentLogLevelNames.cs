/*
 * Provides three log levels for document log entries, listed in AllNames. The values equal those
 * of TaskLogLevelNames, so the two classes can be compared interchangeably.
 */
namespace CoreServiceNamesLib
{
    public class DocumentLogLevelNames
    {
        public const string Info = "info";
        public const string Warning = "warning";
        public const string Error = "error";

        public static System.Collections.Generic.List<string> AllNames = new System.Collections.Generic.List<string>()
        {
            Info,
            Warning,
            Error
        };
    }
}
