/*
 * These xUnit tests build flows on a canvas through the Flow helpers and then check three things:
 * the errors CheckError reports, the assembly listing CompileToString produces, and the bytes
 * AsmCompiler makes from that listing. Labels in the expected listings come from instruction
 * positions, as CompileToString numbers them.
 */
using System.Collections.Generic;
using CanvasSystem;
using DorveNia;
using QuaviVio;
using QuaviVio.AssembleCompiler;
using Xunit;

namespace ZenvoNia.Tests
{
    public class CompileTests
    {
        /// <summary>
        /// Start, motor, delay, a sensor condition whose go branch runs another motor, a counted
        /// loop around an output, a call of a sub that switches an output, End.
        /// </summary>
        internal static CanvasGraph RobotProgram()
        {
            CanvasGraph canvas = Flow.NewCanvas();
            Program program = canvas.ProgramInstance;
            Progress main = program.MainProgress;
            ProgUnit motor = Flow.Insert(canvas, "Motor", Flow.Unit(main.InstStart).MainOutput);
            ProgUnit delay = Flow.Insert(canvas, "Delay", motor.MainOutput);
            ProgUnit cond = Flow.Insert(canvas, "Sensor Condition", delay.MainOutput);
            // The condition's go line is removed and then relinked to the loop start, so the motor
            // inserted on it later sits between the condition and the loop.
            Flow.DeleteLine(canvas, cond.SubOutput);
            ProgUnit loop = Flow.Insert(canvas, "Loop Start", cond.MainOutput);
            ProgUnit output = Flow.Insert(canvas, "Output", loop.MainOutput);
            ProgUnit loopEnd = Flow.Insert(canvas, "Loop End", output.MainOutput);
            ProgUnit call = Flow.Insert(canvas, "Sub Call", loopEnd.MainOutput);
            // The loop end's go output is wired back to the loop start.
            Flow.Link(canvas, loopEnd.SubOutput, loop.Input);
            Flow.Link(canvas, cond.SubOutput, loop.Input);
            // Inserted on the relinked go line, this motor has the loop as its next instruction.
            ProgUnit motor2 = Flow.Insert(canvas, "Motor", cond.SubOutput);
            ((IPropertyContainer)motor2.InstObject).SetValue("Motor", "Moto 1");
            ((IPropertyContainer)motor2.InstObject).SetValue("Speed", "200");

            // The sub's entry is placed after main's ten instructions, so the call resolves $S to
            // L0010.
            Progress sub = program.NewSub("Blink", "", false);
            Flow.AddBoundary(canvas, sub, 500);
            Flow.Insert(canvas, "Output", Flow.Unit(sub.InstStart).MainOutput);
            ((IPropertyContainer)call.InstObject).SetValue("Sub name", "Blink");
            return canvas;
        }

        internal const string Listing =
            "\tNOP\n\tNOP\n\tNOP\n\tRETI\n" +
            "L0000:\t\tNOP\t\t\n" +
            "L0001:\t\tMOTOR\t0,\t128\n" +
            "L0002:\t\tWAIT\t10\t\n" +
            "L0003:\t\tJON\t0,\tL0009\n" +
            "L0004:\t\tLOOP\t3\t\n" +
            "L0004_L:\t\tNOP\t\t\n" +
            "L0005:\t\tON\t0\t\n" +
            "L0006:\t\tENDL\tL0004_L\t\n" +
            "L0007:\t\tCALL\tL0010\t\n" +
            "L0008:\t\tEND\t\t\n" +
            "L0009:\t\tMOTOR\t1,\t200\n" +
            "\t\tJUMP\tL0004\t\n" +
            "L0010:\t\tNOP\t\t\n" +
            "L0011:\t\tON\t0\t\n" +
            "L0012:\t\tRET\t\t\n";

