/*
 * Styles the main window from the current branding and sets control visibility and texts from
 * setup and billing state. GetBranding compares the server's "Client Branding" feature Id and
 * Version with the saved branding. When they differ it builds a new Branding from the feature
 * settings, downloads the logo through BrandingDownloadLogo and saves the result. The SetUiApply
 * methods then read currentBranding or setup fields (Einschreiben, PZA, output info, feature
 * flags) into controls. SetExtraMessage derives the price preview and the billing warning from
 * documents and currentCompanyBillingInfo.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shell;
using Client.Businesslogic;
using Client.Entities;

namespace Client
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Each button takes its text, weight, background, border and text color from its branding
        /// entry. The login button gets no text from branding, so its content stays whatever else
        /// sets it.
        /// </summary>
        private void SetUiApplyButtons()
        {
            buttonSendDocumentsAll.Content = currentBranding.ButtonSend.Text;
            buttonSendDocumentsAll.FontWeight = (currentBranding.ButtonSend.Bold) ? FontWeights.Bold : FontWeights.Normal;
            buttonSendDocumentsAll.Background = new SolidColorBrush(currentBranding.ButtonSend.Color);
            buttonSendDocumentsAll.BorderBrush = new SolidColorBrush(currentBranding.ButtonSend.BorderColor);
            buttonSendDocumentsAll.Foreground = new SolidColorBrush(currentBranding.ButtonSend.TextColor);

            buttonSendDocumentAsFax.Content = currentBranding.ButtonSendFax.Text;
            buttonSendDocumentAsFax.FontWeight = (currentBranding.ButtonSendFax.Bold) ? FontWeights.Bold : FontWeights.Normal;
            buttonSendDocumentAsFax.Background = new SolidColorBrush(currentBranding.ButtonSendFax.Color);
            buttonSendDocumentAsFax.BorderBrush = new SolidColorBrush(currentBranding.ButtonSendFax.BorderColor);
            buttonSendDocumentAsFax.Foreground = new SolidColorBrush(currentBranding.ButtonSendFax.TextColor);

            buttonPostalOutBox.Content = currentBranding.ButtonPostalOutBox.Text;
            buttonPostalOutBox.FontWeight = (currentBranding.ButtonPostalOutBox.Bold) ? FontWeights.Bold : FontWeights.Normal;
            buttonPostalOutBox.Background = new SolidColorBrush(currentBranding.ButtonPostalOutBox.Color);
            buttonPostalOutBox.BorderBrush = new SolidColorBrush(currentBranding.ButtonPostalOutBox.BorderColor);
            buttonPostalOutBox.Foreground = new SolidColorBrush(currentBranding.ButtonPostalOutBox.TextColor);

            buttonUpdate.Content = currentBranding.ButtonUpdate.Text;
            buttonUpdate.FontWeight = (currentBranding.ButtonUpdate.Bold) ? FontWeights.Bold : FontWeights.Normal;
            buttonUpdate.Background = new SolidColorBrush(currentBranding.ButtonUpdate.Color);
            buttonUpdate.BorderBrush = new SolidColorBrush(currentBranding.ButtonUpdate.BorderColor);
            buttonUpdate.Foreground = new SolidColorBrush(currentBranding.ButtonUpdate.TextColor);

            buttonSetup.Content = currentBranding.ButtonSettings.Text;
            buttonSetup.FontWeight = (currentBranding.ButtonSettings.Bold) ? FontWeights.Bold : FontWeights.Normal;
            buttonSetup.Background = new SolidColorBrush(currentBranding.ButtonSettings.Color);
            buttonSetup.BorderBrush = new SolidColorBrush(currentBranding.ButtonSettings.BorderColor);
            buttonSetup.Foreground = new SolidColorBrush(currentBranding.ButtonSettings.TextColor);

            buttonlorbeVelLogin.FontWeight = (currentBranding.ButtonLogin.Bold) ? FontWeights.Bold : FontWeights.Normal;
            buttonlorbeVelLogin.Background = new SolidColorBrush(currentBranding.ButtonLogin.Color);
            buttonlorbeVelLogin.BorderBrush = new SolidColorBrush(currentBranding.ButtonLogin.BorderColor);
            buttonlorbeVelLogin.Foreground = new SolidColorBrush(currentBranding.ButtonLogin.TextColor);
        }

        private void SetUiApplyLogo()
        {
            // A branded logo replaces the default one. Any exception while loading it, such as an
            // unreadable file or an invalid path, falls back to the default logo with no
            // background.
            if(currentBranding.Logo.Use)
            {
                try {
                    iLorbeVelLogo.Visibility = Visibility.Hidden;
                    if(currentBranding.Logo.Background)
                    {
                        SolidColorBrush brush = new SolidColorBrush(currentBranding.Logo.BackgroundColor);
                        rectLogoBackground.Visibility = Visibility.Visible;
                        rectLogoBackground.Fill = brush;
                        rectLogoBackground.Stroke = brush;
                    } else {
                        rectLogoBackground.Visibility = Visibility.Hidden;
                    }

                    iLogo.Source = new BitmapImage(new Uri(currentBranding.Logo.Filename));
                    // Only the left margin comes from branding; the other three sides keep their
                    // current values.
                    iLogo.Margin = new Thickness(currentBranding.Logo.Margin, iLogo.Margin.Top, iLogo.Margin.Right, iLogo.Margin.Bottom);
                    iLogo.Visibility = Visibility.Visible;
                } catch {
                    iLorbeVelLogo.Visibility = Visibility.Visible;
                    rectLogoBackground.Visibility = Visibility.Hidden;
                    iLogo.Visibility = Visibility.Hidden;
                }
            } else {
                iLorbeVelLogo.Visibility = Visibility.Visible;
                rectLogoBackground.Visibility = Visibility.Hidden;
                iLogo.Visibility = Visibility.Hidden;
            }
        }

        private void SetUiApplyText()
        {
            // One brush and one weight are shared by all four text boxes. The feature text hides
            // without giving up its space, while the price texts collapse and free their layout
            // space.
            SolidColorBrush brush = new SolidColorBrush(currentBranding.Text.ForgroundColor);
            textBoxlorbeVelCredentials.Foreground = brush;
            textBoxFeatureText.Foreground = brush;
            textBoxExtraMessage1.Foreground = brush;
            textBoxExtraMessage2.Foreground = brush;

            if(currentBranding.Text.Bold) {
                textBoxlorbeVelCredentials.FontWeight = FontWeights.Bold;
                textBoxFeatureText.FontWeight = FontWeights.Bold;
                textBoxExtraMessage1.FontWeight = FontWeights.Bold;
                textBoxExtraMessage2.FontWeight = FontWeights.Bold;
            } else {
                textBoxlorbeVelCredentials.FontWeight = FontWeights.Normal;
                textBoxFeatureText.FontWeight = FontWeights.Normal;
                textBoxExtraMessage1.FontWeight = FontWeights.Normal;
                textBoxExtraMessage2.FontWeight = FontWeights.Normal;
            }
            textBoxFeatureText.Visibility = (currentBranding.Text.ShowFeatureText) ? Visibility.Visible : Visibility.Hidden;
            if(currentBranding.Text.HidePriceText)
            {
                textBoxExtraMessage1.Visibility = Visibility.Collapsed;
                textBoxExtraMessage2.Visibility = Visibility.Collapsed;
            } else {
                textBoxExtraMessage1.Visibility = Visibility.Visible;
                textBoxExtraMessage2.Visibility = Visibility.Visible;
            }
        }

        private void SetUiApplyPortal()
        {
            //Portal
            buttonPortal.Content = currentBranding.Portal.Text;
            buttonPortal.FontWeight = (currentBranding.Portal.Bold) ? FontWeights.Bold : FontWeights.Normal;
            buttonPortal.Background = new SolidColorBrush(currentBranding.Portal.Color);
            buttonPortal.BorderBrush = new SolidColorBrush(currentBranding.Portal.BorderColor);
            buttonPortal.Foreground = new SolidColorBrush(currentBranding.Portal.TextColor);
        }

        private void SetUiApplyModus()
        {
            //Mode
            if(Arguments.Modus == Client.Entities.Argument.Workflow.Validate) { //Validate Modus
                // Validate mode blocks drag-and-drop, the PDF and document area, the outbox and
                // the settings. In other modes the test-mode banner follows the TestModeActive
                // setting.
                grdTestMode.Visibility = Visibility.Hidden;
                grdValidate.Visibility = Visibility.Visible;
                AllowDrop = false;
                grdPdfsAndDocuments.IsEnabled = false;
                buttonPostalOutBox.IsEnabled = false;
                buttonSetup.IsEnabled = false;
            } else { //Standard Modus
                grdValidate.Visibility = Visibility.Hidden;
                grdTestMode.Visibility = (Properties.Settings.Default.TestModeActive) ? Visibility.Visible : Visibility.Collapsed; ;
            }
        }

        private void SetUiApplyEinschreiben()
        {
            // Everything is hidden when neither DE nor XQ registered mail is active. The DE group
            // shows when DE is active and some document is domestic or none is foreign. The XQ
            // group shows only when XQ is active and some document is foreign. Example: [DE, FR]
            // shows both groups, an empty list shows only DE, and [FR] shows only XQ. Each call
            // resets the selection to the first entry.
            if (!currentEinschreibenSetup.DeActive && !currentEinschreibenSetup.XqActive)
            {
                labelOptionEinschreiben.Visibility = Visibility.Hidden;
                grdOptionEinschreiben.Visibility = Visibility.Hidden;
                groupEinschreibenDe.Visibility = Visibility.Hidden;
                groupEinschreibenXq.Visibility = Visibility.Hidden;
            }
            else
            {
                labelOptionEinschreiben.Visibility = Visibility.Visible;
                if (currentEinschreibenSetup.DeActive &&
                    (documents.Where(d => d.CountryIso2 == "DE").Count() > 0  ||
                    documents.Where(d => d.CountryIso2 != "DE").Count() == 0))
                {
                    groupEinschreibenDe.Visibility = Visibility.Visible;
                    comboBoxEinschreibenDe.ItemsSource = currentEinschreibenSetup.DeSelection;
                    if (currentEinschreibenSetup.DeSelection.Count > 0) { comboBoxEinschreibenDe.SelectedIndex = 0; }
                    // The combo box is usable only while its check box is ticked.
                    comboBoxEinschreibenDe.IsEnabled = (checkBoxEinschreibenDe.IsChecked == true);
                }
                else
                {
                    groupEinschreibenDe.Visibility = Visibility.Hidden;
                }

                if (currentEinschreibenSetup.XqActive)
                {
                    if (documents.Where(d => d.CountryIso2 != "DE").Count() > 0)
                    {
                        groupEinschreibenXq.Visibility = Visibility.Visible;
                        comboBoxEinschreibenXq.ItemsSource = currentEinschreibenSetup.XqSelection;
                        if (currentEinschreibenSetup.XqSelection.Count > 0) { comboBoxEinschreibenXq.SelectedIndex = 0; }
                        comboBoxEinschreibenXq.IsEnabled = (checkBoxEinschreibenXq.IsChecked == true);
                    }
                    else
                    {
                        groupEinschreibenXq.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    groupEinschreibenXq.Visibility = Visibility.Hidden;
                }

            }
        }

        private void SetUiApplyPza()
        {
            // The PZA option is hidden only when the setup is neither active nor valid. The
            // controls are filled once per setup object, guarded by UiInitialized, so later calls
            // keep the user's edits.
            if (!currentPzaSetup.Active && !currentPzaSetup.IsValid)
            {
                labelOptionPza.Visibility = Visibility.Hidden;
                grdOptionPza.Visibility = Visibility.Hidden;
            }
            else
            {
                labelOptionPza.Visibility = Visibility.Visible;
                if (!currentPzaSetup.UiInitialized)
                {
                    // Everything starts hidden and disabled; the Show and Enabled flags below then
                    // turn on each part on its own.
                    labelPzaSenderAddress.Visibility = Visibility.Hidden;
                    comboBoxPzaSenderAddress.Visibility = Visibility.Hidden;
                    comboBoxPzaSenderAddress.IsEnabled = false;
                    textBoxPzaSenderAddress.Visibility = Visibility.Hidden;
                    groupPzaDetailsExtra.Visibility = Visibility.Hidden;
                    groupPzaWeitersenden.Visibility = Visibility.Hidden;
                    groupPzaWeitersenden.IsEnabled = false;
                    groupPzaVermerke.Visibility = Visibility.Hidden;
                    groupPzaVermerke.IsEnabled = false;

                    if (currentPzaSetup.SenderShow)
                    {
                        labelPzaSenderAddress.Visibility = Visibility.Visible;
                        comboBoxPzaSenderAddress.Visibility = Visibility.Visible;
                        textBoxPzaSenderAddress.Visibility = Visibility.Visible;
                        if (currentPzaSetup.SenderEnabled)
                        {
                            comboBoxPzaSenderAddress.IsEnabled = true;
                        }
                    }

                    if (currentPzaSetup.ForwardShow)
                    {
                        groupPzaDetailsExtra.Visibility = Visibility.Visible;
                        groupPzaWeitersenden.Visibility = Visibility.Visible;
                        if (currentPzaSetup.ForwardEnabled)
                        {
                            groupPzaWeitersenden.IsEnabled = true;
                        }
                    }

                    if (currentPzaSetup.NotesShow)
                    {
                        groupPzaDetailsExtra.Visibility = Visibility.Visible;
                        groupPzaVermerke.Visibility = Visibility.Visible;
                        if (currentPzaSetup.NotesEnabled)
                        {
                            groupPzaVermerke.IsEnabled = true;
                        }
                    }

                    // Sorting pads DisplaySort to eight digits before the name, so numeric order
                    // holds in a string sort. For example, "00000002B" comes before "00000010A".
                    // If SenderDefault is not in the list, IndexOf gives -1 and nothing is
                    // selected.
                    comboBoxPzaSenderAddress.ItemsSource = currentPzaSetup.SenderOptionsParsed.OrderBy(s => string.Format("{0:00000000}{1}", s.Value.DisplaySort, s.Value.DisplayName)).Select(s => s.Value.DisplayName);
                    comboBoxPzaSenderAddress.SelectedIndex = comboBoxPzaSenderAddress.Items.IndexOf(currentPzaSetup.SenderDefault);

                    checkBoxPzaWeitersendenAg.IsChecked = currentPzaSetup.ForwardAmtsgericht;
                    checkBoxPzaPzaWeitersendenLg.IsChecked = currentPzaSetup.ForwardLandgericht;
                    checkBoxPzaPzaWeitersendenInland.IsChecked = currentPzaSetup.ForwardInland;

                    checkBoxPzaVermerkeErsatzzustellungNo.IsChecked = currentPzaSetup.NotesEzAsuschluss;
                    checkBoxPzaVermerkeErsatzzustellungNichtAn.IsChecked = currentPzaSetup.NotesEzNichtAn;
                    textBoxPzaVermerkeErsatzzustellungNichtAn.Text = currentPzaSetup.NotesEzNichtAnValue;
                    checkBoxPzaVermerkeNiederlegungNo.IsChecked = currentPzaSetup.NotesNdniederlegung;
                    checkBoxPzaVermerkeTimestamp.IsChecked = currentPzaSetup.NotesUhrzeit;

                    currentPzaSetup.UiInitialized = true;
                }
            }
        }

        private void SetUiApplyMoveContent()
        {
            if(featureMoveContentEnabled)
            {
                labelOptionMoveContent.Visibility = Visibility.Visible;
            } else
            {
                labelOptionMoveContent.Visibility = Visibility.Hidden;
                grdOptionMoveContent.Visibility = Visibility.Hidden;
            }
        }

        private void SetExtraMessage()
        {
            // The current document's predicted price is the base. With more than one document, the
            // total is the sum over all of them. It becomes null, shown as "(NA)", when any
            // document has no price, is invalid, or the current output is invalid.
            double? currentDocumentPrice = null;
            double? documentsPrice = null;
            bool documentsPriceError = false;
            if (currentDocument != null)
            {
                currentDocumentPrice = currentDocument.GetDocumentPredictedPrice(Properties.Settings.Default.OptimizePrice, Properties.Settings.Default.PriceShowGross);
                documentsPrice = currentDocumentPrice;
                if (documents.Count > 1)
                {
                    documentsPrice = 0.0;
                    foreach (Document d in documents)
                    {
                        double? dp = d.GetDocumentPredictedPrice(Properties.Settings.Default.OptimizePrice, Properties.Settings.Default.PriceShowGross);
                        if (dp.HasValue && d.Flags.IsValid && currentOutputIsValid)
                        {
                            documentsPrice = documentsPrice + dp.Value;
                        } else
                        {
                            documentsPriceError = true;
                        }
                    }
                    if (documentsPriceError)
                    {
                        documentsPrice = null;
                    }
                }
            }

            textBoxExtraMessage1.Text = "";
            if (currentCompanyBillingInfo != null)
            {
                // Prepaid shows the balance minus running charges, floored at 0. For example, a
                // balance of 100 with 30 running shows 70 net, or 70 × billingTaxFactor when gross
                // prices are shown.
                double billingAvaible = 0.0;
                switch (currentCompanyBillingInfo.PaymentMethod)
                {
                    case "Prepaid":
                        if (currentCompanyBillingInfo.PaymentBalance.HasValue) { billingAvaible = currentCompanyBillingInfo.PaymentBalance.Value; }
                        if (currentCompanyBillingInfo.PaymentRunning.HasValue) { billingAvaible = billingAvaible - currentCompanyBillingInfo.PaymentRunning.Value; }
                        if (billingAvaible < 0) { billingAvaible = 0.0; }
                        textBoxExtraMessage1.Text = (Properties.Settings.Default.PriceShowGross)
                            ? String.Format("{0:0.00##}", Math.Round(billingAvaible * billingTaxFactor, 2, MidpointRounding.AwayFromZero)) + "€ Guthaben verfügbar"
                            : String.Format("{0:0.00##}", Math.Round(billingAvaible, 2, MidpointRounding.AwayFromZero)) + "€ Guthaben verfügbar netto";
                        break;

                    case "InvoiceWithLimit":
                        // For InvoiceWithLimit, the available amount is the limit minus running
                        // charges, floored at 0, and the warning threshold is PaymentWarning if
                        // set, otherwise the limit. Example: limit 500, running 450, warning 100
                        // and a total of 20 leave 50; after the total 30 remain, which is at most
                        // 100, so the limit is shown as almost reached.
                        if (currentCompanyBillingInfo.PaymentLimit.HasValue) { billingAvaible = currentCompanyBillingInfo.PaymentLimit.Value; }
                        double billingAvaibleLimit = billingAvaible;
                        if (currentCompanyBillingInfo.PaymentRunning.HasValue) { billingAvaible = billingAvaible - currentCompanyBillingInfo.PaymentRunning.Value; }
                        if (billingAvaible < 0) { billingAvaible = 0.0; }
                        if (currentCompanyBillingInfo.PaymentWarning.HasValue) { billingAvaibleLimit = currentCompanyBillingInfo.PaymentWarning.Value; }
                        if (documentsPrice.HasValue) // Gesamtpreis auf alle Dokumente
                        {
                            if (billingAvaible < documentsPrice) { textBoxExtraMessage1.Text = "Kostenlimit erreicht - Versand nicht möglich"; }
                            else
                            if ((billingAvaible - documentsPrice) <= billingAvaibleLimit) { textBoxExtraMessage1.Text = "Kostenlimit bald erreicht"; }
                        } else
                        if (billingAvaible == 0) { textBoxExtraMessage1.Text = "Kostenlimit erreicht - Versand nicht möglich"; }
                        else
                        if (billingAvaible <= billingAvaibleLimit) { textBoxExtraMessage1.Text = "Kostenlimit bald erreicht"; }
                        break;
                }
            }

            textBoxExtraMessage2.Text = "Preisvorschau nicht möglich";
            if (currentDocument != null && currentDocument.Flags.IsValid && currentOutputIsValid) 
            {
                string moreDocuments = "";
                // Amounts are rounded half away from zero to two decimals, and the format then
                // shows at least two decimals; for example, 3.5 appears as "3.50".
                if (documents.Count > 1) { moreDocuments = (documentsPrice == null) ? " (NA)" : " (" + String.Format("{0:0.00##}", Math.Round(documentsPrice.Value, 2, MidpointRounding.AwayFromZero)) + "€)"; }
                if (currentDocumentPrice != null)
                {
                    string gross = "";
                    if (!Properties.Settings.Default.PriceShowGross) { gross = " netto"; }
                    textBoxExtraMessage2.Text = String.Format("{0:0.00##}", Math.Round(currentDocumentPrice.Value, 2, MidpointRounding.AwayFromZero)) + "€" + moreDocuments + " voraussichtlicher Preis" + gross;
                }
            }
        }

        private void SetUiApplyOutputs()
        {
            // With no output information, all send buttons are hidden. With fax enabled, the abort
            // button appears only from a width of 1230, the same threshold Window_SizeChanged
            // uses.
            if (currentOutputInfo == null)
            {
                buttonSendDocumentsAll.Visibility = Visibility.Hidden;
                buttonSendDocumentAsFax.Visibility = Visibility.Hidden;
                buttonSendAbort.Visibility = Visibility.Hidden;
            }
            else
            {
                buttonSendDocumentsAll.Visibility = Visibility.Visible;
                if (featureFaxEnabled)
                {
                    buttonSendDocumentAsFax.Visibility = Visibility.Visible;
                    buttonSendAbort.Visibility = (ActualWidth > 1229) ? Visibility.Visible : Visibility.Collapsed;
                } else
                {
                    buttonSendDocumentAsFax.Visibility = Visibility.Hidden;
                    buttonSendAbort.Visibility = Visibility.Visible;
                }
            }
        }

        private Branding GetBranding()
        {
            // Without a login the saved branding is returned unchanged. With a login, a missing
            // feature produces an empty Branding, which is saved and returned, so an earlier
            // custom logo and colors are dropped. An unchanged Id with a Version that is not
            // higher returns the current branding. Any exception also returns the current
            // branding.
            if (currentBranding == null) { currentBranding = LoadBranding(); } //Load saved (last) Branding in any case
            if (!coreServiceLoggedIn) { return (currentBranding); } //Return last Branding. There are no new branding information without login.

            Branding brandingNew = new Branding(); //Create empty Branding
            try
            {
                ClientOpenApi.FeatureInfo feature = enabledFeatures.Where(f => f.Name == "Client Branding").FirstOrDefault();
                if (feature != null) //If Feature active get all Branding values
                {
                    int version = GetFeatureSettingValueInt(feature, "Version");
                    string id = GetFeatureSettingValue(feature, "Id");
                    if ((id != currentBranding.Id) || (version > currentBranding.Version)) //Branding changed? If yes parse new Branding from the feature settings.
                    {
                        brandingNew.Id = id;
                        brandingNew.Version = version;

                        //Title
                        string value = GetFeatureSettingValue(feature, "Title.Text");
                        if (value != null) { brandingNew.Title = value; }

                        //Background
                        value = GetFeatureSettingValue(feature, "Background.Color");
                        if (value != null) { brandingNew.BackgroundColor = GetColorFromString(value); }

                        //Logo
                        value = GetFeatureSettingValue(feature, "Logo.Content");
                        if (value != null) { //If we have a new Logo then try to download it
                            string filenameNew = BrandingDownloadLogo(value);
                            if (filenameNew != null) { //Everything is fine, use new Logo
                                brandingNew.Logo.Use = true;
                                brandingNew.Logo.Filename = filenameNew;
                                value = GetFeatureSettingValue(feature, "Logo.BackgroundColor");
                                if (value != null) { brandingNew.Logo.Background = true; brandingNew.Logo.BackgroundColor = GetColorFromString(value); }
                                value = GetFeatureSettingValue(feature, "Logo.Margin");
                                // The margin is applied only when the key is present, and it is
                                // read a second time as an integer.
                                if (value != null) { brandingNew.Logo.Margin = GetFeatureSettingValueInt(feature, "Logo.Margin"); }
                            }
                            else //Something went wrong - lower Branding.Version in order to get new Branding in next download try.
                            {
                                // Lowering Version by one makes the saved version smaller than the
                                // server's. For example, server version 5 is saved as 4, so the
                                // next comparison, 5 > 4, parses the branding again and retries
                                // the download.
                                brandingNew.Version--;
                            }
                        }

                        //Text
                        value = GetFeatureSettingValue(feature, "Text.Color");
                        if (value != null) { brandingNew.Text.ForgroundColor = GetColorFromString(value); }
                        if (GetFeatureSettingValueBool(feature, "Text.Bold")) { brandingNew.Text.Bold = true; }
                        if (GetFeatureSettingValueBool(feature, "Text.ShowFeatureText")) { brandingNew.Text.ShowFeatureText = true; }
                        if (GetFeatureSettingValueBool(feature, "Text.HidePriceText")) { brandingNew.Text.HidePriceText = true; }

                        //Portal
                        value = GetFeatureSettingValue(feature, "Portal.Text");
                        if (value != null) { brandingNew.Portal.Text = value; }
                        if (GetFeatureSettingValueBool(feature, "Portal.Bold")) { brandingNew.Portal.Bold = true; }
                        //Color
                        value = GetFeatureSettingValue(feature, "Portal.Color");
                        if (value != null) { brandingNew.Portal.Color = GetColorFromString(value); }
                        value = GetFeatureSettingValue(feature, "Portal.BorderColor");
                        if (value != null) { brandingNew.Portal.BorderColor = GetColorFromString(value); }
                        value = GetFeatureSettingValue(feature, "Portal.TextColor");
                        if (value != null) { brandingNew.Portal.TextColor = GetColorFromString(value); }
                        //URL
                        value = GetFeatureSettingValue(feature, "Portal.URL");
                        if (value != null) { brandingNew.Portal.Url = value; }

                        //Buttons
                        GetBrandingButton(feature, ref brandingNew.ButtonSend, "ButtonSend");
                        GetBrandingButton(feature, ref brandingNew.ButtonSendFax, "ButtonSendFax");
                        GetBrandingButton(feature, ref brandingNew.ButtonPostalOutBox, "ButtonPostalOutBox");
                        GetBrandingButton(feature, ref brandingNew.ButtonUpdate, "ButtonUpdate");
                        GetBrandingButton(feature, ref brandingNew.ButtonSettings, "ButtonSettings");
                        GetBrandingButton(feature, ref brandingNew.ButtonLogin, "ButtonLogin");

                        //Prepaid
                        value = GetFeatureSettingValue(feature, "Prepaid.PasswordResetURL");
                        if (value != null) { brandingNew.Prepaid.PasswordResetUrl = value; }
                    }
                    else //If Branding has not changed - exit and return last Branding.
                    {
                        return currentBranding;
                    }
                }
                // The branding is saved whenever a login found the feature changed or missing,
                // including the empty case.
                SaveBranding(brandingNew); //Always save, in order to remove even the Logo.
            }
            catch
            {
                return currentBranding;
            }

            return (brandingNew);
        }

        /// <summary>
        /// Keys are built as "&lt;buttonName&gt;.Text", ".Bold", ".Color", ".BorderColor" and
        /// ".TextColor". A missing key leaves the default of the new Branding. Bold is only ever
        /// switched on here.
        /// </summary>
        private void GetBrandingButton(ClientOpenApi.FeatureInfo feature, ref Branding.ButtonSetup buttonSetup, string buttonName)
        {
            string value = GetFeatureSettingValue(feature, buttonName + ".Text");
            if (value != null) { buttonSetup.Text = value; }
            if (GetFeatureSettingValueBool(feature, buttonName + ".Bold")) { buttonSetup.Bold = true; }

            value = GetFeatureSettingValue(feature, buttonName + ".Color");
            if (value != null) { buttonSetup.Color = GetColorFromString(value); }
            value = GetFeatureSettingValue(feature, buttonName + ".BorderColor");
            if (value != null) { buttonSetup.BorderColor = GetColorFromString(value); }
            value = GetFeatureSettingValue(feature, buttonName + ".TextColor");
            if (value != null) { buttonSetup.TextColor = GetColorFromString(value); }
        }

        private string BrandingDownloadLogo(string url)
        {
            // The file name is the last segment after any slash or backslash; for example,
            // "a/b/logo.png" gives "logo.png". Blank input or a name made only of dots returns
            // null.
            if (string.IsNullOrWhiteSpace(url)) { return(null); }
            string filename = Path.GetFileName(url.Split('/', '\\').Last());
            if (filename.Trim('.').Length == 0) { return(null); }
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "lorbeVel", filename);
            try {
                // Any existing file of the same name is deleted before the download. Any failure
                // in deleting or downloading returns null, which GetBranding treats as a failed
                // logo.
                if (System.IO.File.Exists(path)) { System.IO.File.Delete(path); }
                using (var client = new System.Net.WebClient()) { client.DownloadFile(url, path); }
            } catch { return null; }
            return path;
        }
    }
}
