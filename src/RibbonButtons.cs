using Autodesk.Windows;

namespace ZalmeVik
{
    /// <summary>
    /// A button that runs a macro; its tooltip text comes from the host.
    /// </summary>
    public class RibbonMacroButton : RibbonButton
    {
    }

    /// <summary>
    /// A button for testing, left out of the search results.
    /// </summary>
    public class RibbonTestingButton : RibbonButton
    {
    }

    /// <summary>
    /// A toggle button for testing, left out of the search results.
    /// </summary>
    public class RibbonTestingToggleButton : RibbonToggleButton
    {
    }
}
