/*
 * Shows a login dialog prefilled from a Credentials object and, on OK, writes the entered values
 * back into that same object for the caller to read after the window closes. Cancelled starts as
 * true and only the OK handler clears it, so closing by any other route counts as a cancel. When
 * the Properties allow saving, the password is replaced by CryptographyHelpers.CreateHash and, if
 * the user also ticked the box, stored in the Windows credential store.
 */
using System.Windows;
using System.Windows.Controls;
using Client.Entities;
using CredentialManagement;
using Client.Helpers;

namespace Client
{
    /// <summary>
    /// Interaktionslogik für EnterCredentialsWindow.xaml
    /// </summary>
    public partial class EnterCredentialsWindow : Window
    {
        Properties properties;
        bool SaveOption;

        public readonly Credentials Credentials;
        public bool Cancelled;

        public class Properties
        {
            public string Title { get; set; }
            public string Info { get; set; }
            public bool SaveOption { get; set; }
        }

        public EnterCredentialsWindow(Credentials credentials, Properties properties)
        {
            InitializeComponent();

            if (properties == null)
            {
                this.properties = new Properties()
                {
                    Title = "Login",
                    Info = "Bitte Daten eingeben:",
                    SaveOption = false
                };
            }
            else
            {
                this.properties = properties;
            }
            // Kept in a field so the OK handler can decide about hashing and storing without going
            // back to properties.
            SaveOption = this.properties.SaveOption;

            if (credentials == null)
            {
                Credentials = new Credentials()
                {
                    Username = "",
                    Password = "",
                    SaveOptionValue = false
                };

            }
            else
            {
                Credentials = credentials;
            }

            Cancelled = true;

            Title = this.properties.Title;
            textBlockInfo.Text = this.properties.Info;
            checkBoxSaveCredentials.IsEnabled = this.properties.SaveOption;
            textBoxUsername.Text = Credentials.Username;
            passwordBox.Password = Credentials.Password;
            checkBoxSaveCredentials.IsChecked = Credentials.SaveOptionValue;

            Activate();
            // Switching Topmost on and straight off again brings the dialog in front of other
            // windows once, without pinning it there.
            Topmost = true;
            Topmost = false;
            textBoxUsername.Focus();

        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            Cancelled = false;

            Credentials.Username = textBoxUsername.Text;
            Credentials.Password = passwordBox.Password;
            // ClearPassword keeps the typed text because Password may be overwritten with a hash a
            // few lines below.
            Credentials.ClearPassword = passwordBox.Password;

            // IsChecked is null only in the indeterminate state; in that case the SaveOptionValue
            // passed in is kept.
            if (checkBoxSaveCredentials.IsChecked.HasValue)
            {
                Credentials.SaveOptionValue = checkBoxSaveCredentials.IsChecked.Value;
            }

            if (SaveOption)
            {
                Credentials.Password = CryptographyHelpers.CreateHash(Credentials.Password);
            }

            // Storing needs both the caller's permission and the user's tick, and the stored
            // password is the hashed value from above.
            if (Credentials.SaveOptionValue && SaveOption)
            {
                Credential credential = new Credential();
                credential.Target = "lorbeVel";
                credential.PersistanceType = PersistanceType.Enterprise;
                credential.Username = Credentials.Username;
                credential.Password = Credentials.Password;
                credential.Save();
            }

            Close();
        }
    }
}
