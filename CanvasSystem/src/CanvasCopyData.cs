/*
 * Captures a canvas selection as an XML clipboard document and later replays it onto a graph under
 * fresh IDs. The constructor widens the selection to the bounding rectangle of its non-line items,
 * pulls in the items the canvas finds inside that rectangle, and writes units, their handles and
 * the lines joining two copied units. CopyTo renames every stored Guid in a textual copy of that
 * document and passes it to CanvasGraph.Import, leaving the stored document as it was so it can be
 * pasted again.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Drawing;
using QuaviVio;

namespace CanvasSystem
{
    public class CanvasCopyData
    {
        #region Copy Canvas
        /// <summary>
        /// Realize coping the selected items on the specified canvas to another .
        /// </summary>
        /// <param name="selected">List of selected items.</param>
        protected CanvasCopyData( List<CanvasItem> selected)
        {
            // Root element: ClipData
            //   CanvasData element:        
            //   ProgramData element:  
            _data = new XmlDocument();
            XmlElement root = _data.CreateElement("ClipData");
            XmlElement eleCanvasData = _data.CreateElement("CanvasData");
            XmlElement eleProgData = _data.CreateElement("ProgramData");
            _data.AppendChild(root);
            root.AppendChild(eleCanvasData);
            root.AppendChild(eleProgData);

            // Seeding the rectangle from the first item means an empty list throws here, which
            // CreateCopyData turns into null. Link lines do not widen the rectangle and are kept
            // only when both end units were selected.
            Rectangle rect = selected[0].BoundRect;
            List<CanvasItem> copyList = new List<CanvasItem>();
            foreach (CanvasItem item in selected)
            {
                if (item is LinkLine)
                {
                    LinkLine line = (LinkLine)item;
                    if (selected.Contains(line.StartUnit) && selected.Contains(line.EndUnit))
                    {
                        copyList.Add(item);
                    }
                }
                else rect = Rectangle.Union(rect, item.BoundRect);
            }
            _selectSize = rect.Size;
            // Units at (40,60,50,30) and (120,90,50,30) give a union of (40,60,130,60), so the
            // offset becomes (40,60).
            _offset = new Size(rect.Left, rect.Top);

            // Items inside the rectangle join the copy even if unselected; the Contains check
            // keeps already added lines from appearing twice.
            List<CanvasItem> inRect = selected[0].Canvas.SelectItemsByRect(rect, false, null);
            foreach (CanvasItem item in inRect)
            {
                if (copyList.Contains(item) == false) copyList.Add(item);
            }
            // Every branch below assigns the flag, so no value carries over between items. Other
            // item types reach the document only as a unit's output or input.
            bool blnNeedStoreFCProgram = false;
            foreach (CanvasItem ci in copyList)
            {
                if (ci == null) continue;
                if (ci is ProgUnit)
                {
                    blnNeedStoreFCProgram = true;
                }
                else if (ci is LinkLine)
                {
                    LinkLine line = (LinkLine)ci;
                    ProgUnit sUnit = line.StartUnit;
                    ProgUnit eUnit = line.EndUnit;
                    if (sUnit != null && eUnit != null &&
                         copyList.Contains(sUnit) && copyList.Contains(eUnit))
                    {
                        blnNeedStoreFCProgram = true;
                    }
                    else
                        blnNeedStoreFCProgram = false;
                }
                else
                    blnNeedStoreFCProgram = false;
                if (blnNeedStoreFCProgram == false) continue;
                //Store Canvas Data
                XmlElement eleItem = _data.CreateElement("Item");
                ci.Save(eleItem);
                eleCanvasData.AppendChild(eleItem);
                // Store ProgUnit Data (Instruction)
                if (ci is ProgUnit)
                {
                    ProgUnit unit = (ProgUnit)ci;
                    // The instruction goes under ProgramData while the unit stays under
                    // CanvasData; each output and input present becomes its own Item element.
                    unit.InstObject.Save(eleProgData);

                    if (unit.MainOutput != null)
                    {
                        XmlElement outElement = _data.CreateElement("Item");
                        unit.MainOutput.Save(outElement);
                        eleCanvasData.AppendChild(outElement);
                    }
                    if (unit.SubOutput != null)
                    {
                        XmlElement outElement = _data.CreateElement("Item");
                        unit.SubOutput.Save(outElement);
                        eleCanvasData.AppendChild(outElement);
                    }
                    if (unit.Input != null)
                    {
                        XmlElement outElement = _data.CreateElement("Item");
                        unit.Input.Save(outElement);
                        eleCanvasData.AppendChild(outElement);
                    }
                } // end if(ci is ProgUnit)
            }// end foreach

        }
        /// <summary>
        /// The orignal offset.
        /// </summary>
        public Size Offset { get { return _offset; } }
        /// <summary>
        /// Create CopyData instance from selected items.
        /// </summary>
        /// <param name="selected"></param>
        /// <returns></returns>
        public static CanvasCopyData CreateCopyData( List<CanvasItem> selected)
        {
            // Any exception from the constructor, such as an empty list or a first item with no
            // canvas, yields null.
            CanvasCopyData copyData = null;
            try
            {
                copyData = new CanvasCopyData(selected);
            }catch
            {
                return null;
            }
            return copyData;
        }
        /// <summary>
        /// Create CopyData instance from a item.
        /// </summary>
        /// <param name="selected"></param>
        /// <returns></returns>
        public static CanvasCopyData CreateCopyData(CanvasItem selected)
        {
            List<CanvasItem> list = new List<CanvasItem>();
            list.Add(selected);
            return CreateCopyData(list);
        }
        public bool CopyTo(CanvasGraph graph, Point pos)
        {
            //break the mapping between guid and items.
            Dictionary<Guid, Guid> mapTable = new Dictionary<Guid, Guid>();

            // Dictionary.Add throws if an ID occurs twice, so the stored Instruction and Item
            // elements must carry distinct IDs.
            XmlNodeList instList = _data.GetElementsByTagName("Instruction");
            foreach (XmlNode node in instList)
            {
                 XmlElement eleInst = (XmlElement)node;
                 string strID = eleInst.GetAttribute("Id");
                 Guid previd = new Guid(strID);
                 Guid nextid = Guid.NewGuid();
                 mapTable.Add(previd, nextid);
            }
            XmlNodeList itemList = _data.GetElementsByTagName("Item");
            foreach (XmlNode node in itemList)
            {
                XmlElement eleItem = (XmlElement)node;
                Guid previd = new Guid(eleItem.GetAttribute("ID"));
                Guid nextid = Guid.NewGuid();
                mapTable.Add(previd, nextid);
            }
            // Replacing the Guid text across the whole serialized document renames the ID
            // attributes and every reference to them, such as Parent attributes and Child text, so
            // pasted items stay linked to each other but not to the originals.
            System.IO.StringWriter sw = new System.IO.StringWriter();
            _data.Save(sw);
            string strAll =  sw.ToString();
            foreach (KeyValuePair<Guid, Guid> kv in mapTable)
                strAll = strAll.Replace(kv.Key.ToString(), kv.Value.ToString());
            XmlDocument newDoc = new XmlDocument();
            System.IO.StringReader sr = new System.IO.StringReader(strAll);
             newDoc.Load(sr);

            // Parse or Import exceptions propagate; otherwise the result is true.
            graph.Import(newDoc, _offset, pos);
            return true;
        }
        #endregion

        protected Size _offset;
        protected Size _selectSize;
        protected XmlDocument _data;
    }
}
