/*
 * Names three DMC types plus NONE; the values contain hyphens that the member names lack.
 */
namespace CoreServiceNamesLib
{
    public class DmcTypeNames
    {
        public const string LbKuvertiercode = "LB-Kuvertiercode";
        public const string KfKuvertiercode = "KF-Kuvertiercode";
        public const string CpKuvertiercode = "CP-Kuvertiercode";
        public const string None = "NONE";
    }
}
