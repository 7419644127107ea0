/*
 * Draws and persists a routed connection from an output handle (dotFrom) to an input handle
 * (dotTo). Connect places a handle at one end according to its type, adds the line to the handle's
 * list, and subscribes to the handle's PositionChanged; Disconnect reverses both steps. When an
 * end moves, UpdatePoints recomputes the waypoints through the canvas router, except while the
 * line is selected. The points array drives hit testing, bounds and drawing. Save writes the
 * endpoint ids and the points to XML, and Load reconnects the ends by id and restores the stored
 * points without rerouting.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;

namespace CanvasSystem
{
	/// <summary>
	/// 文流程图中两点之间的连接线。
	/// </summary>
	public class LinkLine : CanvasItem
	{
		#region Members
		// Members
		private Point[] points = null;
		/// <summary>
		/// Source end; Connect assigns only output handles here.
		/// </summary>
		private LinkHandle dotFrom;
		/// <summary>
		/// Target end; Connect assigns only input handles here.
		/// </summary>
		private LinkHandle dotTo;
		private bool _active = false;
		/// <summary>
		/// Arrow head attached to each pen that DrawItem creates, so the end at dotTo shows an
		/// arrowhead.
		/// </summary>
		private AdjustableArrowCap lineArrow = new AdjustableArrowCap(4, 4);

		// Asynchronous delegate
		private PositionEventHandler _peHandleFrom = null;
		/// <summary>
		/// Both handlers are created once and stored, so each handle subscription is removed with
		/// the same delegate that added it.
		/// </summary>
		private PositionEventHandler _peHandleTo = null;
		// Flag to indicate whether it's in construct procedure
		private bool bInConstruct = true;

		// Flag to indicate whether the position of points has been loaded
		// from xml stream
		private bool _bPositionNotLoaded = false;
		#endregion

		#region Constructors
		/// <summary>
		/// 构遂函数
		/// </summary>
		/// <param name="id">连接线ID</param>
		public LinkLine(Guid id)
		{
			// Lines built from an id start with both ends null, and Load connects them.
			// bInConstruct is never cleared on this path, so later Connect calls on such a line
			// raise no content change notifications.
			_id = id;
			_peHandleFrom = new PositionEventHandler(dotFrom_PositionChanged);
			_peHandleTo = new PositionEventHandler(dotTo_PositionChanged);
		}
		public LinkHandle DotFrom
		{
			get { return dotFrom; }
		}
		public LinkHandle DotTo
		{
			get { return dotTo; }
		}

		/// <summary>
		/// 构遂函数
		/// </summary>
		/// <param name="h1">起始点句柄</param>
		/// <param name="h2">目标点句柄</param>
		public LinkLine(LinkHandle h1, LinkHandle h2)
		{
			_peHandleFrom = new PositionEventHandler(dotFrom_PositionChanged);
			_peHandleTo = new PositionEventHandler(dotTo_PositionChanged);
			
			// Connect places each handle by its type, not by argument order, so passing the input
			// handle first still gives from = output and to = input.
			if( h1 == null || h2 == null )
			{
				throw(new Exception("Link line can not be created "));
			}
            if( h1 != null)
				Connect(h1);
            if( h2 != null )
				Connect(h2);

			// Cleared only after both ends are set, so construction itself raises no
			// OnContentPreChange/OnContentChanged pair.
			bInConstruct = false;
		}

		public bool InProgress(QuaviVio.Progress progress)
		{
			ProgUnit pu = dotFrom.Parent as ProgUnit;
			// Membership follows the source unit's instruction; the result is false when the unit
			// has no instruction.
			if(pu.InstObject == null || pu.InstObject.OwnProgress != progress)
				return false;
			return true;
		}

		public override bool Hide
		{
			get
			{
				if(base.Hide == true)
					return true;
				// Like its handles, the line reports hidden while its source unit's progress is
				// not shown.
				if(dotFrom != null && dotFrom.Parent is ProgUnit)
				{
					ProgUnit pu = dotFrom.Parent as ProgUnit;
					if(pu.InstObject != null && pu.InstObject.OwnProgress != null && pu.InstObject.OwnProgress.Shown == false)
						return true;
				}
				return base.Hide;
			}
			set
			{
				base.Hide = value;
			}
		}

		#endregion		

		//数据写入XML
		public override void Save(System.Xml.XmlElement eleItem)
		{
			// Save basic data of object
			base.Save (eleItem);

			// Create node and save
			// Save date
			if(dotFrom != null)
				eleItem.SetAttribute("From", dotFrom.Id.ToString());
			// Each end is saved as its handle id, which Load resolves through Canvas.FindItemByID.
			if(dotTo != null)
				eleItem.SetAttribute("To", this.dotTo.Id.ToString());	// Store point id

			System.Xml.XmlElement ptsNode = eleItem.OwnerDocument.CreateElement("Points");
			eleItem.AppendChild(ptsNode);
			// Each point becomes a Point element with its array index in ID, and Count records the
			// array length. A null array is saved with Count 0.
			if(points != null)
			{
				ptsNode.SetAttribute("Count", points.Length.ToString());
				PointConverter pc = new PointConverter();
                for (int i = 0; i < points.Length; i++)
				{
					System.Xml.XmlElement eleTempPoint = eleItem.OwnerDocument.CreateElement("Point");
					ptsNode.AppendChild(eleTempPoint);
					eleTempPoint.SetAttribute("ID", i.ToString());
					eleTempPoint.InnerText = pc.ConvertToString(points[i]);
				}
			}
			else
				ptsNode.SetAttribute("Count", "0");
		}

		//从XML中提取数据
		public override void Load(System.Xml.XmlElement eleItem)
		{
			// Load basic data of object
			base.Load (eleItem);

			// Connect dotFrom with line
			CanvasItem itemFrom = Canvas.FindItemByID(eleItem.GetAttribute("From"));
			// Rewires only when the id resolves to an item whose exact type is LinkHandle and
			// which differs from the current end; subclasses of LinkHandle are not accepted.
			if(itemFrom != null && itemFrom.GetType() == typeof(LinkHandle) && dotFrom != itemFrom)
			{
				// A line loaded onto another handle, as undo and redo do, leaves the one it had.
				if(dotFrom != null)
				{
					// Unsubscribing first keeps moves of the old handle from rerouting this line.
					dotFrom.RemoveConnect(this);
					dotFrom.PositionChanged -= _peHandleFrom;
				}
				dotFrom = itemFrom as LinkHandle;
				dotFrom.AddConnect(this);
				dotFrom.PositionChanged += _peHandleFrom;
			}
			// Connect dotTo with line
			CanvasItem itemTo = Canvas.FindItemByID(eleItem.GetAttribute("To"));
			if(itemTo != null && itemTo.GetType() == typeof(LinkHandle) && dotTo != itemTo)
			{
				if(dotTo != null)
				{
					dotTo.RemoveConnect(this);
					dotTo.PositionChanged -= _peHandleTo;
				}
				dotTo = itemTo as LinkHandle;
				dotTo.AddConnect(this);
				dotTo.PositionChanged += _peHandleTo;
			}

			// Load point data of points
			System.Xml.XmlNodeList ptList = eleItem.GetElementsByTagName("Points");
			// Set before parsing and cleared only when a Points element exists, so
			// PositionNotLoaded stays true when the XML carries no points.
			_bPositionNotLoaded = true;
			points = null;
			if(ptList.Count > 0)
			{
				//Connect points with line
				PointConverter ptc = new PointConverter();

                
				System.Xml.XmlElement ptsNode = ptList[0] as System.Xml.XmlElement;
				int ptsLen = Convert.ToInt32(ptsNode.GetAttribute("Count"));
                if (ptsLen > 0)
				{
                    points = new Point[ptsLen];
				}
				foreach(System.Xml.XmlNode nodePt in ptsNode.GetElementsByTagName("Point"))
				{
					string ptStr = ((System.Xml.XmlElement)nodePt).InnerText;
					int index = Convert.ToInt32(((System.Xml.XmlElement)nodePt).GetAttribute("ID"));
					// Count sizes the array. Entries whose ID falls outside 0..Count-1 are
					// skipped, and an index with no Point element stays (0,0).
					if(index >= 0 && index < points.Length)
						points[index] = (Point)ptc.ConvertFromString(ptStr);
				}
				_bPositionNotLoaded = false;
			}
		}

		/// <summary>
		/// When loading xml, should not update position of the line.
		/// or some line will locate different form the proper place.
		/// </summary>
		public bool PositionNotLoaded
		{
			get{return _bPositionNotLoaded;}
		}

		/// <summary>
		/// 表示连接线是否从主输出节点与其它节点相连
		/// </summary>
		public bool FromMainOut
		{
			get
			{
				// False when no source is attached; true only for a MainOuput source. DrawItem
				// uses this to grey lines leaving jump and loop-end units.
				return (dotFrom != null) && (dotFrom.Type == LinkHandle.HandleType.MainOuput);
			}
		}

		/// <summary>
		/// 表示连接线是否处于活动状态
		/// </summary>
		public bool Active
		{
			get{return _active;}
			set
			{
				_active = value;
				// Every set repaints the line, even when the value does not change.
				Canvas.UpdateItem(this);
			}
		}

		/// <summary>
		/// 表示连接线源自的程序段单位
		/// </summary>
		public ProgUnit StartUnit
		{
			get
			{
				if(dotFrom != null)
				{
					return dotFrom.Parent as ProgUnit;
				}
				return null;
			}
		}
		
		/// <summary>
		/// 表示连接线连至的程序段单位
		/// </summary>
		public ProgUnit EndUnit
		{
			get
			{
				if(dotTo != null)
				{
					return dotTo.Parent as ProgUnit;
				}
				return null;
			}
		}

		/// <summary>
		/// 为连接线方法起始或终止的连接点发送通知
		/// </summary>
		/// <param name="handle">连接的起始或终止点</param>
		/// <returns></returns>
		public bool Connect(LinkHandle handle)
		{
			// Connect FROM to START connector of LINE
			if(handle == null) return false;
			bool ret = false;
			// An existing end of the same kind is disconnected first, so the line keeps a single
			// source and a single target.
			if(handle.IsOutput == true)
			{
				// Outside construction, the swap is wrapped in OnContentPreChange/OnContentChanged
				// so listeners see the state before and after it.
				if(bInConstruct == false)
					OnContentPreChange();
				if(dotFrom != null)
				{
					Disconnect(dotFrom);
				}
				dotFrom = handle;	
				if(bInConstruct == false)
					OnContentChanged();
				dotFrom.AddConnect(this);
				dotFrom.PositionChanged += _peHandleFrom;
				// Disconnect hides the line; connecting shows it again and reroutes it.
				Hide = false;
				UpdatePoints();
				ret = true;
			}
			// Connect To to END Connector of LINE
			else if(handle.IsInput == true)
			{
				if(bInConstruct == false)
					OnContentPreChange();
				if(dotTo != null)
				{
					Disconnect(dotTo);
				}
				handle.AddConnect(this);
				handle.PositionChanged += _peHandleTo;
				dotTo = handle;
				if(bInConstruct == false)
					OnContentChanged();

                Hide = false;
				UpdatePoints();
				ret = true;
			}
			return ret;		
		}

		/// <summary>
		/// 取消当前连接线与与之相连的连接点之间的连接
		/// </summary>
		/// <param name="handle">指定的连接对象，null表示任意位置</param>
		public virtual void Disconnect(LinkHandle handle)
		{
			// A null handle detaches both ends, and a handle that matches neither end changes
			// nothing. Detaching any end hides the line.
			if(dotFrom != null && (handle == dotFrom || handle == null))
			{
				dotFrom.RemoveConnect(this);
				dotFrom.PositionChanged -= _peHandleFrom;
				dotFrom = null;
				Hide = true;
			}
			if(dotTo != null && (handle == dotTo || handle == null))
			{
				dotTo.RemoveConnect(this);
				dotTo.PositionChanged -= _peHandleTo;
				dotTo = null;
				Hide = true;
			}
		}

		/// <summary>
		/// 删除当前连接线所有连接的连接点
		/// </summary>
		public virtual void Disconnect()
		{
			// If dotFrom is already null, the first call passes null and so detaches dotTo as
			// well, leaving the second call nothing to do.
			Disconnect(dotFrom);
			Disconnect(dotTo);
		}

		/// <summary>
		/// 测试当前图形对象是否与指定的鼠标位置相交
		/// </summary>
		/// <param name="pos">指定的测试坐标</param>
		/// <returns>True-相交；False-不相交</returns>
		public override bool HitTest(Point pos)
		{
			// Tests a 10x10 box centred on the pointer against the segment strips, so a click
			// within about five pixels of a segment hits. Hidden or half-attached lines never hit.
			if(Hide == false && dotFrom != null && dotTo != null)	// Must Have start and finish position of line
			{
				Rectangle rtTest = new Rectangle(pos.X - 5, pos.Y-5, 10, 10);			
				if(	CanvasGraph.IsIntersect(VRegion, rtTest) == true ||
					CanvasGraph.IsIntersect(HRegion, rtTest) == true )
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Skips the Hide and endpoint checks of the point overload and relies on VRegion and
		/// HRegion, which are null for such lines.
		/// </summary>
		public bool HitTest(Rectangle rtTest)
		{
			if(	CanvasGraph.IsIntersect(VRegion, rtTest) == true ||
				CanvasGraph.IsIntersect(HRegion, rtTest) == true )
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// 返回构成当前连接线的可垂直进行鼠标移动的线段所在的外接矩形
		/// </summary>
		public List<Rectangle> VRegion
		{
			get
			{
				if(Hide == true || points == null || dotFrom == null || dotTo == null)
					return null;
				List<Rectangle> rtList = new List<Rectangle>();
				// With fewer than two points the loop never runs and the property returns null.
				for(int i=0; i<points.Length-1; i++)
				{
					Point ptStart = points[i];
					Point ptEnd = points[i+1];
					// Only vertical segments are collected. Each becomes a strip 2 pixels wide
					// that starts one pixel left of the line; for example, (50,10)->(50,40) gives
					// (49,10,2,30). Upward segments give a negative height and are passed through
					// NormalRect.
					if(ptStart.X == ptEnd.X)
					{
						Point tmp = ptStart;
						tmp.X -= 1;
						rtList.Add(DorveNia.CommonFunctions.NormalRect(new Rectangle(tmp, new Size(2, ptEnd.Y - ptStart.Y))));
					}
				}
				if(rtList.Count > 0)
					return rtList;
				return null;
			}
		}

		/// <summary>
		/// 返回构成当前连接线的可水平进行鼠标移动的线段所在的外接矩形
		/// </summary>
		public List<Rectangle> HRegion
		{
			get
			{
				if(Hide == true || points == null || dotFrom == null || dotTo == null)
					return null;
				List<Rectangle> rtList = new List<Rectangle>();
				for(int i=0; i<points.Length-1; i++)
				{
					Point ptStart = points[i];
					Point ptEnd = points[i+1];
					// Horizontal segments become strips 1 pixel high that start at the segment's
					// first point; for example, (10,20)->(60,20) gives (10,20,50,1).
					if(ptStart.Y == ptEnd.Y)
					{
						rtList.Add(DorveNia.CommonFunctions.NormalRect(new Rectangle(ptStart, new Size(ptEnd.X - ptStart.X, 1))));
					}
				}
				if(rtList.Count > 0)
					return rtList;
				return null;
			}
		}

		/// <summary>
		/// 返回包围当前图形对象的最小矩形
		/// </summary>
		public override Rectangle BoundRect
		{
			get
			{
				if(Hide == true || dotFrom == null || dotTo == null)
					return new Rectangle();
				Rectangle rtBound = new Rectangle();
				// The bound is the union of 4x4 squares around every waypoint, reaching 2 pixels
				// past the extreme points. For example, (10,10) and (50,30) give (8,8,44,24). With
				// fewer than two points it stays empty.
				if(points != null && points.Length >= 2)
				{
					rtBound.X = points[0].X - 2;
					rtBound.Y = points[0].Y - 2;
					rtBound.Width = 4;
					rtBound.Height = 4;
					foreach(Point pt in points)
					{
						rtBound = Rectangle.Union(new Rectangle(pt.X - 2, pt.Y - 2, 4, 4), rtBound);
					}
				}
				return rtBound;
			}
		}

		/// <summary>
		/// 返回或设置图形对象当前坐标
		/// </summary>
		public override Point Pos
		{
			get
			{
				// With more than two points, the first waypoint is returned directly. Otherwise
				// pos is synced to points[0] when points exist, then returned.
				if(points != null && points.Length > 2)
					return points[0];
				if(points != null && pos != points[0])
					pos = points[0];
				return pos;
			}
			set
			{
				OnContentPreChange();			
				// Every waypoint shifts by the same offset from the current first point, so the
				// route keeps its shape; the line is then re-added through AddItemToBlock.
				Size szMove = new Size(value.X - Pos.X, value.Y - Pos.Y);
				for(int i=0; i<points.Length; i++)
					points[i] += szMove;
				pos = points[0];
				
				if(canvas != null)
					canvas.AddItemToBlock(this);
				
				OnContentChanged();
			}
		}

		/// <summary>
		/// 该属性可设置直线的路标点
		/// </summary>
		public Point[] Points
		{
			get{return points;}
			set
			{
				// A null value is ignored. The array is copied, so later edits to the caller's
				// array do not affect the line.
				if(value != null)
				{
					OnContentPreChange();
					points = new Point[value.Length];
					value.CopyTo(points, 0);
					OnContentChanged();
				}
			}
		}

		/// <summary>
		/// 浅拷贝该连接线
		/// </summary>
		public override CanvasItem Clone()
		{
			return null;
		}

		/// <summary>
		/// 在指定的画布上绘制连接线
		/// </summary>
		/// <param name="dc">System.Drawing.Graphics对象</param>
		public override void DrawItem(Graphics dc)
		{
			if(Hide == true)
				return;
			if(dotFrom == null || dotTo == null)
				return;

			Pen p = null;
			// Colour priority is active red, then selected blue, then grey for main-output lines
			// from JUMP units or from the named LOOPEND type, and otherwise the global front
			// brush.
			if(Active == true)
			{
				p = new Pen(Color.Red);
			}
			else if(Selected == true)
			{
				p = new Pen(Color.Blue);
			}
			else if(StartUnit != null && StartUnit.InstObject != null &&
				(StartUnit.InstObject.InstClass ==QuaviVio.SystemInfomation.InstructionType.JUMP ||
				StartUnit.InstObject.InstClass == QuaviVio.SystemInfomation.InstructionType.LOOPEND && StartUnit.InstObject.InstType.Name == "Unlimit Loop End" ) &&
				FromMainOut)
			{
				p = new Pen(Color.Gray);
			}
			else
			{
				p = new Pen(SolleFen.GlobalInfo.FrontBrush, 1.0f);
			}

			p.CustomEndCap = lineArrow;

			if(points != null && points.Length >= 2)
			{
				dc.DrawLines(p, points);
			}
			p.Dispose();
		}

		/// <summary>
		/// 重绘当前的连接线
		/// </summary>
		public void UpdatePoints()
		{
            if (canvas == null)
                return;
            // Rerouting is skipped when there is no canvas, when either end is missing, or while
            // the line is hidden.
            if (dotFrom == null || dotTo == null || Hide)
                return;
			OnContentPreChange();

			points = null;
			bool fromMain = dotFrom.Type == LinkHandle.HandleType.MainOuput;
			// Non-main outputs of units whose GoRight is false are routed around all unit regions
			// by CalcLinkPathJO. Every other case uses CalcLinkPath, which is told whether the
			// source is a main output.
			if(StartUnit.GoRight == false && fromMain == false)
			{
				List<Rectangle> rtObstacle = canvas.UnitRegion();
                // The line stays hidden while the path is computed, so its own regions and bounds
                // report empty during the call.
                Hide = true;
                points = canvas.CalcLinkPathJO(rtObstacle, dotFrom.Pos, dotTo.Pos);
				Hide = false;
			}
			else
			{
                Hide = true;
                points = canvas.CalcLinkPath(dotFrom.Pos, dotTo.Pos, fromMain);
                Hide = false;
			}
			// Repaints the line and re-registers it with the new points before the change
			// notification closes.
			Canvas.UpdateItem(this);
			if(Canvas != null)
			{
				Canvas.AddItemToBlock(this);
			}
			OnContentChanged();
		}

		/// <summary>
		/// 响应"起始连接点位置改变"事件的方法
		/// </summary>
		/// <param name="sender">激发起始连接点位置改变事件的对象</param>
		/// <param name="args">事件参数：此事件返回的结构包含在内存数据对象中发生的位置改变的详细数据。</param>
		private void dotFrom_PositionChanged(object sender, CanvasEventArgs args)
		{
			// A selected line is not rerouted when its source moves, so its waypoints stay as they
			// are.
			if(Selected == false)
				UpdatePoints();
		}

		/// <summary>
		/// 响应"终止连接点位置改变"事件的方法
		/// </summary>
		/// <param name="sender">激发起始连接点位置改变事件的对象</param>
		/// <param name="args">事件参数：此事件返回的结构包含在内存数据对象中发生的位置改变的详细数据。</param>
		private void dotTo_PositionChanged(object sender, CanvasEventArgs args)
		{
			// The same rule applies to the target end.
			if(Selected == false)
				UpdatePoints();
		}
	}
}
