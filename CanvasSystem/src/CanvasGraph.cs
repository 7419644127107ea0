/*
 * Binds a WinForms control to a diagram of CanvasItem objects and acts as both its model and its
 * view. Items live in a list, a Guid dictionary and a spatial index of CanvasBlock cells, and that
 * index answers hit tests and nearest-handle queries. Mouse and drag events are turned into
 * document coordinates by dividing by the scale, then passed to the top OperatorTool on a tool
 * stack. Edits are grouped by paired StartUpdate/EndUpdate calls, which can nest: re-indexing,
 * repaint regions and the undo record are held back and flushed at the outermost EndUpdate. Link
 * lines are routed by the CalcLinkPath methods, which search grid-aligned orthogonal paths around
 * units and existing lines. Saving writes an XML .gra file next to the program's own file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DorveNia;
using QuaviVio;
using SolleFen;
using QuaviVio.SystemInfomation;
using System.Xml;
using System.Timers;


namespace CanvasSystem {
  /// <summary>
  /// Canvas System
  /// </summary>
  public class CanvasGraph: ProgramView, IEnumerable<CanvasItem> {


    #region Members define

    /// <summary>
    /// Off-screen bitmap one pixel larger than the control. Window_OnResize rebuilds it, and buffer
    /// draws into it with the zoom already applied.
    /// </summary>
    private Bitmap imgGraph;
    private Bitmap imgCanvasBack;
    private Graphics buffer;
    /// <summary>
    /// Zoom factor. A window pixel divided by it gives a document unit (posScaled/rectScaled), and
    /// regions are multiplied by it before invalidation.
    /// </summary>
    private float _scale = 1.0f;
    /// <summary>
    /// Read and written through UnSaved, which raises UnsavedChanged only when the value actually
    /// flips.
    /// </summary>
    private bool _unSaved = false;
    private bool _RecordUndo = true;
    protected DateTime _tempDateTime = new DateTime();
    /// <summary>
    /// Interval in milliseconds: 1000 * 60 * 3 = 180000. Its Elapsed handler calls Save().
    /// </summary>
    protected System.Timers.Timer _timer = new System.Timers.Timer(1000 * 60 * 3);    //3分钟自动保存
    protected ToolTip _tooltip = null;
    /// <summary>
    /// Document-space point of the last left button press. Point.Empty means no left button is
    /// held, so Window_OnMouseMove treats the move as a hover.
    /// </summary>
    protected Point dragStartPoint;
    /// <summary>
    /// Becomes true once the pointer has moved more than 5 units from dragStartPoint, and false
    /// again on left button release.
    /// </summary>
    protected bool inDrag;
    protected Size sensitiveSize;
    /// <summary>
    /// How far the pointer lies outside the visible area during a drag. It is (0,0) while the
    /// pointer is inside.
    /// </summary>
    protected Size _scroll = new Size(0, 0);
    private bool bTimerStop = true;
    private List<CanvasItem> items;
    /// <summary>
    /// May be null, which means nothing is selected.
    /// </summary>
    private List<CanvasItem> select_items;
    private Control window;
    /// <summary>
    /// True between the outermost StartUpdate and its matching EndUpdate.
    /// </summary>
    private bool inTrans;
    private bool drawBackgrid;
    /// <summary>
    /// Content extent rounded up to whole multiples of the visible area; see CalcDocRect.
    /// </summary>
    private Rectangle documentRect;
    private Point viewCenter;
    private int gridwidth;
    /// <summary>
    /// Nesting depth of StartUpdate calls. Only the call that returns it to 0 flushes the batch.
    /// </summary>
    private uint transLayer;
    /// <summary>
    /// Union of the bounds of items updated during a batch. EndUpdate repaints it and then disposes
    /// it.
    /// </summary>
    private Region updateRegion;
    /// <summary>
    /// The bottom entry is the base tool pushed by the constructor. The CurrentTool setter never
    /// pops it, so the stack holds at most two tools.
    /// </summary>
    private Stack<OperatorTool> toolStack;
    private Rectangle selectRect;
    /// <summary>
    /// Items changed or added during a batch. Their block entries are rebuilt in EndUpdate instead
    /// of at each change.
    /// </summary>
    private List<CanvasItem> _BlockItemsBeReAdd = new List<CanvasItem>();

    #endregion

    /// <summary>
    /// Copy of the last painted clip area. Window_OnPaint reuses it while dragging, as long as the
    /// clip size is unchanged.
    /// </summary>
    Bitmap imgClip;
    /// <summary>
    /// Set to 0 when a drag starts and incremented once per paint.
    /// </summary>
    protected int _tempDrawCounter = 0;
    protected int _tempDragCounter = 0;


    #region Constructor

    /// <summary>
      /// Create a canvas
      /// </summary>
      /// <param name="wndView"></param>
    public CanvasGraph(Control wndView, Program prog) :base(prog) {
      // Rejects a null control before any handler is attached. The control's parent must be a
      // ScrollableControl, because its Scroll event is subscribed through an as-cast.
      imgCanvasBack = null;

      if (wndView == null) {
        throw new Exception("Canvas construct failed");
      }
      _timer.Elapsed += this._timer_Elapsed;
      wndView.AllowDrop = true;
      wndView.Paint += Window_OnPaint;
      wndView.MouseDoubleClick += this.wndView_MouseDoubleClick;
      wndView.DragDrop += Window_OnDragDrop;
      wndView.DragLeave += this.wndView_DragLeave;
      wndView.DragEnter += Window_OnDragEnter;
      wndView.DragOver += Window_OnDragOver;
      wndView.MouseDown += this.wndView_MouseDown;
      wndView.MouseUp += this.wndView_MouseUp;
      wndView.Resize += Window_OnResize;
      (wndView.Parent as ScrollableControl).Scroll += Window_OnScroll;
      wndView.MouseMove += Window_OnMouseMove;
      wndView.KeyUp += this.wndView_KeyUp;
      wndView.Click += Window_OnClick;
      wndView.Disposed += this.wndView_Disposed;
      prog.OnNameChanged += this.prog_OnNameChanged;
      prog.UnsavedChanged += this.prog_UnsavedChanged;

      items = new List<CanvasItem>();

      //ok, set some member
      wndView.AllowDrop = true;
      window = wndView;
      _scale = 1.0f;
      drawBackgrid = false;
      inTrans = false;
      gridwidth = 20;
      transLayer = 0;

      // The delegates are stored once, so AddItem subscribes every item with the same instances.
      OnContentChangedHandle = OnContentChanged;
      OnContentPreChangeHandle = OnContentPreChange;


      toolStack = new Stack<OperatorTool>();
      // RoamTool becomes the base tool at the bottom of toolStack.
      this.CurrentTool = new RoamTool(this);

      // Needs window.Parent, because CalcDocRect reads the parent's client size.
      CalcDocRect();

      // Default save folder. GraphPath can replace it.
      _originPath = DorveNia.CommonFunctions.InstallPath + "programs\\";
      GlobalInfo.Instance.OnGlobalChange += this.OnGlobalChange;

    }

    #endregion

    /// <summary>
    /// Passes the program's own unsaved notification on to this canvas's UnsavedChanged listeners.
    /// The UnSaved flag here is left unchanged.
    /// </summary>
    private void prog_UnsavedChanged(bool bUnsaved) {
      if (this.UnsavedChanged != null) {
        this.UnsavedChanged(bUnsaved);
      }
    }

    /// <summary>
    /// Clearing the selection first returns the old items to Regular style. Then every ProgUnit
    /// whose instruction belongs to progress is selected, together with every LinkLine that reports
    /// being in it. If nothing matches, the selection becomes an empty list, not null.
    /// </summary>
    public void SelectProgress(Progress progress) {

      if (progress == null) return;

      this.SelectedItems = null;
      List<CanvasItem> options = new List<CanvasItem>();
      foreach (CanvasItem item in this.items) {
        if (item is ProgUnit) {
          ProgUnit unit = (ProgUnit)item;
          if (unit.InstObject.OwnProgress == progress)
            options.Add(unit);
        } else if (item is LinkLine) {
          if (((LinkLine)item).InProgress(progress))
            options.Add(item);
        }
      }
      this.SelectedItems = options;
    }

    /// <summary>
    /// 里图形相关的东西，都整理到这个里边去
    /// </summary>
    public event ItemPropertiresEditEvent ItemEditEvent;
    /// <summary>
    /// 当有选择发生变化时触发的事件
    /// </summary>
    public event SelectedChangedEvent SelectChanged;
    /// <summary>
    /// 当工具栏发生变更的时候触发的事件
    /// </summary>
    public event CurrentToolChangedEvent ToolChanged;

    /// <summary>
    /// 当未保存状态改变的时候触发的事件
    /// </summary>
    public event UnsavedChangedHandler UnsavedChanged;

    /// <summary>
    /// 当右键弹出菜单时触发
    /// </summary>
    public event ContentMenuEvent OnContentMenu;

    public void Dispose() {

      if (imgGraph != null) {

        if (imgCanvasBack != null)
          imgCanvasBack.Dispose();

        imgGraph.Dispose();
        buffer.Dispose();
        if (imgClip != null)
          imgClip.Dispose();
      }
    }
    #region BlockOptimize


    Dictionary<int, CanvasBlock> _blocks = new Dictionary<int, CanvasBlock>();
    /// <summary>
    /// CalcRect splits rect into block cells, keyed by the cell rectangle's hash code. When
    /// bNeedCreate is false, cells with no entry are skipped, so only cells that already hold items
    /// come back.
    /// </summary>
    internal List<CanvasBlock> GetBlocks(Rectangle rect, bool bNeedCreate) {
      List<CanvasBlock> blocks = new List<CanvasBlock>();
      List<Rectangle> blockrects = CanvasBlock.CalcRect(rect);
      foreach (Rectangle rt in blockrects) {
        int nCode = rt.GetHashCode();
        if (_blocks.ContainsKey(nCode))
          blocks.Add(_blocks[nCode]);
        else if (bNeedCreate) {
          CanvasBlock block = new CanvasBlock(rt.Location);
          _blocks.Add(block.BlockRect.GetHashCode(), block);
          blocks.Add(block);
        }
      }
      return blocks;

    }


    /// <summary>
    /// The item is first taken out of every cell, so an item that moved does not stay listed in its
    /// old cells. It is then inserted into each cell its BoundRect covers, creating cells as
    /// needed.
    /// </summary>
    internal void AddItemToBlock(CanvasItem item) {

      RemoveItemFromBlock(item);
      List<Rectangle> blockrects = CanvasBlock.CalcRect(item.BoundRect);
      foreach (Rectangle rt in blockrects) {
        if (_blocks.ContainsKey(rt.GetHashCode())) {
          _blocks[rt.GetHashCode()].InsertItem(item);
        } else {
          CanvasBlock block = new CanvasBlock(rt.Location);
          block.InsertItem(item);
          _blocks.Add(rt.GetHashCode(), block);
        }
      }

    }

    /// <summary>
    /// Runs after an item reports a change. Any pending undo record for that item is closed.
    /// Outside a batch, the item is re-indexed and the record is committed at once. Inside a batch,
    /// the item is queued for EndUpdate and the record stays open. Any sender marks the canvas
    /// unsaved.
    /// </summary>
    public void OnContentChanged(object sender) {
      if (sender is CanvasItem) {
        CanvasItem item = (CanvasItem)sender;
        if (this.RecordUndo && _CurrentOperation != null)
          _CurrentOperation.EndOperation(item);

        if (!inTrans) {
          //数据更新前后处理
          AddItemToBlock(item);

          if (this.RecordUndo) {
            _moModifyList.AddOperation(_CurrentOperation);
            _CurrentOperation = null;
          }
        } else {
          _BlockItemsBeReAdd.Add(item);
        }
      }
      this.UnSaved = true;

    }


    /// <summary>
    /// Runs before an item changes, so StartOperation can snapshot its old state. A single open
    /// operation collects every item edited before it is committed. PreLinkLine senders are not
    /// recorded.
    /// </summary>
    public void OnContentPreChange(object sender) {
      if (sender is CanvasItem && !(sender is PreLinkLine)) {

        if (this.RecordUndo) {
          if (_CurrentOperation == null) {
            _CurrentOperation = new CommonOperation("Item Edit", this);
          }

          _CurrentOperation.StartOperation((CanvasItem)sender, CommonOperation.OperationType.Modify);
        }
      }
    }

    /// <summary>
    /// Scans every cell, because the item's old bounds are not known here. The values are copied to
    /// a list first, because removing entries from a Dictionary while enumerating it throws. Cells
    /// left empty are dropped from the index.
    /// </summary>
    internal void RemoveItemFromBlock(CanvasItem item) {   //remove any
      List<CanvasBlock> blocks = new List<CanvasBlock>();
      blocks.AddRange(_blocks.Values);
      foreach (CanvasBlock b in blocks) {
        b.RemoveItem(item);
        if (b.isEmpty) {
          _blocks.Remove(b.BlockRect.GetHashCode());
        }
      }

    }



    #endregion
    #region Events
    /// <summary>
    /// Assigned in the constructor. AddItem subscribes items with these.
    /// </summary>
    protected ContentChangedEventHandle OnContentChangedHandle = null;
    protected ContentChangedEventHandle OnContentPreChangeHandle = null;
    #endregion

    #region 公开属性
    public Control Window {
      get { return window; }
    }
    /// <summary>
    /// The event fires only on a real transition, so setting the same value twice raises it once.
    /// </summary>
    public bool UnSaved {
      get {
        return _unSaved;
      }
      set {
        if (_unSaved != value) {
          _unSaved = value;

          if (this.UnsavedChanged != null) {
            this.UnsavedChanged(this._unSaved);
          }
        }
      }
    }
    #endregion
    #region 移动相关代码

    protected Rectangle _MoveRectangle = new System.Drawing.Rectangle();
    protected Point _MovePosition = new System.Drawing.Point();
    /// <summary>
    /// Computes the union of the bounds of the visible selected items, widened by 5 on each side.
    /// That becomes the outline Window_OnPaint draws during a move. _MovePosition keeps the
    /// starting corner so EndMove can find the total offset. If no visible item exists, the union
    /// stays (0,0,0,0) and is inflated to (-5,-5,10,10). select_items must not be null.
    /// </summary>
    public void StartMove() {
      bool bFirst = true;
      int nLeft = 0;
      int nTop = 0;
      int nRight = 0;
      int nBottom = 0;
      foreach (CanvasItem item in select_items) {
        if (item.Hide) {
          continue;
        }
        Rectangle rt = item.BoundRect;
        if (bFirst) {
          nLeft = rt.Left;
          nTop = rt.Top;
          nRight = rt.Right;
          nBottom = rt.Bottom;
          bFirst = false;
        } else {
          if (nLeft > rt.Left) {
            nLeft = rt.Left;
          }
          if (nTop > rt.Top) {
            nTop = rt.Top;
          }
          if (nRight < rt.Right) {
            nRight = rt.Right;
          }
          if (nBottom < rt.Bottom) {
            nBottom = rt.Bottom;
          }
        }
      }
      Rectangle rect = Rectangle.FromLTRB(nLeft, nTop, nRight, nBottom);
      rect.Inflate(5, 5);
      // Full repaint before the move outline appears.
      UpdateGraph((Region)null);
      _MoveRectangle = rect;
      _MovePosition = rect.Location;
    }
    /// <summary>
    /// Only the outline moves; the items stay where they are. The offset is relative to the last
    /// call: two calls of (10,0) shift the outline by 20. Repainting the union of the old and new
    /// outline erases the old one.
    /// </summary>
    public void MoveSelect(Size offset) {
      Rectangle newRect = _MoveRectangle;
      newRect.Offset(offset.Width, offset.Height);
      Region rgn = new Region();
      rgn.Union(_MoveRectangle);
      rgn.Union(newRect);
      _MoveRectangle = newRect;
      UpdateGraph(rgn);
      rgn.Dispose();
    }

    /// <summary>
    /// The total offset is the outline's current corner minus its starting corner. Wrapping the
    /// position changes in one batch makes the whole move a single undo step.
    /// </summary>
    public void EndMove() {

      if (select_items == null || select_items.Count == 0) return;

      Size offset = new Size(_MoveRectangle.Location - new Size(_MovePosition));
      _MoveRectangle = new Rectangle();
      _MovePosition = new Point();

      this.StartUpdate();

      // Snaps the first selected item's new position to a 15-unit grid and gives every item the
      // same corrected offset, so their relative layout is kept. Example: Pos (100,50) with offset
      // (32,0) gives (132,50). 132 % 15 = 12 ≥ 7, so X becomes 135. 50 % 15 = 5 < 7, so Y becomes
      // 45. The offset turns into (35,-5).
      if (select_items.Count > 0) {   //吸附对齐到栅格
        Point pt = select_items[0].Pos + offset;
        if ((pt.X % 15) < 7) {
          pt.X -= pt.X % 15;
        } else {
          pt.X += 15 - (pt.X % 15);
        }
        if ((pt.Y % 15) < 7) {
          pt.Y -= pt.Y % 15;
        } else {
          pt.Y += 15 - (pt.Y % 15);
        }
        offset = new Size(pt - new Size(select_items[0].Pos));
      }



      foreach (CanvasItem item in select_items) {
        item.Pos += offset;
        // Each selected item is shown again, including hidden ones that StartMove left out of the
        // outline.
        item.Hide = false;
      }

      this.EndUpdate();

      window.Invalidate();
    }

    #endregion

    #region Functions
    /// <summary>
    /// A null region counts as no intersection. The loop stops at the first hit.
    /// </summary>
    public static bool IsIntersect(List<Rectangle> region, Rectangle test) {
      if (region == null)
        return false;
      bool bInter = false;
      foreach (Rectangle rt in region) {
        if (rt.IntersectsWith(test)) {
          bInter = true;
          break;
        }
      }
      return bInter;
    }

    public enum TestDirection { Up, Down, Left, Right };

    /// <summary>
    /// 计算指定的点沿着指定的方向的最大长度
    /// </summary>
    /// <param name="pt"></param>
    /// <param name="dir"></param>
    /// <returns></returns>
    protected int MaxLength(Point pt, TestDirection dir) {
      Rectangle test = new Rectangle();
      switch (dir) {
        case TestDirection.Up: {
          // A negative height is passed to NormalRect, so the strip reaches from pt up to y = 0.
          test = CommonFunctions.NormalRect(new Rectangle(pt.X - 1, pt.Y, 2, -pt.Y));
        }
        break;
        case TestDirection.Down: {
          test = CommonFunctions.NormalRect(new Rectangle(pt.X - 1, pt.Y, 2, window.Height - pt.Y));
        }
        break;
        case TestDirection.Left: {
          test = CommonFunctions.NormalRect(new Rectangle(pt.X, pt.Y - 1, -pt.X, 2));
        }
        break;
        case TestDirection.Right: {
          test = CommonFunctions.NormalRect(new Rectangle(pt.X - 1, pt.Y, window.Width - pt.X, 2));
        }
        break;
      }
      List<CanvasItem> citems = SelectItemsByRect(test, false, typeof(ProgUnit));
      // -1 marks "no distance yet". The first unit's distance replaces it, and later units only
      // lower it.
      int nLength = -1;
      foreach (CanvasItem item in citems) {
        Rectangle rt = item.BoundRect;
        int nThis = 0;
        switch (dir) {
          case TestDirection.Up: {
            nThis = Math.Abs(rt.Bottom - pt.Y);
          }
          break;
          case TestDirection.Down: {
            nThis = Math.Abs(rt.Top - pt.Y);
          }
          break;
          case TestDirection.Left: {
            nThis = Math.Abs(rt.Right - pt.X);
          }
          break;
          case TestDirection.Right: {
            nThis = Math.Abs(rt.Left - pt.X);
          }
          break;
        }
        if (nLength == -1) {
          nLength = nThis;
        } else {
          if (nLength > nThis) {
            nLength = nThis;
          }
        }
      }


      return nLength;


    }
    /// <summary>
    /// Routes a line that leaves f downward and enters t from above. pt1 and pt4 sit one unit off
    /// the ports; pt2 is 20 below f and pt3 is 20 above t. Three strategies are tried in turn: a
    /// short Z shape, a Z shape with a scanned crossbar, and a five-segment detour through a grid
    /// column.
    /// </summary>
    public Point[] CalcLinkPathMO(List<Rectangle> region, Point f, Point t) {

      Point pt1 = new Point(f.X, f.Y + 1);
      Point pt2 = new Point(f.X, f.Y + 20);
      Point pt3 = new Point(t.X, t.Y - 20);
      Point pt4 = new Point(t.X, t.Y - 1);
      RectangleCollection rcTest = new RectangleCollection(region);
      RectangleCollection rcTestV = new RectangleCollection(AllVRect);
      RectangleCollection rcTestH = new RectangleCollection(AllHRect);


      //条件1 如果pt4 与 pt1之间只有50点的距离
      List<Rectangle> ltest = new List<Rectangle>();
      ltest.AddRange(region);
      ltest.AddRange(rcTestV);
      // Used when t lies less than 50 below f. The path is straight if the X values match, and
      // otherwise a Z with its crossbar halfway down. Example: f=(100,100), t=(160,140) gives
      // pt1=(100,101) and pt4=(160,139). nY = 120, so the path is
      // (100,101),(100,120),(160,120),(160,139).
      if (pt4.Y - pt1.Y < 50 && pt4.Y > pt1.Y) {
        if (pt1.X == pt4.X) {
          return new Point[] { pt1, pt4 };
        } else {
          int nY = (pt1.Y + pt4.Y) / 2;
          return new Point[] { pt1, new Point(pt1.X, nY), new Point(pt4.X, nY), pt4 };
        }
      } else if (pt3.Y > pt2.Y) {
        bool bFind = false;
        int nHLine = pt2.Y;
        for (int y = pt2.Y; y <= pt3.Y; y += 5) {
          Point pts1 = new Point(pt1.X, y);
          Point pts2 = new Point(pt4.X, y);
          Rectangle rtTestHLine1 = CommonFunctions.GetLineRect(pt2, pts1);
          Rectangle rtTestHLine2 = CommonFunctions.GetLineRect(pts2, pts1);
          Rectangle rtTestHLine3 = CommonFunctions.GetLineRect(pts2, pt3);
          if (rcTestV.IsIntersect(rtTestHLine1)
          || rcTest.IsIntersect(rtTestHLine1)
          || rcTest.IsIntersect(rtTestHLine3)
          || rcTestH.IsIntersect(rtTestHLine2)
          || rcTest.IsIntersect(rtTestHLine2)) {

          } else {
            nHLine = y;
            bFind = true;
            break;
          }
        }
        if (!bFind) {
          nHLine = (pt2.Y + pt3.Y) / 2;
          for (int y = nHLine; y >= pt2.Y; y -= 5) {
            Point pts1 = new Point(pt1.X, y);
            Point pts2 = new Point(pt4.X, y);
            Rectangle rtTestHLine1 = CommonFunctions.GetLineRect(pt2, pts1);
            Rectangle rtTestHLine2 = CommonFunctions.GetLineRect(pts2, pts1);
            Rectangle rtTestHLine3 = CommonFunctions.GetLineRect(pts2, pt3);
            if (rcTestV.IsIntersect(rtTestHLine1)
               || rcTest.IsIntersect(rtTestHLine1)
               || rcTest.IsIntersect(rtTestHLine3)
               || rcTestH.IsIntersect(rtTestHLine2)
               || rcTest.IsIntersect(rtTestHLine2)) {

            } else {
              nHLine = y;
              bFind = true;
              break;
            }
          }
        }
        // A clear crossbar gives a four-point Z path.
        if (bFind) {
          return new Point[] { pt1, new Point(pt1.X, nHLine), new Point(pt4.X, nHLine), pt4 };
        }
      }
      // Fallback: a detour leaving at pt2, running along column nX and arriving at pt3. The search
      // area is the content extent plus 100 in each direction, so the column can lie past the
      // content.
      int nX = f.X;
      Rectangle rtContent = this.ContentRect;
      rtContent.Width += 100;
      rtContent.Height += 100;
      int nMinX = 0;
      int nMinAltX = 0;
      int nMaxX = rtContent.Right;
      int nMaxAltX = rtContent.Right;
      int nMinY1 = 0;
      int nMinAltY1 = 0;
      int nMaxY1 = rtContent.Bottom;
      int nMaxAltY1 = rtContent.Bottom;
      int nMinY2 = 0;
      int nMinAltY2 = 0;
      int nMaxY2 = rtContent.Bottom;
      int nMaxAltY2 = rtContent.Bottom;

      // rcTestVandShape collects the unit rectangles plus all vertical and all horizontal line
      // rectangles, for the strict test.
      RectangleCollection rcTestVandShape = new RectangleCollection();
      RectangleCollection rcTestVandShape2 = new RectangleCollection();
      rcTestVandShape.AddRange(region);
      rcTestVandShape.AddRange(rcTestV);
      rcTestVandShape2.AddRange(rcTestVandShape);
      rcTestVandShape.AddRange(rcTestH);
      bool bFindMin = false;
      bool bFindMinAlt = false;

      //从f向左寻找可以选择的X
      Point[] pitMin = new Point[4];
      pitMin[0] = pt2;
      pitMin[3] = pt3;
      bool bFirst = true;
      for (int nIndex = nX; nIndex > 0; nIndex -= 15) {
        // Snaps the column down to a multiple of 15. Starting from f.X = 100 gives 90, then 75,
        // 60, and so on.
        if (15 - nIndex % 15 != 0) {
          nIndex -= nIndex % 15;
        }
        pitMin[1] = new Point(nIndex, pt2.Y);
        pitMin[2] = new Point(nIndex, pt3.Y);
        // For each column, start rows are tried from pt2.Y downward and end rows from pt3.Y
        // upward, both in steps of 15. A row whose leg from the port hits a unit is skipped.
        for (int nY = pt2.Y; nY < rtContent.Bottom; nY += 15) {
          pitMin[0].Y = nY;
          pitMin[1].Y = nY;
          if (rcTest.IsIntersect(pitMin[0], pt1)) {
            continue;
          }
          for (int nY2 = pt3.Y; nY2 > 0; nY2 -= 15) {
            pitMin[2].Y = nY2;
            pitMin[3].Y = nY2;
            if (rcTest.IsIntersect(pitMin[3], pt4)) {
              continue;
            }
            // The first candidate that avoids units and only crosses existing lines at right
            // angles is kept as a fallback. Horizontal legs are tested against horizontal lines,
            // and the column against vertical ones.
            if (!bFindMinAlt && !rcTestH.IsIntersect(pitMin[1], pitMin[0]) && !rcTestH.IsIntersect(pitMin[2], pitMin[3])
               && !rcTestV.IsIntersect(pitMin[1], pitMin[2]) && !rcTest.IsIntersect(pitMin)) {
              nMinAltY1 = nY;
              nMinAltY2 = nY2;
              nMinAltX = nIndex;
              bFindMinAlt = true;
            }

            // A strict candidate avoids units and every line rectangle.
            if (!rcTestVandShape.IsIntersect(pitMin)) {
              bFindMin = true;
              nMinY1 = nY;
              nMinY2 = nY2;
              nMinX = nIndex;
              break;
            }
          }

          // After the first strict hit, one more start row is tried and may overwrite the result.
          // Then the search stops.
          if (bFindMin) {
            if (bFirst) {
              bFirst = false;
            } else {
              break;
            }
          }
        }

        if (bFindMin) {
          break;
        }
      }


      //从f向右寻找可以选择的X
      Point[] pitMax = new Point[4];
      pitMax[0] = pt2;
      pitMax[3] = pt3;
      bool bFindMax = false;
      bool bFindMaxAlt = false;
      bFirst = true;
      for (int nIndex = nX; nIndex < rtContent.Right; nIndex += 15) {
        if (15 - nIndex % 15 != 0) {
          // Snaps the column up to a multiple of 15. Starting from 100 gives 105, then 120.
          nIndex += (15 - nIndex % 15) % 15;
        }
        pitMax[1] = new Point(nIndex, pt2.Y);
        pitMax[2] = new Point(nIndex, pt3.Y);
        for (int nY = pt2.Y; nY < rtContent.Bottom; nY += 15) {
          pitMax[0].Y = nY;
          pitMax[1].Y = nY;
          if (rcTest.IsIntersect(pitMax[0], pt1)) {
            break;
          }
          for (int nY2 = pt3.Y; nY2 > 0; nY2 -= 15) {
            pitMax[2].Y = nY2;
            pitMax[3].Y = nY2;
            if (rcTest.IsIntersect(pitMax[3], pt4)) {
              break;
            }
            if (!bFindMaxAlt && !rcTestH.IsIntersect(pitMax[1], pitMax[0]) && !rcTestH.IsIntersect(pitMax[2], pitMax[3])
               && !rcTestV.IsIntersect(pitMax[1], pitMax[2]) && !rcTest.IsIntersect(pitMax)) {
              nMaxAltY1 = nY;
              nMaxAltY2 = nY2;
              nMaxAltX = nIndex;
              bFindMaxAlt = true;
            }

            if (!rcTestVandShape.IsIntersect(pitMax)) {
              bFindMax = true;
              nMaxY1 = nY;
              nMaxY2 = nY2;
              nMaxX = nIndex;
              break;
            }
          }

          if (bFindMax) {
            break;
          }
        }

        if (bFindMax) {
          if (bFirst) {
            bFirst = false;
          } else {
            break;
          }
        }
      }



      ////两种方式比较

      if (bFindMax && bFindMin) {
        if (CommonFunctions.LineLength(pitMax) > CommonFunctions.LineLength(pitMin)) {
          nX = nMinX;
          pt2.Y = nMinY1;
          pt3.Y = nMinY2;
        } else {
          nX = nMaxX;
          pt2.Y = nMaxY1;
          pt3.Y = nMaxY2;
        }
      } else if (bFindMax) {
        nX = nMaxX;
        pt2.Y = nMaxY1;
        pt3.Y = nMaxY2;
      } else if (bFindMin) {
        nX = nMinX;
        pt2.Y = nMinY1;
        pt3.Y = nMinY2;
      } else if (bFindMaxAlt && bFindMinAlt) {
        if (nMaxAltX - nX > nX - nMinAltX) {
          nX = nMinAltX;
          pt2.Y = nMinAltY1;
          pt3.Y = nMinAltY2;
        } else {
          nX = nMaxAltX;
          pt2.Y = nMaxAltY1;
          pt3.Y = nMaxAltY2;
        }
      } else {
        nX = (f.X + t.X) / 2;
      }


      // Six-point path: port, down to the start row, across to the column, along the column,
      // across to pt3, down into t.
      Point[] retv = new Point[6];
      retv[0] = pt1;
      retv[1] = pt2;
      retv[2] = new Point(nX, pt2.Y);
      retv[3] = new Point(nX, pt3.Y);
      retv[4] = pt3;
      retv[5] = pt4;
      return retv;

    }



    /// <summary>
    /// Routes a line that leaves f heading left and enters t from above. p2 is 10 left of f and p3
    /// is 10 above t. The quick check returns an L through (t.X, f.Y) in any of three cases. One is
    /// t left of f with f on p3's row. Another is t up to 100 right and less than 50 below. The
    /// third is t below f with both the drop and the horizontal run clear of units; &amp;&amp;
    /// binds tighter than ||.
    /// </summary>
    public Point[] CalcLinkPathJO(List<Rectangle> region, Point f, Point t) {
      //下面的代码是计算对象元的情况的，那种从某个对象向上出发，但是位置大概在主程序段的左边，这样就必须要绕
      Point p1 = f;
      Point p2 = new Point(f.X - 10, f.Y);
      Point p3 = new Point(t.X, t.Y - 10);
      Point p4 = t;
      if (p4.X < p1.X && f.Y == p3.Y || (p4.X > p1.X && p4.X - p1.X < 100 && p4.Y > p1.Y && p4.Y - p1.Y < 50
        || p4.Y > p1.Y && !IsIntersect(region, CommonFunctions.NormalRect(new Rectangle(new Point(p3.X - 1, p2.Y), new Size(2, p3.Y - p1.Y))))
        && !IsIntersect(region, CommonFunctions.NormalRect(new Rectangle(new Point(p2.X, p2.Y - 1), new Size(p4.X - p2.X, 2)))))) {
        return new Point[] { p1, new Point(p3.X, p2.Y), p4 };
      }
      //生成某个网格的竖线的候选
      int nX = f.X;
      RectangleCollection rcTest = new RectangleCollection(region);
      RectangleCollection rcTestV = new RectangleCollection(AllVRect);
      RectangleCollection rcTestH = new RectangleCollection(AllHRect);

      int nMaxP = this.window.Width;
      int nMaxN = this.window.Width;
      bool bFind = false;
      bool bFindNegative = false;
      for (int nIndex = nX; nIndex > 0; ) {
        if (5 - nIndex % 5 != 0) {
          nIndex += nIndex % 5;
        }
        Point pts = new Point(nIndex, p2.Y);
        Point pte = new Point(nIndex, p3.Y);
        Rectangle rtTest = CommonFunctions.NormalRect(new Rectangle(nIndex - 1, pts.Y, 2, pte.Y - pts.Y));
        if (!rcTest.IsIntersect(rtTest) && !rcTestV.IsIntersect(rtTest)
          && !rcTestH.IsIntersect(rtTest)) {
          nMaxP = nIndex;
          bFind = true;
          break;
        } else if (!rcTest.IsIntersect(rtTest) && !rcTestV.IsIntersect(rtTest) && !bFindNegative) {
          nMaxN = nIndex;
          bFindNegative = true;
        }
        if (nIndex == nX &&
          nX % 5 != 0
          )
          nIndex -= 5 - nX % 5;

        nIndex -= 5;
      }
      if (bFind) {
        nX = nMaxP;
      } else if (bFindNegative) {
        nX = nMaxN;
      }
      //目标直线，也就是从线路绕弯子到目标单元的线路，注意这条线路的下方是不允许有元素穿越的，看起来是必须贴着目标对象的上面或者下面的
      Rectangle rtEnd = CommonFunctions.GetLineRect(p3, new Point(nX, p3.Y));

      while (rcTestH.IsIntersect(rtEnd)) {
        p3.Y -= 5;
        rtEnd = CommonFunctions.GetLineRect(p3, new Point(nX, p3.Y));
      }
      // Five-point path: across to the column, along it, across to p3, then down into t.
      return new Point[] { p1, new Point(nX, p1.Y), new Point(nX, p3.Y), p3, p4 };

    }

    /// <summary>
    /// Routes a line that leaves f heading right and enters t from above. p2 is 15 right of f and
    /// p3 is 15 above t. The quick L check matches CalcLinkPathJO's, except its first case needs t
    /// right of f.
    /// </summary>
    public Point[] CalcLinkPathSO(List<Rectangle> region, Point f, Point t) {
      RectangleCollection rcTest = new RectangleCollection(region);
      RectangleCollection rcTestV = new RectangleCollection(AllVRect);
      RectangleCollection rcTestH = new RectangleCollection(AllHRect);
      RectangleCollection rcTestAll = new RectangleCollection();
      rcTestAll.AddRange(rcTest);
      rcTestAll.AddRange(rcTestV);
      rcTestAll.AddRange(rcTestH);


      Point p1 = f;
      Point p2 = new Point(f.X + 15, f.Y);
      Point p3 = new Point(t.X, t.Y - 15);
      Point p4 = t;
      if (p4.X > p1.X && f.Y == p3.Y || (p4.X > p1.X && p4.X - p1.X < 100 && p4.Y > p1.Y && p4.Y - p1.Y < 50
        || p4.Y > p1.Y && !IsIntersect(region, CommonFunctions.NormalRect(new Rectangle(new Point(p3.X - 1, p2.Y), new Size(2, p3.Y - p1.Y))))
        && !IsIntersect(region, CommonFunctions.NormalRect(new Rectangle(new Point(p2.X, p2.Y - 1), new Size(p4.X - p2.X, 2)))))) {
        return new Point[] { p1, new Point(p3.X, p2.Y), p4 };
      }
      //生成某个网格的竖线的候选
      int nX = f.X;
      // The search area is the content extent plus 100 in each direction.
      Rectangle c = this.ContentRect;
      c.Width += 100;
      c.Height += 100;
      int nMidN = c.Width;
      int nMaxN = c.Width;
      int nMidMinY = 0;
      int nMidMaxY = 0;
      bool bFindMid = false;
      bool bFindNegative = false;
      Point[] check = new Point[4];
      check[0] = p2;
      // Columns are tried from p2.X rightward in steps of 15, with no grid snapping.
      for (int nIndex = p2.X; nIndex < c.Width; nIndex += 15) {
        check[1] = new Point(nIndex, p2.Y);
        int nBegin = p2.Y;
        if (p3.Y < p2.Y) {
          nBegin = p3.Y;
        }
        int nY = nBegin;
        // When p3 lies below p2, rows run from p2.Y down to p3.Y in steps of 15. For example, p2.Y
        // = 100 and p3.Y = 160 give 100, 115, 130, 145, 160. Otherwise rows start at p3.Y and rise
        // while the next one stays at or above 0.
        while ((p3.Y > p2.Y || nY - 15 >= 0) && (p3.Y <= p2.Y || nY <= p3.Y)) {
          check[2] = new Point(nIndex, nY);
          check[3] = new Point(p3.X, nY);
          // The first row that avoids units and only crosses lines at right angles is kept as a
          // fallback.
          if (!bFindNegative && !(rcTest.IsIntersect(check) || rcTest.IsIntersect(check[3], p3) || rcTestV.IsIntersect(check[1], check[2])
            || rcTestH.IsIntersect(check[0], check[1]) || rcTestH.IsIntersect(check[2], check[3]))) {
            bFindNegative = true;
            nMaxN = nIndex;
            nMidMaxY = nY;
          }
          // A row that avoids units and all line rectangles, and whose final drop to t avoids
          // units, ends the search.
          if (rcTestAll.IsIntersect(check) || rcTest.IsIntersect(check[3], p4)) {

          } else {
            bFindMid = true;
            nMidMinY = nY;
            nMidN = nIndex;
            break;
          }
          if (p3.Y > p2.Y) {
            nY += 15;
          } else {
            nY -= 15;
          }
        }

        if (bFindMid) {
          break;
        }

      }
      // With nothing found, the column is p2.X and the row is p3.Y.
      int nMidX = p2.X;
      int nMidY = p3.Y;
      if (bFindNegative) {
        nMidX = nMaxN;
        nMidY = nMidMaxY;
      }
      if (bFindMid) {
        nMidX = nMidN;
        nMidY = nMidMinY;
      }
      // Five-point path: across to the column, along it to the chosen row, across to t.X, then
      // down into t.
      return new Point[] { p1, new Point(nMidX, p1.Y), new Point(nMidX, nMidY), new Point(p3.X, nMidY), p4 };
    }
    /// <summary>
    /// Builds a new list on every read, from the vertical segment rectangles of every LinkLine.
    /// Callers read it once and keep the result. Lines with no VRegion are skipped.
    /// </summary>
    public List<Rectangle> AllVRect {
      get {
        List<Rectangle> all = new List<Rectangle>();
        foreach (CanvasItem item in this.items) {
          if (!(item is LinkLine)) continue;
          List<Rectangle> region = ((LinkLine)item).VRegion;
          if (region == null) continue;
          foreach (Rectangle rt in region) {
            all.Add(rt);
          }
        }
        return all;
      }
    }
    /// <summary>
    /// Same as AllVRect, but for the horizontal segment rectangles.
    /// </summary>
    public List<Rectangle> AllHRect {
      get {
        List<Rectangle> all = new List<Rectangle>();
        foreach (CanvasItem item in this.items) {
          if (!(item is LinkLine)) continue;
          List<Rectangle> region = ((LinkLine)item).HRegion;
          if (region == null) continue;
          foreach (Rectangle rt in region) {
            all.Add(rt);
          }
        }
        return all;
      }
    }

    /// <summary>
    /// Only items whose exact type is ProgUnit count; subclasses do not. Each rectangle is widened
    /// by 10 on the left and right and shrunk by 1 at the top and bottom. Example: (100,50,80,40)
    /// becomes (90,51,100,38).
    /// </summary>
    public List<Rectangle> UnitRegion() {
      List<Rectangle> unitregion = new List<Rectangle>();
      foreach (CanvasItem item in items) {
        if (item.GetType() == typeof(ProgUnit)) {
          Rectangle rt = item.BoundRect;
          rt = CommonFunctions.NormalRect(rt);
          rt.Inflate(10, -1);
          unitregion.Add(rt);
        }
      }
      return unitregion;
    }
    /// <summary>
    /// 计算两个节点之间的一条路径，也就是一个线条的所有的路径
    /// </summary>
    /// <param name="f"></param>
    /// <param name="t"></param>
    /// <param name="fromMain">是否来自主程序</param>
    /// <returns></returns>
    public Point[] CalcLinkPath(Point f, Point t, bool fromMain) {

      List<Rectangle> region = UnitRegion();
      if (fromMain)
        return CalcLinkPathMO(region, f, t);
      else
        return CalcLinkPathSO(region, f, t);
    }
    #endregion

    #region Draw Function
    /// <summary>
    /// 负责绘制图的吧功能的函数
    /// </summary>
    /// <param name="dc"></param>
    public void Draw(Graphics dc) {

      RectangleF rcf = dc.VisibleClipBounds;
      Rectangle rt = new Rectangle((int)rcf.Left, (int)rcf.Top, (int)rcf.Right - (int)rcf.Left, (int)rcf.Bottom - (int)rcf.Top);
      //填写背景色
      SolidBrush sobr = new SolidBrush(Color.FromArgb(240, 240, 240));
      dc.FillRectangle(sobr, rcf);
      sobr.Dispose();
      //绘制网格
      if (drawBackgrid) {
        // The first grid line is snapped to a multiple of gridwidth, one cell before the clip.
        // Example: left 45, width 20 gives 45/20 = 2, then 40, then 20.
        int nX = rt.Left / gridwidth;
        nX *= gridwidth;
        nX -= gridwidth;
        int nY = rt.Top / gridwidth;
        nY *= gridwidth;
        nY -= gridwidth;
        Pen penBack = GlobalInfo.BackPen;
        for (int iy = nY; iy <= rt.Bottom; iy += gridwidth) {
          Point pt = new Point(rt.Left, iy);
          Point pt2 = new Point(rt.Right, iy);
          dc.DrawLine(penBack, pt, pt2);
        }
        for (int ix = nX; ix <= rt.Right; ix += gridwidth) {
          Point pt = new Point(ix, rt.Top);
          Point pt2 = new Point(ix, rt.Bottom);
          dc.DrawLine(penBack, pt, pt2);
        }
      }

      //绘制条目
      foreach (CanvasItem item in items) {
        Rectangle tr = rt;
        tr.Intersect(item.BoundRect);
        if (tr.IsEmpty) {
          continue;
        }
        if (!item.Hide)
          item.DrawItem(dc);
      }
    }
    #endregion
    #region Event Functions
    /// <summary>
    /// 框选区域
    /// </summary>
    public Rectangle SelectRect {
      get {
        return selectRect;

      }
      set {
        if (value != selectRect) {
          selectRect = CommonFunctions.NormalRect(value);
          UpdateGraph((Region)null);
        }
      }
    }
    #endregion
    #region interface function
    /// <summary>
    /// 返回画布上的所有的条目
    /// </summary>
    public List<CanvasItem> AllItems {
      get { return items; }
    }
    /// <summary>
    /// 返回或者设置当前选中的条目
    /// </summary>
    public List<CanvasItem> SelectedItems {
      get { return select_items; }
      set {
        StartUpdate();
        if (select_items != null) {
          foreach (CanvasItem item in select_items) {
            item.Style = DrawStyle.Regular;

          }
        }
        this.EndUpdate();
        select_items = value;
        if (select_items == null) {
          if (this.SelectChanged != null)
            SelectChanged(this.ProgramInstance);
        } else if (select_items.Count == 1 && select_items[0].GetType() == typeof(ProgUnit)) {
          if (this.SelectChanged != null)
            SelectChanged(((ProgUnit)select_items[0]).InstObject);
        }

        StartUpdate();
        if (select_items != null) {
          foreach (CanvasItem item in select_items) {
            item.Style = DrawStyle.Select;
          }
        }
        this.EndUpdate();
      }

    }
    /// <summary>
    /// 返回指定的矩形区域的图形图素
    /// </summary>
    /// <param name="rt"></param>
    /// <returns></returns>
    public void Select(Rectangle rt, bool bInclude) {

      List<CanvasItem> selected = SelectItemsByRect(rt, bInclude, typeof(ProgUnit));


      //然后，看看如果刚好选中了一条线的起始和结束点所引用的物件，则也要选中这条线
      if (selected != null && selected.Count >= 2) {
        foreach (CanvasItem citem in this.items) {
          if (citem is LinkLine) {
            LinkLine line = (LinkLine)citem;
            bool bFirst = false;
            bool bLast = false;
            foreach (CanvasItem jitem in selected) {       //判断线
              if (jitem is ProgUnit) {
                if (bFirst == false) {
                  if (line.StartUnit == jitem) {
                    bFirst = true;
                  }
                }
                if (bLast == false) {
                  if (line.EndUnit == jitem) {
                    bLast = true;
                  }
                }
                if (bFirst && bLast)
                  break;
              }
            }
            if (bFirst && bLast) {
              selected.Add(line);
            }
          }
        }
      }
      this.SelectedItems = selected;
    }
    /// <summary>
    /// 选中制定图形单元，并且会刷新选项卡
    /// </summary>
    /// <param name="item"></param>
    public void Select(CanvasItem item) {
      if (item != null) {
        List<CanvasItem> l = new List<CanvasItem>();
        l.Add(item);
        this.Select(l);
      }
    }
    /// <summary>
    /// 选中指定的列表，并且会刷新对话框
    /// </summary>
    /// <param name="itemlist"></param>
    public void Select(List<CanvasItem> itemlist) {
      if (SelectedItems == null) {
        SelectedItems = itemlist;
      } else {
        itemlist.AddRange(this.SelectedItems);
        SelectedItems = itemlist;
      }
    }
    /// <summary>
    /// 绘制背景网格
    /// </summary>
    public bool DrawBackgrid {
      get {
        return drawBackgrid;
      }
      set {
        drawBackgrid = value;
        window.Invalidate();
      }
    }
    /// <summary>
    /// Inside a batch, the bounds are only added to updateRegion. Outside, the document rect is
    /// recalculated if the item sticks out, and its bounds are repainted at once.
    /// </summary>
    public void UpdateItem(CanvasItem item) {
      if (inTrans) {            //如果在假脱机模式，就要当心崩溃问题
        if (updateRegion == null) {
          updateRegion = new Region();
        }
        updateRegion.Union(item.BoundRect);
      } else {
        if (!DocumentRect.Contains(item.BoundRect))
          CalcDocRect();
        UpdateGraph(item.BoundRect);
      }
    }
    public void UpdateGraph(Region rgn) {
      if (rgn == null) {
        window.Invalidate();
      } else {
        Matrix matr = new Matrix();
        matr.Scale(_scale, _scale);
        // The region is in document units and is scaled into window pixels before it is
        // invalidated; the caller's region is changed in place. It is kept inside the window,
        // as Windows does: an empty new Region() is infinite, and Mono would paint all of it.
        rgn.Transform(matr);
        rgn.Intersect(window.ClientRectangle);
        window.Invalidate(rgn);
      }
    }
    /// <summary>
    /// An empty rectangle repaints the whole window. The temporary region is disposed here, after
    /// UpdateGraph has transformed it in place.
    /// </summary>
    public void UpdateGraph(Rectangle rect) {
      if (rect.IsEmpty) {
        window.Invalidate();
      } else {
        Region rgn = new Region(rect);
        UpdateGraph(rgn);
        rgn.Dispose();
      }
    }
    /// <summary>
    /// The outermost call clears the reindex queue and opens one operation that collects every edit
    /// in the batch. Each call must be matched by EndUpdate.
    /// </summary>
    public void StartUpdate() {
      //假脱机更新数据，将所有的更新数据假脱机存放，用途是存放各组数据

      if (transLayer == 0) {
        _BlockItemsBeReAdd.Clear();   //初始状态的情况清空
        _CurrentOperation = new CommonOperation("Item Modify", this);     //对于一大片数据的操作，创建一个新的操作类，然后将那些记录全部记录在这个操作中
      }
      transLayer++;
      inTrans = true;
    }
    /// <summary>
    /// Returns at once when no batch is open, and inner levels only decrement. The outermost level
    /// commits the operation if it recorded anything. It then re-indexes queued items, recalculates
    /// the document rect, and repaints the collected region. inTrans is cleared last.
    /// </summary>
    public void EndUpdate() {
      if (!inTrans) return;
      transLayer--;
      if (transLayer != 0) {      //最底层的时候再说
        return;
      }

      if (_CurrentOperation != null && !_CurrentOperation.Empty)
        _moModifyList.AddOperation(_CurrentOperation);
      _CurrentOperation = null;

      foreach (CanvasItem item in _BlockItemsBeReAdd) {    //将那些需要重新装入的条目装入到最佳位置
        AddItemToBlock(item);
      }

      CalcDocRect();        //内部会更新GRAPH
      if (updateRegion != null) {
        UpdateGraph(updateRegion);
        updateRegion.Dispose();
        updateRegion = null;

      }
      inTrans = false;

    }
    /// <summary>
    /// 向图形中添加一个条目
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    internal bool AddItem(CanvasItem item) {

      if (this.RecordUndo) {
        if (_CurrentOperation == null) {
          _CurrentOperation = new CommonOperation("Add Item", this);
        }

        _CurrentOperation.StartOperation(null, CommonOperation.OperationType.Insert);      //如果是那种直接装入的状态的话，直接就记录操作
      }
      if (item == null || items.Contains(item)) return false;

      items.Add(item);
      if (inTrans) {

        if (!_BlockItemsBeReAdd.Contains(item)) {
          _BlockItemsBeReAdd.Add(item);
        }
      } else
        AddItemToBlock(item);
      item.ContentChangedEvent += OnContentChangedHandle;
      item.ContentPreChangeEvent += OnContentPreChangeHandle;

      // A later item with the same Id replaces the earlier entry.
      _dict[item.Id] = item;

      if (item.Canvas != this) {
        item.Canvas = this;
      }

      if (!inTrans)
        CalcDocRect();
      UpdateItem(item);

      if (this.RecordUndo) {
        _CurrentOperation.EndOperation(item);

        if (!inTrans) {
          _moModifyList.AddOperation(_CurrentOperation);
          _CurrentOperation = null;
        }
      }
      return true;
    }

    Dictionary<Guid, CanvasItem> _dict = new Dictionary<Guid, CanvasItem>();

    /// <summary>
    /// 根据指定的ID找到一个图形单元，如果未找到，则返回null
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    internal CanvasItem this[Guid id] {
      get {
        CanvasItem item = null;
        try {
          item = _dict[id];
        } catch {
          item = null;
        }
        return item;
      }
    }


    /// <summary>
    /// 指向复制粘贴时当前粘贴的对象，主要是用来构建宏路径地址的
    /// </summary>
    protected CanvasCopyData _ClipData = null;



    /// <summary>
    /// Undo/redo history; Undo and Redo replay it.
    /// </summary>
    protected ModifyList _moModifyList = new ModifyList();
    /// <summary>
    /// The open record that edits are collected into. It is null when nothing is pending.
    /// </summary>
    protected CommonOperation _CurrentOperation = null;



    /// <summary>
    /// 从图形元素中删除元素
    /// </summary>
    /// <param name="item"></param>
    public void RemoveItem(CanvasItem item) {
      if (this.RecordUndo) {
        if (_CurrentOperation == null) {
          _CurrentOperation = new CommonOperation("Remove Item", this);
        }

        _CurrentOperation.StartOperation(item, CommonOperation.OperationType.Remove);      //如果是那种直接装入的状态的话，直接就记录操作

        _CurrentOperation.EndOperation(item);
        if (!inTrans) {
          _moModifyList.AddOperation(_CurrentOperation);
          _CurrentOperation = null;
        }
      }
      RemoveItemFromBlock(item);
      if (item.GetType() == typeof(LinkLine)) {
        ((LinkLine)item).Disconnect();
      }

      _dict.Remove(item.Id);
      items.Remove(item);

      item.ContentPreChangeEvent -= OnContentPreChange;
      item.ContentChangedEvent -= OnContentChangedHandle;
      item.Parent = null;

      CalcDocRect();
      UpdateGraph(item.BoundRect);
    }


    /// <summary>
    /// The main progress is refused. Units whose instruction is among the progress's compiled
    /// instructions are removed, and then the progress itself. Units still pointing at it move to
    /// the main progress. The undo history is cleared afterwards.
    /// </summary>
    public bool RemoveProgress(Progress prog) {

      if (prog == null || prog.IsMain) return false;


      List<ProgUnit> removeList = new List<ProgUnit>();
      List<Instruction> insList = FSFlowLinker.Compile(prog);
      foreach (CanvasItem item in this.items) {
        if (item is ProgUnit) {
          ProgUnit unit = (ProgUnit)item;
          Instruction ins = unit.InstObject;
          if (ins != null) {
            if (insList.Contains(ins)) {
              removeList.Add(unit);
            }
          }
        }
      }
      foreach (ProgUnit unit in removeList) {
        this.RemoveUnit(unit);
      }
      removeList.Clear();
      this.ProgramInstance.RemoveProgress(prog);
      foreach (CanvasItem item in this.items) {
        if (!(item is ProgUnit)) continue;
        ProgUnit unit = (ProgUnit)item;
        if (unit.InstObject.OwnProgress == prog)
          unit.InstObject.OwnProgress = this.ProgramInstance.MainProgress;
      }


      this._moModifyList.Clear();
      return false;
    }

    /// <summary>
    /// Hides the unit and removes its instruction. Then its handles and lines are taken off the
    /// canvas. If its main output led to another unit, each former source is relinked to that
    /// unit's input, so A→X→B becomes A→B. Lines on the sub output are removed, not rerouted.
    /// </summary>
    public void RemoveUnit(ProgUnit unit) {
      if (unit == null) return;
      unit.Hide = true;
      unit.InstObject.Remove();
      LinkHandle handle = unit.Input;
      List<LinkLine> linelist = new List<LinkLine>();
      List<LinkHandle> fromhandle = new List<LinkHandle>();
      if (handle != null) {
        // Lines are removed in a second loop, after the enumeration of handle has finished.
        foreach (LinkLine line in handle) {
          fromhandle.Add(line.DotFrom);
          linelist.Add(line);
        }

        foreach (LinkLine line in linelist) {
          RemoveItem(line);
        }
        RemoveItem(handle);
      }

      handle = unit.MainOutput;
      if (handle != null) {
        LinkLine line = handle.LinkedLine;
        if (line != null) {
          if (line.EndUnit != null) {
            LinkHandle toHandle = line.EndUnit.Input;
            foreach (LinkHandle from in fromhandle) {
              LinkLine l = new LinkLine(from, toHandle);
              this.AddItem(l);
              l.UpdatePoints();
            }
          }
          RemoveItem(line);
        }
        RemoveItem(handle);
      } else {
        // With no main output, the incoming lines are removed instead of rerouted; those the input
        // handle already took away are not removed twice.
        foreach (LinkLine line in linelist) {
          if (this.Contains(line))
            RemoveItem(line);
        }
        linelist.Clear();
      }
      handle = unit.SubOutput;
      if (handle != null) {
        LinkLine line = handle.LinkedLine;
        if (line != null) {
          RemoveItem(line);
          line.Disconnect(handle);
        }
        RemoveItem(handle);
      }


      RemoveItem(unit);

    }
    /// <summary>
    /// 判断条目是否在图形里边，从而判断条目是否已经编辑过
    /// </summary>
    /// <returns></returns>
    public bool Contains(CanvasItem item) {
      return items.Contains(item);
    }

    /// <summary>
    /// 获得整体框的大小
    /// </summary>
    public Rectangle ContentRect {
      get {
        Rectangle r = new Rectangle(0, 0, 0, 0);
        int l = 0;
        int t = 0;
        int right = 0;
        int bot = 0;
        foreach (CanvasItem citem in items) {
          Rectangle itemRect = citem.BoundRect;
          right = Math.Max(right, itemRect.Right);
          bot = Math.Max(bot, itemRect.Bottom);
        }
        r = new Rectangle(l, t, right - l, bot - t);
        return r;
      }
    }

    /// <summary>
    /// While false, AddItem, RemoveItem and the pre-change hook record nothing. Undo, Redo and
    /// Import switch it off and back on.
    /// </summary>
    public bool RecordUndo {
      get {
        return _RecordUndo;
      }
      set {
        if (_RecordUndo != value) {
          _RecordUndo = value;
        }
      }
    }


    /// <summary>
    /// 重新计算所有的线路的数据
    /// </summary>
    public void CalcAllLine() {
      this.StartUpdate();
      foreach (CanvasItem item in items) {
        if (item is LinkLine) {
          ((LinkLine)item).UpdatePoints();
        }
      }
      this.EndUpdate();
    }
    /// <summary>
    /// 计算画布的整体大小
    /// </summary>
    public bool CalcDocRect() {
      Rectangle rt = ContentRect;
      Rectangle clientRect = rectScaled(new Rectangle(new Point(0, 0), window.Parent.ClientSize));
      // A zero client area, such as a minimized parent, falls back to the content size plus 100.
      if(clientRect.Width == 0 || clientRect.Height == 0) {
        clientRect.Width = rt.Width + 100;
        clientRect.Height = rt.Height + 100;
      }
      rt.Width = (rt.Width / clientRect.Width + 1) * clientRect.Width;
      rt.Height = (rt.Height / clientRect.Height + 1) * clientRect.Height;
      documentRect = rt;
      Size szCrt = new Size(posScaled(new Point(window.Size)));
      if (szCrt != this.documentRect.Size) {
        window.Size = new Size((int)(this.documentRect.Size.Width * _scale), (int)(this.documentRect.Size.Height * _scale));
        if (viewCenter.X + clientRect.Width / 2 > documentRect.Right)
          viewCenter.X = documentRect.Right - clientRect.Width / 2;
        if (viewCenter.Y + clientRect.Height / 2 > documentRect.Bottom)
          viewCenter.Y = documentRect.Bottom - clientRect.Height / 2;
        if (viewCenter.X - clientRect.Width / 2 < documentRect.Left)
          viewCenter.X = documentRect.Left + clientRect.Width / 2;
        if (viewCenter.Y - clientRect.Height / 2 < documentRect.Top)
          viewCenter.Y = documentRect.Top + clientRect.Height / 2;
        this.MoveWindow(viewCenter);
        return true;
      } else
        return false;

    }


    /// <summary>
    /// 调整窗口
    /// </summary>
    /// <param name="offset"></param>
    public void MoveWindow(Size offset) {

    }
    /// <summary>
    /// Stores the center, clamped so that a client-sized view stays inside documentRect. Only
    /// viewCenter is changed.
    /// </summary>
    public void MoveWindow(Point ptCenter) {
      Rectangle rt = window.ClientRectangle;
      viewCenter = ptCenter;
      if (viewCenter.X + rt.Width / 2 > documentRect.Right)
        viewCenter.X = documentRect.Right - rt.Width / 2;
      if (viewCenter.Y + rt.Height / 2 > documentRect.Bottom)
        viewCenter.Y = documentRect.Bottom - rt.Height / 2;
      if (viewCenter.X - rt.Width / 2 < documentRect.Left)
        viewCenter.X = documentRect.Left + rt.Width / 2;
      if (viewCenter.Y - rt.Height / 2 < documentRect.Top)
        viewCenter.Y = documentRect.Top + rt.Height / 2;
    }

    public Rectangle DocumentRect { get { return this.documentRect; } }


    /// <summary>
    /// 调准GRAPH的DC使得画图能够正常画就是缩放一下
    /// </summary>
    /// <param name="dc"></param>
    public void PrepareDC(Graphics dc) {
      dc.ScaleTransform(_scale, _scale);
    }

    /// <summary>
    /// The setter rebuilds the off-screen bitmap, recalculates the document rect (which resizes the
    /// control), and repaints everything.
    /// </summary>
    public float Scale {
      get { return _scale; }
      set {
        _scale = value;

        this.Window_OnResize(null, null);
        CalcDocRect();
        window.Invalidate();
      }
    }


    /// <summary>
    /// 从指定的点吸附一个句柄出来，如果弄不到了 就返回null，弄不到:表示
    /// 已经在该范围内(也就是参数range宽度范围之内)没有其他的句柄了
    /// </summary>
    /// <param name="pos">查找的位置</param>
    /// <param name="range">范围的半径,0表示不限范围</param>
    /// <returns></returns>
    public LinkHandle NearHandle(Point pos, int range) {

      LinkHandle retv = null;
      double minDistance = 0;
      Rectangle rt = new Rectangle(pos.X - 5, pos.Y - 5, 10, 10);
      List<CanvasBlock> blocks = GetBlocks(rt, false);
      List<CanvasItem> handles = new List<CanvasItem>();
      foreach (CanvasBlock block in blocks) {
        foreach (CanvasItem item in block) {
          if (handles.Contains(item) || !(item is LinkHandle))
            continue;
          else
            handles.Add(item);
        }
      }
      if (handles.Count == 0) return null;
      foreach (CanvasItem item in handles) {
        if (retv == null) {
          retv = (LinkHandle)item;
          minDistance = CanvasGraph.Distance(retv.Pos, pos);
        } else {
          if (minDistance > CanvasGraph.Distance(item.Pos, pos)) {
            retv = (LinkHandle)item;
            minDistance = CanvasGraph.Distance(retv.Pos, pos);
          }
        }
      }
      if (range != 0) {
        if (range >= minDistance) {
          return retv;
        } else {
          return null;
        }
      }
      return retv;
    }


    /// <summary>
    /// Returns the first exact LinkLine whose HitTest matches the 10x10 square around pos, or null.
    /// </summary>
    public LinkLine NearLine(Point pos) {
      Rectangle rt = new Rectangle(pos.X - 5, pos.Y - 5, 10, 10);
      List<CanvasItem> lines = SelectItemsByRect(rt, false, typeof(LinkLine));

      if (lines != null && lines.Count > 0) {
        return (LinkLine)lines[0];

      }

      return null;
    }

    /// <summary>
    /// 根据ID查找
    /// </summary>
    /// <param name="sID"></param>
    /// <returns></returns>
    public CanvasItem FindItemByID(string sID) {
      if (sID == null || sID.Length == 0)
        return null;

      Guid ID = new Guid(sID);

      return this.FindItemByID(ID);
    }

    /// <summary>
    /// 根据ID查找
    /// </summary>
    /// <param name="ID"></param>
    /// <returns></returns>
    public CanvasItem FindItemByID(Guid ID) {
      if (_dict.ContainsKey(ID))
        return _dict[ID];
      else
        return null;
    }

    /// <summary>
    /// Writes to GraphPath when it is set, and otherwise to the install folder. The overwrite
    /// prompt checks the bare program name. Save(string) adds ".gra" to the XML file name.
    /// </summary>
    public void Save() {

      string sPath = DorveNia.CommonFunctions.InstallPath + "programs\\";

      if (this.GraphPath != null && this.GraphPath.Length > 0) {
        sPath = this.GraphPath;
      }

      string fileName = sPath + this.ProgramInstance.Name;
      if (System.IO.File.Exists(fileName)) {
        if (DialogResult.Cancel == MessageBox.Show("File " + fileName + " Exists，override?", "Save", MessageBoxButtons.OKCancel))
          return;
      }


      this.Save(fileName);

      this.UnSaved = false;
    }

    protected string _originPath = null;

    /// <summary>
    /// A folder that does not exist is ignored. A trailing backslash is added unless the path
    /// already ends with a separator.
    /// </summary>
    public string GraphPath {
      get { return _originPath; }
      set {
        if (System.IO.Directory.Exists(value)) {
          _originPath = value;
          if (_originPath.Substring(_originPath.Length - 1) != "\\" && _originPath.Substring(_originPath.Length - 1) != "/")
            _originPath += "\\";

        }
      }
    }

    /// <summary>
    /// The program is saved under the given name first. Each item then gets its own Item element
    /// under a CanvasGraph root naming the program. LinkLines with neither end unit are left out.
    /// ".gra" is appended unless the name already ends with it, in any case.
    /// </summary>
    public void Save(string filename) {

      XmlDocument xDoc = new XmlDocument();
      XmlElement eleRoot = xDoc.CreateElement("CanvasGraph");
      xDoc.AppendChild(eleRoot);
      eleRoot.SetAttribute("Program", this.ProgramInstance.Name);

      this.ProgramInstance.Save(filename);
      foreach (CanvasItem item in items) {
        if (item.GetType() == typeof(LinkLine) && ((LinkLine)item).StartUnit == null && ((LinkLine)item).EndUnit == null) {
          continue;
        }
        XmlElement xele = xDoc.CreateElement("Item");
        eleRoot.AppendChild(xele);
        item.Save(xele);
      }
      if (!(filename.Length > 4 && filename.Substring(filename.Length - 4).ToLower() == ".gra")) {
        filename += ".gra";
      }
      xDoc.Save(filename);
      this.UnSaved = false;
    }
    /// <summary>
    /// Pastes instructions and items from eleDoc into the main progress. Items are created in one
    /// pass and loaded in a second, so references by ID can resolve. Undo recording is off
    /// meanwhile, and one Insert record per item is added to the batch operation afterwards. The
    /// pasted group, except handles, is selected and moved by the screen point pos minus offset,
    /// then grid-snapped.
    /// </summary>
    public void Import(System.Xml.XmlDocument eleDoc, Size offset, Point pos) {

      this.StartUpdate();

      List<CanvasItem> selected = new List<CanvasItem>();

      XmlNodeList insnodes = eleDoc.GetElementsByTagName("Instruction");

      //根据编亏，粘贴整个的序列过去
      foreach (XmlNode xnode in insnodes) {
        XmlElement xele = (XmlElement)xnode;
        // "Sub Return" and "Int Return" are loaded as "End".
        if (xele.GetAttribute("Type") == "Sub Return" || xele.GetAttribute("Type") == "Int Return")   //如果是号曲返回，要修改，以后统一都是END  不再区分这两个了
          xele.SetAttribute("Type", "End");
        Instruction inst = Instruction.Load(_program.MainProgress, xele);      //这里边会自动装入到FLOW里边
        inst.OwnProgress = _program.MainProgress;
      }
      ////然后装入条目
      CanvasItem item = null;
      XmlNodeList itemList = eleDoc.GetElementsByTagName("Item");  //载入所有的数据
      this.RecordUndo = false;
      List<CanvasItem> all = new List<CanvasItem>();

      foreach (XmlNode xnode in itemList) {
        XmlElement xele = (XmlElement)xnode;
        item = CanvasItem.CreateItemFromXml(xele, this);
        if (item == null)
          continue;
        AddItem(item);
        all.Add(item);
        if (!(item is LinkHandle))
          selected.Add(item);
      }
      //已经创建所有的ITEM了
      Size pastePos = new Size(this.posScaled(window.PointToClient(pos)));

      foreach (XmlNode xnode in itemList) {
        XmlElement xele = (XmlElement)xnode;
        Guid ID = new Guid(xele.GetAttribute("ID"));
        if (_dict.ContainsKey(ID)) {
          item = _dict[ID];
          if (item != null) {
            item.Load(xele);
          }
        }
      }


      this.RecordUndo = true;
      foreach (CanvasItem i in all) {
        this._CurrentOperation.StartOperation(null, CommonOperation.OperationType.Insert);
        this._CurrentOperation.EndOperation(i);

      }
      this.SelectedItems = selected;
      this.EndUpdate();
      // Runs after EndUpdate, so the outline uses the final item bounds.
      this.StartMove();
      this.MoveSelect(pastePos - offset);

      this.EndMove();
    }



    public bool CanUndo {
      get { return this._moModifyList.CanUndo; }
    }
    public bool CanRedo {
      get { return this._moModifyList.CanRedo; }
    }

    public void ClearUndo() {
      this._moModifyList.Clear();
    }
    /// <summary>
    /// 撤销
    /// </summary>
    public void Undo() {
      this.RecordUndo = false;
      if (this._moModifyList.CanUndo) {
        _moModifyList.Undo();
      }
      this.RecordUndo = true;
    }
    /// <summary>
    /// 重做
    /// </summary>
    public void Redo() {
      this.RecordUndo = false;
      if (this._moModifyList.CanRedo) {
        this._moModifyList.Redo();
      }
      this.RecordUndo = true;
    }

    /// <summary>
    /// 装入图档
    /// </summary>
    /// <param name="filename"></param>
    public void Load(string filename) {
      string fname = filename;
      if (filename.Length > 4 && filename.Substring(filename.Length - 4).ToLower() == ".gra") {
        fname = filename.Substring(0, filename.Length - 4) + ".prg";
      }
      string name = filename;
      if (name.Contains(".gra")) {
        name = name.Replace(".gra", "");
      }
      if (name.Contains("/")) {
        name = name.Substring(name.LastIndexOf('/') + 1);
      }
      if (name.Contains("\\")) {
        name = name.Substring(name.LastIndexOf('\\') + 1);
      }
      if (this._program == null) {
        _program = new Program(name);
      } else {
        _program.Name = name;
      }
      _program.Load(fname);

      XmlDocument xDoc = new XmlDocument();
      xDoc.XmlResolver = null;
      xDoc.Load(filename);
      XmlNodeList itemList = xDoc.DocumentElement.GetElementsByTagName("Item");		//存放条目的结点列表
      this.StartUpdate();
      //先创建所有的条目
      foreach (System.Xml.XmlNode xnode in itemList) {
        XmlElement xele = (XmlElement)xnode;
        CanvasItem item = CanvasItem.CreateItemFromXml(xele, this);
        if (item == null)
          continue;
        this.AddItem(item);
      }

      //载入所有的数据
      foreach (System.Xml.XmlNode xnode in itemList) {
        XmlElement xele = (XmlElement)xnode;
        Guid ID = new Guid(xele.GetAttribute("ID"));
        if (_dict.ContainsKey(ID)) {
          CanvasItem item = _dict[ID];
          if (item != null) {
            item.Load(xele);
          }
        }
      }
      //存档，然后更新所有的线路，这个时候才需要
      foreach (CanvasItem item in items) {
        if (item is LinkLine) {
          if (((LinkLine)item).PositionNotLoaded) {
            ((LinkLine)item).UpdatePoints();
          }

        }
      }
      this.EndUpdate();
      this.UnSaved = false;
    }

    /// <summary>
    /// 当前活动的工具
    /// </summary>
    public OperatorTool CurrentTool {
      get {
        if (this.toolStack != null)
          return toolStack.Peek();
        return null;
      }

      // null pops the top tool and reactivates the one below, unless only the base tool is left. A
      // non-null tool pops back to the base, deactivates the base unless it is the same object,
      // and is then pushed and activated. ToolChanged is skipped only when a null request is
      // ignored.
      set {
        if (value == null) {
          if (toolStack.Count == 1) {//必须保持最基本的工具
            return;
          }
          OperatorTool ot = toolStack.Pop();
          ot.Inactivate();
          toolStack.Peek().Activate();
        } else {
          while (toolStack.Count > 1) { //移动工具，缩放工具是待命的不能弹出
            toolStack.Pop().Inactivate();
          }
          if (toolStack.Count > 0 && toolStack.Peek() != value) {
            toolStack.Peek().Inactivate();
          }
          value.Canvas = this;
          toolStack.Push(value);
          value.Activate();
        }

        if (ToolChanged != null)
          ToolChanged(this, this.CurrentTool);
      }
    }



    /// <summary>
    /// 找到那些占据了指定矩形的条目
    /// </summary>
    /// <param name="rect">指定的矩形</param>
    /// <param name="include">是否包含</param>
    /// <returns></returns>
    public List<CanvasItem> SelectItemsByRect(Rectangle rect, bool include, Type itemtype) {

      List<CanvasItem> itemlist = new List<CanvasItem>();
      List<CanvasBlock> blocks = GetBlocks(rect, false);
      List<CanvasItem> candidates = new List<CanvasItem>();
      foreach (CanvasBlock block in blocks) {
        foreach (CanvasItem item in block) {
          if (candidates.Contains(item) || (itemtype != item.GetType() && itemtype != null))
            continue;
          candidates.Add(item);
        }
      }

      //判断candidates里边的那些图形在矩形里边
      foreach (CanvasItem item in candidates) {
        if (item.Hide)
          continue;
        bool bSelected = false;
        if (include) {
          if (rect.Contains(item.BoundRect)) {
            bSelected = true;
          }
        } else {
          if (item is LinkLine) {
            bSelected = ((LinkLine)item).HitTest(rect);
          } else {
            if (rect.IntersectsWith(item.BoundRect)) {
              bSelected = true;
            }
          }
        }
        if (bSelected) {
          if (itemlist.Contains(item))
            continue;
          itemlist.Add(item);

        }

      }
      if (itemlist.Count <= 0) return null;
      return itemlist;
    }




    /// <summary>
    /// 窗口绘制函数
    /// </summary>
    /// <param name="sender">引发消息的发送者</param>
    /// <param name="e">绘图参数对象</param>
    public void Window_OnPaint(object sender, PaintEventArgs e) {

      // Mono can paint an empty clip, and a bitmap of that size cannot be made.
      if (e == null || e.ClipRectangle.Width == 0 || e.ClipRectangle.Height == 0) return;


      _tempDrawCounter++;
      Rectangle rt = new Rectangle(0, 0, e.ClipRectangle.Width, e.ClipRectangle.Height);
      // Nothing is painted until Window_OnResize has created buffer.
      if (buffer != null) {
        //重新绘制背景图片
        if (inDrag && !(this.CurrentTool is LineCreator) && imgClip != null && imgClip.Height == e.ClipRectangle.Height && imgClip.Width == e.ClipRectangle.Width) {
          ;
        } else {

          if (imgClip != null) {
            imgClip.Dispose();
            imgClip = null;
          }

          // The clip is widened by 30 pixels on each side and converted to document units, because
          // buffer is scaled.
          Rectangle reBuffer = e.ClipRectangle;
          reBuffer.Inflate(30, 30);
          buffer.SetClip(rectScaled(reBuffer));
          this.Draw(buffer);

          // Only the clip area of the full-document bitmap is copied out, then drawn at the clip
          // position.
          imgClip = new Bitmap(e.ClipRectangle.Width, e.ClipRectangle.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
          Graphics gr = Graphics.FromImage(imgClip);
          gr.DrawImage(imgGraph, rt, e.ClipRectangle, GraphicsUnit.Pixel);
          gr.Dispose();
        }

        e.Graphics.DrawImage(imgClip, e.ClipRectangle, rt, GraphicsUnit.Pixel);


        // The overlays are drawn on the scaled screen graphics in document units, on top of the
        // copied image.
        this.PrepareDC(e.Graphics);
        Graphics g = e.Graphics;

        //绘制选择框
        if (!selectRect.IsEmpty) {
          Color cor = Color.FromArgb(10, 10, 200);
          Pen p = new Pen(cor);
          g.DrawRectangle(p, selectRect);
          p.Dispose();
        }

        if (!_MoveRectangle.IsEmpty) {
          Color cor = Color.FromArgb(77, 111, 20);
          Pen p = new Pen(cor);

          g.DrawRectangle(p, _MoveRectangle);
          p.Dispose();
        }




      }


    }

    /// <summary>
    /// Only text data is accepted, and it is looked up as an instruction type name. A known type
    /// replaces the active tool with an InsertTool and starts its drag at the document point.
    /// </summary>
    public void Window_OnDragEnter(object sender, DragEventArgs e) {
      if (!e.Data.GetDataPresent(DataFormats.Text)) return;//如果拖入的不是文本，即不是作为条目的指令名称的话，就Return
      e.Effect = DragDropEffects.Copy;
      string itemname = (string)e.Data.GetData("Text");

      InstructionTypeInfo iti = QuaviVio.SystemInfomation.InstructionTypeBase.Instance.TypeByName(itemname);
      if (iti == null) return;
      CurrentTool = null;
      CurrentTool = new InsertTool(this, iti);

      Point pos = posScaled(window.PointToClient(new Point(e.X, e.Y)));
      this.CurrentTool.OnDragStart(pos, null);
    }

    /// <summary>
    /// Leaving the control deactivates a pending InsertTool.
    /// </summary>
    private void wndView_DragLeave(object sender, EventArgs e) {
      if (CurrentTool.GetType() == typeof(InsertTool)) {
        CurrentTool.Actived = false;

      }
    }

    public void Window_OnDragDrop(object sender, DragEventArgs e) {
      if (CurrentTool.GetType() == typeof(InsertTool)) {




        Point pos = posScaled(window.PointToClient(new Point(e.X, e.Y)));
        this.CurrentTool.OnDragEnd(pos, null);
        //鼠标松手


      }
    }
    public void Window_OnDragOver(object sender, DragEventArgs e) {
      if (this.CurrentTool.GetType() == typeof(InsertTool)) {

        Point pos = window.PointToClient(new Point(e.X, e.Y));

        this.CurrentTool.OnDragging(pos, null);
      }

    }



    //镜头看见放大缩小
    public Point posScaled(Point pt) {

      int m_pt_x = (int)((pt.X) / _scale);
      int m_pt_y = (int)((pt.Y) / _scale);
      return new Point(m_pt_x, m_pt_y);
    }
    public Point posScaled(int oX, int oY) {

      int m_pt_x = (int)((oX) / _scale);
      int m_pt_y = (int)((oY) / _scale);
      return new Point(m_pt_x, m_pt_y);
    }

    /// <summary>
    /// Each field is divided on its own, so position and size truncate separately.
    /// </summary>
    public Rectangle rectScaled(Rectangle rt) {

      int m_pt_x = (int)((rt.Left) / _scale);
      int m_pt_y = (int)((rt.Top) / _scale);
      int width = (int)((rt.Width) / _scale);
      int height = (int)((rt.Height) / _scale);
      return new Rectangle(m_pt_x, m_pt_y, width, height);
    }


    /// <summary>
    /// With no left button held, moves go to the tool as a hover. With the button held, a drag
    /// starts once the pointer is more than 5 units from the start in either axis: (104,103) from
    /// (100,100) does not start one, (106,100) does. During a drag, the tool gets the point inside
    /// the view. Outside the view, _scroll is set and the tool gets the cursor position.
    /// </summary>
    public void Window_OnMouseMove(object sender, MouseEventArgs e) {
      //当前位置


      Point posCurrent = posScaled(e.X, e.Y);


      if (!dragStartPoint.IsEmpty) {//有行为主体

        //行为距离
        Size ptDis = new Size(posCurrent - new Size(dragStartPoint));




        if (inDrag) {
          //判断，相当于中继器功能，拖拽对象，将初始点检测给目标对象

          Rectangle area = rectScaled(window.ClientRectangle);

          Size dis = new Size(this.posScaled(window.PointToClient(window.PointToScreen(area.Location))));

          area.Offset(new Point(dis));
          //判断触发条件，需要确定鼠标轨迹的滚动位置，

          if (area.Contains(posCurrent)) { //点击为当前字段的时候状态下

            this.CurrentTool.OnDragging(posCurrent, null);

            this._scroll = new Size(0, 0);
          } else {                 //点击为区域的行为

            int x = 0;
            int y = 0;

            if (posCurrent.X < area.Left && posCurrent.X >= 0)        //大于读取块的位置
              x = posCurrent.X - area.Left;
            else if (posCurrent.X > area.Right)
              x = posCurrent.X - area.Right;


            if (posCurrent.Y < area.Top && posCurrent.Y >= 0)
              y = posCurrent.Y - area.Top;
            else if (posCurrent.Y > area.Bottom)
              y = posCurrent.Y - area.Bottom;

            // Negative when the pointer is past the left or top edge, positive when past the right
            // or bottom.
            this._scroll = new Size(x, y);              //鼠标超出范围就会有滚动的功能

            if (this._scroll != new Size(0, 0)) {

              Point ptCur = posScaled(window.PointToClient(Cursor.Position));
              this.CurrentTool.OnDragging(ptCur, null);        //把当前鼠标的新位置发给工具
            }
          }

        } else {
          if (!(Math.Abs(ptDis.Width) <= 5 && Math.Abs(ptDis.Height) <= 5))//拖拽条件
          {
            this.CurrentTool.OnDragStart(dragStartPoint, null);//起初化POINT
            _tempDrawCounter = 0;
            _tempDragCounter = 0;
            inDrag = true;
            // Capturing the mouse keeps moves and the release coming while the pointer is outside
            // the control.
            window.Capture = true;//捕捉坐标信息
          }
        }
      } else {
        //这条线路就无限制的连接
        this.CurrentTool.OnMouseMove(posCurrent);
      }
    }



    private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
      if (bTimerStop)
        return;
    }

    /// <summary>
    /// A left press stores the document point as the drag start and tells the tool. A right press
    /// outside a drag drops the top tool and raises OnContentMenu with the screen cursor position.
    /// </summary>
    private void wndView_MouseDown(object sender, MouseEventArgs e) {
      this._tmpMousePoint = e.Location;

      if (e.Button == MouseButtons.Left) {
        dragStartPoint = posScaled(e.X, e.Y);

        this.CurrentTool.OnMouseDown(dragStartPoint);
      }

      if (e.Button == MouseButtons.Right && !inDrag) {

        this.CurrentTool = null;
        if (OnContentMenu != null)
          OnContentMenu(Cursor.Position);
      }
    }

    private Point _tmpMousePoint = new Point();

    /// <summary>
    /// A left release after a drag ends it. Otherwise it counts as a click: a 4x4 pixel square is
    /// hit-tested for any type, and the first hit or the blank point goes to the tool.
    /// dragStartPoint is then cleared.
    /// </summary>
    private void wndView_MouseUp(object sender, MouseEventArgs e) {
      Point pos = posScaled(e.X, e.Y);

      if (inDrag && e.Button == MouseButtons.Left) {
        window.Capture = false;
        inDrag = false;
        this.CurrentTool.OnDragEnd(pos, null);
        //鼠标松手
      } else {
        if (e.Button == MouseButtons.Left) {
          Rectangle rtTest = new Rectangle(e.X - 2, e.Y - 2, 4, 4);
          rtTest = this.rectScaled(rtTest);
          List<CanvasItem> citems = this.SelectItemsByRect(rtTest, false, null);
          if (citems != null && citems.Count > 0)
            this.CurrentTool.OnClickItem(citems[0]);
          else {
            this.CurrentTool.OnClickBlank(pos);
          }

        }
      }

      if (e.Button == MouseButtons.Left)
        dragStartPoint = new Point();
    }

    /// <summary>
    /// Double clicks are ignored during a drag.
    /// </summary>
    private void wndView_MouseDoubleClick(object sender, MouseEventArgs e) {
      Point pos = posScaled(e.X, e.Y);
      if (!inDrag) {

        if (CurrentTool != null) {
          CurrentTool.OnDbClick(pos);
        }
      }
    }



    /// <summary>
    /// Every selected unit is checked before anything is removed. One start, event or entry unit
    /// cancels the whole removal with a message. Only ProgUnits are removed, in one batch, and
    /// their lines go with them through RemoveUnit. The tool is reset in every case.
    /// </summary>
    public void RemoveSelected() {
      List<CanvasItem> selected = this.SelectedItems;
      if (selected != null) {

        this.StartUpdate();

        foreach (CanvasItem item in selected) {
          if (item is ProgUnit) {
            ProgUnit unit = (ProgUnit)item;

            if (unit.InstObject != null) {
              switch (unit.InstObject.InstClass) {
                case InstructionType.MAINSTART:
                case InstructionType.SUBSTART:
                case InstructionType.InstEvent:
                case InstructionType.INTENTRY:
                  MessageBox.Show("Command \"" + unit.InstObject.InstType.Name + "\"can not be removed", "Remove");
                  this.EndUpdate();
                  return;

              }
            }
          }
        }
        foreach (CanvasItem item in selected) {
          if (item.GetType() == typeof(ProgUnit))
            this.RemoveUnit((ProgUnit)item);
        }
        //删除条目，包括调整，线路删除那些东西
        this.SelectedItems = null;


        this.EndUpdate();
      }
      this.CurrentTool = null;
    }



    /// <summary>
    /// 窗口大小调整
    /// </summary>
    public void Window_OnResize(object sender, EventArgs e) {
      if (imgGraph != null) {
        buffer.Dispose();
        imgGraph.Dispose();
        buffer = null;
        imgGraph = null;
      }
      //调整缓存
      imgGraph = new Bitmap(window.Width + 1, window.Height + 1, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
      buffer = Graphics.FromImage(imgGraph);
      this.PrepareDC(buffer);

    }

    public void Window_OnScroll(object sender, ScrollEventArgs e) {
    }

    /// <summary>
    /// Key releases reach the tool through OnKeyPress.
    /// </summary>
    private void wndView_KeyUp(object sender, KeyEventArgs e) {
      if (this.CurrentTool != null) {
        this.CurrentTool.OnKeyPress(e);
      }
    }

    public void Window_OnClick(object sender, EventArgs e) {
    }

    private void timerMouse_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
    }


    /// <summary>
    /// Squared distance in int, then square root. (0,0) to (3,4) gives 25, then 5.
    /// </summary>
    public static double Distance(Point p1, Point p2) {
      int nDistance = (p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y);    //开平方
      return Math.Sqrt(nDistance);
    }

    /// <summary>
    /// 编辑行为
    /// </summary>
    /// <param name="ins"></param>
    internal void EditItem(Instruction ins) {
      // Raised only for a non-null instruction with a listener attached.
      if (ins != null && this.ItemEditEvent != null) {
        this.ItemEditEvent(ins);
      }
    }

    /// <summary>
    /// The parent's caption follows the program name.
    /// </summary>
    private void prog_OnNameChanged() {
      this.window.Parent.Text = this.ProgramInstance.Name;
    }

    /// <summary>
    /// Runs the same Save() as the user command, including its overwrite prompt.
    /// </summary>
    private void _timer_Elapsed(object sender, ElapsedEventArgs e) {
      this.Save();
    }

    /// <summary>
    /// Unsubscribes from the GlobalInfo singleton, then releases the bitmaps.
    /// </summary>
    private void wndView_Disposed(object sender, EventArgs e) {
      GlobalInfo.Instance.OnGlobalChange -= this.OnGlobalChange;
      this.Dispose();
    }

    /// <summary>
    /// Refresh repaints the control synchronously.
    /// </summary>
    private void OnGlobalChange() {
      this.window.Refresh();
    }

    private void _tooltip_Popup(object sender, PopupEventArgs e) {
    }

    /// <summary>
    /// Enumerates the live items list. Adding or removing items during the loop makes List's
    /// enumerator throw.
    /// </summary>
    IEnumerator<CanvasItem> IEnumerable<CanvasItem>.GetEnumerator() {
      return items.GetEnumerator();
    }


    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
      return items.GetEnumerator();
    }
    #endregion

  }
}
