/*
 * Holds two dotted property keys ending in Active, one for DE and one for XQ.
 */
namespace CoreServiceNamesLib
{
    public class BzlActivePropertyNames
    {
        public const string BzlDe = "BZL.DE.Active";

        public const string BzlXq = "BZL.XQ.Active";
    }
}
