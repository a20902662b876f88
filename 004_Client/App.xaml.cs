using System.Linq;
using System.Windows;

using Client.Entities;

using log4net.Config;

namespace Client
{
    public partial class App : Application
    {
        /// <summary>The command line, read before MainWindow is built (MainWindow reads it in a field initializer).</summary>
        public static Argument Arguments { get; private set; }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            XmlConfigurator.Configure();

            Arguments = new Argument();
            Arguments.Read(e);

            var window = new MainWindow();
            // A window that closed itself in its constructor (another client holds the session folder) has already
            // left Windows; it cannot be shown and will raise no further Closed event.
            if (!Windows.OfType<Window>().Contains(window))
            {
                Shutdown();
                return;
            }
            MainWindow = window;
            window.Closed += (s, a) => Shutdown();

            // In auto and hot-folder mode the constructor hid the window and its timer does the work.
            if (Arguments.Modus == Argument.Workflow.Manual || Arguments.Modus == Argument.Workflow.Validate)
            {
                window.Show();
            }
        }
    }
}
