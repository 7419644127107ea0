/*
 * Checks that a flow program survives saving and reopening. It also checks that insert, move,
 * delete and paste on a canvas update both the drawn units and the linked instruction chain, and
 * can be undone and redone. The tests build canvases with the Flow helpers and the sample program
 * from CompileTests, then compare unit counts, links and instruction objects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using CanvasSystem;
using DorveNia;
using QuaviVio;
using Xunit;

namespace ZenvoNia.Tests
{
    public class EditTests
    {
        /// <summary>
        /// Counts items whose runtime type equals type exactly; subclasses are not counted.
        /// </summary>
        static int Count(CanvasGraph canvas, Type type)
        {
            return canvas.AllItems.FindAll(delegate(CanvasItem i) { return i.GetType() == type; }).Count;
        }

        [Fact]
        public void SavedProgramOpensTheSame()
        {
            CanvasGraph canvas = CompileTests.RobotProgram();
            // The third instruction after Start gets a non-default GoRight, so the test can see
            // this unit setting survive the reload.
            ProgUnit cond = Flow.Unit(canvas.ProgramInstance.MainProgress.InstStart.NextInst.NextInst.NextInst);
            cond.GoRight = false;
            string path = Path.Combine(Path.GetTempPath(), "Robot" + Guid.NewGuid().ToString("N"));
            // Save takes a path without extension and writes both a .gra and a .prg file beside
            // it.
            canvas.Save(path);
            Assert.True(File.Exists(path + ".gra"));
            Assert.True(File.Exists(path + ".prg"));

            CanvasGraph opened = Flow.EmptyCanvas(new Program("UnNamed"));
            // Undo recording is off during the load, as in Flow.NewCanvas; the opened canvas is
            // then expected to count as saved.
            opened.RecordUndo = false;
            opened.Load(path + ".gra");
            opened.RecordUndo = true;
            Program program = opened.ProgramInstance;
            // The program takes its name from the file name, not from the name it was built with.
            Assert.Equal(Path.GetFileName(path), program.Name);
            Assert.Equal(Count(canvas, typeof(ProgUnit)), Count(opened, typeof(ProgUnit)));
            Assert.Equal(Count(canvas, typeof(LinkLine)), Count(opened, typeof(LinkLine)));
            Assert.NotNull(program.GetProgress("Blink"));
            // Comparing the compiled text checks the instruction chain, not just the drawing.
            Assert.Equal(CompileTests.Listing, program.CompileToString());
            Assert.False(opened.UnSaved);
            // Units keep their Id across save and load, so the condition unit is found by it.
            Assert.False(((ProgUnit)opened.FindItemByID(cond.Id)).GoRight);
        }

        [Fact]
        public void InsertMoveAndDeleteAreUndoneAndRedone()
        {
            CanvasGraph canvas = Flow.NewCanvas();
            Progress main = canvas.ProgramInstance.MainProgress;
            ProgUnit start = Flow.Unit(main.InstStart);
            ProgUnit motor = Flow.Insert(canvas, "Motor", start.MainOutput);
            Guid id = motor.Id;

            // Undoing the insert relinks Start directly to End and takes the unit off the canvas.
            canvas.Undo();
            Assert.Same(main.InstEnd, main.InstStart.NextInst);
            Assert.Null(canvas.FindItemByID(id));
            canvas.Redo();
            Assert.Equal("Motor", main.InstStart.NextInst.InstType.Name);
            // After redo the unit is fetched again by Id rather than through the earlier
            // reference. It is then checked to be linked both ways and to have a routed outgoing
            // line.
            motor = (ProgUnit)canvas.FindItemByID(id);
            Assert.Same(main.InstEnd, motor.InstObject.NextInst);
            Assert.Same(motor.InstObject, main.InstEnd.LastInst);
            Assert.NotNull(motor.MainOutput.LinkedLine.Points);

            Point at = motor.Pos;
            canvas.SelectedItems = new List<CanvasItem> { motor };
            canvas.StartMove();
            canvas.MoveSelect(new Size(150, 0));
            canvas.EndMove();
            Point moved = motor.Pos;
            // The check lets the final X differ a little from the 150 dragged.
            Assert.True(moved.X > at.X + 140);
            canvas.Undo();
            Assert.Equal(at, motor.Pos);
            canvas.Redo();
            Assert.Equal(moved, motor.Pos);

            canvas.SelectedItems = new List<CanvasItem> { motor };
            // Deleting the unit closes the gap in the chain; undo puts it back between Start and
            // End.
            canvas.RemoveSelected();
            Assert.Same(main.InstEnd, main.InstStart.NextInst);
            canvas.Undo();
            Assert.Equal("Motor", main.InstStart.NextInst.InstType.Name);
            Assert.Same(main.InstEnd, main.InstStart.NextInst.NextInst);
            canvas.Redo();
            Assert.Same(main.InstEnd, main.InstStart.NextInst);
        }

        [Fact]
        public void CopiedUnitsAndSubsArePasted()
        {
            CanvasGraph canvas = CompileTests.RobotProgram();
            Program program = canvas.ProgramInstance;
            ProgUnit motor2 = Flow.Unit(program.MainProgress.InstStart).MainOutput.LinkedLine.EndUnit;
            int units = Count(canvas, typeof(ProgUnit));

            // Copying the unit after Start and pasting at (600,600) adds one unit. Its instruction
            // is a new object with an equal ToString, owned by the main progress. The pasted items
            // end up selected.
            CanvasCopyData.CreateCopyData(new List<CanvasItem> { motor2 }).CopyTo(canvas, new Point(600, 600));
            Assert.Equal(units + 1, Count(canvas, typeof(ProgUnit)));
            ProgUnit pasted = (ProgUnit)canvas.SelectedItems.Find(delegate(CanvasItem i) { return i is ProgUnit; });
            Assert.NotSame(motor2.InstObject, pasted.InstObject);
            Assert.Equal(motor2.InstObject.ToString(), pasted.InstObject.ToString());
            Assert.Same(program.MainProgress, pasted.InstObject.OwnProgress);
            // The paste is taken back with two undo steps and restored with two redo steps.
            canvas.Undo();
            canvas.Undo();
            Assert.DoesNotContain(pasted, canvas.AllItems);
            Assert.Null(program.MainProgress[pasted.InstObject.IDString]);
            canvas.Redo();
            canvas.Redo();
            Assert.Equal(units + 1, Count(canvas, typeof(ProgUnit)));

            PasteBoardData board = new PasteBoardData();
            // Copying a sub's entry unit pastes the whole sub as a new progress named Copy_Blink,
            // with its entry, Output block and end. Those are three more units on top of the one
            // pasted earlier, hence units + 4.
            board.Copy(Flow.Unit(program.GetProgress("Blink").InstStart));
            board.PasteTo(canvas);
            Progress copy = program.GetProgress("Copy_Blink");
            Assert.Equal("Output", copy.InstStart.NextInst.InstType.Name);
            Assert.Same(copy.InstEnd, copy.InstStart.NextInst.NextInst);
            Assert.Equal(units + 4, Count(canvas, typeof(ProgUnit)));
        }
    }
}
