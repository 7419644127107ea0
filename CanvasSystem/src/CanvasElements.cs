/*
 * Grid cells and a text item for the canvas. CanvasRectangle snaps a point to the fixed-size block
 * that contains it. It compares equal to a Rectangle with the same bounds, to a Point that falls
 * in the same block, or to another CanvasRectangle with the same bounds. CanvasText is an item
 * drawn as a yellow, black-framed box holding aligned text. Changing its text, size or rectangle
 * asks the attached canvas, if there is one, to redraw it, and TextChanged lets text be pushed in
 * from outside.
 */
using System;
using SolleFen ;
using QuaviVio;
using System.Drawing;
using System.Windows.Forms;
using DorveNia;

namespace CanvasSystem
{
    /// <summary>
    /// 画面控制矩形框
    /// </summary>
    internal class CanvasRectangle
    {
        private Rectangle _rect;

        protected CanvasRectangle()
        {
        }

        public CanvasRectangle(Point pos)
        {
            _rect = BlockRect(pos);
        }

        public static Rectangle BlockRect(Point pos)
        {
            int left;
            int top;

            // Integer division drops the remainder, which gives the block's top-left corner.
            // Example: with a block width of 20, point (47, 65) yields the block (40, 60, 20, 20).
            // Negative coordinates round toward zero, so -5 maps to 0.
            left = pos.X / CanvasBlock.BlockWidth * CanvasBlock.BlockWidth;
            top = pos.Y / CanvasBlock.BlockWidth * CanvasBlock.BlockWidth;

            return new Rectangle(left, top, CanvasBlock.BlockWidth, CanvasBlock.BlockWidth);
        }


        public Rectangle BoundRect 
        {
            get
            {
                return _rect;
            }
        }


        public override int GetHashCode()
        {
            return _rect.GetHashCode();
        }

        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (obj is Rectangle)
            {
                return _rect == (Rectangle)obj; ;
            }
            // A Point is equal when it snaps to the same block as this one.
            if (obj is Point)
            {
                return _rect == new CanvasRectangle( (Point)obj ).BoundRect;
            }
            if (obj is CanvasRectangle)
            {
                return _rect == ((CanvasRectangle)obj).BoundRect;
            }
            return false;
        }
    }

    /// <summary>
    /// 文本项
    /// </summary>
    public class CanvasText : CanvasItem, ITextChangeTrigger
    {
        public enum TextAlign
        {
            Left,
            Right,
            Center,
        }
        protected CanvasText.TextAlign _align;
        protected string _text;
        protected Size _size;
        protected Color _clrFont;
        protected Color _clrFrame;
        protected Color _clrBack;
        /// <summary>
        /// Private constructor: instances can only be created inside this class.
        /// </summary>
        private CanvasText(Rectangle rect, string text, TextAlign align)
        {
            _text = text;
            _align = align;
            Rect = rect;
            Pos = rect.Location;
            _size = rect.Size;
        }

        public System.Drawing.Size TextSize
        {
            get
            {
                return _size;
            }
            set
            {
                _size = value;
                if (Canvas != null)
                {
                    Canvas.UpdateItem(this);
                }
            }

        }
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
                if (Canvas != null)
                {
                    Canvas.UpdateItem(this);
                }
            }
        }

        #region Item 实现

        public override Rectangle BoundRect
        {
            get
            {
                // Bounds are derived from Pos and the stored size, so moving Pos moves the box.
                return new Rectangle(Pos, _size);
            }

        }

        public System.Drawing.Rectangle Rect
        {
            get
            {
                return BoundRect;
            }
            set
            {
                // TextSize already asks the canvas to redraw, so an attached canvas receives
                // UpdateItem twice for each assignment to Rect.
                Pos = value.Location;
                TextSize = value.Size;
                if (Canvas != null) Canvas.UpdateItem(this);
            }
        }

        public override CanvasItem Clone()
        {
            return null;
        }

        public override void DrawItem(Graphics dc)
        {

            if (Hide) return;
            RectangleF rect = BoundRect;
            SolidBrush br = new SolidBrush(Color.Black);
            StringFormat sf = new StringFormat(StringFormatFlags.NoClip);
            SolidBrush b = new SolidBrush(Color.Yellow);
            Pen p = new Pen(Color.Black);
            Font f = SystemFonts.MessageBoxFont;

            // Right maps to Far and Center to Center; Left and any other value use Near.
            switch (_align)
            {
                case TextAlign.Center:
                    sf.Alignment = StringAlignment.Center;
                    break;
                case TextAlign.Right:
                    sf.Alignment = StringAlignment.Far;
                    break;
                default:
                case TextAlign.Left:
                    sf.Alignment = StringAlignment.Near;
                    break;
            }
            // The box is filled yellow and framed black before the string is drawn, so the text
            // appears on top.
            dc.FillRectangle(b, BoundRect);
            dc.DrawRectangle(p, BoundRect);
            dc.DrawString(_text, f, br, rect, sf);
            br.Dispose();
            b.Dispose();
            p.Dispose();
            sf.Dispose();
            f.Dispose();
        }
        #endregion

        #region ITextChangeTrigger 成员

        /// <summary>
        /// Routes the pushed value through the Text setter so that an attached canvas redraws.
        /// </summary>
        public void TextChanged(string newValue)
        {
            Text = newValue;
        }

        #endregion
    }
}
