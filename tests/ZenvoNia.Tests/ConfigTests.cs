/*
 * Checks the two configuration readers. ConfigFile parses key=value text with bracketed section
 * headers into typed values. ConfigTool writes dotted keys into a file that starts as an empty
 * PlatformConfiguration element, and a second ConfigTool on the same path reads them back. Each
 * test first writes its input to a fresh temporary file.
 */
using System.IO;
using DorveNia.Global;
using DorveNia.SimpleConfig;
using Xunit;

namespace ZenvoNia.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void ConfigFileReadsSectionsAndSkipsComments()
        {
            string path = Path.GetTempFileName();
            // Keys before the first [section] belong to the section named by an empty string. A
            // line opening with an apostrophe is a comment. Only the first = splits key from
            // value, so title reads "Robot = fun".
            File.WriteAllText(path, "top=1\n' a comment\n[ui]\ntitle=Robot = fun\n[Empty]\n[Platform]\nInputCount=4\n");
            ConfigFile cf = ConfigFile.Create(path);

            Assert.Equal("1", cf.GetValue<string>("", "top"));
            Assert.Equal("Robot = fun", cf.GetValue<string>("ui", "title"));
            Assert.Equal(4, cf.GetValue<int>("Platform", "InputCount"));
            // A missing key yields the type's default: null for string, 0 for int.
            Assert.Null(cf.GetValue<string>("ui", "splash"));
            Assert.Equal(0, cf.GetValue<int>("Platform", "MotoCount"));
            // A header with no keys under it counts as an absent section, and a file that does not
            // exist makes Create return null rather than throw.
            Assert.Null(cf.GetSection("Empty"));
            Assert.Null(ConfigFile.Create(path + ".missing"));
        }

        [Fact]
        public void ConfigToolReadsBackWhatItWrote()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<PlatformConfiguration/>");
            ConfigTool tool = new ConfigTool(path);
            // Dotted keys such as Unit.Size address nested entries; scalars, a long beyond int
            // range and arrays of int, double and string are all written.
            tool.WriteValue("Unit.Size", "120,50");
            tool.WriteValue("Front.Pen.Width", 2.5);
            tool.WriteValue("Count", 7);
            tool.WriteValue("Big", 5000000000L);
            tool.WriteValue("Ports", new int[] { 1, 2, 3 });
            tool.WriteValue("Widths", new double[] { 0.5, 2 });
            tool.WriteValue("Names", new string[] { "Left", "Right" });

            // A second tool on the same path shows the values reached the file. Integers come back
            // widened, so 7 reads as 7L and the int array as long[]. A string like 120,50 stays a
            // string.
            ConfigTool again = new ConfigTool(path);
            Assert.Equal("120,50", again.ReadValue("Unit.Size", null));
            Assert.Equal(2.5, again.ReadValue("Front.Pen.Width", 1.0));
            Assert.Equal(7L, again.ReadValue("Count", 0));
            Assert.Equal(5000000000L, again.ReadValue("Big", 0));
            Assert.Equal(new long[] { 1, 2, 3 }, (long[])again.ReadValue("Ports", null));
            Assert.Equal(new double[] { 0.5, 2 }, (double[])again.ReadValue("Widths", null));
            Assert.Equal(new string[] { "Left", "Right" }, (string[])again.ReadValue("Names", null));
            // A key never written returns the default passed in.
            Assert.Equal("none", again.ReadValue("Fonts.Note.Family", "none"));
        }
    }
}
