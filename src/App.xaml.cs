using System.Windows;

namespace LineSimulation
{
    public partial class App : Application
    {
        /// <summary>
        /// The main window opens only with a valid licence.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            if (!new Register().CheckRegistValid())
            {
                Shutdown();
                return;
            }
            new MainWindow().Show();
        }
    }
}
