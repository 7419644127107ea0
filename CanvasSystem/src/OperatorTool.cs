using System;
using System.Drawing;
using System.Windows.Forms;

namespace CanvasSystem
{
    /// <summary>
    /// 绘图操作的工具类
    /// </summary>
    public abstract class OperatorTool
    {
        /// <summary>
        /// 操作工具的构造函数。
        /// </summary>
        /// <param name="canvas">画布类CanvasGraph。必须不为null。</param>
        public OperatorTool(CanvasGraph canvas)
        {
            // A null canvas is rejected here so every tool can use Canvas without checking; the
            // exception names "InsertTool" whatever the subclass is.
            if (canvas == null)
                throw new TypeInitializationException("InsertTool",
                                                      new Exception("OperatorTool construct failed"));
            Canvas = canvas;
        }

        /// <summary>
        /// 获取该工具相关联的画布
        /// </summary>
        public virtual CanvasGraph Canvas
        {
            // Derived tools read the canvas through this property, so an override sees every
            // access.
            get
            {
                return _canvas;
            }
            set
            {
                _canvas = value;
            }
        }

        /// <summary>
        /// 激活本工具。
        /// </summary>
        public virtual void Activate()
        {
        }

        /// <summary>
        /// 取消激活。
        /// </summary>
        public virtual void Inactivate()
        {
        }

        /// <summary>
        /// 判断或设置工具的激活状态。
        /// </summary>
        public virtual bool Actived
        {
            get
            {
                return _actived;
            }
            set
            {
                // Activation state only changes while a canvas is attached; with no canvas the
                // assignment is silently ignored.
                if (null != _canvas)
                    _actived = value;
            }
        }

        /// <summary>
        /// 在画布空白处点击，即未选中任何对象。
        /// </summary>
        /// <param name="pos">点在画布内的地址。</param>
        public virtual void OnClickBlank(Point pos)
        {
        }

        /// <summary>
        /// 点击对象。
        /// </summary>
        /// <param name="item">点击的对象。</param>
        public virtual void OnClickItem(CanvasItem item)
        {
        }

        /// <summary>
        /// 在画布内发生拖放动作的开始。
        /// </summary>
        /// <param name="pos">拖动起点。</param>
        public virtual void OnDragStart(Point pos,object data)
        {
        }
        /// <summary>
        /// 在画布内发生拖放动作的中间过程。
        /// </summary>
        /// <param name="pos">拖动的当前点。</param>
        public virtual void OnDragging(Point pos, object data)
        {
        }

        /// <summary>
        /// 在画布内发生拖放动作的结束。
        /// </summary>
        /// <param name="pos">拖动的终止点。</param>
        public virtual void OnDragEnd(Point pos, object data)
        {
        }

        /// <summary>
        /// 鼠标在画布上移动。
        /// </summary>
        /// <param name="pos">移动的当前点。</param>
        public virtual void OnMouseMove(Point pos)
        {
        }

        /// <summary>
        /// 鼠标左键在画布上点击。
        /// </summary>
        /// <param name="pos">点击点。</param>
        public virtual void OnMouseDown(Point pos)
        {
        }

        /// <summary>
        /// 鼠标左键在画布上双击。
        /// </summary>
        /// <param name="pos">点击点。</param>
        public virtual void OnDbClick(Point pos)
        {
        }

        /// <summary>
        /// 响应画布的按键消息。
        /// </summary>
        /// <param name="e">按键消息的消息结构。</param>
        public virtual void OnKeyPress(KeyEventArgs e)
        {
        }

        /// <summary>
        /// 工具相关的画布。
        /// </summary>
        protected CanvasGraph _canvas;

        /// <summary>
        /// 活动的鼠标光标。
        /// </summary>
        protected Cursor _cursorOrg;

        /// <summary>
        /// 工具激活状态。
        /// </summary>
        protected bool _actived;
    }
}
