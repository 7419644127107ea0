/*
 * A fixed-size read-only window that shows text in a monospaced font; setting CodeText replaces
 * the whole shown text.
 */
using System.Drawing;
using System.Windows.Forms;

namespace AllaRia
{
    /// <summary>
    /// Shows compiled code.
    /// </summary>
    internal class CodeForm : Form
    {
        private TextBox _code;

        public CodeForm()
        {
            _code = new TextBox();
            _code.Multiline = true;
            _code.ReadOnly = true;
            _code.ScrollBars = ScrollBars.Both;
            // With wrapping off, each source line stays on one row, and the horizontal scroll bar
            // reaches long lines.
            _code.WordWrap = false;
            _code.Font = new Font("Courier New", 10F);
            _code.Dock = DockStyle.Fill;
            Controls.Add(_code);
            ClientSize = new Size(520, 460);
            Text = "Code";
        }

        public string CodeText
        {
            get { return _code.Text; }
            set { _code.Text = value; }
        }
    }
}
