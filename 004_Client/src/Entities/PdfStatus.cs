/*
 * Records the outcome of one PDF in a send session for display. The constructor fixes the id, the
 * expected file name and the session name, and one of three setters then fills in the path, page
 * count, sent flag, message and time. The session id is taken from the first nine characters of
 * the PDF's parent folder name, which matches the ENS number at the start of the folder names
 * NewSession creates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using log4net;
using Client.Businesslogic;
using Client.Entities;

namespace Client.Entities {
  public class PdfStatus {
    private ILog log;
    public string SessionName { get; private set; }
    public string FileName { get; private set; }
    public string Fullname { get; private set; }
    public string SessionId { get; private set; }
    public int Id { get; private set; }
    public int Pages { get; private set; }
    public bool Versandtstatus { get; private set; }
    public string Fehlermeldung { get; private set; }
    public DateTime Timestamp { get; private set; }

    public PdfStatus(int id, string fileName, string sessionName) {
      log = LogManager.GetLogger(typeof (PdfStatus));
      FileName = fileName;
      Id = id;
      SessionName = sessionName;
    }

    /// <summary>
    /// If the loaded file name differs from the expected one, FileName, Pages and Fullname are
    /// replaced by error values, but SessionId has already been taken from the real path.
    /// </summary>
    public void SetPdfLoadStatus(Document doc, Pdf pdf) {
      Timestamp = DateTime.Now;
      Versandtstatus = doc.Flags.IsSent;
      Pages = pdf.Pages;
      Fullname = pdf.Fullname;
      string folderName;
      if (Fullname != null) {
        folderName = new DirectoryInfo(Path.GetDirectoryName(Fullname)).Name;
        // Substring(0, 9) requires the parent folder name to have at least nine characters.
        SessionId = folderName.Substring(0, 9);
      }
      if (pdf.Filename != FileName) {
        FileName = "Fehler: Pdf-Name " + pdf.Filename + " ungültig.";
        Pages = 0;
        Fullname = "Fehler";
      }
      // A sent document gets a fixed success message and returns before any errors are collected.
      // Otherwise the messages from five error sources are joined with single spaces, which gives
      // an empty string when there are none.
      if (doc.Flags.IsSent) {
        Fehlermeldung = "Erfolgreich versandt.";
        log.Info("Die Datei " + pdf.Filename + " wurde erfolgreich versandt.");
        return;
      }
      List<string> fehler = new List<string>();
      fehler.AddRange(doc.GetErrorMessages(Document.ErrorSources.AddressParsing));
      fehler.AddRange(doc.GetErrorMessages(Document.ErrorSources.AdressValidation));
      fehler.AddRange(doc.GetErrorMessages(Document.ErrorSources.SenderValidation));
      fehler.AddRange(doc.GetErrorMessages(Document.ErrorSources.PdfValidation));
      fehler.AddRange(doc.GetErrorMessages(Document.ErrorSources.Custom));
      Fehlermeldung = string.Join(" ", fehler.ToArray());
    }

    public void SetPdfUnloadStatus(string fullFilename, string fehler) {
      Timestamp = DateTime.Now;
      Fullname = fullFilename;
      if (Fullname != null) {
        var folderName = new DirectoryInfo(Path.GetDirectoryName(Fullname)).Name;
        SessionId = folderName.Substring(0, 9);
      }
      Fehlermeldung = fehler;
      Versandtstatus = false;
    }

    public void SetPdfStatus(bool versStatus, string fullFilename, string Fehler, DateTime timestamp) {
      Versandtstatus = versStatus;
      Timestamp = timestamp;
      Fullname = fullFilename;
      if (!string.IsNullOrEmpty(Fullname)) {
        var folderName = new DirectoryInfo(Path.GetDirectoryName(Fullname)).Name;
        SessionId = folderName.Substring(0, 9);
      }
      Fehlermeldung = Fehler;
    }
  }
}
