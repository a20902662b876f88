/*
 * Models one outgoing letter taken from a page range of a loaded PDF, together with its
 * attachments, extracted addresses, validation state and the transformed PDF bytes that are
 * finally handed on. PDF bytes are kept per ContentLevel, and every write to a level is copied
 * down to all later levels up to Final. Process steps (move content, overlay, address adjustment)
 * therefore each read one level and write the next. Assigning PostalSender or PostalAddress
 * immediately reruns address cleaning, parsing into Letter fields and validation, and the nested
 * Flag object combines those results with ValidatePdf's findings into IsValid and StatusText.
 * SetLorbeVelEnvironment must supply output settings, areas and countries before extraction,
 * validation or the steps give meaningful results; GetDocumentInfo then packages everything into a
 * ClientOpenApi.DocumentInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using System.Drawing;

using Patagames.Pdf;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;

using CoreServiceNamesLib;
using LorbeVelSharedLib;

using Client.Entities;
using Client.Helpers;

namespace Client.Businesslogic
{
    /// <summary>
    /// Holds all state of one letter; the nested Flag, Option and Ocr objects are created per
    /// instance, and most members change only through this class's own methods.
    /// </summary>
    public class Document
    {
        #region Properties

        public int Id { get; private set; } //Interne ID des Dokuments. Wird über SetId anhand des Index in der Dokumentenliste aktualisiert.

        public string DocumentCorrectionName { get; private set; }

        public Pdf Pdf { get; private set; } //Referenz auf Pdf Objekt, geladene Datei
        /// <summary>
        /// PdfId is 0 and PdfFilename null when the constructor receives no Pdf; both remain set
        /// after Unload drops the Pdf reference.
        /// </summary>
        public int PdfId { get; private set; } //Kopie der Interen ID des PDF Objekts, für Absturzsicherung
        public string PdfFilename { get; private set; } //Kopie des Dateinamens des PDF Objekts

        public int PageFrom { get; private set; } //PdfPage von-Seite, Startseite des Content-Bereichs
        public int PageTo { get; private set; } //PdfPage bis-Seite, Endseite des Content-Bereichs
        /// <summary>
        /// The inclusive page range, e.g. PageFrom 2 and PageTo 4 give 3; UpdatePagesCount adds one
        /// page for a cover sheet and a second one in duplex.
        /// </summary>
        public int PagesCount { get; private set; }
        /// <summary>
        /// PagesCountAll and SheetCountAll stay -1 until ValidatePdf sums document and attachment
        /// pages, so a negative value means no validation has counted them yet.
        /// </summary>
        public int PagesCountAll { get; private set; }
        public int SheetCountAll { get; private set; }

        /// <summary>
        /// Assigned only by SetStatusText, which the Flag setters call after changing
        /// validity-related flags.
        /// </summary>
        public string StatusText { get; private set; }

        /// <summary>
        /// The setter trims the value and reruns ValidateSender only when the trimmed text differs
        /// from the stored one; assigning the same sender again leaves existing sender messages and
        /// highlights untouched.
        /// </summary>
        public string PostalSender
        {
            get
            {
                return _PostalSender;
            }
            private set
            {
                if (_PostalSender != value.Trim())
                {
                    _PostalSender = value.Trim();
                    ValidateSender();
                }
            }
        }

        /// <summary>
        /// The getter returns the cleaned address (with a leading sender line removed), while the
        /// change check compares against the raw trimmed input kept in _PostalAddressValue, so
        /// re-assigning identical raw text skips parsing even though the visible value differs.
        /// </summary>
        public string PostalAddress
        {
            get
            {
                return _PostalAddress;
            }
            private set
            {
                if (_PostalAddressValue != value.Trim())
                {
                    _PostalAddressValue = value.Trim();
                    // SetAddress must run first because it fills AddressLines for ParseAddress,
                    // and ParseAddress must set AddressIsParsed before ValidateRecipient reads it.
                    // SetAddress may also assign PostalSender, which runs sender validation in the
                    // middle of this sequence.
                    _PostalAddress = SetAddress(_PostalAddressValue);
                    ParseAddress();
                    ValidateRecipient();
                }
            }
        }

        /// <summary>
        /// Filled by ParseAddress from the matched country entry, or set to DEUTSCHLAND when only a
        /// German zip/city line was recognised; it is cleared at the start of every parse.
        /// </summary>
        public string CountryName { get; set; }
        public string CountryIso2 { get; private set; }

        /// <summary>
        /// Changed through SetBzl; a value starting with "einschreiben" (case-insensitive) switches
        /// blocked-area validation from the Default groups to the BZL.DE or BZL.XQ groups.
        /// </summary>
        public string Bzl { get; private set; }

        /// <summary>
        /// Set through SetPza; the four values are only added to the document options when PzaId is
        /// not blank.
        /// </summary>
        public string PzaId { get; private set; }
        public string PzaAz { get; private set; }
        public string PzaSender { get; private set; }
        public string PzaOptions { get; private set; }

        /// <summary>
        /// Null disables OCR: ExtractAddress and GetOcrImages both check it before rendering or
        /// recognising anything.
        /// </summary>
        public OcrHelper ocrHelper { get; private set; }

        public ClientOpenApi.LetterClassic Letter { get; set; }

        public List<Attachment> Attachments { get; set; }
        /// <summary>
        /// Highest attachment id handed out; AddAttachment increments it, and RemoveAttachment
        /// renumbers the remaining attachments 1..n and sets it to their count.
        /// </summary>
        private int AttachmentMaxId { get; set; }

        public IReadOnlyCollection<ContentArea> ContentAreas
        {
            get
            {
                return _ContentAreas;
            }
        }

        /// <summary>
        /// Caches the rendered first page and the OCR text per area box, so repeated ExtractAddress
        /// calls do not render and recognise again; Reset clears both, DropResult only the texts.
        /// </summary>
        public Ocr OcrCache = new Ocr();
        public class Ocr
        {
            /// <summary>
            /// Rendered once by GetOcrImages and reused for every later crop until Reset; it is not
            /// tied to a content level, so different content is only rendered anew after a Reset.
            /// </summary>
            public Bitmap PageImage = null;

            public void Reset()
            {
                this.PageImage = null;

                this.Sender = new Dictionary<string, string>();
                this.Recipient = new Dictionary<string, string>();
            }

            /// <summary>
            /// Keeps PageImage, so OCR can run again for new area boxes without rendering the page
            /// again.
            /// </summary>
            public void DropResult()
            {
                this.Sender = new Dictionary<string, string>();
                this.Recipient = new Dictionary<string, string>();
            }

            /// <summary>
            /// Returns an empty string when the area is null or nothing was stored for its box;
            /// DoOcr treats a blank result as "still needs OCR".
            /// </summary>
            public string GetSender(ContentArea area)
            {
                if (area != null)
                {
                    string id = GetAreaId(area);
                    if (this.Sender.ContainsKey(id))
                    {
                        return this.Sender[id];
                    }
                }

                return "";
            }

            public string GetRecipient(ContentArea area)
            {
                if (area != null)
                {
                    string id = GetAreaId(area);
                    if (this.Recipient.ContainsKey(id))
                    {
                        return this.Recipient[id];
                    }
                }

                return "";
            }

            /// <summary>
            /// Adds or overwrites the text for the area's box; a null area is ignored, so results
            /// for a missing area are never cached.
            /// </summary>
            public void UpdateSender(ContentArea area, string sender)
            {
                if (area != null)
                {
                    string id = GetAreaId(area);
                    if (this.Sender.ContainsKey(id))
                    {
                        this.Sender[id] = sender;
                    }
                    else
                    {
                        this.Sender.Add(id, sender);
                    }
                }
            }

            public void UpdateRecipient(ContentArea area, string recipient)
            {
                if (area != null)
                {
                    string id = GetAreaId(area);
                    if (this.Recipient.ContainsKey(id))
                    {
                        this.Recipient[id] = recipient;
                    }
                    else
                    {
                        this.Recipient.Add(id, recipient);
                    }
                }
            }

            /// <summary>
            /// The key depends on the box only, e.g. Left 60, Top 700, Right 300, Bottom 650 gives
            /// "l60t700r300b650"; areas with identical boxes share one entry regardless of name or
            /// group, and a box that moved no longer finds its old text.
            /// </summary>
            private string GetAreaId(ContentArea area)
            {
                if (area == null)
                {
                    return "";
                }

                return String.Format("l{0}t{1}r{2}b{3}", area.Left, area.Top, area.Right, area.Bottom);
            }

            /// <summary>
            /// Keyed by GetAreaId; the values are the OCR strings with "\n" line breaks as returned
            /// by the helper.
            /// </summary>
            public Dictionary<string, string> Sender = new Dictionary<string, string>();
            public Dictionary<string, string> Recipient = new Dictionary<string, string>();
        }

        /// <summary>
        /// Tunable values for extraction, PDF validation and address placement; Reset restores the
        /// same values the field initialisers set.
        /// </summary>
        public class Option
        {
            public void Reset()
            {
                // Text and OCR extraction read PdfContent at this level; after Reset it is
                // Original, the unmodified input.
                this.ExtractAddressContentLevel = ContentLevel.Original;

                // ValidatePdf loads this level (Final after Reset) for the protection, page-format
                // and blocked-area checks.
                this.ValidatePdfContentLevel = ContentLevel.Final;
                // Pages are rendered at the A4 layout size times this factor, and blocked-area
                // coordinates are multiplied by the same factor to find the pixel box to scan.
                this.ValidatePdfImageScaleFactor = 3.0f;
                // A pixel counts as content only when its alpha is at least this value and at
                // least one colour channel lies below the colour limit; e.g. (A 255, R 250, G 250,
                // B 240) counts because blue is under 245, while pure white or an almost
                // transparent pixel does not.
                this.ValidatePdfAlphaValueLimit = 10;
                this.ValidatePdfColorValueLimit = 245;

                this.MoveContentHorizontalStep = 1;
                this.MoveContentVerticalStep = 1;
                this.MoveContentHorizontalLimit = 15;
                this.MoveContentVerticalLimit = 15;

                this.AddressAdjustmentTargetArea = new Area { Left = 20f, Top = 45f, Width = 88f, Height = 45f };
                this.AddressAdjustmentSenderPrintArea = new Area { Left = 23f, Top = 45f, Width = 88f, Height = 5.5f };
                this.AddressAdjustmentRecipientPrintArea = new Area { Left = 23f, Top = 68f, Width = 88f, Height = 22f };
                this.PagesLimit = new Dictionary<bool, int>() { { true, 94 }, { false, 94 } };
            }

            public ContentLevel ExtractAddressContentLevel;

            public ContentLevel ValidatePdfContentLevel = ContentLevel.Final;
            public float ValidatePdfImageScaleFactor = 3.0f;
            public int ValidatePdfAlphaValueLimit = 10;
            public int ValidatePdfColorValueLimit = 245;

            public int MoveContentHorizontalStep = 1;
            public int MoveContentVerticalStep = 1;
            public int MoveContentHorizontalLimit = 15;
            public int MoveContentVerticalLimit = 15;

            public Area AddressAdjustmentTargetArea = new Area { Left = 20f, Top = 45f, Width = 88f, Height = 45f };
            public Area AddressAdjustmentSenderPrintArea = new Area { Left = 23f, Top = 45f, Width = 88f, Height = 5.5f };
            public Area AddressAdjustmentRecipientPrintArea = new Area { Left = 23f, Top = 68f, Width = 88f, Height = 22f };

            /// <summary>
            /// ValidatePdf compares the rounded page total against the entry for Letter.Duplex;
            /// SetLorbeVelEnvironment resets both entries to 94 and may override them from output
            /// settings.
            /// </summary>
            public Dictionary<bool, int> PagesLimit = new Dictionary<bool, int>() { { true, 94 }, { false, 94 } }; //key: duplex
        } //class Option
        public Option Options = new Option();

        /// <summary>
        /// Keeps processing and validity state. The partial flags combine into IsValid only when
        /// both sides are known: the address side (sender and recipient) and the PDF side. Most
        /// setters end with SetStatusText, while pure bookkeeping flags such as RequiresProcessing
        /// leave the status alone.
        /// </summary>
        public class Flag
        {
            #region Members

            private Document Document;

            #endregion

            #region Properties

            public bool IsSent { get; private set; } //true, wenn das Dokument schon übertragen wurde
            public bool IsValid { get; private set; } //Zustellung möglich
            public bool RequiresProcessing { get; private set; } //true, wenn die Prozessschritte (DocumentProcess) erneut ausgeführt werden müssen.

            public bool AddressIsParsed { get; private set; } //true, wenn Address-Attribute gefüllt sind.
            public bool AddressIsValid { get; private set; } //Adresse, PLZ gültig und im Inland, kein Briefgeheimnis, vollständige Anschrift, amtl. Name, Titel, ...
            public bool RecipientIsValid { get; private set; } //Empfangeradresse gültig
            public bool SenderIsValid { get; private set; } //Absender gültig

            /// <summary>
            /// Starts true so a fresh document is extracted once; DoMoveContent raises it again
            /// because moved content changes what lies inside the address areas.
            /// </summary>
            public bool RequiresAddressExtraction { get; private set; } = true; //true, wenn die Anschriften aus dem Dokument extrahiert werden müssen

            /// <summary>
            /// Starts true; DoMoveContent and a successful DoAddressAdjustment raise it again, and
            /// ValidatePdf clears it on every exit path.
            /// </summary>
            public bool RequiresPdfValidation { get; private set; } = true; //true, wenn die PDF Datei in diesem Zustand validiert werden muss

            public bool PdfIsValid { get; private set; } //PdfData ist gültig: kein Kennwortschutz, A4-Hochformat, Größe/Seitenlimit eingehalten, Sperrflächen frei. Versand und Email möglich
            public bool FaxIsValid { get; private set; } //PdfData ist gültig für Fax  (mind. ContentAreaTypes.HighlightDocument)

            public int ContentMovedHorizontal { get; private set; } //Horizontale Verschiebung vom Inhalt
            public int ContentMovedVertical { get; private set; } //Vertikale Verschiebung vom Inhalt
            public bool ContentIsMoved { get; private set; } //true, wenn Inhalt verschoben wurde

            public bool AddressOptimizationActive { get; private set; } //Die optimale Ausrichtung muss berechnet werden.
            public string AddressOptimizationSelected { get; private set; } //Name der gewählten Adresskorrektur-Einstellung

            public bool AddressIsOptimized { get; private set; } //true, wenn die Anschriften beim Inhalt plaziert wurden.
            public bool CoverSheetIsAdded { get; private set; } //true, wenn die PdfData um ein Deckblatt für die Anschriften ergänzt wurde.
            public bool TargetAreaIsMasked { get; private set; } //true, wenn der Bereich hinter der Anschrift als weißer Rechteck überdeckt wurde.
            public bool SenderIsReplaced { get; private set; } //Absender wurde abweichen vom Dokument gesetzt, wenn AddressIsOptimized.

            public bool AttachmentsAreOptimized { get; private set; } //true, wenn die Anhänge optimiert wurden

            #endregion

            #region Constructor

            public Flag(Document document)
            {
                this.Document = document;
            }

            #endregion

            #region Methods

            /// <summary>
            /// Back to the initial state: everything false, zero or null except the two "requires"
            /// flags, which are true so extraction and PDF validation run again.
            /// </summary>
            public void Reset()
            {
                this.IsSent = false;
                this.IsValid = false;
                this.RequiresProcessing = false;
                this.RequiresAddressExtraction = true;
                this.AddressIsParsed = false;
                this.AddressIsValid = false;
                this.RecipientIsValid = false;
                this.SenderIsValid = false;
                this.RequiresPdfValidation = true;
                this.PdfIsValid = false;
                this.FaxIsValid = false;
                this.ContentMovedHorizontal = 0;
                this.ContentMovedVertical = 0;
                this.ContentIsMoved = false;

                this.AddressOptimizationActive = false;
                this.AddressOptimizationSelected = null;

                this.AddressIsOptimized = false;
                this.CoverSheetIsAdded = false;
                this.TargetAreaIsMasked = false;
                this.SenderIsReplaced = false;

                this.AttachmentsAreOptimized = false;

                this.Document.SetStatusText();
            }

            /// <summary>
            /// Sent status takes precedence in SetStatusText over every other flag.
            /// </summary>
            public void SetIsSent()
            {
                this.IsSent = true;
                this.Document.SetStatusText();
            }

            public void SetIsNotSent()
            {
                this.IsSent = false;
                this.Document.SetStatusText();
            }

            public void SetIsValid()
            {
                this.IsValid = true;
                this.Document.SetStatusText();
            }

            public void SetIsNotValid()
            {
                this.IsValid = false;
                this.Document.SetStatusText();
            }

            /// <summary>
            /// Bookkeeping flags like this one do not call SetStatusText, because SetStatusText
            /// never reads them.
            /// </summary>
            public void SetRequiresProcessing()
            {
                this.RequiresProcessing = true;
            }

            public void SetProcessingDone()
            {
                this.RequiresProcessing = false;
            }

            public void SetRequiresAddressExtraction()
            {
                this.RequiresAddressExtraction = true;
            }

            public void SetAddressExtractionDone()
            {
                this.RequiresAddressExtraction = false;
            }

            public void SetAddressIsParsed()
            {
                this.AddressIsParsed = true;
            }

            /// <summary>
            /// Sender validity is left alone because ValidateSender maintains it separately; only
            /// the parse-dependent flags and IsValid are cleared.
            /// </summary>
            public void SetAddressNotParsed()
            {
                this.AddressIsParsed = false;
                this.AddressIsValid = false;
                this.RecipientIsValid = false;
                this.IsValid = false;
                this.Document.SetStatusText();
            }

            /// <summary>
            /// Marks the whole address side valid at once; IsValid follows only if the PDF side was
            /// already validated.
            /// </summary>
            public void SetAddressIsValid()
            {
                this.AddressIsValid = true;
                this.RecipientIsValid = true;
                this.SenderIsValid = true;

                if (this.PdfIsValid)
                {
                    this.IsValid = true;
                }
                this.Document.SetStatusText();
            }

            public void SetAddressIsNotValid()
            {
                this.AddressIsValid = false;
                this.RecipientIsValid = false;
                this.SenderIsValid = false;
                this.IsValid = false;
                this.Document.SetStatusText();
            }

            /// <summary>
            /// Completes AddressIsValid only when the sender is already valid; e.g. a recipient
            /// validated first while SenderIsValid is false only sets RecipientIsValid, and the
            /// later SetSenderIsValid call sets AddressIsValid and possibly IsValid. The status is
            /// refreshed only in that completing branch.
            /// </summary>
            public void SetRecipientIsValid()
            {
                this.RecipientIsValid = true;
                if (this.SenderIsValid)
                {
                    this.AddressIsValid = true;
                    if (this.PdfIsValid)
                    {
                        this.IsValid = true;
                    }
                    this.Document.SetStatusText();
                }
            }

            public void SetRecipientIsNotValid()
            {
                this.RecipientIsValid = false;
                this.AddressIsValid = false;
                this.IsValid = false;
                this.Document.SetStatusText();
            }

            /// <summary>
            /// Mirror of SetRecipientIsValid: AddressIsValid and IsValid can only rise when the
            /// recipient, and for IsValid also the PDF, are already valid.
            /// </summary>
            public void SetSenderIsValid()
            {
                this.SenderIsValid = true;
                if (this.RecipientIsValid)
                {
                    this.AddressIsValid = true;
                    if (this.PdfIsValid)
                    {
                        this.IsValid = true;
                    }
                    this.Document.SetStatusText();
                }
            }

            public void SetSenderIsNotValid()
            {
                this.SenderIsValid = false;
                this.AddressIsValid = false;
                this.IsValid = false;
                this.Document.SetStatusText();
            }

            public void SetRequiresPdfValidation()
            {
                this.RequiresPdfValidation = true;
            }

            public void SetPdfValidationDone()
            {
                this.RequiresPdfValidation = false;
            }

            /// <summary>
            /// Counterpart on the PDF side: IsValid becomes true only if AddressIsValid is already
            /// set.
            /// </summary>
            public void SetPdfIsValid()
            {
                this.PdfIsValid = true;
                if (this.AddressIsValid)
                {
                    this.IsValid = true;
                }
                this.Document.SetStatusText();
            }

            /// <summary>
            /// Any PDF failure also clears IsValid, since IsValid needs both sides.
            /// </summary>
            public void SetPdfIsNotValid()
            {
                this.PdfIsValid = false;
                this.IsValid = false;
                this.Document.SetStatusText();
            }

            public void SetFaxIsValid()
            {
                this.FaxIsValid = true;
                this.Document.SetStatusText();
            }

            public void SetFaxIsNotValid()
            {
                this.FaxIsValid = false;
                this.Document.SetStatusText();
            }

            /// <summary>
            /// ContentIsMoved is only raised here, never lowered, so passing 0 and 0 keeps an
            /// earlier true value; DoMoveContent therefore calls SetContentIsNotMoved before
            /// running a move.
            /// </summary>
            public void SetContentMoved(int horizontal, int vertical)
            {
                this.ContentMovedHorizontal = horizontal;
                this.ContentMovedVertical = vertical;

                if (horizontal != 0 || vertical != 0)
                {
                    this.ContentIsMoved = true;
                }
            }

            public void SetContentIsNotMoved()
            {
                this.ContentMovedHorizontal = 0;
                this.ContentMovedVertical = 0;
                this.ContentIsMoved = false;
            }

            public void SetAddressOptimizationActive()
            {
                this.AddressOptimizationActive = true;
            }

            public void SetAddressOptimizationInactive()
            {
                this.AddressOptimizationActive = false;
            }

            public void SetAddressOptimizationSelected(string value)
            {
                this.AddressOptimizationSelected = value;
            }

            public void ClearAddressOptimizationSelected()
            {
                this.AddressOptimizationSelected = null;
            }

            /// <summary>
            /// The cover-sheet flag must be stored before UpdatePagesCount, which reads it to add
            /// the extra page or pages.
            /// </summary>
            public void SetAddressIsOptimized(bool coverSheetIsAdded, bool targetAreaIsMasked)
            {
                this.AddressIsOptimized = true;
                this.CoverSheetIsAdded = coverSheetIsAdded;
                this.TargetAreaIsMasked = targetAreaIsMasked;

                this.Document.UpdatePagesCount();
                this.Document.SetStatusText();
            }

            /// <summary>
            /// Also recomputes PagesCount, dropping any cover-sheet pages counted before.
            /// </summary>
            public void SetAddressIsNotOptimized()
            {
                this.AddressIsOptimized = false;
                this.CoverSheetIsAdded = false;
                this.TargetAreaIsMasked = false;

                this.Document.UpdatePagesCount();
                this.Document.SetStatusText();
            }

            public void SetSenderIsReplaced()
            {
                this.SenderIsReplaced = true;
            }

            public void SetSenderIsNotReplaced()
            {
                this.SenderIsReplaced = false;
            }

            public void SetAttachmentsAreOptimized()
            {
                this.AttachmentsAreOptimized = true;
                this.Document.SetStatusText();
            }

            public void SetAttachmentsAreNotOptimized()
            {
                this.AttachmentsAreOptimized = false;
                this.Document.SetStatusText();
            }

            #endregion
        } //class Flag
        public Flag Flags;

        /// <summary>
        /// One configured transformation. The constructor looks up Order, Source and Destination in
        /// the static step tables, which contain only MoveContent, Overlay and AddressAdjustment;
        /// AddOrUpdateProcessStep rejects None before constructing.
        /// </summary>
        public class ProcessStep
        {
            public int Order { get; private set; }
            public ProcessStepId Id;
            public ContentLevel Source;
            public ContentLevel Destination;
            public object Parameters;

            public ProcessStep(ProcessStepId id, object parameters)
            {
                this.Id = id;
                this.Order = ProcessStepOrder[id];
                this.Source = ProcessStepSource[id];
                this.Destination = ProcessStepDestination[id];
                this.Parameters = parameters;
            }
        }

        /// <summary>
        /// SourceIsChanged makes DoProcessStep store the result and continue with later steps even
        /// when this step changed nothing itself; non-null Parameters replace the step's stored
        /// parameters for this run only.
        /// </summary>
        public class ProcessStepOptions
        {
            public bool SourceIsChanged;
            public object Parameters;

            public ProcessStepOptions(bool sourceIsChanged, object parameters)
            {
                this.SourceIsChanged = sourceIsChanged;
                this.Parameters = parameters;
            }
        }

        /// <summary>
        /// The offsets are the values recorded in Flags and later converted with MmToPoints during
        /// extraction; the vertical value is negated when handed to PdfHelper.MovePages. Pages and
        /// AllPages are passed through unchanged.
        /// </summary>
        public class MoveContentParameters
        {
            public int HorizontalOffset;
            public int VertialOffset;
            public List<int> Pages;
            public bool AllPages;
        }

        /// <summary>
        /// Named address placement setting: CoverSheet adds blank pages, OverwriteSender with a
        /// non-blank Sender replaces PostalSender, and the two output areas give the boxes painted
        /// white before new text is printed.
        /// </summary>
        public class AddressAdjustmentSettings
        {
            public string Name { get; set; }
            public bool CoverSheet { get; set; }
            public bool OverwriteSender { get; set; }
            public string Sender { get; set; } = "";
            public ClientOpenApi.OutputArea outputArea_sender { get; set; }
            public ClientOpenApi.OutputArea outputArea_recipient { get; set; }
        }

        /// <summary>
        /// Per-run parameters of the AddressAdjustment step; ForceAddressAdjustment skips the
        /// OptimizeAddressPossible check, and ForceCoverSheet adds a cover sheet even when the
        /// settings do not ask for one.
        /// </summary>
        public class AddressAdjustmentParameters
        {
            public AddressAdjustmentSettings Settings;
            public bool ForceAddressAdjustment;
            public bool ForceCoverSheet;
            public Area TargetArea;
            public bool MaskTargetArea;
            public Area PrintSenderArea;
            public Area PrintRecipientArea;
        }

        /// <summary>
        /// A null OverlayContent makes the Overlay step pass its source through unchanged.
        /// </summary>
        public class OverlayParameters
        {
            public byte[] OverlayContent;
            public bool AllPages;
        }

        /// <summary>
        /// The source tag lets each stage (parsing, recipient, sender, PDF, custom) remove only its
        /// own messages before adding new ones.
        /// </summary>
        public class ErrorMessage
        {
            public ErrorSources ErrorSource;
            public string Message { get; set; }
            public ErrorMessage(ErrorSources source, string message)
            {
                this.ErrorSource = source;
                this.Message = message;
            }
        }

        /// <summary>
        /// A box on a page in PDF points with the origin at the bottom edge, so Top is greater than
        /// Bottom; Page is zero-based. Id separates highlights of different attachments that share
        /// name, page and type.
        /// </summary>
        public class ContentArea
        {
            public string Group;
            public string Name;
            public int Page;
            public ContentAreaType Type;

            public float Left;
            public float Top;
            public float Right;
            public float Bottom;

            public Color Color;

            public int Id;

            public ContentArea(string group, string name, int page, ContentAreaType type, float left, float top, float right, float bottom, Color color, int id = 0)
            {
                this.Group = group;
                this.Name = name;
                this.Page = page;
                this.Type = type;
                this.Left = left;
                this.Top = top;
                this.Right = right;
                this.Bottom = bottom;
                this.Color = color;

                this.Id = id;
            }

        } //class ContentArea
        private List<ContentArea> _ContentAreas { get; set; } = new List<ContentArea>();

        #endregion

        #region CONSTANT

        /// <summary>
        /// Letters treated as capitals by CheckWordsOk; lower-case letters, digits and ß count as
        /// non-capitals.
        /// </summary>
        private const string _capitals = "ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÜ";
        private const string _numbers = "1234567890";

        /// <summary>
        /// Keys that GetOcrImages writes and the OCR helper's result is read with, so sender and
        /// recipient texts can be told apart.
        /// </summary>
        private const string _ocrSenderId = "sender";
        private const string _ocrRecipientId = "recipient";

        /// <summary>
        /// Used to flip between top-down millimetre coordinates and bottom-up PDF points.
        /// </summary>
        private const float PageHeightPoints = 842f; //297mm

        #endregion

        #region Members

        /// <summary>
        /// One byte array per content level; SetPdfContent copies a written array down to every
        /// later level, so Final holds the most recently written stage.
        /// </summary>
        private Dictionary<ContentLevel, byte[]> PdfContent = new Dictionary<ContentLevel, byte[]>
        {
            { ContentLevel.Original, null },
            { ContentLevel.ContentMoved, null },
            { ContentLevel.AddedOverlay, null },
            { ContentLevel.AddressAdjusted, null },
            { ContentLevel.AddressAdjustedSender, null },
            { ContentLevel.Final, null }
        };
        /// <summary>
        /// Successor of each level; Final has no entry, which is where SetPdfContent's cascade
        /// ends.
        /// </summary>
        private readonly Dictionary<ContentLevel, ContentLevel> NextContentLevel = new Dictionary<ContentLevel, ContentLevel>
        {
            { ContentLevel.Original, ContentLevel.ContentMoved },
            { ContentLevel.ContentMoved, ContentLevel.AddedOverlay },
            { ContentLevel.AddedOverlay, ContentLevel.AddressAdjusted },
            { ContentLevel.AddressAdjusted, ContentLevel.AddressAdjustedSender },
            { ContentLevel.AddressAdjustedSender, ContentLevel.Final }
        };
        /// <summary>
        /// At most one step per ProcessStepId, kept so by AddOrUpdateProcessStep; execution order
        /// comes from each step's Order, not from list position.
        /// </summary>
        public List<ProcessStep> ProcessSteps = new List<ProcessStep>();

        private string _PostalSender;
        private string _PostalAddress;
        private string _PostalAddressValue;
        /// <summary>
        /// Cleaned address lines without a leading sender line, filled by SetAddress and read by
        /// parsing, garble detection and RebuildAdressLines.
        /// </summary>
        private string[] AddressLines;

        public Area MaskImageArea = new Area { Left = 21f, Top = 45f, Width = 88f, Height = 50f };
        public Area SenderPrintArea = new Area { Left = 23f, Top = 45f, Width = 88f, Height = 5.5f };
        public Area RecipientPrintArea = new Area { Left = 23f, Top = 68f, Width = 88f, Height = 22f};

        public List<ErrorMessage> ErrorMessages;

        /// <summary>
        /// Country list whose names are compared with the upper-cased last address line;
        /// SetLorbeVelEnvironment and ParseAddress replace null with an empty list.
        /// </summary>
        private List<ClientOpenApi.CountryInfo> Countries = new List<ClientOpenApi.CountryInfo>();

        private ClientOpenApi.UserInfo CurrentUserInfo;
        private string OutputName;
        private ClientOpenApi.OutputInfo OutputInfo;
        /// <summary>
        /// Name of the blocked area whose violation permits address optimisation, read from the
        /// output setting AREA.Optimize.Name; while null, sender validation is skipped and
        /// OptimizeAddressPossible returns false unless optimisation is already active.
        /// </summary>
        private string OptimizeAddressAreaSettingValue;
        private ClientOpenApi.DocumentPredictedPricesWithTax Prices;

        private log4net.ILog log;

        #endregion

        #region Constructor

        /// <summary>
        /// Captures the page range of the source Pdf, e.g. pages 3 to 5 give PagesCount 3. Totals
        /// stay -1 until validation, and PdfId and PdfFilename are copied so they remain available
        /// after Unload drops the Pdf reference.
        /// </summary>
        public Document(int id, Pdf pdf, int pageFrom, int pageTo)
        {
            log = log4net.LogManager.GetLogger(typeof(Document));

            Id = id;

            Pdf = pdf;
            if (pdf == null)
            {
                PdfId = 0;
                PdfFilename = null;
            }
            else
            {
                PdfId = pdf.Id;
                PdfFilename = pdf.Filename;
            }

            PageFrom = pageFrom;
            PageTo = pageTo;
            PagesCount = PageTo - PageFrom + 1;

            PagesCountAll = -1;
            SheetCountAll = -1;

            Bzl = null;

            PzaId = null;
            PzaAz = null;
            PzaSender = null;
            PzaOptions = null;

            Letter = new ClientOpenApi.LetterClassic();

            Attachments = new List<Attachment>();

            ErrorMessages = new List<ErrorMessage>();
            _ContentAreas = new List<ContentArea>();

            this.Flags = new Flag(this);
            this.Options = new Option();

            log.Debug(String.Format("Dokument {0}, PDF {1}, Datei \"{2}\", Seite {3} bis {4} erstellt.", id, PdfId, PdfFilename, pageFrom, pageTo));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Drops every large reference (PDF bytes, letter, attachments, caches, prices) and returns
        /// steps, flags and options to their defaults; afterwards Letter and Attachments are null
        /// while Id, PdfId and PdfFilename remain.
        /// </summary>
        public void Unload()
        {
            this.Pdf = null;

            this.UnloadPdfContent();

            this.AddressLines = null;

            this.Letter.PdfContent = null;
            this.Letter = null;

            foreach(Entities.Attachment attachment in this.Attachments)
            {
                attachment.PdfContent = null;
            }
            this.Attachments = null;

            this.ErrorMessages.Clear();

            this._ContentAreas.Clear();

            this.CurrentUserInfo = null;

            this.Countries = null;

            this.Prices = null;

            this.ProcessSteps.Clear();

            this.Flags.Reset();

            this.Options.Reset();

            this.OcrCache.Reset();
        }

        public void UnloadPdfContent()
        {
            this.PdfContent[ContentLevel.Original] = null;
            this.PdfContent[ContentLevel.ContentMoved] = null;
            this.PdfContent[ContentLevel.AddedOverlay] = null;
            this.PdfContent[ContentLevel.AddressAdjusted] = null;
            this.PdfContent[ContentLevel.AddressAdjustedSender] = null;
            this.PdfContent[ContentLevel.Final] = null;
        }

        /// <summary>
        /// Copies the Original bytes into every later level, discarding all process-step results;
        /// with no Original content SetPdfContent returns false and the levels stay as they were.
        /// </summary>
        public void ResetPdfContent()
        {
            this.SetPdfContent(this.PdfContent[ContentLevel.Original], this.NextContentLevel[ContentLevel.Original]);
        }

        public byte[] GetPdfContent(ContentLevel level)
        {
            return this.PdfContent[level];
        }

        /// <summary>
        /// Writes the level and, recursively, every later one; e.g. writing AddedOverlay also sets
        /// AddressAdjusted, AddressAdjustedSender and Final to the same array and returns true. A
        /// step writing its destination thus makes its result the current Final until a later step
        /// overwrites it. Null content returns false without changing anything.
        /// </summary>
        public bool SetPdfContent(byte[] content, ContentLevel level)
        {
            if (content == null)
            {
                return false;
            }

            this.PdfContent[level] = content;

            switch (level)
            {
                case ContentLevel.Original:
                case ContentLevel.ContentMoved:
                case ContentLevel.AddedOverlay:
                case ContentLevel.AddressAdjusted:
                case ContentLevel.AddressAdjustedSender:
                    return this.SetPdfContent(content, this.NextContentLevel[level]);
                case ContentLevel.Final:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Adds the step, or replaces only the parameters of an existing one while Order, Source
        /// and Destination stay from the tables; nothing is executed here. None or null parameters
        /// return false.
        /// </summary>
        public bool AddOrUpdateProcessStep(ProcessStepId processStepId, object parameters)
        {
            if (processStepId == ProcessStepId.None)
            {
                return false;
            }

            if (parameters == null)
            {
                return false;
            }

            ProcessStep processStep = this.ProcessSteps.Where(p => p.Id == processStepId).FirstOrDefault();
            if (processStep == null)
            {
                this.ProcessSteps.Add(new ProcessStep(processStepId, parameters));
            }
            else
            {
                processStep.Parameters = parameters;
            }

            return true;
        } //public bool AddOrUpdateProcessStep(ProcessStepId processStepId, object parameters)

        /// <summary>
        /// Returns false when no step with this id exists; content levels already written are not
        /// rolled back.
        /// </summary>
        public bool RemoveProcessStep(ProcessStepId processStepId)
        {
            ProcessStep processStep = this.ProcessSteps.Where(p => p.Id == processStepId).FirstOrDefault();
            if (processStep == null)
            {
                return false;
            }

            this.ProcessSteps.Remove(processStep);
            return true;
        } //public bool RemoveProcessStep(ProcessStepId processStepId)

        /// <summary>
        /// Returns the document to its unprocessed state. Without a loaded Pdf the content and OCR
        /// cache are dropped, otherwise all levels are restored from Original. Clearing the
        /// environment also removes every content area and the OCR helper, so
        /// SetLorbeVelEnvironment must be called again before extraction or validation can find any
        /// area.
        /// </summary>
        public void Reset()
        {
            if (this.Pdf == null)
            {
                this.UnloadPdfContent();
                this.OcrCache.Reset();
            }
            else
            {
                this.ResetPdfContent();
            }
            this.ErrorMessages.Clear();
            this.RemoveContentArea(a => a.Type == ContentAreaType.HighlightDocument);
            this.RemoveContentArea(a => a.Type == ContentAreaType.HighlightAttachment);

            this.SetLorbeVelEnvironment(null, null, null, null, null);

            this.Bzl = null;

            this.ResetAttachments();

            this.ClearDocumentPredictedPrices();

            this.ProcessSteps.Clear();
            this.Flags.Reset();

            this.Options.Reset();
            // Checked after Options.Reset, so it compares against the level that Reset just set.
            if (this.Options.ExtractAddressContentLevel != ContentLevel.Original)
            {
                this.OcrCache.Reset();
            }
        }

        /// <summary>
        /// Aktualisiert die Id im Falle von Veränderung der Indices in der globalen Dokumentenliste.
        /// </summary>
        /// <param name="id"></param>
        public void SetId(int id)
        {
            this.Id = id;
        }

        #endregion

        /// <summary>
        /// Installs the output-specific context. Page limits are reset to 94 and then overridden: a
        /// valid LIMIT.Document.Sheets value n gives 2n pages duplex and n simplex, e.g. 10 sheets
        /// allow 20 and 10 pages; otherwise LIMIT.Document.Pages applies to both modes. All content
        /// areas are replaced by those built from outputAreas, so a null dictionary leaves no
        /// extract or validation areas.
        /// </summary>
        public void SetLorbeVelEnvironment(ClientOpenApi.UserInfo userInfo, ClientOpenApi.OutputInfo outputInfo, Dictionary<string, List<ClientOpenApi.OutputArea>> outputAreas, List<ClientOpenApi.CountryInfo> countries, OcrHelper ocrHelper)
        {
            CurrentUserInfo = userInfo;

            OutputInfo = outputInfo;
            OptimizeAddressAreaSettingValue = null;
            this.Options.PagesLimit = new Dictionary<bool, int>() { { true, 94 }, { false, 94 } };
            if (outputInfo != null)
            {
                OutputName = outputInfo.Name;

                if (OutputInfo.GlobalSettings != null)
                {
                    ClientOpenApi.OutputGlobalSetting setting = OutputInfo.GlobalSettings.Where(g => g.Name == "AREA.Optimize.Name").FirstOrDefault();
                    if (setting != null)
                    {
                        OptimizeAddressAreaSettingValue = setting.Value;
                    }

                    // 0 is the default and means "absent or out of range", so only values 1 to 94
                    // override the limit.
                    int limitSheets = GetLimitedOutputSettingInt(outputInfo, "LIMIT.Document.Sheets", 1, 94, 0);
                    if (limitSheets != 0)
                    {
                        this.Options.PagesLimit[true] = limitSheets * 2;
                        this.Options.PagesLimit[false] = limitSheets;
                    }
                    else
                    {
                        int limitPages = GetLimitedOutputSettingInt(outputInfo, "LIMIT.Document.Pages", 1, 94, 0);
                        if (limitPages != 0)
                        {
                            this.Options.PagesLimit[true] = limitPages;
                            this.Options.PagesLimit[false] = limitPages;
                        }
                    }
                }
            }

            this.Countries = countries;
            if (this.Countries == null)
            {
                this.Countries = new List<ClientOpenApi.CountryInfo>();
            }

            _ContentAreas.Clear();
            if (outputAreas != null)
            {
                AdaptContentAreasToOutput(outputAreas);
            }

            this.ocrHelper = ocrHelper;
        } //public void SetLorbeVelEnvironment(ClientOpenApi.UserInfo userInfo, ClientOpenApi.OutputInfo outputInfo, Dictionary<string, List<ClientOpenApi.OutputArea>> outputAreas, List<ClientOpenApi.CountryInfo> countries, OcrHelper ocrHelper)

        /// <summary>
        /// Returns defaultValue when the setting is missing, not an integer, or outside min..max
        /// inclusive; e.g. "120" with max 94 yields the default, while "94" is returned as 94.
        /// </summary>
        private int GetLimitedOutputSettingInt(ClientOpenApi.OutputInfo outputInfo, string settingName, int min, int max, int defaultValue)
        {
            if (outputInfo == null)
            {
                return defaultValue;
            }

            if (OutputInfo.GlobalSettings == null)
            {
                return defaultValue;
            }

            ClientOpenApi.OutputGlobalSetting setting = OutputInfo.GlobalSettings.Where(g => g.Name == settingName).FirstOrDefault();
            if (setting == null)
            {
                return defaultValue;
            }

            if (Int32.TryParse(setting.Value, out int value))
            {
                if (min > value)
                {
                    return defaultValue;
                }

                if (max < value)
                {
                    return defaultValue;
                }

                return value;
            }

            return defaultValue;
        }

        /// <summary>
        /// Copies the areas of six known groups into content areas on page 0, keeping each area's
        /// own Type because Invalid means "do not override"; other dictionary keys are ignored.
        /// Which group is later checked depends on Bzl and country in AreaShouldBeValidateted.
        /// </summary>
        private void AdaptContentAreasToOutput(Dictionary<string, List<ClientOpenApi.OutputArea>> outputAreas)
        {
            if ((outputAreas.ContainsKey("Default.Document")) || (outputAreas.ContainsKey("Default.Attachment")))
            {
                if (outputAreas.ContainsKey("Default.Document"))
                {
                    foreach (ClientOpenApi.OutputArea outputArea in outputAreas["Default.Document"])
                    {
                        AddOrReplaceContentAreaAsOutputArea(outputArea, "Default.Document", ContentAreaType.Invalid, 0, AreaColorDefault);
                    }
                }

                if (outputAreas.ContainsKey("Default.Attachment"))
                {
                    foreach (ClientOpenApi.OutputArea outputArea in outputAreas["Default.Attachment"])
                    {
                        AddOrReplaceContentAreaAsOutputArea(outputArea, "Default.Attachment", ContentAreaType.Invalid, 0, AreaColorDefault);
                    }
                }
            }

            if (outputAreas.ContainsKey("BZL.DE.Document"))
            {
                foreach (ClientOpenApi.OutputArea outputArea in outputAreas["BZL.DE.Document"])
                {
                    AddOrReplaceContentAreaAsOutputArea(outputArea, "BZL.DE.Document", ContentAreaType.Invalid, 0, AreaColorDefault);
                }
            }

            if (outputAreas.ContainsKey("BZL.DE.Attachment"))
            {
                foreach (ClientOpenApi.OutputArea outputArea in outputAreas["BZL.DE.Attachment"])
                {
                    AddOrReplaceContentAreaAsOutputArea(outputArea, "BZL.DE.Attachment", ContentAreaType.Invalid, 0, AreaColorDefault);
                }
            }

            if (outputAreas.ContainsKey("BZL.XQ.Document"))
            {
                foreach (ClientOpenApi.OutputArea outputArea in outputAreas["BZL.XQ.Document"])
                {
                    AddOrReplaceContentAreaAsOutputArea(outputArea, "BZL.XQ.Document", ContentAreaType.Invalid, 0, AreaColorDefault);
                }
            }

            if (outputAreas.ContainsKey("BZL.XQ.Attachment"))
            {
                foreach (ClientOpenApi.OutputArea outputArea in outputAreas["BZL.XQ.Attachment"])
                {
                    AddOrReplaceContentAreaAsOutputArea(outputArea, "BZL.XQ.Attachment", ContentAreaType.Invalid, 0, AreaColorDefault);
                }
            }
        } //private void AdaptContentAreasToOutput(Dictionary<string, List<ClientOpenApi.OutputArea>> outputAreas)

        /// <summary>
        /// Converts an output area in millimetres from the top-left corner into PDF points from the
        /// bottom: x values convert directly, y values become PageHeightPoints minus the converted
        /// distance, e.g. a Top that converts to 100 points gives t = 742. An unknown Type string
        /// becomes Invalid.
        /// </summary>
        private ContentArea ContentAreaFromOutputArea(ClientOpenApi.OutputArea outputArea, string group, int page, Color color, int id)
        {
            ContentAreaType type = ContentAreaType.Invalid;

            float l = 0f;
            float t = 0f;
            float r = 0f;
            float b = 0f;

            l = Convertion.MmToPoints(outputArea.Left);
            t = PageHeightPoints - Convertion.MmToPoints(outputArea.Top);
            r = Convertion.MmToPoints(outputArea.Right);
            b = PageHeightPoints - Convertion.MmToPoints(outputArea.Bottom);

            if (!Enum.TryParse<ContentAreaType>(outputArea.Type, out type))
            {
                type = ContentAreaType.Invalid;
            }

            return new ContentArea(group, outputArea.Name, page, type, l, t, r, b, color, 0);
        } //private ContentArea ContentAreaFromOutputArea(ClientOpenApi.OutputArea outputArea, string group, int page, Color color, int id)

        /// <summary>
        /// Erzenugt einen ContentArea als Kopie des OutputArea.
        /// </summary>
        /// <param name="outputArea">OutputArea Basis.</param>
        /// <param name="group"></param>
        /// <param name="type">Parameter überschreibt OutputArea.Type, wenn != Invalid.</param>
        /// <param name="page"></param>
        /// <param name="color"></param>
        /// <param name="allowReplace"></param>
        /// <param name="id"></param>
        public void AddOrReplaceContentAreaAsOutputArea(ClientOpenApi.OutputArea outputArea, string group, ContentAreaType type, int page, Color color, bool allowReplace = true, int id = 0)
        {
            // Matching uses name, group, page, type and id after the type override has been
            // applied; a match only receives new coordinates and colour, so the list keeps one
            // entry per key. With allowReplace false the area is always appended, even as a
            // duplicate.
            if (outputArea == null)
            {
                this.log.Debug(String.Format("{0}: AddContentAreaToHighlight: area ist null.", this.Id));
                return;
            }
            ContentArea area = ContentAreaFromOutputArea(outputArea, group, page, color, id);

            bool found = false;
            int foundIndex = 0;

            if (type != ContentAreaType.Invalid)
            {
                area.Type = type;
            }

            if (allowReplace == true)
            {
                for (int i = 0; i < this.ContentAreas.Count; i++)
                {
                    ContentArea a = this._ContentAreas[i];

                    if ((a.Name == area.Name) && (a.Group == area.Group) && (a.Page == area.Page) && (a.Type == area.Type) && (a.Id == area.Id))
                    {
                        found = true;
                        foundIndex = i;
                        break;
                    }
                }
            }

            if (found)
            {
                this._ContentAreas[foundIndex].Left = area.Left;
                this._ContentAreas[foundIndex].Top = area.Top;
                this._ContentAreas[foundIndex].Right = area.Right;
                this._ContentAreas[foundIndex].Bottom = area.Bottom;
                this._ContentAreas[foundIndex].Color = area.Color;
            }
            else
            {
                this._ContentAreas.Add(area);
            }
        } //public void AddOrReplaceContentAreaAsOutputArea(ClientOpenApi.OutputArea outputArea, string group, ContentAreaType type, int page, Color color, bool allowReplace = true, int id = 0)

        /// <summary>
        /// Cleared again whenever BZL or PZA values change and on Reset;
        /// MissingDocumentPredictedPrices then reports that prices must be set anew.
        /// </summary>
        public void SetDocumentPredictedPrices(ClientOpenApi.DocumentPredictedPricesWithTax prices)
        {
            this.Prices = prices;
        } //public void SetDocumentPredictedPrices(ClientOpenApi.DocumentPredictedPricesWithTax prices)

        public void ClearDocumentPredictedPrices()
        {
            this.Prices = null;
        } //public void ClearDocumentPredictedPrices()

        /// <summary>
        /// Recomputes from the page range and the cover-sheet flag: pages 1 to 3 give 3, with a
        /// cover sheet 4 in simplex or 5 in duplex, matching the one or two blank pages
        /// DoAddressAdjustmentWork inserts.
        /// </summary>
        public void UpdatePagesCount()
        {
            PagesCount = PageTo - PageFrom + 1;

            if (Flags.CoverSheetIsAdded)
            {
                PagesCount++;
                if (Letter.Duplex)
                {
                    PagesCount++;
                }
            }
        } //public void UpdatePagesCount()

        /// <summary>
        /// Counts documents not yet sent; a null list counts as 0.
        /// </summary>
        public static int DocumentsToProceed(List<Document> documents)
        {
            if (documents != null)
            {
                return documents.FindAll(d => !d.Flags.IsSent).Count;
            }

            return 0;
        } //public static int DocumentsToProceed(List<Document> documents) 

        /// <summary>
        /// An unchanged value returns early and keeps cached prices; a change clears them unless
        /// the caller passes false.
        /// </summary>
        public void SetBzl(string bzl, bool clearPricesWhenChanged = true)
        {
            if (this.Bzl == bzl)
            {
                return;
            }
            this.Bzl = bzl;

            if (clearPricesWhenChanged)
            {
                this.ClearDocumentPredictedPrices();
            }
        } //public void SetBzl(string bzl, bool clearPricesWhenChanged = true)

        /// <summary>
        /// Prices are cleared once if any of the four values changed, and kept when all four are
        /// equal.
        /// </summary>
        public void SetPza(string pzaId, string pzaAz, string pzaSender, string pzaOptions, bool clearPricesWhenChanged = true)
        {
            bool changed = false;
            if (this.PzaId != pzaId)
            {
                this.PzaId = pzaId;
                changed = true;
            }

            if (this.PzaAz != pzaAz)
            {
                this.PzaAz = pzaAz;
                changed = true;
            }

            if (this.PzaSender != pzaSender)
            {
                this.PzaSender = pzaSender;
                changed = true;
            }

            if (this.PzaOptions != pzaOptions)
            {
                this.PzaOptions = pzaOptions;
                changed = true;
            }

            if (!changed)
            {
                return;
            }

            if (clearPricesWhenChanged)
            {
                this.ClearDocumentPredictedPrices();
            }
        } //public void SetPza(string pzaId, string pzaAz, string pzaSender, string pzaOptions, bool clearPricesWhenChanged = true)

        /// <summary>
        /// An unchecked setup only clears PzaId and leaves the other PZA fields as they were;
        /// GetDocumentInfo sends none of them while PzaId is blank. A checked setup stores the id,
        /// the trimmed Aktenzeichen, the sender key and the option string.
        /// </summary>
        public void SetPza(PzaSetup pzaSetup, bool clearPricesWhenChanged = true)
        {
            bool changed = false;

            if (!pzaSetup.IsChecked)
            {
                if (this.PzaId != null)
                {
                    this.PzaId = null;
                    if (clearPricesWhenChanged)
                    {
                        this.ClearDocumentPredictedPrices();
                    }
                }

                return;
            }

            if (this.PzaId != pzaSetup.Id)
            {
                this.PzaId = pzaSetup.Id;
                changed = true;
            }

            if (this.PzaAz != pzaSetup.Aktenzeichen.Trim())
            {
                this.PzaAz = pzaSetup.Aktenzeichen.Trim();
                changed = true;
            }

            string pzaSender = SetPzaGetSenderKeyFromSelected(pzaSetup);
            if (this.PzaSender != pzaSender)
            {
                this.PzaSender = pzaSender;
                changed = true;
            }

            string pzaOptions = SetPzaGetOptions(pzaSetup);
            if (this.PzaOptions != pzaOptions)
            {
                this.PzaOptions = pzaOptions;
                changed = true;
            }

            if (!changed)
            {
                return;
            }

            if (clearPricesWhenChanged)
            {
                this.ClearDocumentPredictedPrices();
            }
            return;
        } //public void SetPza(PzaSetup pzaSetup, bool clearPricesWhenChanged = true)

        /// <summary>
        /// Maps the selected display name back to its key in SenderOptionsParsed; returns "" when
        /// nothing matches or no options were parsed.
        /// </summary>
        private String SetPzaGetSenderKeyFromSelected(PzaSetup pzaSetup)
        {
            if (pzaSetup.SenderOptionsParsed == null)
            {
                return "";
            }

            foreach (string key in pzaSetup.SenderOptionsParsed.Keys)
            {
                if (pzaSetup.SenderSelected == pzaSetup.SenderOptionsParsed[key].DisplayName)
                {
                    return key;
                }
            }

            return "";
        } //private String SetPzaGetSenderKeyFromSelected(PzaSetup pzaSetup)

        /// <summary>
        /// Builds a fixed layout: one letter per boolean from its ToString ("True" or "False"
        /// becomes T or F), seven letters padded with spaces to ten characters, then the
        /// NotesEzNichtAnValue text with line breaks turned into commas. E.g. six true flags, one
        /// false and text with lines A and B give "TTTTTTF   A,B".
        /// </summary>
        private string SetPzaGetOptions(PzaSetup pzaSetup)
        {
            string options = "";

            options += pzaSetup.ForwardAmtsgericht.ToString().Substring(0, 1).ToUpper();
            options += pzaSetup.ForwardLandgericht.ToString().Substring(0, 1).ToUpper();
            options += pzaSetup.ForwardInland.ToString().Substring(0, 1).ToUpper();
            options += pzaSetup.NotesEzAsuschluss.ToString().Substring(0, 1).ToUpper();
            options += pzaSetup.NotesEzNichtAn.ToString().Substring(0, 1).ToUpper();
            options += pzaSetup.NotesNdniederlegung.ToString().Substring(0, 1).ToUpper();

            options += pzaSetup.NotesUhrzeit.ToString().Substring(0, 1).ToUpper();

            while (options.Length < 10)
            {
                options += " ";
            }

            options += pzaSetup.NotesEzNichtAnValue.Replace(Environment.NewLine, ",").Trim();

            return options;
        } //private string SetPzaGetOptions(PzaSetup pzaSetup)

        /// <summary>
        /// Builds the ClientOpenApi.DocumentInfo for one document. Address fields come from the
        /// parsed Letter while Full is the cleaned PostalAddress and Receiver stays empty. PZA
        /// options are added only with a PzaId, and PremiumAdress only when neither BZL nor PZA is
        /// set.
        /// </summary>
        public static ClientOpenApi.DocumentInfo GetDocumentInfo(Document document, string outputName = null, bool premiumAdress = false)
        {
            if (outputName == null)
            {
                outputName = document.OutputName;
            }

            // Final is the default content; bytes already assigned to Letter.PdfContent take
            // precedence over the content levels.
            byte[] documentContent = document.PdfContent[ContentLevel.Final];
            if (document.Letter.PdfContent != null)
            {
                documentContent = document.Letter.PdfContent;
            }

            ClientOpenApi.DocumentInfo documentInfo = new ClientOpenApi.DocumentInfo
            {
                OutputName = outputName,
                Address = new ClientOpenApi.DocumentAddress
                {
                    Sender = document.PostalSender,
                    Receiver = "",
                    Company = document.Letter.Company,
                    Salutation = document.Letter.Salutation,
                    Title = document.Letter.Title,
                    FirstName = document.Letter.FirstName,
                    LastName = document.Letter.LastName,
                    PostOfficeBox = document.Letter.PostOfficeBox,
                    StreetName = document.Letter.StreetName,
                    HouseNumber = document.Letter.HouseNumber,
                    AddressAddon = document.Letter.AddressAddon,
                    ZipCode = document.Letter.ZipCode,
                    City = document.Letter.City,
                    Country = document.CountryName,
                    CountryIso = document.CountryIso2,
                    Full = document.PostalAddress
                },
                PdfContent = documentContent,
                DocumentOptions = new List<ClientOpenApi.DocumentOption>
                {
                    new ClientOpenApi.DocumentOption
                    {
                         Name = "Colored",
                         Value = document.Letter.Colored.ToString()
                    },
                    new ClientOpenApi.DocumentOption
                    {
                         Name = "Duplex",
                         Value = document.Letter.Duplex.ToString()
                    },
                    new ClientOpenApi.DocumentOption
                    {
                         Name = "Filename",
                         Value = GetDocumentPdfFilenameOptimized(document.PdfFilename)
                    }
                }
            };

            if (Client.Properties.Settings.Default.OptimizePrice == true)
            {
                documentInfo.DocumentOptions.Add(new ClientOpenApi.DocumentOption
                {
                    Name = "Portooptimierung",
                    Value = Client.Properties.Settings.Default.OptimizePrice.ToString()
                });
            }

            if (Client.Properties.Settings.Default.TestModeActive == true)
            {
                documentInfo.DocumentOptions.Add(new ClientOpenApi.DocumentOption
                {
                    Name = "Testmodus",
                    Value = Client.Properties.Settings.Default.TestModeActive.ToString()
                });
            }

            if (!string.IsNullOrWhiteSpace(document.Bzl))
            {
                documentInfo.DocumentOptions.Add(new ClientOpenApi.DocumentOption
                {
                    Name = "BZL",
                    Value = document.Bzl
                });
            }

            if (!string.IsNullOrWhiteSpace(document.PzaId))
            {
                documentInfo.DocumentOptions.Add(new ClientOpenApi.DocumentOption
                {
                    Name = "PZA.ID",
                    Value = document.PzaId
                });

                documentInfo.DocumentOptions.Add(new ClientOpenApi.DocumentOption
                {
                    Name = "PZA.AZ",
                    Value = document.PzaAz
                });

                documentInfo.DocumentOptions.Add(new ClientOpenApi.DocumentOption
                {
                    Name = "PZA.Sender",
                    Value = document.PzaSender
                });

                documentInfo.DocumentOptions.Add(new ClientOpenApi.DocumentOption
                {
                    Name = "PZA.Options",
                    Value = document.PzaOptions
                });
            }

            // Adds PremiumAdress with value "Basis" only for documents with neither BZL nor PZA; a
            // document with either keeps just its own options.
            if (premiumAdress)
            {
                if ((string.IsNullOrWhiteSpace(document.Bzl)) && (string.IsNullOrWhiteSpace(document.PzaId)))
                {
                    documentInfo.DocumentOptions.Add(new ClientOpenApi.DocumentOption
                    {
                        Name = "PremiumAdress",
                        Value = "Basis"
                    });
                }
            }

            return documentInfo;
        } //public static ClientOpenApi.DocumentInfo GetDocumentInfo(Document document, string outputName = null, bool premiumAdress = false)

        /// <summary>
        /// Removes a leading six-digit prefix and its underscore, e.g. "123456_Brief.pdf" becomes
        /// "Brief.pdf"; names without that pattern are returned unchanged.
        /// </summary>
        private static string GetDocumentPdfFilenameOptimized(string filename)
        {
            Regex rgxTimestamp = new Regex(@"^\d{6}_[\s\S]+");

            if (rgxTimestamp.IsMatch(filename))
            {
                return filename.Substring(7).Trim();
            }

            return filename;
        } //private static string GetDocumentPdfFilenameOptimized(string filename)

        /// <summary>
        /// Short summary with page counts, zip code, country and the BZL and PZA values; Optimize
        /// is set to true.
        /// </summary>
        public static ClientOpenApi.DocumentInfoShort GetDocumentInfoShort(Document document, string outputName = null)
        {
            if (outputName == null)
            {
                outputName = document.OutputName;
            }

            ClientOpenApi.DocumentInfoShort i = new ClientOpenApi.DocumentInfoShort
            {
                DocumentId = document.Id,
                OutputName = outputName,
                Optimize = true,
                PagesCount = document.PagesCount,
                PagesCountDuplex = 0,
                AttachementPagesCount = 0,
                ZipCode = document.Letter.ZipCode,
                CountryIso = document.CountryIso2,
                Bzl = document.Bzl,
                Pza = document.PzaId
            };

            // Without attachments PagesCountDuplex stays 0. With attachments every part is rounded
            // up to an even count, e.g. a 3-page document and one 5-page attachment give
            // PagesCount 8 and PagesCountDuplex 4 + 6 = 10.
            if (document.Attachments.Count > 0)
            {
                i.PagesCountDuplex = (i.PagesCount + 1) / 2 * 2;

                foreach (Entities.Attachment a in document.Attachments)
                {
                    int ap = ((a.PageTo - a.PageFrom) + 1);
                    i.PagesCount += ap;
                    i.PagesCountDuplex += (ap + 1) / 2 * 2;
                }
            }

            return i;
        } //public static ClientOpenApi.DocumentInfoShort GetDocumentInfoShort(Document document, string outputName = null)

        /// <summary>
        /// Anzahl Seiten im Dokument inkl. generiertem Deckblatt.
        /// </summary>
        /// <param name="duplex">Anzahl Seiten auf Duplex.</param>
        /// <returns></returns>
        public int GetPagesCountByPlex(bool duplex)
        {
            // Duplex rounds up to an even count because each sheet has two sides: 5 pages give 6,
            // 4 stay 4.
            if (duplex)
            {
                return (this.PagesCount + 1) / 2 * 2;
            }

            return this.PagesCount;
        } //public int GetPagesCountByPlex(bool duplex)
    
        public bool MissingDocumentPredictedPrices()
        {
            if (this.Prices == null)
            {
                return true;
            }

            return false;
        } //public bool MissingDocumentPredictedPrices()

        /// <summary>
        /// Looks up prices under "Duplex_Colored" built from the two booleans, e.g. "True_False"
        /// for duplex without colour. The optimized price is returned only when both prices exist
        /// and it is strictly lower than the base price; otherwise the base price is used, and
        /// without prices or letter the result is null.
        /// </summary>
        public double? GetDocumentPredictedPrice(bool optimized, bool withTax)
        {
            if (this.Prices == null)
            {
                return null;
            }

            if (this.Letter == null)
            {
                return null;
            }

            ClientOpenApi.DocumentPrices basePrice = this.Prices.Default[this.Letter.Duplex.ToString() + "_" + this.Letter.Colored.ToString()];
            ClientOpenApi.DocumentPrices optimizedPrice = this.Prices.Optimized[this.Letter.Duplex.ToString() + "_" + this.Letter.Colored.ToString()];
            if (basePrice == null)
            {
                return null;
            }

            if (optimized)
            {
                if (optimizedPrice != null)
                {
                    if (optimizedPrice.Price != null)
                    {
                        if (basePrice.Price != null)
                        {
                            if (optimizedPrice.Price < basePrice.Price)
                            {
                                return this.GetPriceValue(optimizedPrice, withTax);
                            }
                        }
                    }
                }
            }

            return this.GetPriceValue(basePrice, withTax);
        } //public double? GetDocumentPredictedPrice(bool optimized, bool withTax)

        private double? GetPriceValue(ClientOpenApi.DocumentPrices prices, bool withTax)
        {
            if (withTax)
            {
                return prices.PriceWithTax;
            }
            else
            {
                return prices.Price;
            }
        } //private double? GetPriceValue(ClientOpenApi.DocumentPrices prices, bool withTax)

        #region Attachments

        /// <summary>
        /// Clears the attachment bytes before dropping the list and restarts numbering so the next
        /// AddAttachment gets id 1.
        /// </summary>
        public void RemoveAllAttachments()
        {
            foreach (Attachment attachment in this.Attachments)
            {
                attachment.PdfContent = null;
            }
            this.Attachments.Clear();

            this.AttachmentMaxId = 0;
            this.Flags.SetAttachmentsAreNotOptimized();
        } //public void RemoveAllAttachments()

        /// <summary>
        /// The remaining attachments are renumbered in list order, e.g. ids 1, 2, 3 with 2 removed
        /// become 1 and 2, so ids in later messages refer to the new numbering. The optimized flag
        /// is cleared only when none remain.
        /// </summary>
        public void RemoveAttachment(int pdfId)
        {
            Attachment removedAttachment = this.Attachments.Where(a => a.PdfId == pdfId).FirstOrDefault();
            if (removedAttachment == null)
            {
                return;
            }

            removedAttachment.PdfContent = null;

            this.Attachments.Remove(removedAttachment);

            this.AttachmentMaxId = 0;
            foreach (Attachment attachment in this.Attachments)
            {
                this.AttachmentMaxId++;
                attachment.SetId(this.AttachmentMaxId);
            }

            if (this.Attachments.Count == 0)
            {
                this.Flags.SetAttachmentsAreNotOptimized();
            }
        } //public void RemoveAttachment(int pdfId)

        /// <summary>
        /// An attachment whose Pdf is already scaled marks the attachments as optimized, which
        /// SetStatusText shows as "modifiziert".
        /// </summary>
        public Attachment AddAttachment(Pdf pdf)
        {
            this.AttachmentMaxId++;

            Attachment attachment = new Attachment(this.AttachmentMaxId, pdf);
            this.Attachments.Add(attachment);

            if (pdf.IsScaled)
            {
                this.Flags.SetAttachmentsAreOptimized();
            }

            return attachment;
        } //public Attachment AddAttachment(Pdf pdf)

        public void ResetAttachments()
        {
            foreach (Attachment attachment in this.Attachments)
            {
                attachment.Reset();
            }
        } //public void ResetAttachments()

        public bool HasInvalidAttachments()
        {
            if (this.Attachments.Where(a => a.IsValid == false).Count() > 0)
            {
                return true;
            }

            return false;
        } //public bool HasInvalidAttachments()

        /// <summary>
        /// Processes only the invalid, unscaled attachment PDFs of the first document, then resets
        /// attachment state and sets the optimized flag on every document in the list; a null or
        /// empty list does nothing.
        /// </summary>
        public static void DocumentsOptimizeAttachments(List<Document> documents)
        {
            if (documents == null)
            {
                return;
            }

            Document document = documents.FirstOrDefault();
            if (document == null)
            {
                return;
            }

            foreach (Attachment attachment in document.Attachments.Where(a => !a.IsValid))
            {
                if (attachment.Pdf != null)
                {
                    if (!attachment.Pdf.IsScaled)
                    {
                        attachment.Pdf.Process(true, Properties.Settings.Default.PdfPagesRotateRight, false, true, true);
                    }
                }
            }

            foreach (Document d in documents)
            {
                d.ResetAttachments();
                d.Flags.SetAttachmentsAreOptimized();
            }
        } //public static void DocumentsOptimizeAttachments(List<Document> documents)

        #endregion

        #region Validierung

        /// <summary>
        /// Fills PostalSender and PostalAddress from the content level chosen in Options. Every
        /// assignment goes through the property setters, so parsing and validation run as a side
        /// effect and their flags steer the next decisions here. In "always" mode only OCR is used;
        /// otherwise text extraction runs first, repeats without x-sorting when the result looks
        /// garbled, and in "auto" mode OCR then refills the halves that are still invalid.
        /// Exceptions are logged and leave RequiresAddressExtraction set.
        /// </summary>
        public void ExtractAddress()
        {
            if (this.PdfContent[this.Options.ExtractAddressContentLevel] == null)
            {
                this.log.Debug(String.Format("{0}: ExtractAddress: PdfContent ist null.", this.Id));
                this.PostalSender = @"";
                this.PostalAddress = @"";
                return;
            }

            try
            {
                // An area of the Default.Document group is preferred; an Extract area with the
                // same name in any other group is the fallback.
                ContentArea senderPostal = this._ContentAreas.Find(a => a.Name == "Absender" && a.Type == ContentAreaType.Extract && a.Group == "Default.Document");
                if (senderPostal == null)
                {
                    senderPostal = this._ContentAreas.Find(a => a.Name == "Absender" && a.Type == ContentAreaType.Extract);
                }

                ContentArea addressPostal = this._ContentAreas.Find(a => a.Name == "Adresse" && a.Type == ContentAreaType.Extract && a.Group == "Default.Document");
                if (addressPostal == null)
                {
                    addressPostal = this._ContentAreas.Find(a => a.Name == "Adresse" && a.Type == ContentAreaType.Extract);
                }

                using PdfDocument pdf = PdfDocument.Load(this.PdfContent[this.Options.ExtractAddressContentLevel]);
                if (pdf.Pages.Count > 0)
                {
                    Dictionary<string, string> ocrContents = new Dictionary<string, string>(); //IMPORTANT: senderKey = "sender", recipientKey = "recipient"
                    // With "always" and a helper present, text extraction is skipped entirely;
                    // without a helper the text path runs.
                    if ((this.ocrHelper != null) && (Client.Properties.Settings.Default.OcrModus == "always"))
                    {
                        this.log.Debug(String.Format("{0}: OCR wird gestartet (immer aktiv).", this.Id));
                        ocrContents = this.DoOcr(pdf, senderPostal, addressPostal, true, true);
                    }
                    else
                    {
                        // The first pass sorts text by x coordinate; the retry below extracts the
                        // same boxes without sorting.
                        this.ExtractSenderText(senderPostal, true);
                        this.ExtractAddressText(addressPostal, true);
                        // The setters above already parsed and validated the text, so
                        // IsKauderwelsch can rely on the resulting flags and error messages.
                        if (this.IsKauderwelsch())
                        {
                            this.log.Debug(String.Format("{0}: ExtractAddress: Address invalid. Try again without sorting texts bei X coordinate.", this.Id));
                            this.ExtractSenderText(senderPostal, false);
                            this.ExtractAddressText(addressPostal, false);
                        }

                        // Only the invalid halves are requested from OCR, and DoOcr skips a half
                        // whose text is already cached.
                        if ((this.ocrHelper != null) && (Client.Properties.Settings.Default.OcrModus == "auto") && (!this.Flags.AddressIsValid))
                        {
                            this.log.Debug(String.Format("{0}: OCR wird gestartet (automatisch).", this.Id));
                            ocrContents = this.DoOcr(pdf, senderPostal, addressPostal, !this.Flags.SenderIsValid, !this.Flags.RecipientIsValid);
                        }
                    }

                    // Stays empty when no OCR ran, leaving the extracted text in place.
                    if (ocrContents.Count > 0)
                    {
                        this.log.Debug(String.Format("{0}: ExtractAddress: Address invalid. Try OCR.", this.Id));
                        if (ocrContents.ContainsKey(_ocrSenderId))
                        {
                            // OCR lines use "\n"; SetAddress splits only on Environment.NewLine,
                            // so the conversion is needed for the lines to be separated.
                            this.PostalSender = ocrContents[_ocrSenderId].Replace("\n", Environment.NewLine);
                            this.log.Debug(String.Format("{0}: OCR: ContentArea Absender gefunden, Inhalt: {1}.", this.Id, this.PostalSender.Replace(Environment.NewLine, "|")));
                        }

                        if (ocrContents.ContainsKey(_ocrRecipientId))
                        {
                            this.PostalAddress = ocrContents[_ocrRecipientId].Replace("\n", Environment.NewLine);
                            this.log.Debug(String.Format("{0}: OCR: ContentArea Adresse gefunden, Inhalt: {1}.", this.Id, this.PostalAddress.Replace(Environment.NewLine, "|")));
                        }
                    }
                } //if (pdf.Pages.Count > 0)
                pdf.Dispose();

                this.Flags.SetAddressExtractionDone();
            }
            catch (Exception e)
            {
                this.log.Debug(String.Format("{0}: ExtractAddress: Fehler beim Laden von PdfContent: {1}", this.Id, e.Message));
            }
        } //public void ExtractAddress()

        /// <summary>
        /// Reads the text inside the area's box at the extraction level; the page passed on is
        /// one-based. While address optimisation is inactive the box is adjusted by the recorded
        /// content offset in millimetres, converted to points. A missing area sets the sender to
        /// empty.
        /// </summary>
        private void ExtractSenderText(ContentArea postalSender, bool sortByXCoordinate = false)
        {
            if (postalSender != null)
            {
                float offsetHorizontalPt = 0f;
                float offsetVerticalPt = 0f;

                if (!this.Flags.AddressOptimizationActive)
                {
                    offsetHorizontalPt = Convertion.MmToPoints(this.Flags.ContentMovedHorizontal);
                    offsetVerticalPt = Convertion.MmToPoints(this.Flags.ContentMovedVertical);
                }

                // The sender uses small-font extraction and drops empty lines, which the address
                // extraction does not.
                PostalSender = Client.Helpers.PdfHelper.ExtractFromArea(this.PdfContent[this.Options.ExtractAddressContentLevel], postalSender.Page + 1,
                    new Area
                    {
                        PointsLeft = postalSender.Left - offsetHorizontalPt,
                        PointsTop = PageHeightPoints - postalSender.Top - offsetVerticalPt,
                        PointsWidth = postalSender.Right - postalSender.Left,
                        PointsHeight = postalSender.Top - postalSender.Bottom
                    },
                    new Client.Helpers.PdfHelper.ExtractOptions
                    {
                        SmallFont = true,
                        RemoveEmptyLines = true,
                        SortByXCoordinate = sortByXCoordinate
                    });
                this.log.Debug(String.Format("{0}: ExtractAddress: ContentArea Absender gefunden, Inhalt: {1}.", this.Id, this.PostalSender.Replace(Environment.NewLine, "|")));
            }
            else
            {
                this.log.Debug(String.Format("{0}: ExtractAddress: ContentArea Absender nicht gefunden.", this.Id));
                this.PostalSender = string.Empty;
            }
        } //private void ExtractSenderText(ContentArea postalSender, bool sortByXCoordinate = false)

        /// <summary>
        /// Same box calculation as ExtractSenderText for the recipient area, without the small-font
        /// and empty-line options.
        /// </summary>
        private void ExtractAddressText(ContentArea postalAddress, bool sortByXCoordinate = false)
        {
            if (postalAddress != null)
            {
                float offsetHorizontalPt = 0f;
                float offsetVerticalPt = 0f;

                if (!this.Flags.AddressOptimizationActive)
                {
                    offsetHorizontalPt = Convertion.MmToPoints(this.Flags.ContentMovedHorizontal);
                    offsetVerticalPt = Convertion.MmToPoints(this.Flags.ContentMovedVertical);
                }

                this.PostalAddress = Client.Helpers.PdfHelper.ExtractFromArea(this.PdfContent[this.Options.ExtractAddressContentLevel], postalAddress.Page + 1,
                    new Area
                    {
                        PointsLeft = postalAddress.Left - offsetHorizontalPt,
                        PointsTop = PageHeightPoints - postalAddress.Top - offsetVerticalPt,
                        PointsWidth = postalAddress.Right - postalAddress.Left,
                        PointsHeight = postalAddress.Top - postalAddress.Bottom
                    },
                    new Client.Helpers.PdfHelper.ExtractOptions
                    {
                        SortByXCoordinate = sortByXCoordinate
                    });
                this.log.Debug(String.Format("{0}: ExtractAddress: ContentArea Adresse gefunden, Inhalt: {1}.", this.Id, this.PostalAddress.Replace(Environment.NewLine, "|")));
            }
            else
            {
                this.log.Debug(String.Format("{0}: ExtractAddress: ContentArea Adresse nicht gefunden.", this.Id));
                this.PostalAddress = string.Empty;
            }
        } //private void ExtractAddressText(ContentArea postalAddress, bool sortByXCoordinate = false)

        /// <summary>
        /// True when the extracted text looks garbled: when the address failed with the
        /// unknown-country message, or when under 75% of the words of three or more characters in
        /// address or sender pass CheckWordsOk. Empty sender and address return false, since a
        /// retry cannot help.
        /// </summary>
        private bool IsKauderwelsch()
        {
            List<string> words;

            if ((string.IsNullOrWhiteSpace(this.PostalSender)) && (string.IsNullOrWhiteSpace(this.PostalAddress)))
            {
                return false;
            }

            if (!this.Flags.AddressIsValid)
            {
                if (this.ErrorMessages.Any(e => e.Message == "Unbekanntes Land bzw. PLZ-Ort Zeile inkorrekt."))
                {
                    return true;
                }
            }

            // AddressLines is used instead of PostalAddress, so a sender line already removed by
            // SetAddress is only judged with the sender.
            words = GetWords(this.AddressLines, 3);
            if (CheckWordsOk(words) < 0.75)
            {
                return true;
            }

            words = GetWords((this.PostalSender ?? "").Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries), 3);
            if (CheckWordsOk(words) < 0.75)
            {
                return true;
            }

            return false;
        } //private bool IsKauderwelsch()

        /// <summary>
        /// Splits each line on single spaces and keeps parts of at least minLength characters, e.g.
        /// "Am Markt 12" yields only "Markt".
        /// </summary>
        private List<string> GetWords(IEnumerable<string> lines, int minLength = 3)
        {
            string[] words;
            List<string> rwords = new List<string>();

            foreach (string line in lines)
            {
                words = line.Split(' ');
                rwords.AddRange(words.Where(s => s.Length >= minLength));
            }

            return rwords;
        } //private List<string> GetWords(IEnumerable<string> lines, int minLength = 3)

        /// <summary>
        /// A word passes when it has no capitals, only capitals, or one capital at its start; e.g.
        /// "Markt", "GMBH" and "str." pass, "MaRkt" fails. The result is the passing share, e.g. 2
        /// of 3 gives about 0.67, below the 0.75 threshold. Null or empty input returns 1.0.
        /// </summary>
        private double CheckWordsOk(List<string> words)
        {
            if (words == null)
            {
                return 1.0;
            }

            if (words.Count < 1)
            {
                return 1.0;
            }

            List<int> capitals;
            int wordsOk = 0;

            foreach (string word in words)
            {
                capitals = new List<int>();
                for (int i = 0; i < word.Length; i++)
                {
                    if (_capitals.Contains(word[i]))
                    {
                        capitals.Add(i);
                    }
                }

                if (capitals.Count == 0)
                {
                    wordsOk++;
                }
                else if (capitals.Count == word.Length)
                {
                    wordsOk++;
                }
                else if ((capitals.Count == 1) && (capitals[0] == 0))
                {
                    wordsOk++;
                }
            }

            return (double)wordsOk / (double)words.Count;
        } //private double CheckWordsOk(List<string> words)

        /// <summary>
        /// Renders the first page once per cache lifetime and crops the requested areas from it.
        /// The helper's DPI divided by 25.4 gives pixels per millimetre, e.g. 300 gives about
        /// 11.81. A failing crop is swallowed, so that half gets no OCR input; a missing area
        /// instead clears the matching postal text through its setter.
        /// </summary>
        private Dictionary<string, Bitmap> GetOcrImages(PdfDocument pdf, ContentArea postalSender, ContentArea postalAddress, bool getSender = true, bool getRecipient = true)
        {
            Dictionary<string, Bitmap> imageList = new Dictionary<string, Bitmap>();

            if (this.ocrHelper == null)
            {
                return imageList;
            }

            if ((!getSender) && (!getRecipient))
            {
                return imageList;
            }

            float scaleFactor = this.ocrHelper.GetImageDpiScaled() / 25.4f;

            int width = (int)(Layouts.A4Portrait.Size.Width * scaleFactor);
            int height = (int)(Layouts.A4Portrait.Size.Height * scaleFactor);

            using (PdfBitmap bitmap = new PdfBitmap(width, height, true))
            {
                //======================
                //Create Page Image
                //======================

                Bitmap image = this.OcrCache.PageImage;
                if (image == null)
                {
                    pdf.Pages[0].Render(bitmap, 0, 0, width, height, PageRotate.Normal, RenderFlags.FPDF_PRINTING);

                    image = new Bitmap(bitmap.Image);

                    this.OcrCache.PageImage = image;
                }

                //======================
                //Sender Image
                //======================

                if (getSender)
                {
                    if (postalSender != null)
                    {
                        Rectangle cropRectangle = this.GetRectangleFromContentArea(postalSender, scaleFactor, !this.Flags.AddressOptimizationActive, this.Flags.ContentMovedHorizontal, this.Flags.ContentMovedVertical);
                        try
                        {
                            Bitmap clone = image.Clone(cropRectangle, image.PixelFormat);
                            imageList.Add(_ocrSenderId, clone);
                        }
                        catch { }
                    }
                    else
                    {
                        this.log.Debug(String.Format("{0}: ExtractAddress: ContentArea Absender nicht gefunden.", this.Id));
                        this.PostalSender = string.Empty;
                    }
                }

                //======================
                //Recipient Image
                //======================

                if (getRecipient)
                {
                    if (postalAddress != null)
                    {
                        Rectangle cropRectangle = this.GetRectangleFromContentArea(postalAddress, scaleFactor, !this.Flags.AddressOptimizationActive, this.Flags.ContentMovedHorizontal, this.Flags.ContentMovedVertical);
                        try
                        {
                            Bitmap clone = image.Clone(cropRectangle, image.PixelFormat);
                            imageList.Add(_ocrRecipientId, clone);
                        }
                        catch { }
                    }
                    else
                    {
                        this.log.Debug(String.Format("{0}: ExtractAddress: ContentArea Adresse nicht gefunden.", this.Id));
                        this.PostalAddress = string.Empty;
                    }
                }
            }

            return imageList;
        } //private Dictionary<string, Bitmap> GetOcrImages(PdfDocument pdf, ContentArea postalSender, ContentArea postalAddress, bool getSender = true, bool getRecipient = true)

        /// <summary>
        /// Converts a bottom-up point box back to millimetres from the top-left, subtracts the
        /// content offset when requested, and scales to pixels; e.g. left 25 mm, offset 2 mm and
        /// scale 10 give X = 230. Width and height are not shifted, and a null area yields an empty
        /// rectangle.
        /// </summary>
        private Rectangle GetRectangleFromContentArea(ContentArea area, float scaleFactor, bool useOffset, float hOffset = 0f, float vOffset = 0f)
        {
            if (area == null)
            {
                return new Rectangle(0, 0, 0, 0);
            }

            if (!useOffset)
            {
                hOffset = 0f;
                vOffset = 0f;
            }

            float l = Convertion.PointsToMm(area.Left);
            float t = Convertion.PointsToMm(PageHeightPoints - area.Top);
            float r = Convertion.PointsToMm(area.Right);
            float b = Convertion.PointsToMm(PageHeightPoints - area.Bottom);

            return new Rectangle
            {
                X = (int)((l - hOffset) * scaleFactor),
                Y = (int)((t - vOffset) * scaleFactor),
                Width = (int)((r - l) * scaleFactor),
                Height = (int)((b - t) * scaleFactor)
            };
        } //private Rectangle GetRectangleFromContentArea(ContentArea area, float scaleFactor, bool useOffset, float hOffset = 0f, float vOffset = 0f)

        /// <summary>
        /// Runs OCR only for requested halves whose cache entry is blank, stores the results per
        /// area box, and then answers from the cache; a requested half therefore always appears in
        /// the result, as an empty string if OCR found nothing.
        /// </summary>
        private Dictionary<string, string> DoOcr(PdfDocument pdf, ContentArea postalSender, ContentArea postalAddress, bool getSender = true, bool getRecipient = true)
        {
            Dictionary<string, string> ocrContents;

            // A half with non-blank cached text is not recognised again, so an earlier OCR result
            // stays in use until the cache is reset or dropped.
            bool senderNeedsOcr = (getSender && string.IsNullOrWhiteSpace(this.OcrCache.GetSender(postalSender)));
            bool recipientNeedsOcr = (getRecipient && string.IsNullOrWhiteSpace(this.OcrCache.GetRecipient(postalAddress)));

            if (senderNeedsOcr || recipientNeedsOcr)
            {
                this.log.Debug(String.Format("{0}: OCR Cache Aktualisierung wird durchgeführt.", this.Id));
                //======================
                //OCR
                //======================

                ocrContents = this.ocrHelper.DoOcr(GetOcrImages(pdf, postalSender, postalAddress, senderNeedsOcr, recipientNeedsOcr));

                //======================
                //Cache
                //======================

                if (ocrContents != null)
                {
                    if (ocrContents.ContainsKey(_ocrSenderId))
                    {
                        this.OcrCache.UpdateSender(postalSender, ocrContents[_ocrSenderId]);
                    }
                    if (ocrContents.ContainsKey(_ocrRecipientId))
                    {
                        this.OcrCache.UpdateRecipient(postalAddress, ocrContents[_ocrRecipientId]);
                    }
                }
            }

            //======================
            //Ergebnis
            //======================

            ocrContents = new Dictionary<string, string>();
            if (getSender)
            {
                ocrContents.Add(_ocrSenderId, this.OcrCache.GetSender(postalSender));
            }
            if (getRecipient)
            {
                ocrContents.Add(_ocrRecipientId, this.OcrCache.GetRecipient(postalAddress));
            }

            this.log.Debug(String.Format("{0}: OCR abgeschlossen.", this.Id));

            return ocrContents;
        } //private Dictionary<string, string> DoOcr(PdfDocument pdf, ContentArea postalSender, ContentArea postalAddress, bool getSender = true, bool getRecipient = true)

        /// <summary>
        /// Revalidates the PDF side from scratch: flags start invalid, earlier PDF messages and
        /// non-address highlights are removed, and every exit marks validation done. Checks cover
        /// password protection, A4 portrait size, blocked areas on document and attachments, total
        /// size and page limit. Format, size and page-count errors also count in errorsValidPlex,
        /// which alone decides FaxIsValid, while PdfIsValid requires no errors at all.
        /// </summary>
        public void ValidatePdf(bool IsOverlayDocument = false)
        {
            int errors = 0;
            int errorsValidPlex = 0; //Fehler, die auch den Faxversand ausschließen (Format, Größe, Seitenzahl)

            this.Flags.SetPdfIsNotValid();
            this.Flags.SetFaxIsNotValid();

            this.ErrorMessages.RemoveAll(e => e.ErrorSource == ErrorSources.PdfValidation);
            this.RemoveContentArea(a => (a.Type == ContentAreaType.HighlightDocument) & (a.Name != "Adresse") & (a.Name != "Absender"));
            this.RemoveContentArea(a => a.Type == ContentAreaType.HighlightAttachment);

            // Early exits still mark validation done, leaving PdfIsValid and FaxIsValid false.
            if (String.IsNullOrWhiteSpace(this.OutputName))
            {
                this.log.Debug(String.Format("{0}: ValidatePdf: Ausgabekanal nicht festgelegt oder ungültig.", this.Id));
                this.ErrorMessages.Add(new ErrorMessage(ErrorSources.PdfValidation, "Der Versandkanal ist ungültig."));
                this.Flags.SetPdfValidationDone();
                return;
            }

            if (this.Letter == null)
            {
                this.log.Debug(String.Format("{0}: ValidatePdf: Letter ist null.", this.Id));
                this.ErrorMessages.Add(new ErrorMessage(ErrorSources.PdfValidation, "Das Dokument enthält keinen Brief."));
                this.Flags.SetPdfValidationDone();
                return;
            }

            if (this.PdfContent[this.Options.ValidatePdfContentLevel] == null)
            {
                this.log.Debug(String.Format("{0}: ValidatePdf: PdfContent ist null.", this.Id));
                this.ErrorMessages.Add(new ErrorMessage(ErrorSources.PdfValidation, "Das Dokument enthält keinen PDF Inhalt."));
                this.Flags.SetPdfValidationDone();
                return;
            }

            // Password protection is not checked for these two output names.
            if ((this.OutputName != "EPost OutputPLUS") && (this.OutputName != "EPost"))
            {
                if (Client.Helpers.PdfHelper.IsProtected(this.PdfContent[this.Options.ValidatePdfContentLevel]))
                {
                    this.log.Debug(String.Format("{0}: ValidatePdf: Pdf is protected.", this.Id));
                    this.ErrorMessages.Add(new ErrorMessage(ErrorSources.PdfValidation, "Das Dokument ist Kennwort-geschützt."));
                    errors++;
                }
            }

            // The document PDF is loaded once for format and blocked-area checks and disposed
            // after the size and page checks.
            PdfDocument pdfDocument = PdfDocument.Load(this.PdfContent[this.Options.ValidatePdfContentLevel]);
            for (int p = 0; p < pdfDocument.Pages.Count; p++)
            {
                // Accepts widths of 594 to 596 and heights of 841 to 843 points; a landscape page
                // fails both comparisons.
                if ((Math.Abs(pdfDocument.Pages[p].Width - 595f) > 1.0f) || (Math.Abs(pdfDocument.Pages[p].Height - PageHeightPoints) > 1.0f))
                {
                    this.log.Debug(String.Format("{0}: ValidatePdf: Dokument Seite {1} ist kein A4-Hochformat ({2} x {3}).", this.Id, p + 1, pdfDocument.Pages[p].Width, pdfDocument.Pages[p].Height));
                    this.ErrorMessages.Add(new ErrorMessage(ErrorSources.PdfValidation, String.Format("Dokument Seite {0} ist kein A4-Hochformat.", p + 1)));
                    errors++;
                    errorsValidPlex++;
                }
            }

            Dictionary<int, Bitmap> pageImageCache = new Dictionary<int, Bitmap>();
            // Only validation-type areas are checked: ValidateFirstPage on page 0,
            // ValidateAllPages on every page, ValidateFrontPages on every page in simplex and on
            // pages 0, 2, 4 and so on in duplex. Pixels are scanned only when some page object's
            // bounding box touches the area, so pages without touching objects are never rendered.
            foreach (ContentArea area in this._ContentAreas.FindAll(a => (a.Type == ContentAreaType.ValidateFirstPage) ||(a.Type == ContentAreaType.ValidateAllPages) || (a.Type == ContentAreaType.ValidateFrontPages)))
            {
                int pagesCount = pdfDocument.Pages.Count;

                if (area.Type == ContentAreaType.ValidateFirstPage)
                {
                    pagesCount = 1;
                }

                int skipPages = 1;
                if (area.Type == ContentAreaType.ValidateFrontPages)
                {
                    if (this.Letter.Duplex)
                    {
                        skipPages = 2;
                    }
                }

                if (AreaShouldBeValidateted(area, OutputName, CountryIso2, false))
                {
                    for (int p = 0; p < pagesCount; p += skipPages)
                    {
                        // Each page and area pair adds at most one error, since the pixel scan
                        // stops at its first hit.
                        if (this.ContentAreaIntersectsObject(pdfDocument, area, p))
                        {
                            errors += ValidateContentAreaVsPageImage(pdfDocument, pageImageCache, area, p, ContentAreaType.HighlightDocument);
                        }
                    }
                }
            }
            // Starts from PagesCount, which already includes a cover sheet, rounded per plex mode,
            // and adds each attachment's own rounded count.
            int pagesCountDocumentAll = this.GetPagesCountByPlex(this.Letter.Duplex);

            // The size limit is measured on the Final level plus the attachment bytes, independent
            // of ValidatePdfContentLevel.
            long dataLength = this.PdfContent[ContentLevel.Final].Length;

            foreach (Entities.Attachment attachment in this.Attachments)
            {
                pagesCountDocumentAll += attachment.GetPagesCountByPlex(this.Letter.Duplex);

                dataLength += attachment.PdfContent.Length;
            }

            this.PagesCountAll = pagesCountDocumentAll;

            // Duplex sheets are half the page total, e.g. a 3-page document and a 2-page
            // attachment count 4 + 2 = 6 pages and 3 sheets; simplex sheets equal pages.
            if (this.Letter.Duplex)
            {
                this.SheetCountAll = (this.PagesCountAll + 1) / 2;
            }
            else
            {
                this.SheetCountAll = this.PagesCountAll;
            }

            if (dataLength > 20971520) //20 MB Limit
            {
                this.log.Debug(String.Format("{0}: ValidatePdf: Das Dokument ist inkl. Anhänge größer als 20971520 Bytes ({1}).", this.Id, dataLength));
                this.ErrorMessages.Add(new ErrorMessage(ErrorSources.PdfValidation, "Das Dokument ist inkl. Anhänge größer als 20 MB."));
                errors++;
                errorsValidPlex++;
            }

            // Compared with the limit of the current plex mode, e.g. 20 pages pass a limit of 20
            // and 21 fail.
            if (pagesCountDocumentAll > this.Options.PagesLimit[this.Letter.Duplex])
            {
                this.log.Debug(String.Format("{0}: ValidatePdf: Das Dokument enthält inkl. Anhänge mehr als {1} Seiten ({2}).", this.Id, this.Options.PagesLimit[this.Letter.Duplex], pagesCountDocumentAll));
                this.ErrorMessages.Add(new ErrorMessage(ErrorSources.PdfValidation, String.Format("Das Dokument enthält inkl. Anhänge mehr als {0} Seiten.", this.Options.PagesLimit[this.Letter.Duplex])));
                errors++;
                errorsValidPlex++;
            }

            foreach (Bitmap image in pageImageCache.Values) { image.Dispose(); }
            pdfDocument.Dispose();

            // Each attachment gets its own protection, format and blocked-area checks, using only
            // Attachment groups and no ValidateFirstPage areas.
            foreach (Entities.Attachment attachment in this.Attachments)
            {
                int errorsBefore = errors;

                if ((this.OutputName != "EPost OutputPLUS") && (this.OutputName != "EPost"))
                {
                    if (Client.Helpers.PdfHelper.IsProtected(attachment.PdfContent))
                    {
                        this.log.Debug(String.Format("{0}: ValidatePdf: Pdf is protected.", this.Id));
                        this.ErrorMessages.Add(new ErrorMessage(ErrorSources.PdfValidation, String.Format("Anhang {0} ist Kennwort-geschützt..", attachment.Id)));
                        errors++;
                    }
                }

                pdfDocument = PdfDocument.Load(attachment.PdfContent);
                for (int p = 0; p < pdfDocument.Pages.Count; p++)
                {
                    if ((Math.Abs(pdfDocument.Pages[p].Width - 595f) > 1.0f) || (Math.Abs(pdfDocument.Pages[p].Height - PageHeightPoints) > 1.0f))
                    {
                        this.log.Debug(String.Format("{0}: ValidatePdf: Anhang {1} Seite {2} ist kein A4-Hochformat ({3} x {4}).", this.Id, attachment.Id, p + 1, pdfDocument.Pages[p].Width, pdfDocument.Pages[p].Height));
                        this.ErrorMessages.Add(new ErrorMessage(ErrorSources.PdfValidation, String.Format("Anhang {0} Seite {1} ist kein A4-Hochformat.", attachment.Id, p + 1)));
                        errors++;
                        errorsValidPlex++;
                    }
                }

                // Page images are cached per attachment and disposed after its scan.
                pageImageCache = new Dictionary<int, Bitmap>();
                foreach (ContentArea area in this._ContentAreas.FindAll(a => ((a.Type == ContentAreaType.ValidateAllPages)|| (a.Type == ContentAreaType.ValidateFrontPages))))
                {
                    int skipPages = 1;
                    if (area.Type == ContentAreaType.ValidateFrontPages)
                    {
                        if (this.Letter.Duplex)
                        {
                            skipPages = 2;
                        }
                    }

                    if (AreaShouldBeValidateted(area, OutputName, CountryIso2, true))
                    {
                        for (int p = 0; p < pdfDocument.Pages.Count; p += skipPages)
                        {
                            if (this.ContentAreaIntersectsObject(pdfDocument, area, p))
                            {
                                errors += ValidateContentAreaVsPageImage(pdfDocument, pageImageCache, area, p, ContentAreaType.HighlightAttachment, id: attachment.Id);
                            }
                        }
                    }
                }
                foreach (Bitmap image in pageImageCache.Values) { image.Dispose(); }
                pdfDocument.Dispose();

                // Comparing counters before and after this attachment means errors of the document
                // or of earlier attachments do not mark it invalid.
                if (errorsBefore < errors)
                {
                    attachment.SetInvalid();
                }
                else
                {
                    attachment.SetValid();
                }
            }

            if (errors == 0)
            {
                this.Flags.SetPdfIsValid();
            }

            if (errorsValidPlex == 0)
            {
                this.Flags.SetFaxIsValid();
            }

            this.Flags.SetPdfValidationDone();
        } //public void ValidatePdf(bool IsOverlayDocument = false)

        /// <summary>
        /// Wenn die Bedingungen erfüllt sind eine Adressenoptimierung durchzuführen kann der Sender auch ersetzt werden.
        /// Das Sperrgebiet für die Anschrift muss vom Dokument verletzt worden sein. Das Dokument ist ungültig!
        /// </summary>
        /// <returns></returns>
        public bool OptimizeAddressPossible()
        {
            // The order of checks matters: active optimisation always allows it, a valid document
            // never needs it, a missing area name blocks it, an invalid sender allows it, and
            // otherwise a PDF message naming the optimisation area decides.
            if (this.Flags.AddressOptimizationActive)
            {
                return true;
            }

            //Wenn das Dokument noch als gültig anerkannt wird besteht auch kein Bedarf an Adressenoptimierung.
            if (this.Flags.IsValid)
            {
                return false;
            }

            //Adressbereich der Ausgabe kann nicht festgestellt werden. Auch keine Validierung möglich.
            if (this.OptimizeAddressAreaSettingValue == null)
            {
                return false;
            }

            //Wenn der Absender ungültig ist soll eine Adressenoptimierung gemacht werden.
            if (!this.Flags.SenderIsValid)
            {
                return true;
            }

            //Wenn das Dokument das Optimierungsgebiet für die Anschrift verletzt dann wird eine Optimierung gemacht.
            List<string> pdfValidationMessages = this.GetErrorMessages(ErrorSources.PdfValidation);
            foreach (string pdfValidationMessage in pdfValidationMessages)
            {
                // Relies on the exact wording produced by ValidateContentAreaVsPageImage; changing
                // that message text changes this decision.
                if (pdfValidationMessage.Contains("verletzt Sperrfläche " + this.OptimizeAddressAreaSettingValue))
                {
                    return true;
                }
            }

            return false;
        } //public bool OptimizeAddressPossible()

        /// <summary>
        /// Returns the message texts of one source in the order they were added.
        /// </summary>
        public List<string> GetErrorMessages(ErrorSources type)
        {
            List<string> rErrorMesssages = new List<string>();

            foreach(ErrorMessage errorMessage in this.ErrorMessages.FindAll(e => e.ErrorSource == type))
            {
                rErrorMesssages.Add(errorMessage.Message);
            }

            return rErrorMesssages;
        } //public List<string> GetErrorMessages(ErrorSources type)

        public void RemoveCustomErrorMessages()
        {
            this.ErrorMessages.RemoveAll(e => e.ErrorSource == ErrorSources.Custom);
        } //public void RemoveCustomErrorMessages()

        /// <summary>
        /// Custom messages are ignored by every validation stage and only disappear through
        /// RemoveCustomErrorMessages or when Reset or Unload clear all messages.
        /// </summary>
        public void AddCustomErrorMessage(string message)
        {
            if (message == null)
            {
                return;
            }
            this.AddErrorMessage(ErrorSources.Custom, message);
        } //public void AddCustomErrorMessage(string message)

        /// <summary>
        /// Returns every content area of the given type in list order, including extract and
        /// validation areas.
        /// </summary>
        public List<ContentArea> GetHighlightAreas(ContentAreaType type)
        {
            return this._ContentAreas.FindAll(a => a.Type == type);
        } //public List<ContentArea> GetHighlightAreas(ContentAreaType type)

        /// <summary>
        /// Removes every matching area from the internal list; parsing and validation use it to
        /// drop their own highlights before adding new ones.
        /// </summary>
        public void RemoveContentArea(Predicate<ContentArea> predicate)
        {
            this._ContentAreas.RemoveAll(predicate);
        } //public void RemoveContentArea(Predicate<ContentArea> predicate)

        private void AddErrorMessage(ErrorSources errorSource, string message)
        {
            if (message == null)
            {
                return;
            }

            this.ErrorMessages.Add(new ErrorMessage(errorSource, message));
        } //private void AddErrorMessage(ErrorSources errorSource, string message)

        /// <summary>
        /// Adds the message only when no message with the same source and text exists; since the
        /// page number is part of the text, a violation is reported once per page and area.
        /// </summary>
        private void AddUniqueErrorMessage(ErrorSources errorSource, string message)
        {
            if (message == null)
            {
                return;
            }

            if (this.ErrorMessages.Find(e => (e.ErrorSource == errorSource) && (e.Message == message)) == null)
            {
                this.ErrorMessages.Add(new ErrorMessage(errorSource, message));
            }
        } //private void AddUniqueErrorMessage(ErrorSources errorSource, string message)

        /// <summary>
        /// Builds the sender and address line lists printed by address adjustment. Sender lines
        /// come from PostalSender, with blank parts dropped. If the first cleaned address line
        /// itself looks like a sender line, it replaces the sender lines and the remaining lines
        /// form the address; otherwise all address lines are used.
        /// </summary>
        private void RebuildAdressLines(List<string> senderLines, List<string> addressLines)
        {
            string senderLine = this.PostalSender;
            if (!string.IsNullOrWhiteSpace(senderLine))
            {
                // Splitting on each character of Environment.NewLine yields empty parts between CR
                // and LF, which the blank check removes.
                List<string> senderLinesTemp = senderLine.Split(Environment.NewLine.ToArray()).ToList();
                if (senderLinesTemp != null)
                {
                    foreach (string senderLineTemp in senderLinesTemp)
                    {
                        if (!string.IsNullOrWhiteSpace(senderLineTemp))
                        {
                            senderLines.Add(senderLineTemp);
                        }
                    }
                }
            }

            if (this.AddressLines == null)
            {
                return;
            }

            if (this.AddressLines.Count() < 1)
            {
                return;
            }

            senderLine = this.AddressLines[0];
            if (senderLine != null)
            {
                // Text, a five-digit number bounded by non-digits, more text: "Firma A, Weg 1,
                // 12345 Ort" matches, while a plain "12345 Ort" does not because nothing precedes
                // the digits.
                Regex rgxSenderInAddressLines = new Regex(@"^\S+[\s\S]*[^\d]\d{5}[^\d][\s\S]*\S+");
                if (rgxSenderInAddressLines.IsMatch(senderLine))
                {
                    senderLines.Clear();
                    senderLines.Add(senderLine);

                    for (int i = 1; i < this.AddressLines.Count(); i++)
                    {
                        addressLines.Add(this.AddressLines[i]);
                    }

                    return;
                }
            }

            addressLines.AddRange(this.AddressLines);
        } //private void RebuildAdressLines(List<string> senderLines, List<string> addressLines)

        /// <summary>
        /// Writes lines onto the first page in Arial. bounds.Top holds the PDF y of the area's
        /// lower edge and bounds.Bottom its upper edge (see AreaToRectangleF). With fromBottom the
        /// last line sits on the lower edge and earlier lines stack upward by fontSize plus
        /// lineSpacing; otherwise the first line starts one line height below the upper edge and
        /// lines go down. Any exception yields null.
        /// </summary>
        private byte[] PasteText(byte[] pdfContent, Area area, List<string> lines, float fontSize, float lineSpacing = 0f, bool fromBottom = false)
        {
            try
            {
                PdfDocument pdfDocument = PdfDocument.Load(pdfContent);
                PdfPage page = pdfDocument.Pages[0];
                PdfFont pdfFont = PdfFont.CreateFont(pdfDocument, "Arial");

                RectangleF bounds = AreaToRectangleF(pdfDocument, 1, area);

                using (MemoryStream stream = new MemoryStream())
                {
                    for (int i = 0; i < lines.Count; i++)
                    {
                        float x = bounds.Left;
                        float y = 0f;
                        string text = "";

                        if (fromBottom)
                        {
                            y = bounds.Top + ((fontSize + lineSpacing) * i);
                            text = lines[lines.Count - i - 1];
                        }
                        else
                        {
                            y = bounds.Bottom - (((fontSize + lineSpacing) * (i+1)));
                            text = lines[i];
                        }

                        PdfTextObject textObject = PdfTextObject.Create(text, x, y, pdfFont, fontSize);
                        textObject.FillColor = FS_COLOR.Black;
                        textObject.StrokeColor = FS_COLOR.Black;
                        page.PageObjects.Add(textObject);
                    }

                    page.GenerateContent();
                    pdfDocument.Save(stream);
                    pdfDocument.Dispose();

                    return stream.ToArray();
                }
            }
            catch (Exception)
            {
                return null;
            }
        } //private byte[] PasteText(byte[] pdfContent, Area area, List<string> lines, float fontSize, float lineSpacing = 0f, bool fromBottom = false)

        /// <summary>
        /// The rectangle's Y is the page height minus PointsBottom, so it uses the PDF's bottom-up
        /// y axis; pageNumber is one-based.
        /// </summary>
        public static RectangleF AreaToRectangleF(PdfDocument document, int pageNumber, Area area)
        {
            FS_SIZEF pageSize = document.GetPageSizeByIndex(pageNumber - 1);
            float y = pageSize.Height - area.PointsBottom;

            return new RectangleF(area.PointsLeft, y, area.PointsWidth, area.PointsHeight);
        } //public static RectangleF AreaToRectangleF(PdfDocument document, int pageNumber, Area area)

        /// <summary>
        /// Only for DE: an optional "D-" or "D " prefix is skipped, the next five characters become
        /// the zip code and everything from one character after them the city; e.g. "D-12345 Ort"
        /// gives "12345" and "Ort". Other countries leave both null, and ValidateRecipient checks
        /// the zip code only for DE.
        /// </summary>
        private void ExtractZipCodeCity(string line)
        {
            this.Letter.ZipCode = null;
            this.Letter.City = null;

            if (this.CountryIso2 == "DE")
            {
                int offset = 0;

                // The prefix check looks at the first two characters; with a prefix the zip code
                // starts at index 2.
                if((new List<string>() { "D-", "D " }).Contains(line.Substring(0, 2)))
                {
                    offset = 2;
                }

                int length = 5 + offset;

                if (line.Length >= length)
                {
                    this.Letter.ZipCode = line.Substring(offset, 5);
                }

                if (line.Length >= (length + 2))
                {
                    this.Letter.City = line.Substring(6 + offset).Trim();
                }
            }
        } //private void ExtractZipCodeCity(string line)

        /// <summary>
        /// Only for DE. When the regex match contains "Nummer", "Zi." or "Nr." the whole match
        /// becomes the house number. Otherwise characters are stripped from the front of the match
        /// until the first digit, which starts the house number, and the rest of the line is the
        /// street; e.g. a match " 12a" gives house number "12a". A match without digits makes the
        /// whole line the street.
        /// </summary>
        private void ExtractStreetName(string line)
        {
            this.Letter.StreetName = null;
            this.Letter.HouseNumber = null;

            if (this.CountryIso2 == "DE")
            {
                Regex rgxHnr = new Regex(@"\d*([A-Za-z]*)([|/\\zimernur.\-\s \d]+)([A-Za-z ]*)$", RegexOptions.IgnoreCase);

                Match matches = rgxHnr.Match(line);
                string matchesString;
                string[] searchIfExists = { "Nummer", "Zi.", "Nr." };
                bool searchFound = false;
                foreach (string search in searchIfExists)
                {
                    if (matches.ToString().Contains(search))
                    {
                        searchFound = true;
                    }
                }
                
                if(searchFound)
                {
                    this.Letter.HouseNumber = matches.ToString();
                    int strassenLength = (line.Length - matches.Length);
                    this.Letter.StreetName = line.Substring(0, strassenLength);
                }
                else
                {
                    
                    matchesString = matches.ToString();
                    string matchesStringSearch = matches.ToString();
                    for(int i = 0; i < matchesStringSearch.Length; i++)
                    {
                        char charactersCheck = matchesStringSearch[i];
                        if(Char.IsNumber(charactersCheck))
                        {
                            this.Letter.HouseNumber = matchesString;
                            int strassenLength = (line.Length - this.Letter.HouseNumber.Length);
                            this.Letter.StreetName = line.Substring(0, strassenLength);
                            break;
                        }

                        matchesString = matchesString.TrimStart(charactersCheck);
                    }

                    if (string.IsNullOrEmpty(matchesString))
                    {
                        this.Letter.StreetName = line;
                    }
                }

                if (this.Letter.StreetName != null)
                {
                    this.Letter.StreetName = this.Letter.StreetName.Trim();
                }

                if (this.Letter.HouseNumber != null)
                {
                    this.Letter.HouseNumber = this.Letter.HouseNumber.Trim();
                }
            }
        } //private void ExtractStreetName(string line)

        private void ExtractPersonalData(int maxLine)
        {
            this.Letter.Salutation = null;
            this.Letter.Title = null;
            this.Letter.FirstName = null;
            this.Letter.LastName = null;
            this.Letter.Company = null;

            if (this.CountryIso2 == "DE")
            {
                this.Letter.Salutation = this.GetSalutation(this.AddressLines[0]);

                string nameLine;
                int firstNameLine;

                int contactLineIndex = this.FindContactLine(maxLine);
                if (contactLineIndex > 0)
                {
                    // A company line that is only a salutation, such as "Firma", leaves the
                    // company empty, so the next line is used.
                    this.Letter.Company = RemoveSalutation(this.AddressLines[0]);
                    if ((string.IsNullOrEmpty(this.Letter.Company)) && (this.AddressLines.Length > 1))
                    {
                        this.Letter.Company = this.AddressLines[1].Trim();
                    }

                    nameLine = this.RemoveContactSalutation(this.AddressLines[contactLineIndex]);
                }
                else
                {
                    nameLine = RemoveSalutation(this.AddressLines[0]);
                }
                firstNameLine = contactLineIndex;

                // When the name line held only a salutation, the name is taken from the next line,
                // as long as it is still inside the name block.
                if ((string.IsNullOrEmpty(nameLine)) && (maxLine > contactLineIndex))
                {
                    firstNameLine++;
                    nameLine = this.AddressLines[firstNameLine].Trim();
                }

                if (!string.IsNullOrEmpty(nameLine))
                {
                    this.Letter.Title = GetTitle(nameLine);

                    nameLine = RemoveTitle(nameLine);
                    if ((string.IsNullOrEmpty(nameLine)) && (maxLine > firstNameLine))
                    {
                        firstNameLine++;
                        nameLine = this.AddressLines[firstNameLine].Trim();
                    }

                    if (!string.IsNullOrEmpty(nameLine))
                    {
                        this.Letter.FirstName = GetFirstName(nameLine);
                        this.Letter.LastName = GetLastName(nameLine);
                    }
                }

                // The last name-block line becomes AddressAddon only when it lies below the line
                // used for the name.
                if (maxLine > firstNameLine)
                {
                    this.Letter.AddressAddon = AddressLines[maxLine].Trim();
                }
            }
        } //private void ExtractPersonalData(int maxLine)

        private int FindContactLine(int maxLine)
        {
            List<string> salutations = new List<string>();
            if (this.CountryIso2 == "DE")
            {
                salutations = new List<string>() { "Herr", "Herrn", "Frau", "c/o", "z.Hd." };
            }

            for (int i = 1; i <= maxLine; i++)
            {
                foreach (string s in salutations.OrderByDescending(s => s.Length))
                {
                    if (StartsWithSalutation(AddressLines[i].Trim(), s))
                    {
                        return i;
                    }
                }
            }

            return 0;
        } //private int FindContactLine(int maxLine)

        private string RemoveContactSalutation(string line)
        {
            List<string> salutations = new List<string>();
            if (this.CountryIso2 == "DE")
            {
                salutations = new List<string>() { "Herr", "Herrn", "Frau", "c/o", "z.Hd." };
            }

            string lt = line.Trim();

            foreach (string s in salutations.OrderByDescending(s => s.Length))
            {
                if (StartsWithSalutation(lt, s))
                {
                    return lt.Substring(s.Length, lt.Length - s.Length).Trim();
                }
            }

            return lt;
        } //private string RemoveContactSalutation(string line)

        /// <summary>
        /// A whole-line match is returned first, then the longest salutation that starts the line
        /// as its own word; e.g. "Herrn und Frau X" gives "Herrn und Frau", not "Herrn". Returns
        /// null for other countries or no match.
        /// </summary>
        private string GetSalutation(string line)
        {
            List<string> salutations = new List<string>();
            if (this.CountryIso2 == "DE")
            {
                salutations = new List<string>() { "An", "Fam.", "Familie", "Herr", "Herrn", "Frau", "Herr und Frau", "Herrn und Frau", "Eheleute", "Fa.", "Firma" };
            }

            string lt = line.Trim();

            if (salutations.Contains(lt))
            {
                return lt;
            }

            foreach (string s in salutations.OrderByDescending(s => s.Length))
            {
                if (StartsWithSalutation(lt, s))
                {
                    return s;
                }
            }

            return null;
        } //private string GetSalutation(string line)

        // A salutation starts the line as a word of its own: "Frau Meier", not "Frauke Meier"; one ending in a dot may run on.
        private static bool StartsWithSalutation(string line, string salutation)
        {
            return (line.IndexOf(salutation) == 0) && (salutation.EndsWith(".") || (line.Length == salutation.Length) || char.IsWhiteSpace(line[salutation.Length]));
        } //private static bool StartsWithSalutation(string line, string salutation)

        /// <summary>
        /// Returns null when the line is only the salutation, otherwise the rest after it; a dotted
        /// salutation followed directly by text, such as "Fa.X", has no following space and the
        /// line is returned unchanged.
        /// </summary>
        private string RemoveSalutation(string line)
        {
            string salutation = this.GetSalutation(line);

            string lt = line.Trim();

            if (salutation == null)
            {
                return lt;
            }

            if (lt == salutation)
            {
                return null;
            }

            if (lt.IndexOf(salutation + " ") != 0)
            {
                return lt;
            }

            return lt.Substring(salutation.Length, lt.Length - salutation.Length).Trim();
        } //private string RemoveSalutation(string line)

        /// <summary>
        /// Everything up to and including the last dot is the title, e.g. "Prof. Dr. Vorname
        /// Nachname" gives "Prof. Dr."; a line without a dot has no title.
        /// </summary>
        private string GetTitle(string line)
        {
            string lt = line.Trim();

            if (this.CountryIso2 == "DE")
            {
                int i = lt.LastIndexOf(".");
                if (i == -1)
                {
                    return null;
                }

                return lt.Substring(0, i + 1).TrimEnd();
            }

            return null;
        } //private string GetTitle(string line)

        /// <summary>
        /// Returns null when the line is the title alone, which makes ExtractPersonalData move to
        /// the next line.
        /// </summary>
        private string RemoveTitle(string line)
        {
            string title = this.GetTitle(line);

            string lt = line.Trim();

            if (title == null)
            {
                return lt;
            }

            if (lt == title)
            {
                return null;
            }

            if (lt.IndexOf(title + " ") != 0)
            {
                return lt;
            }

            return lt.Substring(title.Length, lt.Length - title.Length).Trim();
        } //private string RemoveTitle(string line)

        /// <summary>
        /// First word only; a single word gives no first name and is taken whole by GetLastName.
        /// </summary>
        private string GetFirstName(string line)
        {
            string lt = line.Trim();

            int i = lt.IndexOf(" ");
            if (i == -1)
            {
                return null;
            }

            return lt.Substring(0, i).Trim();
        } //private string GetFirstName(string line)

        private string GetLastName(string line)
        {
            string lt = line.Trim();

            int i = lt.IndexOf(" ");
            if (i == -1)
            {
                return lt;
            }

            return lt.Substring(i, lt.Length - i).Trim();
        } //private string GetLastName(string line)

        /// <summary>
        /// Splits the text into trimmed non-blank lines and removes a leading sender line,
        /// returning the remaining lines each followed by a newline. The first line counts as
        /// sender when it matches the sender pattern, and then also becomes PostalSender if none is
        /// set, or when it equals the current PostalSender. Empty input leaves one empty line,
        /// which ParseAddress reports as unknown country.
        /// </summary>
        private string SetAddress(string text)
        {
            string fixedPostalAddress = "";

            if (String.IsNullOrEmpty(text))
            {
                this.log.Debug(String.Format("{0}: SetAddress: text ist null oder leer.", this.Id));

                this.AddressLines = new string[] { "" };
            }
            else
            {
                //analyze address lines
                this.AddressLines = text.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                // Splitting keeps lines made only of spaces; they are dropped here before
                // trimming.
                this.AddressLines = this.AddressLines.Where(w => !string.IsNullOrWhiteSpace(w)).ToArray();

                if (this.AddressLines.Length > 0)
                {
                    int removeLines;
                    for (int i = 0; i < AddressLines.Length; i++)
                    {
                        AddressLines[i] = AddressLines[i].Trim();
                    }

                    removeLines = 0;

                    // Same pattern as in RebuildAdressLines, so a ZIP-city line standing alone is
                    // never taken for a sender.
                    Regex rgxSenderInAddressLines = new Regex(@"^\S+[\s\S]*[^\d]\d{5}[^\d][\s\S]*\S+");
                    if (rgxSenderInAddressLines.IsMatch(this.AddressLines[0]))
                    {
                        removeLines = 1;

                        if (string.IsNullOrWhiteSpace(this.PostalSender))
                        {
                            this.PostalSender = this.AddressLines[0];
                        }
                    }

                    if (this.PostalSender == this.AddressLines[0])
                    {
                        // Also removes a first line equal to the sender, e.g. one set as
                        // PostalSender by an earlier call.
                        removeLines = 1;
                    }

                    // E.g. four lines with a sender line are shifted down one place and the array
                    // is then shortened to three.
                    for (int i = 0; i < AddressLines.Length - removeLines; i++)
                    {
                        AddressLines[i] = AddressLines[i + removeLines];
                        fixedPostalAddress = fixedPostalAddress + AddressLines[i] + Environment.NewLine;
                    }

                    if (removeLines > 0)
                    {
                        Array.Resize(ref AddressLines, AddressLines.Length - removeLines);
                    }
                }
                else
                {
                    this.log.Debug(String.Format("{0}: SetAddress: text enthält keine oder nur leere Zeilen.", this.Id));
                    this.AddressLines = new string[] { "" };
                }
            }

            return fixedPostalAddress;
        } //private string SetAddress(string text)

        /// <summary>
        /// Works from the bottom of AddressLines: the last line may name a country, the zip/city
        /// line comes next, the line above it is the street, and the lines above that hold name
        /// data. Each failure adds a parsing message, highlights the address area and returns
        /// without setting AddressIsParsed. More than six lines fail after the Letter fields are
        /// already filled. E.g. a last line matching a country entry sets offset 1, so the zip line
        /// is the second-to-last line.
        /// </summary>
        private void ParseAddress()
        {
            this.ErrorMessages.RemoveAll(e => e.ErrorSource == ErrorSources.AddressParsing);
            this.RemoveContentArea(a => ((a.Type == ContentAreaType.HighlightDocument) && (a.Page == 0) && (a.Name == "Adresse")));
            this.Flags.SetAddressNotParsed();

            if (this.Letter == null)
            {
                this.log.Debug(String.Format("{0}: ParseAddress: Letter ist null.", this.Id));
                this.ErrorMessages.Add(new ErrorMessage(ErrorSources.AddressParsing, "Das Dokument enthält keinen Brief, es kann keine Adresse verarbeitet werden."));
                return;
            }

            // A single extracted line that SetAddress removed as sender, e.g. only "Firma A, 12345
            // Ort", leaves no lines and gives -1 here.
            int lastAdressLine = this.AddressLines.Length - 1;
            if (lastAdressLine < 0)
            {
                this.log.Debug(String.Format("{0}: ParseAddress: Dokument enthält keine Adresszeilen.", this.Id));
                this.ErrorMessages.Add(new ErrorMessage(ErrorSources.AddressParsing, "Das Dokument enthält keine Adresse im Adressbereich."));
                this.AddContentAreaToHighlight(this._ContentAreas.Find(a => a.Name == "Adresse"), ContentAreaType.HighlightDocument, 0, HighlightColorWarning);
                return;
            }

            if (this.Countries == null)
            {
                this.Countries = new List<ClientOpenApi.CountryInfo>();
            }

            // Country values are cleared first so a failed parse never keeps the previous country.
            this.CountryIso2 = null;
            this.CountryName = null;
            int countryNameOffset = 0;
            // Country names must be stored upper case, since the trimmed last line is upper-cased
            // and compared for exact equality.
            ClientOpenApi.CountryInfo country = this.Countries.Where(c => c.Name == this.AddressLines[lastAdressLine].Trim().ToUpper()).FirstOrDefault();
            if (country != null)
            {
                this.CountryIso2 = country.Iso2;
                this.CountryName = country.Name;
                countryNameOffset = 1;
            }
            else
            {
                //Versuch die Anschrift als deutsche Anschrift (PLZ-Ort-Zeile) zu validieren, wenn der Empfängerstaat nicht bekannt ist: https://de.wikipedia.org/wiki/Postleitzahl_(Deutschland)
                Regex rgxZipCodeCityDE = new Regex(@"^((D-)|(D ))*\d{5}\s+[A-Za-z0-9ÄÖÜäöüß_]+");
                // The pattern allows an optional "D-" or "D " prefix, then five digits, whitespace
                // and a word; "12345 Ort" and "D-12345 Ort" match, "1234 Ort" does not. A match
                // assumes Germany without a country line.
                if (rgxZipCodeCityDE.IsMatch(this.AddressLines[lastAdressLine]))
                {
                    this.CountryIso2 = "DE";
                    this.CountryName = "DEUTSCHLAND";
                }
                else
                {
                    this.log.Debug(String.Format("{0}: ParseAddress: Land kann nicht identifiziert werden (unbekannter Land Name oder keine gültige PLZ-Ort Zeile für DE.", this.Id));
                    this.ErrorMessages.Add(new ErrorMessage(ErrorSources.AddressParsing, "Unbekanntes Land bzw. PLZ-Ort Zeile inkorrekt."));
                    this.AddContentAreaToHighlight(this._ContentAreas.Find(a => a.Name == "Adresse"), ContentAreaType.HighlightDocument, 0, HighlightColorWarning);
                    return;
                }
            }

            // At least one line must stand above the zip/city line to serve as street line.
            if (lastAdressLine - countryNameOffset < 1)
            {
                this.log.Debug(String.Format("{0}: ParseAddress: Adresse enthält keine Zeile vor der PLZ-Ort Zeile.", this.Id));
                this.ErrorMessages.Add(new ErrorMessage(ErrorSources.AddressParsing, "Die Adresse ist unvollständig."));
                this.AddContentAreaToHighlight(this._ContentAreas.Find(a => a.Name == "Adresse"), ContentAreaType.HighlightDocument, 0, HighlightColorWarning);
                return;
            }

            this.ExtractZipCodeCity(this.AddressLines[lastAdressLine - countryNameOffset]);
            this.ExtractStreetName(this.AddressLines[lastAdressLine - countryNameOffset - 1]);
            this.ExtractPersonalData(lastAdressLine - countryNameOffset - 2);

            if (String.IsNullOrEmpty(this.PostalAddress))
            {
                this.Letter.Subject = "";
            }
            else
            {
                // The subject shows the cleaned address on one line, joined with "|".
                this.Letter.Subject = "Brief an: " + this.PostalAddress.Replace(Environment.NewLine, "|");
            }

            if (this.AddressLines.Length > 6)
            {
                this.log.Debug(String.Format("{0}: ParseAddress: Address lines is more than 6 lines", this.Id));
                this.ErrorMessages.Add(new ErrorMessage(ErrorSources.AddressParsing, "Die Adresse darf maximal 6 Zeilen enthalten."));
                this.AddContentAreaToHighlight(this._ContentAreas.Find(a => a.Name == "Adresse"), ContentAreaType.HighlightDocument, 0, HighlightColorWarning);
                return;
            }

            this.Flags.SetAddressIsParsed();
        } //private void ParseAddress()

        /// <summary>
        /// Sender checks run only when the output defines an optimisation area; otherwise any
        /// sender, even an empty one, is valid. A valid sender needs text, a five-digit zip code
        /// not starting with 00 and bounded by non-digits, and more text; "Firma A, 12345 Ort"
        /// passes, "Firma A, 00123 Ort" fails.
        /// </summary>
        private void ValidateSender()
        {
            this.ErrorMessages.RemoveAll(e => e.ErrorSource == ErrorSources.SenderValidation);
            this.RemoveContentArea(a => ((a.Type == ContentAreaType.HighlightDocument) && (a.Page == 0) && (a.Name == "Absender")));
            this.Flags.SetSenderIsNotValid();

            if (this.OptimizeAddressAreaSettingValue != null)
            {
                Regex rgxSender = new Regex(@"^\S+[\s\S]*[^\d]((0[1-9])|([1-9]\d))\d{3}[^\d][\s\S]*\S+");

                bool senderIsValid = true;
                if (string.IsNullOrEmpty(this.PostalSender))
                {
                    this.log.Debug(String.Format("{0}: ValidateAddress: Absender nicht gefunden.", this.Id));
                    this.ErrorMessages.Add(new ErrorMessage(ErrorSources.SenderValidation, "Das Dokument enthält keinen Absender."));
                    senderIsValid = false;
                }
                else if (!rgxSender.IsMatch(this.PostalSender))
                {
                    this.log.Debug(String.Format("{0}: ValidateAddress: Absender ungültig.", this.Id));
                    this.ErrorMessages.Add(new ErrorMessage(ErrorSources.SenderValidation, "Das Dokument enthält keinen gültigen Absender."));
                    senderIsValid = false;
                }

                if (!senderIsValid)
                {
                    this.AddContentAreaToHighlight(this._ContentAreas.Find(a => a.Name == "Absender"), ContentAreaType.HighlightDocument, 0, HighlightColorError);
                    return;
                }
            }

            this.Flags.SetSenderIsValid();
        } //private void ValidateSender()

        /// <summary>
        /// Requires a parsed address. For DE the zip code must be exactly five digits and must not
        /// start with 00, e.g. "01234" passes and "00999" fails; other countries pass except for
        /// one output name that rejects foreign addresses. Errors highlight the address area in the
        /// error colour.
        /// </summary>
        private void ValidateRecipient()
        {
            int errors = 0;

            this.ErrorMessages.RemoveAll(e => e.ErrorSource == ErrorSources.AdressValidation);
            this.Flags.SetRecipientIsNotValid();

            if (!this.Flags.AddressIsParsed)
            {
                this.log.Debug(String.Format("{0}: ValidateAddress: Adresse nicht geparsed.", this.Id));
                this.ErrorMessages.Add(new ErrorMessage(ErrorSources.AdressValidation, "Das Dokument enthält keine verarbeitete Adresse."));
                return;
            }

            if (this.CountryIso2 == "DE")
            {
                if (this.Letter.ZipCode == null)
                {
                    this.log.Debug(String.Format("{0}: ValidateAddress: Letter.ZipCode ist null.", this.Id));
                    this.ErrorMessages.Add(new ErrorMessage(ErrorSources.AdressValidation, "Die Adresse enthält keine Postleitzahl."));
                    errors++;
                }
                else
                {
                    Regex rgxZipCodeFiveDigits = new Regex(@"^([\d]{5})$");
                    if (!rgxZipCodeFiveDigits.IsMatch(this.Letter.ZipCode))
                    {
                        this.log.Debug(String.Format("{0}: ValidateAddress: Letter.ZipCode besteht nicht aus 5 Ziffern ({1}).", this.Id, this.Letter.ZipCode));
                        this.ErrorMessages.Add(new ErrorMessage(ErrorSources.AdressValidation, "Die Postleitzahl (" + this.Letter.ZipCode + ") muss aus exakt fünf Ziffern bestehen."));
                        errors++;
                    }
                    else
                    {
                        Regex rgxZipCodeFirstNumberAndSecondNumber = new Regex(@"^(((0[1-9]{1})|([1-9]{1}[\d]{1}))[\d]{3})$");
                        if (!rgxZipCodeFirstNumberAndSecondNumber.IsMatch(this.Letter.ZipCode))
                        {
                            this.log.Debug(String.Format("{0}: ValidateAddress: Letter.ZipCode ist keine gültige PLZ ({1}).", this.Id, this.Letter.ZipCode));
                            this.ErrorMessages.Add(new ErrorMessage(ErrorSources.AdressValidation, "Die Postleitzahl (" + this.Letter.ZipCode + ") ist ungültig."));
                            errors++;
                        }
                    }
                }
            }
            else
            {
                if (this.OutputName == "EPost API")
                {
                    this.log.Debug(String.Format("{0}: ValidateAddress: Auslandsversand über EPost API nicht möglich.", this.Id));
                    this.ErrorMessages.Add(new ErrorMessage(ErrorSources.AdressValidation, "Die Anschrift wurde als Auslandsadresse erkannt. Versand ins Ausland ist nicht möglich."));
                    errors++;
                }
            }

            if (errors > 0)
            {
                this.AddContentAreaToHighlight(this._ContentAreas.Find(a => a.Name == "Adresse"), ContentAreaType.HighlightDocument, 0, HighlightColorError);
                return;
            }

            this.Flags.SetRecipientIsValid();
        } //private void ValidateRecipient()

        /// <summary>
        /// Decides which area groups apply: with a blank Bzl the Default group; with a Bzl starting
        /// with "einschreiben" the BZL.DE group for DE and the BZL.XQ group for any other or
        /// unknown country; any other Bzl value selects no area. isAttachment chooses the
        /// Attachment or Document variant.
        /// </summary>
        private bool AreaShouldBeValidateted(ContentArea area, string outputName, string countryIso2, bool isAttachment)
        {
            if (area == null)
            {
                return false;
            }

            if (String.IsNullOrWhiteSpace(outputName))
            {
                return false;
            }

            if (isAttachment)
            {
                if (!String.IsNullOrWhiteSpace(this.Bzl))
                {
                    if (this.Bzl.ToLower().StartsWith("einschreiben"))
                    {
                        if (countryIso2 == "DE")
                        {
                            if (area.Group == "BZL.DE.Attachment")
                            {
                                return true;
                            }
                        }
                        else
                        {
                            if (area.Group == "BZL.XQ.Attachment")
                            {
                                return true;
                            }
                        }
                    }
                }
                else
                {
                    if (area.Group == "Default.Attachment")
                    {
                        return true;
                    }
                }
            }
            else
            {
                if (!String.IsNullOrWhiteSpace(Bzl))
                {
                    if (this.Bzl.ToLower().StartsWith("einschreiben"))
                    {
                        if (countryIso2 == "DE")
                        {
                            if (area.Group == "BZL.DE.Document")
                            {
                                return true;
                            }
                        }
                        else
                        {
                            if (area.Group == "BZL.XQ.Document")
                            {
                                return true;
                            }
                        }
                    }
                }
                else
                {
                    if (area.Group == "Default.Document")
                    {
                        return true;
                    }
                }
            }

            return false;
        } //private bool AreaShouldBeValidateted(ContentArea area, string outputName, string countryIso2, bool isAttachment)

        /// <summary>
        /// Copies the area's box with a new type, page, colour and id; an existing highlight with
        /// the same name, page, type and id suppresses the copy, so repeated validation does not
        /// stack duplicates. Null areas are only logged.
        /// </summary>
        private void AddContentAreaToHighlight(ContentArea area, ContentAreaType type, int page, Color color, int id = 0)
        {
            if (area == null)
            {
                this.log.Debug(String.Format("{0}: AddContentAreaToHighlight: area ist null.", this.Id));
                return;
            }

            if (this._ContentAreas.Find(a => (a.Name == area.Name) & (a.Page == page) & (a.Type == type) & (a.Id == id)) == null)
            {
                this._ContentAreas.Add(new ContentArea(area.Group, area.Name, page, type, area.Left, area.Top, area.Right, area.Bottom, color, id));
            }
        } //private void AddContentAreaToHighlight(ContentArea area, ContentAreaType type, int page, Color color, int id = 0)

        /// <summary>
        /// Renders each page at most once per cache dictionary (the caller disposes the bitmaps)
        /// and scans the area's pixel box column by column. The first pixel that counts as content
        /// adds one unique message and highlight and ends the scan, so the result is 0 or 1. E.g.
        /// with factor 3 an area from Left 20 to Right 108 scans pixel columns 60 to 323.
        /// </summary>
        private int ValidateContentAreaVsPageImage(PdfDocument pdf, Dictionary<int, Bitmap> pageImageCache, ContentArea contentArea, int page, ContentAreaType type, int id = 0)
        {
            int rErrors = 0;

            string documentTag = "Dokument";

            if (type == ContentAreaType.HighlightAttachment)
            {
                documentTag = "Anhang";
            }

            // Ids above zero are added to the tag, e.g. "Anhang 2"; the resulting message text is
            // also searched by OptimizeAddressPossible.
            if (id > 0)
            {
                documentTag = String.Format("{0} {1}", documentTag, id);
            }

            if (pdf == null)
            {
                this.log.Debug(String.Format("{0}: ValidateContentAreaVsPage: pdf ist null.", this.Id));
                return 0;
            }

            if (contentArea == null)
            {
                this.log.Debug(String.Format("{0}: ValidateContentAreaVsPage: area ist null.", this.Id));
                return 0;
            }

            // Keys are page indices, so several areas checked on the same page share one
            // rendering.
            if (!pageImageCache.Keys.Contains(page))
            {
                int width = (int)(Layouts.A4Portrait.Size.Width * this.Options.ValidatePdfImageScaleFactor);
                int height = (int)(Layouts.A4Portrait.Size.Height * this.Options.ValidatePdfImageScaleFactor);
                using (PdfBitmap bitmap = new PdfBitmap(width, height, true))
                {
                    pdf.Pages[page].Render(bitmap, 0, 0, width, height, PageRotate.Normal, RenderFlags.FPDF_PRINTING);
                    pageImageCache.Add(page, new Bitmap(bitmap.Image));
                }
            }

            Area area = new Area
            {
                PointsLeft = contentArea.Left,
                PointsTop = PageHeightPoints - contentArea.Top,
                PointsWidth = (contentArea.Right - contentArea.Left),
                PointsHeight = Math.Abs(contentArea.Top - contentArea.Bottom)
            };

            bool errorFound = false;
            // maxX and maxY are exclusive; the loops stop one pixel before them.
            int maxX = (int)(this.Options.ValidatePdfImageScaleFactor * area.Right);
            int maxY = (int)(this.Options.ValidatePdfImageScaleFactor * area.Bottom);
            for (int x = (int)(this.Options.ValidatePdfImageScaleFactor * area.Left); x < maxX; x++)
            {
                for (int y = (int)(this.Options.ValidatePdfImageScaleFactor * area.Top); y < maxY; y++)
                {
                    Color c = pageImageCache[page].GetPixel(x, y);

                    if (c.A >= this.Options.ValidatePdfAlphaValueLimit)
                    {
                        if (c.R < this.Options.ValidatePdfColorValueLimit || c.G < this.Options.ValidatePdfColorValueLimit || c.B < this.Options.ValidatePdfColorValueLimit)
                        {
                            this.AddUniqueErrorMessage(ErrorSources.PdfValidation, String.Format("{0} Seite {1}: Inhalt verletzt Sperrfläche {2}.", documentTag, page + 1, contentArea.Name));
                            this.AddContentAreaToHighlight(contentArea, type, page,HighlightColorError, id);
                            rErrors++;
                            errorFound = true;
                            break;
                        }
                    }
                }

                if (errorFound)
                {
                    break;
                }
            }

            return rErrors;
        } //private int ValidateContentAreaVsPageImage(PdfDocument pdf, Dictionary<int, Bitmap> pageImageCache, ContentArea contentArea, int page, ContentAreaType type, int id = 0)

        /// <summary>
        /// Cheap pre-check before rendering: true when any object on the page has a bounding box
        /// overlapping the area.
        /// </summary>
        private bool ContentAreaIntersectsObject(PdfDocument pdf, ContentArea area, int page)
        {
            if (area == null)
            {
                return false;
            }

            if (pdf == null)
            {
                return false;
            }

            foreach (PdfPageObject o in pdf.Pages[page].PageObjects)
            {
                if (ContentAreaObjectIntersect(area, o))
                {
                    return true;
                }
            }

            return false;
        } //private bool ContentAreaIntersectsObject(PdfDocument pdf, ContentArea area, int page)

        /// <summary>
        /// Rejects only when the area lies completely to one side of the bounding box, with both of
        /// its edges beyond the same box edge; all other cases, including edges that just touch,
        /// count as overlap.
        /// </summary>
        private bool ContentAreaObjectIntersect(ContentArea area, PdfPageObject o)
        {
            if (area == null)
            {
                this.log.Debug(String.Format("{0}: ContentAreaObjectIntersect: area ist null.", this.Id));
                return false;
            }

            if (o == null)
            {
                this.log.Debug(String.Format("{0}: ContentAreaObjectIntersect: o ist null.", this.Id));
                return false;
            }

            if (area.Left > o.BoundingBox.left)
            {
                if (area.Left > o.BoundingBox.right)
                {
                    return false;
                }
            }

            if (area.Right < o.BoundingBox.left)
            {
                if (area.Right < o.BoundingBox.right)
                {
                    return false;
                }
            }

            if (area.Top < o.BoundingBox.top)
            {
                if (area.Top < o.BoundingBox.bottom)
                {
                    return false;
                }
            }

            if (area.Bottom > o.BoundingBox.top)
            {
                if (area.Bottom > o.BoundingBox.bottom)
                {
                    return false;
                }
            }

            return true;
        } //private bool ContentAreaObjectIntersect(ContentArea area, PdfPageObject o)

        /// <summary>
        /// Priority: sent gives "versendet", an invalid PDF or address gives "fehlerhaft", then any
        /// of the three modification flags gives "modifiziert", otherwise "versandfertig". IsValid
        /// itself is not consulted.
        /// </summary>
        private void SetStatusText()
        {
            if (this.Flags.IsSent)
            {
                this.StatusText = "versendet";
                return;
            }

            if (!this.Flags.PdfIsValid)
            {
                this.StatusText = "fehlerhaft";
                return;
            }

            if (!this.Flags.AddressIsValid)
            {
                this.StatusText = "fehlerhaft";
                return;
            }

            this.StatusText = "versandfertig";

            if (this.Flags.AddressIsOptimized || this.Flags.AttachmentsAreOptimized || this.Flags.ContentIsMoved)
            {
                this.StatusText = "modifiziert";
            }
        } //private void SetStatusText()

        #endregion

        /// <summary>
        /// Static step tables: MoveContent reads Original and writes ContentMoved (order 1),
        /// Overlay reads ContentMoved and writes AddedOverlay (2), AddressAdjustment reads
        /// AddedOverlay and writes AddressAdjusted (3). AddressAdjustedSender and Final are filled
        /// only by SetPdfContent's cascade.
        /// </summary>
        private static Dictionary<ProcessStepId, ContentLevel> ProcessStepSource = new Dictionary<ProcessStepId, ContentLevel>
        {
            { ProcessStepId.MoveContent, ContentLevel.Original },
            { ProcessStepId.Overlay, ContentLevel.ContentMoved },
            { ProcessStepId.AddressAdjustment, ContentLevel.AddedOverlay }
        };

        private static Dictionary<ProcessStepId, ContentLevel> ProcessStepDestination = new Dictionary<ProcessStepId, ContentLevel>
        {
            { ProcessStepId.MoveContent, ContentLevel.ContentMoved },
            { ProcessStepId.Overlay, ContentLevel.AddedOverlay },
            { ProcessStepId.AddressAdjustment, ContentLevel.AddressAdjusted }
        };

        private static Dictionary<ProcessStepId, int> ProcessStepOrder = new Dictionary<ProcessStepId, int>
        {
            { ProcessStepId.MoveContent, 1 },
            { ProcessStepId.Overlay, 2 },
            { ProcessStepId.AddressAdjustment, 3 }
        };

        /// <summary>
        /// Clears the optimisation and sender-replacement flags first, so a run that does not
        /// adjust leaves none set. Adjustment happens when forced or when OptimizeAddressPossible
        /// agrees; a sender override goes through the PostalSender setter and is revalidated.
        /// Success marks the address optimised and extraction done and requires PDF validation
        /// again.
        /// </summary>
        private static Document.ProcessStepResult DoAddressAdjustment(Document document, byte[] sourceContent, AddressAdjustmentParameters parameters, out byte[] resultContent)
        {
            document.Flags.SetAddressIsNotOptimized();
            document.Flags.SetSenderIsNotReplaced();

            Document.ProcessStepResult result = Document.ProcessStepResult.OkNoChanges;
            if ((parameters.ForceAddressAdjustment) || (document.OptimizeAddressPossible()))
            {

                if (!string.IsNullOrWhiteSpace(parameters.Settings.Sender))
                {
                    if (parameters.Settings.OverwriteSender)
                    {
                        document.PostalSender = parameters.Settings.Sender.Trim();
                        document.Flags.SetSenderIsReplaced();
                    }
                }

                List<string> senderLines = new List<string>();
                List<string> addressLines = new List<string>();
                // Reads the possibly replaced sender and the cleaned address lines, so the
                // override above must come first.
                document.RebuildAdressLines(senderLines, addressLines); //aus Document oder Addresfenster

                bool coverSheetAdded;
                bool targetAreaMasked;
                result = DoAddressAdjustmentWork(sourceContent, parameters, document.Flags.ContentMovedHorizontal, document.Flags.ContentMovedVertical, document.Letter.Duplex, senderLines, addressLines, out resultContent, out coverSheetAdded, out targetAreaMasked);
                if (result == Document.ProcessStepResult.OkMadeChanges)
                {
                    document.Flags.SetAddressIsOptimized(coverSheetAdded, targetAreaMasked);
                    document.Flags.SetAddressExtractionDone();
                    document.Flags.SetRequiresPdfValidation();
                    document.SetStatusText();
                }
            }
            else
            {
                resultContent = sourceContent;
            }

            return result;
        } //private static Document.ProcessStepResult DoAddressAdjustment(Document document, byte[] sourceContent, AddressAdjustmentParameters parameters, out byte[] resultContent)

        /// <summary>
        /// Either inserts blank pages (two in duplex, one in simplex) or paints the sender and
        /// recipient output boxes white, shifted by the content offset, plus the target area when
        /// masking is requested. The sender is then printed bottom-up at 7 pt and the recipient
        /// top-down at 9 pt on page 1. A null result at either stage returns Failed with the source
        /// content.
        /// </summary>
        private static Document.ProcessStepResult DoAddressAdjustmentWork(byte[] sourceContent, AddressAdjustmentParameters parameters, int hOffset, int vOffset, bool duplex, List<string> senderLines, List<string> recipientLines, out byte[] resultContent, out bool coverSheetAdded, out bool targetAreaMasked)
        {
            coverSheetAdded = false;
            targetAreaMasked = false;

            // With a cover sheet no boxes are painted; the texts are printed on page 1 of the
            // extended content.
            if ((parameters.ForceCoverSheet) || (parameters.Settings.CoverSheet))
            {
                if (duplex)
                {
                    resultContent = Client.Helpers.PdfHelper.InsertEmptyPages(sourceContent, Layouts.A4Portrait, 2);
                }
                else
                {
                    resultContent = Client.Helpers.PdfHelper.InsertEmptyPages(sourceContent, Layouts.A4Portrait, 1);
                }
                coverSheetAdded = true;
            }
            else
            {
                Area rectangleAreaSender = GetAreaFromOutputArea(parameters.Settings.outputArea_sender, hOffset, vOffset);
                Area rectangleAreaRecipient = GetAreaFromOutputArea(parameters.Settings.outputArea_recipient, hOffset, vOffset);

                List<Area> rectangles = new List<Area> { rectangleAreaSender, rectangleAreaRecipient };

                if (parameters.MaskTargetArea)
                {
                    rectangles.Add(parameters.TargetArea);
                    targetAreaMasked = true;
                }

                resultContent = Client.Helpers.PdfHelper.DrawRectangles(sourceContent, rectangles, 1, Color.White);
            }

            if (resultContent == null)
            {
                resultContent = sourceContent;
                return Document.ProcessStepResult.Failed;
            }

            List<Client.Helpers.PdfHelper.PasteText> pasteList = new List<Client.Helpers.PdfHelper.PasteText>();
            pasteList.Add(new Client.Helpers.PdfHelper.PasteText { PageNumber = 1, Area = parameters.PrintSenderArea, Lines = senderLines, FontName = "Arial", FontSize = 7, LineSpacing = 1, FromBottom = true });
            pasteList.Add(new Client.Helpers.PdfHelper.PasteText { PageNumber = 1, Area = parameters.PrintRecipientArea, Lines = recipientLines, FontName = "Arial", FontSize = 9, LineSpacing = 1, FromBottom = false });

            resultContent = Client.Helpers.PdfHelper.PasteTextPdfium(resultContent, pasteList);

            if (resultContent == null)
            {
                resultContent = sourceContent;
                return Document.ProcessStepResult.Failed;
            }

            return Document.ProcessStepResult.OkMadeChanges;
        } //private static Document.ProcessStepResult DoAddressAdjustmentWork(byte[] sourceContent, AddressAdjustmentParameters parameters, int hOffset, int vOffset, bool duplex, List<string> senderLines, List<string> recipientLines, out byte[] resultContent, out bool coverSheetAdded, out bool targetAreaMasked)

        /// <summary>
        /// Zero offsets pass the source through as OkNoChanges after the moved flags are cleared; a
        /// successful move records the offsets and requires address extraction and PDF validation
        /// again, while a failed one leaves the flags cleared.
        /// </summary>
        private static Document.ProcessStepResult DoMoveContent(Document document, byte[] sourceContent, MoveContentParameters parameters, out byte[] resultContent)
        {
            document.Flags.SetContentIsNotMoved();

            Document.ProcessStepResult result;
            if ((parameters.HorizontalOffset != 0) || (parameters.VertialOffset != 0))
            {
                result = DoMoveContentWork(sourceContent, parameters, out resultContent);
                if (result == Document.ProcessStepResult.OkMadeChanges)
                {
                    document.Flags.SetContentMoved(parameters.HorizontalOffset, parameters.VertialOffset);
                    document.Flags.SetRequiresAddressExtraction();
                    document.Flags.SetRequiresPdfValidation();
                }
            }
            else
            {
                resultContent = sourceContent;
                result = Document.ProcessStepResult.OkNoChanges;
            }

            return result;
        } //private static Document.ProcessStepResult DoMoveContent(Document document, byte[] sourceContent, MoveContentParameters parameters, out byte[] resultContent)

        /// <summary>
        /// The vertical offset is negated for PdfHelper.MovePages; a null result returns Failed
        /// with the source unchanged.
        /// </summary>
        private static Document.ProcessStepResult DoMoveContentWork(byte[] sourceContent, MoveContentParameters parameters, out byte[] resultContent)
        {
            resultContent = Client.Helpers.PdfHelper.MovePages(sourceContent, parameters.HorizontalOffset, -parameters.VertialOffset, parameters.Pages, parameters.AllPages);

            if (resultContent == null)
            {
                resultContent = sourceContent;
                return Document.ProcessStepResult.Failed;
            }

            return Document.ProcessStepResult.OkMadeChanges;
        } //private static Document.ProcessStepResult DoMoveContentWork(byte[] sourceContent, MoveContentParameters parameters, out byte[] resultContent)

        /// <summary>
        /// Passes the letter's duplex setting to the overlay helper; without overlay content
        /// nothing changes.
        /// </summary>
        private static Document.ProcessStepResult DoOverlay(Document document, byte[] sourceContent, OverlayParameters parameters, out byte[] resultContent)
        {
            Document.ProcessStepResult result;
            if (parameters.OverlayContent != null)
            {
                result = DoOverlayWork(sourceContent, parameters, document.Letter.Duplex, out resultContent);
            }
            else
            {
                resultContent = sourceContent;
                result = Document.ProcessStepResult.OkNoChanges;
            }

            return result;
        } //private static Document.ProcessStepResult DoOverlay(Document document, byte[] sourceContent, OverlayParameters parameters, out byte[] resultContent)

        private static Document.ProcessStepResult DoOverlayWork(byte[] sourceContent, OverlayParameters parameters, bool duplex, out byte[] resultContent)
        {
            resultContent = Client.Helpers.PdfHelper.OverlayIText(sourceContent, parameters.OverlayContent, parameters.AllPages, duplex);
            if (resultContent == null)
            {
                resultContent = sourceContent;
                return Document.ProcessStepResult.Failed;
            }

            return Document.ProcessStepResult.OkMadeChanges;
        } //private static Document.ProcessStepResult DoOverlayWork(byte[] sourceContent, OverlayParameters parameters, bool duplex, out byte[] resultContent)

        /// <summary>
        /// Shifts the output box by the content offset and keeps its size, e.g. Left 20, Right 108
        /// and hOffset 2 give Left 22 and Width 88; a null area yields null.
        /// </summary>
        private static Area GetAreaFromOutputArea(ClientOpenApi.OutputArea outputArea, int hOffset = 0, int vOffset = 0)
        {
            if (outputArea == null)
            {
                return null;
            }

            return new Area
            {
                Left = (outputArea.Left + hOffset),
                Top = (outputArea.Top + vOffset),
                Width = Math.Abs(outputArea.Right - outputArea.Left),
                Height = Math.Abs(outputArea.Top - outputArea.Bottom)
            };
        } //private static Area GetAreaFromOutputArea(ClientOpenApi.OutputArea outputArea, int hOffset = 0, int vOffset = 0)

        /// <summary>
        /// Starts the chain at the step with the lowest Order and forces every later step to run;
        /// with no steps all levels are reset to Original and that content is returned.
        /// </summary>
        public static Document.ProcessStepResult DoAllProcessSteps(Document document, out byte[] resultContent)
        {
            ProcessStep first = document.ProcessSteps.OrderBy(p => p.Order).FirstOrDefault();
            if (first == null)
            {
                document.ResetPdfContent();
                resultContent = document.GetPdfContent(ContentLevel.Original);
                return Document.ProcessStepResult.OkNoChanges;
            }

            return DoProcessStep(document, first.Id, new ProcessStepOptions(true, null), out resultContent);
        } //public static Document.ProcessStepResult DoAllProcessSteps(Document document, out byte[] resultContent)

        /// <summary>
        /// Runs one step; when its input changed or it made changes, the result is stored at its
        /// destination (cascading to Final) and the next higher step runs recursively with
        /// SourceIsChanged. E.g. with MoveContent and AddressAdjustment configured, the moved
        /// content reaches AddedOverlay through the cascade and AddressAdjustment reads it there.
        /// The returned result is that of the last step run; a failed step in a forced chain still
        /// stores its unchanged source and the chain continues.
        /// </summary>
        public static Document.ProcessStepResult DoProcessStep(Document document, ProcessStepId processStepId, ProcessStepOptions options, out byte[] resultContent)
        {
            if (document == null)
            {
                resultContent = null;
                return Document.ProcessStepResult.Failed;
            }

            ProcessStep processStep = document.ProcessSteps.Where(p => p.Id == processStepId).FirstOrDefault();
            if (processStep == null)
            {
                resultContent = null;
                return Document.ProcessStepResult.Failed;
            }

            Document.ProcessStepResult processStepResult = DoProcessStepWork(document, processStep, options, out resultContent);
            if (options.SourceIsChanged || (processStepResult == Document.ProcessStepResult.OkMadeChanges))
            {
                document.SetPdfContent(resultContent, processStep.Destination);
                ProcessStepId nextProcessStepId = GetNextProcessStepId(document, processStepId);
                if (nextProcessStepId != ProcessStepId.None)
                {
                    processStepResult = DoProcessStep(document, nextProcessStepId, new ProcessStepOptions(true, null), out resultContent);
                }
            }

            return processStepResult;
        } //public static Document.ProcessStepResult DoProcessStep(Document document, ProcessStepId processStepId, ProcessStepOptions options, out byte[] resultContent)

        /// <summary>
        /// Reads the step's source level and uses the override parameters from options when given,
        /// otherwise the stored ones.
        /// </summary>
        private static Document.ProcessStepResult DoProcessStepWork(Document document, ProcessStep processStep, ProcessStepOptions options, out byte[] resultContent)
        {
            byte[] source = document.GetPdfContent(processStep.Source);

            object parameters = processStep.Parameters;
            if ((options != null) && (options.Parameters != null))
            {
                parameters = options.Parameters;
            }

            switch (processStep.Id)
            {
                case ProcessStepId.MoveContent:
                    return DoMoveContent(document, source, parameters as Document.MoveContentParameters, out resultContent);
                case ProcessStepId.AddressAdjustment:
                    return DoAddressAdjustment(document, source, parameters as Document.AddressAdjustmentParameters, out resultContent);
                case ProcessStepId.Overlay:
                    return DoOverlay(document, source, parameters as Document.OverlayParameters, out resultContent);
                case ProcessStepId.None:
                    resultContent = source;
                    return Document.ProcessStepResult.OkNoChanges;
            }

            resultContent = source;
            return Document.ProcessStepResult.Failed;
        } //private static Document.ProcessStepResult DoProcessStepWork(Document document, ProcessStep processStep, ProcessStepOptions options, out byte[] resultContent)

        /// <summary>
        /// Returns the step with the smallest Order above the current one, or None when the current
        /// step is the last.
        /// </summary>
        private static ProcessStepId GetNextProcessStepId(Document document, ProcessStepId processStepId)
        {
            ProcessStep first = document.ProcessSteps.Where(p => p.Order > ProcessStepOrder[processStepId]).OrderBy(p => p.Order).FirstOrDefault();
            if (first == null)
            {
                return ProcessStepId.None;
            }

            return first.Id;
        } //private static ProcessStepId GetNextProcessStepId(Document document, ProcessStepId processStepId)

        /// <summary>
        /// The sender is set before the address so SetAddress compares the first address line with
        /// the new sender, not the previous one.
        /// </summary>
        internal void SetAddresses(string postalAddress, string postalSender)
        {
            this.PostalSender = postalSender.Trim();
            this.PostalAddress = postalAddress.Trim();
        } //internal void SetAddresses(string postalAddress, string postalSender)

        /// <summary>
        /// Colours for content areas and highlights: default areas are transparent, errors red and
        /// warnings orange.
        /// </summary>
        public static Color AreaColorDefault = Color.Transparent;
        public static Color HighlightColorWarning = Color.Orange;
        public static Color HighlightColorWarning_Sender = Color.Gold;
        public static Color HighlightColorWarning_Recipient = Color.Orange;
        public static Color HighlightColorError = Color.Red;
        public static Color HighlightColorAddressAdjustment_Sender = Color.Cyan;
        public static Color HighlightColorAddressAdjustment_Recipient = Color.DarkCyan;
        public static Color HighlightColorDefault = Color.Red;

        /// <summary>
        /// Levels in processing order; the successor of each is defined in NextContentLevel.
        /// </summary>
        public enum ContentLevel
        {
            Original = 0, //Unveränderter Inhalt
            ContentMoved = 1, //Inhalt wurde verschoben
            AddedOverlay = 2, //Overlay wurde hinzugefügt
            AddressAdjusted = 3, //Anschrifften wurden angepasst
            AddressAdjustedSender = 4, //Absender wurde verändert
            Final = 5 //Endgültiger Zustand
        }

        public enum ErrorSources
        {
            AddressParsing = 0,
            AdressValidation = 1,
            SenderValidation = 2,
            PdfValidation = 3,
            Custom = 4
        }

        /// <summary>
        /// None marks "no step" for AddOrUpdateProcessStep and GetNextProcessStepId and has no
        /// entry in the step tables.
        /// </summary>
        public enum ProcessStepId
        {
            MoveContent = 0,
            Overlay = 1,
            AddressAdjustment = 2,
            None = 3
        }

        /// <summary>
        /// OkMadeChanges is what makes DoProcessStep store the output and rerun later steps when
        /// the input was not forced.
        /// </summary>
        public enum ProcessStepResult
        {
            OkNoChanges,
            OkMadeChanges,
            Failed
        }

        /// <summary>
        /// Extract areas are read by ExtractAddress, Validate areas are scanned by ValidatePdf, and
        /// Highlight areas are display copies added by parsing and validation.
        /// </summary>
        public enum ContentAreaType
        {
            Invalid = 0,
            Extract = 1, //Inhalt der Anschrifften wird aus dem Dokument extrahiert.
            HighlightDocument = 2, //Bereich im Dokument im Viewer markiert.
            HighlightAttachment = 3, //Bereich im Anhang im Viewer markiert.
            ValidateFirstPage = 4, //Gesamter Inhalt vom Dokument wird gegen Sperrbereich geprüft: In der ersten Seite!
            ValidateAllPages = 5, //Gesamter Inhalt vom Dokument wird gegen Sperrbereich geprüft: Für alle Seiten des Dokuments (Anhänge zählen inklusive).
            ValidateFrontPages = 6 //Gesamter Inhalt vom Dokument wird gegen Sperrbereich geprüft: Für Vorderseiten bei Duplexversand.
        }

        public enum AllowOptimization
        {
            Invalid = 0, //Unknown value
            Yes = 1, //Anschrifteanpassung ohne Nachfrage zulässig
            Ask = 2, //Anschrifteanpassung nur mit Nachfrage zulässig
            No = 3 //Anschrifteanpassung nicht zulässig
        }
    }
}
