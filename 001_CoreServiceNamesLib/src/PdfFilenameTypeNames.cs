/*
 * Names three PDF filename types as constants, with no list to check values against.
 */
namespace CoreServiceNamesLib
{
    public class PdfFilenameTypeNames
    {
        public const string Default = "Default";
        public const string Turbopost = "Turbopost";
        public const string Kuvertierfabrik = "Kuvertierfabrik";
    }
}
