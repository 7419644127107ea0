/*
 * Drives the main window and its dialogs as a user would, clicking toolbar buttons and calling
 * private menu handlers. This checks new, save, save as, open, close, copy and paste, and
 * interrupt deletion. It also checks the instruction tree, the properties panel, the sub delete
 * dialog and the error list. Find, Tool and Edit locate controls, toolbar items and handlers, and
 * Flow answers the modal dialogs each action opens.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AllaRia;
using CanvasSystem;
using DorveNia;
using QuaviVio;
using Xunit;

namespace ZenvoNia.Tests
{
    public class WindowTests
    {
        /// <summary>
        /// Searches the control tree depth-first and returns the first control of type T whose Text
        /// equals text, or any T when text is null. It returns null when nothing matches. The order
        /// of Controls decides which of several matches wins.
        /// </summary>
        internal static T Find<T>(Control parent, string text) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                if (c is T && (text == null || c.Text == text))
                    return (T)c;
                T found = Find<T>(c, text);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Looks only at tool strips two levels below the form's first control, matching items by
        /// Name; returns null if no strip has one.
        /// </summary>
        internal static ToolStripItem Tool(Form form, string name)
        {
            foreach (Control c in form.Controls[0].Controls)
            {
                foreach (Control strip in c.Controls)
                {
                    if (strip is ToolStrip && ((ToolStrip)strip).Items[name] != null)
                        return ((ToolStrip)strip).Items[name];
                }
            }
            return null;
        }

        /// <summary>
        /// Calls a private event handler by name with a null sender and empty arguments, as a menu
        /// click would reach it.
        /// </summary>
        static void Edit(FSMainForm form, string handler)
        {
            typeof(FSMainForm).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, System.EventArgs.Empty });
        }

        [Fact]
        public void MainWindowStartsWithALinkedProgramAndNamesNewOnes()
        {
            using (FSMainForm form = new FSMainForm())
            {
                Assert.Equal("Visual ZenvoNia for Smart Robot", form.Text);
                TreeView tree = Find<UnitSelector>(form, null);
                // The instruction tree's top nodes must be these four groups, in this order.
                Assert.Equal(new[] { "Motion", "Output", "Sensor", "Control" },
                    tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
                Progress main = form.ActiveGraph.ProgramInstance.MainProgress;
                Assert.Equal("UnNamed1", form.ActiveGraph.ProgramInstance.Name);
                Assert.Same(main.InstEnd, main.InstStart.NextInst);

                // Choosing the first kind in the New dialog makes another flow program, named with
                // the next number.
                Flow.OnDialog(Tool(form, "btnNew").PerformClick, delegate(Form dialog)
                {
                    Find<ListView>(dialog, null).Items[0].Selected = true;
                    Find<Button>(dialog, "OK").PerformClick();
                });
                Assert.Equal("UnNamed2", form.ActiveGraph.ProgramInstance.Name);
                Assert.NotNull(form.PageByName("UnNamed2"));
            }

            // Moving the splash image away checks that a window can still be built and disposed
            // without it; the finally puts the file back even if that throws.
            string image = CommonFunctions.InstallPath + @"images\ui\splash.png";
            System.IO.File.Move(image, image + ".moved");
            try
            {
                new FSMainForm().Dispose();
            }
            finally
            {
                System.IO.File.Move(image + ".moved", image);
            }
        }

        [Fact]
        public void SaveAsNamesTheProgramAndSaveWritesThereAgain()
        {
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(dir);
            using (FSMainForm form = new FSMainForm())
            {
                // The save dialog's file name box starts as the program name plus .gra; entering a
                // new path renames the program and its page.
                Flow.OnDialog(Tool(form, "btnSaveAs").PerformClick, delegate(Form dialog)
                {
                    Find<ComboBox>(dialog, "UnNamed1.gra").Text = System.IO.Path.Combine(dir, "Rover.gra");
                    Find<Button>(dialog, "Save").PerformClick();
                });
                CanvasGraph canvas = form.ActiveGraph;
                Assert.Equal("Rover", canvas.ProgramInstance.Name);
                Assert.NotNull(form.PageByName("Rover"));

                Flow.Insert(canvas, "Delay", Flow.Unit(canvas.ProgramInstance.MainProgress.InstStart).MainOutput);
                Assert.True(canvas.UnSaved);
                // After Save As, a plain Save writes to the same place without a dialog, clears
                // UnSaved, and the .prg then holds the new block.
                Tool(form, "btnSave").PerformClick();
                Assert.False(canvas.UnSaved);
                Assert.Contains("Delay", System.IO.File.ReadAllText(System.IO.Path.Combine(dir, "Rover.prg")));
            }
        }

        [Fact]
        public void ClosingAnUnsavedTabKeepsItWhenItsSaveIsCancelled()
        {
            using (FSMainForm form = new FSMainForm())
            {
                CanvasGraph canvas = form.ActiveGraph;
                Flow.Insert(canvas, "Delay", Flow.Unit(canvas.ProgramInstance.MainProgress.InstStart).MainOutput);
                // Yes to the save prompt opens a save dialog; cancelling that leaves the tab open
                // and the canvas still unsaved.
                Flow.OnDialogs(delegate { Edit(form, "OnFileClose"); },
                    delegate(Form box) { Find<Button>(box, "Yes").PerformClick(); },
                    delegate(Form dialog) { Find<Button>(dialog, "Cancel").PerformClick(); });
                Assert.Same(canvas, form.ActiveGraph);
                Assert.True(canvas.UnSaved);
            }
        }

        [Fact]
        public void AnUnreadableProgramIsReportedAndTheWindowStays()
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Broken" + System.Guid.NewGuid().ToString("N") + ".gra");
            // A truncated element makes the file unreadable. Opening it shows a message box
            // captioned with the product name, which is closed, and the window survives to be
            // disposed.
            System.IO.File.WriteAllText(path, "<CanvasGraph");
            string report = null;
            using (FSMainForm form = new FSMainForm())
            {
                Flow.OnDialogs(Tool(form, "btnOpen").PerformClick,
                    delegate(Form dialog)
                    {
                        Find<ComboBox>(dialog, "").Text = path;
                        Find<Button>(dialog, "Open").PerformClick();
                    },
                    delegate(Form box) { report = box.Text; box.Close(); });
                Assert.Equal("Visual ZenvoNia", report);
            }
            System.IO.File.Delete(path);
        }

        [Fact]
        public void CutUnitsArePastedAfterTheStartWasCopied()
        {
            using (FSMainForm form = new FSMainForm())
            {
                CanvasGraph canvas = form.ActiveGraph;
                ProgUnit start = Flow.Unit(canvas.ProgramInstance.MainProgress.InstStart);
                ProgUnit delay = Flow.Insert(canvas, "Delay", start.MainOutput);
                // Copying Start and then cutting Delay leaves Delay to paste, so Paste must bring
                // back a visible Delay unit.
                canvas.SelectedItems = new List<CanvasItem> { start };
                Edit(form, "OnEditCopy");
                canvas.SelectedItems = new List<CanvasItem> { delay };
                Edit(form, "OnEditCut");
                Edit(form, "OnEditPaste");
                Assert.Contains(canvas.AllItems, delegate(CanvasItem i)
                {
                    return i is ProgUnit && !i.Hide && ((ProgUnit)i).InstObject.InstType.Name == "Delay";
                });
            }
        }

        [Fact]
        public void DeleteInterruptLeavesAProgramWithoutOneAndSourceTabsAlone()
        {
            using (FSMainForm form = new FSMainForm())
            {
                CanvasGraph canvas = form.ActiveGraph;
                Flow.Insert(canvas, "Delay", Flow.Unit(canvas.ProgramInstance.MainProgress.InstStart).MainOutput);
                System.Action<Form> yes = delegate(Form box) { Find<Button>(box, "Yes").PerformClick(); };
                // The program has no interrupt; the confirmation is answered Yes and the canvas
                // can still be undone afterwards.
                Flow.OnDialog(Tool(form, "btnDelIntr").PerformClick, yes);
                Assert.True(canvas.CanUndo);

                Flow.OnDialog(Tool(form, "btnNew").PerformClick, delegate(Form dialog)
                {
                    Find<ListView>(dialog, null).Items[1].Selected = true;
                    Find<Button>(dialog, "OK").PerformClick();
                });
                // With an assembler page active the same button is answered Yes, and that editor
                // stays active.
                Flow.OnDialog(Tool(form, "btnDelIntr").PerformClick, yes);
                Assert.NotNull(form.ActiveASMSource);
            }
        }

        [Fact]
        public void MovingOverTheTreeRaisesMouseMoveOnly()
        {
            using (UnitSelector tree = new UnitSelector())
            {
                int moves = 0, downs = 0;
                tree.MouseMove += delegate { moves++; };
                tree.MouseDown += delegate { downs++; };
                // OnMouseMove is protected, so it is raised by reflection; with no button pressed
                // it must not also raise MouseDown.
                typeof(UnitSelector).GetMethod("OnMouseMove", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(tree, new object[] { new MouseEventArgs(MouseButtons.None, 0, 40, 10, 0) });
                Assert.Equal(1, moves);
                Assert.Equal(0, downs);
            }
        }

        [Fact]
        public void PropertiesPanelEditsReachTheInstruction()
        {
            CanvasGraph canvas = Flow.NewCanvas();
            ProgUnit motor = Flow.Insert(canvas, "Motor", Flow.Unit(canvas.ProgramInstance.MainProgress.InstStart).MainOutput);
            PropertiesEditor editor = new PropertiesEditor();
            PropertyGrid grid = Find<PropertyGrid>(editor, null);
            int changed = 0;
            editor.PropertyChanged += delegate { changed++; };

            // The grid edits a wrapper around the instruction; its Command Infomation line shows
            // the defaults, Moto 0 and 128.
            editor.Object = motor.InstObject;
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(grid.SelectedObject);
            Assert.Equal("Motor: Moto 0, 128", props["Command Infomation"].GetValue(grid.SelectedObject));
            props["Speed"].SetValue(grid.SelectedObject, "200");
            // Speed 200 is accepted, while 300 is out of range and throws.
            Assert.Throws<System.ArgumentOutOfRangeException>(delegate { props["Speed"].SetValue(grid.SelectedObject, "300"); });
            Assert.Equal(new[] { "Moto 0", "Moto 1" }, props["Motor"].Converter.GetStandardValues());
            props["Motor"].SetValue(grid.SelectedObject, "Moto 1");
            // Values hold the motor index first and the speed second.
            Assert.Equal(new[] { 1, 200 }, motor.InstObject.Values);

            editor.Object = canvas.ProgramInstance;
            props = TypeDescriptor.GetProperties(grid.SelectedObject);
            // Program properties rename motor 1, and the instruction's text then shows that name.
            props["Moto propertires 1"].SetValue(grid.SelectedObject, "Right wheel");
            Assert.Equal("Motor: Right wheel, 200", motor.InstObject.ToString());
            Assert.Equal("UnNamed1", props["Name"].GetValue(grid.SelectedObject));
        }

        [Fact]
        public void SubDeleteRemovesTheChosenSub()
        {
            CanvasGraph canvas = Flow.NewCanvas();
            Program program = canvas.ProgramInstance;
            Flow.AddBoundary(canvas, program.NewSub("Blink", "", false), 400);
            Flow.AddBoundary(canvas, program.NewSub("Int", "Int", true), 700);

            using (SubDelete dialog = new SubDelete(canvas))
            {
                dialog.Show();
                ListBox list = Find<ListBox>(dialog, null);
                // Both the sub and the interrupt are listed by name; deleting Int clears
                // InterruptProgress and keeps Blink.
                Assert.Equal(new object[] { "Blink", "Int" }, list.Items.Cast<object>());
                list.SelectedItem = "Int";
                Find<Button>(dialog, "Delete").PerformClick();
            }
            Assert.Null(program.InterruptProgress);
            Assert.NotNull(program.GetProgress("Blink"));
        }

        [Fact]
        public void ChoosingAnErrorSelectsItsBlock()
        {
            CanvasGraph canvas = Flow.NewCanvas();
            ProgUnit call = Flow.Insert(canvas, "Sub Call", Flow.Unit(canvas.ProgramInstance.MainProgress.InstStart).MainOutput);
            // A lone Sub Call makes CheckError list an error first; choosing it selects that unit
            // alone.
            using (ErrorView view = new ErrorView(canvas, canvas.ProgramInstance.CheckError()))
            {
                Find<ListBox>(view, null).SelectedIndex = 0;
                Assert.Equal(new List<CanvasItem> { call }, canvas.SelectedItems);
            }
        }
    }
}
