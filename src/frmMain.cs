/*
 * Main window that shows one value per streamed channel and checks each value against a fixed
 * reference. Checking Online attaches the form and starts streaming. After each read, the
 * streaming thread calls Update, which reduces each channel's samples to one value and passes them
 * to UpdateInkersUI on the UI thread. UpdateInkersUI shows the values, raises alarms, and queues
 * decoder pulses. A one-second timer shows the clock and FIO0, and it queues a periodic controller
 * reset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace SimpleLabJack
{
    public partial class frmMain : Form, IView
    {
        private int _numOfChannels;


        private Label[] _dataLabels;
        private int _wrongValueCount;

        public frmMain()
        {
            InitializeComponent();

            // Raises the whole process, including the streaming thread, to the highest Windows
            // priority class.
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.RealTime;

            var channelNames = LabJack.GetChannelNames();
            _numOfChannels = channelNames.Count;
            _dataLabels = new Label[_numOfChannels];
            // Each channel gets a row of three labels, 30 px apart from y = 25: index at x 0, name
            // at x 50, value at x 160. Channel 27 sits at y = 835 in the 850 px client area.
            for (int i = 0; i < _numOfChannels; i++)
            {
                var lbl = new Label();
                lbl.BorderStyle = BorderStyle.None;
                lbl.AutoSize = false;
                lbl.TextAlign = ContentAlignment.MiddleRight;
                lbl.Text = channelNames[i];
                lbl.Width = 100;
                lbl.Height = 25;
                lbl.Location = new Point(50, i * (lbl.Height + 5) + 25);
                Controls.Add(lbl);

                lbl = new Label();
                lbl.BorderStyle = BorderStyle.None;
                lbl.AutoSize = false;
                lbl.TextAlign = ContentAlignment.MiddleRight;
                lbl.Text = i.ToString();
                lbl.Width = 50;
                lbl.Height = 25;
                lbl.Location = new Point(0, i * (lbl.Height + 5) + 25);
                Controls.Add(lbl);


                lbl = new Label();
                lbl.BorderStyle = BorderStyle.FixedSingle;
                lbl.AutoSize = false;
                lbl.TextAlign = ContentAlignment.MiddleRight;
                lbl.Text = "0.000";
                lbl.Width = 75;
                lbl.Height = 25;
                lbl.Location = new Point(160, i * (lbl.Height + 5) + 25);

                _dataLabels[i] = lbl;
                Controls.Add(lbl);
            }

            lblWrongCount.Text = "0";

            timer1.Interval = 1000;
            timer1.Enabled = true;
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            // Open the first found LabJack 
            try
            {
                // Open must run first because it creates the device handle and starts the decoder
                // thread. Any failure in this block is only shown in a message box.
                LabJack.Instance().Open();
                LabJack.Instance().SetDecoderInputs(0); //decoder disabled
                LabJack.Instance().SetDecoderInputs(38); //motor control enabled, all INKERs inhibited
                // Holds 38 on the decoder pins for 200 ms, which blocks the UI thread meanwhile.
                Thread.Sleep(200);
                LabJack.Instance().SetDecoderInputs(0); //decoder disabled motor control disabled

                // 3000 scans at 2500 Hz means one read, and so one Update, about every 1.2 s.
                int numOfScans = 3000;
                double scanRateHz = 2500;
                LabJack.Instance().StreamConfiguration((uint)numOfScans, scanRateHz);

                double LJMVersion = LabJack.GetLJMVersion();
                string appVersion =
                    System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(2);
                Text = "Simple LabJack v" + appVersion + ", LJM Version = " + LJMVersion.ToString("N2");
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.ToString());
            }
        }

        private void chkOnline_CheckedChanged(object sender, EventArgs e)
        {
            if (chkOnline.Checked)
            {
                // Attaching before the stream starts lets the first read's Notify reach this form.
                // Stopping undoes the two steps in reverse order.
                LabJack.Instance().Attach(this);
                LabJack.Instance().StartStreamingWithViews();
            }
            else
            {
                // The join in StopStreamingWithViews does not wait on this UI thread, because the
                // streaming thread reaches the UI only through BeginInvoke, which returns at once.
                LabJack.Instance().StopStreamingWithViews();
                LabJack.Instance().Detach(this);
            }
        }

        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stops streaming and detaches this view before the window and the device go.
            chkOnline.Checked = false;
        }

        private void UpdateInkersUI(double[][] data)
        {
            if (InvokeRequired)
            {
                // Snapshot of the rows, because the streaming thread refills _inkerData on its
                // next Update while this call still waits in the UI queue.
                var copyOfData = new double[data.Length][];
                for (int i = 0; i < copyOfData.Length; i++)
                {
                    copyOfData[i] = (double[])data[i].Clone();
                }
                // Wrapped, or the double[][] itself would be taken as the argument list.
                BeginInvoke(new Action<double[][]>(UpdateInkersUI), new object[] { copyOfData });
                return;
            }

            // One reference per channel, in GetChannelNames order. The 500, 520 and 540 entries
            // sit at the three STREAM_DEBUG_GET_SELF_INDEX positions.
            double[] referenceValues =
            {100, 0, 66, 66, 0, 100, 0, 100, 0, 100, 0 ,100, 0, 100, 0, 100, 0, 100, 0, 100, 0, 100, 0, 100, 0,500, 520, 540};

            int numOfchPerInkers = 4;
            // 28 channels / 4 = 7 groups, the same count as NUM_OF_INKERS.
            int numOfInkers = _numOfChannels / numOfchPerInkers;
            for (int inkerIndex = 0; inkerIndex < numOfInkers; inkerIndex++)
            {
                for (int chIndex = 0; chIndex < numOfchPerInkers; chIndex++)
                {
                    int ainIndex = inkerIndex * numOfchPerInkers + chIndex;
                    double dblPressure = data[inkerIndex][chIndex];
                    _dataLabels[ainIndex].Text = dblPressure.ToString("N3");

                    // Index 24 is STR_CNT, which is displayed but never compared.
                    if (ainIndex == 24)
                        continue;
                    double refPressure = referenceValues[ainIndex];
                    // Once Offline, a later channel or a read still queued raises no alarm.
                    if (chkOnline.Checked && Math.Abs(dblPressure - refPressure) > 5)
                    {
                        string strTime = DateTime.Now.ToString();
                        // Setting Checked to false runs chkOnline_CheckedChanged at once, so the
                        // stream stops before the modal box blocks this thread.
                        chkOnline.Checked = false;
                        MessageBox.Show("ainIndex = " + ainIndex + " = " + dblPressure.ToString("N3") + ", " + strTime);
                        _wrongValueCount++;
                        lblWrongCount.Text = _wrongValueCount.ToString();
                    }
                }//channels in an inker
                // No decoder pulses once streaming has stopped.
                if (!chkOnline.Checked)
                    continue;
                // Inker 2 gives 2*4+1 = 9 and then 11, and inker 6 gives 25 and 27. The decoder
                // thread turns each queued byte into a 10 ms pulse, so a full update queues 14
                // pulses.
                byte value = (byte)(inkerIndex * MOTOR_CTRL_BITS_PER_INKER + 1); //1, 5, 9, 13 --> 0001, 0101, 1001, 1101
                LabJack.Instance().SetDecoderInputsAsync(value);
                LabJack.Instance().SetDecoderInputsAsync((byte)(value + 2));

            }//inkers
        }

        /// <summary>
        /// Also serves as the number of channels per group: 7 groups of 4 cover the 28 streamed
        /// channels.
        /// </summary>
        private const int MOTOR_CTRL_BITS_PER_INKER = 4;
        private const int NUM_OF_INKERS = 7;
        private double[][] _inkerData = new double[NUM_OF_INKERS][];
        private Statistics _stats = new Statistics();
        private int _secondsToResetControllers = 60;

        /// <summary>
        /// Notify calls this on the streaming thread right after each eStreamRead, so _aData does
        /// not change while it is read here.
        /// </summary>
        public void Update(object sender)
        {
            if (!(sender is LabJack))
                return;

            var labjack = sender as LabJack;
            for (int inkerIndex = 0; inkerIndex < NUM_OF_INKERS; inkerIndex++)
            {
                GetInkerPressureValues(labjack, inkerIndex, out _inkerData[inkerIndex]);
            }

            UpdateInkersUI(_inkerData);
        }

        private void GetInkerPressureValues(LabJack labjack, int inkerIndex, out double[] values)
        {
            double[,] data;
            // Sorts the whole buffer into [channel, scan], so row k holds every sample of channel
            // k. Update repeats this for each of the 7 groups.
            labjack.GetSortedAData(out data);
            int absoluteIndex = inkerIndex * MOTOR_CTRL_BITS_PER_INKER;
            values = new double[MOTOR_CTRL_BITS_PER_INKER];
            for (int i = 0; i < MOTOR_CTRL_BITS_PER_INKER; i++)
            {
                double[] channelVolts;
                labjack.GetRowData(data, out channelVolts, absoluteIndex);//returns ADC volts

                List<double> selectedPressureValues = new List<double>(channelVolts);
                selectedPressureValues.RemoveAll(x => x < -9998);

                _stats.Data = selectedPressureValues.ToArray();
                // The result of ThrowOut becomes the new Data, so mean averages only the samples
                // that ThrowOut kept.
                var middle = _stats.ThrowOut(_stats.Qi(0.2), _stats.Qi(0.95));

                _stats.Data = middle;
                var mean = _stats.mean();

                // Volts times 20, so 2.5 V gives 50. This is the unit used by the references and
                // the tolerance of 5.
                var psi = mean * 20d;
                values[i] = psi;

                ++absoluteIndex;
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            lblDateTime.Text = DateTime.Now.ToString("M/d/yyyy h:mm:ss tt");

            if (chkOnline.Checked)
            {
                bool fio0State = LabJack.Instance().GetIOState("FIO0");
                lblFIO0.Text = fio0State ? "High" : "Low";

                _secondsToResetControllers--;
                // Every 60 online ticks, about a minute, byte 38 is queued three times, which
                // gives three 10 ms pulses.
                if (_secondsToResetControllers == 0)
                {
                    _secondsToResetControllers = 60;
                    LabJack.Instance().SetDecoderInputsAsync(38);
                    LabJack.Instance().SetDecoderInputsAsync(38);
                    LabJack.Instance().SetDecoderInputsAsync(38);
                }
            }
        }

        private void btnDump_Click(object sender, EventArgs e)
        {
            double[,] sortedAData;
            LabJack.Instance().GetSortedAData(out sortedAData);
            // Rows 0 to 25 are traced as "row,scan value" lines, times 20 like
            // GetInkerPressureValues.
            for (int i = 0; i < sortedAData.GetLength(0) - 2; i++)
            {
                for (int j = 0; j < sortedAData.GetLength(1); j++)
                {
                    Trace.WriteLine(i + "," + j + " " + (sortedAData[i, j] * 20).ToString("N3"));
                }

            }
            // The last two rows, both STREAM_DEBUG_GET_SELF_INDEX channels, are traced unscaled.
            for (int i = sortedAData.GetLength(0) - 2; i < sortedAData.GetLength(0); i++)
            {
                for (int j = 0; j < sortedAData.GetLength(1); j++)
                {
                    Trace.WriteLine(i + "," + j + " " + sortedAData[i, j].ToString("N3"));
                }

            }
        }
    }
}
