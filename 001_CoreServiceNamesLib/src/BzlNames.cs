/*
 * Names the registered-mail options and maps each one to a five-character short code, with
 * separate tables for DE and XQ. AllNames and DeNames hold the same six options in the same order,
 * while XqNames holds only three. Both dictionaries are keyed by these same constants, so a name
 * taken from one of the lists can be looked up directly.
 */
namespace CoreServiceNamesLib
{
    public class BzlNames
    {
        public const string Einschreiben = "Einschreiben";

        public const string EinschreibenEinwurf = "Einschreiben Einwurf";

        public const string EinschreibenEigenhaendig = "Einschreiben Eigenhändig";

        public const string EinschreibenRueckschein = "Einschreiben Rückschein";

        public const string EinschreibenEinwurfRueckschein = "Einschreiben Einwurf Rückschein";

        public const string EinschreibenEigenhaendigRueckschein = "Einschreiben Eigenhändig Rückschein";

        public static System.Collections.Generic.List<string> AllNames = new System.Collections.Generic.List<string>()
        {
            Einschreiben,
            EinschreibenEinwurf,
            EinschreibenEigenhaendig,
            EinschreibenRueckschein,
            EinschreibenEinwurfRueckschein,
            EinschreibenEigenhaendigRueckschein
        };

        public static System.Collections.Generic.List<string> DeNames = new System.Collections.Generic.List<string>()
        {
            Einschreiben,
            EinschreibenEinwurf,
            EinschreibenEigenhaendig,
            EinschreibenRueckschein,
            EinschreibenEinwurfRueckschein,
            EinschreibenEigenhaendigRueckschein
        };

        /// <summary>
        /// Leaves out both Einwurf options, which also have no entry in ShortXq.
        /// </summary>
        public static System.Collections.Generic.List<string> XqNames = new System.Collections.Generic.List<string>()
        {
            Einschreiben,
            EinschreibenEigenhaendig,
            EinschreibenRueckschein
        };

        /// <summary>
        /// Each code is five characters long, padded at the end with hyphens. The indexer throws
        /// KeyNotFoundException for a name missing from the table, while TryGetValue returns false
        /// instead.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, string> ShortDe = new System.Collections.Generic.Dictionary<string, string>() { 
            { Einschreiben, "E----" },
            { EinschreibenEinwurf, "EEW--" },
            { EinschreibenEigenhaendig, "EEH--" },
            { EinschreibenRueckschein, "ER---" },
            { EinschreibenEinwurfRueckschein, "EEWR-" },
            { EinschreibenEigenhaendigRueckschein, "EEHR-" }
        };

        /// <summary>
        /// Holds only the three XqNames entries. For example, ShortXq[EinschreibenEinwurf] throws,
        /// while ShortDe[EinschreibenEinwurf] gives "EEW--".
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, string> ShortXq = new System.Collections.Generic.Dictionary<string, string>() {
            { Einschreiben, "IE---" },
            { EinschreibenEigenhaendig, "IEEH-" },
            { EinschreibenRueckschein, "IER--" }
        };
    }
}
