/*
 * Names the seven premium address options and lists them in AllNames.
 */
namespace CoreServiceNamesLib
{
    public class PremiumAdressNames
    {
        public const string Basis = "Basis";

        public const string Plus = "Plus";

        public const string Fokus = "Fokus";

        public const string Retoure = "Retoure";

        public const string Report = "Report";

        public const string Hybrid = "Hybrid";

        /// <summary>
        /// This is the only value here that contains a space, and it is a separate entry from
        /// Retoure. Contains("Retoure") therefore matches only the plain option.
        /// </summary>
        public const string RetoureExtra = "Retoure Extra";

        public static System.Collections.Generic.List<string> AllNames = new System.Collections.Generic.List<string>()
        {
            Basis,
            Plus,
            Fokus,
            Retoure,
            Report,
            Hybrid,
            RetoureExtra
        };
    }
}
