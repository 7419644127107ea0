/*
 * Shows a modal list of compile errors and lets the user continue or cancel, reporting the choice
 * through DialogResult. The constructor takes either a graph canvas or a rich text source editor
 * and stores it in the matching field. Selecting a row then highlights the faulty element in that
 * editor: a canvas item for graph programs, or a whole text line for source programs. Rows are
 * owner-drawn from each ErrorInfo's ToString text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CanvasSystem;
using QuaviVio;
namespace AllaRia
{
    class ErrorView : Form
    {
        /// <summary>
        /// OnSelect tests _canvas first, so whichever field is set decides which highlighting
        /// branch runs; if neither is set, selecting a row does nothing.
        /// </summary>
        CanvasGraph _canvas; // One should be null, the other not
        RichTextBox _sourceEditor; // One should be null, the other not
        /// <summary>
        /// Any editor that is neither a CanvasGraph nor a RichTextBox leaves both fields null. The
        /// errors are enumerated once and added as list items in their given order.
        /// </summary>
        public ErrorView(object editor, IEnumerable<ErrorInfo> errs)
        { 
            if (editor is CanvasGraph)
            {
                _canvas = (CanvasGraph)editor;
                if (editor == null)
                {
                    throw new Exception("Constructor error: CanvasGraph can not be null");
                }
            }
            else if (editor is RichTextBox) // Highlight the line in RichTextBox with error
            {
                _sourceEditor = (RichTextBox)editor;
            }
            InitializeComponent();
            MinimizeBox = false;
            MaximizeBox = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            SizeGripStyle = SizeGripStyle.Hide;
            foreach (ErrorInfo errInfo in errs)
            {
                errorList.Items.Add(errInfo);
            }
        }
        // When an error in the list is selected, 
        // the object that has errors will be highlighted in the visual_editor
        private void OnSelect(object sender, EventArgs e)
        {
            if (_canvas != null) // we are in graph based program
            {
                // An index outside the list, such as -1 when the selection is cleared, empties the
                // canvas selection instead of reading an item.
                int idx = errorList.SelectedIndex;
                if (idx < 0 || idx >= errorList.Items.Count)
                {
                    _canvas.SelectedItems = null;
                    return;
                }
                ErrorInfo errInfo = (ErrorInfo)errorList.Items[idx];
                // In graph mode ErrorObject must be an Instruction whose View is a ProgUnit; the
                // cast throws for any other type, and a null View selects nothing.
                ProgUnit item = (ProgUnit)((Instruction)errInfo.ErrorObject).View;
                if (item != null)
                {
                    List<CanvasItem> itemList = new List<CanvasItem>();
                    itemList.Add(item);
                    // The canvas gets a new one-item list, so only the faulty unit is selected.
                    _canvas.SelectedItems = itemList;
                }
            }
            else if (_sourceEditor != null)
            {
                int lineIdx = errorList.SelectedIndex;
                if (lineIdx >= 0 && lineIdx < errorList.Items.Count)
                {
                    ErrorInfo errInfo = (ErrorInfo)errorList.Items[lineIdx];
                    int errLine = (int)errInfo.ErrorObject;
                    int Index = _sourceEditor.GetFirstCharIndexFromLine(errLine);
                    _sourceEditor.SelectionStart = Index;
                    _sourceEditor.SelectionLength = _sourceEditor.Lines[errLine].Length;
                }
            }
        }

        /// <summary>
        /// Continue returns Yes; Cancel returns No, which lets the caller tell the two apart.
        /// </summary>
        private void btnYES_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Yes;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.No;
            Close();
        }

        /// <summary>
        /// Called for every visible row because the list uses an owner-draw mode. Each row shows
        /// the item's ToString text in the row's foreground colour.
        /// </summary>
        private void DrawListItem(Object sender, DrawItemEventArgs e)
        {
            int itemIndex = e.Index;
            string lString = errorList.Items[itemIndex].ToString();
            Rectangle colBounds = e.Bounds;
            Graphics g = e.Graphics;
            // DrawBackground paints the highlight of a selected item; Mono's e.BackColor stays the
            // list's colour, so filling with it hid the selected item's text.
            e.DrawBackground();
            Brush lbBrush = new SolidBrush(e.ForeColor);
            // Only the focused row gets the dotted focus rectangle; the selection highlight itself
            // comes from DrawBackground.
            bool selected = (e.State & DrawItemState.Focus) == DrawItemState.Focus;
            // draw focus rectangle
            if (selected)
            {
                e.DrawFocusRectangle();
            }
            // Shrinks the text area by 2 pixels on every side, so a 40-pixel-high row leaves 36
            // pixels for the text.
            colBounds.Inflate(-2, -2);
            g.DrawString(lString, e.Font, lbBrush, colBounds);
            // The brush is created for each item drawn and disposed here.
            lbBrush.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorView));
            this.errorList = new System.Windows.Forms.ListBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.btnYES = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // errorList
            // 
            this.errorList.BackColor = System.Drawing.Color.White;
            this.errorList.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.errorList.Font = new System.Drawing.Font("Tahoma", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.errorList.ForeColor = System.Drawing.Color.FromArgb(192, 0, 0);
            this.errorList.FormattingEnabled = true;
            this.errorList.HorizontalScrollbar = true;
            this.errorList.ItemHeight = 40;
            this.errorList.Location = new System.Drawing.Point(13, 84);
            this.errorList.Name = "errorList";
            this.errorList.ScrollAlwaysVisible = true;
            this.errorList.Size = new System.Drawing.Size(415, 244);
            this.errorList.TabIndex = 0;
            this.errorList.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.DrawListItem);
            this.errorList.SelectedIndexChanged += new System.EventHandler(this.OnSelect);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(345, 54);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(83, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(197, 12);
            this.label1.TabIndex = 2;
            this.label1.Text = "Found errors: Continue?";
            // 
            // btnYES
            // 
            this.btnYES.Location = new System.Drawing.Point(263, 54);
            this.btnYES.Name = "btnYES";
            this.btnYES.Size = new System.Drawing.Size(75, 23);
            this.btnYES.TabIndex = 3;
            this.btnYES.Text = "Continue";
            this.btnYES.Click += new System.EventHandler(this.btnYES_Click);
            // 
            // ErrorView
            // 
            this.ClientSize = new System.Drawing.Size(433, 339);
            this.Controls.Add(this.btnYES);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.errorList);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ErrorView";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Compile error";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListBox errorList;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnYES;
    }
}
