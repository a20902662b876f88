/*
 * Names the one known id, JCLKVR, both as a constant and as the only entry of AllNames.
 */
namespace CoreServiceNamesLib
{
    public class PzaIdNames
    {

        public const string JcLkVr = "JCLKVR";

        public static System.Collections.Generic.List<string> AllNames = new System.Collections.Generic.List<string>()
        {
            JcLkVr
        };
    }
}
