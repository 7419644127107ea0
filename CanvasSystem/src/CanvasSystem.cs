/*
 * Defines numbered canvas event kinds and an interface for pushing a new text value into an item.
 */
namespace CanvasSystem
{
    public enum CanvasEventType
    {
        Unknow = 0,
        PositionChange = 1,
        ClickItem = 2,
        SelectItem = 3,
        DragItem = 4,
        DropItem = 5,
        MoveItem = 6,
        DragNod = 7,
        DropNod = 8,
        MoveNod = 9,
    }

    public interface ITextChangeTrigger
    {
        void TextChanged(string newValue);
    }
}
