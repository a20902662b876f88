/*
 * Names the postal operators and lists all fifteen in AllNames, in declaration order.
 */
namespace CoreServiceNamesLib
{
    public class PostalOperatorNames
    {
        public const string EPost = "EPost";

        /// <summary>
        /// Values keep their exact casing, such as "DPAG" and "DPiH". Comparison is case-sensitive,
        /// so "DPIH" would not match.
        /// </summary>
        public const string Dpag = "DPAG";

        public const string Dpih = "DPiH";

        public const string PostModern = "PostModern";

        /// <summary>
        /// Unlike the other members, this name starts in lower case. Its value, "hybriLOG", equals
        /// OutputNames.HybriLog.
        /// </summary>
        public const string hybriLog = "hybriLOG";

        public const string Mzz = "MZZ";

        public const string Lvz = "LVZ";

        /// <summary>
        /// Has no space, unlike OutputNames.TurboPost ("Turbo Post"), so the two values differ.
        /// </summary>
        public const string TurboPost = "TurboPost";

        public const string CityPostChemnitz = "City-Post Chemnitz";

        public const string CityPostTorgau = "City-Post Torgau";

        public const string Nordbrief = "Nordbrief";

        public const string gnTel = "gnTel";

        public const string Dtst = "DTST";

        /// <summary>
        /// Differs from ClientNames.LorbeVelClient, which is "lorbeVelClient" with a lowercase l
        /// and a suffix.
        /// </summary>
        public const string LorbeVel = "LorbeVel";

        public const string Luenebote = "Luenebote";

        public static System.Collections.Generic.List<string> AllNames = new System.Collections.Generic.List<string>()
        {
            EPost,
            Dpag,
            Dpih,
            PostModern,
            hybriLog,
            Mzz,
            Lvz,
            TurboPost,
            CityPostChemnitz,
            CityPostTorgau,
            Nordbrief,
            gnTel,
            Dtst,
            LorbeVel,
            Luenebote
        };
    }
}
