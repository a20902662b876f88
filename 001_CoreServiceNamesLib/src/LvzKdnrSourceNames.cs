/*
 * Names two source choices, Default and Sender, and lists both in AllNames for membership checks.
 */
namespace CoreServiceNamesLib
{
    public class LvzKdnrSourceNames
    {

        public const string Default = "Default";
        public const string Sender = "Sender";

        public static System.Collections.Generic.List<string> AllNames = new System.Collections.Generic.List<string>()
        {
            Default,
            Sender
        };
    }
}
