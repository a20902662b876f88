/*
 * Main client window, partly shown here. Its fields hold the login state against the lorbeVel core
 * system, the loaded PDFs and documents, feature flags, output, registered mail and PZA setup, and
 * the separation and address adjustment state. The constructor sets everything up in a fixed
 * order: session folder, TLS and proxy, the API service, the document list, color and duplex
 * choices from the command line, the separator and collapse map, and then the Auto or HotFolder
 * workflow. Anmeldung decides for each AutoSession whether documents may be sent. It uses the
 * Windows credential store, an optional confirmation, a retry loop with a credentials window and a
 * test mode prompt, and writes the user into the session on success.
 */
using log4net;
using log4net.Config;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Client.Businesslogic;
using Client.Entities;
using ClientOpenApi;
using System.Diagnostics;
using Patagames.Pdf.Net.Controls.Wpf;
using Client.Properties;
using System.Windows.Threading;
using Client.Extensions;
using System.Windows.Media;
using ControlLib;
using CredentialManagement;
using Client.Helpers;
using Client.Helpers.AddressAdjustmentArea;
using Client.Helpers.SeparatorArea;
using Microsoft.Win32;
using System.Net.Http;

namespace Client
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private ILog log;

        bool installFoundUpdate = false;
        string updaterFilename;

        //Using in Client
        private readonly HttpClient httpClient = new HttpClient();
        private string settingOpenApiPath = ConfigurationManager.AppSettings["OpenApiPath"];
        private OpenApiService openApiService;
        /// <summary>
        /// Starts with all three collections set to null, so any reader of Messages, Settings or
        /// Countries has to handle the state before they are loaded.
        /// </summary>
        private CoreSystemInfo coreSystemInfo = new CoreSystemInfo { Messages = null, Settings = null, Countries = null };
        private CoreSystemPublicKey coreSystemPublicKey;
        /// <summary>
        /// Anmeldung checks this after every login or logout call it makes; its retry loop ends
        /// only when this becomes true or the user declines another attempt.
        /// </summary>
        private bool coreServiceLoggedIn = false;
        /// <summary>
        /// Anmeldung compares this with the session's user; a mismatch while logged in causes a
        /// logout before the new login.
        /// </summary>
        private string currentlorbeVelUser = "";
        private string currentlorbeVelPassword = ""; // Damit nach einmaligem Login die Credentials direkt gesetzt werden.
        private UserInfo currentUserInfo;
        private CompanyBillingInfo currentCompanyBillingInfo;
        /// <summary>
        /// Starts as a named placeholder with an empty settings list rather than null.
        /// </summary>
        private OutputInfo currentOutputInfo = new OutputInfo { Name = "kein Ausgabekanal", Settings = new List<OutputSetting>() };
        private double billingTaxFactor = 1.19;
        private bool currentOutputIsValid;
        private bool settingsChanged;
        private Branding currentBranding;
        private bool einschreibenIgnoreCheckBoxChange = false;
        private string currentBzlDe;
        private string currentBzlXq;
        /// <summary>
        /// The constructor passes this same dictionary to the Separator, so entries added there are
        /// visible here too.
        /// </summary>
        private Dictionary<string, List<OutputArea>> outputAreas = new Dictionary<string, List<OutputArea>>();
        private EinschreibenSetup currentEinschreibenSetup = new EinschreibenSetup();
        private PzaSetup currentPzaSetup = new PzaSetup();
        private List<FeatureInfo> enabledFeatures = new List<FeatureInfo>();
        private bool featureEpostCleanUpEnabled;
        private bool featureFaxEnabled;
        private bool featureFaxXqEnabled;
        private bool featureAllowNonPdfa;
        private bool featureDocumentCacheGetContentAllowed;
        private bool featureDocumentCacheSaveAllAllowed;
        private bool featureMoveContentEnabled;
        private bool featurePremiumAdressEnabled;
        private bool overlayPdfaChecked = true;
        private int postalOutBoxMaxDays = -1;

        // OCR
        public OcrHelper ocrHelper;

        //Using in Client
        private List<Pdf> pdfFiles;
        private int pdfMaxId;
        private List<Document> documents;
        private int documentMaxId;
        private readonly string pruefDateiName = "autoIsActiv";
        public Document currentDocument; // is set by AddressAdjustmentHelper
        public Attachment currentAttachment;
        /// <summary>
        /// Session currently being processed; Anmeldung receives a session as a parameter and sets
        /// its user once the login succeeds.
        /// </summary>
        private AutoSession AutoSession { get; set; }

        //Client for CommandLine Arguments
        private readonly string clientProcessMask = "Client";
        private readonly string processLockFilemask = "workingProcess_";
        private readonly int currentProcessId = Process.GetCurrentProcess().Id;
        private Pdf overlayPdf;
        /// <summary>
        /// Command line arguments; the constructor reads Color, Duplex, their lock flags, Modus and
        /// PdfsToLoad from it.
        /// </summary>
        private Argument Arguments = App.Arguments;
        private bool dontChangeTab;
        private PostalOutBoxWindow postalOutBoxWindow;
        private List<PdfStatus> allPdfs;
        private string sessionFolder;

        #region Globale Variablen des MainWindow

        //Globaler Timer
        private DispatcherTimer globalTimer;
        private DateTime autoLeaveTime;

        // Multifile Flag für die Commandline
        private bool multiFileSessionSent = false;

        // Laufzeitvariablen für Logsystem
        private int countVerarbeitungsliste;
        private int countSessionFiles;
        private int erfolgSent;
        private int versuchSent;
        #endregion

        #region Globale Variablen des Workingflag
        // Flag für die Existenz des bearbeitenden Clients
        private string processLockFilename;
        /// <summary>
        /// Checked twice in the constructor: once after CleanUpAndTryToLockSessionFolder to decide
        /// whether to start the timer, and once to close the window.
        /// </summary>
        private bool processIsClosing;
        #endregion

        #region Separieren
        private SeparatorAreaHelper _separatorAreaHelper { get; set; }
        /// <summary>
        /// This instance is the DataContext of the separator option grid and is also passed to
        /// Separator and SeparatorAreaHelper, so all three work on the same area values.
        /// </summary>
        private SeparatorAreaDataContext _separatorAreaContext { get; set; } = new SeparatorAreaDataContext();
        private bool Separiert;
        private bool SeparationAnzeigen;
        private Client.Entities.Separator sep;
        /// <summary>
        /// diese variable beschreibt wie die auswahl der texteingabe der zwischenüberschriften in den jeweiligen Auswahlfällen genau erfolgt 
        /// bisher ist die aktuelle reihenfolge :nur Zahl; string Auf der ersten Seite; Vorher, auf oder Nachher; String und zahl
        /// </summary>
        private List<string> cBSeparationswahl = new List<string>() { "Einstellungen wählen", "feste Seitenanzahl pro Brief", "Schlüsselwort auf erster Seite", "Schlüsselwort auf letzter Seite" };

        /// <summary>
        /// nicht wählbare Einstellung
        /// die Eigenschaft ohne diese auswahlmöglichkeiten kann dem textfeld (hier: xx) nicht angehängt werden
        /// </summary>
        private string disableSetting = "Separation inaktiv";

        /// <summary>
        /// nicht wählbare Einstellung
        /// die Eigenschaft ohne diese auswahlmöglichkeiten kann dem textfeld (hier: xx) nicht angehängt werden
        /// </summary>
        private string newSetting = "neue Separation erstellen";
        #endregion

        #region Adresskorrektur
        /// <summary>
        /// Used as the DataContext of areaStack and passed to AddressAdjustmentHelper, so the UI
        /// and the helper share one set of values.
        /// </summary>
        private readonly AddressAdjustmentDataContext addressAreaContext = new AddressAdjustmentDataContext();
        public string addressAdjustmentSelected { get; private set; } = "Adresskorrektur inaktiv";
        private bool addressAdjustmentConfigurationActive;
        private const string addressAdjustmentButtonApplyText = "Adresskorrektur anwenden";
        private const string addressAdjustmentButtonEditText = "Einstellungen bearbeiten";
        private bool allowAddressAdjustmentApplyOnSelect = true;
        private AddressAdjustmentHelper addressAdjustmentHelper;
        private AddressAdjustment addressAdjustment;
        /// <summary>
        /// Maps a label name to the grid it collapses or expands; it is filled in the constructor
        /// just before ApplyUiCollapseStatus reads it.
        /// </summary>
        private Dictionary<string, Grid> UiCollapseSetup;

        #endregion

        #region Constructor
        /// <summary>
        /// MainWindow Konstruktor
        /// </summary>
        public MainWindow()
        {
            // The logger is created before InitializeComponent, so the start message is written
            // even if building the XAML controls throws.
            log = LogManager.GetLogger(typeof(MainWindow));

            log.Info("Anwendung gestartet.");
            InitializeComponent();


            Title = "lorbeVel Client";

            // pdf libary init
            Patagames.Pdf.Net.PdfCommon.Initialize("YOUR-PDFIUM-LICENSE-KEY");

            // session folder init
            sessionFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "lorbeVel", "SessionFolder");
            // CreateDirectory also creates missing parent folders, so the lorbeVel and
            // SessionFolder levels under local app data are created in one call.
            if (!Directory.Exists(sessionFolder))
            {
                Directory.CreateDirectory(sessionFolder);
            }

            // Add TLS 1.2 protocol
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;

            //User Proxy
            TryLoadNetworkConfiguration();
            // The network configuration is loaded before the proxy is set, and both happen before
            // the OpenApiService and its HttpClient are created.
            SetWebProxy();

            //Neue Datenquelle
            openApiService = new OpenApiService(settingOpenApiPath, httpClient);

            // These lists must exist before grdDocumentList is bound. The grid keeps this exact
            // List instance, so assigning a new list to the field later would not reach the grid.
            pdfFiles = new List<Pdf>();
            documents = new List<Document>();
            allPdfs = new List<PdfStatus>();

            grdDocumentList.ItemsSource = documents;

            // The lock flags are read here, but LockColor and LockDuplex run only after both radio
            // button pairs have been set from the arguments.
            bool colorLocked = Arguments.ColorArgumentLocked;
            bool duplexLocked = Arguments.DuplexArgumentLocked;

            // Any value other than true selects black and white printing.
            if (Arguments.Color == true)
            {
                rBFarbDruck.IsChecked = true;
                rBschwarzWeissDruck.IsChecked = false;
            }
            else
            {
                rBFarbDruck.IsChecked = false;
                rBschwarzWeissDruck.IsChecked = true;
            }

            // Only an explicit false selects simplex; any other value leaves duplex checked.
            if (Arguments.Duplex == false)
            {
                rBduplex.IsChecked = false;
                rBsimplex.IsChecked = true;
            }
            else
            {
                rBduplex.IsChecked = true;
                rBsimplex.IsChecked = false;
            }


            if (colorLocked == true)
            {
                Arguments.LockColor();
            }

            if (duplexLocked == true)
            {
                Arguments.LockDuplex();
            }

            //init separator
            sep = new Client.Entities.Separator(this, pdfViewerDocument, pdfViewerAttachment, rCanvasDocument, rCanvasAttachment, comboBoxListeSettings, disableSetting, newSetting, Arguments, outputAreas, _separatorAreaContext);


            comboBoxPdfSeparatorAuswahl.ItemsSource = cBSeparationswahl;
            //Dynamic width will be applied to lists
            AutoSizeDocumentList();
            AutoSizeAttachmentList();


            // Starts the settings list on the inactive entry, the same string that is passed to
            // the Separator.
            comboBoxListeSettings.SelectedItem = disableSetting;
            comboBoxPdfSeparatorAuswahl.SelectedItem = "Einstellungen wählen";

            addressAdjustment = new AddressAdjustment(comboBoxListSettingsAddressAdjustment);

            // Each key is a label name and each value the grid that label collapses or expands.
            UiCollapseSetup = new Dictionary<string, Grid>
            {
                {"labelOptionAusgabeparameter", grdOptionAusgabeparameter },
                {"labelOptionEinschreiben", grdOptionEinschreiben },
                {"labelOptionPza", grdOptionPza },
                {"labelPdfSeparator", grdSeparatorCollapse },
                {"labelDocuments", grdDocumentListCollapse },
                {"labelAttachments", grdAttachmentListCollapse },
                {"labelOptionMoveContent", grdOptionMoveContent },
                {"labelOptionKopfbogen", grdOptionOverlay },
                {"labelAddressAdjustment", grdAddressAdjustmentCollapse },
                {"labelAddress", grdAddressCollapse },

            };
            ApplyUiCollapseStatus();

            // Special Workflows
            if (Arguments.Modus == Argument.Workflow.Auto || Arguments.Modus == Argument.Workflow.HotFolder)
            {
                Hide();
                // Auto mode with files to load builds a session directly. HotFolder mode, or Auto
                // mode without files, instead cleans up and locks the session folder and then
                // polls on a timer.
                if (Arguments.PdfsToLoad != null && Arguments.Modus == Argument.Workflow.Auto)
                {
                    CreateSessionFromFiles(Arguments.PdfsToLoad);
                }
                else
                {
                    CleanUpAndTryToLockSessionFolder(Arguments.Modus);
                    if (processIsClosing == false)
                    {
                        // The first leave time lies three seconds ahead, and the timer ticks once
                        // per second.
                        autoLeaveTime = DateTime.Now.AddSeconds(3);
                        globalTimer = new DispatcherTimer();
                        globalTimer.Tick += GlobalTimeEventHandler;
                        globalTimer.Interval = new TimeSpan(0, 0, 1); // in Hours, Minutes, Second
                        log.Info("Der Gloable Timer wurde für den " + EnumExtensions<Argument.Workflow>.GetDescription(Arguments.Modus) + " gestartet.");
                        globalTimer.Start();
                    }
                }
            }

            // If the locking step marked the process as closing, the window is closed inside the
            // constructor; the DataContext and helper setup below still run afterwards.
            if (processIsClosing == true)
            {
                Close();
            }
            areaStack.DataContext = addressAreaContext;
            grdPdfSeparatorOptionRechteck.DataContext = _separatorAreaContext;
            // Both helpers receive currentDocument as it is at this point, before any document is
            // loaded; sep must already exist because both take it as an argument.
            addressAdjustmentHelper = new AddressAdjustmentHelper(this, currentDocument, rCanvasDocument, rCanvasAttachment, addressAreaContext, pdfViewerDocument, addressAdjustment, sep);
            _separatorAreaHelper = new SeparatorAreaHelper(rCanvasDocument, rCanvasAttachment, _separatorAreaContext, currentDocument, pdfViewerDocument, sep);

            openApiService = new OpenApiService(settingOpenApiPath, httpClient);
        }
        #endregion

        #region Privates
        #region Anmeldung
        /// <summary>
        /// Prüft die Anmeldung am Corebackend und ob das Dokument verschickt werden darf und loggt sich ggf. ein/aus
        /// </summary>
        /// <param name="session">Aktuelle Session</param>
        /// <returns>Rückgabe "true", wenn das lorbeVel Core System angemeldet ist und Sendevorgänge für diese Session erlaubt, sonst "false".</returns>
        private bool Anmeldung(AutoSession session)
        {
            // Kept so that a change of user can trigger the test mode prompt at the end.
            string old_User = currentlorbeVelUser;
            string new_User = session.Para.User;
            bool credentialsAvailable = false; //Prüft ob Anmeldedaten hinterlegt sind um ein Anmeldefenster zu unterdrücken.

            //hinterlegtem lorbeVel User aus Credentialspeicher laden.
            var credential = new Credential() { Target = "lorbeVel" };
            //Prüft ob Anmeldedaten gepseichert sind. Wenn nein: Anmeldefenster zur Eingabe fortführen.
            if (credential.Exists() && credential.Load())
            {
                // Example: with no -User parameter and stored user A, new_User becomes A; with
                // parameter B, the stored entry is still loaded but new_User stays B.
                credentialsAvailable = true;
                log.Info("Hinterlegter Benutzer " + credential.Username + " geladen.");
                if (string.IsNullOrEmpty(new_User)) //Wenn es keinen Parmeter -User oder -AutoUser gibt
                {
                    new_User = credential.Username; //User aus Credentials nehmen
                    log.Info("Nicht als Parameter gesetzten Benutzer überschrieben durch hinterlegten Benutzer: " + credential.Username + ".");
                }
            }

            // A session for a different user logs out the current account first, so the checks
            // below work for new_User.
            if ((coreServiceLoggedIn && (currentlorbeVelUser != new_User)))
            {
                log.Info("Ausloggen vom Account: " + currentlorbeVelUser + ", da in Parameter anderer User festgelegt.");
                LogoutFromCoreSystem();
            }

            //Wenn lorbeVel Hintergrundsystem aktuell abgemeldet ist, aber lorbeVel Zugangsdaten im Credentialspeicher hinterlegt sind, diese direkt für den Login nutzen
            Credentials credentials = new Credentials { Username = new_User, Password = "", SaveOptionValue = false };

            // The automatic login runs only when the stored user equals new_User; with parameter B
            // and stored user A it is skipped, and the retry loop asks for credentials instead.
            if ((coreServiceLoggedIn == false) && (credential.Username == new_User))
            {
                if (credentialsAvailable) // true, wenn Daten von CredentialManager geholt werden.
                {
                    log.Debug("Automatisches Login mit hinterlegtem Benutzer " + credential.Username + ".");
                    credentials.Username = credential.Username;
                    credentials.Password = credential.Password;
                    try
                    {
                        // A failure here is only logged; the retry loop below then deals with the
                        // still logged-out state.
                        LoginToCoreSystem(credentials, false);
                    }
                    catch (Exception ex)
                    {
                        log.Error($"Login mit hinterlegtem Benutzer {credential.Username} fehlgeschlagen. Fehler: {ex}");
                    }
                }
            }
            //Abfrage, ob der als Parameter angegebene Benutzer auch der Benutzer ist, mit dem Dokumente verschickt werden. 
            //ist der erlaubte Benutzer anders als der, mit dem man angemeldet ist, meldet man sich automatisch aus
            if (coreServiceLoggedIn && session.Para.CheckUser == true)
            {
                log.Info("Abfrage, ob Konto für diese Sessionverarbeitung genutzt werden soll.");
                if (MessageBox.Show("Angemeldet als: " + new_User + " \nSollen die ausgewählten Serienbriefe (" + session.Name + ") über dieses Konto verschickt werden?", "lorbeVel - Bestätigung", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    log.Info("Ausloggen vom Account: " + currentlorbeVelUser + ".");
                    CoreServiceLoggedOut();
                }
                else
                {
                    log.Info("User hat MessageBox mit \"eingeloggt bleiben\" bestätigt, bleibt angemeldet und versendet Dokumente über " + currentlorbeVelUser);
                }
            }
            else
            {
                log.Info("UserCheck ist erfolgt. User ist eingeloggt und versendet Dokumente über " + currentlorbeVelUser);
            }

            //Abfrage, ob Dokumente versendet werden dürfen
            while (coreServiceLoggedIn == false)
            {
                log.Error("Useranemeldung nicht erfolgreich. Keine Anmeldedaten mit Passwort hinterlegt oder User wurde ausgeloggt.");

                if (MessageBox.Show("Anmeldung fehlgeschlagen!" + Environment.NewLine + Environment.NewLine + "Möchten Sie die Anmeldung für die aktuelle Session:" + Environment.NewLine + Environment.NewLine + session.Name + Environment.NewLine + Environment.NewLine + "erneut versuchen?" + Environment.NewLine + "(Ohne Anmeldung erfolgt für diese Session kein Serienbriefversand.)", "lorbeVel - WARNUNG", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.No)
                {
                    log.Info("Die Anmeldung der akutelle Session " + session.Name + " wurde abgebrochen.");
                    MessageBox.Show("Die Session: \n                 " + session.Name + "\n wird nicht versandt und als abgearbeitet hinzugefügt." +
                        "\nEin Versand des Serienbriefs kann nur durch erneutes Starten und Einloggen mit einem gültigen Benutzer erfolgen.", "lorbeVel - Hinweis", MessageBoxButton.OK, MessageBoxImage.Warning);
                    // After break, coreServiceLoggedIn is still false, so the method returns false
                    // at the end.
                    break;
                }

                log.Info("Frage lorbeVel Zugangsdaten ab.");
                EnterCredentialsWindow.Properties ecwProperties = new EnterCredentialsWindow.Properties
                {
                    Title = "lorbeVel Anmeldung",
                    Info = "Bitte geben Sie Ihre lorbeVel Zugangsdaten ein:",
                    SaveOption = true

                };
                // The password is cleared on each round, so the window opens with an empty
                // password field.
                credentials.Password = "";
                EnterCredentialsWindow ecw = new EnterCredentialsWindow(credentials, ecwProperties);
                ecw.ShowDialog();
                if (ecw.Cancelled) log.Info("Vom Benutzer abgebrochen.");
                else
                {
                    log.Info("Login mit Benutzer: " + ecw.Credentials.Username);
                    // Unlike the automatic login above, an exception from this call is not caught
                    // inside this method.
                    LoginToCoreSystem(ecw.Credentials, false);
                }
            }

            if (coreServiceLoggedIn)
            {
                // The test mode warning appears only when the logged-in user differs from the one
                // before this call, so later sessions for the same user are not asked again.
                if ((currentlorbeVelUser != old_User) && Settings.Default.TestModeActive)
                {
                    if (MessageBox.Show("TESTMODUS aktiv!" + Environment.NewLine + Environment.NewLine + "Für den Benutzer " + currentlorbeVelUser + " ist der Testmodus aktiviert." + Environment.NewLine + "Die Dokumente werden nur an den lorbeVel Server übertragen, aber nicht gedruckt und versendet." + Environment.NewLine + Environment.NewLine + "Sollen die Dokumente übertragen werden?", "lorbeVel - WARNUNG", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.No)
                    {
                        log.Info("Der Versand der akutelle Session " + session.Name + " im Testmodus wurde abgebrochen.");
                        return false;
                    }
                }
                // The session gets the user only after a successful and confirmed login, right
                // before the method returns true.
                session.SetUser(currentlorbeVelUser);
                return true;
            }
            return false;
        }
        #endregion
        #endregion
    }
}
