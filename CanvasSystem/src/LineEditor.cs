/*
 * Tool for link lines: a click selects a line, a double-click deletes the line nearest the point
 * and leaves the tool, and mouse movement highlights the nearest line.
 */
using QuaviVio;
using System.Drawing;
namespace CanvasSystem
{

    /// <summary>
    /// 线段工具, 处理鼠标点击和双击 线段
    /// </summary>
    public class LineEditor : OperatorTool
    {
        protected LinkLine _activeLine = null;

        public LineEditor(CanvasGraph canvas)
            :
            base(canvas)
        { 
        }

        #region 鼠标事件
        public override void OnClickItem(CanvasItem item)
        {
            // Clicks on anything but a LinkLine are ignored.
            if (item == null || item.GetType() != typeof(LinkLine)) return;
            Canvas.Select(item);
        }

        public override void OnDbClick(Point pos)
        {
            LinkLine line = Canvas.NearLine(pos);
            if (line != null)
            {
                DeleteLine(line);
            }

            Canvas.SelectedItems = null;
            Canvas.CurrentTool = null;
            return;
        }

        protected void DeleteLine(LinkLine ln)
        {
            if (ln == null) return;

            // The line is hidden before it is removed from the canvas.
            ln.Hide = true;
            Canvas.RemoveItem(ln);
            Canvas.CurrentTool = null;
        }

        public override void OnMouseMove(Point pos)
        {
            LinkLine line = Canvas.NearLine(pos);
            // When the pointer moves off the highlighted line, that line is deactivated and its
            // style set to SelectedFrame before the nearest line, if any, is highlighted.
            if (line != _activeLine)
            {
                if (_activeLine != null)
                {
                    _activeLine.Active = false;
                    _activeLine.Style = SolleFen.DrawStyle.SelectedFrame;
                }
                _activeLine = null;
            }
            if ( line !=null  && line != _activeLine)
            {
                _activeLine = line;
                _activeLine.Active = true;
            }
        }
        #endregion
    }

}
