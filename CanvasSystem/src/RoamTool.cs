/*
 * Default select and roam tool on the canvas, handling hit tests with a 4×4 box around the pointer
 * that only match ProgUnit items. A click selects the first unit hit, a click on blank space
 * clears the selection, and Delete removes the selected items. A drag that starts on a selected
 * unit makes a new MovingTool the canvas's current tool and passes it the start point. Otherwise
 * the drag is a rubber band: selectPoint, recorded in OnDragStart, anchors the SelectRect built in
 * OnDragging, and OnDragEnd selects inside that rectangle. A double click opens the unit's editor
 * and also shows or hides the progress of a loop or condition unit.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using SolleFen;
using QuaviVio;
using SystemInfomation = QuaviVio.SystemInfomation;

namespace CanvasSystem
{
    /// <summary>
    /// 选择/漫游工具。本工具完成画布的漫游和选择功能。当选中画布上的图元后，可
    /// 以对图元进行编辑操作。操作包括移动、删除、编辑等等。
    /// </summary>
    public class RoamTool : OperatorTool
    {
        /// <summary>
        /// 构造一个选择工具(列表) object。
        /// </summary>
        /// <param name="canvas">工具所属的画布CanvasGraph。</param>
        public RoamTool(CanvasGraph canvas) : base(canvas)
        {
        }

        /// <summary>
        /// 在画布空白处点击，即未选中任何对象。
        /// </summary>
        /// <param name="pos">点在画布内的地址。</param>
        public override void OnClickBlank(Point pos)
        {
            Canvas.SelectedItems = null;
        }

        /// <summary>
        /// 响应画布的按键消息。按键输入将控制对已选中对象的操作。
        /// </summary>
        /// <param name="e">按键消息的消息结构。</param>
        public override void OnKeyPress(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Delete:
                    Canvas.RemoveSelected();
                    break;
            }
        }

        /// <summary>
        /// 点击对象。
        /// </summary>
        /// <param name="item">点击的对象。</param>
        public override void OnClickItem(CanvasItem item)
        {
        }

        /// <summary>
        /// 在画布上点击。
        /// </summary>
        /// <param name="pos">点击点。</param>
        public override void OnMouseDown(Point pos)
        {
            // Hit box is 4×4 around the point: pos (100,50) gives the rectangle (98,48,4,4).
            Rectangle rcSource = new Rectangle(pos.X - 2, pos.Y - 2, 4, 4);
            List<CanvasItem> list = Canvas.SelectItemsByRect(rcSource, false, typeof(ProgUnit));
            // Clicking a unit that is already selected leaves the selection as it is, so a drag
            // from it can move the whole selection.
            if (null != list && list[0].Selected)
                return;

            if (null != list && 0 != list.Count)
            {
                List<CanvasItem> li = new List<CanvasItem>();
                li.Add(list[0]);
                //如果选中的是循环语句
                if (list[0] is ProgUnit)
                {
                    ProgUnit item = (ProgUnit)list[0];
                    // Clicking the loop end of a collapsed progress selects that whole progress
                    // instead of the unit.
                    if (item.InstObject.InstClass == SystemInfomation.InstructionType.LOOPEND)
                    {
                        if (!item.InstObject.OwnProgress.Shown)
                        {
                            Canvas.SelectProgress(item.InstObject.OwnProgress);
                            return; //强行退出，不让选中循环指令图元
                        }
                    }
                }
                // The selection is replaced by just the unit that was hit.
                Canvas.SelectedItems = li;
            }
        }

        /// <summary>
        /// 在画布内发生拖放动作的开始。
        /// </summary>
        /// <param name="pos">拖动起点。</param>
        public override void OnDragStart(Point pos, object data)
        {
            // Stored first, so that a rubber-band drag has its anchor even when no handover
            // happens.
            selectPoint = pos;
            Rectangle rcSource = new Rectangle(pos.X - 2, pos.Y - 2, 4, 4);
            List<CanvasItem> list = Canvas.SelectItemsByRect(rcSource, false, typeof(ProgUnit));
            // A move needs a selection that is not empty and a hit unit that is itself selected;
            // in every other case the drag stays a rubber band.
            if (null != Canvas.SelectedItems && 0 != Canvas.SelectedItems.Count
                && null != list && 0 != list.Count)
            {
                if (list[0].Selected)
                {
                    if (list[0] is ProgUnit)
                    {
                        ProgUnit item = (ProgUnit)list[0];
                        // For a loop end or condition in a collapsed progress, the whole progress
                        // is selected before the move so that it moves along.
                        if (item.InstObject.InstClass == SystemInfomation.InstructionType.LOOPEND
                            || item.InstObject.InstClass == SystemInfomation.InstructionType.CONDITION)
                        {
                            //选择子进程单元
                            if (!item.InstObject.OwnProgress.Shown)
                            {
                                Canvas.SelectProgress(item.InstObject.OwnProgress);
                            }
                        }
                    }
                    // The drag's data argument is not passed on; MovingTool receives null.
                    Canvas.CurrentTool = new MovingTool(Canvas);
                    Canvas.CurrentTool.OnDragStart(pos, null);
                }
            }
        }

        /// <summary>
        /// 在画布内发生拖放动作的中间过程。
        /// </summary>
        /// <param name="pos">拖动的当前点。</param>
        public override void OnDragging(Point pos, object data)
        {
            // The size is the end point minus the anchor and can be negative. A drag from
            // (100,100) to (60,80) gives width -40 and height -20.
            Rectangle rect = new Rectangle(selectPoint,
                                           new Size(pos.X - selectPoint.X, pos.Y - selectPoint.Y));
            Canvas.SelectRect = rect;
        }

        /// <summary>
        /// 在画布内发生拖放动作的结束。
        /// </summary>
        /// <param name="pos">拖动的终止点。</param>
        public override void OnDragEnd(Point pos, object data)
        {
            // Selects what lies inside the rectangle, then clears the rectangle and the anchor and
            // redraws the whole graph.
            Canvas.Select(Canvas.SelectRect,false);
            Canvas.SelectRect = new Rectangle();
            selectPoint = new Point();
            Canvas.UpdateGraph(null);
        }

        /// <summary>
        /// 鼠标在画布上移动。
        /// </summary>
        /// <param name="pos">移动的当前点。</param>
        public override void OnMouseMove(Point pos)
        {
        }

        /// <summary>
        /// 鼠标左键在画布上双击。
        /// </summary>
        /// <param name="pos">点击点。</param>
        public override void OnDbClick(Point pos)
        {
            selectPoint = pos;

            Rectangle rcSource = new Rectangle(pos.X - 2, pos.Y - 2, 4, 4);
            List<CanvasItem> list = Canvas.SelectItemsByRect(rcSource, false, typeof(ProgUnit));
            if (null != list && list.Count != 0)
            {
                //获得第一个对象
                IEnumerator<CanvasItem> enmus = list.GetEnumerator();
                enmus.MoveNext();

                // An exact type check, so a subclass of ProgUnit is not edited here.
                if (enmus.Current.GetType() == typeof(ProgUnit))
                {
                    ProgUnit item = (ProgUnit)enmus.Current;
                    if (null != item.InstObject)
                    {
                        // The existing selection is cleared and replaced by the unit, and then the
                        // edit dialog opens.
                        Canvas.SelectedItems = null;
                        Canvas.Select(enmus.Current);
                        Canvas.EditItem(item.InstObject);   //显示编辑对话框
                        Instruction inst = item.InstObject;
                        if (SystemInfomation.InstructionType.LOOPEND == inst.InstClass ||
                            SystemInfomation.InstructionType.CONDITION == inst.InstClass)
                        {
                            Progress progLoop = inst.OwnProgress;
                            // Loop end and condition units toggle their progress between shown and
                            // collapsed. CalcDocRect is then rerun, since the set of visible units
                            // and the document size change with it.
                            progLoop.Shown = !progLoop.Shown;
                            Canvas.CalcDocRect();
                        }
                    }
                }
            }

        }

        private Point selectPoint;
    }
}
