/*
 * Represents a connection point that belongs to a parent canvas item, keeps the lines attached to
 * it, and draws itself as a small square. The handle follows its parent by subscribing to the
 * parent's PositionChanged event, either in the parent constructor or in Load, and OnPosChanged
 * shifts it by the parent's displacement. LinkLine calls AddConnect and RemoveConnect to keep
 * _lines in step with its own ends. IsFreeLink tells an editing tool whether another line may
 * attach here. Save and Load round-trip the handle type and position as XML attributes.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DorveNia;
using SolleFen;

namespace CanvasSystem
{
	/// <summary>
	/// 连接点句柄类型
	/// </summary>
	public class LinkHandle : CanvasItem, IEnumerable<LinkLine>
	{
		#region Members
		// Type of handle (input/output/suboutput)
		public enum HandleType {Input, MainOuput, SubOutput};
		/// <summary>
		/// Set at construction or by Load. LinkLine.Connect uses it, through IsOutput and IsInput,
		/// to decide whether this handle becomes a line's source or its target.
		/// </summary>
		private HandleType handleType;
		/// <summary>
		/// Lines attached here, kept free of duplicates by AddConnect. An output handle counts as
		/// free only while this list is empty.
		/// </summary>
		protected List<LinkLine> _lines;

		// Whether this handle is active
		private bool _active = false;
		// Asynchronous entry PositionChanged event
		private PositionEventHandler _posChangEvent = null;
		#endregion
		/// <summary>
		/// Used when restoring by id. No parent is attached here and handleType stays at its
		/// default, Input, until Load supplies both.
		/// </summary>
		public LinkHandle(Guid id)
		{
			_id = id;
			_lines = new List<LinkLine>();
			// The delegate is stored in a field so that Load can attach this same instance to the
			// parent's PositionChanged.
			_posChangEvent = new PositionEventHandler(OnPosChanged);
		}

		//存储数据到XML
		public override void Save(System.Xml.XmlElement eleItem)
		{
			base.Save(eleItem);
			string strHandle = "";
			// Writes the type as its member name. Any value outside the three members is saved as
			// MainOuput, which matches Load's fallback.
			switch(handleType)
			{
				case HandleType.Input:
					strHandle = "Input";
					break;
				case HandleType.MainOuput:
					strHandle = "MainOuput";
					break;
				case HandleType.SubOutput:
					strHandle = "SubOutput";
					break;
				default:
					strHandle = "MainOuput";
					break;
			}
			eleItem.SetAttribute("HandleType", strHandle);
			PointConverter pc = new PointConverter();
			// Stored as PointConverter text, the same form that Load parses back.
			eleItem.SetAttribute("Position", pc.ConvertToString(Pos));	// No child item
		}
		//从XML获取数据
		public override void Load(System.Xml.XmlElement eleItem)
		{
			// The parent is remembered from before the base load, so the handle attaches and
			// subscribes only when Load assigns a different parent; reloading with the same parent
			// does not add a second subscription.
			CanvasItem oldParent = parent;
			base.Load (eleItem);
			// Attach to parent if not attach yet
			if(parent != null && oldParent != parent)
			{
				parent.AddChild(this);
				parent.PositionChanged += _posChangEvent;
				Canvas = parent.Canvas;
			}
			string strDotType = eleItem.GetAttribute("HandleType");
			// A missing, empty or unknown attribute falls back to MainOuput.
			switch(strDotType)
			{
				case "Input":
					handleType = LinkHandle.HandleType.Input;
					break;
				case "MainOuput":
					handleType = LinkHandle.HandleType.MainOuput;
					break;
				case "SubOutput":
					handleType = LinkHandle.HandleType.SubOutput;
					break;
				default:
					handleType = LinkHandle.HandleType.MainOuput;
					break;
			}
			string strPoint = eleItem.GetAttribute("Position");
			if(strPoint != null && strPoint.Trim().Length > 0)
			{
				PointConverter pc = new PointConverter();
				Point pt = (Point)pc.ConvertFromString(strPoint);
				// A parsed (0,0) counts as empty and leaves the current position unchanged.
				if(pt.IsEmpty == false)
				{
					pos = pt;
				}
			}
		}

		#region Constructors		

		/// <summary>
		/// 构遂函数
		/// </summary>
		/// <param name="parent">连接点所属程序段</param>.
		/// <param name="type">连接点所属类型（输入/输出/子输出）</param>
		public LinkHandle(CanvasItem parent, HandleType type)
		{
			_posChangEvent = new PositionEventHandler(OnPosChanged);

			// With a null parent the handle stays detached, has no canvas, and does not follow any
			// item's movement.
			if(parent != null)
			{
				parent.AddChild(this);
				parent.PositionChanged += _posChangEvent;
				Canvas = parent.Canvas;
			}
			handleType = type;
			_lines = new List<LinkLine>();
		}
		#endregion
		#region Process new mechanism of LinkLine

		/// <summary>
		/// 返回或设置的某连接点的线段
		/// </summary>
		public LinkLine LinkedLine
		{
			get
			{
				// Returns the first line in attachment order, or null when nothing is attached.
				if(_lines.Count == 0)
					return null;
				return _lines[0];
			}
		}

		/// <summary>
		/// 返回连接点的连接线列表
		/// </summary>
		public IEnumerable<LinkLine> LinkedLines
		{
			get{return _lines;}
		}

		public bool IsFreeLink
		{
			get
			{
				// Input handles always accept more lines; output handles are free only until one
				// line is attached.
				if(handleType == HandleType.Input)
					return true;
				if(_lines.Count == 0)
					return true;				
				return false;
			}
		}

		#endregion

		#region Properties
		/// <summary>
		/// 返回图形对象占用矩形区域
		/// </summary>
		public override Rectangle BoundRect
		{
			get
			{
				if(base.Hide == true)
					return new Rectangle();
				// Hidden handles report an empty rectangle. Otherwise the bound is a 2x2 square
				// centred on Pos, growing to 10x10 when the handle is focused, selected or active.
				// For example, Pos (100,50) while active gives (95,45,10,10).
				Rectangle handleBound = new Rectangle(new Point(0, 0), new Size(2, 2));

				if(Style == DrawStyle.Focus || Style == DrawStyle.Select || Active == true)
				{						
					handleBound.Size = new Size(10, 10);
				}				
				Point ptOffset = Pos - new Size(handleBound.Size.Width / 2, handleBound.Size.Height / 2);
				handleBound.Offset(ptOffset);

				return handleBound;
			}
		}

		/// <summary>
		/// Update handle with origin position
		/// </summary>
		public void UpdateHandle()
		{
			// Invalidates a 12x12 area around Pos, which covers the largest 10x10 bound, so both
			// the old and the new appearance are repainted.
			Rectangle rtPos = new Rectangle(Pos.X - 6, Pos.Y - 6, 12, 12);
			Canvas.UpdateGraph(rtPos);
		}

		/// <summary>
		/// 设置连接句柄为活动状态
		/// </summary>
		public bool Active
		{
			get{return _active;}
			set
			{
				// Only a real change of state triggers a repaint, so repeated sets to the same
				// value do nothing.
				bool bCurrActive = _active;
				_active = value;
				if(bCurrActive != _active)
				{
					UpdateHandle();
				}
			}
		}
    
		/// <summary>
		/// 判断是否为输入连接点
		/// </summary>
		public bool IsInput
		{
			get{return handleType == HandleType.Input;}
		}
		//判断是否为输出连接点
		public bool IsOutput
		{
			get{return !IsInput;}
		}

		/// <summary>
		/// 获取连接点类型的属性（输入/输出/子输出）
		/// </summary>
		public HandleType Type
		{
			get{return handleType;}
		}
		#endregion

		#region Methods

		/// <summary>
		/// 浅拷贝该连接点
		/// </summary>
		/// <returns></returns>
		public override CanvasItem Clone()
		{
			return null;
		}

		/// <summary>
		/// 在指定的画布上绘制连接点
		/// </summary>
		/// <param name="dc">System.Drawing.Graphics对象</param>
		public override void DrawItem(Graphics dc)
		{
			if(Hide == true)
				return;
			Rectangle rt = BoundRect;
			Pen p = GlobalInfo.FrontPen;
			Brush b = GlobalInfo.FrontBrush;
			// Select colours are applied after the focus colours, so a selected handle draws in
			// select colours even when it is also focused or active.
			if(Style == DrawStyle.Focus || Active == true)
			{
				p = GlobalInfo.FocusPen;
				b = GlobalInfo.FocusBrush;
			}
			if(Style == DrawStyle.Select)
			{
				p = GlobalInfo.SelectPen;
				b = GlobalInfo.SelectBrush;
			}
			dc.FillRectangle(b, rt);
			dc.DrawRectangle(p, rt);
		}

		/// <summary>
		/// 返回当前连接点所属程序段是否在某一指令集内
		/// </summary>
		/// <param name="progress">指令集</param>
		/// <returns></returns>
		public bool InProgress(QuaviVio.Progress progress)
		{
			//Get Parent progress
			ProgUnit pu = Parent as ProgUnit;
			// True only when the parent unit's instruction belongs to the given progress; a parent
			// without an instruction gives false.
			if(pu.InstObject == null || pu.InstObject.OwnProgress != progress)
				return false;
			return true;
		}

		/// <summary>
		/// 返回或设置当前连接点是否可见
		/// </summary>
		public override bool Hide
		{
			get
			{
				if(base.Hide == true)
					return true;
				// The handle also reports hidden while its parent unit's progress has Shown set to
				// false. The stored base flag is left untouched.
				if(Parent is ProgUnit)
				{
					ProgUnit pu = Parent as ProgUnit;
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

		#region Private methods

		/// <summary>
		/// 连接点交互的响应方法
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		public void OnPosChanged(object sender, CanvasEventArgs args)
		{
			// Shifts the handle by SubPos minus MainPos. For example, MainPos (10,10) and SubPos
			// (30,15) move it by (20,5).
			Size szMov = new Size(args.SubPos - new Size(args.MainPos));
			Point newPos = pos + szMov;
			base.Pos = newPos;
		}

		public void AddConnect(LinkLine line)
		{
			if(line == null)
				return;
			// Null lines and lines already attached are ignored, so connecting the same line twice
			// still lists it once.
			if(_lines.Contains(line))
				return;
			_lines.Add(line);
		}
		
		public void RemoveConnect(LinkLine line)
		{
			// Removing a line that is not attached has no effect.
			_lines.Remove(line);
		}
		#endregion

		#region IEnumerable<LinkLine> 成员

		IEnumerator<LinkLine> IEnumerable<LinkLine>.GetEnumerator()
		{
			// Enumerating the handle walks the same list that LinkedLines returns.
			return _lines.GetEnumerator();
		}

		#endregion

		#region IEnumerable 成员

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return _lines.GetEnumerator();
		}

		#endregion
	}
}
