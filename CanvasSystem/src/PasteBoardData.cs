/*
 * Copies a whole program progress from one canvas and pastes it into another as a new sub or
 * interrupt progress. Copy only records the source canvas and progress; nothing is serialized
 * until PasteTo calls ReadDataToXml. ReadDataToXml saves the progress and its blocks, links and
 * handles into an XML document. PasteTo then rewrites entry and return types, creates the new
 * progress under a unique name, and rebuilds the items on the target canvas to the right of its
 * current content.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using QuaviVio;
using System.Drawing;

namespace CanvasSystem
{
    // 保存剪切板上的内容指针
    public class PasteBoardData
    {
        private CanvasGraph _SourceGraph;
        private Progress _SourceProgress;
        private XmlDocument _SourceItems;

        public PasteBoardData()
        {
            _SourceGraph = null;
            _SourceProgress = null;
            _SourceItems = null;
        }
        public Boolean IsEmpty
        {
            get
            {
                // A paste needs both the source canvas and the source progress; _SourceItems is
                // not consulted.
                return _SourceGraph == null || _SourceProgress == null;
            }
        }
        public void Copy(ProgUnit unit) 
        {
            if (unit == null || unit.InstObject == null || unit.InstObject.OwnProgress == null)
            {
                this._SourceGraph = null;
                this._SourceProgress = null;
            }else 
            {
                this._SourceGraph = unit.Canvas;
                this._SourceProgress = unit.InstObject.OwnProgress;
            }
        }
        private void ReadDataToXml()
        {
            _SourceItems = new XmlDocument();     // 表记录的图形元素
            XmlElement xroot = _SourceItems.CreateElement("PasteData");
            _SourceItems.AppendChild(xroot);

            // 源进程包括主过程 ， 中断过程，子过程

            foreach( Instruction ins in _SourceProgress ) 
            {
                ins.NewTmpID();
            }
            _SourceProgress.Save(xroot);

            List<CanvasItem> copied = new List<CanvasItem>();
            // Only items belonging to the source progress are copied, and each gets a fresh GUID
            // before saving.
            foreach (CanvasItem it in _SourceGraph.AllItems)
            {
                if (it is ProgUnit)
                {
                     ProgUnit unit = ( ProgUnit ) it ;
                     if (unit.InstObject.OwnProgress == _SourceProgress)
                     {
                         copied.Add(unit);
                        it.Id =  Guid.NewGuid() ;
                     }
                     
                }else if (it is LinkLine)
                {
                    if (((LinkLine)it).InProgress(_SourceProgress)) // 查找是否 源起始单元为要保存的进程
                    {
                        copied.Add(it);
                        it.Id = Guid.NewGuid();
                    }
                }else if (it is LinkHandle)
                {
                    if (((LinkHandle)it).InProgress(_SourceProgress)) // 查找是否 源起始单元为要保存的进程
                    {
                        copied.Add(it);
                        it.Id = Guid.NewGuid();
                    }
                }
            }
            foreach (CanvasItem it in copied)
            {
                XmlElement eleItem = _SourceItems.CreateElement("Item");
                xroot.AppendChild(eleItem);
                it.Save(eleItem);
            }
            // Once everything is written, the Id values on the live items are reset, so the fresh
            // GUIDs remain only in the XML.
            foreach (CanvasItem it in copied)
            {
                it.Id = Guid.Empty;
            }

            foreach (Instruction ins in _SourceProgress)
            {
                ins.ClearTmpID();
            }
        }

        public void PasteTo(CanvasGraph cg)
        {
            Program p;
            string name;
            if (cg == null || IsEmpty)
            {
                return;
            }
            ReadDataToXml();        // 读取并保存 到XML文档
            cg.StartUpdate();
            p = cg.ProgramInstance;

            name = _SourceProgress.Name;
            // Prefixes Copy_ until the name is free: Main becomes Copy_Main, then Copy_Copy_Main
            // if that is taken too.
            while ((p.GetProgress(name)) != null)
            {
                name = "Copy_" + name;
            }
            bool inf = _SourceProgress.IsINT;

            // An interrupt progress is pasted as an interrupt only when the target program has no
            // interrupt progress yet; otherwise it becomes a sub.
            if (_SourceProgress.IsINT && p.InterruptProgress != null)
            {
                inf = false;
            }

            // 替换XML文件中 的 实例类型 
         
            XmlNodeList ls = _SourceItems.GetElementsByTagName("Instruction");
            foreach( XmlNode nd  in ls )
            {
                XmlElement ele = (XmlElement)nd;
                string  subentry = "Sub Entry" ;
                string subreturn = "Sub Return" ;
                if ( inf ){
                    subentry = "Int Entry" ;
                    subreturn = "Int Return" ;
                }

                string type = ele.GetAttribute("Type");
                // Any entry type becomes Sub Entry or Int Entry, and any return type becomes Sub
                // Return or Int Return, matching the chosen kind.
                if (type == "Sub Entry" || type == "Int Entry" || type == "Start")
                {
                    ele.SetAttribute("Type", subentry);
                }
                if (type == "Sub Return" || type == "Int Return" || type == "End") // 这种情况不存在.
                {
                    ele.SetAttribute("Type", subreturn);
                }

            }

            // 因为源进程已经有2个实例， 所以用另一个进程实例 读取源xml 文件
            QuaviVio.Progress sp = p.NewSub(name, "", inf);
            if (sp == null)
            {
                cg.EndUpdate();
                return;
            }

            // 跳过源 偏移变量
            int dx =  cg.ContentRect.Right + 150 ;
            int dy =  50;

            ProgUnit head = (ProgUnit)_SourceProgress.InstStart.View;

            // The offset places the source start block 150 to the right of the target's content
            // and 50 from the top. Example: a content right edge of 800 and a start block at
            // (100,40) give vx=850 and vy=10.
            int vx = dx - head.Pos.X;
            int vy = dy - head.Pos.Y;

            XmlNodeList l = _SourceItems.GetElementsByTagName("ZenvoNiaProgress");
            if (l != null)
            {
                XmlElement xprogress = (System.Xml.XmlElement) l[0] ;
                if (inf)
                {
                    xprogress.SetAttribute("Type", "interrupt");
                }else
                    xprogress.SetAttribute("Type", "sub");
                
                sp.Load(xprogress);
            }
            sp.Name = name;

            l = _SourceItems.GetElementsByTagName("Item");
            // Undo recording is off while the pasted items are added, and is switched back on once
            // they are loaded.
            cg.RecordUndo = false;
            Dictionary<Guid,CanvasItem> pairs = new Dictionary<Guid,CanvasItem>();

            // The first pass creates and adds every item and keys it by Id; elements that yield no
            // item are skipped.
            foreach( XmlNode nd in l)
            {
                XmlElement e = (XmlElement) nd ;

                CanvasItem it = CanvasItem.CreateItemFromXml (  e, cg);

                if ( it == null)
                {
                    continue;
                }

                cg.AddItem(it);
                pairs[it.Id] = it;
            }
           

            // The second pass runs only after all items exist: each item loads its element and is
            // then shifted by vx, vy.
            foreach( XmlNode nd in l)
            {
                XmlElement e = (XmlElement)nd;

                Guid idObj = new Guid(e.GetAttribute("ID"));
                if (pairs.ContainsKey(idObj))
                {
                    CanvasItem it = pairs[ idObj ];

                    if ( it == null) continue;
                    
                    it.Load(e);
                    Point p2 = it.Pos ;
                    p2.X += vx ;
                    p2.Y += vy ;

                    it.Pos = p2 ;
                }
            }
            cg.RecordUndo = true;
            cg.EndUpdate();
        }
    }
}
