/*
 * Carries one canvas event's kind, two points and the items involved, all read-only after
 * construction, and declares the delegate types that receive it.
 */
using System.Drawing ;
using System ;
using System.Windows.Forms;

namespace CanvasSystem
{
    /// <summary>
    /// 移动事件响应的消息名称
    /// </summary>
    public class CanvasEventArgs: EventArgs
    {
        private CanvasEventType eventtype ;
        private Point mainpos ;
        private Point subpos ;
        private CanvasItem[] selitems ;
        public CanvasEventArgs(CanvasEventType t,
                    Point pos1, Point pos2, CanvasItem[] items)
        {
            eventtype = t ;
            mainpos = pos1 ;
            subpos = pos2 ;

            // The array is cloned, so later changes to the caller's array do not show up here; the
            // items themselves are shared, and the array must not be null.
            selitems = (CanvasItem[])items.Clone() ;
        }
        public Point MainPos
        {
            get
            {
                return mainpos ;
            }
        }
        public Point SubPos
        {
            get
            {
                return subpos ;
            }
        }
        public CanvasEventType Type
        {
            get
            {
                return eventtype ;
            }
        }

        public CanvasItem[] SelectedItems
        {
            get
            {
                return selitems ;
            }
        }
    }

    public delegate void CanvasEventHandler() ;
    public delegate void PositionEventHandler(object sender, CanvasEventArgs args) ;
}
