/*
 * Names output channels by their stored text, which contains spaces, hyphens and mixed case. There
 * is no AllNames list; FeedbackOutputNames names a subset of seventeen channels.
 */
namespace CoreServiceNamesLib
{
    public class OutputNames
    {
        /// <summary>
        /// Has the same text as SendMethodNames.EPostApi, so a stored "EPost API" matches both
        /// constants.
        /// </summary>
        public const string EPostApi = "EPost API";
        
        public const string LettershopCpPostModern = "Lettershop CP PostModern";
        
        public const string LettershopCpDpag = "Lettershop CP DPAG";

        /// <summary>
        /// Equals PostalOperatorNames.hybriLog. The mixed casing "hybriLOG" must match exactly,
        /// because string comparisons here are case-sensitive.
        /// </summary>
        public const string HybriLog = "hybriLOG";

        public const string CBS = "CBS";

        public const string MZZ = "MZZ";

        public const string PSB = "PSB";

        public const string LVZ = "LVZ";

        /// <summary>
        /// The value is "Turbo Post" with a space, while PostalOperatorNames.TurboPost has none, so
        /// the two never compare equal.
        /// </summary>
        public const string TurboPost = "Turbo Post";

        /// <summary>
        /// Has the same text as EPostOutputPlus in both PdfFileTypeNames and IndexFileTypeNames.
        /// </summary>
        public const string EPostOutputPlus = "EPost OutputPLUS";

        public const string SiecomPostModern = "Siecom PostModern";

        public const string SiecomDpag = "Siecom DPAG";

        public const string SiecomLVZ = "Siecom LVZ";

        public const string SiecomPostModernInfopost = "Siecom PostModern Infopost";

        public const string SiecomCityPostChemnitz = "Siecom City-Post Chemnitz";
        
        public const string SiecomEinschreiben = "Siecom Einschreiben";

        public const string CityPostTorgauTorgauDruck = "City-Post Torgau - Torgau Druck";

        public const string Nordbrief = "Nordbrief";

        public const string TPH = "TPH";

        public const string gnTelMailToFax = "gnTel Mail to Fax";

        public const string DtstMailToFax = "DTST Mail to Fax";

        public const string CapiFax = "CapiFax";

        public const string SiecomDpihDvf = "Siecom DPiH DVF";

        public const string SiecomDpihFrankierung = "Siecom DPiH DPiH-Frankierung";

        public const string SiecomPza = "Siecom PZA";

        public const string TurboPostPza = "TurboPost PZA";

        public const string SiecomDpihDvfSonder = "Siecom DPiH DVF Sonder";

        public const string TurboPostEinschreiben = "TurboPost Einschreiben";

        public const string SiecomDpihDvfKuvertierfabrik = "Siecom DPiH DVF Kuvertierfabrik";

        public const string Luenebote = "Luenebote";

        /// <summary>
        /// Unlike the static lists elsewhere, this is an instance field, so it is read through an
        /// OutputNames object and each new object builds its own copy. It leaves out EPostApi,
        /// HybriLog, the three fax channels, Luenebote and several others, so Contains returns
        /// false for them.
        /// </summary>
        public System.Collections.Generic.List<string> FeedbackOutputNames = new System.Collections.Generic.List<string>()
        {
            EPostOutputPlus,
            LettershopCpPostModern,
            LettershopCpDpag,
            SiecomPostModern,
            SiecomDpag,
            SiecomLVZ,
            SiecomCityPostChemnitz,
            CBS,
            LVZ,
            SiecomEinschreiben,
            SiecomDpihDvf,
            SiecomDpihDvfSonder,
            SiecomDpihFrankierung,
            TurboPost,
            TurboPostPza,
            SiecomPza,
            TurboPostEinschreiben
        };
    }
}
