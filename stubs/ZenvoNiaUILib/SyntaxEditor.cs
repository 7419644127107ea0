// Stand-in for the UI library's syntax-highlighting editor, written from what the program
// calls: a RichTextBox that colours the words a syntax file lists, loads and saves its text
// and tells when that happens or the text is edited. Paste, Undo and Redo work on the plain
// text itself, as Mono's RTF paste and its undo give wrong text.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

namespace ZenvoNiaUILib.Controls.SyntaxHighlightingTextBox
{
    public delegate void OnFileEvent(string filename, string filepath);
    public delegate void OnContentEvent();

    public class SyntaxEditor : RichTextBox
    {
        private Dictionary<string, Color> _words = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase);
        private Regex _wordPattern = new Regex(@"\w+");
        private bool _saved = true;
        private bool _quiet;
        private bool _stepping;
        private string _last = "";
        private Stack<string> _undo = new Stack<string>();
        private Stack<string> _redo = new Stack<string>();

        public event OnFileEvent OnFileSaved;
        public event OnFileEvent OnFileLoaded;
        public event OnContentEvent OnContentChanged;

        /// <summary>
        /// Reads &lt;Syntax&gt;&lt;Words Color="Blue"&gt;word word ..&lt;/Words&gt;..&lt;/Syntax&gt;; the
        /// words are matched without regard to case. A missing file leaves the text plain.
        /// </summary>
        public void SetSyntax(string file)
        {
            _words.Clear();
            if (File.Exists(file))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(file);
                foreach (XmlElement ele in doc.GetElementsByTagName("Words"))
                {
                    Color color = Color.FromName(ele.GetAttribute("Color"));
                    foreach (string word in ele.InnerText.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                        _words[word] = color;
                }
            }
            Colorize();
        }

        /// <summary>
        /// False once the text is edited, true after Load or Save.
        /// </summary>
        public bool Saved
        {
            get { return _saved; }
        }

        public void Save(string path)
        {
            File.WriteAllText(path, Text);
            _saved = true;
            if (OnFileSaved != null)
                OnFileSaved(PureFileName(path), path);
        }

        /// <summary>
        /// Throws when the file cannot be read.
        /// </summary>
        public void Load(string path)
        {
            string text = File.ReadAllText(path);
            _quiet = true;
            Text = text;
            _quiet = false;
            _last = Text;
            _undo.Clear();
            _redo.Clear();
            Colorize();
            _saved = true;
            if (OnFileLoaded != null)
                OnFileLoaded(PureFileName(path), path);
        }

        /// <summary>
        /// The file name without its folder.
        /// </summary>
        public static string PureFileName(string path)
        {
            return path.Substring(path.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
        }

        /// <summary>
        /// Mono lays the text out again when the window is made, without its colours.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            Colorize();
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (_quiet)
                return;
            if (!_stepping)
            {
                _undo.Push(_last);
                _redo.Clear();
            }
            _last = Text;
            Colorize();
            _saved = false;
            if (OnContentChanged != null)
                OnContentChanged();
        }

        /// <summary>
        /// Puts the clipboard's text in place of the selection, as one step.
        /// </summary>
        public new void Paste()
        {
            if (Clipboard.ContainsText())
                SelectedText = Clipboard.GetText();
        }

        public new void Undo()
        {
            if (_undo.Count > 0)
                Step(_redo, _undo.Pop());
        }

        public new void Redo()
        {
            if (_redo.Count > 0)
                Step(_undo, _redo.Pop());
        }

        /// <summary>
        /// Keeps the text on the other stack and puts the caret after the part that changed.
        /// </summary>
        private void Step(Stack<string> keep, string text)
        {
            keep.Push(_last);
            int end = 0;
            while (end < text.Length && end < _last.Length && text[text.Length - 1 - end] == _last[_last.Length - 1 - end])
                end++;
            _stepping = true;
            Text = text;
            _stepping = false;
            Select(text.Length - end, 0);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (!ReadOnly)
            {
                switch (keyData)
                {
                    case Keys.Control | Keys.V:
                    case Keys.Shift | Keys.Insert:
                        Paste();
                        return true;
                    case Keys.Control | Keys.Z:
                        Undo();
                        return true;
                    case Keys.Control | Keys.Y:
                        Redo();
                        return true;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void Colorize()
        {
            if (_quiet)
                return;
            _quiet = true;
            int start = SelectionStart;
            int length = SelectionLength;
            SelectAll();
            SelectionColor = ForeColor;
            foreach (Match m in _wordPattern.Matches(Text))
            {
                Color color;
                if (_words.TryGetValue(m.Value, out color))
                {
                    Select(m.Index, m.Length);
                    SelectionColor = color;
                }
            }
            Select(start, length);
            _quiet = false;
        }
    }
}
