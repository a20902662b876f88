/*
 * Names the one mail source, ScheduledTasks, as a constant and as the only entry of AllNames.
 */
namespace CoreServiceNamesLib
{
    public class MailSourceNames
    {
        public const string ScheduledTasks = "ScheduledTasks";

        public static System.Collections.Generic.List<string> AllNames = new System.Collections.Generic.List<string>()
        {
            ScheduledTasks
        };
    }
}
