/*
 * Shows and edits the local settings, proxy, account and billing data, and sets a new password
 * when the current one has expired. The constructor copies Settings.Default into the controls; the
 * checkbox and text box settings are paired with their controls by name through the two name
 * arrays. It also loads the stored proxy login and fills the user and billing texts. OK checks the
 * input and, if the password has expired, changes it first. It then writes every value back
 * through Set and saves once. The caller reads settingsChanged, proxyChanged and passwortExpired
 * after the window closes.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Client.Entities;
using Client.Helpers;
using Client.Properties;
using ClientOpenApi;
using CredentialManagement;
using log4net;

namespace Client
{
    /// <summary>
    /// Lokale Einstellungen, Proxy, Konto- und Abrechnungsdaten sowie das Festlegen eines neuen
    /// Passworts, wenn das alte abgelaufen ist (Benutzereinstellung "Password.Expired").
    /// Die Steuerelemente heißen checkBox/textBox + Name der Einstellung.
    /// </summary>
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Each name here must be a setting of Settings.Default and also a control named "checkBox"
        /// plus that name. If FindName finds no such control, the cast gives null and the
        /// constructor and OK throw.
        /// </summary>
        private static readonly string[] BoolSettings = { "ColorDuplexLastValues", "OptimizePrice", "PriceShowGross", "SaveSentDocuments", "SaveFailedDocuments",
            "PdfPagesRotateRight", "OptimizeAttachments", "MaskRestrictedArea", "CoreSystemMessageShowErrors", "CoreSystemMessageShowWarnings",
            "CoreSystemMessageShowInfos", "NoAlertOnClose", "NoAlertPdfaAttachment", "NoAlertPdfaOverlay" };
        /// <summary>
        /// Each name is paired the same way with a control named "textBox" plus the name, and its
        /// setting must hold a string.
        /// </summary>
        private static readonly string[] TextSettings = { "SaveSentDocumentsPath", "SaveFailedDocumentsPath", "DefaultSenderAddress" };

        private readonly ILog log = LogManager.GetLogger(typeof(SettingsWindow));
        private readonly OpenApiService openApiService;
        private readonly UserInfo userInfo;
        private readonly Branding branding;
        private readonly bool ocrAvailable;
        /// <summary>
        /// Loaded in the constructor and kept, so that OK can compare the typed name and password
        /// against the stored ones.
        /// </summary>
        private readonly Credential proxyCredential = new Credential { Target = "lorbeVel.Proxy" };

        /// <summary>Eine lokale Einstellung wurde geändert (und gespeichert).</summary>
        public bool settingsChanged;
        /// <summary>Das Passwort ist abgelaufen und es wurde kein neues festgelegt.</summary>
        public bool passwortExpired;
        /// <summary>Die Proxy-Einstellungen wurden geändert.</summary>
        public bool proxyChanged;

        /// <summary>
        /// userInfo and billingInfo may be null: the account text then reports no login, the
        /// billing text stays as it is, and the password panel stays hidden.
        /// </summary>
        public SettingsWindow(OpenApiService openApiService, CoreSystemInfo coreSystemInfo, UserInfo userInfo, CompanyBillingInfo billingInfo, Branding branding, bool ocrAvailable)
        {
            InitializeComponent();

            this.openApiService = openApiService;
            this.userInfo = userInfo;
            this.branding = branding;
            this.ocrAvailable = ocrAvailable;

            Settings s = Settings.Default;
            foreach (string name in BoolSettings)
            {
                ((CheckBox)FindName("checkBox" + name)).IsChecked = (bool)s[name];
            }
            foreach (string name in TextSettings)
            {
                ((TextBox)FindName("textBox" + name)).Text = (string)s[name];
            }
            // Any stored value other than "ifErrors" is shown as "always", and OK then saves
            // "always".
            rBVersandStatusIfErrors.IsChecked = s.VersandStatus == "ifErrors";
            rBVersandStatusAlways.IsChecked = s.VersandStatus != "ifErrors";
            panelOcr.Visibility = ocrAvailable ? Visibility.Visible : Visibility.Collapsed;
            comboBoxOcrModus.SelectedValue = s.OcrModus;
            // If the stored mode matches no item, SelectedIndex is -1 and the first entry is
            // chosen. OK saves that entry's value when OCR is available.
            if (comboBoxOcrModus.SelectedIndex < 0)
            {
                comboBoxOcrModus.SelectedIndex = 0;
            }
            comboBoxOcrDpi.Text = s.OcrDpi;

            checkBoxUseProxy.IsChecked = s.UseProxy;
            textBoxProxyAddress.Text = s.ProxyAddress;
            checkBoxUseProxyAuth.IsChecked = s.UseProxyAuth;
            // With no stored or readable credential, both fields become "". Any name typed later
            // then differs from them and is saved on OK.
            if (!(proxyCredential.Exists() && proxyCredential.Load()))
            {
                proxyCredential.Username = proxyCredential.Password = "";
            }
            textBoxProxyUsername.Text = proxyCredential.Username;
            passwordBoxProxy.Password = proxyCredential.Password;

            // The reseller name falls back to the company's ResellerName when no Reseller object
            // is set.
            textBlockUser.Text = userInfo == null ? "Nicht am lorbeVel-Server angemeldet." : string.Format("Benutzer: {0}\nE-Mail: {1}\nFirma: {2}\nVertriebspartner: {3}",
                userInfo.Username, userInfo.Email, userInfo.Company?.Name, userInfo.Reseller?.Name ?? userInfo.Company?.ResellerName);
            if (billingInfo != null)
            {
                // Payment methods that are not mapped here are shown with their raw value.
                string method = billingInfo.PaymentMethod == "Invoice" ? "Rechnung" : billingInfo.PaymentMethod == "InvoiceWithLimit" ? "Rechnung mit Kostenlimit" : billingInfo.PaymentMethod == "Prepaid" ? "Guthaben (Prepaid)" : billingInfo.PaymentMethod;
                textBlockBilling.Text = "Zahlungsart: " + method
                    + (billingInfo.PaymentLimit.HasValue ? string.Format("\nKostenlimit: {0:N2} €", billingInfo.PaymentLimit) : "")
                    + (billingInfo.PaymentBalance.HasValue ? string.Format("\nGuthaben: {0:N2} €", billingInfo.PaymentBalance) : "")
                    + (billingInfo.PaymentRunning.HasValue ? string.Format("\nNoch nicht abgerechnet: {0:N2} €", billingInfo.PaymentRunning) : "")
                    + (billingInfo.PaymentWarning.HasValue ? string.Format("\nWarnschwelle: {0:N2} €", billingInfo.PaymentWarning) : "")
                    + "\n(Beträge netto)";
            }

            UserSetting expired = userInfo?.Settings?.FirstOrDefault(g => g.Name == "Password.Expired");
            // The password counts as expired only when the setting exists and parses as true, for
            // example "True" or "true". A missing entry or "yes" gives false.
            passwortExpired = expired != null && bool.TryParse(expired.Value, out bool isExpired) && isExpired;
            if (passwortExpired)
            {
                panelPassword.Visibility = Visibility.Visible;
                // The reset link is shown only when a non-blank URL exists, which is what
                // hyperlinkPasswordReset_Click relies on.
                textBlockPasswordReset.Visibility = string.IsNullOrWhiteSpace(branding?.Prepaid?.PasswordResetUrl) ? Visibility.Collapsed : Visibility.Visible;
                tabItemAccount.IsSelected = true;
            }
        }

        private void buttonSaveSentPath_Click(object sender, RoutedEventArgs e)
        {
            ChooseFolder(textBoxSaveSentDocumentsPath, checkBoxSaveSentDocuments, "lorbeVel - Verzeichnis für versandte Dokumente");
        }

        private void buttonSaveFailedPath_Click(object sender, RoutedEventArgs e)
        {
            ChooseFolder(textBoxSaveFailedDocumentsPath, checkBoxSaveFailedDocuments, "lorbeVel - Verzeichnis für nicht versandte Dokumente");
        }

        /// <summary>
        /// The dialog starts in the Documents folder when the box is blank. Choosing a folder also
        /// ticks the matching checkbox; cancelling leaves both unchanged.
        /// </summary>
        private static void ChooseFolder(TextBox textBox, CheckBox checkBox, string description)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = description;
            dialog.SelectedPath = string.IsNullOrWhiteSpace(textBox.Text) ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) : textBox.Text;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBox.Text = dialog.SelectedPath;
                checkBox.IsChecked = true;
            }
        }

        private void hyperlinkPasswordReset_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(branding.Prepaid.PasswordResetUrl);
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            string dpi = comboBoxOcrDpi.Text.Trim();
            string proxyAddress = textBoxProxyAddress.Text.Trim();
            string message = null;
            // Only the first failing check is reported. The resolution is checked only when OCR is
            // available: "default" or "300" passes, while "0" or "abc" fails.
            if ((checkBoxSaveSentDocuments.IsChecked == true && string.IsNullOrWhiteSpace(textBoxSaveSentDocumentsPath.Text)) || (checkBoxSaveFailedDocuments.IsChecked == true && string.IsNullOrWhiteSpace(textBoxSaveFailedDocumentsPath.Text)))
                message = "Bitte wählen Sie ein Verzeichnis zum Speichern der Dokumente.";
            else if (ocrAvailable && dpi != "default" && !(int.TryParse(dpi, out int dpiValue) && dpiValue > 0))
                message = "Bitte geben Sie als Auflösung \"default\" oder eine positive Zahl ein.";
            else if (checkBoxUseProxy.IsChecked == true && !Uri.TryCreate(proxyAddress, UriKind.Absolute, out _))
                message = "Die Adresse des Proxy-Servers ist ungültig.";
            if (message != null)
            {
                MessageBox.Show(message, "lorbeVel - Hinweis", MessageBoxButton.OK);
                return;
            }
            // The password is changed before any setting is written. A failed change therefore
            // leaves the settings untouched and the window open.
            if (passwortExpired && !ChangePassword())
            {
                return;
            }

            foreach (string name in BoolSettings)
            {
                Set(ref settingsChanged, name, ((CheckBox)FindName("checkBox" + name)).IsChecked == true);
            }
            foreach (string name in TextSettings)
            {
                Set(ref settingsChanged, name, ((TextBox)FindName("textBox" + name)).Text);
            }
            Set(ref settingsChanged, "VersandStatus", rBVersandStatusIfErrors.IsChecked == true ? "ifErrors" : "always");
            if (ocrAvailable)
            {
                Set(ref settingsChanged, "OcrModus", comboBoxOcrModus.SelectedValue);
                Set(ref settingsChanged, "OcrDpi", dpi);
            }

            // Proxy values set proxyChanged instead of settingsChanged, so the caller can tell the
            // two kinds of change apart.
            Set(ref proxyChanged, "UseProxy", checkBoxUseProxy.IsChecked == true);
            Set(ref proxyChanged, "ProxyAddress", proxyAddress);
            Set(ref proxyChanged, "UseProxyAuth", checkBoxUseProxyAuth.IsChecked == true);
            // The credential is rewritten only when authentication is on and the name or password
            // differs from what was loaded. Switching authentication off keeps the stored login.
            if (checkBoxUseProxyAuth.IsChecked == true && (textBoxProxyUsername.Text != proxyCredential.Username || passwordBoxProxy.Password != proxyCredential.Password))
            {
                proxyCredential.PersistanceType = PersistanceType.Enterprise;
                proxyCredential.Username = textBoxProxyUsername.Text;
                proxyCredential.Password = passwordBoxProxy.Password;
                proxyCredential.Save();
                proxyChanged = true;
            }

            if (settingsChanged || proxyChanged)
            {
                // One Save persists every value that Set assigned, and it runs only if something
                // changed.
                Settings.Default.Save();
            }
            Close();
        }

        private static void Set(ref bool changed, string name, object value)
        {
            // A null setting counts as "", so a blank text box against a null setting is not a
            // change. Booleans compare by value, so true against a stored true is not a change
            // either.
            if (!Equals(Settings.Default[name] ?? "", value))
            {
                Settings.Default[name] = value;
                changed = true;
            }
        }

        /// <summary>
        /// Sendet das neue Passwort als Hash, wie ihn die Anmeldung verwendet. Ohne Eingabe bleibt es
        /// abgelaufen (true); false hält das Fenster offen.
        /// </summary>
        private bool ChangePassword()
        {
            string password = passwordBoxNew1.Password;
            // When both boxes are empty, true is returned and the password stays expired. OK then
            // saves the settings, and passwortExpired stays true for the caller.
            if (password.Length == 0 && passwordBoxNew2.Password.Length == 0)
            {
                return true;
            }
            if (password != passwordBoxNew2.Password)
            {
                MessageBox.Show("Die beiden Passwörter stimmen nicht überein.", "lorbeVel - Hinweis", MessageBoxButton.OK);
                return false;
            }

            string hash = CryptographyHelpers.CreateHash(password);
            try
            {
                // Wait blocks the window's thread until the service answers. A failure arrives
                // wrapped in an AggregateException, which is why the message below prefers
                // InnerException.
                openApiService.ChangePasswordAsync(new ChangePasswordModel { OldPassword = userInfo.Password, NewPassword = hash }).Wait();
            }
            catch (Exception ex)
            {
                log.Error("Passwortänderung fehlgeschlagen.", ex);
                MessageBox.Show("Das Passwort konnte nicht geändert werden: " + (ex.InnerException ?? ex).Message, "lorbeVel: Fehler", MessageBoxButton.OK);
                return false;
            }

            // The in-memory user data gets the new hash and the expired flag is cleared. The entry
            // exists, because passwortExpired was set only when it was found.
            userInfo.Password = hash;
            userInfo.Settings.First(g => g.Name == "Password.Expired").Value = false.ToString();
            Credential saved = new Credential { Target = "lorbeVel" };
            // The stored login is updated only when it belongs to this same user, so another
            // user's saved credential is left alone.
            if (saved.Exists() && saved.Load() && saved.Username == userInfo.Username)
            {
                saved.Password = hash;
                saved.PersistanceType = PersistanceType.Enterprise;
                saved.Save();
            }
            passwortExpired = false;
            log.Info("Passwort für " + userInfo.Username + " geändert.");
            MessageBox.Show("Ihr neues Passwort wurde gespeichert.", "lorbeVel - Hinweis", MessageBoxButton.OK);
            return true;
        }
    }
}
