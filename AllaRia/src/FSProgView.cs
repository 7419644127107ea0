using System;
using System.Windows.Forms;
using CanvasSystem;
using QuaviVio;

namespace AllaRia
{
    /// <summary>
    /// A flow program in its tab: a scrolling panel holding the window the canvas draws on.
    /// </summary>
    internal class FSProgView : Panel
    {
        private CanvasGraph _canvas;

        public FSProgView(Program program)
        {
            AutoScroll = true;
            CanvasWindow window = new CanvasWindow();
            Controls.Add(window);
            _canvas = new CanvasGraph(window, program);
        }

        public CanvasGraph Canvas
        {
            get { return _canvas; }
        }

        /// <summary>
        /// The canvas sizes its document in steps of this panel's size.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (_canvas != null)
                _canvas.CalcDocRect();
        }

        /// <summary>
        /// The canvas writes the program's name here; the tab shows it.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (Parent != null)
                Parent.Text = Text;
        }

        /// <summary>
        /// Takes the focus when clicked, so the keys (Del) reach the canvas tools.
        /// </summary>
        private class CanvasWindow : Panel
        {
            public CanvasWindow()
            {
                SetStyle(ControlStyles.Selectable, true);
            }

            protected override void OnMouseDown(MouseEventArgs e)
            {
                Focus();
                base.OnMouseDown(e);
            }
        }
    }
}
