/*
 * Checks that a customization file passes only when its root element is MoldFlowCustomizations and
 * its product attribute equals the running product's name, and that a malformed or missing file
 * fails.
 */
using System.IO;
using Xunit;

namespace ZalmeVik.Tests
{
    public class CustomizationTests
    {
        [Fact]
        public void CustomizedFileCountsOnlyWithItsRootAndTheRunningProductName()
        {
            // Without host services the running product's name is empty.
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            File.WriteAllText(file, "<MoldFlowCustomizations product=\"\"><RibbonTab Id=\"T\" /></MoldFlowCustomizations>");
            Assert.True(ZalmeVikCustomPersist.CheckProductName(file));

            File.WriteAllText(file, "<MoldFlowCustomizations product=\"Other\" />");
            Assert.False(ZalmeVikCustomPersist.CheckProductName(file));

            // The product matches here, but the root element does not, so the check fails.
            File.WriteAllText(file, "<Customizations product=\"\" />");
            Assert.False(ZalmeVikCustomPersist.CheckProductName(file));

            // Unparseable XML gives false instead of an exception.
            File.WriteAllText(file, "<MoldFlowCustomizations");
            Assert.False(ZalmeVikCustomPersist.CheckProductName(file));

            File.Delete(file);
            Assert.False(ZalmeVikCustomPersist.CheckProductName(file));
        }
    }
}
