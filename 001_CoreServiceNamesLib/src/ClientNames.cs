/*
 * Names the kinds of client and lists every one of them in AllNames except Unknown.
 */
namespace CoreServiceNamesLib
{
    public class ClientNames
    {
        /// <summary>
        /// Its value differs from the member name, and it is left out of AllNames, so "Unbekannt"
        /// fails a membership check against that list.
        /// </summary>
        public const string Unknown = "Unbekannt";

        public const string Client = "Client";

        public const string LorbeVelClient = "lorbeVelClient";

        public const string AdminTool = "AdminTool";

        public const string SchedulerTrigger = "SchedulerTrigger";

        public const string DecryptionTool = "DecryptionTool";

        public static System.Collections.Generic.List<string> AllNames = new System.Collections.Generic.List<string>()
        {
            Client,
            LorbeVelClient,
            AdminTool,
            SchedulerTrigger,
            DecryptionTool
        };
    }
}
