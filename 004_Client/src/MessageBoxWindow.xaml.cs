/*
 * Shows a message with an optional caption and one button per given text, then reports through
 * SelectedButton the text of the button that was clicked, or the default text if the window is
 * closed without a click.
 */
using System.Windows;
using System.Windows.Controls;

namespace Client
{
    /// <summary>
    /// Meldungsfenster mit frei wählbaren Schaltflächen.
    /// </summary>
    public partial class MessageBoxWindow : Window
    {
        /// <summary>
        /// Text der gedrückten Schaltfläche; beim Schließen ohne Auswahl die Vorgabe (defaultButton).
        /// </summary>
        public string SelectedButton { get; private set; }

        public MessageBoxWindow(string title, string message, string caption, string[] buttons, string defaultButton)
        {
            InitializeComponent();

            Title = title;
            // Set before any button exists so that closing the window by other means still yields
            // defaultButton.
            SelectedButton = defaultButton;
            textBlockCaption.Text = caption;
            // A null or empty caption collapses its text block, so the message moves up instead of
            // leaving a blank line.
            textBlockCaption.Visibility = string.IsNullOrEmpty(caption) ? Visibility.Collapsed : Visibility.Visible;
            textBlockMessage.Text = message;

            foreach (string text in buttons)
            {
                Button button = new Button { Content = text, MinWidth = 80, Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(8, 0, 0, 0) };
                // Every button whose text equals defaultButton becomes a default button that Enter
                // triggers.
                button.IsDefault = text == defaultButton;
                button.Click += Button_Click;
                panelButtons.Children.Add(button);
                if (button.IsDefault)
                {
                    // Focus is requested once the button has loaded into the window.
                    button.Loaded += (s, e) => ((Button)s).Focus();
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Content holds the string from the constructor, so casting it back gives the clicked
            // text.
            SelectedButton = (string)((Button)sender).Content;
            Close();
        }
    }
}
