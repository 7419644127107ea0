/*
 * Inserts a new program block into an existing link while the user drags a block type over the
 * canvas. OnDragging tracks and highlights the link nearest the scaled pointer. OnDragEnd ends the
 * drag and, if a link is highlighted, calls InsertUnits. InsertUnits builds the block and its
 * instruction, splices it between that link's start and end blocks, and pushes overlapping blocks
 * further down. The created items are kept in a list, so deactivating the tool removes them
 * through CancelInsert.
 */
using System;
using System.Collections.Generic;
using SolleFen;
using QuaviVio;
using System.Drawing;
using System.Windows.Forms;


namespace CanvasSystem
{
        public class InsertTool : OperatorTool
        {
            protected string _dragTxt;
            /// <summary>
            /// Blocks built for the pending insert. CreateUnits appends to this list and to
            /// _ifPreCreated together, so index n of both lists describes the same block, and
            /// InsertUnits walks the two lists in step.
            /// </summary>
            protected List<CanvasItem> _itemPreCreated ;
            protected List<QuaviVio.SystemInfomation.InstructionTypeInfo> _ifPreCreated;
            protected Point _pos;
            /// <summary>
            /// Block type chosen for this tool; every inserted block is built from it.
            /// </summary>
            protected QuaviVio.SystemInfomation.InstructionTypeInfo _ti;
            /// <summary>
            /// Link currently highlighted under the pointer; null means a drop inserts nothing.
            /// </summary>
            protected LinkLine _line = null ;
            
            public InsertTool(CanvasGraph canvas ,QuaviVio.SystemInfomation.InstructionTypeInfo ti)
                : base(canvas)
            {
                // Both arguments are required; a missing one is reported as a
                // TypeInitializationException wrapping a plain exception.
                if ( ( ti == null ) || (canvas == null ))
                {
                    throw new TypeInitializationException("InsertTool", new Exception("Invaild arguments"));
                }
                _ti = ti;
                _itemPreCreated = new List<CanvasItem>();
                _ifPreCreated = new List<QuaviVio.SystemInfomation.InstructionTypeInfo>();
            }

            #region operate events
            public override void OnDragStart(Point pos, object data)
            {
                return;
            }
            public override void OnDragEnd(Point pos, object data)
            {
                // Drag state is torn down first; the insert runs afterwards only when a link was
                // still highlighted after the last OnDragging.
                Canvas.EndMove();
                Canvas.SelectedItems = null;
                Canvas.CurrentTool = null;
                Canvas.UpdateGraph(null);
                if (_line != null)
                {
                    // The drop point is shifted 30 down before insertion; InsertUnits may push it
                    // further below the start block.
                    var p = pos;p.Y += 30;
                    InsertUnits(p);
               }
            }

            public override void OnDragging(Point pos, object data)
            {
                LinkLine ln ;
                ProgUnit unit ;
                // The pointer is converted to canvas coordinates before the nearest-link lookup,
                // so hit testing matches the drawn scale.
                _pos = Canvas.posScaled(pos);

                {
                    ln = Canvas.NearLine(_pos);
                    if (ln != null)
                    {
                        unit = ln.StartUnit;
                        // Lines leaving loop start blocks other than by the main output cannot
                        // take an insertion; the drag returns and the previous highlight stays.
                        if (unit != null && unit.InstObject != null && ln.FromMainOut == false)
                        {
                            if (unit.InstObject.InstClass == QuaviVio.SystemInfomation.InstructionType.LOOPSTART)
                            {
                                return;
                            }
                        }
                    }
                    // Moving to another link, or to none, clears the old highlight; when the
                    // pointer leaves all links, _line becomes null.
                    if ((ln != _line) && _line != null)
                    {
                        _line.Active = false;
                        _line = null;
                    }
                    _line = ln;
                    if (_line != null)
                    {
                        _line.Active = true;
                    }
                }
            }
            #endregion

            public override bool Actived
            {
                get
                {
                    return _actived;
                }
                set
                {
                    _actived = value;
                    // Deactivation discards any blocks still held in _itemPreCreated.
                    if (!value)
                    {
                        CancelInsert();
                    }
                }
            }

