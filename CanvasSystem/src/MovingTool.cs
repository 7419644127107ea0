/*
 * Moves selected canvas items by dragging and deletes them with the Delete key. A drag begins only
 * on a point that touches a selected item. Each OnDragging step moves the selection by the
 * distance since the previous step, and OnDragEnd closes the move and clears the current tool.
 */
using System.Collections.Generic;
using SolleFen;
using QuaviVio;
using System.Drawing;
using System.Windows.Forms;

namespace CanvasSystem
{
        /// <summary>
        /// 移动 图元
        /// 
        /// </summary>
    public class MovingTool : OperatorTool
    {
        private Point posLast;
        private bool inDrag = false;
        public MovingTool(CanvasGraph canvas)
            :
            base(canvas)
        { }

        public override void OnClickBlank(Point pos)
        {
            Canvas.SelectedItems = null; Canvas.CurrentTool = null ;
        }

        #region 鼠标事件
        public override void OnClickItem(CanvasItem item)
        {
            // Clicking an unselected item replaces the selection with it; clicking an already
            // selected item leaves a multi-selection intact.
            if (item.Selected == false)
            {
                Canvas.SelectedItems = null;
                Canvas.Select(item);
            }
        }

        public override void OnDragStart(Point pos, object data)
        {
            // The hit test uses a 4 by 4 square centred on the pointer, from pos minus 2 to pos
            // plus 2.
            Rectangle rt = new Rectangle(pos.X - 2, pos.Y - 2, 4, 4);

            List<CanvasItem> li = Canvas.SelectItemsByRect(rt, false, null);
            bool onSelected = false;
            if (li != null)
            {
                foreach (CanvasItem item in li)
                {
                    if (item.Selected)
                    {
                        onSelected=true;
                        break;
                    }
                }
            }
            if (onSelected)
            {
                inDrag = true;
                Canvas.StartMove();
                posLast = pos;
            }else
            {
                // When the point is not on a selected item, the tool is cleared and the drag start
                // is forwarded to whatever tool the canvas then reports as current.
                Canvas.CurrentTool = null;
                Canvas.CurrentTool.OnDragStart(pos ,null );
            }

            return;
        }

        public override void OnDragging(Point pos, object data)
        {
            if (inDrag)
            {
                // Example: a last point of (10,10) and a new point of (15,8) move the selection by
                // (5,-2).
                Size s = new Size(pos - new Size(posLast));
                Canvas.MoveSelect(s);
                posLast = pos;
            }
            return;
        }

        public override void OnKeyPress(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                Canvas.RemoveSelected();
                return;
            }
           
            return;
        }

        public override void OnDragEnd(Point pos, object data)
        {
            inDrag = false;
            posLast = new Point();

            Canvas.EndMove();

            // 取消状态
            Canvas.CurrentTool = null;
        }

        public override void OnMouseMove(Point pos) {
          }
        public override void OnDbClick(Point pos)
        {
          
        }
        #endregion
    }

}
