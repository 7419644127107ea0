// Stand-in for the UI library's syntax-highlighting editor, written from what the program
// calls: a RichTextBox that colours the words a syntax file lists, loads and saves its text
// and tells when that happens or the text is edited.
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
            Colorize();
            _saved = false;
            if (OnContentChanged != null)
                OnContentChanged();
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
