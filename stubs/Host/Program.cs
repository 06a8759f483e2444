// Stand-in for the native desktop host that loads the ribbon library: it starts the ribbon in a
// window with the data files beside it, keeps the UI state between runs, and answers the library
// through HostServices.
using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using Autodesk.Windows;

namespace ZalmeVik.Host
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            string dataFolder = Path.Combine(AppContext.BaseDirectory, "Data");
            string stateFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZalmeVikHost", "State.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(stateFile));

            // The recent projects are the files named on the command line, as full paths.
            HostServices services = new HostServices(Array.ConvertAll(args, Path.GetFullPath));
            string build = services.GetRevision();

            Application application = new Application();
            Module.Initialize(services, services.GetProductName(), "Host", Path.Combine(dataFolder, "QuickAccessToolBar.xaml"), Path.Combine(dataFolder, "ApplicationMenu.xaml"));
            AirSynManager.LoadState(stateFile, build);

            ZalmeVikControl ribbon = new ZalmeVikControl();
            ribbon.ContextualTabFile = Path.Combine(dataFolder, "ContextualTabs.xaml");
            ribbon.Load(Path.Combine(dataFolder, "Ribbon.xaml"));

            Window window = new Window();
            window.Title = services.GetProductName();
            window.Width = 900;
            window.Height = 200;
            window.Content = ribbon;
            window.SourceInitialized += (sender, e) => ComponentManager.ApplicationWindow = new WindowInteropHelper(window).Handle;

            // As the native host does, the ribbon is refreshed whenever the thread is idle.
            ComponentDispatcher.ThreadIdle += (sender, e) => ribbon.UpdateUI(false);

            window.Closing += (sender, e) => AirSynManager.SaveState(stateFile, build);
            application.Run(window);
        }
    }
}
