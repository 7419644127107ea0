/*
 * Tree of instruction categories and their instruction types, built from InstructionTypeBase, from
 * which a leaf can be dragged out as text. InitUnitsBase fills the image list and the nodes. The
 * mouse overrides record where the left button was pressed and start a copy drag once the pointer
 * has moved far enough from that point. The expand and collapse handlers switch a category's icon
 * between the open and closed images.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using DorveNia;
using QuaviVio.SystemInfomation;
using CanvasSystem;

namespace AllaRia
{
    public class UnitSelector: System.Windows.Forms.TreeView
    {
        
        /// <summary>
        /// Empty when no left-button press is pending. It is set on a left press and cleared on
        /// release or when any other button is pressed.
        /// </summary>
        private System.Drawing.Point ptMouseDown = new Point();

        public UnitSelector()
        {
            
            this.AllowDrop = true;
            this.AfterExpand += new TreeViewEventHandler(UnitSelector_AfterExpand);
            this.AfterCollapse += new TreeViewEventHandler(UnitSelector_AfterCollapse);
            this.InitUnitsBase();
            this.BackColor = Color.FromArgb(220, 220, 220);
            this.ItemHeight = 32;

        }

        private void InitializeComponent()
		{
            this.Font = new Font("Tahoma", 9, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
            this.FullRowSelect = true;
            this.HotTracking = true;
		}

        public void InitUnitsBase()
        {
            if (!this.DesignMode)
            {
                // Indices 0, 1 and 2 hold the command, closed-folder and open-folder images. The
                // expand and collapse handlers rely on indices 1 and 2.
                ImageList ilist = new ImageList();
                ilist.ColorDepth = ColorDepth.Depth24Bit;
                ilist.Images.Add(Bitmap.FromStream(File.OpenRead(CommonFunctions.InstallPath + @"images\ui\tree\Command.gif")));
                ilist.Images.Add(Bitmap.FromStream(File.OpenRead(CommonFunctions.InstallPath + @"images\ui\tree\Close.gif")));
                ilist.Images.Add(Bitmap.FromStream(File.OpenRead(CommonFunctions.InstallPath + @"images\ui\tree\Open.gif")));
                ilist.ImageSize = new Size(32, 32);
                this.ImageList = ilist;

                this.ShowRootLines = false;

                // Each call adds the nodes again, because Nodes is not cleared first.
                foreach (InstClass ic in InstructionTypeBase.Instance)
                {
                    if (ic.Name != "Progress boundary")
                    {
                        TreeNode node = new TreeNode(ic.Name);
                        node.SelectedImageIndex = 1;
                        node.ImageIndex = 1;
                        this.Nodes.Add(node);
                        
                        foreach (InstructionTypeInfo iInfo in ic)
                        {
                            // A type without an icon uses image 0. An icon's index is taken before
                            // it is appended, so the first icon lands at 3, the next at 4, and so
                            // on.
                            int imageIndex = 0;
                            if (iInfo.Icon != null)
                            {
                                imageIndex = this.ImageList.Images.Count;
                                this.ImageList.Images.Add(iInfo.Icon);
                            }

                            TreeNode typeNode = node.Nodes.Add(iInfo.Name);
                            typeNode.ImageIndex = imageIndex;
                            typeNode.SelectedImageIndex = imageIndex;
                        }
                    }
                }
            }
        }

        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            base.OnDrawNode(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Point pt = new Point(e.X,e.Y);
            if (e.Button == MouseButtons.Left)
            {
                this.ptMouseDown = pt;
            }
            else
            {
                this.ptMouseDown = new Point();
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            Point pt = new Point(e.X, e.Y);
            double dDistance = CanvasGraph.Distance(pt, this.ptMouseDown);
            // A drag starts only while the left button is held, a press point is recorded, and
            // CanvasGraph.Distance reports more than 5.
            if (e.Button == MouseButtons.Left && !this.ptMouseDown.IsEmpty && dDistance > 5)
            {
                TreeNode curNode = this.GetNodeAt(pt);
                // Level 0 nodes are categories, so only instruction types can be dragged. The
                // node's text is the drag data.
                if (curNode != null && curNode.Level > 0)
                {
                    // DoDragDrop blocks until the drop ends. The base handler runs only when no
                    // target accepted the copy.
                    if (this.DoDragDrop(curNode.Text, DragDropEffects.Copy) == DragDropEffects.None)
                    {
                        base.OnMouseMove(e);
                    }
                }
            }
            else
            {
                base.OnMouseMove(e);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (!this.ptMouseDown.IsEmpty && e.Button == MouseButtons.Left)
            {
                this.ptMouseDown = new Point();
            }
            base.OnMouseUp(e);
        }

        private void UnitSelector_AfterCollapse(object sender, TreeViewEventArgs e)
        {
            // AfterCollapse and AfterExpand share the same rule: image 2 (open) while the node is
            // expanded, and image 1 (closed) otherwise.
            if (e.Node.IsExpanded)
            {
                e.Node.ImageIndex = 2;
                e.Node.SelectedImageIndex = 2;
            }
            else
            {
                e.Node.ImageIndex = 1;
                e.Node.SelectedImageIndex = 1;
            }
        }

        private void UnitSelector_AfterExpand(object sender, TreeViewEventArgs e)
        {
            if (e.Node.IsExpanded)
            {
                e.Node.ImageIndex = 2;
                e.Node.SelectedImageIndex = 2;
            }
            else
            {
                e.Node.ImageIndex = 1;
                e.Node.SelectedImageIndex = 1;
            }
        }
    }

}
