/*
 * Name strings used as Name by the layout tables, a list of all of them, and a German label for
 * each. The list and dictionary are mutable public static fields shared program-wide.
 */
using System.Collections.Generic;

namespace LorbeVelSharedLib
{
    public static class LayoutNames
    {
        public const string A4Portrait           = "A4 Portrait";
        public const string A4Landscape          = "A4 Landscape";
        public const string PzaEnvelopeLandscape = "PzaEnvelope Landscape";

        public static List<string> AllNames = new List<string> {
        A4Portrait, A4Landscape, PzaEnvelopeLandscape
        };

        /// <summary>
        /// Keyed by the same constants, so a Name from any layout table finds its label here.
        /// </summary>
        public static Dictionary<string, string> German = new Dictionary<string, string>() {
            {A4Portrait, "A4 Hochformat"},
            {A4Landscape, "A4 Querformat"},
            {PzaEnvelopeLandscape, "PZA Umschlag Querformat"}
        };
    }
}
