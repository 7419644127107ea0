/*
 * Shows one program instruction on the canvas as a shape with an icon and text, plus up to three
 * link handles (input, main output, branch output) whose positions are worked out by the shape
 * from the unit's position. The unit and its Instruction are bound both ways through InstObject:
 * the unit registers itself as the instruction's View, and the instruction's type then supplies
 * the shape, icon and name. Save writes the instruction id and the id of each declared handle as
 * XML attributes, and Load reads them back by looking those ids up in the canvas's program and
 * items. Moving the unit hides its unselected link lines, changes the position, then shows them
 * again with recomputed points. DrawItem keeps the drawn shape in a cached bitmap and adds Yes/No
 * or On/Off labels to condition units.
 */
using System;
using System.Xml;
using System.Drawing;

using SolleFen;
using QuaviVio;
using SystemInfomation = QuaviVio.SystemInfomation;

namespace CanvasSystem
{
    public class ProgUnit:CanvasItem,InstructionView
    {
        /// <summary>
        /// Creates a unit with a given id and no link handles; the handle slots stay null until
        /// Load assigns them from the saved port ids.
        /// </summary>
        public ProgUnit(Guid id, SystemInfomation.InstructionTypeInfo info)
            : base(id)
        {
            // Loop end and jump units put their branch port on the left; all other units
            // default to the right.
            if (info.InstType == SystemInfomation.InstructionType.LOOPEND || info.InstType == SystemInfomation.InstructionType.JUMP)
            {
                _bRightGo = false;
            }

            shape = info.TypeShape;
            icon = info.Icon;
            text = info.Name;
            style = DrawStyle.Regular;
        }

        /// <summary>
        /// Creates a new unit at a point with fresh handles. The shape and position must be set
        /// first, because InputPos, MainOutputPos and SubOutputPos read both when the handles are
        /// placed.
        /// </summary>
        public ProgUnit(Point p, SystemInfomation.InstructionTypeInfo info)
        {
            if (info.InstType == SystemInfomation.InstructionType.LOOPEND || info.InstType == SystemInfomation.InstructionType.JUMP)
            {
                _bRightGo = false;
            }
            
            shape = info.TypeShape;
            pos   = p;
            
            icon  = info.Icon;
            text  = info.Name;

            style = DrawStyle.Regular;

            // Only this constructor sets LockChild; the id-based constructor leaves it unchanged.
            LockChild = true;

            if (info.HasPortIn)
            {
                // A port that the instruction type does not declare leaves its slot null, and the
                // other members check for null before using that slot.
                handles[0] = new LinkHandle(this, LinkHandle.HandleType.Input);
                handles[0].Pos = InputPos;
            }
            if (info.HasPortNext)
            {
                handles[1] = new LinkHandle(this, LinkHandle.HandleType.MainOuput);
                handles[1].Pos = MainOutputPos;
            }
            if (info.HasPortGo)
            {
                handles[2] = new LinkHandle(this, LinkHandle.HandleType.SubOutput);
                handles[2].Pos = SubOutputPos;
            }
        }

        /// <summary>
        /// A unit counts as hidden if its own flag is set, or if its instruction belongs to a
        /// progress that is not shown. A LOOPEND unit is the exception: it stays visible while its
        /// progress is collapsed.
        /// </summary>
        public override bool Hide
        {
            get
            {
                //自身的隐藏属性
                if (base.Hide)
                    return true;

                //子进程的头指令是否道理显示
                if (InstObject != null
                    && InstObject.OwnProgress != null
                    &&!InstObject.OwnProgress.Shown && InstObject.InstClass!=SystemInfomation.InstructionType.LOOPEND)
                    return true;

                return base.Hide;
            }
            set
            {
                // Only the unit's own flag is stored; hiding caused by a collapsed progress is
                // worked out again on each read.
                base.Hide = value;
            }
        }

        /// <summary>
        /// Needs InstObject to be set, because the port set and the instruction id both come from
        /// it.
        /// </summary>
        public override void Save(XmlElement eleItem)
        {
            base.Save(eleItem);

            // GoLeft is written only when the branch port is on the left, so a missing attribute
            // means right.
            if(!GoRight)
                eleItem.SetAttribute("GoLeft","yes");
            SystemInfomation.InstructionTypeInfo insType = InstObject.InstType;

            eleItem.SetAttribute("Instruction",InstObject.IDString);
            if(insType.HasPortIn)
                eleItem.SetAttribute("PortIn",handles[0].Id.ToString());
            if (insType.HasPortNext)
                eleItem.SetAttribute("PortNext",handles[1].Id.ToString());
            if (insType.HasPortGo)
                eleItem.SetAttribute("PortGo",handles[2].Id.ToString());
        }