        /// <summary>
        /// The expected AsmCompiler output for Listing, compared byte for byte.
        /// </summary>
        internal static readonly byte[] Binary = {
            0x00, 0x00, 0x00, 0x05,
            0x00, 0x10, 0x00, 0x80, 0x13, 0x0A, 0x14, 0x00, 0x1A, 0x00,
            0x16, 0x03, 0x00, 0x11, 0x00, 0x17, 0x10, 0x00, 0x03, 0x20, 0x00, 0x01,
            0x10, 0x01, 0xC8, 0x02, 0x0E, 0x00,
            0x00, 0x11, 0x00, 0x04 };

        [Fact]
        public void ProgramCompilesToTheRobotsBinary()
        {
            Program program = RobotProgram().ProgramInstance;

            // The flow must be free of errors before its listing is compared.
            Assert.Empty(program.CheckError());
            string listing = program.CompileToString();
            Assert.Equal(Listing, listing);
            AsmCompiler asm = new AsmCompiler(listing);
            Assert.Empty(asm.Errors);
            Assert.Equal(Binary, asm.Binary.ToArray());
        }

        [Fact]
        public void InterruptEntryIsReachedThroughTheVector()
        {
            CanvasGraph canvas = Flow.NewCanvas();
            Progress intr = canvas.ProgramInstance.NewSub("Int", "Int", true);
            Flow.AddBoundary(canvas, intr, 400);

            string listing = canvas.ProgramInstance.CompileToString();
            // The vector writes a space after JUMP; the Replace turns it into a tab, so only the
            // start of the listing is compared.
            Assert.StartsWith("\tNOP\n\tJUMP\tINTR\n", listing.Replace("JUMP INTR", "JUMP\tINTR"));
            Assert.Contains("INTR:\t\tNOP\t\t\nL0003:\t\tRETI", listing);
            AsmCompiler asm = new AsmCompiler(listing);
            Assert.Equal(new byte[] { 0x00, 0x02, 0x06, 0x00, 0x00, 0x01, 0x00, 0x05 }, asm.Binary.ToArray());
        }

        [Fact]
        public void CheckErrorReportsBrokenFlows()
        {
            CanvasGraph canvas = Flow.NewCanvas();
            Progress main = canvas.ProgramInstance.MainProgress;
            ProgUnit motor = Flow.Insert(canvas, "Motor", Flow.Unit(main.InstStart).MainOutput);
            ProgUnit loopEnd = Flow.Insert(canvas, "Loop End", motor.MainOutput);
            Flow.Insert(canvas, "Sub Call", loopEnd.MainOutput);
            Flow.Link(canvas, loopEnd.SubOutput, motor.Input);

            List<ErrorInfo> errors = new List<ErrorInfo>(canvas.ProgramInstance.CheckError());
            // The test expects errors in the order CheckError returns them, with the loop-end
            // error naming that unit.
            Assert.Equal(2, errors.Count);
            Assert.Contains("No Instructions in Subprogram", errors[0].ErrorText);
            Assert.StartsWith("Return of loop must connect", errors[1].ErrorText);
            Assert.Same(loopEnd.InstObject, errors[1].ErrorObject);

            // After the start's output line is removed, one error remains, naming main's start
            // instruction.
            Flow.DeleteLine(canvas, Flow.Unit(main.InstStart).MainOutput);
            errors = new List<ErrorInfo>(canvas.ProgramInstance.CheckError());
            Assert.Single(errors);
            Assert.Same(main.InstStart, errors[0].ErrorObject);
        }

        [Fact]
        public void AssemblerReportsBadLinesByIndex()
        {
            // Error positions are zero-based line indexes that count the empty line, so the test
            // expects the bad mnemonic at 2 and the bad label at 3; the text after ';' is
            // accepted.
            AsmCompiler asm = new AsmCompiler("start: NOP\n\nFLY 3\nba-d: NOP\n\tJUMP start ; back\n");

            Assert.Equal(2, asm.Errors.Count);
            Assert.Equal(2, asm.Errors[0].ErrorObject);
            Assert.Equal(3, asm.Errors[1].ErrorObject);
            Assert.Equal(new byte[] { 0x00, 0x02, 0x00, 0x00 }, asm.Binary.ToArray());
        }
    }
}
