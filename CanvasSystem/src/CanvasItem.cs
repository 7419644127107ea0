using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using SolleFen;
using QuaviVio;

namespace CanvasSystem
{
    /// <summary>
    /// Represent a item on the canvas.
    /// Item has its drawing method and property.
    /// CanvasItem defined the style and methods for item. Derived classes will provide more detail.
    /// </summary>
    public abstract class CanvasItem
    {
        /// <summary>
        /// Construct CanvasItem instance.
        /// </summary>
        public CanvasItem() { 
            childs = new List<CanvasItem>();
            // Subscribing empty handlers keeps these events non-null for items built here. The
            // Guid overload does not subscribe them, so every raise still checks for null.
            ContentChangedEvent += new ContentChangedEventHandle(CanvasItem_ContentChangedEvent);
            ContentPreChangeEvent += new ContentChangedEventHandle(CanvasItem_ContentPreChangeEvent);
            _id = Guid.NewGuid(); }
        void CanvasItem_ContentPreChangeEvent(object sender)
        {
        }

        void CanvasItem_ContentChangedEvent(object sender)
        {
        }
        /// <summary>
        /// Construct CanvasItem instance with specified Guid.
        /// </summary>
        /// <param name="id">Guid to identify the item.</param>
        public CanvasItem(Guid id) { childs = new List<CanvasItem>(); _id = id; }

        #region Realize Item Tree

        /// <summary>
        /// Does this item have the specified child.
        /// </summary>
        /// <param name="item">CanvasItem instance.</param>
        /// <returns></returns>
        public bool HasChild(CanvasItem item) { return childs.Contains(item); }
        
        public virtual event ContentChangedEventHandle ContentChangedEvent;
        public virtual event ContentChangedEventHandle ContentPreChangeEvent;
        internal void OnContentPreChange()
        {
            if (ContentPreChangeEvent != null) ContentPreChangeEvent(this);
        }

        internal void OnContentChanged()
        {
            if (ContentChangedEvent != null) ContentChangedEvent(this);
        }
        /// <summary>
        /// Add a child item to this item.
        /// </summary>
        /// <param name="item">CanvasItem instance.</param>
        /// <returns></returns>
        public virtual bool AddChild(CanvasItem item)
        {
            // An item cannot be its own child. Re-adding an existing child returns true without
            // inheriting state or raising ContentChangedEvent.
            if (item == this ||item == null) return false;
            if (childs.Contains(item)) return true;
            childs.Add(item);
            // The item is already in childs here, so the Parent setter detaches it from any old
            // parent and does not call AddChild back.
            if(item.Parent != this) item.Parent = this;
            // A new child takes this item's style and Hide state. It is locked only while
            // LockChild is set.
            item.Style = this.Style;
            item.Hide = this.Hide;
            if (LockChild) item.Locked = true;
            if (ContentChangedEvent != null) ContentChangedEvent(this);
            return true;
        }
        /// <summary>
        /// Remove the specified child from the item.
        /// </summary>
        /// <param name="item">CanvasItem instance.</param>
        /// <returns></returns>
        public bool RemoveChild(CanvasItem item)
        {
            if (childs.Contains(item))
            {
                childs.Remove(item);
                // The child is removed first, so the Parent setter's own RemoveChild call returns
                // false and the recursion stops.
                item.Parent = null;
                return true;
            }
            else return false;
        }
        /// <summary>
        /// Return true if a point is clicked , otherwise false.
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public virtual bool HitTest(Point pos)
        {
            // A 4x4 box around the point gives a small tolerance. For (10,10) it spans 8..11 on
            // each axis.
            if (BoundRect.IntersectsWith(new Rectangle(pos.X - 2, pos.Y - 2, 4, 4))) return true;
            else return false;
        }
        /// <summary>
        /// Redraw the item.
        /// </summary>
        public virtual void DataChanged()
        {
            if (canvas != null) canvas.UpdateItem(this);
        }
        /// <summary>
        /// The graph that the item resides on.
        /// </summary>
        public virtual CanvasGraph Canvas
        {
            get { return canvas; }
            set
            {
                if (value == canvas) return;
                if (canvas != null)
                {
                    canvas.RemoveItem(this);
                }
                // The field is set before AddItem, so a re-entrant assignment of the same canvas
                // returns at the equality check.
                canvas = value;
                if (value == null || canvas.Contains(this)) return;
                canvas.AddItem(this);
            }
        }
        /// <summary>
        /// Move the item to another canvas.
        /// </summary>
        /// <param name="newCanvas">CanvasGraph instance.</param>
        /// <returns></returns>
        public bool AddToCanvas(CanvasGraph newCanvas) { Canvas = newCanvas; return true; }