        /// <summary>
        /// The setter does nothing when the new position equals the current one.
        /// </summary>
        public override Point Pos
        {
            get
            {
                return base.Pos;
            }
            set
            {
                // First pass: on each declared port, hide the unselected lines linked to it before
                // the unit moves.
                if (Pos != value)
                {
                    SystemInfomation.InstructionTypeInfo insType = InstObject.InstType;
                    if (insType.HasPortIn)
                    {
                        SetLine(handles[0], false);
                    }
                    if (insType.HasPortNext)
                    {
                        SetLine(handles[1], false);
                    }
                    if (insType.HasPortGo)
                    {
                        SetLine(handles[2], false);
                    }

                    // The second pass runs after base.Pos is updated, so UpdatePoints is called
                    // when the unit already has its new position.
                    base.Pos = value;
                    if (insType.HasPortIn)
                    {
                        SetLine(handles[0], true);
                    }
                    if (insType.HasPortNext)
                    {
                        SetLine(handles[1], true);
                    }
                    if (insType.HasPortGo)
                    {
                        SetLine(handles[2], true);
                    }
                }
            }
        }

        /// <summary>
        /// Selected lines are skipped in both directions and keep their current Hide state and
        /// points.
        /// </summary>
        private void SetLine(LinkHandle handle, bool bShow)
        {
            foreach (LinkLine line in handle.LinkedLines)
            {
                if (line.Selected)
                    continue;
                if (bShow)
                {
                    line.Hide = false;
                    line.UpdatePoints();
                }
                else
                    line.Hide = true;
            }
        }

        /// <summary>
        /// Reverses Save. _bRightGo becomes false only when GoLeft is exactly "yes". For example,
        /// an element with no GoLeft attribute gets its branch on the right.
        /// </summary>
        public override void Load(XmlElement eleItem)
        {
            base.Load(eleItem);
            _bRightGo = eleItem.GetAttribute("GoLeft") != "yes";

            Program prog = Canvas.ProgramInstance;
            // GetAttribute returns an empty string for a missing attribute, and new Guid then
            // throws a FormatException. Going through the InstObject setter also copies the type's
            // shape, icon and name and asks the canvas to refresh the unit.
            InstObject = prog.FindInstruction(new Guid(eleItem.GetAttribute("Instruction")));
            // If the program has no instruction with this id, InstObject stays null and the handle
            // slots are not touched.
            if (InstObject != null)
            {
                SystemInfomation.InstructionTypeInfo type = InstObject.InstType;
                if (type.HasPortIn)
                {
                    // The explicit cast throws if the item found is not a LinkHandle. A null
                    // result is stored as null.
                    handles[0] = (LinkHandle)Canvas.FindItemByID(eleItem.GetAttribute("PortIn"));
                }
                if (type.HasPortNext)
                {
                    handles[1] = (LinkHandle)Canvas.FindItemByID(eleItem.GetAttribute("PortNext"));
                }
                if (type.HasPortGo)
                {
                    handles[2] = (LinkHandle)Canvas.FindItemByID(eleItem.GetAttribute("PortGo"));
                }
            }
        }

        /// <summary>
        /// Reading returns Selected. Writing only switches the draw style between Select and
        /// Regular and does not change Selected.
        /// </summary>
        public bool UnitFocus
        {
            get
            {
                return Selected;
            }
            set
            {
                Style = value ? DrawStyle.Select : DrawStyle.Regular;
            }
        }
        public override CanvasGraph Canvas
        {
            get
            {
                return base.Canvas;
            }
            set
            {
                // Every existing handle is moved to the same canvas as the unit; empty slots are
                // skipped.
                base.Canvas = value;
                //更新联系柄的canvas
                if (null != handles[0]) handles[0].Canvas = value;
                if (null != handles[1]) handles[1].Canvas = value;
                if (null != handles[2]) handles[2].Canvas = value;
            }
        }
        public override System.Drawing.Rectangle BoundRect
        {
            get
            {
                // Tests only the unit's own flag, so a unit hidden only by a collapsed progress
                // still reports its shape bounds.
                if (base.Hide)
                    return new Rectangle();
                else
                    return shape.BoundRect(Pos);
            }
        }
        
        /// <summary>
        /// 单元的形状。如果设置不相同，将触发数据变化的事件。
        /// </summary>
        public Shape ShapeUsed
        {
            get
            {
                return shape;
            }
            set
            {
                // Clearing _bmpText makes Text differ from the cache key, so the next DrawItem
                // rebuilds the bitmap with the new shape.
                if (value != shape)
                {
                    shape = value;
                    _bmpText = null;
                    DataChanged();
                }
            }
        }
        
        /// <summary>
        /// 单元文字。
        /// </summary>
        public string Text
        {
            get
            {
                string str = text;
                // When an instruction is attached, its ToString replaces the stored name.
                if(_ins!=null)str = _ins.ToString();
                return str;
            }
        }
        
