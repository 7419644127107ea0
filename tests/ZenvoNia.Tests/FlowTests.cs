/*
 * Checks that a program's flow chart and its instruction chain stay in step. A new canvas links
 * Start to End, and inserted blocks are spliced into the chain. Line edits change a condition's
 * jump target, and removals rejoin the chain. Subs and the single interrupt are created through
 * Program and removed through CanvasGraph or Program.
 */
using System.Collections.Generic;
using CanvasSystem;
using QuaviVio;
using Xunit;

namespace ZenvoNia.Tests
{
    public class FlowTests
    {
        [Fact]
        public void NewProgramLinksStartToEnd()
        {
            CanvasGraph canvas = Flow.NewCanvas();
            Progress main = canvas.ProgramInstance.MainProgress;

            Assert.Equal("Start", main.InstStart.InstType.Name);
            Assert.Equal("End", main.InstEnd.InstType.Name);
            Assert.Same(main.InstEnd, main.InstStart.NextInst);
            Assert.Same(main.InstStart, main.InstEnd.LastInst);
        }

        [Fact]
        public void InsertPutsTheBlockBetweenTheLinesUnits()
        {
            CanvasGraph canvas = Flow.NewCanvas();
            Progress main = canvas.ProgramInstance.MainProgress;
            // Each insert lands on the line leaving the given output, so Delay goes between Motor
            // and End.
            ProgUnit motor = Flow.Insert(canvas, "Motor", Flow.Unit(main.InstStart).MainOutput);
            ProgUnit delay = Flow.Insert(canvas, "Delay", motor.MainOutput);

            Assert.Same(motor.InstObject, main.InstStart.NextInst);
            Assert.Same(delay.InstObject, motor.InstObject.NextInst);
            Assert.Same(main.InstEnd, delay.InstObject.NextInst);
            Assert.Same(main, delay.InstObject.OwnProgress);
            // End is pushed below the inserted blocks.
            Assert.True(Flow.Unit(main.InstEnd).Pos.Y > delay.Pos.Y);
        }

        [Fact]
        public void LinesAreDrawnDeletedAndRejoinedAroundARemovedBlock()
        {
            CanvasGraph canvas = Flow.NewCanvas();
            Progress main = canvas.ProgramInstance.MainProgress;
            ProgUnit start = Flow.Unit(main.InstStart);
            ProgUnit cond = Flow.Insert(canvas, "Sensor Condition", start.MainOutput);
            ProgUnit motor = Flow.Insert(canvas, "Motor", cond.MainOutput);

            // A new Sensor Condition's jump runs to End; deleting that line clears Jump, and
            // drawing a new one to Motor sets it.
            Assert.Same(main.InstEnd, cond.InstObject.Jump);
            Flow.DeleteLine(canvas, cond.SubOutput);
            Assert.Null(cond.InstObject.Jump);
            Flow.Link(canvas, cond.SubOutput, motor.Input);
            Assert.Same(motor.InstObject, cond.InstObject.Jump);
            // The sub output is already linked, so a second line from it is not made and Jump
            // keeps Motor.
            Flow.Link(canvas, cond.SubOutput, Flow.Unit(main.InstEnd).Input);
            Assert.Same(motor.InstObject, cond.InstObject.Jump);

            canvas.SelectedItems = new List<CanvasItem> { motor };
            // Removing Motor points both the condition's next and its jump at End. It also takes
            // Motor's instruction out of the progress and its unit off the canvas.
            canvas.RemoveSelected();
            Assert.Same(main.InstEnd, cond.InstObject.NextInst);
            Assert.Same(main.InstEnd, cond.InstObject.Jump);
            Assert.Null(main[motor.InstObject.IDString]);
            Assert.DoesNotContain(motor, canvas.AllItems);

            canvas.SelectedItems = new List<CanvasItem> { start };
            // Removing Start only raises a dialog, whose texts joined give OKRemove. Start stays
            // bound to the same instruction and still takes inserts.
            Assert.Equal("OKRemove", Flow.CloseDialog(canvas.RemoveSelected));
            Assert.Same(main.InstStart, start.InstObject);
            ProgUnit delay = Flow.Insert(canvas, "Delay", start.MainOutput);
            // The new unit is found by selecting with its own bounds.
            Assert.Contains(delay, canvas.SelectItemsByRect(delay.BoundRect, false, typeof(ProgUnit)));
        }

        [Fact]
        public void SubsAndOneInterrupt()
        {
            CanvasGraph canvas = Flow.NewCanvas();
            Program program = canvas.ProgramInstance;
            // A sub gets its boundary units added separately, 400 to the right; its entry is of
            // type Sub Entry.
            Progress sub = program.NewSub("Blink", "flash", false);
            Flow.AddBoundary(canvas, sub, 400);
            Flow.Insert(canvas, "Output", Flow.Unit(sub.InstStart).MainOutput);

            Assert.Same(sub, program.GetProgress("Blink"));
            // A second sub with a name already in use is refused with null.
            Assert.Null(program.NewSub("Blink", "", false));
            Assert.Equal("Sub Entry", sub.InstStart.InstType.Name);

            // Passing true makes the interrupt progress; only one is allowed, so a second request
            // returns null.
            Progress intr = program.NewSub("Int", "Int", true);
            Assert.Same(intr, program.InterruptProgress);
            Assert.True(intr.IsINT);
            Assert.Null(program.NewSub("Int2", "", true));

            // Removing through the canvas drops the sub from the program and its units from the
            // canvas; removing through the program clears InterruptProgress.
            canvas.RemoveProgress(sub);
            Assert.Null(program.GetProgress("Blink"));
            Assert.Equal(5, canvas.AllItems.Count);
            program.RemoveProgress(intr);
            Assert.Null(program.InterruptProgress);
        }
    }
}
