using System;
using System.Collections.Generic;
using System.Drawing;

namespace CanvasSystem
{
    /// <summary>
    /// If you have a canvas with a large number of items, we recommond that you divide the canvas space into blocks.
    /// When find the items at a specified location, just search the items within the block.
    /// </summary>
    internal class CanvasBlock: IEnumerable<CanvasItem>
    {
        /// <summary>
        /// The width of a block.
        /// </summary>
        public static int BlockWidth { get { return 200; } }
        /// <summary>
        /// The boundary of the block.
        /// </summary>
        public Rectangle BlockRect { get { return _rectBound; } }
        /// <summary>
        /// Is the block empty.
        /// </summary>
        public bool isEmpty { get { return _items.Count == 0; } }
        /// <summary>
        /// Calculate all blocks within a specified rectangle.
        /// </summary>
        /// <param name="rect">Bound of the rectangle</param>
        /// <returns></returns>
        public static List<Rectangle> CalcRect(Rectangle rect)
        {
            List<Rectangle> list = new List<Rectangle>();
            // Blocks are stepped BlockWidth apart, starting from the block holding the rect's
            // top-left, until past its right and bottom edges. If that block starts at 0 and the
            // rect spans 150..250 on both axes, x and y take 0 and 200, giving four blocks.
            Rectangle rectBlockRect = CanvasRectangle.BlockRect(new Point(rect.Left, rect.Top));
            for (int x = rectBlockRect.Left; x < rect.Right; x += BlockWidth)
            {
                for (int y = rectBlockRect.Top; y < rect.Bottom; y += BlockWidth)
                {
                    list.Add(CanvasRectangle.BlockRect(new Point(x,y)));
                }
            }
            return list;
        }
        /// <summary>
        /// Construct a block instance.
        /// </summary>
        /// <param name="pos">Position within the block.</param>
        public CanvasBlock(Point pos)
        {
            _rectBound = CanvasRectangle.BlockRect(pos);
            _items = new List<CanvasItem>();
        }
        /// <summary>
        /// Add an item to the block.
        /// </summary>
        /// <param name="item">An CanvasItem instance.</param>
        /// <returns></returns>
        public bool InsertItem(CanvasItem item)
        {
            // An item is filed in every block its bounds intersect. IntersectsWith excludes shared
            // edges. False is returned both for an item outside the block and for a duplicate.
            if (item.BoundRect.IntersectsWith(_rectBound) && _items.Contains(item) == false)
            {
                _items.Add(item);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Remove an item from the block.
        /// </summary>
        /// <param name="item">An CanvasItem instance.</param>
        /// <returns></returns>
        public bool RemoveItem(CanvasItem item)
        {
            if (_items.Contains(item))
            {
                _items.Remove(item);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Get all items in the block.
        /// </summary>
        public List<CanvasItem> items { get { return _items; } }
        /// <summary>
        /// Does the block contain the item?
        /// </summary>
        /// <param name="item">An CanvasItem instance.</param>
        /// <returns></returns>
        public bool Contains(CanvasItem item)
        {
            return _items.Contains(item);
        }
        /// <summary>
        /// Test if the specified position is within the block.
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public bool HitTest(Point pos)
        {
            // Rectangle.Contains includes the left and top edges but not the right and bottom
            // ones.
            return _rectBound.Contains(pos);
        }
        #region IEnumerable<CanvasItem> Members

        public IEnumerator<CanvasItem> GetEnumerator()
        {
            // The live list is returned. Adding or removing items while enumerating throws
            // InvalidOperationException.
            return _items.GetEnumerator();
        }

        #endregion
        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        #endregion
        protected List<CanvasItem> _items;
        protected Rectangle _rectBound;
    }
}
