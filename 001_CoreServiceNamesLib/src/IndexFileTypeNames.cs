/*
 * Names two index file types; one of them is the uppercase value NONE.
 */
namespace CoreServiceNamesLib
{
    public class IndexFileTypeNames
    {
        public const string EPostOutputPlus = "EPost OutputPLUS";
        public const string None = "NONE";
    }
}
