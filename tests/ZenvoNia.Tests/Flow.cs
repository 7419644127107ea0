using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CanvasSystem;
using QuaviVio;
using QuaviVio.SystemInfomation;

namespace ZenvoNia.Tests
{
    /// <summary>
    /// Builds canvases and flows the way the main window does, and works them as its tools do.
    /// </summary>
    static class Flow
    {
        /// <summary>
        /// A canvas on a window inside a scrolling panel, holding the program; a new program gets
        /// Start and End linked as FSMainForm.OnFileNewFlow makes them.
        /// </summary>
        public static CanvasGraph NewCanvas(Program program)
        {
            CanvasGraph canvas = EmptyCanvas(program);
            canvas.RecordUndo = false;
            AddBoundary(canvas, program.MainProgress, 125);
            canvas.RecordUndo = true;
            return canvas;
        }

        public static CanvasGraph EmptyCanvas(Program program)
        {
            Panel scroll = new Panel();
            scroll.AutoScroll = true;
            scroll.Size = new Size(800, 600);
            Panel window = new Panel();
            scroll.Controls.Add(window);
            return new CanvasGraph(window, program);
        }

        public static CanvasGraph NewCanvas()
        {
            return NewCanvas(new Program("UnNamed1"));
        }

        /// <summary>
        /// The entry and the end of a progress at x, 300 apart, and the line between them.
        /// </summary>
        public static ProgUnit AddBoundary(CanvasGraph canvas, Progress progress, int x)
        {
            ProgUnit start = new ProgUnit(new Point(x, 50), progress.InstStart.InstType);
            start.InstObject = progress.InstStart;
            start.Canvas = canvas;
            ProgUnit end = new ProgUnit(new Point(x, 350), progress.InstEnd.InstType);
            end.InstObject = progress.InstEnd;
            end.Canvas = canvas;
            LinkLine line = new LinkLine(start.MainOutput, end.Input);
            line.Canvas = canvas;
            line.UpdatePoints();
            return start;
        }

        public static ProgUnit Unit(Instruction ins)
        {
            return (ProgUnit)ins.View;
        }

        /// <summary>
        /// Drops a block of the named type on the line leaving the unit's output, as a drag
        /// from the instruction tree does.
        /// </summary>
        public static ProgUnit Insert(CanvasGraph canvas, string type, LinkHandle output)
        {
            LinkLine line = output.LinkedLine;
            Point on = OnLine(output);
            InsertTool tool = new InsertTool(canvas, InstructionTypeBase.Instance.TypeByName(type));
            canvas.CurrentTool = tool;
            tool.OnDragging(on, null);
            tool.OnDragEnd(on, null);
            return (ProgUnit)line.EndUnit;
        }

        /// <summary>
        /// The middle of the first segment of the line leaving the output.
        /// </summary>
        public static Point OnLine(LinkHandle output)
        {
            Point[] pts = output.LinkedLine.Points;
            return new Point((pts[0].X + pts[1].X) / 2, (pts[0].Y + pts[1].Y) / 2);
        }

        /// <summary>
        /// Deletes the line leaving the output with the Delete Line tool.
        /// </summary>
        public static void DeleteLine(CanvasGraph canvas, LinkHandle output)
        {
            LineEditor editor = new LineEditor(canvas);
            canvas.CurrentTool = editor;
            editor.OnDbClick(OnLine(output));
        }

        /// <summary>
        /// Draws a line from a free output to an input with the line tool.
        /// </summary>
        public static void Link(CanvasGraph canvas, LinkHandle from, LinkHandle to)
        {
            LineCreator tool = new LineCreator(canvas);
            canvas.CurrentTool = tool;
            tool.OnMouseMove(from.Pos);
            tool.OnDragStart(from.Pos, null);
            tool.OnDragging(to.Pos, null);
            tool.OnDragEnd(to.Pos, null);
            canvas.CurrentTool = null;
        }
    
        /// <summary>
        /// Runs the action and closes the first dialog it opens (a MessageBox), returning the
        /// dialog's text; null when none opened.
        /// </summary>
        public static string CloseDialog(System.Action action)
        {
            string text = null;
            OnDialog(action, delegate(Form f)
            {
                foreach (Control c in f.Controls)
                    text += c.Text;
                text += f.Text;
                f.Close();
            });
            return text;
        }

        /// <summary>
        /// Runs the action and answers the first dialog it opens as the user would.
        /// </summary>
        public static void OnDialog(System.Action action, System.Action<Form> answer)
        {
            OnDialogs(action, answer);
        }

        /// <summary>
        /// Runs the action and answers the dialogs it opens one after the other, each with the
        /// next answer, as the user would.
        /// </summary>
        public static void OnDialogs(System.Action action, params System.Action<Form>[] answers)
        {
            List<Form> answered = new List<Form>();
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (f.Modal && !answered.Contains(f) && answered.Count < answers.Length)
                    {
                        answered.Add(f);
                        answers[answered.Count - 1](f);
                        return;
                    }
                }
            };
            timer.Start();
            action();
            timer.Stop();
        }
    }
}
