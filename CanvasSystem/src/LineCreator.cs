using System;
using System.Drawing;
using System.Collections.Generic;
using DorveNia;
using QuaviVio;

namespace CanvasSystem
{
	/// <summary>
	/// 该类提供构造系统流程图之间的连接线的功能。
	/// </summary>
	/// <remarks>
	/// 该类通过调用PreLinkLine的静态公共成员来实现绘制随着鼠标移动而变化的连接线操作。
	/// </remarks>
	public class LineCreator : OperatorTool
	{
		#region Members
		private PreLinkLine _line = null;
		private LinkHandle _hStart = null;
		private LinkHandle _hEnd = null;
		private LinkHandle _handle = null;
		#endregion

		#region Constructor

		/// <summary>
		/// Construct function
		/// </summary>
		/// <param name="cg">画布图形描述对象</param>
		public LineCreator(CanvasGraph cg)
			:base(cg)
		{ }
		#endregion

		#region Public Methods

		/// <summary>
		/// 鼠标移动
		/// </summary>
		/// <param name="pos">鼠标事件参数：包含位置数据</param>
		public override void OnMouseMove(Point pos)
		{
			FocusNearHandle(pos, true);
		}

		/// <summary>
		/// 鼠标双击
		/// </summary>
		/// <param name="pos">拖放目标</param>
		public override void OnDbClick(Point pos)
		{
		}

		/// <summary>
		///  拖放操作结束时发生的事件
		/// </summary>
		/// <param name="pos"></param>
		/// <param name="data">拖放操作结束时生成的事件参数：cmnd类型的数据，其中包含命令和数据。</param>
		public override void OnDragEnd(Point pos, object data)
		{
			// 结束一条LinkLine的绘制，新建一个LinkLine，加入Canvas中
			if(_handle != null)
			{
				_hEnd = _handle;
				if(_hStart != null && _hEnd != null)
				{
					Progress startProgress = null;
					if(_hStart.Parent is ProgUnit )
					{
						startProgress = (_hStart.Parent as ProgUnit).InstObject.OwnProgress;
					}
					Progress endProgress = null;
					if(_hEnd.Parent is ProgUnit)
					{
						endProgress = (_hEnd.Parent as ProgUnit).InstObject.OwnProgress;
					}

					if(startProgress != null)
					{
						try
						{
							List<LinkLine> lines = new List<LinkLine>((_hEnd.Parent as ProgUnit).Input.LinkedLines);
							bool bLoop = false;
							List<Instruction> instset = FSFlowLinker.Compile(endProgress);
							// A link between different progresses is allowed only when the
							// target's instruction does not appear in the compiled target
							// progress.
							if(instset.Contains((_hEnd.Parent as ProgUnit).InstObject) == false && startProgress != endProgress)
							{
								bLoop = true;
							}

							if(startProgress == endProgress || bLoop == true)
							{
								LinkLine line = new LinkLine(_hStart, _hEnd);
								Canvas.StartUpdate();
								Canvas.AddItem(line);
								line.UpdatePoints();
								Canvas.EndUpdate();
								// We need update the model here 
								if(startProgress != endProgress || endProgress.IsMain == true)
								{
									List<Instruction> instList = FSFlowLinker.Compile(startProgress);
									foreach(Instruction inst in instList)
									{
										// By now link & instruction created for the newly link
										if(inst.OwnProgress != startProgress)
											inst.OwnProgress = startProgress;
										if(inst.IsProgressEnd == true)
										{
											inst.InstType = startProgress.InstEnd.InstType;
											inst.View.InstObject = inst;
										}
									}
								}
							}
						}
						catch
						{
						}
					}
				}
			}
			// Force to remove the LinkLine element.
			// Otherwise the test line will display hanging in the
			// bottom of the factory when out of range
			if(_line != null)
			{
				Canvas.RemoveItem(_line);
				_line.Hide = true;
				_line = null;
				_hStart = null;
				_hEnd = null;
			}
		}

		/// <summary>
		///  拖放操作开始时发生的事件
		/// </summary>
		/// <param name="pos"></param>
		/// <param name="data">拖放操作开始时生成的事件参数：cmnd类型的数据，其中包含命令和数据。</param>
		public override void OnDragStart(Point pos, object data)
		{
			// 开始一条LinkLine的绘制，新建一个PreLinkLine
			if(_handle != null)
			{
				_line = new PreLinkLine(_handle.Pos, pos);
				Canvas.AddItem(_line);
				_hStart = _handle;
			}
		}


		/// <summary>
		/// 拖放对象（当拖放对象完成所有的操作）
		/// </summary>
		/// <param name="pos"></param>
		/// <param name="data">数据</param>
		public override void OnDragging(Point pos, object data)
		{
			// 正在绘制连接线
			if(_line != null)
			{
				_line.EndPos = pos;
			}
			FocusNearHandle(pos, true);
		}
		#endregion

		#region Private Methods
		protected void FocusNearHandle(Point pos, bool isFree)
		{
			// Handles within 15 pixels of the cursor snap; the previously active handle is cleared
			// so that at most one is highlighted.
			LinkHandle nearHandle = Canvas.NearHandle(pos, 15);
			if(_handle != null && _handle != nearHandle)
			{
				_handle.Active = false;
			}
			_handle = nearHandle;
			if(_handle != null)
			{
				// Only free handles are highlighted. A busy output gives no target, so the drag
				// cannot start from it or end on it.
				if(isFree && _handle.IsFreeLink )
				{
					_handle.Active = true;
				}
				else
				{
					_handle = null;
				}
			}
		}
		#endregion
	}
}
