/*
 * Asks the user which kind of new document to create, picked from a list view of icons. OK or a
 * double-click on the list maps the selected item's image index to a NewFileType. The choice is
 * stored and read back through newFileType once ShowDialog returns OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AllaRia
{
  public class FrmFileNew : Form
  {
    public FrmFileNew()
    {
      InitializeComponent();
    }

    public enum NewFileType
    {
      Flow,
      C,
      Asm
    };

    public NewFileType newFileType
    {
      get
      {
        return m_nftFinnal;
      }
    }

    /// <summary>
    /// Starts at Flow, the enum's first member, until OK sets it.
    /// </summary>
    NewFileType m_nftFinnal;


    /// <summary>
    /// Also wired to the list view's DoubleClick, so double-clicking an item confirms it like OK.
    /// </summary>
    private void btnOK_Click(object sender, EventArgs e)
    {
      ListView.SelectedListViewItemCollection slt = lvTypeSelect.SelectedItems;
      // With nothing selected the choice falls back to Flow, but the dialog stays open because
      // DialogResult is not set.
      if (slt == null || slt.Count <= 0)
      {
          m_nftFinnal = NewFileType.Flow;
      }
      else
      {
          // MultiSelect is off, so at most one item is visited. Image index 1 maps to Asm, 2 to C,
          // and any other index, including the Flow item's 0, maps to Flow.
          foreach (ListViewItem item in lvTypeSelect.SelectedItems)
          {
              if (item.ImageIndex == 1)
              {
                  m_nftFinnal = NewFileType.Asm;
              }
              else if (item.ImageIndex == 2)
              {
                  m_nftFinnal = NewFileType.C;
              }
              else m_nftFinnal = NewFileType.Flow;
          }
          this.DialogResult = DialogResult.OK;
          this.Close();
      }
     
    }

    /// <summary>
    /// Leaves m_nftFinnal unchanged; callers should check for OK before reading newFileType.
    /// </summary>
    private void btnCancel_Click(object sender, EventArgs e)
    {
      this.DialogResult = DialogResult.Cancel;
      this.Close();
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
      this.components = new System.ComponentModel.Container();
      System.Windows.Forms.ListViewItem flowItem = new System.Windows.Forms.ListViewItem("Natural Flow Language", 0);
      System.Windows.Forms.ListViewItem asmItem = new System.Windows.Forms.ListViewItem("TorlavanLab ASM", 1);
      this.lvTypeSelect = new System.Windows.Forms.ListView();
      this.imageLarge = new System.Windows.Forms.ImageList(this.components);
      this.btnOK = new System.Windows.Forms.Button();
      this.btnCancel = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // lvTypeSelect
      // 
      flowItem.StateImageIndex = 0;
      flowItem.ToolTipText = "Create a Natural Flow Language document.";
      asmItem.StateImageIndex = 0;
      asmItem.ToolTipText = "Create a TorlavanLab ASM source file.";
      this.lvTypeSelect.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            flowItem,
            asmItem});
      this.lvTypeSelect.LargeImageList = this.imageLarge;
      this.lvTypeSelect.Location = new System.Drawing.Point(12, 12);
      this.lvTypeSelect.MultiSelect = false;
      this.lvTypeSelect.Name = "lvTypeSelect";
      this.lvTypeSelect.Size = new System.Drawing.Size(330, 128);
      this.lvTypeSelect.TabIndex = 0;
      this.lvTypeSelect.UseCompatibleStateImageBehavior = false;
      this.lvTypeSelect.DoubleClick += new System.EventHandler(this.btnOK_Click);
      // 
      // imageLarge
      // 
      this.imageLarge.TransparentColor = System.Drawing.Color.Transparent;
      this.imageLarge.Images.Add(Resource1.Natural_Flow);
      this.imageLarge.Images.Add(Resource1.Torlavan_asm);
      this.imageLarge.ImageSize = Resource1.Torlavan_asm.Size;
      // 
      // btnOK
      // 
      this.btnOK.Location = new System.Drawing.Point(110, 154);
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new System.Drawing.Size(113, 29);
      this.btnOK.TabIndex = 1;
      this.btnOK.Text = "OK";
      this.btnOK.UseVisualStyleBackColor = true;
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.Location = new System.Drawing.Point(229, 154);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(113, 29);
      this.btnCancel.TabIndex = 2;
      this.btnCancel.Text = "Cancel";
      this.btnCancel.UseVisualStyleBackColor = true;
      this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
      // 
      // FrmFileNew
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(355, 195);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnOK);
      this.Controls.Add(this.lvTypeSelect);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "FrmFileNew";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "New";
      this.ResumeLayout(false);
    }
    #endregion

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.ListView lvTypeSelect;
    private System.Windows.Forms.ImageList imageLarge;
    private System.Windows.Forms.Button btnOK;
    private System.Windows.Forms.Button btnCancel;
  }
}
