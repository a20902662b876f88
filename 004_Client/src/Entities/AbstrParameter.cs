using log4net;

namespace Client.Entities
{
    public abstract class AbstrParameter
    {
        protected ILog log;

        public string PdfToLoadFullname { get; set; }

        public string PsFilename { get; protected set; }
        // EasyPrint User zwecks ePO-Mailerid 
        public virtual string User { get; protected set; }

        public bool CheckUser { get; protected set; }

        public bool Color { get; protected set; }

        // Bzl1
        public string BzlDe { get; protected set; }

        // Bzl2
        public string BzlXq { get; protected set; }

        public string PzaId { get; protected set; }
        public string PzaAz { get; protected set; }

        public string PzaSender { get; protected set; }

        public string PzaOptions { get; protected set; }

        /// <summary>
        /// Duplex drucken? (Kurzseitig, beginnend auf Vorderseite)
        /// </summary>
        public bool Duplex { get; protected set; }


        public int PostDienst { get; protected set; }

        /// <summary>
        /// ePO / Docuware: bei E behalten Sie dieses Flag auf false! -> InfoPost wird selbst ermittelt
        /// Bei A und D setzen Sie auf true!
        /// </summary>
        public bool InfoPost { get; protected set; }


        // Papier Einstellungen
        // ab PrintWorksEasyStamp 3.4.8

        public bool IndividualPapier { get; protected set; }
        public int PapierId { get; protected set; }
        public bool Beilage { get; protected set; }
        public int BeilagenId { get; protected set; }

        // Umschlag Einstellungen
        // ab PrintWorksEasyStamp 3.4.8

        public bool IndividualUmschlag { get; protected set; }
        public int UmschlagId { get; protected set; }

        

        #region Constructur

        protected AbstrParameter()
        {
        }
        #endregion
    }
}
