/*
 * Keeps one session's batch state in status.xml inside the session folder and reads it back, using
 * a single in-memory XmlDocument that every method shares. CreatXML writes a fresh document with
 * empty user, sent and notsent sections. Every other call goes through LoadXML, which reads the
 * file once and then reuses the loaded document. Each setter changes one node, refreshes
 * lastchange and saves the whole document at once, so after a successful call the file matches
 * memory. GetStatus and GetFiles parse the stored text back into properties and PdfStatus lists,
 * and they mostly log read failures through log4net instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml;
using log4net;

namespace Client.Entities
{
    public class StatusXml
    {
        #region Enums

        /// <summary>
        /// The current element stores these by member name, not by number or Description text, so
        /// renaming a member changes the stored text that GetStatus must match.
        /// </summary>
        public enum Status
        {
            [Description("neue Dokumente stehen bereit zum versandt.")] neuVerarbeiten,
            [Description("Dokumente werden noch versandt.")] inArbeit,
            [Description("Dokumente wurden komplett versandt.")] abgearbeitet,
            [Description("Dokumente müssen später versandt werden.")] wiederholung
        }

        #endregion

        #region Fields

        private readonly ILog log = LogManager.GetLogger(typeof (StatusXml));

        /// <summary>
        /// Set once the file has been read. After that, LoadXML never reads the file again, so this
        /// instance does not see later outside changes to status.xml.
        /// </summary>
        private bool XmlGeladen;

        #endregion

        #region Constructors

        /// <summary>
        /// Only derives paths and creates an empty document. Nothing is read or written until
        /// CreatXML or a LoadXML caller runs.
        /// </summary>
        public StatusXml(string sPath, string sessionName)
        {
            SessionPath = sPath;
            FullFilename = Path.Combine(sPath, "status.xml");
            SessionName = sessionName;
            Doc = new XmlDocument();
        }

        #endregion

        #region Properties

        public Status Current { get; private set; }
        public string SessionPath { get; private set; }
        public string FullFilename { get; private set; }
        private XmlDocument Doc { get; set; }
        public string ParaUser { get; private set; }
        public string UsedUser { get; private set; }
        public DateTime Erstellt { get; private set; }
        public DateTime LetzteAenderung { get; private set; }
        private string SessionName { get; set; }

        #endregion

        #region Methods

        public bool CreatXML()
        {
            try
            {
                // Timestamps are written as DateTime.Now text in the current culture, which
                // GetStatus and GetFiles later parse with TryParse in the same culture.
                Doc.LoadXml("<status>" +
                                "<current>" + Status.neuVerarbeiten.ToString("f") + "</current>" +
                                "<paraUser> </paraUser>" +
                                "<usedUser> </usedUser>" +
                                "<timestamp>" +
                                    "<created>" + DateTime.Now + "</created>" +
                                    "<lastchange>" + DateTime.Now + "</lastchange>" +
                                "</timestamp>" +
                                "<sent></sent>" +
                                "<notsent></notsent>" +
                            "</status>");
                Doc.Save(FullFilename);
                return true;
            }
            catch
            {
                // A failure while building or saving, such as a missing folder, is reported only
                // as false. XmlGeladen stays false either way, so the next LoadXML reads the saved
                // file back.
                return false;
            }
        }

        private bool LoadXML()
        {
            if (XmlGeladen) return true;
            try
            {
                Doc.Load(FullFilename);
                XmlGeladen = true;
                return true;
            }
            catch
            {
                // The flag stays false, so every later call tries the read again.
                log.Error("XML-Datei: " + FullFilename + " konnte nicht geladen werden.");
                return false;
            }
        }

        public void GetStatus()
        {
            if (LoadXML())
            {
                //Status
                var root = Doc.DocumentElement;
                try
                {
                    // The text is matched against enum member names. Any other text leaves Current
                    // as it was and only logs an error.
                    switch (root.SelectSingleNode("//current").InnerText)
                    {
                        case "neuVerarbeiten":
                            Current = Status.neuVerarbeiten;
                            break;
                        case "inArbeit":
                            Current = Status.inArbeit;
                            break;
                        case "abgearbeitet":
                            Current = Status.abgearbeitet;
                            break;
                        case "wiederholung":
                            Current = Status.wiederholung;
                            break;
                        default:
                            log.Error("Status besitzt keinen gültigen Wert.");
                            break;
                    }
                    DateTime ts;
                    // When parsing fails, the property keeps its previous value rather than taking
                    // the MinValue that TryParse puts in ts.
                    if (DateTime.TryParse(root.SelectSingleNode(".//created").InnerText, out ts))
                        Erstellt = ts;
                    else log.Error("TimeStamp created konnte nicht ausgelesen werden.");

                    if (DateTime.TryParse(root.SelectSingleNode(".//lastchange").InnerText, out ts))
                        LetzteAenderung = ts;
                    else log.Error("TimeStamp created konnte nicht ausgelesen werden.");
                }
                catch
                {
                    // A missing node throws on InnerText and lands here. Properties assigned
                    // before the failure keep their new values.
                    log.Error("XML-Datei konnte nicht geladen werden.");
                }
            }
            else log.Error("Status konnte nicht abgefragt werden.");
        }

        /// <summary>
        /// type is the name of the section element to read, such as sent or notsent. A null or
        /// empty type returns an empty list without touching the file.
        /// </summary>
        public List<PdfStatus> GetFiles(string type)
        {
            var rc = new List<PdfStatus>();
            if (string.IsNullOrEmpty(type))
                return rc;

            if (LoadXML())
            {
                // Each child element becomes one PdfStatus, in document order.
                foreach (XmlNode node in Doc.SelectSingleNode("//" + type).ChildNodes)
                {
                    // These defaults are used when a child cannot be fully read. The entry is
                    // still added, with id 0, name Fehler, an empty path, the generic error text
                    // and the current time.
                    var fullFilename = "";
                    var fileName = "Fehler";
                    var id = 0;
                    var error = "Fehler beim Auslesen aufgetreten.";
                    var tsp = DateTime.Now;

                    try
                    {
                        fileName = node.SelectSingleNode(".//name").InnerText;
                        // Path.Combine returns a rooted name unchanged, so only a relative name
                        // ends up under SessionPath.
                        fullFilename = Path.Combine(SessionPath, fileName);
                        // A non-numeric id leaves id at 0, because TryParse sets it to zero on
                        // failure.
                        int.TryParse(node.SelectSingleNode(".//id").InnerText, out id);
                        // If parsing fails, TryParse has already set tsp to DateTime.MinValue, and
                        // that value is what the entry keeps, not the current time.
                        if (!DateTime.TryParse(node.SelectSingleNode(".//timestamp").InnerText, out tsp))
                            log.Error("TimeStamp der Pdf " + fileName + " konnte nicht ausgelesen werden.");
                        var errorNode = node.SelectSingleNode(".//errormessage");
                        // SetPdfLog writes errormessage only for notsent entries, so sent entries
                        // get Kein Fehler aufgetreten.
                        if (errorNode == null)
                            error = "Kein Fehler aufgetreten.";
                        else error = errorNode.InnerText;
                    }
                    catch
                    {
                        log.Error("Beim Auselesen der Pdfs in der Session: " + SessionName +
                                  " ist ein Fehler aufgetreten.");
                    }

                    var plog = new PdfStatus(id, fileName, SessionName);
                    plog.SetPdfStatus(type == "sent", fullFilename, error, tsp);
                    rc.Add(plog);
                }
            }
            else log.Error("Files Typ " + type + " in XML-Datei konnten nicht abefragt werden.");
            return rc;
        }

        public List<PdfStatus> GetSentFiles()
        {
            return GetFiles("sent");
        }

        public List<PdfStatus> GetNotSentFiles()
        {
            return GetFiles("notsent");
        }

        public List<PdfStatus> GetAllFiles()
        {
            // Sent entries come first, then notsent. The file is loaded at most once across both
            // calls.
            var rc = new List<PdfStatus>();
            rc.AddRange(GetFiles("sent"));
            rc.AddRange(GetFiles("notsent"));
            return rc;
        }

        public void SetStatus(Status status)
        {
            if (LoadXML())
            {
                Current = status;
                // Writes the member name, which is the form GetStatus matches, then stamps
                // lastchange and saves the whole file.
                Doc.SelectSingleNode("//current").InnerText = Current.ToString("f");
                Doc.SelectSingleNode(".//lastchange").InnerText = DateTime.Now.ToString();
                Doc.Save(FullFilename);
            }
            else log.Error("Status konnte nicht in Xml-Datei gesetzt werden.");
        }

        public void SetParaUser(string User)
        {
            if (LoadXML())
            {
                // A null user is replaced by keine Übergabe, both in ParaUser and in the file.
                if (User == null) User = "keine Übergabe";
                ParaUser = User;
                Doc.SelectSingleNode(".//paraUser").InnerText = ParaUser;
                Doc.SelectSingleNode(".//lastchange").InnerText = DateTime.Now.ToString();
                Doc.Save(FullFilename);
            }
            else log.Error("ParaUser konnte nicht in Xml-Datei gesetzt werden.");
        }

        public void SetUsedUser(string User)
        {
            if (LoadXML())
            {
                // Null is not replaced here, so UsedUser keeps it as given.
                UsedUser = User;
                Doc.SelectSingleNode(".//usedUser").InnerText = UsedUser;
                Doc.SelectSingleNode(".//lastchange").InnerText = DateTime.Now.ToString();
                Doc.Save(FullFilename);
            }
            else log.Error("Used User konnte nicht in Xml-Datei gesetzt werden.");
        }

        /// <summary>
        /// Appends one pdffile element under sent or notsent, depending on Versandtstatus, with
        /// name, id and timestamp children. Notsent entries also carry errormessage. Returns false
        /// only when the file cannot be loaded.
        /// </summary>
        public bool SetPdfLog(PdfStatus DocLog)
        {
            if (LoadXML())
            {
                if (DocLog.Versandtstatus)
                {
                    var path = Doc.SelectSingleNode("//sent");
                    var child = Doc.CreateElement("pdffile");
                    var name = Doc.CreateElement("name");
                    var id = Doc.CreateElement("id");
                    var time = Doc.CreateElement("timestamp");
                    // FileName is stored as given. GetFiles later rebuilds the full path by
                    // combining it with SessionPath.
                    name.InnerText = DocLog.FileName;
                    id.InnerText = DocLog.Id.ToString();
                    time.InnerText = DocLog.Timestamp.ToString();
                    child.AppendChild(name);
                    child.AppendChild(id);
                    child.AppendChild(time);
                    path.AppendChild(child);
                }
                else
                {
                    var path = Doc.SelectSingleNode("//notsent");
                    var child = Doc.CreateElement("pdffile");
                    var name = Doc.CreateElement("name");
                    var id = Doc.CreateElement("id");
                    var time = Doc.CreateElement("timestamp");
                    var fehler = Doc.CreateElement("errormessage");
                    name.InnerText = DocLog.FileName;
                    id.InnerText = DocLog.Id.ToString();
                    time.InnerText = DocLog.Timestamp.ToString();
                    fehler.InnerText = DocLog.Fehlermeldung;
                    child.AppendChild(name);
                    child.AppendChild(id);
                    child.AppendChild(time);
                    child.AppendChild(fehler);
                    path.AppendChild(child);
                }
                // Entries are always appended and never replaced, so logging the same document
                // twice gives two entries.
                Doc.SelectSingleNode("//lastchange").InnerText = DateTime.Now.ToString();
                Doc.Save(FullFilename);
                return true;
            }
            log.Error("Pdf-Log konnte nicht in XML-Datei gesetzt werden.");
            return false;
        }

        #endregion
    }
}
