/*
 * Tests three label helpers: mapping a quick access id back to its standard command, stripping a
 * UI label down to its letters, and breaking a label into two lines.
 */
using Autodesk.Windows.ToolBars;
using QuickAccessToolBarCommands;
using Xunit;

namespace ZalmeVik.Tests
{
    public class LabelTests
    {
        [Fact]
        public void QuickAccessIdMapsToItsStandardCommand()
        {
            Assert.Equal(QuickAccessStandardCommands.Redo, QATXamlReader.IdStringToStandardCommand("ID_Redo"));
            Assert.Equal(QuickAccessStandardCommands.SaveAs, QATXamlReader.IdStringToStandardCommand("ID_SaveAs"));
            // An id with no matching command gives the enum's default value instead of throwing.
            Assert.Equal(default(QuickAccessStandardCommands), QATXamlReader.IdStringToStandardCommand("ID_Unknown"));
        }

        [Fact]
        public void SanitizeUILabelDropsBreaksPunctuationAndSpaces()
        {
            // Parentheses, the line break, the hyphen, the slash and the spaces are all dropped.
            Assert.Equal("OpenFileAB", EldeVioUtil.SanitizeUILabel("Open (File)\n- A/B"));
            Assert.Equal("Isometric", EldeVioUtil.SanitizeUILabel("[Iso]\r\nmetric\\"));
            Assert.Equal(string.Empty, EldeVioUtil.SanitizeUILabel(null));
        }

        [Fact]
        public void SplitInTwoLinesBreaksAfterTheFirstWordOnly()
        {
            // Only the first space becomes a newline; text without a space comes back unchanged.
            Assert.Equal("Save\nAs New", EldeVioUtil.SplitInTwoLines("Save As New"));
            Assert.Equal("Save", EldeVioUtil.SplitInTwoLines("Save"));
            Assert.Equal(string.Empty, EldeVioUtil.SplitInTwoLines(""));
        }
    }
}
