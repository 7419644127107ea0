namespace SolleFen
{
    /// <summary>
    /// How an item is drawn.
    /// </summary>
    public enum DrawStyle
    {
        Regular,
        Focus,
        Select,
        SelectedFrame
    }
}
