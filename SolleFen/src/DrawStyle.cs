namespace SolleFen
{
    /// <summary>
    /// How an item is drawn. The canvas, the items and the shapes name the same state in
    /// different words, so those names are one value.
    /// </summary>
    public enum DrawStyle
    {
        Regular,
        Normal = Regular,
        DrawStyleNorm = Regular,
        Focus,
        Select,
        Selected = Select,
        DrawStyleSelected = Select,
        Constract = Select,
        SelectedFrame
    }
}
