using Xunit;

namespace Tests
{
    public class DspXmsVerTests
    {
        [Fact]
        public void RunsWithoutArguments()
        {
            var r = ProgramRunner.Run("dspxmsver.exe", "");
            Assert.Contains("XMS", r.Output);
        }
    }
}
