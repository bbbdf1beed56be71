/*
 * Runs the program's entry point with a Windows Forms timer that, once the message loop is
 * running, writes decoder values and closes the main window. It then checks the captured output
 * and the LJM state: the queued values were written, the pins were left at 0 and the old device
 * handle was closed.
 */
using System.Reflection;
using System.Windows.Forms;
using LabJack;
using Xunit;

namespace SimpleLabJack.Tests
{
    /// <summary>
    /// Runs Program.Main itself, apart from the other tests, and closes its window.
    /// </summary>
    public class ExitTests
    {
        [Fact]
        public void Exit_ClearsDecoderPinsAndClosesDevice()
        {
            System.Environment.SetEnvironmentVariable("LJM_DEVICE_FILE", ProgramRun.WriteDeviceFile());
            var closer = new Timer { Interval = 500 };
            closer.Tick += (sender, e) =>
            {
                closer.Stop();
                LabJack.Instance().SetDecoderInputs(5);
                // Pulses still queued when the window closes.
                for (byte value = 1; value <= 20; value++)
                    LabJack.Instance().SetDecoderInputsAsync(value);
                Application.OpenForms[0].Close();
            };
            closer.Start();
            var output = new System.IO.StringWriter();
            var oldOut = System.Console.Out;
            // Synchronized because the queued decoder values may be written from threads other
            // than this one.
            System.Console.SetOut(System.IO.TextWriter.Synchronized(output));
            typeof(frmMain).Assembly.EntryPoint.Invoke(null, null);
            System.Console.SetOut(oldOut);
            closer.Dispose();
            // 40 is the last queued value, 20, shifted left one bit as DecoderValues reads it.
            Assert.Contains("DIO_STATE=40" + System.Environment.NewLine, output.ToString());

            int handle = (int)typeof(LabJack).GetField("_LJHandle", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(LabJack.Instance());
            double state = -1;
            Assert.Throws<LJM.LJMException>(() => LJM.eReadName(handle, "DIO_STATE", ref state));
            int newHandle = 0;
            LJM.OpenS("ANY", "ETHERNET", "470011410", ref newHandle);
            // Register values in the simulated device outlive handles, so a fresh handle reads the
            // last DIO_STATE written before exit.
            LJM.eReadName(newHandle, "DIO_STATE", ref state);
            LJM.Close(newHandle);
            Assert.Equal(0, state);
        }
    }
}
