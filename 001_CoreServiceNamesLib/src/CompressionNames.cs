/*
 * Names three compression choices in upper case, NONE among them, with no list.
 */
namespace CoreServiceNamesLib
{
    public class CompressionNames
    {
        public const string Stream = "STREAM";
        public const string Zip = "ZIP";
        public const string None = "NONE";
    }
}
