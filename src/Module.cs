using System;
using System.Windows;

namespace ZalmeVik
{
    /// <summary>
    /// The start that the host calls: it hands in its services and file names, and this loads the
    /// string and menu dictionaries and joins the ribbon library to the plug-in.
    /// </summary>
    public static class Module
    {
        private static IHostApplicationServices mHostApplicationServices;
        private static string msHostApplicationName;
        private static string msHostApplicationNameShort;
        private static string msHostQATFilename;
        private static string msHostApplicationMenuFilename;
        private static ResourceDictionary mEldeVioStrings;
        private static ResourceDictionary mAirSynResourcesI18n;

        /// <summary>
        /// Keeps the host's services and names, loads the enu dictionaries and sets up the command
        /// handler, help service, tooltip and toolbar handlers and the application menu.
        /// </summary>
        public static void Initialize(IHostApplicationServices aHostApplicationServices, string aHostApplicationName, string aHostApplicationNameShort, string aHostQATFilename, string aHostApplicationMenuFilename)
        {
            mHostApplicationServices = aHostApplicationServices;
            msHostApplicationName = aHostApplicationName;
            msHostApplicationNameShort = aHostApplicationNameShort;
            msHostQATFilename = aHostQATFilename;
            msHostApplicationMenuFilename = aHostApplicationMenuFilename;

            mEldeVioStrings = (ResourceDictionary)Application.LoadComponent(new Uri("/ZalmeVik;component/Resources/i18n/enu/EldeVioStrings.xaml", UriKind.Relative));
            mAirSynResourcesI18n = (ResourceDictionary)Application.LoadComponent(new Uri("/ZalmeVik;component/Resources/i18n/enu/AirSynResources.xaml", UriKind.Relative));

            AirSynManager.Initialize();
        }

        /// <summary>
        /// The host's answers to commands, combos, images and documents.
        /// </summary>
        public static IHostApplicationServices HostApplicationServices { get { return mHostApplicationServices; } }

        public static string HostApplicationName { get { return msHostApplicationName; } }

        public static string HostApplicationNameShort { get { return msHostApplicationNameShort; } }

        /// <summary>
        /// The file of the quick access toolbar's items.
        /// </summary>
        public static string HostQATFilename { get { return msHostQATFilename; } }

        /// <summary>
        /// The file of the application menu's content.
        /// </summary>
        public static string HostApplicationMenuFilename { get { return msHostApplicationMenuFilename; } }

        /// <summary>
        /// The UI strings.
        /// </summary>
        public static ResourceDictionary EldeVioStrings { get { return mEldeVioStrings; } }

        /// <summary>
        /// The ribbon's context menu entries.
        /// </summary>
        public static ResourceDictionary AirSynResourcesI18n { get { return mAirSynResourcesI18n; } }
    }
}
