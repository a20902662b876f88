/*
 * Names the four letter types by their display text and lists them in AllNames in declaration
 * order.
 */
namespace CoreServiceNamesLib
{
    public class SendungsartNames
    {
        public const string Standardbrief = "Standardbrief";
        
        public const string Kompaktbrief = "Kompaktbrief";
        
        /// <summary>
        /// The value is spelled with ß while the member name uses ss, so an ordinal comparison
        /// treats "Grossbrief" as a different string.
        /// </summary>
        public const string Grossbrief = "Großbrief";
        
        public const string Maxibrief = "Maxibrief";

        public static System.Collections.Generic.List<string> AllNames = new System.Collections.Generic.List<string>()
        {
            Standardbrief,
            Kompaktbrief,
            Grossbrief,
            Maxibrief
        };
    }
}
