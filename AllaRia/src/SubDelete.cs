/*
 * Lists the names of the non-main progresses whose start block is drawn on the canvas. Delete
 * removes the selected progress from the canvas and from the list, and the dialog stays open for
 * further deletes until Close.
 */
using System;
using System.Windows.Forms;
using CanvasSystem;
using QuaviVio;

namespace AllaRia
{
    /// <summary>
    /// Lists the subs and the interrupt drawn on a canvas and deletes the chosen one.
    /// </summary>
    internal class SubDelete : Form
    {
        private CanvasGraph _canvas;

        public SubDelete(CanvasGraph canvas)
        {
            _canvas = canvas;
            InitializeComponent();
            foreach (CanvasItem item in canvas.AllItems)
            {
                ProgUnit unit = item as ProgUnit;
                // A unit counts only when its instruction is its progress's start, so each
                // progress is listed once however many of its blocks are drawn.
                if (unit != null && unit.InstObject != null && !unit.InstObject.OwnProgress.IsMain
                    && unit.InstObject == unit.InstObject.OwnProgress.InstStart)
                    lstSubs.Items.Add(unit.InstObject.OwnProgress.Name);
            }
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            string name = (string)lstSubs.SelectedItem;
            if (name == null)
                return;
            // The listed name is looked up again in the canvas's program; only then is the
            // progress removed.
            _canvas.RemoveProgress(_canvas.ProgramInstance.GetProgress(name));
            lstSubs.Items.Remove(name);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.lstSubs = new System.Windows.Forms.ListBox();
            this.btnDelete = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lstSubs
            // 
            this.lstSubs.Location = new System.Drawing.Point(12, 12);
            this.lstSubs.Name = "lstSubs";
            this.lstSubs.Size = new System.Drawing.Size(220, 160);
            // 
            // btnDelete
            // 
            this.btnDelete.Location = new System.Drawing.Point(76, 180);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(75, 25);
            this.btnDelete.Text = "Delete";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(157, 180);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 25);
            this.btnClose.Text = "Close";
            // 
            // SubDelete
            // 
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(244, 217);
            this.Controls.Add(this.lstSubs);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SubDelete";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Delete Sub";
            this.ResumeLayout(false);
        }
        #endregion

        private System.Windows.Forms.ListBox lstSubs;
        private System.Windows.Forms.Button btnDelete;
        private System.Windows.Forms.Button btnClose;
    }
}
