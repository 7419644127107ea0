/*
 * Main window of an editor that keeps each open document in its own page of a tab control: a
 * graphical flow program drawn on a canvas, a C source editor or an ASM source editor. The
 * constructor builds a toolbar and a shared context menu, lays out a unit selector and a property
 * editor beside the tab area, and opens a first flow program. ActiveGraph, ActiveCSource and
 * ActiveASMSource look at the first control of the selected page to tell what is open, and the
 * edit, save, compile and close handlers try those kinds in turn. Canvas copy and cut fill two
 * clipboards held by the form, _PasteData and _CanvasClip, which paste reads back into whichever
 * graph is active, while text editors use their own Copy, Cut and Paste. Closing a page, or the
 * form, asks to save unsaved work first.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Imaging;
using CanvasSystem;
using QuaviVio;
using System.IO;
using QuaviVio.AssembleCompiler;
using QuaviVio.SystemInfomation;
using System.Collections.Generic;
using ZenvoNiaUILib.Menus;
using ZenvoNiaUILib.Controls.SyntaxHighlightingTextBox;
using ZenvoNiaUILib.Docking;
using ZenvoNiaUILib;
using AllaRia.Properties;
using DorveNia;
using SimpleConfig = DorveNia.SimpleConfig;

namespace AllaRia
{
	/// <summary>
	/// Summary description for MainForm.
	/// </summary>
	internal class FSMainForm : Form
	{
        /// <summary>
        /// Drawn by Renderer_RenderToolStripBackground behind every tool strip other than _tbMain,
        /// stretched to the strip's client rectangle; Dispose releases it together with
        /// _bmpToolbarBack.
        /// </summary>
        Bitmap _bmpStatusBack; //backgroud of status bar
        Bitmap _bmpToolbarBack; //backgroud of toolbar

        #region Custom Definitions
        /// <summary>
        /// Returns the canvas only when the selected page's first control is an FSProgView. It is
        /// null when no page is selected or the page holds a text editor. Most handlers test it
        /// first, so a graph page is served before the text editor branches are tried.
        /// </summary>
        public CanvasGraph ActiveGraph
        {
            get {
                TabPage p = tabControl.SelectedTab;
                if (p == null || !(p.Controls[0] is FSProgView))
                    return null;
                FSProgView pc = p.Controls[0] as FSProgView;
                return pc != null ? pc.Canvas : null; 
            }
        }
        /// <summary>
        /// The selected page's first control is cast with 'as', so this is null for graph pages,
        /// for ASM pages unless that control is an FSCSourceEditor, and when no page is selected.
        /// </summary>
        public FSCSourceEditor ActiveCSource
        {
            get {
                TabPage p = tabControl.SelectedTab;
                if (p == null)
                    return null;
                return p.Controls[0] as FSCSourceEditor; 
            }
        }
        /// <summary>
        /// Same lookup as ActiveCSource for the ASM editor type; null when the selected page holds
        /// something else or nothing is selected.
        /// </summary>
        public FSASMSourceEditor ActiveASMSource
        {
            get {
                TabPage p = tabControl.SelectedTab;
                if (p == null)
                    return null;
                return p.Controls[0] as FSASMSourceEditor; 
            }
        }
        /// <summary>
        /// Scans pages in tab order and selects the first graph page whose program name equals
        /// progname exactly (case-sensitive); returns whether such a page was found. Pages holding
        /// text editors fail the 'as' cast and are skipped.
        /// </summary>
        public bool ActiveGraphView(string progname)
        {
            foreach (TabPage p in tabControl.TabPages)
            {
                if (p == null)
                    continue;
                FSProgView gv = p.Controls[0] as FSProgView;
                if (gv != null && gv.Canvas.ProgramInstance.Name == progname)
                {
                    tabControl.SelectedTab = p;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same scan as ActiveGraphView but leaves the selection alone and returns the matching
        /// canvas, or null. OnFileNewFlow calls it to find an unused "UnNamed" number.
        /// </summary>
        public CanvasGraph GetGraphByName(string progname)
        {
            foreach (TabPage p in tabControl.TabPages)
            {
                if (p == null || !(p.Controls[0] is FSProgView))
                    continue;
                FSProgView gv = p.Controls[0] as FSProgView;
                if (gv != null && gv.Canvas.ProgramInstance.Name == progname)
                {
                    return gv.Canvas;
                }
            }
            return null;
        }
        /// <summary>
        /// Options for the docking Content objects handled by DefineContentState and
        /// DefineControlColors, plus _lastDir, the folder that the open dialogs start in.
        /// </summary>
        protected bool _allowContextMenu = true;
        protected bool _captionBars = true;
        protected bool _closeButtons = true;
        protected bool _customContextMenu;
        /// <summary>
        /// Picks one of four color pairs in DefineControlColors; 0 is the default, and values
        /// outside 0 to 3 leave a control's colors unchanged.
        /// </summary>
        protected int _colorIndex;
        protected bool _tabsBottom = true;
        /// <summary>
        /// Set in the constructor to the install folder's "programs\" and replaced after each open
        /// or Save As. It is stored with a trailing separator.
        /// </summary>
        protected string _lastDir ="";

        #endregion Customer Definitions

        /// <summary>
        /// True after a cut and false after a copy. OnEditPaste empties both clipboards when it is
        /// true, so cut items go in only once, and resets it after every canvas paste.
        /// </summary>
        bool _bPasteOnce = false;
        /// <summary>
        /// Static, so it is shared by every form instance. GetDocumenID increments before
        /// returning, which makes the first id 1.
        /// </summary>
        static uint maxDocumentId = 0;
        /// <summary>
        /// Holds a copied start unit, the unit whose instruction is its progress's InstStart. When
        /// not empty it is pasted instead of _CanvasClip. It is assigned last in the constructor
        /// and must exist before any context menu or paste runs.
        /// </summary>
        PasteBoardData _PasteData;
        /// <summary>
        /// Snapshot of the selected canvas items taken by copy or cut; null until the first one. A
        /// paste places it at TempMousePoint.
        /// </summary>
        CanvasCopyData _CanvasClip;
        /// <summary>
        /// Point passed to the most recent context menu request; a canvas paste of _CanvasClip uses
        /// it as its target.
        /// </summary>
        Point _tmpMousePoint;
        CodeForm _codeform = null;
        /// <summary>
        /// Both are created in InitializeComponent. _propPage shows the object selected on the
        /// canvas, or the active program after a page switch.
        /// </summary>
        UnitSelector _unitSelect;
        PropertiesEditor _propPage;
        public Point TempMousePoint
        {
            set { _tmpMousePoint = value; }
            get { return _tmpMousePoint; }
        }

        #region Variable Definitions
        /// <summary>
        /// Hosts _tbMain in its top panel, the status strip in its bottom panel and
        /// splitContainerMain in its content panel.
        /// </summary>
        private ToolStripContainer toolContainer;
        private StatusStrip _MainStatus;
        private ToolStrip _tbMain;
        private ContextMenuStrip _cmMain;
        /// <summary>
        /// Zoom choices in the status strip, each a whole percentage followed by '%', which
        /// ComboBox_SelectedIndexChanged parses.
        /// </summary>
        private ToolStripComboBox _combScale;
        private ToolStripStatusLabel FSStatusHelp;
        /// <summary>
        /// These six items are shared by the canvas and the text editors. Canvas_OnContentMenu
        /// enables each one for the current context before the menu is shown.
        /// </summary>
        private ToolStripMenuItem itemUndo;
        private ToolStripMenuItem itemRedo;
        private ToolStripMenuItem itemDel;
        private ToolStripMenuItem itemCopy;
        private ToolStripMenuItem itemCut;
        private ToolStripMenuItem itemPaste;
        /// <summary>
        /// Right-aligned status label that editor_SelectionChanged fills with the caret's line
        /// number.
        /// </summary>
        private ToolStripLabel _labStatus;
        private System.Windows.Forms.Panel unitSelectTitle;
        private System.Windows.Forms.Panel propPageTitle;
        private SplitContainer splitContainerLeft;
        private SplitContainer splitContainerMain;
        /// <summary>
        /// One page per open document. The first control on each page decides its kind for the
        /// Active* properties.
        /// </summary>
        private TabControl tabControl;
        // Required designer variable.
        private System.ComponentModel.IContainer components = null;
        #endregion Variable Definitions

        #region Constructor,Destructor,Initializations...
        /// <summary>
        /// The order of steps matters. _tbMain and the menu items are created before
        /// InitializeComponent, and toolContainer is created inside it, so the toolbar can only be
        /// attached afterwards. The _propPage event is hooked only once InitializeComponent has
        /// created _propPage. A splash window covers the setup and is disposed at the end.
        /// </summary>
        public FSMainForm()
        {
            Splash sp = new Splash();
            sp.Show();
            // Double buffering with all painting done in WM_PAINT reduces flicker when the form
            // redraws.
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);//reduce flicks
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);

            CreateToolBar();
            CreateMenu();
            // Set once all buttons exist; every toolbar image is scaled to 24 by 24 pixels.
            _tbMain.ImageScalingSize = new Size(24, 24);
            InitializeComponent();
            // The title panel images are loaded from resources only at run time, not in the
            // designer.
            if (!DesignMode)
                unitSelectTitle.BackgroundImage = Resource1.insSel_Image;
            if (!DesignMode)
                propPageTitle.BackgroundImage = Resource1.propTitle_Image;
            // InitializeComponent never adds the toolbar, so it is placed in the container's top
            // panel here.
            toolContainer.TopToolStripPanel.Controls.Add(_tbMain);
            toolContainer.TopToolStripPanel.Show();
            toolContainer.ContentPanel.Controls.Add(splitContainerMain);
            toolContainer.ContentPanel.ResumeLayout(false);
            toolContainer.TopToolStripPanel.ResumeLayout(false);
            toolContainer.TopToolStripPanel.PerformLayout();
            toolContainer.ResumeLayout(false);
            toolContainer.PerformLayout();
            this.Controls.Add(toolContainer);
            toolContainer.Dock = DockStyle.Fill;

            // Any edit made in the property editor redraws the active graph.
            _propPage.PropertyChanged += new PropertyChanged(_propPage_PropertyChanged);
            tabControl.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

            // Starting folder for OnFileOpen until a file is opened or saved somewhere else.
            _lastDir = CommonFunctions.InstallPath + @"programs\";
            // Key releases are passed on to the active canvas tool.
            KeyUp += new KeyEventHandler(FSMainForm_KeyUp);
            // Passing the form itself as sender makes OnFileNew skip the file type dialog and open
            // a flow program directly.
            OnFileNew(this, new EventArgs());
            _codeform = new CodeForm();
            _codeform.Hide();
            sp.Hide();
            sp.Close();
            sp.Dispose();
            
            // The window title is read from the "title" key of the "ui" section in
            // Config\ZenvoNia.ini under the install folder. A missing or empty value falls back to
            // the built-in title.
            string title = SimpleConfig.ConfigFile.Create(CommonFunctions.InstallPath + "Config\\ZenvoNia.ini").GetValue<string>("ui", "title");
            if (title == null || title == "")
                title = "Visual ZenvoNia for Smart Robot";
            this.Text = title;
            // Created after the first page exists. It must be in place before the form takes
            // input, because the context menu and paste handlers read it.
            _PasteData = new PasteBoardData();
        }

        /// <summary>
        /// Redraws the active graph after a property edit by passing null to UpdateGraph. Nothing
        /// happens when a text editor page is selected.
        /// </summary>
        private void _propPage_PropertyChanged()
        {
            CanvasGraph graph = ActiveGraph;
            if (graph != null)
                graph.UpdateGraph(null);
        }
        #endregion Constructor,Destructor,Initializations ...

        #region Menu Create
        /// <summary>
        /// Builds the six context menu items with no shortcut keys and no check behavior, and wires
        /// each one to its edit handler.
        /// </summary>
        protected void CreateMenu()
        {
            itemUndo = CreateMenuItem("btnUndo", "Undo", Keys.None
                     , CommonFunctions.InstallPath + "images\\ui\\toolbar\\undo.png", new EventHandler(OnEditUndo)
                     , false);
            itemRedo = CreateMenuItem("btnRedo", "Redo", Keys.None
                     , CommonFunctions.InstallPath + "images\\ui\\toolbar\\redo.png", new EventHandler(OnEditRedo)
                     , false);
            itemDel = CreateMenuItem("btnDel", "Del", Keys.None
                     , CommonFunctions.InstallPath + "images\\ui\\toolbar\\editdel.png", new EventHandler(OnEditDelete)
                     , false);
            itemCopy = CreateMenuItem("btnCopy", "Copy", Keys.None
                     , CommonFunctions.InstallPath + "images\\ui\\toolbar\\editcopy.png", new EventHandler(OnEditCopy)
                     , false);
            itemCut = CreateMenuItem("btnCut", "Cut", Keys.None
                     , CommonFunctions.InstallPath + "images\\ui\\toolbar\\editcut.png", new EventHandler(OnEditCut)
                     , false);
            itemPaste = CreateMenuItem("btnPaste", "Paste", Keys.None
                     , CommonFunctions.InstallPath + "images\\ui\\toolbar\\editpaste.png", new EventHandler(OnEditPaste)
                     , false);
            _cmMain = new ContextMenuStrip();
            _cmMain.Items.AddRange(new ToolStripItem[6] { itemUndo, itemRedo, itemDel, itemCopy, itemCut, itemPaste });
        }

        /// <summary>
        /// Builds one menu item. The icon is loaded only when the file exists, otherwise the item
        /// has no image. CheckOnClick is set only when isCheck is true, and a null handler leaves
        /// Click unwired.
        /// </summary>
        protected ToolStripMenuItem CreateMenuItem(string name, string text
            , Keys shortcutkeys
            , string iconFile
            , EventHandler ehandle
            ,bool isCheck)
        {
            ToolStripMenuItem mCommand = new ToolStripMenuItem();
            mCommand.Name = name;
            mCommand.Text = text;
            mCommand.ShowShortcutKeys = true;
            mCommand.ShortcutKeys = shortcutkeys;

            if (iconFile != null && File.Exists(iconFile))
                mCommand.Image = new Bitmap(iconFile);
            if (isCheck)
                mCommand.CheckOnClick = true;
            if (ehandle != null)
                mCommand.Click += ehandle;
            return mCommand;
        }
        #endregion Menu Create

        #region ToolBar Create
        /// <summary>
        /// Always adds eleven buttons, plus two interrupt buttons when
        /// Platform.Instance.SupportInterrupt is true. Only "btnLine" and "btnDelLine" are check
        /// buttons. Canvas_ToolChanged looks them up by these names to keep their state in line
        /// with the canvas tool, and OnInsertLine and OnEditLine read that state.
        /// </summary>
        protected void CreateToolBar()
        {
            _tbMain = new ToolStrip();

            _tbMain.GripStyle = ToolStripGripStyle.Hidden;
            _tbMain.Dock = DockStyle.None;
            _tbMain.RenderMode = ToolStripRenderMode.Professional;
            // When the sender is this button, OnFileNew shows the file type dialog instead of
            // creating a flow program directly.
            ToolStripButton btnNew = CreateToolButton("btnNew", "New"
                              , CommonFunctions.InstallPath + "images\\ui\\toolbar\\filenew.png", "Creat New Graph Program"
                              , new System.EventHandler(OnFileNew)
                              , false);
            _tbMain.Items.AddRange(new ToolStripItem[11] {btnNew
                            ,CreateToolButton("btnOpen", "Open"
                                         ,CommonFunctions.InstallPath + "images\\ui\\toolbar\\fileopen.png" , "Open Program"
                                         , new System.EventHandler(OnFileOpen)
                                         ,false)
                            ,CreateToolButton("btnSave","Save"
                                         ,CommonFunctions.InstallPath + "images\\ui\\toolbar\\filesave.png","Save Program"
                                         , new System.EventHandler(OnFileSave)
                                         ,false)
                            ,CreateToolButton("btnSaveAs","Save As"
                                         ,CommonFunctions.InstallPath + "images\\ui\\toolbar\\filesaveas.png","Save Program As"
                                         , new System.EventHandler(OnFileSaveAs)
                                         ,false)
                            ,CreateToolButton("btnImport","Import"
                                         ,CommonFunctions.InstallPath + "images\\ui\\toolbar\\robotopen.png" , "Import MCU KIT Config"
                                         , new System.EventHandler(OnRobotOpen)
                                         ,false)
                            , CreateToolButton("btnExport","Export"
                                         , CommonFunctions.InstallPath + "images\\ui\\toolbar\\robotsave.png","Export MCU KIT Config"
                                         , new System.EventHandler(OnRobotSave)
                                         ,false)
                            ,CreateToolButton("btnLine","Draw Line"
                                         ,CommonFunctions.InstallPath + "images\\ui\\toolbar\\linkline.png" ,"Draw LinkLine"
                                         ,new System.EventHandler(OnInsertLine)
                                         ,true)
                            ,CreateToolButton("btnDelLine","Delete Line"
                                         ,CommonFunctions.InstallPath + "images\\ui\\toolbar\\delline.png" , "Delete LinkLine"
                                         ,new System.EventHandler(OnEditLine)
                                         ,true)
                            ,CreateToolButton("btnDownload","Download"
                                         ,CommonFunctions.InstallPath + "images\\ui\\toolbar\\progdown.png","Download the Program to MCU KIT"
                                         ,new System.EventHandler(OnProgramCompile)
                                         ,false)
                            ,CreateToolButton("btnAddSub","New Sub"
                                         ,CommonFunctions.InstallPath + "images\\ui\\toolbar\\addsub.png" , "Add a New Sub"
                                         , new EventHandler(OnProgramNewSub)
                                         ,false)
                            ,CreateToolButton("btnDelSub","Delete Sub"
                                         ,CommonFunctions.InstallPath + "images\\ui\\toolbar\\delsub.png" , "Delete a sub"
                                         ,new EventHandler(OnProgramDelSub)
                                         ,false)
                        });
                // The interrupt buttons only exist when the platform supports interrupts.
                // OnProgramAddIntr also allows at most one interrupt per program.
                if (Platform.Instance.SupportInterrupt)
                    _tbMain.Items.AddRange(new ToolStripItem[2] { CreateToolButton("btnAddIntr", "New Interrupt"
                                , CommonFunctions.InstallPath + "images\\ui\\toolbar\\addint.png", "Add Interrupt"
                                , new EventHandler(OnProgramAddIntr)
                                , false)
                            ,CreateToolButton("btnDelIntr","Delete Interrupt"
                                         ,CommonFunctions.InstallPath + "images\\ui\\toolbar\\removeint.png" , "Remove Interrupt"
                                         , new System.EventHandler(OnProgramDelIntr)
                                         ,false)
                                });

        }

        /// <summary>
        /// Buttons are fixed at 70 by 56 pixels with AutoSize off, so every button has the same
        /// size whatever its text. Icons follow the same file check as CreateMenuItem and sit above
        /// the text.
        /// </summary>
        protected ToolStripButton CreateToolButton(string name, string text
            , string iconFile
            , string tooltiptext
            , EventHandler ehandle
            ,bool isCheck)
        {
            ToolStripButton tb = new ToolStripButton();
            tb.Name = name;
            tb.Text = text;
            tb.Width = 70;
            tb.Height = 56;
            tb.AutoSize = false;
            tb.ToolTipText = tooltiptext;
            if (iconFile != null && File.Exists(iconFile))
                tb.Image = new Bitmap(iconFile);
            if (isCheck)
                tb.CheckOnClick = true;
            tb.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            tb.TextImageRelation = TextImageRelation.ImageAboveText;

            if (ehandle != null)
                tb.Click += ehandle;
            return tb;
        }
        #endregion ToolBar Create
       
        #region Events Handle
        /// <summary>
        /// Shared by the canvas menu event and by right-clicks in the editors. For a graph, undo
        /// and redo follow the canvas. Delete, cut and copy are enabled whenever SelectedItems is
        /// non-null, even when the list is empty, and paste is enabled when either clipboard has
        /// content. For a text editor, the selection and the Windows clipboard decide. With neither
        /// kind active, no menu is shown.
        /// </summary>
        private void Canvas_OnContentMenu(Point pos)
        {
            SyntaxEditor acs = null;
            CanvasGraph cf = ActiveGraph;
            if (cf != null)
            {
                itemRedo.Enabled = cf.CanRedo;
                itemUndo.Enabled = cf.CanUndo;
                if (cf.SelectedItems == null)
                {
                    itemDel.Enabled = false;
                    itemCut.Enabled = false;
                    itemCopy.Enabled = false;
                }
                else
                {
                    itemDel.Enabled = true;
                    itemCut.Enabled = true;
                    itemCopy.Enabled = true;
                }
                if (_PasteData.IsEmpty == false
                   || _CanvasClip != null)
                {
                    itemPaste.Enabled = true;
                }
                else
                {
                    itemPaste.Enabled = false;
                }
            }
            else
            {
                // A C editor is checked before an ASM editor; the first one found supplies the
                // selection.
                if (ActiveCSource != null)
                    acs = ActiveCSource;
                else if (ActiveASMSource != null)
                    acs = ActiveASMSource;
                if (acs == null)
                    return;
                // A null or empty selection disables delete, cut and copy; paste depends only on
                // whether the system clipboard holds text.
                bool hastxt = acs.SelectedText != null && acs.SelectedText.Length > 0;
                bool clipboardHasTxt = Clipboard.ContainsText();

                itemDel.Enabled = hastxt;
                itemCut.Enabled = hastxt;
                itemCopy.Enabled = hastxt;
                itemPaste.Enabled = clipboardHasTxt;
            }
            _cmMain.Show(pos);
            // Kept for OnEditPaste, which places _CanvasClip items at this point.
            TempMousePoint = pos;
        }

        /// <summary>
        /// The property editor shows whatever the canvas reports as selected.
        /// </summary>
        private void Canvas_SelectChanged(IPropertyContainer obj)
        {
            _propPage.Object = obj;
        }

        /// <summary>
        /// Changes on a canvas other than the active one are ignored. The tool's type is compared
        /// exactly, so LineCreator checks only the Draw Line button, LineEditor checks only Delete
        /// Line, and any other type, including a subclass, clears both.
        /// </summary>
        private void Canvas_ToolChanged(CanvasGraph canvas, OperatorTool tool)
        {
            if (canvas == ActiveGraph)
            {
                if (tool.GetType() == typeof(LineCreator))
                {
                    (_tbMain.Items["btnLine"] as ToolStripButton).Checked = true;
                    (_tbMain.Items["btnDelLine"] as ToolStripButton).Checked = false;
                }
                else if (tool.GetType() == typeof(LineEditor))
                {
                    (_tbMain.Items["btnLine"] as ToolStripButton).Checked = false;
                    (_tbMain.Items["btnDelLine"] as ToolStripButton).Checked = true;
                }
                else
                {
                    (_tbMain.Items["btnLine"] as ToolStripButton).Checked = false;
                    (_tbMain.Items["btnDelLine"] as ToolStripButton).Checked = false;
                }
            }
        }

        /// <summary>
        /// Returns false only when the user picks Cancel, or picks Yes and the document still
        /// counts as unsaved afterwards. It returns true in every other case, including when no
        /// page is selected. A graph page is checked first, then C, then ASM, and a saved document
        /// closes without a prompt.
        /// </summary>
        protected bool CloseActiveTab()
        {
            TabPage page = tabControl.SelectedTab;
            if(page!=null)
            {
                if(ActiveGraph !=null)
                {
                    if (ActiveGraph.UnSaved)
                    {
                        string name = ActiveGraph.ProgramInstance.Name;
                        // Cancel keeps the tab open and returns false. No closes it without
                        // saving, and Yes saves through OnFileSave and closes only when the save
                        // went through; a cancelled or failed save keeps the tab open.
                        switch (MessageBox.Show("[" + name + "]has not be saved ,save now?", "Visual ZenvoNia", MessageBoxButtons.YesNoCancel))
                        {
                            case DialogResult.Cancel:
                                return false;
                            case DialogResult.Yes:
                                OnFileSave(null, null);
                                if (ActiveGraph.UnSaved)
                                    return false;
                                break;
                        }
                    }
                }
                else if (ActiveCSource != null)
                {
                    // Same prompt rule as for a graph, using the editor's Saved flag instead of
                    // UnSaved.
                    if (ActiveCSource.Saved == false)
                    {
                        string name = ActiveCSource.ProgramName;
                        switch (MessageBox.Show("[" + name + "]has not be saved,save now?", "Visual ZenvoNia", MessageBoxButtons.YesNoCancel))
                        {
                            case DialogResult.Cancel:
                                return false;
                            case DialogResult.Yes:
                                OnFileSave(null, null);
                                if (ActiveCSource.Saved == false)
                                    return false;
                                break;
                        }
                    }
                }
                else if (ActiveASMSource != null)
                {
                    // Same prompt rule again for an ASM editor.
                    if (ActiveASMSource.Saved == false)
                    {
                        string name = ActiveASMSource.ProgramName;
                        switch (MessageBox.Show("[" + name + "]has not be saved,save now?", "Visual ZenvoNia", MessageBoxButtons.YesNoCancel))
                        {
                            case DialogResult.Cancel:
                                return false;
                            case DialogResult.Yes:
                                OnFileSave(null, null);
                                if (ActiveASMSource.Saved == false)
                                    return false;
                                break;
                        }
                    }
                }
                
                // The page is removed before it is disposed, and disposing it also disposes the
                // view or editor it holds.
                tabControl.TabPages.Remove(page);
                page.Dispose();
            }
            return true;
        }

        /// <summary>
        /// Strips the final '%' and divides by 100: "75%" becomes "75", then 0.75. The list is a
        /// DropDownList, so only the fixed entries reach this code. Nothing happens unless a graph
        /// is active.
        /// </summary>
        private void ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            string str = _combScale.ComboBox.Text;
            if (str != null && str.Length > 0)
            {
                float scale = (float)Convert.ToDouble(str.Substring(0, str.Length - 1)) / 100F;
                CanvasGraph canvas = ActiveGraph;
                if (canvas != null)
                    canvas.Scale = scale;
            }
        }
        /// <summary>
        /// Copies the form's caption bar and close button flags onto a docking content.
        /// </summary>
        protected void DefineContentState(Content c)
        {
            // captionbar
            c.CaptionBar = _captionBars;
            // close button
            c.CloseButton = _closeButtons;
        }
        /// <summary>
        /// Forms and panels are skipped. Index 0 uses the system control colors, and 1 to 3 use
        /// fixed back and fore color pairs.
        /// </summary>
        protected void DefineControlColors(Content c)
        {
            // Only test for color combination on plain control (not on forms and panels)
            if (c.Control is Form || c.Control is System.Windows.Forms.Panel) return;
            switch (_colorIndex) 
            {
                case 0:		// default system colors
                    c.Control.BackColor = SystemColors.Control;
                    c.Control.ForeColor = SystemColors.ControlText;
                    break;
                case 1:		// microsoft visual studio.net default
                    c.Control.BackColor = Color.DarkSlateBlue;
                    c.Control.ForeColor = Color.White;
                    break;
                case 2:		// win microsof media player
                    c.Control.BackColor = Color.Firebrick;
                    c.Control.ForeColor = Color.White;
                    break;
                case 3:		// visual studio.net 2003
                    c.Control.BackColor = Color.PaleGreen;
                    c.Control.ForeColor = Color.Black;
                    break;
            }
        }
        /// <summary>
        /// The bitmaps are released inside the components check, so only when disposing is true and
        /// components is non-null; the base form is disposed in every case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
                if (_bmpToolbarBack != null)
                {
                    _bmpToolbarBack.Dispose();
                }
                if (_bmpStatusBack != null)
                {
                    _bmpStatusBack.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Shows the caret's line number counting from 1. GetLineFromCharIndex counts from 0, so a
        /// caret on the third line, index 2, shows 3. Senders that are not a RichTextBox are
        /// ignored.
        /// </summary>
        private void editor_SelectionChanged(object sender, EventArgs e)
        {
            if(sender is RichTextBox)
            {
                RichTextBox tb = (RichTextBox)sender;
                int index =tb.SelectionStart;
                _labStatus.Text ="       Current Line      "+ (tb.GetLineFromCharIndex(index) + 1);
            }
        }

        /// <summary>
        /// The right button opens the edit menu over a source editor, as over the canvas.
        /// </summary>
        private void editor_MouseUp(object sender, MouseEventArgs e)
        {
            // Cursor.Position is in screen coordinates, which ContextMenuStrip.Show(Point)
            // expects.
            if (e.Button == MouseButtons.Right)
                Canvas_OnContentMenu(Cursor.Position);
        }

        /// <summary>
        /// Forwards the key to the active canvas tool's OnKeyPress; nothing happens without a graph
        /// or a tool.
        /// </summary>
        private void FSMainForm_KeyUp(object sender, KeyEventArgs e)
        {
            if (ActiveGraph != null && ActiveGraph.CurrentTool != null)
                ActiveGraph.CurrentTool.OnKeyPress(e);
        }

        private void FSStatusHelp_Click(object sender, EventArgs e) { }

        /// <summary>
        /// Increments the shared counter and returns the new value, so ids come out as 1, 2, 3 and
        /// so on.
        /// </summary>
        public static uint GetDocumenID()
        {
            maxDocumentId++;
            return maxDocumentId;
        }

        /// <summary>
        /// The left split stacks the unit selector over the property editor, each under a 41-pixel
        /// title panel. Each title is added after its Fill-docked control, so it is docked first
        /// and stays above it. The right split holds the tab control, whose selection change and
        /// double-click are wired here. The status strip gets the help label, the zoom list and the
        /// line label, and the form becomes an MDI container that opens maximized.
        /// </summary>
        private void InitializeComponent()
        {
            toolContainer = new ToolStripContainer();
            _MainStatus = new StatusStrip();
            splitContainerMain = new SplitContainer();
            unitSelectTitle = new System.Windows.Forms.Panel();
            propPageTitle = new System.Windows.Forms.Panel();
            splitContainerLeft = new SplitContainer();
            FSStatusHelp = new ToolStripStatusLabel();
            _MainStatus.Items.AddRange(new ToolStripItem[] { FSStatusHelp });
            _unitSelect = new UnitSelector();
            _propPage = new PropertiesEditor();
            _propPage.Dock = DockStyle.Fill;
            splitContainerMain.Panel1.SuspendLayout();
            splitContainerMain.Panel2.SuspendLayout();
            splitContainerMain.SuspendLayout();
            splitContainerLeft.Panel1.SuspendLayout();
            splitContainerLeft.Panel2.SuspendLayout();
            splitContainerLeft.SuspendLayout();
            SuspendLayout();
            //
            //_MainStatus
            //
            _MainStatus.Name = "_MainStatus";
            //
            // splitContainerLeft
            //
            splitContainerLeft.Panel1.Controls.Add(_unitSelect);
            splitContainerLeft.Panel1.Controls.Add(unitSelectTitle);
            splitContainerLeft.Panel2.Controls.Add(_propPage);
            splitContainerLeft.Panel2.Controls.Add(propPageTitle);
            //
            // _unitSelect
            //
            _unitSelect.Location = new System.Drawing.Point(0, 40);
            _unitSelect.Dock = DockStyle.Fill;
            _unitSelect.BorderStyle = BorderStyle.None;
            _unitSelect.BackColor = Color.White;
            _unitSelect.Size = new System.Drawing.Size(200, 400);
            //
            // PropertiesEditor
            //
            _propPage.Location = new System.Drawing.Point(0, 40);
            _propPage.Dock = DockStyle.Fill;
            _propPage.BorderStyle = BorderStyle.None;
            _propPage.BackColor = Color.White;
            _propPage.Size = new System.Drawing.Size(200, 200);
            splitContainerLeft.Dock = DockStyle.Fill;
            splitContainerLeft.Location = new System.Drawing.Point(0, 0);
            splitContainerLeft.Name = "splitContainerLeft";
            splitContainerLeft.Orientation = System.Windows.Forms.Orientation.Horizontal;
            splitContainerLeft.TabIndex = 1;
            splitContainerLeft.Text = "splitContainerLeft";
            splitContainerLeft.SplitterDistance = 400;
            splitContainerLeft.Size = new System.Drawing.Size(200, 600);
            //
            // tabControl
            //
            tabControl = new System.Windows.Forms.TabControl();
            tabControl.Appearance = System.Windows.Forms.TabAppearance.Normal;
            tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            tabControl.Name = "tabControl";
            tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectionChanged);
            tabControl.DoubleClick += new System.EventHandler(this.tabControl_DoubleClick);
            //
            // splitContainerMain
            //
            splitContainerMain.Orientation = Orientation.Vertical;
            splitContainerMain.Dock = DockStyle.Fill;
            splitContainerMain.Location = new System.Drawing.Point(0, 0);
            splitContainerMain.Name = "splitContainerMain";
            splitContainerMain.SplitterDistance = 35;
            splitContainerMain.Panel1.Controls.Add(splitContainerLeft);
            splitContainerMain.Panel2.Controls.Add(tabControl);
            splitContainerMain.TabIndex = 0;
            splitContainerMain.Text = "splitContainerMain";
            //
            // unitSelectTitle
            //
            unitSelectTitle.Dock = System.Windows.Forms.DockStyle.Top;
            unitSelectTitle.Name = "unitSelectTitle";
            unitSelectTitle.Size = new System.Drawing.Size(197, 41);
            unitSelectTitle.MinimumSize = new System.Drawing.Size(0, 41);
            unitSelectTitle.TabIndex = 0;
            unitSelectTitle.TabStop = false;
            //
            // propPageTitle
            //
            propPageTitle.Dock = System.Windows.Forms.DockStyle.Top;
            propPageTitle.Name = "propPageTitle";
            propPageTitle.Size = new System.Drawing.Size(197, 41);
            propPageTitle.MinimumSize = new System.Drawing.Size(0, 41);
            propPageTitle.TabIndex = 0;
            propPageTitle.TabStop = false;
            //
            // FSStatusHelp
            //
            FSStatusHelp.BackColor = System.Drawing.Color.Transparent;
            FSStatusHelp.Name = "FSStatusHelp";
            FSStatusHelp.Click += new System.EventHandler(this.FSStatusHelp_Click);
            //
            // toolContainer
            //
            toolContainer.BottomToolStripPanel.Controls.Add(_MainStatus);
            //
            //_combScale
            //
            _combScale = new ToolStripComboBox();
            _combScale.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            _combScale.ComboBox.Items.AddRange(new object[6] {
                                     "15%",
                                     "25%",
                                     "50%",
                                     "75%",
                                     "100%",
                                     "150%"
                                 });
            _combScale.Text = "Zoom scale";
            //
            //_labStatus
            //
            _labStatus = new ToolStripLabel();
            _labStatus.Text = "";
            _labStatus.Alignment = ToolStripItemAlignment.Right;
            _labStatus.Dock = DockStyle.Right;

            _MainStatus.Items.Add(_combScale);
            _MainStatus.Items.Add(_labStatus);
            _MainStatus.LayoutStyle = ToolStripLayoutStyle.Table;
            _combScale.ComboBox.SelectedIndexChanged += new EventHandler(ComboBox_SelectedIndexChanged);
            //
            // MainForm
            //
            IsMdiContainer = true;
            Name = "FSMainForm";
            Icon = Resource1.big;
            splitContainerMain.Panel1.ResumeLayout(false);
            splitContainerMain.Panel1.PerformLayout();
            splitContainerMain.Panel2.ResumeLayout(false);
            splitContainerMain.Panel2.PerformLayout();
            splitContainerMain.ResumeLayout(false);
            splitContainerLeft.Panel1.ResumeLayout(false);
            splitContainerLeft.Panel1.PerformLayout();
            splitContainerLeft.Panel2.ResumeLayout(false);
            splitContainerLeft.Panel2.PerformLayout();
            splitContainerLeft.ResumeLayout(false);
            RightToLeft = System.Windows.Forms.RightToLeft.Inherit;
            WindowState = System.Windows.Forms.FormWindowState.Maximized;
            _MainStatus.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Each pass closes the selected tab, graph or source. A Cancel on any save prompt
            // cancels the form closing. The loop only ends because CloseActiveTab removes the
            // page whenever it returns true.
            while (tabControl.SelectedTab != null)
            {
                if (CloseActiveTab() == false)
                {
                    // Cancel keeps the form open; pages already closed in earlier passes stay
                    // closed.
                    e.Cancel = true;
                    return;
                }
            }
        }

        protected void OnDeleteLine(object sender, EventArgs e)
        {
            MenuCommand mc = (MenuCommand)sender;
        }

        /// <summary>
        /// Text editors are served first. For a canvas, if the selection holds a start unit, only
        /// the first start unit goes into _PasteData and _CanvasClip is left unchanged. Otherwise
        /// the whole selection becomes _CanvasClip and _PasteData is emptied. For example, a
        /// selection of Start, A and B copies only Start. Clearing _bPasteOnce lets a copy be
        /// pasted many times.
        /// </summary>
        protected void OnEditCopy(object sender, EventArgs e)
        {
            _bPasteOnce = false;
            FSCSourceEditor ce = ActiveCSource;
            if (ce != null)
            {
                ce.Copy();
                return;
            }
            FSASMSourceEditor aue = ActiveASMSource;
            if (aue != null)
            {
                aue.Copy();
                return;
            }

            CanvasGraph cf = ActiveGraph;
            if (cf != null)
            {
                List<CanvasItem> lstItem = cf.SelectedItems;
                if (lstItem == null || lstItem.Count == 0)
                    return;
                bool SpecialUnit = false;
                foreach (CanvasItem item in lstItem)
                {
                    if (item is ProgUnit)
                    {
                        ProgUnit pu = (ProgUnit)item;
                        // A start unit is one whose instruction is the InstStart of the progress
                        // that owns it.
                        if (pu.InstObject == pu.InstObject.OwnProgress.InstStart)
                        {
                            SpecialUnit = true;
                            break;
                        }
                    }
                }
                if (SpecialUnit)
                {
                    foreach (CanvasItem item in lstItem)
                    {
                        if (item is ProgUnit && ((ProgUnit)item).InstObject == ((ProgUnit)item).InstObject.OwnProgress.InstStart)
                        {
                            _PasteData.Copy((ProgUnit)item);
                            break;
                        }
                    }
                }
                else
                {
                    _CanvasClip = CanvasCopyData.CreateCopyData(lstItem);
                    _PasteData.Copy(null);
                }
            }
        }

        /// <summary>
        /// Marks the next paste as the only one allowed. A canvas cut snapshots the whole
        /// selection, start units included, and then removes it from the graph.
        /// </summary>
        protected void OnEditCut(object sender, EventArgs e)
        {
            _bPasteOnce = true;
            FSCSourceEditor ce = ActiveCSource;
            if (ce != null)
            {
                ce.Cut();
                return;
            }
            FSASMSourceEditor aue = ActiveASMSource;
            if (aue != null)
            {
                aue.Cut();
                return;
            }
            CanvasGraph cf = ActiveGraph;
            if (cf != null)
            {
                List<CanvasItem> lstItem = cf.SelectedItems;
                _CanvasClip = CanvasCopyData.CreateCopyData(lstItem);
                // As after a copy, _PasteData is emptied so that the paste takes the cut items.
                _PasteData.Copy(null);
                cf.RemoveSelected();
            }
        }

        /// <summary>
        /// Acts only on a graph. With a text editor selected, this command does nothing here.
        /// </summary>
        protected void OnEditDelete(object sender, EventArgs e)
        {
            CanvasGraph cf = ActiveGraph;
            if (cf != null)
                cf.RemoveSelected();
        }

        /// <summary>
        /// Two kinds of sender, matched by exact type. A MenuCommand flips its own Checked flag and
        /// switches between LineEditor and no tool. A ToolStripButton has already flipped its
        /// CheckState through CheckOnClick, so checked gives a LineEditor and unchecked gives no
        /// tool. Any other sender does nothing.
        /// </summary>
        protected void OnEditLine(object sender, EventArgs e)
        {
            CanvasGraph cv = ActiveGraph;
            if (cv == null)
                return;
            if (sender.GetType() == typeof(MenuCommand))
            {
                MenuCommand mc = (MenuCommand)sender;
                if (cv != null)
                {
                    if (mc.Checked == false)
                    {
                        cv.CurrentTool = new LineEditor(cv);
                        mc.Checked = true;
                    }
                    else
                    {
                        cv.CurrentTool = null;
                        mc.Checked = false;
                    }
                }
                return;
            }
            if(sender.GetType() == typeof(ToolStripButton))
            {
                if (((ToolStripButton)sender).CheckState == CheckState.Checked)
                {
                    cv.CurrentTool = new LineEditor(cv);
                }
                else
                {
                    cv.CurrentTool = null;
                }
            }
        }

        /// <summary>
        /// Text editors paste from the system clipboard. A graph pastes from the form's two
        /// clipboards.
        /// </summary>
        protected void OnEditPaste(object sender, EventArgs e)
        {
            FSCSourceEditor ce = ActiveCSource;
            if (ce != null)
            {
                ce.Paste();
                return;
            }
            FSASMSourceEditor aue = ActiveASMSource;
            if (aue != null)
            {
                aue.Paste();
                return;
            }
            CanvasGraph cf = ActiveGraph;
            if (cf != null)
            {
                // _PasteData takes precedence over _CanvasClip. Copy and cut always leave one of
                // them empty or replaced, so the most recent copy or cut wins.
                if (!_PasteData.IsEmpty)
                    _PasteData.PasteTo(cf);
                else if (_CanvasClip != null)
                    _CanvasClip.CopyTo(cf, TempMousePoint);

                // After a cut, one paste empties both clipboards. Cutting and pasting twice places
                // the items once, and the second paste finds nothing.
                if (_bPasteOnce)
                {
                    //Forbid paste again
                    _PasteData.Copy(null);
                    _CanvasClip = null;
                }
                // Reset after every canvas paste, so content copied afterwards can be pasted
                // repeatedly.
                _bPasteOnce = false;
            }
        }

        /// <summary>
        /// Same dispatch order as undo: C editor, then ASM editor, then graph.
        /// </summary>
        protected void OnEditRedo(object sender, EventArgs e)
        {
            FSCSourceEditor ce = ActiveCSource;
            if (ce != null)
            {
                ce.Redo();
                return;
            }
            FSASMSourceEditor aue = ActiveASMSource;
            if (aue != null)
            {
                aue.Redo();
                return;
            }
            CanvasGraph cf = ActiveGraph;
            if (cf != null)
            {
                cf.Redo();
            }
        }

        /// <summary>
        /// The first active kind found handles the undo: C editor, then ASM editor, then graph.
        /// </summary>
        protected void OnEditUndo(object sender, EventArgs e)
        {
            FSCSourceEditor ce = ActiveCSource;
            if (ce != null)
            {
                ce.Undo();
                return;
            }
            FSASMSourceEditor aue = ActiveASMSource;
            if (aue != null)
            {
                aue.Undo();
                return;
            }
            CanvasGraph cf = ActiveGraph;
            if (cf != null)
            {
                cf.Undo();
            }
        }

        /// <summary>
        /// Goes through tabControl_ClosePressed, so a new flow program appears if no graph is
        /// selected after the close.
        /// </summary>
        protected void OnFileClose(object sender, EventArgs e)
        {
            tabControl_ClosePressed(sender, e);
        }

        protected void OnFileExit(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// When sender is the form itself, as from the constructor and tabControl_ClosePressed, a
        /// flow program is created at once. Otherwise a dialog asks for the type: Asm and C open
        /// source editors, any other choice opens a flow program, and closing the dialog without OK
        /// does nothing.
        /// </summary>
        protected void OnFileNew(object sender, EventArgs e)
        {
            if(sender==this)
                OnFileNewFlow();
            else
            {
                FrmFileNew dlg = new FrmFileNew();
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                if (dlg.newFileType == FrmFileNew.NewFileType.Asm)
                    OnFileNewASM();
                else if (dlg.newFileType == FrmFileNew.NewFileType.C)
                    OnFileNewC();
                else
                    OnFileNewFlow();
            }
        }
      
        /// <summary>
        /// The page is titled "UnNamed ASM1". Unlike OnFileNewFlow, no search is made for a free
        /// number. The editor's selection and mouse events are wired for the line label and the
        /// context menu.
        /// </summary>
        protected void OnFileNewASM()
        {
            String Name = "UnNamed ASM";
            int index = 1;
            string UnnamedName = Name + index;

            FSASMSourceEditor editor = new FSASMSourceEditor();
            editor.SelectionChanged += new EventHandler(editor_SelectionChanged);
            editor.MouseUp += new MouseEventHandler(editor_MouseUp);
            TabPage page = new TabPage(UnnamedName);
            page.Controls.Add(editor);

            editor.Dock = System.Windows.Forms.DockStyle.Fill;

            tabControl.TabPages.Add(page);
            tabControl.SelectedTab = page;
        }

        /// <summary>
        /// Builds a C editor page titled "UnNamed C1" in the same way as OnFileNewASM.
        /// </summary>
        protected void OnFileNewC()
        {
            String Name = "UnNamed C";
            int index = 1;
            string UnnamedName = Name + index;

            FSCSourceEditor editor = new FSCSourceEditor();
            editor.SelectionChanged += new EventHandler(editor_SelectionChanged);
            editor.MouseUp += new MouseEventHandler(editor_MouseUp);
            TabPage page = new TabPage(UnnamedName);
            page.Controls.Add(editor);

            editor.Dock = System.Windows.Forms.DockStyle.Fill;

            tabControl.TabPages.Add(page);
            tabControl.SelectedTab = page;

        }

        /// <summary>
        /// Picks the first free "UnNamed" number: with UnNamed1 and UnNamed2 open it creates
        /// UnNamed3, and a closed UnNamed1 is reused. The canvas events are wired before the page
        /// is added and selected.
        /// </summary>
        protected void OnFileNewFlow()
        {
            string Name = "UnNamed";
            int index =1;
            string UnnamedName = Name + index;
            while(GetGraphByName(UnnamedName)!=null)
            {
                index++;
                UnnamedName = Name + index;
            }

            Program program = new Program(UnnamedName);
            FSProgView view = new FSProgView(program);
            // Undo recording stays off while the Start and End units and their link are added, so
            // the initial layout cannot be undone.
            view.Canvas.RecordUndo = false;
            view.Canvas.SelectChanged += new SelectedChangedEvent(Canvas_SelectChanged);
            view.Canvas.ToolChanged += new CurrentToolChangedEvent(Canvas_ToolChanged);
            view.Canvas.OnContentMenu += new ContentMenuEvent(Canvas_OnContentMenu);

            TabPage page = new TabPage(program.Name);
            page.Controls.Add(view);
            view.Dock = System.Windows.Forms.DockStyle.Fill;

            tabControl.TabPages.Add(page);
            tabControl.SelectedTab = page;

            // Start at (125, 50) and End at (125, 350) are bound to the main progress's start and
            // end instructions and to this canvas. The link from Start's main output to End's
            // input gets its points computed.
            ProgUnit originUnit = new ProgUnit(new Point(125, 50), InstructionTypeBase.Instance.TypeByName("Start"));
            originUnit.InstObject = program.MainProgress.InstStart;
            originUnit.Canvas = view.Canvas;
            ProgUnit exitUnit = new ProgUnit(new Point(125, 350), InstructionTypeBase.Instance.TypeByName("End"));
            exitUnit.InstObject = program.MainProgress.InstEnd;
            exitUnit.Canvas = view.Canvas;
            LinkLine linkLine = new LinkLine(originUnit.MainOutput, exitUnit.Input);
            linkLine.Canvas = view.Canvas;
            linkLine.UpdatePoints();
            view.Canvas.RecordUndo = true;
        }

        /// <summary>
        /// Several files can be chosen at once. _lastDir follows the folder of FileName, the first
        /// selected file. Each file is opened on its own, and failures are gathered into one
        /// message, so the files that did open stay open.
        /// </summary>
        protected void OnFileOpen(object sender, EventArgs e)
        {
            OpenFileDialog openDialog = new OpenFileDialog();
            if (_lastDir == null || _lastDir =="")
            {
                
                openDialog.InitialDirectory =CommonFunctions.InstallPath +
                    "programs";
            }
            else
            {
                openDialog.InitialDirectory = _lastDir;
            }
            openDialog.Filter = "ZenvoNia File (*.gra)|*.gra";
            openDialog.Multiselect = true;
            openDialog.RestoreDirectory = true;
            if (openDialog.ShowDialog() == DialogResult.OK)
            {
                // Stored with a trailing separator, in the same form as the constructor's default.
                _lastDir = Path.GetDirectoryName(openDialog.FileName) + Path.DirectorySeparatorChar;
                string[] files = openDialog.FileNames;
                List<string> fails = new List<String>();
                foreach (String filePath in files)
                {
                    try
                    {
                        OpenFile(filePath);
                    }
                    catch (Exception)
                    {
                        fails.Add(filePath);
                    }
                }
                if (fails.Count > 0)
                {
                    string message = "File can not be opened:\r\n";
                    foreach (string line in fails)
                        message += line + "\r\n";
                    MessageBox.Show(message, "Visual ZenvoNia");
                }
            }
        }

        protected void OnFileOption(object sender, EventArgs e)
        {

        }

        protected void OnFilePrint(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A graph whose name begins with "UnNamed", case-sensitive, is sent to Save As: "UnNamed3"
        /// opens the dialog, while "Motor" is saved in place. Source editors go to Save As when the
        /// name is null, blank or starts with "UnNamed" after trimming. Save errors are shown
        /// rather than thrown, so CloseActiveTab detects a failure by reading UnSaved or Saved
        /// afterwards.
        /// </summary>
        protected void OnFileSave(object sender, EventArgs e)
        {
            CanvasGraph cg = ActiveGraph;
            if (cg != null)
            {
                string UnnamedTag ="UnNamed";
                string ProgName= cg.ProgramInstance.Name;
                // The length check keeps Substring from throwing on names shorter than seven
                // characters, such as "Run".
                if (ProgName != null && ProgName.Length >= UnnamedTag.Length
                   && ProgName.Substring(0, UnnamedTag.Length) == UnnamedTag)
                {
                    OnFileSaveAs(sender, e);
                    return;
                }
                try
                {
                    cg.Save();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Visual ZenvoNia");
                }
                return;
            }
            FSASMSourceEditor ase = ActiveASMSource;
            if(ase!=null)
            {
                string UnnamedTag = "UnNamed";
                string ProgName = ase.ProgramName;
                if (ProgName == null || ProgName.Trim().Length == 0
                   || ProgName.Trim().StartsWith(UnnamedTag))
                {
                    OnFileSaveAs(sender, e);
                    return;
                }
                try
                {
                    ase.Save(ase.FilePath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Visual ZenvoNia");
                }
                return;
            }
            FSCSourceEditor se = ActiveCSource;
            if (se != null)
            {
                string UnnamedTag = "UnNamed";
                string ProgName = se.ProgramName;
                if (ProgName == null || ProgName.Trim().Length == 0
                   || ProgName.Trim().StartsWith(UnnamedTag))
                {
                    OnFileSaveAs(sender, e);
                    return ;
                }
                try
                {
                    se.Save(se.FilePath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Visual ZenvoNia");
                }
            }
        }

        /// <summary>
        /// Only the first active kind is handled, graph before ASM before C. For a graph, the
        /// dialog starts in GraphPath, or in the install folder's "programs" when that is empty,
        /// and proposes the program name plus ".gra". The editors start from their FilePath and
        /// propose ProgramName.
        /// </summary>
        protected void OnFileSaveAs(object sender, EventArgs e)
        {
            CanvasGraph cg = ActiveGraph;
            FSASMSourceEditor ase = ActiveASMSource;
            FSCSourceEditor ce = ActiveCSource;
            if (cg != null)
            {
                SaveFileDialog sfd = new SaveFileDialog();
                if (cg.GraphPath != null && cg.GraphPath != "")
                    sfd.InitialDirectory = cg.GraphPath;
                else
                    sfd.InitialDirectory = CommonFunctions.InstallPath +
                        @"programs";
                sfd.Filter = "ZenvoNia File (*.gra)|*.gra";
                sfd.RestoreDirectory = true;
                sfd.FileName = cg.ProgramInstance.Name + ".gra";

                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    String filePath = sfd.FileName;
                    // The program takes the file's name, and its folder, so Save writes there.
                    cg.ProgramInstance.Name = Path.GetFileNameWithoutExtension(filePath);
                    try
                    {
                        cg.Save(filePath);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Visual ZenvoNia");
                        // The program name has already changed at this point, but GraphPath and
                        // _lastDir stay as they were when the save fails.
                        return;
                    }
                    string path = filePath;
                    // Splits the folder from the chosen path: "C:\p\Motor.gra" gives "C:\p\",
                    // which becomes both _lastDir and GraphPath. A path with no separator leaves
                    // both unchanged.
                    int nstart = path.LastIndexOfAny(new char[] { '\\', '/' });
                    if (nstart >= 0)
                    {
                        path = path.Substring(0, nstart + 1);
                        _lastDir = path;
                        cg.GraphPath = path;
                    }
                }
                return;
            }
            // ASM source is saved under the .fsasm filter; an error is shown, and the editor
            // handles its own Saved state.
            if(ase!=null)
            {
                SaveFileDialog sdlg = new SaveFileDialog();
                sdlg.InitialDirectory = ase.FilePath;
                sdlg.Filter = "ASM file (*.fsasm)|*.fsasm";
                sdlg.RestoreDirectory = true;
                sdlg.FileName = ase.ProgramName;
                if (sdlg.ShowDialog() == DialogResult.OK)
                {
                    String filePath = sdlg.FileName;
                    try
                    {
                        ase.Save(filePath);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Visual ZenvoNia");
                    }
                }
                return;
            }
            // C source is saved under the .fsc filter in the same way.
            if (ce != null)
            {
                SaveFileDialog sdlg = new SaveFileDialog();
                sdlg.InitialDirectory = ce.FilePath;
                sdlg.Filter = "C File (*.fsc)|*.fsc";
                sdlg.RestoreDirectory = true;
                sdlg.FileName = ce.ProgramName;
                if (sdlg.ShowDialog() == DialogResult.OK)
                {
                    String filePath = sdlg.FileName;
                    try
                    {
                        ce.Save(filePath);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Visual ZenvoNia");
                    }
                }
                return;
            }
        }

        protected void OnHelpAbout(object sender, EventArgs e)
        {

        }

        protected void OnHelpDocument(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Mirrors OnEditLine with LineCreator. Because Canvas_ToolChanged updates both buttons,
        /// turning one tool on clears the other button.
        /// </summary>
        protected void OnInsertLine(object sender, EventArgs e)
        {
            CanvasGraph cg = ActiveGraph;
            if (cg == null)
                return;
            if (sender.GetType() == typeof(MenuCommand))
            {
                MenuCommand mc = (MenuCommand)sender;
                if (cg != null)
                {
                    if (mc.Checked == false)
                    {
                        cg.CurrentTool = new LineCreator(cg);
                        mc.Checked = true;
                    }
                    else
                    {
                        cg.CurrentTool = null;
                        mc.Checked = false;
                    }
                }
                return;
            }
            if (sender.GetType() == typeof(ToolStripButton))
            {
                if (((ToolStripButton)sender).CheckState == CheckState.Checked)
                {
                    cg.CurrentTool = new LineCreator(cg);
                }
                else
                {
                    cg.CurrentTool = null;
                }
                return;
            }
        }

        /// <summary>
        /// Allowed only while the program has no interrupt progress. A progress named "Int" is
        /// created with the interrupt flag set, and its Start and End are placed 150 pixels right
        /// of the current content: with ContentRect.Right at 600 they land at (750, 50) and (750,
        /// 350). The undo history is then cleared.
        /// </summary>
        protected void OnProgramAddIntr(object sender, EventArgs e)
        {
            CanvasGraph graph = ActiveGraph;
            if (graph != null)
            {
                Program currentProg = graph.ProgramInstance;
                if (currentProg.InterruptProgress != null)
                {
                    MessageBox.Show("Can not create more than one interrpt progress.", "Create Interrupt");
                    return;
                }
                currentProg.NewSub("Int", "Int", true);
                Progress progress = currentProg.GetProgress("Int");

                int x = graph.ContentRect.Right + 150;
                int y = 50;

                ProgUnit startUnit = new ProgUnit(new Point(x, y), progress.InstStart.InstType);
                startUnit.InstObject = progress.InstStart;
                startUnit.Canvas = graph;

                ProgUnit endUnit = new ProgUnit(new Point(x, y + 300), progress.InstEnd.InstType);
                endUnit.InstObject = progress.InstEnd;
                endUnit.Canvas = graph;

                LinkLine line = new LinkLine(startUnit.MainOutput, endUnit.Input);
                line.Canvas = graph;
                line.UpdatePoints();
                graph.ClearUndo();
            }
        }

        protected void OnProgramAssember(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// For a graph, CheckError collects errors into a list. If there are any, ErrorView is
        /// shown and answering No stops the download, while any other answer continues to the
        /// ProgramCompile dialog. An ASM page is checked the same way by AsmCompiler and compiled
        /// as FuturestarASM. A C page is not handled here, and exceptions from the dialogs are
        /// shown.
        /// </summary>
        protected void OnProgramCompile(object sender, EventArgs e)
        {
            CanvasGraph cf = ActiveGraph;
            if (cf != null)
            {
                List<ErrorInfo> errList = new List<ErrorInfo>();
                errList.AddRange(cf.ProgramInstance.CheckError());
                if (errList.Count > 0)
                {
                    ErrorView ef = new ErrorView(cf, errList);
                    if (ef.ShowDialog() == DialogResult.No)
                        return;
                }
                try
                {
                    new ProgramCompile(cf.ProgramInstance).ShowDialog();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Compile Error");
                }
                return;
            }
            FSASMSourceEditor asm = ActiveASMSource;
            if (asm != null)
            {
                string code = asm.Text;
                if (code != null)
                {
                    AsmCompiler comp = new AsmCompiler(code);
                    List<ErrorInfo> errList = comp.Errors;
                    if (errList != null && errList.Count > 0)
                    {
                        ErrorView ef = new ErrorView(asm, errList);
                        if (ef.ShowDialog() == DialogResult.No)
                            return;
                    }

                    try
                    {
                        new ProgramCompile(code, ProgramCompile.Language.FuturestarASM).ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Compile Error");
                    }
                }
                return;
            }
        }

        protected void OnProgramDelIntr(object sender, EventArgs e)
        {
            // Only a graph with an interrupt has one to remove.
            CanvasGraph graph = ActiveGraph;
            if (graph == null || graph.ProgramInstance.InterruptProgress == null)
                return;
            // The user must confirm; No leaves the interrupt in place.
            if (MessageBox.Show("Can not be resumed, continue?", "Delete Interrupt", MessageBoxButtons.YesNo) == DialogResult.No)
                return;
            Program currentProg = graph.ProgramInstance;
            Progress progress = currentProg.InterruptProgress;
            // The interrupt progress is removed from the canvas, and the undo history is cleared.
            graph.RemoveProgress(progress);
            graph.ClearUndo();
        }

        /// <summary>
        /// The SubDelete dialog receives the active graph and performs any deletion itself.
        /// </summary>
        protected void OnProgramDelSub(object sender, EventArgs e)
        {
            if (ActiveGraph != null)
            {
                SubDelete delDlg = new SubDelete(ActiveGraph);
                delDlg.ShowDialog(this);
            }
            return;
        }

        /// <summary>
        /// The name dialog is shown even without an active graph, in which case OK does nothing
        /// more. NewSub returning null means the name is already taken. Otherwise the new sub's
        /// Start and End are laid out as in OnProgramAddIntr, and the undo history is cleared.
        /// </summary>
        protected void OnProgramNewSub(object sender, EventArgs e)
        {
            SubProgress NewSubDlg = new SubProgress(null, null);
            if (NewSubDlg.ShowDialog() == DialogResult.OK)
            {
                CanvasGraph cg = ActiveGraph;
                if (cg != null)
                {
                    Program program = cg.ProgramInstance;
                    if (program.NewSub(NewSubDlg.SubName, NewSubDlg.Infomation, false) == null)
                    {
                        MessageBox.Show("The name \"" + NewSubDlg.SubName + "\" is in use.", "New Sub");
                        return;
                    }
                    Progress newProgress = program.GetProgress(NewSubDlg.SubName);
                    
                    int x = cg.ContentRect.Right+ 150;
                    int y = 50;

                    ProgUnit startUnit = new ProgUnit(new Point(x, y), newProgress.InstStart.InstType);
                    startUnit.InstObject = newProgress.InstStart;
                    startUnit.Canvas = cg;

                    ProgUnit endUnit = new ProgUnit(new Point(x, y + 300), newProgress.InstEnd.InstType);
                    endUnit.InstObject = newProgress.InstEnd;
                    endUnit.Canvas = cg;

                    LinkLine line = new LinkLine(startUnit.MainOutput, endUnit.Input);
                    line.Canvas = cg;
                    line.UpdatePoints();
                    cg.ClearUndo();
                }
            }
        }

        protected void OnProgramProp(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Needs an active graph. The dialog starts in _lastDir and accepts .rbt files.
        /// </summary>
        protected void OnRobotOpen(object sender, EventArgs e)
        {
            CanvasGraph cg = ActiveGraph;
            if (cg != null)
            {
                OpenFileDialog openDialog = new OpenFileDialog();
                openDialog.InitialDirectory = _lastDir;
                openDialog.Filter = "Robot config file (*.rbt)|*.rbt";
                openDialog.RestoreDirectory = true;
                if (openDialog.ShowDialog() == DialogResult.OK)
                {
                    // The imported config is loaded into the Robot of the active program.
                    RobotInfoStore.Load(openDialog.FileName, cg.ProgramInstance.Robot);
                }
            }
        }

        /// <summary>
        /// Needs an active graph; the dialog starts in that graph's folder.
        /// </summary>
        protected void OnRobotSave(object sender, EventArgs e)
        {
            CanvasGraph cg = ActiveGraph;
            if (cg != null)
            {
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.InitialDirectory = cg.GraphPath;
                sfd.Filter = "Robot config file (*.rbt)|*.rbt";
                sfd.RestoreDirectory = true;
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    // Save the config
                    RobotInfoStore.Save(sfd.FileName, cg.ProgramInstance.Robot);
                }
            }
        }

        protected void OnUpdateEditCopy(object sender, EventArgs e)
        {
        }

        protected void OnUpdateEditCut(object sender, EventArgs e)
        {
        }

        protected void OnUpdateEditDelete(object sender, EventArgs e)
        {
        }

        protected void OnUpdateEditNewSub(object sender, EventArgs e)
        {
        }

        protected void OnUpdateEditPaste(object sender, EventArgs e)
        {
        }

        protected void OnViewCode(object sender, EventArgs e)
        {

        }
        protected void OnViewOutput(object sender, EventArgs e)
        {

        }
        protected void OnViewProp(object sender, EventArgs e)
        {

        }
        protected void OnViewUnits(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A page whose title matches the name from SyntaxEditor.PureFileName is selected instead
        /// of opening the file again. The editor is wired for the line label and the context menu,
        /// then placed on a new page titled with its ProgramName.
        /// </summary>
        protected void OpenASMFile(String strFileName)
        {
            string name = SyntaxEditor.PureFileName(strFileName);
            if (PageByName(name) != null)
            {
                tabControl.SelectedTab = PageByName(name);
                return;
            }
            FSASMSourceEditor editor = new FSASMSourceEditor();
            try
            {
                // If loading fails, the method returns before any tab is created, and the
                // error is shown.
                editor.Load(strFileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Visual ZenvoNia");
                return;
            }
            editor.SelectionChanged += new EventHandler(editor_SelectionChanged);
            editor.MouseUp += new MouseEventHandler(editor_MouseUp);
            TabPage page = new TabPage(editor.ProgramName);
            page.Controls.Add(editor);            
            tabControl.TabPages.Add(page);
            tabControl.SelectedTab = page;

            editor.Dock = System.Windows.Forms.DockStyle.Fill;

            editor.Load(strFileName);
            editor.Show();
        }

        /// <summary>
        /// Same flow as OpenASMFile for C source: an existing page with the same title is reused, a
        /// load error is shown and no page is created, otherwise a new page holds the editor.
        /// </summary>
        protected void OpenCFile(String strFileName)
        {
            string name = SyntaxEditor.PureFileName(strFileName);
            if (PageByName(name) != null)
            {
                tabControl.SelectedTab = PageByName(name);
                return;
            }

            FSCSourceEditor editor = new FSCSourceEditor();
            try
            {
                editor.Load(strFileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Visual ZenvoNia");
                return;
            }
            editor.SelectionChanged += new EventHandler(editor_SelectionChanged);
            editor.MouseUp += new MouseEventHandler(editor_MouseUp);
            TabPage page = new TabPage(editor.ProgramName);
            page.Controls.Add(editor);

            tabControl.TabPages.Add(page);
            tabControl.SelectedTab = page;
            editor.Dock = System.Windows.Forms.DockStyle.Fill;

            editor.Show();
        }

        /// <summary>
        /// Dispatches on the lower-cased extension, so .fsc, .gra and .fsasm open a C editor, a
        /// graph and an ASM editor.
        /// </summary>
        protected void OpenFile(String strFileName)
        {
            // Names of four characters or fewer are rejected by throwing rather than returning.
            // The shortest accepted name is five characters, such as "a.gra". OnFileOpen catches
            // this and lists the name among the files that could not be opened.
            if (strFileName.Length <= 4)
                throw new Exception("Invalid file name");
            // The extension runs from the last dot: "Demo.GRA" gives ".gra". With no dot, or a dot
            // only at index 0, ExtName stays empty, nothing opens and nothing is thrown, so
            // OnFileOpen reports no failure.
            int index = strFileName.LastIndexOf('.');
            string ExtName = "";
            if (index > 0)
                ExtName = strFileName.Substring(index).ToLower();

            #region Build In c Code Build
            if (ExtName == ".fsc")
            {
                OpenCFile(strFileName);
            }
            #endregion Build In c Code Build
            if (ExtName == ".gra")
            {
                OpenGraFile(strFileName);
            }
            if (ExtName == ".fsasm")
            {
                OpenASMFile(strFileName);
            }
        }

        /// <summary>
        /// Builds the page before loading. graph.Load works on ActiveGraph, which is the page just
        /// selected. Load's exceptions are not caught here; OnFileOpen catches them.
        /// </summary>
        protected void OpenGraFile(String strFileName)
        {
            Program program = new Program("UnNamed");
            FSProgView view = new FSProgView(program);
            view.Canvas.RecordUndo = false;
            view.Canvas.SelectChanged += new SelectedChangedEvent(Canvas_SelectChanged);
            view.Canvas.ToolChanged += new CurrentToolChangedEvent(Canvas_ToolChanged);
            view.Canvas.OnContentMenu+= new ContentMenuEvent(Canvas_OnContentMenu);
            TabPage page = new TabPage(program.Name);
            page.Controls.Add(view);
            view.Dock = System.Windows.Forms.DockStyle.Fill;
            tabControl.TabPages.Add(page);
            tabControl.SelectedTab = page;
            // Set the program name
            program.Name = "ZenvoNia";

            // ActiveGraph is the canvas of the page added and selected just above.
            CanvasGraph graph = ActiveGraph;
            graph.Load(strFileName);
            string path = strFileName;
            int nstart = path.LastIndexOfAny(new char[] { '\\', '/' });
            if (nstart >= 0)
            {
                path = path.Substring(0, nstart + 1);
                _lastDir = path;
            }
            // GraphPath takes _lastDir, which keeps its previous value when the file path has no
            // separator.
            graph.GraphPath = _lastDir;
            // Undo recording starts only after loading, so the loaded content cannot be undone.
            graph.RecordUndo = true;
        }
        /// <summary>
        /// Returns the first page whose title equals Name exactly, or null.
        /// </summary>
        public TabPage PageByName(string Name)
        {
            foreach (TabPage p in tabControl.TabPages)
            {
                if (p.Text == Name)
                    return p;
            }
            return null;
        }

        /// <summary>
        /// Steps the counter back only for the latest id. After ids 1, 2 and 3 are issued,
        /// releasing 3 makes the next id 3 again, while releasing 2 changes nothing.
        /// </summary>
        public static void ReleaseDocumenID(uint id)
        {
            if (id == maxDocumentId)
                maxDocumentId--;
        }

        /// <summary>
        /// The main toolbar gets the toolbar bitmap, and every other strip gets the status bitmap,
        /// stretched over its client rectangle.
        /// </summary>
        private void Renderer_RenderToolStripBackground(object sender, ToolStripRenderEventArgs e)
        {
            Bitmap bmBack = _bmpStatusBack;
            if (e.ToolStrip == _tbMain)
                bmBack = _bmpToolbarBack;
            Rectangle rect = e.ToolStrip.ClientRectangle;
            e.Graphics.DrawImage(bmBack, rect);
        }
        /// <summary>
        /// After a successful close, a new flow program is opened whenever the now selected page is
        /// not a graph. Closing the only page therefore leaves UnNamed1, and closing a graph that
        /// leaves a C page selected also adds one.
        /// </summary>
        void tabControl_ClosePressed(object sender, EventArgs e)
        {
            if(CloseActiveTab()==true)
            {
                if (ActiveGraph == null)
                    OnFileNew(this, new EventArgs());
            }
        }
        /// <summary>
        /// Double-clicking the tab strip closes the selected page through the same path as the
        /// close command.
        /// </summary>
        void tabControl_DoubleClick(object sender, EventArgs e)
        {
            tabControl_ClosePressed(sender, e);
        }

        /// <summary>
        /// On a graph page, the zoom text is rebuilt from the canvas scale, 0.75 giving "75%", and
        /// the property editor shows the program. On a text page, neither changes.
        /// </summary>
        void tabControl_SelectionChanged(object sender, EventArgs e)
        {
            CanvasGraph graph = ActiveGraph;
            if (graph != null)
            {
                string strZoom = Convert.ToString((int)(graph.Scale * 100)) + "%";
                _combScale.ComboBox.Text = strZoom;
                _propPage.Object = graph.ProgramInstance;
            }
        }
        private void tbMain_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {
        }

        #endregion 
    }
}
