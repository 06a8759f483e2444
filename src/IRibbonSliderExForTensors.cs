/*
 * Lets callers set a ribbon slider's maximum and its ticks, given as one string.
 */
using Autodesk.Windows;
using Autodesk.Internal.Windows;
using System.Windows;
using System.Windows.Controls;

namespace ZalmeVik
{
    #region RibbonTensorSlider
    public interface IRibbonSliderExForTensors
    {
        void SetMaximum(double aValue);
        void SetTicks(string aTicks);
    }
    #endregion
}
