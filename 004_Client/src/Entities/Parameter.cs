/*
 * Reads a per-folder parameter.txt made of key=value lines and turns it into typed settings.
 * Auslesen scans every line and keeps the first value found for each key. Setzen then converts
 * those strings and applies defaults for missing or unrecognized values. The folder path and the
 * file's last write time are kept alongside the values. A read failure is logged and reported as
 * false, and in that case none of the file's values are applied.
 */
using log4net;
using System;
using System.ComponentModel;
using System.IO;

namespace Client.Entities {

  public class Parameter : AbstrParameter {
    public enum Priority {
      [Description("high Priority")]
      high,
      [Description("normal Priority")]
      normal,
      [Description("low Priority")]
      low
    }

    public Priority Prio { get; private set; }
    public string FolderPath { get; private set; }
    public DateTime FileDate { get; private set; }

    // Hot-folder values (HotFolderWindow writes them; absent keys leave the letter unchanged):
    // content offsets in mm, letterhead PDF and "all" pages or first page, address adjustment preset
    // and its cover sheet option (null = as stored in the preset).
    public int MoveH { get; private set; }
    public int MoveV { get; private set; }
    public string Overlay { get; private set; }
    public bool OverlayAllPages { get; private set; }
    public string AddressAdjustment { get; private set; }
    public bool? CoverSheet { get; private set; }

    /// <summary>
    /// FolderPath and FileDate are overwritten even when reading fails; the other values then keep
    /// whatever they held before.
    /// </summary>
    public bool Auslesen(string Folder) {
      // The logger is assigned here, before the try block, so the catch block can always use it.
      log = LogManager.GetLogger(typeof(Parameter));

      FileDate = new DateTime(1999, 1, 1);
      string line, user = null, checkUser = null, prio = null, duplex = null, color = null, bzlDe = null, bzlXq = null, pzaId = null, pzaAz = null, pzaSender = null, pzaOptions = null;
      string moveH = null, moveV = null, overlay = null, overlayPages = null, addressAdjustment = null, coverSheet = null;
      FolderPath = Folder;
      var file = Path.Combine(Folder, "parameter.txt");
      try {
        FileDate = new FileInfo(file).LastWriteTime;
        using (var sr = new StreamReader(file)) {
          while ((line = sr.ReadLine()) != null) {
            // Each key is tested on every line but kept only on its first match, so a later
            // duplicate line never overrides an earlier one.
            if (user == null) user = GetArgument(line, "user");
            if (checkUser == null) checkUser = GetArgument(line, "checkuser");
            if (prio == null) prio = GetArgument(line, "prio");
            if (duplex == null) duplex = GetArgument(line, "duplex");
            if (color == null) color = GetArgument(line, "color");
            if (bzlDe == null) bzlDe = GetArgument(line, "bzlDe");
            if (bzlXq == null) bzlXq = GetArgument(line, "bzlXq");
            if (pzaId == null) pzaId = GetArgument(line, "pzaId");
            if (pzaAz == null) pzaAz = GetArgument(line, "pzaAz");
            if (pzaSender == null) pzaSender = GetArgument(line, "pzaSender");
            if (pzaOptions == null) pzaOptions = GetArgument(line, "pzaOptions");
            if (moveH == null) moveH = GetArgument(line, "moveH");
            if (moveV == null) moveV = GetArgument(line, "moveV");
            if (overlay == null) overlay = GetArgument(line, "overlay");
            if (overlayPages == null) overlayPages = GetArgument(line, "overlayPages");
            if (addressAdjustment == null) addressAdjustment = GetArgument(line, "addressAdjustment");
            if (coverSheet == null) coverSheet = GetArgument(line, "coverSheet");
          }
        }
        Setzen(user, checkUser, prio, duplex, color, bzlDe, bzlXq, pzaId, pzaAz, pzaSender, pzaOptions);
        int.TryParse(moveH, out int h);
        int.TryParse(moveV, out int v);
        MoveH = h;
        MoveV = v;
        Overlay = string.IsNullOrWhiteSpace(overlay) ? null : overlay;
        OverlayAllPages = overlayPages != null && (overlayPages.ToLower() == "all" || overlayPages.ToLower() == "allpages");
        AddressAdjustment = string.IsNullOrWhiteSpace(addressAdjustment) ? null : addressAdjustment;
        CoverSheet = null;
        if (bool.TryParse(coverSheet, out bool cover)) CoverSheet = cover;
        return true;
      } catch {
        log.Error(@"Text-Datei: ""Parameter"" im Ordner existiert nicht!");
        return false;
      }
    }

    private void Setzen(string user, string checkUser, string prio, string duplex, string color, string bzlDe, string bzlXq, string pzaId, string pzaAz, string pzaSender, string pzaOptions) {
      // User takes the raw value even when it is empty or whitespace, unlike the Bzl and Pza
      // values below.
      User = user != null ? user : null;
      // CheckUser defaults to true. Only "false", in any letter case, turns it off; any other
      // text, such as "no", keeps it true.
      CheckUser = true;
      if (checkUser != null) {
        switch (checkUser.ToLower()) {
          case "true":
            CheckUser = true;
            break;
          case "false":
            CheckUser = false;
            break;
        }
      }
      // Unknown text falls back to normal, so "urgent" gives Priority.normal, while "HIGH" gives
      // Priority.high after lowercasing.
      Prio = Priority.normal;
      if (prio != null) {
        switch (prio.ToLower()) {
          case "high":
            Prio = Priority.high;
            break;
          case "normal":
            Prio = Priority.normal;
            break;
          case "low":
            Prio = Priority.low;
            break;
        }
      }
      // Duplex and Color default to false and become true only for "true" in any letter case.
      Duplex = false;
      if (duplex != null) {
        switch (duplex.ToLower()) {
          case "true":
            Duplex = true;
            break;
          case "false":
            Duplex = false;
            break;
        }
      }
      Color = false;
      if (color != null) {
        switch (color.ToLower()) {
          case "true":
            Color = true;
            break;
          case "false":
            Color = false;
            break;
        }
      }
      // Empty or whitespace-only values become null, so later code sees only one form of missing
      // value.
      BzlDe = null;
      if (!string.IsNullOrWhiteSpace(bzlDe)) BzlDe = bzlDe;
      BzlXq = null;
      if (!string.IsNullOrWhiteSpace(bzlXq)) BzlXq = bzlXq;
      PzaId = null;
      if (!string.IsNullOrWhiteSpace(pzaId)) PzaId = pzaId;
      PzaAz = null;
      if (!string.IsNullOrWhiteSpace(pzaAz)) PzaAz = pzaAz;
      PzaSender = null;
      if (!string.IsNullOrWhiteSpace(pzaSender)) PzaSender = pzaSender;
      PzaOptions = null;
      if (!string.IsNullOrWhiteSpace(pzaOptions)) PzaOptions = pzaOptions;
    }

    public void SetUser(string user) {
      User = user;
    }

    private string GetArgument(string line, string argName) {
      if (argName == null) return null;
      // Matches only when the key, in any letter case, starts the line and is followed directly by
      // '='. For "Prio= high " this returns "high", while " prio=high" or "prio = high" give null.
      if (line.ToLower().IndexOf(argName.ToLower() + "=") == 0)
        return line.Substring(argName.Length + 1).Trim();
      return null;
    }
  }
}
