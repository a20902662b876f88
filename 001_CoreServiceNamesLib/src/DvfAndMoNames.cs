/*
 * Holds job status strings for two job kinds, with no list for either. Created, Cancelled and
 * Failed have the same text in both classes, so a bare value does not show which kind it belongs
 * to.
 */
namespace CoreServiceNamesLib
{
    public class DvfJobStatusNames
    {
        public const string Created = "created";

        public const string Pepared = "prepared";

        public const string Done = "done";

        public const string Cancelled = "cancelled";

        public const string Failed = "failed";
    }

    public class MoJobStatusNames
    {
        public const string Created = "created";

        public const string Processed = "processed";

        public const string Cancelled = "cancelled";

        public const string Failed = "failed";
    }
}
