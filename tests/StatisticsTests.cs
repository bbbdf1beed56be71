using Xunit;

namespace SimpleLabJack.Tests
{
    /// <summary>
    /// The rules that a channel's pressure rests on.
    /// </summary>
    public class StatisticsTests
    {
        [Fact]
        public void Online_TrimsSpikesAndDipsAndDropsInvalidSamples()
        {
            // One 9 V spike, one 1 V dip and one invalid sample in every 25 scans of a 5 V channel.
            using (var run = new ProgramRun("AIN0=5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 5 9 1 -9999", "AIN120=-9999"))
            {
                run.GoOnline();
                Assert.Equal("100.000", run.Row(0));
                Assert.Equal("NaN", run.Row(4));
                Assert.Equal("100.000", run.Row(5));
                Assert.Empty(run.MessageBoxes);
            }
        }

        [Fact]
        public void Qi_InterpolatesSortedValuesAndThrowOutKeepsBoundsAndOrder()
        {
            var stats = new Statistics { Data = new double[] { 4, 1, 3, 2 } };
            Assert.Equal(1.6, stats.Qi(0.2), 10);
            Assert.Equal(4, stats.Qi(1));
            Assert.Equal(new double[] { 3, 2 }, stats.ThrowOut(2, 3));
            Assert.Equal(new double[] { 4, 1, 3, 2 }, stats.Data);
            Assert.Equal(2.5, stats.mean());
        }
    }
}
