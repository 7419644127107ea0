/*
 * Records edits to canvas items as XML snapshots so they can be undone and redone as one group. A
 * caller brackets each single change with StartOperation and EndOperation: the first saves the
 * item (and, for a ProgUnit, its instruction and owning progress) before the change, the second
 * saves it after and appends an OperationItem to the list. Undo replays the items from last to
 * first and Redo from first to last, each with a second pass through RebuildData once all items
 * have been replayed. The calls must alternate, starting with Undo, or an exception is thrown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using DorveNia;
using QuaviVio;

namespace CanvasSystem
{
    /// <summary>
    /// 元素的操作
    /// 包括插入，删除，修改等
    /// 需要记录操作前后的值
    /// 用于实现常用的撤消和重做功能
    /// </summary>
    public class CommonOperation : ModifyOperation
    {
        #region 私有成员
        /// <summary>
        /// 操作名称
        /// </summary>
        private string _name;
        /// <summary>
        /// 画布的对象引用
        /// </summary>
        private CanvasGraph _canvas;
        /// <summary>
        /// 撤消状态
        /// </summary>
        private bool _canredo;
        /// <summary>
        /// 操作项列表
        /// </summary>
        private LinkedList<OperationItem> _opList;
        /// <summary>
        /// 操作前的程序段
        /// </summary>
        private string _oldprogress;
        /// <summary>
        /// 操作前的程序段说明
        /// </summary>
        private string _oldprogressinfo;
        /// <summary>
        /// IsINT flag of the progress that owned the instruction before the change; it is passed to
        /// NewSub if that progress has to be re-created on undo.
        /// </summary>
        private bool _oldProgIsInt;
        /// <summary>
        /// 操作后的程序段
        /// </summary>
        private string _newprogress;
        /// <summary>
        /// 操作后的程序段说明
        /// </summary>
        private string _newprogressinfo;
        /// <summary>
        /// IsINT flag of the owning progress after the change; used by NewSub when an insert is
        /// replayed.
        /// </summary>
        private bool _newProgIsInt;
        /// <summary>
        /// 操作前的对应元素的引用
        /// </summary>
        private CanvasItem _canvasitem = null;
        /// <summary>
        /// Snapshot of the item taken by StartOperation; it is created by a throwaway XmlDocument
        /// but never appended to it.
        /// </summary>
        private XmlElement _eleOldItemData = null;
        private XmlElement _eleNewItemData = null;
        /// <summary>
        /// Instruction snapshot, only set when the item is a ProgUnit.
        /// </summary>
        private XmlElement _eleOldInsData = null;
        private XmlElement _eleNewInsData = null;
        /// <summary>
        /// Kept from StartOperation so EndOperation can tag the OperationItem it builds.
        /// </summary>
        private OperationType _optype = OperationType.Modify;
        /// <summary>
        /// True between StartOperation and EndOperation; a second Start before End is ignored, and
        /// so is an End with no Start, so these pairs cannot nest.
        /// </summary>
        private bool _bStarted = false;
        #endregion

        #region 构造函数
        /// <summary>
        /// 通用操作对象构造函数
        /// </summary>
        /// <param name="name">操作名称</param>
        /// <param name="canvas">画布的对象引用</param>
        public CommonOperation(string name, CanvasGraph canvas)
        {
            this._name = name;
            // The canvas is required because every undo and redo step looks items up on it or adds
            // them to it.
            if (canvas == null)
            {
                throw new Exception("CommonOperation对象构造错误：canvas 对象不能为空");
            }
            this._canvas = canvas;
            this._canredo = false;
            this._opList = new LinkedList<OperationItem>();
        }
        #endregion

        #region 公共属性
        /// <summary>
        /// 操作列表是否为空
        /// </summary>
        public bool Empty 
        {
            get 
            {
                // Empty and Valid both come from the same count, so an operation with no recorded
                // items is empty and invalid at the same time.
                return (this._opList.Count == 0);
            }
        }

        /// <summary>
        /// 操作名称
        /// </summary>
        public override string Name
        {
            get
            {
                return this._name;
            }
        }

        public override string Detail
        {
            get
            {
                return this.ToString();
            }
        }

        #endregion

        #region 重载函数
        /// <summary>
        /// 重载文本输出
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "";
        }

        /// <summary>
        /// 撤消操作
        /// </summary>
        public override void Undo()
        {
            // _canredo becomes true once the group has been undone; calling Undo twice in a row,
            // or Redo before any Undo, throws.
            if (this._canredo)
                throw new Exception("Invaild Undo operation");

            // Items are reverted newest first, so each one meets the canvas in the state it left,
            // e.g. an insert followed by an edit of the new item is undone as "restore edit", then
            // "remove item".
            LinkedListNode<OperationItem> node = this._opList.Last;
            this._canvas.StartUpdate();
            while (node != null)
            {
                node.Value.UnDo();
                node = node.Previous;
            }
            // Only Remove items act in this pass: removed items are loaded again from their old
            // data after every item in the group has been put back.
            node = this._opList.Last;
            while (node != null)
            {
                node.Value.RebuildData(true);
                node = node.Previous;
            }
            // The whole replay, both passes, sits inside one StartUpdate/EndUpdate pair.
            this._canvas.EndUpdate();
            this._canredo = true;
        }

        /// <summary>
        /// 重做操作
        /// </summary>
        public override void Redo()
        {
            if (!this._canredo)
                throw new Exception("Invaild Redo operation");

            LinkedListNode<OperationItem> node = this._opList.First;
            this._canvas.StartUpdate();
            while (node != null)
            {
                node.Value.ReDo();
                node = node.Next;
            }
            // As in Undo, data is rebuilt only after every item has been replayed, so inserted
            // items can be reloaded against a canvas where all the other elements are present;
            // the edits are loaded again in their order, after the inserts they follow.
            node = this._opList.First;
            while (node != null)
            {
                node.Value.RebuildData(false);
                node = node.Next;
            }
            this._canvas.EndUpdate();
            this._canredo = false;
        }

        /// <summary>
        /// 操作合法性
        /// </summary>
        public override bool Valid
        {
            get 
            {
                return this._opList.Count > 0;
            }
        }

        #endregion

        #region 公共操作函数
        /// <summary>
        /// 开始一个对画布上某个元素修改的操作
        /// </summary>
        /// <param name="item">该元素的引用</param>
        public void StartOperation(CanvasItem item, OperationType optype)
        {
            // A PreLinkLine is never recorded; both StartOperation and EndOperation return before
            // touching the flag or the snapshots.
            if (item is PreLinkLine)
                return;
            if (this._bStarted)
                return;
            this._bStarted = true;
            this._optype = optype;
            // A null item leaves the old snapshots null, as an insert needs: its undo and redo
            // read only the new snapshot.
            if (item != null)
            {
                XmlDocument doc = new XmlDocument();
                XmlElement temproot = doc.CreateElement("TempData");
                doc.AppendChild(temproot);
                this._eleOldItemData = doc.CreateElement("Item");
                item.Save(this._eleOldItemData);
                // For a ProgUnit the instruction and the name, info and IsINT of its progress are
                // kept as well, so undoing a removal can re-create that progress if it no longer
                // exists.
                if (item is ProgUnit)
                {
                    Instruction ins = ((ProgUnit)item).InstObject;
                    this._eleOldInsData = ins.Save(temproot);
                    this._oldprogress = ins.OwnProgress.Name;
                    this._oldprogressinfo = ins.OwnProgress.Info;
                    this._oldProgIsInt = ins.OwnProgress.IsINT;
                }
            }
        }

        public void EndOperation(CanvasItem item)
        {
            if (item is PreLinkLine)
                return;
            if (!this._bStarted)
                return;
            this._bStarted = false;
            // A null item here leaves the new snapshots null, as a removal needs, since its undo
            // and redo read only the old snapshot.
            if (item != null)
            {
                XmlDocument doc = new XmlDocument();
                XmlElement temproot = doc.CreateElement("TempData");
                doc.AppendChild(temproot);
                this._eleNewItemData = doc.CreateElement("Item");
                item.Save(this._eleNewItemData);
                if (item is ProgUnit)
                {
                    Instruction ins = ((ProgUnit)item).InstObject;
                    // If the unit has no instruction after the change, the new instruction
                    // snapshot stays null and replaying an insert skips the instruction step.
                    if (ins != null)
                    {
                        this._eleNewInsData = ins.Save(temproot);
                        this._newprogress = ins.OwnProgress.Name;
                        this._newprogressinfo = ins.OwnProgress.Info;
                        this._newProgIsInt = ins.OwnProgress.IsINT;
                    }
                }
            }
            // Old values come from the fields set by StartOperation, new values from this call;
            // e.g. for a removal Start(item, Remove) then End(null) gives old data only.
            OperationItem opitem = new OperationItem(this._canvas, this._optype,
                this._eleOldItemData, this._eleOldInsData, this._oldprogress, this._oldprogressinfo, this._oldProgIsInt,
                this._eleNewItemData, this._eleNewInsData, this._newprogress, this._newprogressinfo, this._newProgIsInt);
            this._opList.AddLast(opitem);
            // Resetting makes sure no snapshot from this pair leaks into the next Start/End pair.
            this.ClearTempData();
        }
        #endregion

        #region private member function
        private void ClearTempData()
        {
            this._canvasitem = null;
            this._eleOldItemData = null;
            this._eleNewItemData = null;
            this._eleOldInsData = null;
            this._eleNewInsData = null;
            this._oldprogress = "";
            this._oldprogressinfo = "";
            this._oldProgIsInt = false;
            this._newprogress = "";
            this._newprogressinfo = "";
            this._newProgIsInt = false;
        }
        #endregion

        /// <summary>
        /// 操作类型
        /// </summary>
        public enum OperationType
        {
            /// <summary>
            /// 修改
            /// </summary>
            Modify,
            /// <summary>
            /// 删除
            /// </summary>
            Remove,
            /// <summary>
            /// 插入
            /// </summary>
            Insert,
        }

        /// <summary>
        /// 操作单元对象
        /// </summary>
        private class OperationItem
        {
            #region private fields
            private string _oldprogress;
            private string _oldprogressinfo;
            private bool _oldProgIsInt;
            private string _newprogress;
            private string _newprogressinfo;
            private bool _newProgIsInt;
            private string _detail;
            protected CanvasItem _itemTemp;
            /// <summary>
            /// Stays null; replayed items are held in _itemTemp instead.
            /// </summary>
            private CanvasItem _canvasitem = null;
            private XmlElement _eleOldItemData = null;
            private XmlElement _eleNewItemData = null;
            private XmlElement _eleOldInsData = null;
            private XmlElement _eleNewInsData = null;
            private CommonOperation.OperationType _operationType = CommonOperation.OperationType.Modify;
            private CanvasGraph _canvas = null;
            #endregion

            #region 构造函数
            public OperationItem(CanvasGraph canvas,
                CommonOperation.OperationType type,
                XmlElement eleOldItem, XmlElement eleOldIns,
                string OldProgress, string OldProInfo,bool bOldProIsInt,
                XmlElement eleNewItem, XmlElement eleNewIns,
                string NewProgress, string NewProInfo,bool bNewProIsInt)
            {
                this._canvas = canvas;
                this._operationType = type;
                this._eleOldItemData = eleOldItem;
                this._eleNewItemData = eleNewItem;
                this._eleOldInsData = eleOldIns;
                this._eleNewInsData = eleNewIns;
                this._oldprogress = OldProgress;
                this._oldprogressinfo = OldProInfo;
                this._oldProgIsInt = bOldProIsInt;
                this._newprogress = NewProgress;
                this._newprogressinfo = NewProInfo;
                this._newProgIsInt = bNewProIsInt;
                // The label uses the Type and ID attributes of the old snapshot, or of the new one
                // when there is no old one, as for an insert, e.g. "Operation Type : Insert[
                // type:id ]".
                this._detail = "Operation Type : " + type.ToString();
                if (eleOldItem != null)
                {
                    this._detail += "[ " + eleOldItem.GetAttribute("Type") + ":" + eleOldItem.GetAttribute("ID") + " ]";
                }
                else
                {
                    this._detail += "[ " + eleNewItem.GetAttribute("Type") + ":" + eleNewItem.GetAttribute("ID") + " ]";
                }
            }
            #endregion

            #region 重载的公共函数
            public override string ToString()
            {
                return this._detail;
            }
            #endregion

            #region 操作函数
            /// <summary>
            /// Applies the change again to the current canvas, using the new snapshots.
            /// </summary>
            public void ReDo()
            {
                // RecordUndo stays false for every canvas call below and is set to true when the
                // replay finishes.
                this._canvas.RecordUndo = false;
                Progress prog;
                Instruction ins;
                CanvasItem item;
                Guid id;
                switch (this._operationType)
                {
                    case OperationType.Modify:
                    default:
                        // The item is found by the ID in the old snapshot and loaded with the new
                        // one; AddItemToBlock is then called with its reloaded state.
                        id = new Guid(this._eleOldItemData.GetAttribute("ID"));
                        item = this._canvas[id];
                        item.Load(this._eleNewItemData);
                        this._canvas.AddItemToBlock(item);
                        break;
                    case OperationType.Remove:
                        id = new Guid(this._eleOldItemData.GetAttribute("ID"));
                        item = this._canvas[id];
                        // A ProgUnit's instruction is removed from the program before the item
                        // leaves the canvas, so both go together.
                        if (item is ProgUnit)
                        {
                            ((ProgUnit)item).InstObject.Remove();
                        }
                        this._canvas.RemoveItem(item);
                        break;
                    case OperationType.Insert:
                        if (this._eleNewInsData != null)
                        {
                            // The progress is looked up by its saved name; if it is gone, NewSub
                            // re-creates it from the saved name, info and IsINT before the
                            // instruction is loaded into it.
                            prog = this._canvas.ProgramInstance.GetProgress(this._newprogress);
                            if (prog == null)
                            {
                                prog = this._canvas.ProgramInstance.NewSub(this._newprogress, this._newprogressinfo, this._newProgIsInt);
                            }
                            ins = Instruction.Load(prog, this._eleNewInsData);
                            ins.OwnProgress = prog;
                        }
                        // A fresh item is built from the saved XML rather than reusing an object,
                        // since the earlier one was removed by UnDo.
                        item = CanvasItem.CreateItemFromXml(this._eleNewItemData, this._canvas);
                        this._canvas.AddItem(item);
                        // The new instance is kept so RebuildData can load it again after the rest
                        // of the group has been replayed.
                        this._itemTemp = item;
                        break;
                }
                this._canvas.RecordUndo = true;
            }
            /// <summary>
            /// Reverts the change using the old snapshots; each case mirrors the opposite case of
            /// ReDo.
            /// </summary>
            public void UnDo()
            {
                Guid id;
                CanvasItem item;
                Progress prog;
                Instruction ins;
                switch (this._operationType)
                {
                    case OperationType.Modify:
                    default:
                        // For an edit the item is found by the ID in the new snapshot and loaded
                        // with the old one.
                        id = new Guid(this._eleNewItemData.GetAttribute("ID"));
                        item = this._canvas[id];
                        item.Load(this._eleOldItemData);
                        this._canvas.AddItemToBlock(item);
                        break;
                    case OperationType.Remove:
                        // Undoing a removal rebuilds the instruction and, if needed, its progress
                        // from the old data, as ReDo does for an insert.
                        if (this._eleOldInsData != null)
                        {
                            prog = this._canvas.ProgramInstance.GetProgress(this._oldprogress);
                            if (prog == null)
                            {
                                prog = this._canvas.ProgramInstance.NewSub(this._oldprogress, this._oldprogressinfo, this._oldProgIsInt);
                            }
                            ins = Instruction.Load(prog, this._eleOldInsData);
                            ins.OwnProgress = prog;
                       }
                        item = CanvasItem.CreateItemFromXml(this._eleOldItemData, this._canvas);
                        this._canvas.AddItem(item);
                        this._itemTemp = item;
                        break;
                    case OperationType.Insert:
                        // Undoing an insert finds the item by its new ID and removes it, with its
                        // instruction first if it is a ProgUnit.
                        id = new Guid(this._eleNewItemData.GetAttribute("ID"));
                        item = this._canvas[id];
                        if (item is ProgUnit)
                        {
                            ((ProgUnit)item).InstObject.Remove();
                        }
                        this._canvas.RemoveItem(item);
                        break;
                }
            }

            /// <summary>
            /// Second pass run by CommonOperation after all items have been replayed; isUndo picks
            /// which cases act: removals on undo, inserts and edits on redo.
            /// </summary>
            public void RebuildData(bool isUndo)
            {
                if (isUndo)
                {
                    // _itemTemp is only set by a replayed insert or removal, so this check also
                    // skips a Remove item that has not been undone yet.
                    if (this._operationType == OperationType.Remove && this._itemTemp != null)
                    {
                        this._itemTemp.Load(this._eleOldItemData);
                        this._canvas.AddItemToBlock(this._itemTemp);
                    }
                }
                else
                {
                    if (this._operationType == OperationType.Insert)
                    {
                        // _itemTemp was set by ReDo in the first pass of the same Redo call, so it
                        // points at the item that was just inserted.
                        this._itemTemp.Load(this._eleNewItemData);
                        this._canvas.AddItemToBlock(this._itemTemp);
                    }
                    // An edit is loaded again after the inserts before it, so one made to an
                    // inserted item, as a new line's route, is not lost to the insert's data. An
                    // item removed later in the operation is no longer on the canvas.
                    else if (this._operationType == OperationType.Modify &&
                        this._canvas[new Guid(this._eleNewItemData.GetAttribute("ID"))] != null)
                    {
                        // Runs the edit again through ReDo, which also turns RecordUndo off and
                        // back on.
                        this.ReDo();
                    }
                }
            }
            #endregion
        }
    }
}
