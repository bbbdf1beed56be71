using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using LabJack;
using System;
using System.Threading;
using System.Windows.Forms;

namespace SimpleLabJack
{
    class LabJack : Model, IDisposable
    {
        /// <summary>
        /// Single shared device handle; all forms and threads go through this instance.
        /// </summary>
        private static readonly LabJack _this = new LabJack();
        public static LabJack Instance()
        {
            return _this;
        }

        private int _LJHandle;

        private int _numberOfChannels;
        private int[] _aScanList;
        private uint _numOfScans;
        private double _scanRateHz;
        private double[] _aData = null;


        private Thread _streamingThread;
        private Thread _decoderThread;
        private AutoResetEvent _exitStreamingThreadEvent = new AutoResetEvent(false);

        private LabJack()
        {
            // Private constructor prevents instantiation of this Singleton.
        }

        public double[] AData
        {
            get
            {
                return _aData;
            }
        }

        /// <summary>
        /// Opens the LabJack and gets information about the LabJack. Streaming should be stopped.
        /// </summary>
        public string Open()
        {
            int devType = 0;                // Returned value, device type.
            int connType = 0;               // Returned value, connection type.
            int serNum = 0;                 // Returned value.
            int ipAddr = 0;                 // Returned ip address
            int numPackets = 0;             // Returned value, max bytes per MB.
            int portOrPipe = 0;             // Returned value, IP port, or USB pipe.
            string strIPAddress = "";
            // Opens by serial number over Ethernet; any failure throws before IsOpen is set.
            LJM.OpenS("ANY", "ETHERNET", "470011410", ref _LJHandle);

            IsOpen = true;

            LJM.GetHandleInfo(_LJHandle, ref devType, ref connType, ref serNum, ref ipAddr, ref portOrPipe, ref numPackets);
            LJM.NumberToIP(ipAddr, ref strIPAddress);
            StringBuilder infoBuilder = new StringBuilder();
            infoBuilder.AppendLine("Opened a LabJack with Device type: " + devType + ", Connection type: " + connType + ",");
            infoBuilder.AppendLine("Serial number: " + serNum + ", IP address: " + strIPAddress + ", Port: " + portOrPipe + ",");
            infoBuilder.AppendLine("Max bytes per MB: " + numPackets);

            // The decoder thread starts only after a successful open and stops when Dispose sets
            // _exitDecoderThreadEvent.
            _decoderThread = new Thread(SetDecoderInputsThread);
            _decoderThread.IsBackground = true;
            _decoderThread.Start();
            return infoBuilder.ToString();
        }

        public bool IsOpen
        {
            get;
            private set;
        }

        #region misc

        public static double GetLJMVersion()
        {
            double LJMversion = 0;
            LJM.ReadLibraryConfigS("LJM_LIBRARY_VERSION", ref LJMversion);
            return LJMversion;
        }

        #endregion

        /// <summary>
        /// Closes the connection to the LabJack and stops the decoder thread.
        /// </summary>
        public void Dispose()
        {
            // Stops the decoder thread first, once it has pulsed what is queued, so that it
            // writes nothing to a closed handle.
            _exitDecoderThreadEvent.Set();
            if (_decoderThread != null)
                _decoderThread.Join();
            // Closes the connection to the LabJack.
            if (_LJHandle != 0)
            {
                // Disable IO pins before closing
                SetDecoderInputs(0);
                LJM.Close(_LJHandle);
            }
        }

        #region StreamingParameters

