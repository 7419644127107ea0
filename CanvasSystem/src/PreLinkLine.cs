/*
 * Draws the straight red arrow shown while a link is being dragged, from a fixed start point to an
 * end point that the caller updates. Setting EndPos repaints the union of the old and new bounds,
 * so the previous segment is erased and the new one drawn in a single invalidation.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace CanvasSystem
{
	/// <summary>
	/// 该类列示预连接点的连接线
	/// </summary>
	public class PreLinkLine : CanvasItem
	{
		#region Members
		// Prelink line attributes
		private Point _ptStart = new Point();
		private Point _ptEnd = new Point();
		private AdjustableArrowCap _lineArrow = new AdjustableArrowCap(4, 4);
		#endregion

		#region Constructors

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="ptStart">预连接线的开始点</param>
		/// <param name="ptEnd">预连接线的结束点</param>
		public PreLinkLine(Point ptStart, Point ptEnd)
		{
			_ptStart = ptStart;
			_ptEnd = ptEnd;
		}
		#endregion
		#region Attributes

		/// <summary>
		/// 设置预连接线结司点
		/// </summary>
		public Point EndPos
		{
			get{return _ptEnd;}
			set
			{
				Rectangle rtOld = this.BoundRect;
				_ptEnd = value;
				rtOld = Rectangle.Union(rtOld, this.BoundRect);
				if(Canvas != null)
					Canvas.UpdateGraph(rtOld);
			}
		}

		/// <summary>
		/// 返回或设置图形对象占用矩形区域
		/// </summary>
		public override Rectangle BoundRect
		{
			get
			{
				// Uses the box spanned by the two points, passed through NormalRect because
				// dragging left or up gives negative sizes, and grows it by 5 on each side for the
				// arrowhead. For example, start (10,10) and end (40,30) give (5,5,40,30).
				Rectangle rt = new Rectangle(_ptStart, new Size(_ptEnd.X - _ptStart.X, _ptEnd.Y - _ptStart.Y));
				rt = DorveNia.CommonFunctions.NormalRect(rt);
				rt.Inflate(5, 5);
				return rt;
			}
		}
		#endregion
		#region Methods

		/// <summary>
		/// 在目标区域绘制实际结果，本例中为线条
		/// </summary>
		/// <param name="dc">目标区域，当然不用说，是Graphics以</param>
		public override void DrawItem(Graphics dc)
		{
			if(Hide == true)
				return;
			// A new pen is made on each draw and disposed afterwards; the shared arrow cap marks
			// the end point.
			Pen p = new Pen(Color.Red);
			p.CustomEndCap = _lineArrow;
			dc.DrawLine(p, _ptStart, _ptEnd);
		    p.Dispose();
		}

		/// <summary>
		/// 拷贝自身
		/// </summary>
		/// <returns>返回拷贝实例</returns>
		public override CanvasItem Clone()
		{
			// The copy gets both points but not any changed Hide state.
			return new PreLinkLine(_ptStart, _ptEnd);
		}
		#endregion
	}
}
