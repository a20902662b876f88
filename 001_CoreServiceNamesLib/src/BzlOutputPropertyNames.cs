/*
 * Holds two dotted property keys for output, one for DE and one for XQ.
 */
namespace CoreServiceNamesLib
{
    public class BzlOutputPropertyNames
    {
        public const string BzlDe = "BZL.DE.Output";

        public const string BzlXq = "BZL.XQ.Output";
    }
}
