/*
 * Delegate types: one receives a context-menu point, one an instruction to edit.
 */
using System.Windows.Forms;
using System.Drawing;

namespace CanvasSystem
{
    /// <summary>
    /// 画布事件
    /// </summary>

    public delegate void ContentMenuEvent(Point pos);
    public delegate void ItemPropertiresEditEvent (QuaviVio.Instruction ins );
}