            protected void CreateUnits(QuaviVio.SystemInfomation.InstructionTypeInfo ti , Point pos)
            {
                ProgUnit unit;
                unit = new ProgUnit(pos, ti);
                _itemPreCreated.Add(unit);

                // 预加 插入项 流程节
                _ifPreCreated.Add(ti);

            }
            protected void InsertUnits( Point pos)
            {
                    ProgUnit startUnit;
                    ProgUnit endUnit;
                    bool IF_only_put_on_left_flag;

                if (_line != null)
                {
                    // The batch update opened here is closed with EndUpdate near the end of the
                    // method.
                    Canvas.StartUpdate();
                    startUnit = _line.StartUnit;

                    Instruction startInst = startUnit.InstObject;
                    endUnit = _line.EndUnit;

                    Instruction endInst = endUnit.InstObject;
                    int dy = pos.Y - startUnit.Pos.Y;
                    // If the drop lands below the start block but closer than its height plus 20,
                    // the new block is placed exactly at that gap. Example: a start block at Y=100
                    // with height 40 and a drop at Y=130 give dy=30, which is under 60, so pos.Y
                    // becomes 160. Drops above the start block, or further down, keep their Y.
                    if ((dy > 0) && (dy < startUnit.BoundRect.Height + 20))
                    {
                        pos.Y = startUnit.Pos.Y + startUnit.BoundRect.Height + 20;
                    }
                    CreateUnits(_ti, pos);

                    if ((startInst == null) || (endInst == null)) throw new Exception("Empty ProgUnit!");

                    ProgUnit firstUnit = null;
                    ProgUnit lastUnit = startUnit;

                    IF_only_put_on_left_flag = false;

                    // Set for a line coming from a CONDITION block's side output; both branches
                    // below currently create the instruction the same way.
                    if (startInst != null &&
                        startInst.InstClass == QuaviVio.SystemInfomation.InstructionType.CONDITION &&
                        !_line.FromMainOut)
                    {
                        IF_only_put_on_left_flag = true;
                    }
                    var ifpc = _ifPreCreated.GetEnumerator();

                    // Each ProgUnit gets an instruction created in the start block's progress from
                    // its matching type info, linked both ways with its view, attached to the
                    // canvas and selected. The first and last such blocks bound the inserted
                    // chain.
                    foreach (CanvasItem it in _itemPreCreated)
                    {
                        ifpc.MoveNext();

                        if (it.GetType() == typeof(ProgUnit))
                        {
                            Instruction s = null;
                            if (lastUnit == startUnit && IF_only_put_on_left_flag)
                            {
                                s = Instruction.Create(startInst.OwnProgress, ifpc.Current);
                            }
                            else
                            {
                                s = Instruction.Create(startInst.OwnProgress, ifpc.Current);
                            }

                            s.View = ((ProgUnit)it);
                            ((ProgUnit)it).InstObject = s;
                            ((ProgUnit)it).Canvas = Canvas;

                            Canvas.Select(it);

                            if (firstUnit == null)
                            {
                                firstUnit = (ProgUnit)it;
                            }
                            lastUnit = ((ProgUnit)it);
                        }
                    }

                    // 将插入节 串连到链表上
                    _line.Active = false;
                    // The existing link is rewired to end at the chain's input, and a new link
                    // runs from the chain's main output to the old end block, which splices the
                    // chain in between.
                    _line.Connect(firstUnit.Input);

                    _line.UpdatePoints();

                    LinkLine lastLine = new LinkLine(lastUnit.MainOutput, endUnit.Input);
                    lastLine.Canvas = Canvas;
                    lastLine.UpdatePoints();
                    // A CONDITION block also gets its side output joined to the same end block, so
                    // both branches rejoin.
                    if( lastUnit.InstObject!= null && 
                       lastUnit.InstObject.InstClass  == QuaviVio.SystemInfomation.InstructionType.CONDITION )
                    {
                        LinkLine subLine = new LinkLine(lastUnit.SubOutput, endUnit.Input);
                        subLine.Canvas = Canvas;
                        subLine.UpdatePoints();
                    }

                    // 节接近 则移动
                    Rectangle rt = Rectangle.Union(firstUnit.BoundRect, lastUnit.BoundRect);
                    if (endUnit != null)
                    {
                        // When the new blocks overlap the end block, everything below is pushed
                        // down far enough to leave 50 between them. Example: a new-block bottom at
                        // 200 and an end-block top at 180 give a shift of 200+50-180 = 70.
                        if (rt.IntersectsWith(endUnit.BoundRect))
                        {
                            Size s = new Size(0, rt.Bottom + 50 - endUnit.BoundRect.Top);

                            // 向下扩展
                            rt.Height = Canvas.DocumentRect.Bottom - rt.Top;

                            // Selects blocks from the top of the new chain down to the bottom of
                            // the document, then excludes the new first and last blocks.
                            var moved = Canvas.SelectItemsByRect(rt, false, typeof(ProgUnit));
                            moved.Remove(firstUnit);
                            moved.Remove(lastUnit);
                            // When at least two blocks are to move, each link whose start and end
                            // blocks are both among them is added so that it moves too; links with
                            // only one moved end are not added.
                            if (moved != null && moved.Count >= 2)
                            {   // 加回 线
                                foreach (CanvasItem i in Canvas)
                                {
                                    if (i is LinkLine)
                                    {
                                        LinkLine ln = (LinkLine)i;
                                        bool startMoved = false, endMoved = false;
                                        foreach (CanvasItem iu in moved)
                                        {
                                            if (iu is ProgUnit)
                                            {
                                                if (!startMoved && ln.StartUnit == iu)
                                                {
                                                    startMoved = true;
                                                }
                                                if (!endMoved && ln.EndUnit == iu)
                                                {
                                                    endMoved = true;
                                                }
                                                if (startMoved && endMoved) break;
                                            }
                                        }
                                        if (startMoved && endMoved)
                                        {
                                            moved.Add(ln);
                                        }
                                    }
                                }
                            }
                            // The gathered items are moved as one selection inside a
                            // StartMove/EndMove pair.
                            Canvas.SelectedItems  = moved ;
                            Canvas.StartMove();
                            Canvas.MoveSelect(s);
                            Canvas.EndMove();
                        }

                        Canvas.EndUpdate();
                    }
                    // The selection ends on the newly created blocks.
                    Canvas.SelectedItems = _itemPreCreated;
                }
            }

            protected void CancelInsert()
            {
                // ProgUnits are removed through RemoveUnit and other items through RemoveItem; the
                // list is emptied afterwards.
                foreach (CanvasItem it in _itemPreCreated)
                {
                    if (it.GetType() == typeof(ProgUnit))
                    {
                        Canvas.RemoveUnit((ProgUnit)it);
                    }
                    else
                    {
                        Canvas.RemoveItem(it);
                    }
                }
                _itemPreCreated.Clear();
            }


        }
}
