/*
 * Builds right-angle connector routes between two points on a canvas graph. Each end is pushed out
 * 10 units along its exit direction, then joined through an intermediate point by single-corner
 * elbows that GetTriangle picks, giving a seven-point polyline. The constructor wraps the canvas
 * unit region and its vertical and horizontal rectangles in collections.
 */
using System.Drawing;
using DorveNia;

namespace CanvasSystem
{
    public class LinePointCalculator
    {
        protected RectangleCollection _UnitRegion;
        protected RectangleCollection _VLineRegion;
        protected RectangleCollection _HLineRegion;

        public LinePointCalculator(CanvasGraph canvas)
        {
            _UnitRegion = new RectangleCollection(canvas.UnitRegion());
            _VLineRegion = new RectangleCollection(canvas.AllVRect);
            _HLineRegion = new RectangleCollection(canvas.AllHRect);            
        }

        public enum Direction
        {
            Up = 0, Down, Left, Right,
        }

        protected Point _ptFrom;
        protected Direction _dirFrom;
        protected Point _ptTo;
        protected Direction _dirTo;

        public Point[] GetLine(Point ptFrom, Direction dirFrom,
            Point ptTo, Direction dirTo)
        {
            return null;
        }

        protected bool Available(Point[] line)
        {
            return false;
        }

        protected Point[] GetLine(Point tmpPos,
            Point ptFrom, Direction dirFrom,
            Point ptTo, Direction dirTo)
        {
            Point pt1 = GetExtendPoint(ptFrom, dirFrom);
            Point pt2 = GetExtendPoint(ptTo, dirTo);

            // Both corners are computed from the original endpoints, not the extended stubs, and
            // each aims at tmpPos.
            Point triangle1 = GetTriangle(ptFrom, dirFrom, tmpPos);
            Point triangle2 = GetTriangle(ptTo, dirTo, tmpPos);

            // Point order is start, stub, corner, tmpPos, corner, stub, end; neighbouring points
            // can coincide when coordinates line up.
            Point[] tmpList = new Point[] 
            { ptFrom, pt1, triangle1, tmpPos, triangle2, pt2, ptTo };

            return PredigestPointList(tmpList);
        }

        /// <summary>
        /// Picks the corner of a one-bend path: pt1 goes vertical first, pt2 horizontal first. The
        /// path keeps moving along dirFrom when ptTo lies that way, else turns sideways. From (0,0)
        /// Up toward (30,-20) gives (0,-20); Down gives (30,0).
        /// </summary>
        protected Point GetTriangle(Point ptFrom, Direction dirFrom,
            Point ptTo)
        {
            // 找三角形的"線尾"
            Point pt1 = new Point(ptFrom.X, ptTo.Y);
            Point pt2 = new Point(ptTo.X, ptFrom.Y);
            Point pt = pt1;

            switch (dirFrom)
            {
                case Direction.Up: if (ptTo.Y <= ptFrom.Y) pt = pt1; else pt = pt2; break;
                case Direction.Down: if (ptTo.Y >= ptFrom.Y) pt = pt1; else pt = pt2; break;
                case Direction.Left: if (ptTo.X <= ptFrom.X) pt = pt2; else pt = pt1; break;
                case Direction.Right: if (ptTo.X >= ptFrom.X) pt = pt2; else pt = pt1; break;
                default: break;
            }

            return pt;
        }

        /// <summary>
        /// Point is a value type, so changing pt leaves ptFrom as it was. Up subtracts from Y, so Y
        /// grows downward; (5,5) Right gives (15,5).
        /// </summary>
        protected Point GetExtendPoint(Point ptFrom, Direction dirFrom)
        {
            Point pt = ptFrom;

            switch (dirFrom)
            {
                case Direction.Up: pt.Y = pt.Y - 10; break;
                case Direction.Down: pt.Y = pt.Y + 10; break;
                case Direction.Left: pt.X = pt.X - 10; break;
                case Direction.Right: pt.X = pt.X + 10; break;
                default: break;
            }

            return pt;
        }

        protected Point[] PredigestPointList(Point[] ptlist)
        {
            return ptlist;
        }
    }
}
