/*
 * Each test builds a ProgramRun from the sample device file, optionally overriding some input
 * lines, and drives the window through its controls. It checks label texts, the DIO_STATE writes
 * parsed from captured output and the texts of the message boxes that ProgramRun closes. Row 24
 * changes with every read, so tests use it as the sign that a read has arrived.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SimpleLabJack.Tests
{
    /// <summary>
    /// One test a job of the program, run on the LJM stand-in.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void Start_ShowsRowsOpensDeviceAndPulsesDecoder()
        {
            using (var run = new ProgramRun())
            {
                // The version part comes from the LJM_LIBRARY_VERSION config, 1.0, shown with two
                // decimals.
                Assert.Equal("Simple LabJack v1.0, LJM Version = 1.00", run.Form.Text);
                var texts = run.Form.Controls.Cast<Control>().Select(c => c.Text).ToList();
                Assert.Equal(28, texts.Count(t => t == "0.000"));
                Assert.Contains("27", texts);
                Assert.Contains("AIN59", texts);
                // Startup writes the single decoder sequence 0, 38, 0 and nothing more while
                // Offline.
                Assert.Equal(new[] { 0, 38, 0 }, run.DecoderValues);
                // All four stream settings go out in one eWriteNames call, hence one printed line;
                // 199 is LJM.GND.
                Assert.Contains("AIN_ALL_NEGATIVE_CH=199 AIN_ALL_RANGE=10 STREAM_SETTLING_US=0 STREAM_RESOLUTION_INDEX=0", run.Output);
                Assert.Empty(run.MessageBoxes);
            }
        }

        [Fact]
        public void StartWithoutDevice_ShowsLjmErrorAndStillOpensWindow()
        {
            // A null array leaves ProgramRun without a device file, so opening fails with
            // LJME_DEVICE_NOT_FOUND.
            using (var run = new ProgramRun(null))
            {
                Assert.True(ProgramRun.Pump(() => run.MessageBoxes.Count > 0, 2000));
                Assert.Contains("LJME_DEVICE_NOT_FOUND", run.MessageBoxes[0]);
                Assert.True(run.Form.Visible);
            }
        }

        [Fact]
        public void Online_ShowsPressuresOnEachReadAndPulsesDecoder()
        {
            using (var run = new ProgramRun())
            {
                run.GoOnline();
                Assert.Equal(new[] { "100.000", "0.000", "66.000", "66.000" }, Enumerable.Range(0, 4).Select(run.Row));
                Assert.Equal(new[] { "500.000", "520.000", "540.000" }, Enumerable.Range(25, 3).Select(run.Row));
                string scanCount = run.Row(24);
                // Row 24 changing again shows that reads keep arriving.
                Assert.True(ProgramRun.Pump(() => run.Row(24) != scanCount, 3000));

                // Each round writes the odd values 1, 3, …, 27, each followed by 0: 14 pairs, 28
                // values; two rounds after the startup 0, 38, 0 make 3 + 56.
                var pulses = Enumerable.Range(0, 14).SelectMany(i => new[] { 2 * i + 1, 0 });
                Assert.True(ProgramRun.Pump(() => run.DecoderValues.Count >= 3 + 56, 1000));
                Assert.Equal(new[] { 0, 38, 0 }.Concat(pulses).Concat(pulses), run.DecoderValues.Take(3 + 56));
                Assert.Empty(run.MessageBoxes);
            }
        }

        [Fact]
        public void WrongReading_GoesOfflineAndCountsIt()
        {
            using (var run = new ProgramRun("AIN1=1", "AIN2=1"))
            {
                ((CheckBox)run["chkOnline"]).Checked = true;
                Assert.True(ProgramRun.Pump(() => run.MessageBoxes.Count > 0, 5000));
                // The alarm names the channel index and its shown value; AIN1 at 1 shows as
                // 20.000.
                Assert.StartsWith("ainIndex = 1 = 20.000, ", run.MessageBoxes[0]);
                Assert.False(((CheckBox)run["chkOnline"]).Checked);
                Assert.True(ProgramRun.Pump(() => run["lblWrongCount"].Text != "0", 1000));
                // Once Offline, neither the other wrong channel nor a read still queued raises an
                // alarm, and no decoder pulse follows.
                ProgramRun.Pump(() => false, 2000);
                Assert.Single(run.MessageBoxes);
                Assert.Equal("1", run["lblWrongCount"].Text);
                // Beyond the startup sequence no decoder value is written.
                Assert.Equal(new[] { 0, 38, 0 }, run.DecoderValues);
            }
        }

        [Fact]
        public void Offline_StopsStreamingAndKeepsValues()
        {
            using (var run = new ProgramRun())
            {
                run.GoOnline();
                ((CheckBox)run["chkOnline"]).Checked = false;
                // The read under way when Online was unchecked is still shown.
                ProgramRun.Pump(() => false, 300);
                // Taken after the read already under way has been shown, this count must stay
                // fixed for the next 2.5 s.
                string scanCount = run.Row(24);
                ProgramRun.Pump(() => false, 2500);
                Assert.Equal(scanCount, run.Row(24));
                Assert.Equal("100.000", run.Row(0));
            }
        }

        [Fact]
        public void Timer_ShowsClockAndFio0AndResetsControllersEachMinute()
        {
            using (var run = new ProgramRun("FIO0=0"))
            {
                run.GoOnline();
                // With FIO0 held at 0, the timer shows it as Low within 1.5 s.
                Assert.True(ProgramRun.Pump(() => run["lblFIO0"].Text == "Low", 1500));
                // Throws, failing the test, unless the clock label parses in the invariant
                // culture.
                DateTime.Parse(run["lblDateTime"].Text, System.Globalization.CultureInfo.InvariantCulture);

                // Setting the private countdown to 1 makes the reset due on the next tick; with
                // the startup's single 38, the count of 38s must reach 4.
                typeof(frmMain).GetField("_secondsToResetControllers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(run.Form, 1);
                Assert.True(ProgramRun.Pump(() => run.DecoderValues.Count(v => v == 38) == 4, 1500));
            }
        }

        [Fact]
        public void Dump_TracesEverySampleOfTheLastRead()
        {
            using (var run = new ProgramRun())
            {
                run.GoOnline();
                ((CheckBox)run["chkOnline"]).Checked = false;
                var trace = new StringWriter();
                var listener = new TextWriterTraceListener(trace);
                Trace.Listeners.Add(listener);
                try
                {
                    ((Button)run["btnDump"]).PerformClick();
                }
                finally
                {
                    Trace.Listeners.Remove(listener);
                }
                var lines = trace.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                // One line per sample: 28 channels × 3000 scans of the last read, channel by
                // channel.
                Assert.Equal(28 * 3000, lines.Length);
                Assert.Equal("0,0 100.000", lines[0]);
                Assert.Contains("25,2999 500.000", lines);
                Assert.Equal("26,0 26.000", lines[26 * 3000]);
                Assert.Equal("27,2999 27.000", lines.Last());
            }
        }
    }
}
