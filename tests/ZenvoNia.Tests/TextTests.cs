/*
 * Checks the assembler source side of the main window. It covers creating and opening .fsasm
 * editors, the modified marker, and the caret line in the status bar. It also covers undo and
 * plain paste in the editor, error locations, and the listing shown by ProgramCompile. Dialogs are
 * answered through Flow, controls are found with WindowTests.Find, and the private OpenFile is
 * called by reflection.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using AllaRia;
using QuaviVio.AssembleCompiler;
using Xunit;
using ZenvoNiaUILib.Controls.SyntaxHighlightingTextBox;

namespace ZenvoNia.Tests
{
    public class TextTests
    {
        [Fact]
        public void NewAsksTheKindAndOpensAnAsmEditor()
        {
            using (FSMainForm form = new FSMainForm())
            {
                // In the New dialog the second kind creates an assembler page instead of a flow
                // canvas, so no graph is active.
                Flow.OnDialog(WindowTests.Tool(form, "btnNew").PerformClick, delegate(Form dialog)
                {
                    ListView kinds = WindowTests.Find<ListView>(dialog, null);
                    kinds.Items[1].Selected = true;
                    WindowTests.Find<Button>(dialog, "OK").PerformClick();
                });
                Assert.NotNull(form.ActiveASMSource);
                Assert.Equal("UnNamed ASM1", form.PageByName("UnNamed ASM1").Text);
                Assert.Null(form.ActiveGraph);

                // The form is shown before closing; closing with unsaved text opens a dialog,
                // which is dismissed, and the editor remains.
                form.Show();
                form.ActiveASMSource.AppendText("start: ON 1");
                Assert.NotNull(Flow.CloseDialog(form.Close));
                Assert.NotNull(form.ActiveASMSource);
            }
        }

        [Fact]
        public void AsmSourceIsSavedMarkedAndOpenedOnce()
        {
            string path = Path.Combine(Path.GetTempPath(), "Blink" + System.Guid.NewGuid().ToString("N") + ".fsasm");
            string name = Path.GetFileName(path);
            using (FSMainForm form = new FSMainForm())
            {
                // OpenFile is private, so it is invoked by reflection with the file path as its
                // only argument.
                MethodInfo open = typeof(FSMainForm).GetMethod("OpenFile", BindingFlags.Instance | BindingFlags.NonPublic);
                File.WriteAllText(path, "start: ON 1\n\tWAIT 10\n\tJUMP start\n");
                open.Invoke(form, new object[] { path });
                FSASMSourceEditor editor = form.ActiveASMSource;
                Assert.Equal(name, form.PageByName(name).Text);
                // A freshly opened file counts as saved.
                Assert.True(editor.Saved);

                form.Show();
                ToolStripItemCollection status = WindowTests.Find<StatusStrip>(form, null).Items;
                // The last status-bar item follows the caret's line, with the number right-aligned
                // after Line.
                editor.Select(editor.Text.IndexOf("JUMP"), 0);
                Assert.EndsWith("Line      3", status[status.Count - 1].Text);
                editor.Select(0, 0);
                Assert.EndsWith("Line      1", status[status.Count - 1].Text);

                // Any edit appends * to the tab text and clears Saved; saving to FilePath removes
                // the mark and writes the new text.
                editor.AppendText("\n\tOFF 1");
                Assert.Equal(name + "*", editor.Parent.Text);
                Assert.False(editor.Saved);
                editor.Save(editor.FilePath);
                Assert.Equal(name, editor.Parent.Text);
                Assert.EndsWith("OFF 1", File.ReadAllText(path));

                int tabs = WindowTests.Find<TabControl>(form, null).TabCount;
                // Opening the same path again reuses its tab instead of adding one.
                open.Invoke(form, new object[] { path });
                Assert.Equal(tabs, WindowTests.Find<TabControl>(form, null).TabCount);
                Assert.Same(editor, form.ActiveASMSource);
            }
        }

        [Fact]
        public void EditorUndoesCutAndPastesPlainText()
        {
            using (FSASMSourceEditor editor = new FSASMSourceEditor())
            {
                string text = "start: MOTOR 0,200\n\tWAIT 10\n\tJON 1,start\n\tOFF 2\n\tEND";
                editor.Text = text;
                editor.Select(text.IndexOf("WAIT "), 5);
                // Cut is undone and redone as a single step.
                editor.Cut();
                editor.Undo();
                Assert.Equal(text, editor.Text);
                editor.Redo();
                Assert.Equal(text.Replace("WAIT ", ""), editor.Text);

                editor.Select(editor.Text.IndexOf("MOTOR"), 5);
                editor.Copy();
                editor.AppendText("\n");
                editor.Select(editor.TextLength, 0);
                // Paste inserts just the copied text at the caret.
                editor.Paste();
                Assert.EndsWith("\tEND\nMOTOR", editor.Text);
            }
        }

        [Fact]
        public void AsmErrorsPointAtTheirLinesAndTheListingGetsTheVector()
        {
            RichTextBox editor = new RichTextBox();
            editor.Text = "start: ON 1\n\tFLY 3\n\tJUMP start\n";
            AsmCompiler asm = new AsmCompiler(editor.Text);
            // The unknown mnemonic FLY is the only error.
            Assert.Single(asm.Errors);
            using (ErrorView view = new ErrorView(editor, asm.Errors))
            {
                // Choosing the error selects its whole line in the editor, without the line break.
                WindowTests.Find<ListBox>(view, null).SelectedIndex = 0;
                Assert.Equal("\tFLY 3", editor.SelectedText);
            }

            using (ProgramCompile dialog = new ProgramCompile("start: ON 1\n\tJUMP start\n", ProgramCompile.Language.FuturestarASM))
            {
                string shown = WindowTests.Find<SyntaxEditor>(dialog, null).Text;
                // The listing begins with three NOPs and a RETI before the program's own lines;
                // the hex rows are matched as exact strings after carriage returns are dropped.
                Assert.StartsWith("\n\tNOP\n\tNOP\n\tNOP\n\tRETI\n", shown);
                Assert.Contains(";0000\t00 00 00 05 11 01 02 04 \n", shown.Replace("\r", ""));
            }
            // With an INTR label the first hex row differs from the one for a program without it.
            using (ProgramCompile dialog = new ProgramCompile("start: ON 1\nINTR: RETI\n", ProgramCompile.Language.FuturestarASM))
            {
                string shown = WindowTests.Find<SyntaxEditor>(dialog, null).Text;
                Assert.Contains(";0000\t00 02 06 00 11 01 05 \n", shown.Replace("\r", ""));
            }
        }
    }
}
