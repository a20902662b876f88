/*
 * Names four PDF file types and lists them in AllNames. EPostOutputPlus shares its text with
 * OutputNames and IndexFileTypeNames, so "EPost OutputPLUS" matches in all three.
 */
namespace CoreServiceNamesLib
{
    public class PdfFileTypeNames
    {
        public const string Original = "Original";
        public const string Lettershop = "Lettershop";
        public const string LettershopPza = "LettershopPza";
        public const string EPostOutputPlus = "EPost OutputPLUS";

        public static System.Collections.Generic.List<string> AllNames = new System.Collections.Generic.List<string>()
        {
            Original,
            Lettershop,
            LettershopPza,
            EPostOutputPlus
        };
    }
}
