/*
 * Holds one PDF file in memory and derives a version ready to send. Load reads the file, may
 * rotate and clean it, and counts its pages. Process then builds ContentProcessed from Content,
 * and GetContent returns the processed bytes when they exist and the loaded bytes otherwise. Reset
 * discards only the processed result, while Unload discards both. Process and the PDF checks work
 * on Content, so they depend on a successful Load.
 */
using System;
using System.IO;
using Client.Helpers;
using LorbeVelSharedLib;
using log4net;

namespace Client.Entities {
  public class Pdf {
    private ILog log;

    public int Id { get; set; }
    public string Filename { get; set; }
    public string Fullname { get; set; }
    public int Pages { get; set; }
    public byte[] Content { get; set; }
    public byte[] ContentProcessed { get; set; }
    public bool AllowScale { get; private set; }
    public bool IsScaled { get; private set; }

    public Pdf(int id) {
      log = LogManager.GetLogger(typeof (Pdf));
      log.Debug($"{id} erstellt.");
      Id = id;
      Content = null;
      ContentProcessed = null;
      AllowScale = false;
      IsScaled = false;
    }

    public Pdf(int id, string fullname, bool allowScale = false) {
      log = LogManager.GetLogger(typeof (Pdf));
      log.Debug($"{id}: Datei \"{fullname}\" erstellt.");
      Id = id;
      Fullname = fullname;
      Filename = Path.GetFileName(fullname);
      Content = null;
      ContentProcessed = null;
      AllowScale = allowScale;
      IsScaled = false;
    }

    /// <summary>
    /// Returns false for an empty name or for any failure while reading, rotating or counting
    /// pages. A clean-up failure alone is only logged, and loading continues with the uncleaned
    /// bytes.
    /// </summary>
    public bool Load(bool rotatePages = true, bool cleanUp = false) {
      if (string.IsNullOrEmpty(Fullname)) {
        log.Debug($"{Id}: Load: Dateiname null oder leer.");
        return false;
      }
      Pages = 0;
      try {
        Content = File.ReadAllBytes(Fullname);
        if (rotatePages)
          Content = PdfHelper.RotatePagesToPortrait(Content, Properties.Settings.Default.PdfPagesRotateRight);
        if (cleanUp)
          try {
            Content = PdfHelper.CleanUpArea(Content, new Area { Left = 0f, Top = 90f, Width = 12f, Height = 207f }, new Area { Left = 0f, Top = 90f, Width = 15f, Height = 207f }, false);
          } catch (Exception ex) {
            log.Error($"{Id}: Load: Bereinigung nicht ausgeführt: " + ex.Message);
          }
        // Opening the bytes both checks that they form a readable PDF and supplies the page count;
        // the document is disposed right after.
        var doc = Patagames.Pdf.Net.PdfDocument.Load(Content);
        Pages = doc.Pages.Count;
        doc.Dispose();
      } catch (Exception ex) {
        log.Debug($"{Id}: Load: Fehler beim Öffnen: " + ex.Message);
        return false;
      }
      log.Debug($"{Id}: Load: Datei \"" + Fullname + @""" (" + Content.Length + " Bytes) geladen.");
      return true;
    }

    public void Unload() {
      Content = null;
      ContentProcessed = null;
      Pages = 0;
    }

    public bool ClaimsToBePDFA1() {
      return PdfHelper.ClaimsToBePDFA1(Content);
    }

    public bool IsProtected() {
      return PdfHelper.IsProtected(Content);
    }

    public void Reset() {
      ContentProcessed = null;
      IsScaled = false;
    }

    public void Process(bool rotatePages = true, bool rotateRight = false, bool cleanUp = false, bool scaleAndMove = false, bool resize = false) {
      // Processing always restarts from Content, so repeated calls do not stack rotations or
      // scaling on an earlier result.
      ContentProcessed = Content;
      IsScaled = false;
      if (ContentProcessed == null) return;
      if (rotatePages) {
        try {
          ContentProcessed = PdfHelper.RotatePagesToPortrait(ContentProcessed, rotateRight);
        } catch (Exception ex) {
          log.Error($"{Id}: Fehler beim Drehen der Querformatseiten: " + ex.Message);
        }
      }
      // Scaling and clean-up exclude each other: scaling runs only when both AllowScale and
      // scaleAndMove are true, and clean-up runs only otherwise. When either step throws, the
      // error is logged and the previous bytes are kept.
      if (AllowScale & scaleAndMove) {
        try {
          // Pages are scaled by a factor of 0.9, and IsScaled is set only when this call succeeds.
          ContentProcessed = PdfHelper.ScaleAndMovePages(ContentProcessed, 0.9f, PdfHelper.Orientation.Right, PdfHelper.Orientation.Center, resize);
          IsScaled = true;
        } catch (Exception ex) {
          log.Debug($"{Id}: Fehler beim ScaleAndMove: " + ex.Message);
        }
      } else if (cleanUp) {
        try {
          ContentProcessed = PdfHelper.CleanUpArea(ContentProcessed, new Area { Left = 0f, Top = 90f, Width = 12f, Height = 207f }, new Area { Left = 0f, Top = 90f, Width = 15f, Height = 207f }, false);
        } catch (Exception ex) {
          log.Error($"{Id}: Fehler beim CleanUp: " + ex.Message);
        }
      }
    }

    public byte[] GetContent() {
      return ContentProcessed != null ? ContentProcessed : Content;
    }
  }
}
