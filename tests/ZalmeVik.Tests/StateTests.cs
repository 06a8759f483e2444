/*
 * Tests the saved UI state: AirSynState keeps ribbon, quick access toolbar and menu XML nodes,
 * writes them to a file stamped with a build string, and reads them back only for the same build,
 * while AirSynManager switches the UI culture by a three-letter code.
 */
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;

namespace ZalmeVik.Tests
{
    public class StateTests
    {
        [Fact]
        public void StateFileKeepsRibbonAndToolbarNodesPerRibbonFileWhateverItsCase()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            AirSynState saved = new AirSynState();
            // The file does not exist yet, but the getters below still create nodes when passed
            // true.
            saved.Load(file, "7");
            saved.GetRibbonState(@"C:\Data\Ribbon.xaml", true).InnerXml = "<Tabs Active=\"ID_HomeTab\" />";
            saved.GetQuickAccessToolbarState(@"C:\Data\Ribbon.xaml", true).InnerXml = "<Items />";
            saved.GetRibbonState(@"C:\Data\Other.xaml", true).InnerXml = "<Tabs />";
            saved.Save(file, "7");

            AirSynState loaded = new AirSynState();
            Assert.True(loaded.Load(file, "7"));
            // Lookups with different letter case find the same node, so ribbon file paths are
            // matched case-insensitively.
            Assert.Equal("<Tabs Active=\"ID_HomeTab\" />", loaded.GetRibbonState(@"c:\data\ribbon.xaml", false).InnerXml);
            Assert.Equal("<Items />", loaded.GetQuickAccessToolbarState(@"c:\data\ribbon.xaml", false).InnerXml);
            Assert.Equal("<Tabs />", loaded.GetRibbonState(@"C:\Data\Other.xaml", false).InnerXml);
            // With false, nothing is created, so a ribbon file that never had a toolbar node gives
            // null.
            Assert.Null(loaded.GetQuickAccessToolbarState(@"C:\Data\Other.xaml", false));
            File.Delete(file);
        }

        [Fact]
        public void StateFileOfAnotherBuildIsRefusedAndTheStateInMemoryStays()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            AirSynState other = new AirSynState();
            other.Load(file, "6");
            other.GetMenuState(true).InnerXml = "<old />";
            other.Save(file, "6");

            AirSynState state = new AirSynState();
            state.Load(null, "7");
            state.GetMenuState(true).InnerXml = "<current />";
            // Load refuses a file saved by build 6 and returns false, leaving the node already in
            // memory untouched.
            Assert.False(state.Load(file, "7"));
            Assert.Equal("<current />", state.GetMenuState(false).InnerXml);
            File.Delete(file);
        }

        [Fact]
        public void SetCurrentLanguageSwitchesTheUICultureOnlyForASupportedLanguage()
        {
            CultureInfo before = Thread.CurrentThread.CurrentUICulture;
            AirSynManager.GetInstalledLanguages();

            AirSynManager.SetCurrentLanguage("DEU");
            // 1031 is the Windows locale id for German (Germany).
            Assert.Equal(1031, Thread.CurrentThread.CurrentUICulture.LCID);

            // An unknown code is ignored, and the previous culture stays.
            AirSynManager.SetCurrentLanguage("xyz");
            Assert.Equal(1031, Thread.CurrentThread.CurrentUICulture.LCID);
            // The UI culture belongs to the thread, so it is restored for later code on this
            // thread.
            Thread.CurrentThread.CurrentUICulture = before;
        }

        [Fact]
        public void CustomizedFileIsNamedPerLanguageBesideTheStateFile()
        {
            CultureInfo before = Thread.CurrentThread.CurrentUICulture;
            AirSynManager.GetInstalledLanguages();
            AirSynManager.UIState.Load(@"C:\Users\me\State.xml", "7");

            AirSynManager.SetCurrentLanguage("FRA");
            // The name is CustomRibbon_ plus the lowercase language code, placed in the folder of
            // the state file loaded above.
            Assert.Equal(@"C:\Users\me\CustomRibbon_fra.xml", ZalmeVikCustomPersist.GetCustomizedFileName());
            Thread.CurrentThread.CurrentUICulture = before;
        }
    }
}
