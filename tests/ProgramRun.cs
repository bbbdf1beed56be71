using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// LabJack is one shared instance, so no two tests may drive it at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimpleLabJack.Tests
{
    /// <summary>
    /// Runs the main window on the LJM stand-in as Program.Main does, pumping its messages on the
    /// test's thread; captures what the stand-in prints and closes each message box, keeping its
    /// text.
    /// </summary>
    class ProgramRun : IDisposable
    {
        private readonly StringWriter _output = new StringWriter();
        private readonly TextWriter _syncOutput;
        private readonly TextWriter _oldOut = Console.Out;
        private readonly System.Windows.Forms.Timer _messageBoxCloser = new System.Windows.Forms.Timer();
        private readonly bool _deviceFound;

        /// <summary>
        /// Starts the program on the sample device file, with the given lines put in place of its
        /// lines of the same names; null for no device file.
        /// </summary>
        public ProgramRun(params string[] deviceLines)
        {
            _syncOutput = TextWriter.Synchronized(_output);
            Console.SetOut(_syncOutput);
            _messageBoxCloser.Interval = 100;
            _messageBoxCloser.Tick += CloseMessageBoxes;
            _messageBoxCloser.Start();

            _deviceFound = deviceLines != null;
            Environment.SetEnvironmentVariable("LJM_DEVICE_FILE", _deviceFound ? WriteDeviceFile(deviceLines) : "missing-device.txt");
            Form = new frmMain();
            Form.Show();
            Pump(() => false, 300);
        }

        public frmMain Form { get; private set; }

        public List<string> MessageBoxes { get; } = new List<string>();

        public Control this[string name]
        {
            get { return Form.Controls[name]; }
        }

        public string Output
        {
            get
            {
                lock (_syncOutput)
                {
                    return _output.ToString();
                }
            }
        }

        /// <summary>
        /// The decoder values written to DIO_STATE, in order (the pins hold the value shifted left one bit).
        /// </summary>
        public List<int> DecoderValues
        {
            get
            {
                return Output.Split('\n').Where(l => l.Contains("DIO_STATE="))
                    .Select(l => int.Parse(l.Substring(l.IndexOf("DIO_STATE=") + 10).Trim()) >> 1).ToList();
            }
        }

        /// <summary>
        /// The value shown in row i.
        /// </summary>
        public string Row(int i)
        {
            var labels = (Label[])typeof(frmMain).GetField("_dataLabels", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
            return labels[i].Text;
        }

        public static string WriteDeviceFile(params string[] lines)
        {
            var device = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "device.txt")).ToList();
            foreach (string line in lines)
            {
                device.RemoveAll(l => l.Split('=')[0] == line.Split('=')[0]);
                device.Add(line);
            }
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, device);
            return path;
        }

        /// <summary>
        /// Handles the window's messages until the condition holds or the time is up.
        /// </summary>
        public static bool Pump(Func<bool> until, int timeoutMS)
        {
            var watch = Stopwatch.StartNew();
            while (!until() && watch.ElapsedMilliseconds < timeoutMS)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return until();
        }

        /// <summary>
        /// Goes Online and waits for the rows of the first read.
        /// </summary>
        public void GoOnline()
        {
            ((CheckBox)this["chkOnline"]).Checked = true;
            Assert.True(Pump(() => Row(24) != "0.000", 5000));
        }

        private void CloseMessageBoxes(object sender, EventArgs e)
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => !(f is frmMain)).ToList())
            {
                MessageBoxes.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                box.Close();
            }
        }

        /// <summary>
        /// Goes Offline, lets the decoder pulses drain and closes the window; then disposes the
        /// LabJack as Program.Main does, if it was opened.
        /// </summary>
        public void Dispose()
        {
            ((CheckBox)this["chkOnline"]).Checked = false;
            Pump(() => false, 500);
            Form.Close();
            Form.Dispose();
            if (_deviceFound)
                LabJack.Instance().Dispose();
            _messageBoxCloser.Dispose();
            Console.SetOut(_oldOut);
        }
    }
}
