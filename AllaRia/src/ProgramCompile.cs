/*
 * Compiles a program to machine code, shows the assembler listing with a hex dump of the bytes
 * appended, and downloads the bytes to a device over a chosen serial port. The constructor taking
 * a program, and the one taking source when the language is FuturestarASM, fill _strCompile and
 * _binary; both then call InitDialog. InitDialog builds the controls, lists the available ports
 * and restores the port last chosen in any instance. During a download the form passes itself as
 * the IProgressListener, so the downloader's callbacks drive the step label and the progress bar.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;

using System.Windows.Forms;
using QuaviVio;
using DorveNia;
using Downloader;
using SystemInfomation = QuaviVio.SystemInfomation;
using AssembleCompiler = QuaviVio.AssembleCompiler;

namespace AllaRia
{
  class ProgramCompile : Form, IProgressListener
  {
    public enum Language
    {
        FuturestarC,
        FuturestarASM
    }
    #region Constructor
    /// <summary>
    /// Builds no controls and compiles nothing; InitDialog is not called here.
    /// </summary>
    public ProgramCompile()
    {
      if (this.DesignMode)
      {
      }
    }

    public ProgramCompile(QuaviVio.Program program)
    {
      if (program == null)
      {
          throw new Exception("Can not download the empty program!");
      }
      _program = program;
      // The program is first turned into assembly text, then assembled; the assembler's Source
      // listing becomes the start of the displayed text.
      AssembleCompiler.AsmCompiler compiler =
       new AssembleCompiler.AsmCompiler(_program.CompileToString());
      _strCompile = compiler.Source;
      _binary = compiler.Binary.ToArray();
      int iLength = _binary.Length;

      // After two blank lines, a comment header gives the byte count, so the whole listing stays
      // valid assembly comments.
      _strCompile += "\r\n";

      _strCompile += "\r\n";
      _strCompile += ";===========================\r\n";
      _strCompile += ";Binary Code\r\n";
      _strCompile = _strCompile + ";Length:" + iLength + "\r\n";
      _strCompile += ";===========================\r\n";

      IEnumerator<byte> iter = compiler.Binary.GetEnumerator();
      // Positions the enumerator on the first byte; each inner step reads Current and then
      // advances.
      iter.MoveNext();
      // Writes eight bytes per line, prefixed by the offset padded to four hex digits. For
      // example, 10 bytes produce ";0000\t" followed by eight two-digit bytes, then ";0008\t"
      // followed by the last two bytes, with the byte value 10 printed as "0A".
      for (int iBase = 0; iBase < iLength; iBase += 8)
      {
        string strLine = ";";
        string strNumber = Convert.ToString(iBase, 16).ToUpper();
        while (strNumber.Length < 4)
        {
          strNumber = "0" + strNumber;
        }
        strLine += strNumber + "\t";
        //////////////////////////format line
        for (int i = iBase; i < (iBase + 8) && i < iLength; i++)
        {
          strNumber = Convert.ToString(iter.Current, 16).ToUpper();
          iter.MoveNext();
          while (strNumber.Length < 2)
          {
            strNumber = "0" + strNumber;
          }
          strLine += strNumber + " ";
        }
        _strCompile = _strCompile + strLine + "\r\n";
      }

      InitDialog();
    }

    public ProgramCompile(string source , Language lang)
    {
        string statement = source;
        if (lang == Language.FuturestarASM)
        { 
            // On platforms that support interrupts, a short prelude goes before the body. If the
            // source has an "intr:" label the prelude jumps to INTR; otherwise it is three NOPs
            // and a RETI. For FuturestarC nothing is compiled here, so the listing stays empty.
            if (SystemInfomation.Platform.Instance.SupportInterrupt)
            {
                statement = "\n;Program body\n" + statement;
                // Lowercasing first makes the label test case-insensitive, so "INTR:" also
                // matches.
                if (statement.ToLower().IndexOf("intr:") < 0)
                {
                    statement = "\n\tNOP\n\tNOP\n\tNOP\n\tRETI\n" + statement;
                }
                else
                {
                    statement = "\n\tNOP\n\tJUMP INTR\n" + statement;
                }
            }
            AssembleCompiler.AsmCompiler compiler =
             new AssembleCompiler.AsmCompiler(statement);
            _strCompile = compiler.Source;
            _binary = compiler.Binary.ToArray();
            int iLength = _binary.Length;

            _strCompile += "\r\n";

            _strCompile += "\r\n";
            _strCompile += ";===========================\r\n";
            _strCompile += ";Binary Code\r\n";
            _strCompile = _strCompile + ";Length:" + iLength + "\r\n";
            _strCompile += ";===========================\r\n";

            IEnumerator<byte> iter = compiler.Binary.GetEnumerator();
            iter.MoveNext();
            for (int iBase = 0; iBase < iLength; iBase += 8)
            {
                string strLine = ";";
                string strNumber = Convert.ToString(iBase, 16).ToUpper();
                while (strNumber.Length < 4)
                {
                    strNumber = "0" + strNumber;
                }
                strLine += strNumber + "\t";
                //////////////////////////format line
                for (int i = iBase; i < (iBase + 8) && i < iLength; i++)
                {
                    strNumber = Convert.ToString(iter.Current, 16).ToUpper();
                    iter.MoveNext();
                    while (strNumber.Length < 2)
                    {
                        strNumber = "0" + strNumber;
                    }
                    strLine += strNumber + " ";
                }
                _strCompile = _strCompile + strLine + "\r\n";
            }
        }
      InitDialog();
    }

    #endregion

    #region Interface

    protected QuaviVio.Program _program;

    /// <summary>
    /// Returns a one-based index, so the first listed port gives 1 and no selection (index -1)
    /// gives 0. It returns -1 in the designer.
    /// </summary>
    public int SerialPortSelect
    {
      get
      {
        if (this.DesignMode)
        {
          return -1;
        }
        return _ComSelect.SelectedIndex + 1;
      }
    }

    protected string _strCompile = "";
    protected byte[] _binary;

    #endregion

    #region Interface function
    /// <summary>
    /// Remembers the port name in the static field so the next dialog can preselect it.
    /// </summary>
    private void _ComSelect_SelectedIndexChanged(object sender, EventArgs e)
    {
      _lastSelect = _ComSelect.Text;
    }

    /// <summary>
    /// Close is disabled for the whole download and enabled again on every path, including a failed
    /// connection or an exception.
    /// </summary>
    private void btnOK_Click(object sender, EventArgs e)
    {
      btnCancel.Enabled = false;
      BinaryDownloader downloader = BinaryDownloader.Create(_ComSelect.Text);
      if (downloader == null)
      {
        MessageBox.Show("Can not connect the Robot", "Visual TorlavanLab");
        btnCancel.Enabled = true;
        return;
      }
      try
      {
        SystemInfomation.AssembleSystem system =
          SystemInfomation.AssembleSystem.Instance;
        // Group length and delay come from the shared AssembleSystem settings. Only a non-null
        // result from Download is reported as complete.
        if (downloader.Download(_binary, this, system.DownloadGroupLength,
         system.DownloadDelay) != null)
        {
          MessageBox.Show("Download Complete!\n");
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, "Download faild.");
      }
      btnCancel.Enabled = true;
    }

    /// <summary>
    /// Hides this dialog while the listing is shown modally, with the caption built from the
    /// program's name, and shows it again afterwards.
    /// </summary>
    private void btnCode_Click(object sender, EventArgs e)
    {
      CodeForm codeform = new CodeForm();
      codeform.Text = "Robot-\"" + _program.Name + "\"";
      codeform.CodeText = _strCompile;
      this.Visible = false;
      Form owner = Owner;
      owner.Visible = true;
      codeform.ShowDialog(this);
      owner.Visible = true;
      this.Visible = true;
    }

    #endregion

    #region Initilize Dialog
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// CodeView must exist before InitializeComponent, which sets its properties and adds it to the
    /// form. The syntax file is loaded afterwards from a path relative to the working directory.
    /// </summary>
    private void InitDialog()
    {
      string[] PortNames = BinaryDownloader.PortNames;
      CodeView = new ZenvoNiaUILib.Controls.SyntaxHighlightingTextBox.SyntaxEditor();
      CodeView.Font = new Font("Courier", 9);
      InitializeComponent();
      CodeView.SetSyntax("..\\Config\\SyntaxASM.XML");
        _ComSelect.Items.Clear();
      _ComSelect.Items.AddRange(PortNames);

      // A remembered port is restored only if CheckPortName still accepts it; otherwise the first
      // listed port is selected, if there is one.
      if (_lastSelect != null &&
       BinaryDownloader.CheckPortName(_lastSelect))
      {
        _ComSelect.SelectedText = _lastSelect;
        _ComSelect.Text = _lastSelect;
      }
      else
      {
        if (_ComSelect.Items.Count > 0)
        {
          _ComSelect.SelectedIndex = 0;
        }
      }
      // With no ports available, downloading cannot start.
      if (_ComSelect.Items.Count == 0)
      {
        btnOK.Enabled = false;
      }
      MinimizeBox = false;
      MaximizeBox = false;
      FormBorderStyle = FormBorderStyle.FixedDialog;
      SizeGripStyle = SizeGripStyle.Hide;
      CodeView.Text = _strCompile;
      // Appends one space after the listing.
      CodeView.AppendText(" ");
    }

    #endregion
    #region IProgressListener 成员
    void IProgressListener.Start()
        {

        }

    /// <summary>
    /// Marks the current step as done by appending to its label text.
    /// </summary>
    void IProgressListener.FinishStep()
        {
            this._stepIntro.Text = this._stepIntro.Text + "...Success";
        }

    void IProgressListener.Finish()
        {
            this.progressStep.Value = 100;
        }

    /// <summary>
    /// The start and finish bounds are ignored; each step restarts the bar on a fixed 0–100 scale.
    /// </summary>
    void IProgressListener.StartStep(int iStartProgress, int iFinishProgress, string stepIntro)
        {
            this._stepIntro.Text = stepIntro;
            this.progressStep.Minimum = 0;
            this.progressStep.Maximum = 100;
            this.progressStep.Value = 0;
        }

    /// <summary>
    /// The value must stay within 0–100, or ProgressBar throws ArgumentOutOfRangeException.
    /// </summary>
    void IProgressListener.SubProgress(int iSubProgress)
        {
            this.progressStep.Value = iSubProgress;
        }
    #endregion
        #region Windows Form Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
    private void InitializeComponent()
    {
      this._ComSelect = new System.Windows.Forms.ComboBox();
      this.label1 = new System.Windows.Forms.Label();
      this.btnOK = new System.Windows.Forms.Button();
      this.btnCancel = new System.Windows.Forms.Button();
      this.progressStep = new System.Windows.Forms.ProgressBar();
      this._stepIntro = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // _ComSelect
      // 
      this._ComSelect.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this._ComSelect.FormattingEnabled = true;
      this._ComSelect.Location = new System.Drawing.Point(12, 398);
      this._ComSelect.Name = "_ComSelect";
      this._ComSelect.Size = new System.Drawing.Size(142, 20);
      this._ComSelect.TabIndex = 0;
      this._ComSelect.SelectedIndexChanged += new System.EventHandler(this._ComSelect_SelectedIndexChanged);
      // 
      // label1
      // 
      this.label1.Location = new System.Drawing.Point(10, 373);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(140, 22);
      this.label1.TabIndex = 1;
      this.label1.Text = "Serial Port";
      // 
      // btnOK
      // 
      this.btnOK.Location = new System.Drawing.Point(326, 424);
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new System.Drawing.Size(89, 28);
      this.btnOK.TabIndex = 2;
      this.btnOK.Text = "Download";
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Location = new System.Drawing.Point(421, 424);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(89, 28);
      this.btnCancel.TabIndex = 3;
      this.btnCancel.Text = "Close";
      // 
      // progressStep
      // 
      this.progressStep.Location = new System.Drawing.Point(161, 399);
      this.progressStep.Name = "progressStep";
      this.progressStep.Size = new System.Drawing.Size(349, 19);
      this.progressStep.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
      this.progressStep.TabIndex = 8;
      // 
      // _stepIntro
      // 
      this._stepIntro.Location = new System.Drawing.Point(161, 366);
      this._stepIntro.Name = "_stepIntro";
      this._stepIntro.Size = new System.Drawing.Size(340, 23);
      this._stepIntro.TabIndex = 9;
      // 
      // CodeView
      // 
      this.CodeView.BackColor = System.Drawing.SystemColors.Info;
      this.CodeView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.CodeView.Font = new System.Drawing.Font("Courier New", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.CodeView.ForeColor = System.Drawing.Color.SaddleBrown;
      this.CodeView.Location = new System.Drawing.Point(12, 26);
      this.CodeView.MinimumSize = new System.Drawing.Size(450, 280);
      this.CodeView.Name = "CodeView";
      this.CodeView.ReadOnly = true;
      this.CodeView.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.ForcedBoth;
      this.CodeView.Size = new System.Drawing.Size(498, 337);
      this.CodeView.TabIndex = 10;
      this.CodeView.Text = "";
      this.CodeView.WordWrap = false;
      // 
      // label2
      // 
      this.label2.Location = new System.Drawing.Point(14, 8);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(180, 14);
      this.label2.TabIndex = 11;
      this.label2.Text = "Compile result";
      // 
      // ProgramCompile
      // 
      this.AcceptButton = this.btnOK;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new System.Drawing.Size(522, 464);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.CodeView);
      this.Controls.Add(this._stepIntro);
      this.Controls.Add(this.progressStep);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnOK);
      this.Controls.Add(this.label1);
      this.Controls.Add(this._ComSelect);
      this.Name = "ProgramCompile";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Compile and Download";
      this.ResumeLayout(false);

    }

        #endregion

    private System.ComponentModel.IContainer components;
    private ZenvoNiaUILib.Controls.SyntaxHighlightingTextBox.SyntaxEditor CodeView;

    private ComboBox _ComSelect;
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Button btnOK;
    /// <summary>
    /// Static, so it is shared by all instances and outlives any single dialog.
    /// </summary>
    protected static string _lastSelect;
    private ProgressBar progressStep;
    private Label _stepIntro;
    private Label label2;
  }
}
