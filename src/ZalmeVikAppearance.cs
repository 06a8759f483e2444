namespace ZalmeVik
{
    /// <summary>
    /// How the ribbon shows its items; SetRibbonAppearance takes the values 0 to 3.
    /// </summary>
    public enum ZalmeVikAppearance
    {
        Normal,
        TextOff,
        Small,
        Compact,
    }
}