        /// <summary>
        /// 单元左侧的图片。设置不相同，将触发数据改变事件。
        /// </summary>
        public Bitmap UnitIcon
        {
            get
            {
                // Only when no instruction is attached does the getter return the stored icon;
                // DrawItem draws with the stored icon field.
                if(_ins==null)
                    return icon;
                else
                    return _ins.InstType.Icon;
            }
            set
            {
                if (value != icon)
                {
                    icon = value;
                    _bmpText = null;
                    DataChanged();
                }
            }
        }

        /// <summary>
        /// 复制本单元。
        /// </summary>
        /// <returns>返回复制的新单元。</returns>
        public override CanvasItem Clone()
        {
            // The copy gets its own new handles and is not connected to any line.
            ProgUnit unit = new ProgUnit(pos, _ins.InstType);
            // The copy gets its own instruction in the same progress, with a copy of the values.
            unit.InstObject = Instruction.Create(_ins.OwnProgress, _ins.InstType);
            // Cloning an int array copies every element, so later edits to the copy's values leave
            // the source unchanged.
            unit.InstObject.Values = (int[])_ins.Values.Clone();
            return unit;
        }

        /// <summary>
        /// 绘制单元。
        /// </summary>
        /// <param name="dc">绘图使用的GDI绘图设备上下文。</param>
        public override void DrawItem(Graphics dc)
        {
            if (Hide)
                return;
            if (null != shape)
            {
                // The shape bitmap is cached and rebuilt only when the text or style changes, or the
                // shape or icon is set; a position change alone reuses it.
                if (Text != _bmpText || Style != _bmpStyle)
                {
                    if (null != _bmpShape)
                    {
                        _bmpShape.Dispose();
                    }

                    // The bitmap is one pixel larger than the bounds, and the shape is drawn
                    // centred in it. For example, bounds of 80×40 give an 81×41 bitmap drawn
                    // around (40,20), which is then placed at Pos minus (40,20), so its centre
                    // lands on Pos.
                    _bmpShape = new Bitmap(BoundRect.Width + 1, BoundRect.Height + 1);
                    Graphics g = Graphics.FromImage(_bmpShape);
                    shape.Draw(g, new Point(BoundRect.Width / 2, BoundRect.Height / 2),
                               icon, Text, Style);
                    g.Dispose();
                    _bmpText = Text;
                    _bmpStyle = Style;
                }

                dc.DrawImage(_bmpShape, Pos - new Size(BoundRect.Width / 2, BoundRect.Height / 2));
            }
            // Condition labels are Yes/No by default and On/Off when the type name contains
            // "Sensor". The branch (Sub) output is labelled with the negative text and the main
            // output with the positive text. The two are swapped when the type has more than one
            // parameter and Values[0] is 1. For example, a sensor condition with Values[0]==1
            // shows "On" at the branch and "Off" at the main output.
            String yesText = "Yes";
            String noText = "No";
            if (null != InstObject)
            {
                //如果是条件语句，绘制上面的Yes和下面的No
                if (InstObject.InstClass == SystemInfomation.InstructionType.CONDITION)
                {
                    if (InstObject.InstType.Name.Contains("Sensor"))
                    {
                        yesText = "On";
                        noText = "Off";
                    }
                    String trueText = noText;
                    String falseText = yesText;
                    if (InstObject.InstType.ParamCount > 1)
                    {
                        if (InstObject.Values[0] == 1)
                        {
                            trueText = yesText;
                            falseText = noText;
                        }
                    }

                    // The branch label is placed 5 px to the right of and 15 px above its output
                    // point; the main label 5 px to the right and 5 px below.
                    dc.DrawString(trueText, GlobalInfo.FontUnitText, GlobalInfo.FrontBrush,
                                  shape.OutputPos(Pos, Shape.OutputStyle.Sub) + new Size(5, -15));

                    dc.DrawString(falseText, GlobalInfo.FontUnitText, GlobalInfo.FrontBrush,
                                  shape.OutputPos(Pos, Shape.OutputStyle.Main) + new Size(5, 5));
                }
            }
        }
        
        /// <summary>
        /// 单元的输入口地址（左小圆点的地址）
        /// </summary>
        public Point InputPos
        {
            get
            {
                return shape.InputPos(Pos);
            }
        }
        
        /// <summary>
        /// 单元的主输出口地址（右小圆点的地址，也是程序入口的地址）
        /// </summary>
        public Point MainOutputPos
        {
            get
            {
                return shape.OutputPos(Pos, Shape.OutputStyle.Main);
            }
        }
        
