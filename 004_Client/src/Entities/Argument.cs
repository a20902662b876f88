/*
 * Turns the program's startup command-line arguments into run settings: the workflow mode, the
 * PDFs to load, colour and duplex choices, and the hotfolder options. Read is the entry point and
 * fills everything in a fixed order. The mode is read before the PDF list because the PDF defaults
 * depend on it. GetArgumentValue finds each NAME=value pair and GetArgumentPdfs collects the file
 * arguments. Colour and duplex carry a lock flag that is set only when the command line gives them
 * an explicit valid value; SetColor and SetDuplex later clear that flag.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Client.Entities
{
    public class Argument : AbstrParameter
    {
        /// <summary>
        /// The numeric MODUS values "0" to "3" map to these members in declaration order, and the
        /// Description attribute gives each one a display text.
        /// </summary>
        public enum Workflow
        {
            [Description("Manual Workflow")]
            Manual,
            [Description("Automatic Workflow")]
            Auto,
            [Description("Hotfolder Workflow")]
            HotFolder,
            [Description("Validation Workflow")]
            Validate
        };

        public Workflow Modus { get; private set; }               // (0-manuell, 1-automatisch, 2-hotfolder, 3-validate)
        public bool removeTempPdfs;                             // ob die Temp.Pdfs gelöscht werden sollen
        public List<String> PdfsToLoad { get; set; }            // Liste der zu ladenden PDFs

        public String HotFolderInPath { get; private set; }
        public String HotFolderOutPath { get; private set; }
        public String HotFolderErrorPath { get; private set; }
        public String HotFolderFileMask { get; private set; }
        public String HotFolderReportEmail { get; private set; }
        public int HotFolderScanDelay { get; private set; }
        public int HotFolderSendDelay { get; private set; }
        public int HotFolderMoveH { get; private set; }
        public int HotFolderMoveV { get; private set; }
        public String HotFolderAddressAdjustmentSelected { get; private set; }
        public String HotFolderAddressAdjustmentActive { get; private set; }
        public String HotFolderAddressAdjustmentCoverSheet { get; private set; }
        public String HotFolderOverlayFilename { get; private set; }
        public String HotFolderOverlayPages { get; private set; }
        public bool DuplexArgumentLocked { get; private set; }
        public bool ColorArgumentLocked { get; private set; }

        public void Read(StartupEventArgs e)
        {
            // The log field is not declared in this class; Read assigns it every time, so it is
            // set before any logging below.
            log = LogManager.GetLogger(typeof(Argument));
            String sarg;

            // Lade den Benutzer-Namen
            sarg = GetArgumentValue(e, "USER");
            if (sarg != null)
            {
                User = sarg;
                log.Info("User-Argument: " + sarg + " wurde übergeben");
            }
            else
            {
                User = null;
                log.Info("USER-Argument nicht gesetzt. Default USER: null ist hinterlegt.");
            }

            // Lade den Modus
            sarg = GetArgumentValue(e, "MODUS");
            // SILENT is consulted only when MODUS is missing or empty, and it knows only "0" and
            // "1"; an explicit MODUS always wins over SILENT.
            if (string.IsNullOrEmpty(sarg))
            {
                sarg = GetArgumentValue(e, "SILENT"); // (old way to choose between manual and auto)
                if (string.IsNullOrEmpty(sarg))
                {
                    Modus = Workflow.Manual;
                    log.Info("Modus-Argument nicht gesetzt. Default-Modus manual gesetzt. UI ist aktiv.");
                }
                else
                {
                    switch (sarg)
                    {
                        case "0":
                            Modus = Workflow.Manual;
                            log.Info("SILENT=" + sarg + " übergeben: UI ist aktiv.");
                            break;
                        case "1":
                            Modus = Workflow.Auto;
                            log.Info("SILENT=" + sarg + " übergeben: UI ist inaktiv.");
                            break;
                        default:
                            Modus = Workflow.Manual;
                            log.Info("ungültiges SILENT-Argument \"" + sarg + "\" gefunden. Default-Modus manual gesetzt. UI ist aktiv.");
                            break;
                    }
                }
            }
            else
            {
                // The match is case-insensitive and accepts either the name or the digit, so
                // "Auto", "AUTO" and "1" all select Workflow.Auto; any other text falls back to
                // Manual.
                switch (sarg.ToLower())
                {
                    case "manual":
                    case "0":
                        Modus = Workflow.Manual;
                        log.Info("Modus=" + sarg + " übergeben: Standard-UI ist aktiv.");
                        break;
                    case "auto":
                    case "1":
                        Modus = Workflow.Auto;
                        log.Info("Modus=" + sarg + " übergeben: Standard-UI ist inaktiv.");
                        break;
                    case "hotfolder":
                    case "2":
                        Modus = Workflow.HotFolder;
                        log.Info("Modus=" + sarg + " übergeben: Standard-UI ist inaktiv, Hotfolder-UI ist aktiv.");
                        break;
                    case "validate":
                    case "3":
                        Modus = Workflow.Validate;
                        log.Info("Modus=" + sarg + " übergeben: Standard-UI ist aktiv.");
                        break;
                    default:
                        Modus = Workflow.Manual;
                        log.Info("ungültiges Modus-Argument \"" + sarg + "\" gefunden. Default-Modus manual gesetzt. UI ist aktiv.");
                        break;
                }
            }

            // Lade die zu drucken PDF-Datei(en) als List<String>
            PdfToLoadFullname = null;
            // This needs Modus already set, because the single-file and default-file cases below
            // apply only to the Manual workflow.
            PdfsToLoad = GetArgumentPdfs(e);
            if (PdfsToLoad != null)
            {
                log.Debug(string.Format("{0} PDF Dateien aus Argument übernommen.", PdfsToLoad.Count));
                // The PostScript companion is derived only for exactly one PDF in Manual mode.
                // Example: a PDF under LocalApplicationData\TEMP\x.pdf gives PsFilename
                // ...\TEMP\x.ps and marks the temp PDFs for removal. The prefix check ignores
                // case.
                if (PdfsToLoad.Count == 1 && Modus == Workflow.Manual)
                {
                    PdfToLoadFullname = PdfsToLoad.FirstOrDefault();
                    string tempPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TEMP");
                    log.Debug("PdfToLoad:" + PdfToLoadFullname + " - tempPath:" + tempPath);
                    if (PdfToLoadFullname != null && PdfToLoadFullname.StartsWith(tempPath, StringComparison.OrdinalIgnoreCase))
                    {
                        PsFilename = System.IO.Path.ChangeExtension(PdfToLoadFullname, ".ps");
                        removeTempPdfs = true;
                        log.Debug("PsToLoad:" + PsFilename);
                    }
                }
                else
                {
                    // With several PDFs, or with any mode other than Manual, no PostScript file is
                    // used.
                    PsFilename = null;
                }
            }
            else if (Modus == Workflow.Manual)
            {
                PdfToLoadFullname = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Temp", "eLetterDoc.pdf");
                PsFilename = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Temp", "eLetterDoc.ps");
                PdfsToLoad = new List<string>() { PdfToLoadFullname };
                removeTempPdfs = true;
            }

            // Lade den Farbetyp
            UnlockColor();
            sarg = GetArgumentValue(e, "COLOR");
            if (string.IsNullOrEmpty(sarg))
            {
                Color = Properties.Settings.Default.Color;
                log.Info(string.Format("COLOR-Argument nicht gesetzt. Default {0} ist aktiviert.", Properties.Settings.Default.Color));
            }
            else
            {
                switch (sarg.ToLower())
                {
                    case "false":
                    case "0":
                        Color = false;
                        log.Info("Schwarz/Weiß-Druck ist aktiviert.");
                        LockColor();
                        break;
                    case "true":
                    case "1":
                        Color = true;
                        log.Info("Farb-Druck ist aktiviert.");
                        LockColor();
                        break;
                    default:
                        Color = Properties.Settings.Default.Color;
                        log.Info(string.Format("ungültiges COLOR-Argument \"{0}\" übergeben. Default {1} ist aktiviert.", sarg, Properties.Settings.Default.Color));
                        break;
                }
            }

            // Lade den Duplex-Typ
            UnlockDuplex();
            sarg = GetArgumentValue(e, "DUPLEX");
            if (string.IsNullOrEmpty(sarg))
            {
                Duplex = Properties.Settings.Default.Duplex;
                log.Info(string.Format("DUPLEX-Argument nicht gesetzt. Default {0} ist aktiviert.", Properties.Settings.Default.Duplex));
            }
            else
            {
                switch (sarg.ToLower())
                {
                    case "false":
                    case "0":
                        Duplex = false;
                        log.Info("SIMPLEX ist aktiviert.");
                        LockDuplex();
                        break;
                    case "true":
                    case "1":
                        Duplex = true;
                        log.Info("DUPLEX ist aktiviert.");
                        LockDuplex();
                        break;
                    default:
                        Duplex = Properties.Settings.Default.Duplex;
                        log.Info(string.Format("ungültiges DUPLEX-Argument \"{0}\" übergeben. Default {1} ist aktiviert.", sarg, Properties.Settings.Default.Duplex));
                        break;
                }
            }

            // Hotfolder-Arguments laden
            HotFolderScanDelay = 30;
            HotFolderSendDelay = 1000;

            HotFolderInPath = GetArgumentValue(e, "HFINPATH");
            HotFolderOutPath = GetArgumentValue(e, "HFOUTPATH");
            HotFolderErrorPath = GetArgumentValue(e, "HFERRPATH");
            HotFolderFileMask = GetArgumentValue(e, "HFMASK");
            // The other hotfolder strings may stay null when absent; only the file mask gets a
            // default.
            if (string.IsNullOrEmpty(HotFolderFileMask))
                HotFolderFileMask = "*.pdf";
            HotFolderReportEmail = GetArgumentValue(e, "HFEMAIL");
            int i;
            if (int.TryParse(GetArgumentValue(e, "HFSCANDELAY"), out i)) HotFolderScanDelay = i;
            if (int.TryParse(GetArgumentValue(e, "HFSENDDELAY"), out i)) HotFolderSendDelay = i;
            HotFolderMoveH = 0;
            HotFolderMoveV = 0;
            if (int.TryParse(GetArgumentValue(e, "HFMOVEH"), out i)) HotFolderMoveH = i;
            if (int.TryParse(GetArgumentValue(e, "HFMOVEV"), out i)) HotFolderMoveV = i;
            HotFolderAddressAdjustmentSelected = GetArgumentValue(e, "HFAASELECT");
            HotFolderAddressAdjustmentActive = GetArgumentValue(e, "HFAAACTIVE");
            HotFolderAddressAdjustmentCoverSheet = GetArgumentValue(e, "HFAACOVER");
            HotFolderOverlayFilename = GetArgumentValue(e, "HFHEADFILE");
            HotFolderOverlayPages = GetArgumentValue(e, "HFHEADPAGES");

            // Every call to Read resets the postal service, the option flags and the paper, insert
            // and envelope ids to zero or false, whatever arguments are given.
            PostDienst = 0;
            InfoPost = false;
            IndividualPapier = false;
            Beilage = false;
            IndividualUmschlag = false;
            sarg = GetArgumentValue(e, "PAPIERID");
            PapierId = 0;
            sarg = GetArgumentValue(e, "BEILAGENID");
            BeilagenId = 0;
            sarg = GetArgumentValue(e, "UMSCHLAGID");
            UmschlagId = 0;
        }

        /// <summary>
        /// Returns the text after the first argument that starts with "argName=", compared without
        /// case, and keeps the value's original case. Example: for "modus=Auto" and argName "MODUS"
        /// it returns "Auto". It returns null when e or argName is null or empty, or when no
        /// argument matches.
        /// </summary>
        private String GetArgumentValue(StartupEventArgs e, String argName)
        {
            if (e == null)
            {
                return null;
            }
            if (String.IsNullOrEmpty(argName)) return null;

            foreach (String s in e.Args)
            {
                if (s.ToLower().IndexOf(argName.ToLower() + "=") == 0)
                {
                    return (s.Substring(argName.Length + 1));
                }
            }
            return null;
        }

        /// <summary>
        /// Collects every argument that ends in ".pdf", ignoring case, in command-line order. It
        /// returns null rather than an empty list when there are none, and Read relies on that null
        /// check.
        /// </summary>
        private List<String> GetArgumentPdfs(StartupEventArgs e)
        {
            if (e == null)
            {
                return null;
            }
            List<String> plist = new List<String>();

            foreach (String s in e.Args)
            {
                if (s.ToLower().EndsWith(".pdf", StringComparison.Ordinal))
                {
                    plist.Add(s);
                }
            }
            if (plist.Count == 0) { return null; }
            else { return plist; }
        }

        public void SetModus(Workflow modus)
        {
            Modus = modus;
        }

        /// <summary>
        /// A null value changes nothing. A real value replaces the setting and clears the lock that
        /// an explicit COLOR argument set.
        /// </summary>
        public void SetColor(bool? color)
        {
            if (color == null) return;
            Color = color.Value;
            UnlockColor();
        }

        public void LockColor()
        {
            ColorArgumentLocked = true;
        }

        public void UnlockColor()
        {
            ColorArgumentLocked = false;
        }

        /// <summary>
        /// Same as SetColor: null is ignored, and a real value replaces the setting and removes the
        /// lock that came from the command line.
        /// </summary>
        public void SetDuplex(bool? duplex)
        {
            if (duplex == null) return;
            Duplex = duplex.Value;
            UnlockDuplex();
        }

        public void LockDuplex()
        {
            DuplexArgumentLocked = true;
        }

        public void UnlockDuplex()
        {
            DuplexArgumentLocked = false;
        }
    }
}