        public static List<string> GetChannelNames()
        {
            return new List<string>
            { 
                "AIN0", "AIN1", "AIN2", "AIN3", "AIN120", "AIN121", "AIN122", "AIN123",
                "AIN124", "AIN125", "AIN126", "AIN127", "AIN48", "AIN49", "AIN50", "AIN51",
                "AIN52", "AIN53", "AIN54", "AIN55","AIN56", "AIN57", "AIN58", "AIN59",
                "STR_CNT", "STREAM_DEBUG_GET_SELF_INDEX", "STREAM_DEBUG_GET_SELF_INDEX", "STREAM_DEBUG_GET_SELF_INDEX",

            };
        }
        public void StreamConfiguration(uint numOfScans, double scanRateHz)
        {
            _numberOfChannels = GetChannelNames().Count;
            // UpdateInkersUI's reference table and inker count rely on exactly 28 channels.
            Trace.Assert(_numberOfChannels == 28);

            _numOfScans = numOfScans;
            _scanRateHz = scanRateHz;

            // Interleaved buffer: one read returns all channels for scan 0, then scan 1, and so
            // on.
            _aData = new double[_numOfScans * _numberOfChannels];


            List<string> channelNames = GetChannelNames();
            int[] aErrors = new int[_numberOfChannels];
            _aScanList = new int[_numberOfChannels];
            //Get the addresses associated with the given names
            LJM.NamesToAddresses(_numberOfChannels, channelNames.ToArray(), _aScanList, aErrors);

            // Configure registers to ensure a clean stream start.
            string[] aNames = new string[]
            {
                "AIN_ALL_NEGATIVE_CH",
                "AIN_ALL_RANGE",
                "STREAM_SETTLING_US",
                "STREAM_RESOLUTION_INDEX"
            };
            double[] aValues = new double[]
            { 
                LJM.GND, //Analog inputs are read single-ended against ground (constant of value 199)
                10.0,    //Analog inputs are set to a range of +/-10 V
                0.0,     //Set the settling just to its minimum of close to 0 seconds,
                0.0 };   //Sets the resolution for analog inputs to its default setting 0
            int errorAddress = 0;
            try
            {
                LJM.eWriteNames(_LJHandle, aNames.Length, aNames, aValues, ref errorAddress);
            }
            catch (LJM.LJMException e)
            {
                // Settings cannot be written while a stream runs, so the stream and its reader
                // thread are stopped and the write retried once; other errors are passed on.
                if (e.Message == "STREAM_IS_ACTIVE")
                {
                    StopStreamingWithViews();
                    LJM.eWriteNames(_LJHandle, aNames.Length, aNames, aValues, ref errorAddress);
                }
                else
                    throw;
            }
        }

        public int NumOfChannels
        {
            get
            {
                return _numberOfChannels;
            }
        }

        public uint NumOfScans
        {
            get
            {
                return _numOfScans;
            }
        }
        public double ScanRateHz
        {
            get
            {
                return _scanRateHz;
            }
        }

        public double AggregateSampleRate
        {
            get
            {
                return _scanRateHz * _numberOfChannels;
            }
        }

        public double UpdateRateHz
        {
            get
            {
                // 2500 Hz / 3000 scans gives about 0.83 reads per second.
                return 1 / (_numOfScans / _scanRateHz);
            }
        }

        public double UpdateRatePeriodMS
        {
            get
            {
                // 3000 / 2500 × 1000 = 1200 ms per read.
                return _numOfScans / _scanRateHz * 1000;
            }
        }

        /// <summary>
        /// returns the ADC volts
        /// </summary>
        public void GetSortedAData(out double[,] sortedAData)
        {
            // Returns null if StreamConfiguration has not sized the buffer for the current
            // settings.
            if (_aData.Length == _numOfScans * _numberOfChannels)
            {
                sortedAData = new double[_numberOfChannels, _numOfScans];

                for (int i = 0; i < _numberOfChannels; i++)
                {
                    for (int j = 0; j < _numOfScans; j++)
                    {
                        // Transposes the interleaved buffer so each row holds one channel across
                        // all scans; element (2, 5) comes from index 2 + 5 × 28 = 142.
                        sortedAData[i, j] = _aData[i + j * _numberOfChannels];
                    }
                }
            }
            else
                sortedAData = null;
        }

        public void GetRowData(double[,] src, out double[] dst, int row)
        {
            dst = new double[src.GetLength(1)];
            // BlockCopy offsets are in bytes, and a rectangular array is row-major, so row r
            // starts at 8 × columns × r.
            Buffer.BlockCopy(src, sizeof(double) * src.GetLength(1) * row, dst, 0, sizeof(double) * src.GetLength(1));
        }

        /// <summary>
        /// This method creates data stream and places the analogue data in _aData 
        /// </summary>
        public void StartStreamingWithViews()
        {
            _exitStreamingThreadEvent.Reset();
            int deviceScanBacklog = 0;
            int lJMScanBacklog = 0;

            int prev_deviceScanBacklog = -1;
            int prev_lJMScanBacklog = -1;

            // The device may adjust the scan rate, which is written back into _scanRateHz.
            LJM.eStreamStart(_LJHandle, (int)_numOfScans, _numberOfChannels, _aScanList, ref _scanRateHz);
            _streamingThread = new Thread(() =>
            {
                _streamingThread.Name = "StreamingWithViewsThread";
                while (true)
                {
                    // Checked between reads, so a stop waits up to one full read before the loop
                    // exits.
                    if (_exitStreamingThreadEvent.WaitOne(0))
                        break;
                    try
                    {
                        // Blocks until a full buffer of scans arrives and overwrites _aData in
                        // place.
                        LJM.eStreamRead(_LJHandle, _aData, ref deviceScanBacklog, ref lJMScanBacklog);
                        if (deviceScanBacklog != prev_deviceScanBacklog || lJMScanBacklog != prev_lJMScanBacklog)
                        {
                            prev_deviceScanBacklog = deviceScanBacklog;
                            prev_lJMScanBacklog = lJMScanBacklog;
                        }
                        Notify();
                    }
                    catch (Exception ex)
                    {
                        // A read error is shown once and ends the loop.
                        MessageBox.Show(ex.ToString());
                        break;
                    }
                }//while(true)

            });
            _streamingThread.IsBackground = true;
            _streamingThread.Start();
        }

