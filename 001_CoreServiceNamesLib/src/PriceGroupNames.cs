/*
 * Names price groups. The member names add a leading underscore because C# identifiers cannot
 * begin with a digit; the values have no underscore.
 */
namespace CoreServiceNamesLib
{
    public class PriceGroupNames
    {
        public const string Default = "Default";

        public const string _01RE = "01RE";

        public const string _02REoSWoTRANS = "02REoSWoTRANS";

        public const string _03PortoDE_5Cent = "03PortoDE-5Cent";

        public const string _04JCVR = "04JCVR";
    }
}