        /// <summary>
        /// Whether the item is hidden.
        /// </summary>
        public virtual bool Hide
        { get { if (Locked == true && parent != null) return parent.Hide; return isHide; }
        // The getter reports the parent's value for a locked child with a parent, while this
        // setter still writes the item's own field. It redraws only on a real change.
        set { if (this.isHide != value) { isHide = value; DataChanged(); } } }
        /// <summary>
        /// Whether the item is selected.
        /// </summary>
        public virtual bool Selected
        { get { if (Locked == true && parent != null) return parent.Selected; return style == DrawStyle.Select; } }
        /// <summary>
        /// Whether the item is in focus.
        /// </summary>
        public virtual bool Focus
        { get { if (Locked == true && parent != null) return parent.Focus; return style == DrawStyle.Focus; } }
        /// <summary>
        /// The drawing style of the item.
        /// </summary>
        public virtual DrawStyle Style
        {
            get { if (Locked == true && parent != null) return parent.Style; return style; }
            set
            {
                // The update bracket runs even when the style is unchanged. Children follow only
                // while LockChild is set.
                if (canvas != null) canvas.StartUpdate();
                if (style != value)
                {
                    style = value;
                    if(canvas != null) canvas.UpdateItem(this);
                    if (LockChild) { foreach (CanvasItem item in childs) item.Style = value; }
                }
                if (canvas != null) canvas.EndUpdate();
            }
        }
        /// <summary>
        /// The drawing position of the item.
        /// </summary>
        public virtual Point Pos
        {
            get { return pos; }
            set
            {
                if (Pos != value)
                {
                    // Pre-change fires before the field moves, so handlers see the old position.
                    // PositionChanged then carries both old and new points.
                    OnContentPreChange();
                    Point prev = pos;
                    pos = value;
                    CanvasEventArgs arg = new CanvasEventArgs(CanvasEventType.PositionChange, prev, value, new CanvasItem[] { this });
                    OnContentChanged();
                    if (PositionChanged != null)
                    {
                        PositionChanged(this, arg);
                    }
                    DataChanged(); 
                    // The item is handed back to the canvas block index at its new position.
                    if (canvas != null) canvas.AddItemToBlock(this); 
                }
            }
        }
        /// <summary>
        /// The parent item.
        /// </summary>
        public CanvasItem Parent
        {
            get { return parent; }
            set {
                if (parent != null)
                {
                    parent.RemoveChild(this);
                }
                // The old parent is detached before this check. Setting the current parent again
                // therefore removes and re-adds the item, moving it to the end of the child list,
                // and it re-inherits Style and Hide.
                if (parent == value) return;
                parent = value;
                if (parent != null && parent.HasChild(this) == false)
                {
                    parent.AddChild(this);
                }
                if (ContentChangedEvent != null) ContentChangedEvent(this);
            }
        }
        /// <summary>
        /// Whether to lock the status of child items.
        /// </summary>
        public virtual bool LockChild
        {
            get { return lockchild; }
            set
            {
                foreach (CanvasItem item in childs)
                    item.Locked = value;
                lockchild = value;
                if (ContentChangedEvent != null) ContentChangedEvent(this);
            }
        }
        /// <summary>
        /// Whether to is locked.
        /// </summary>
        public virtual bool Locked
        {
            get { return locked; }
            set
            {
                // An item without a parent can never be locked. Events and redraw fire even when
                // the value is unchanged.
                if (value == true && parent != null) locked = true;
                else locked = false;
                if (ContentChangedEvent != null) ContentChangedEvent(this);
                DataChanged();
            }
        }
        #endregion
        #region UTILITY

