/*
 * The four combinations of the PrintMode flags as shared instances, plus a list of all four.
 * Because PrintMode compares by value, a new PrintMode with the same flags equals the matching
 * entry.
 */
using System.Collections.Generic;

namespace LorbeVelSharedLib
{
    public static class PrintModes
    {
        public static PrintMode SimplexMonochrom = new PrintMode() {
            Duplex = false,
            Colored = false
        };

        public static PrintMode SimplexColored = new PrintMode() {
            Duplex = false,
            Colored = true
        };

        public static PrintMode DuplexMonochrom = new PrintMode() {
            Duplex = true,
            Colored = false
        };

        public static PrintMode DuplexColored = new PrintMode() {
            Duplex = true,
            Colored = true
        };

        /// <summary>
        /// Contains and IndexOf use the Equals override, so they find any PrintMode with matching
        /// flags.
        /// </summary>
        public static List<PrintMode> AllPrintModes = new List<PrintMode> {
            SimplexMonochrom, SimplexColored, DuplexMonochrom, DuplexColored
        };
    }
}