        public void StopStreamingWithViews()
        {
            _exitStreamingThreadEvent.Set();
            // Waits at most 5 s; the stream is stopped regardless.
            if (_streamingThread != null)
                _streamingThread.Join(5000);
            try
            {
                LJM.eStreamStop(_LJHandle);
            }
            catch (LJM.LJMException ex)
            {
                // Stopping an already-stopped stream is treated as success.
                if (ex.Message != "STREAM_NOT_RUNNING")
                    throw;
            }
        }

        public void StopStreaming()
        {
            try
            {
                LJM.eStreamStop(_LJHandle);
            }
            catch (LJM.LJMException ex)
            {
                if (ex.Message != "STREAM_NOT_RUNNING")
                    throw;
            }
        }

        #endregion


        #region IO

        public bool GetIOState(string name)
        {
            double val = 0;
            LJM.eReadName(_LJHandle, name, ref val);
            return val != 0;
        }

        public bool GetIOState(int index)
        {
            string name = string.Format("FIO{0}", index);
            return GetIOState(name);
        }

        public void SetIOState(string name, bool on)
        {
            LJM.eWriteName(_LJHandle, name, on ? 1 : 0);
        }

        public void SetIOState(int index, bool on)
        {
            string name = string.Format("FIO{0}", index);
            SetIOState(name, on);
        }

        public void SetIOState(int index, bool on, int onTimeMS)
        {
            SetIOState(index, on);
            Thread thread = new Thread(() =>
            {
                Thread.Sleep(onTimeMS);
                // Restores the opposite state after the delay on a background thread, so the
                // caller never blocks.
                SetIOState(index, !on);
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private FIFO<byte> _fifo = new FIFO<byte>(512);
        private AutoResetEvent _exitDecoderThreadEvent = new AutoResetEvent(false);


        public void SetDecoderInputsAsync(byte value)
        {
            _fifo.Push(value);
        }

        private void SetDecoderInputsThread()
        {
            WaitHandle[] waitHandles = new WaitHandle[]{
                _fifo.ItemAddedEvent,
                _exitDecoderThreadEvent
            };
            bool exit = false;
            while (!exit)
            {
                // Index 0 means items were queued, 1 means shutdown.
                int index = WaitHandle.WaitAny(waitHandles);
                switch (index)
                {
                    case 0:
                        // Drains every queued value, since one event signal may cover several
                        // pushes.
                        while (_fifo.Count > 0)
                        {
                            byte val;
                            _fifo.Pop(out val);
                            SetDecoderInputs(val);
                            // Each value is held for 10 ms and then cleared, so pulses are
                            // strictly sequential.
                            Thread.Sleep(10);
                            SetDecoderInputs(0);
                        }
                        break;
                    case 1:
                        exit = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the state of the Decoder Input pins for a given time.
        /// </summary>
        /// <param name="value">A byte value mapping to the state of the Decoder Input pins.</param>
        public void SetDecoderInputs(byte value, int onTimeMS)
        {
            SetDecoderInputs(value);
            Thread thread = new Thread(() =>
            {
                Thread.Sleep(onTimeMS);
                SetDecoderInputs(0);
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Sets the state of the Decoder Input pins.
        /// </summary>
        /// <param name="value">A byte value mapping to the state of the Decoder Input pins.</param>
        public void SetDecoderInputs(byte value)
        {
            string[] names = new string[] {"DIO_INHIBIT", "DIO_DIRECTION", "DIO_STATE"};
            int errorAddress = 0;
            uint inhibit = 0xFFFFFF81; //Inhibits or not (1/2)
            uint direction = 0x0000007E;//Input or output (0/2)
            // Shifted left one bit because bit 0 is inhibited by the mask; value 38 sets DIO1,
            // DIO2 and DIO5.
            uint state = ((uint)value << 1);
            double[] values = { inhibit, direction, state };

            LJM.eWriteNames(_LJHandle, names.Length, names, values, ref errorAddress);
        }

        #endregion



    }


}