        /// <summary>
        /// Format is Left,Top,Width,Height, e.g. Rectangle(10,20,30,40) gives "10,20,30,40".
        /// RectFromString reads it back.
        /// </summary>
        public string RectToString(Rectangle rect)
        {
            return rect.Left + "," + rect.Top + "," + rect.Width + "," + rect.Height;
        }
        public string PointToString(Point pos)
        {
            return pos.X+","+pos.Y;
        }
        public Rectangle RectFromString(string rect)
        {
            string[] rcs = rect.Split(new char[] { ',' });
            // A wrong part count throws. Non-numeric parts make Convert.ToInt32 throw
            // FormatException.
            if(rcs.Length != 4) throw new Exception("Invalid string format");
            return new Rectangle(Convert.ToInt32(rcs[0].Trim()), Convert.ToInt32(rcs[1].Trim()), Convert.ToInt32(rcs[2].Trim()), Convert.ToInt32(rcs[3].Trim()));
        }
        public Point PointFromString(string pos)
        {
            string[] ps = pos.Split(new char[] { ',' });
            if (ps.Length != 2) throw new Exception("Invalid string format");
            return new Point(Convert.ToInt32(ps[0].Trim()), Convert.ToInt32(ps[1].Trim()));
        }
        /// <summary>
        /// Get xml element for serializing.
        /// </summary>
        /// <param name="eleItem">An existing xml element where attributes and childnodes will be appended..</param>
        public virtual void Save(XmlElement eleItem)
        {
            // Raw fields are written, not the inherited getters. A missing attribute means false.
            if (isHide == true) eleItem.SetAttribute("Hide", "yes");
            if (locked == true) eleItem.SetAttribute("Locked", "yes");
            if (lockchild == true) eleItem.SetAttribute("LockChild", "yes");
            eleItem.SetAttribute("Type", this.GetType().Name);
            eleItem.SetAttribute("Position", PointToString(this.Pos));
            eleItem.SetAttribute("ID", this.Id.ToString());
            if (parent != null) eleItem.SetAttribute("Parent", parent.Id.ToString());
            foreach (CanvasItem citem in childs)
            {
                XmlElement eleChild = eleItem.OwnerDocument.CreateElement("Child");
                eleItem.AppendChild(eleChild);
                eleChild.InnerText = citem.Id.ToString();
            }
        }
        /// <summary>
        /// Restore the item instance from an xml element.
        /// </summary>
        /// <param name="eleItem">Xml element.</param>
        public virtual void Load(XmlElement eleItem)
        {
            // The field is set directly so existing children are not relocked.
            if (eleItem.GetAttribute("LockChild") == "yes")
                lockchild = true;
            // Canvas must be set before Load is called.
            Parent = Canvas.FindItemByID(eleItem.GetAttribute("Parent"));
            // Locked is set once the parent is known, as an item without one is never locked.
            if (eleItem.GetAttribute("Locked") == "yes")
                Locked = true;
            // The field is set directly, so there are no events, no redraw and no block update.
            pos = PointFromString(eleItem.GetAttribute("Position"));
        }
        /// <summary>
        /// Create an item instance from an xml element.
        /// </summary>
        /// <param name="eleItem">Xml element.</param>
        /// <param name="cg"></param>
        /// <returns></returns>
        public static CanvasItem CreateItemFromXml(XmlElement eleItem, CanvasGraph cg)
        {
            if (eleItem.Name != "Item") return null;
            // A missing or malformed ID attribute makes the Guid constructor throw.
            Guid id = new Guid(eleItem.GetAttribute("ID"));
            string type = eleItem.GetAttribute("Type");
            // A ProgUnit needs a graph and an instruction that can be found there. Otherwise null
            // is returned, as for unknown types.
            if (type == "ProgUnit" && cg != null)
            {
                string instname = eleItem.GetAttribute("Instruction");
                Instruction inst = cg.ProgramInstance.FindInstruction(new Guid(instname));
                if (inst != null) return new ProgUnit(id, inst.InstType);
            }
            else if (type == "LinkLine")
            {
               return new LinkLine(id);
            }
            else if (type == "LinkHandle")
            {
                return new LinkHandle(id);
            }

            return null;
        }
        /// <summary>
        /// The Guid to identify the item.
        /// </summary>
        public Guid Id
        {
            get
            {
                if (_Tmpid != Guid.Empty) return _Tmpid;
                else return _id;
            }
            // Only _Tmpid is written. The Guid given at construction stays in _id and is used
            // until a temporary one is assigned.
            set { _Tmpid = value; }
        }
        protected Guid _id;
        protected Guid _Tmpid;
        public abstract CanvasItem Clone();
        /// <summary>
        /// The bound rect.
        /// </summary>
        public abstract Rectangle BoundRect { get; }
        /// <summary>
        /// Draw the item.
        /// </summary>
        /// <param name="dc"></param>
        public abstract void DrawItem(Graphics dc);
        protected Size _offset;
        #endregion
        public event PositionEventHandler PositionChanged;

        protected CanvasGraph canvas;
        protected bool isHide;
        protected DrawStyle style;
        protected List<CanvasItem> childs;
        protected CanvasItem parent;
        protected Point pos;
        protected bool lockchild;
        protected bool locked;
    }
}
