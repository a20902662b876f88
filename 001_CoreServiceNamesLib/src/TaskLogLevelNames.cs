/*
 * Provides three log levels for task log entries, listed in AllNames. The values equal those of
 * DocumentLogLevelNames, so a level string fits either class.
 */
namespace CoreServiceNamesLib
{
    public class TaskLogLevelNames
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
