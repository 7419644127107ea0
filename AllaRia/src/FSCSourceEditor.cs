/*
 * Code editor for program source that keeps the caption of its hosting tab in step with the file.
 * Loading or saving a file stores the file's name and folder through ProgramName, which resets the
 * tab text. Any later content change appends "*" to mark unsaved edits. Until a file is loaded or
 * saved, the name is empty and the path points at the install's programs folder.
 */
using ZenvoNiaUILib.Controls.SyntaxHighlightingTextBox;
using System.Windows.Forms;
using DorveNia;

namespace AllaRia
{
    internal class FSCSourceEditor : SyntaxEditor
    {
        protected string _strName;
        protected string _strPath;

        public FSCSourceEditor()
        {
            this.Font = new System.Drawing.Font("Courier", 9);
            this._strName = "";
            this._strPath = CommonFunctions.InstallPath+"programs";
            this.SetSyntax(@"..\Config\SyntaxC.XML");
            base.ReadOnly = false;
            base.AcceptsTab = true;

            this.OnFileSaved += new OnFileEvent(FSCSourceEditor_OnFileSaved);
            this.OnFileLoaded += new OnFileEvent(FSCSourceEditor_OnFileLoaded);
            this.OnContentChanged += new OnContentEvent(FSCSourceEditor_OnContentChanged);
        }

        void FSCSourceEditor_OnContentChanged()
        {
            // The exact-type check means only a plain TabPage parent is updated, not a subclass of
            // it. An empty name leaves the caption untouched, so no lone "*" appears.
            if ((this.Parent != null) && (this.Parent.GetType()==typeof(TabPage)) && (ProgramName.Length > 0 ))
            {
                TabPage p = (TabPage)this.Parent;
                p.Text = ProgramName + "*";
            }
        }

        void FSCSourceEditor_OnFileLoaded(string filename, string filepath)
        {
            this.ProgramName = filename;
            this._strPath = filepath;
        }

        void FSCSourceEditor_OnFileSaved(string filename, string filepath)
        {
            this.ProgramName = filename;
            this._strPath = filepath;
        }

        public string FilePath
        {
            get
            {
                return this._strPath;
            }
        }

        public string ProgramName
        {
            get
            {
                return this._strName;
            }
            set
            {
                // Writing the bare name drops any "*" that a content change added, so a load or
                // save clears the unsaved marker.
                this._strName = value;
                if ((this.Parent!=null)&&(this.Parent.GetType()==typeof(TabPage)))
                {
                    TabPage p = (TabPage)this.Parent;
                    p.Text = this._strName;
                }
            }
        }
    }
}