        /// <summary>
        /// 单元的分支输出口地址（下小圆点的地址，也是循环程序入口的地址）
        /// </summary>
        public Point SubOutputPos
        {
            get
            {
                // With the branch on the left, the shape's Jump output point is used instead of
                // its Sub point.
                if (!_bRightGo)
                {
                    return shape.OutputPos(Pos, Shape.OutputStyle.Jump);
                }
                else
                    return shape.OutputPos(Pos, Shape.OutputStyle.Sub);
            }
        }

        /// <summary>
        /// 设置是否循环结构单元的分支输出口向右，默认为向左
        /// </summary>
        public bool GoRight
        {
            get
            {
                return _bRightGo;
            }
            set
            {
                // Only handle 2 is moved; UpdatePoints is not called on the lines attached to it
                // here.
                _bRightGo = value;
                if (null != handles[2])
                {
                    handles[2].Pos = SubOutputPos;
                }
            }
        }
        /// <summary>
        /// Each of these handle accessors returns null when the instruction type has no such port.
        /// </summary>
        public LinkHandle Input
        {
            get
            {
                return handles[0];
            }
        }
        public LinkHandle MainOutput
        {
            get
            {
                return handles[1];
            }
        }
        public LinkHandle SubOutput
        {
            get
            {
                return handles[2];
            }
        }

        public void ConnectChanged()
        {
        }
        public Instruction InstObject
        {
            get
            {
                return _ins;
            }
            set
            {
                // The previous instruction is detached first. Reassigning the same instruction
                // therefore clears its View, fails the View!=this test, and copies its type data
                // and registers again.
                if (_ins != null)
                {
                    _ins.View = null;
                }
                _ins = value;
                // When the new instruction already has this unit as its View, shape, icon and text
                // are not copied again.
                if (_ins != null && _ins.View!=this)
                {
                    shape = _ins.InstType.TypeShape;
                    icon = _ins.InstType.Icon;
                    text = _ins.InstType.Name;
                    _ins.View = this;
                }
                if (Canvas != null)
                    Canvas.UpdateItem(this);
            }
        }
        /// <summary>
        /// Follows the line on the main output handle to its end unit. Returns null if there is no
        /// handle, no line or no end unit.
        /// </summary>
        public Instruction MainOutputIns
        {
            get
            {
                if (null != handles[1])
                {
                    if (null != handles[1].LinkedLine && handles[1].LinkedLine.EndUnit!=null)
                    {
                        return handles[1].LinkedLine.EndUnit.InstObject;
                    }
                }
                return null;
            }
        }
        public Instruction SubOutputIns
        {
            get
            {
                if (null != handles[2])
                {
                    if (null != handles[2].LinkedLine && handles[2].LinkedLine.EndUnit != null)
                    {
                        return handles[2].LinkedLine.EndUnit.InstObject;
                    }
                }
                return null;
            }
        }

        #region InstructionView

        /// <summary>
        /// Returns the instruction of the first line into the input handle whose start unit has an
        /// instruction other than this unit's own. Lines with no start unit, or from this unit back
        /// to itself, are skipped; null if none qualifies.
        /// </summary>
        Instruction InstructionView.FromIns
        {
            get
            {
                if (handles[0] != null)
                {
                    foreach (LinkLine line in handles[0].LinkedLines)
                    {
                        if (line.StartUnit == null)
                            continue;
                        Instruction inIns = line.StartUnit.InstObject;
                        if (inIns == null)
                            continue;
                        if (inIns != InstObject)
                            return inIns;
                    }
                }
                return null;
            }
        }

        Instruction InstructionView.InstObject
        {
            get
            {
                return InstObject;
            }
            set
            {
                InstObject = value;
            }
        }

        Instruction InstructionView.MainOutputIns
        {
            get { return MainOutputIns; }
        }

        Instruction InstructionView.SubOutputIns
        {
            get { return SubOutputIns; }
        }

        void InstructionView.ConnectChanged()
        {
        }

        void InstructionView.ContentChanged()
        {
            // Called when the instruction's content changes, so the unit is redrawn with the new
            // text.
            canvas.UpdateItem(this);
        }

        bool InstructionView.UnitFocus
        {
            get { return UnitFocus;}
            set { UnitFocus = value;}
        }

        #endregion
        private Shape shape;
        private Bitmap icon;
        private string text;

        private LinkHandle[] handles = new LinkHandle[3];  //0输入，1主输出，2分支输出

        private Instruction _ins = null;
        /// <summary>
        /// True by default; it changes only in the constructors for LOOPEND and JUMP, in Load and
        /// through GoRight.
        /// </summary>
        private bool _bRightGo = true;

        protected Size _szOffset;
        /// <summary>
        /// Cache key: the text and style that _bmpShape was last drawn with.
        /// </summary>
        private string _bmpText = "";
        private Bitmap _bmpShape = null;
        private DrawStyle _bmpStyle = DrawStyle.Regular;

    }
}
