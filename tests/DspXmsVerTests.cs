/*
 * Runs dspxmsver.exe through ProgramRunner with different flags and checks its printed output: the
 * default titled listing, a bare listing of two selected fields, and a titled listing of a name
 * and level selection.
 */
using Xunit;

namespace Tests
{
    /// <summary>dspxmsver (006) loads amqmxmsstd and prints the fields that -f selects, with titles unless -b.</summary>
    public class DspXmsVerTests
    {
        [Fact]
        public void PrintsAllFieldsWithTitlesByDefault()
        {
            var r = ProgramRunner.Run("dspxmsver.exe", "");
            Assert.Contains("Name:        IBM Message Service Client for .NET (XMS .NET)", r.Output);
            Assert.Contains("Version:     9.4.4.0", r.Output);
            Assert.Contains("Level:       p944-L251003", r.Output);
            Assert.Contains("Build Type:  Production", r.Output);
        }

        [Fact]
        public void BareFieldSelection()
        {
            // 6 = version (2) + level (4); -b drops the titles.
            var r = ProgramRunner.Run("dspxmsver.exe", "-b -f 6");
            // Two blocks separated by an empty line, each holding version then level; Replace
            // drops carriage returns so the comparison holds with Windows line endings too.
            Assert.Equal("9.4.4.0\np944-L251003\n\n9.4.4.0\np944-L251003\n", r.Output.Replace("\r", ""));
        }

        [Fact]
        public void JoinedFieldValue()
        {
            // 5 = name (1) + level (4), given with no space after -f; the Name line checked here
            // is the .NET Standard one, and Version must not appear at all.
            var r = ProgramRunner.Run("dspxmsver.exe", "-f5");
            Assert.Contains("Name:        IBM Message Service Client for .NET Standard\nLevel:       p944-L251003\n", r.Output.Replace("\r", ""));
            Assert.DoesNotContain("Version:", r.Output);
        }
    }
}
