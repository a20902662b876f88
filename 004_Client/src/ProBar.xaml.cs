using System;
using System.Windows;

namespace Client
{
    /// <summary>
    /// Fortschrittsanzeige der PDF-Trennung. Das Fenster läuft auf einem eigenen STA-Thread
    /// (Dispatcher.Run); loadprogressbar darf von jedem Thread aufgerufen werden.
    /// </summary>
    public partial class ProBar : Window
    {
        public ProBar()
        {
            InitializeComponent();
        }

        /// <summary>Endwert; wird auf dem Thread des Fensters gesetzt, bevor es angezeigt wird.</summary>
        public void setEnd(int max)
        {
            progressBar.Maximum = Math.Max(max, 1);
        }

        /// <summary>
        /// Setzt den Fortschritt; beim Erreichen des Endwerts schließt sich das Fenster und beendet
        /// den Dispatcher seines Threads.
        /// </summary>
        public void loadprogressbar(int value)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => loadprogressbar(value)));
                return;
            }
            progressBar.Value = Math.Min(Math.Max(value, 0), progressBar.Maximum);
            textBlockInfo.Text = string.Format("Seite {0} von {1} verarbeitet.", (int)progressBar.Value, (int)progressBar.Maximum);
            if (value >= progressBar.Maximum && IsVisible)
            {
                Close();
                Dispatcher.BeginInvokeShutdown(System.Windows.Threading.DispatcherPriority.Background);
            }
        }
    }
}
