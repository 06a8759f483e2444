using System.Windows.Media;
using Autodesk.Windows;
using ZalmeVik;

namespace AirSynControls
{
    /// <summary>
    /// A slider whose upper bound and ticks tensor editors set.
    /// </summary>
    public class RibbonSliderEx : RibbonItem, IRibbonSliderExForTensors
    {
        private double mValue;
        private double mMaximum;
        private DoubleCollection mTicks;

        public double Value { get { return this.mValue; } set { this.Set(ref this.mValue, value); } }

        public double Maximum { get { return this.mMaximum; } set { this.Set(ref this.mMaximum, value); } }

        public DoubleCollection Ticks { get { return this.mTicks; } set { this.Set(ref this.mTicks, value); } }

        public void SetMaximum(double aValue)
        {
            this.Maximum = aValue;
        }

        /// <summary>
        /// Takes the tick values from one string, separated by spaces or commas.
        /// </summary>
        public void SetTicks(string aTicks)
        {
            this.Ticks = DoubleCollection.Parse(aTicks);
        }
    }

    /// <summary>
    /// A combo whose entries, from the host, are toggle buttons.
    /// </summary>
    public class RibbonComboEx : RibbonCombo
    {
    }

    /// <summary>
    /// A list button whose text and image follow the entry that the host has picked.
    /// </summary>
    public class RibbonComboFollow : RibbonListButton
    {
    }

    /// <summary>
    /// A list button of images whose current entry is the one that the host has picked.
    /// </summary>
    public class RibbonImageCombo : RibbonListButton
    {
    }

    /// <summary>
    /// A list of entries from the host that shows no pick.
    /// </summary>
    public class RibbonQuickCombo : RibbonList
    {
    }

    /// <summary>
    /// A combo, such as a spinner, whose tooltips offer no F1 help.
    /// </summary>
    public class RibbonComboNoF1 : RibbonCombo
    {
    }

    /// <summary>
    /// A drop-down of the host's paired parts, rebuilt while it is closed.
    /// </summary>
    public class RibbonPartPairsWindow : RibbonListButton
    {
        public bool IsOpened { get; set; }
    }

    /// <summary>
    /// A drop-down of the host's open worksheets, rebuilt while it is closed.
    /// </summary>
    public class RibbonSwitchWindow : RibbonListButton
    {
        public bool IsOpened { get; set; }
    }
}
