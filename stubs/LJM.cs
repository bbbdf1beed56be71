// STAND-IN: not LabJack's LJM library. A plain replacement of the LJM .NET library and of one
// T7 device, written from the calls that src/LabJack.cs makes, so that the program runs where
// neither is present. The device's inputs come from the text file named by the environment
// variable LJM_DEVICE_FILE (one "NAME=value [value ...]" line each); every register write is
// printed to standard output.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace LabJack
{
    /// <summary>
    /// Stand-in for the LJM library, driving one simulated device. All members are thread-safe.
    /// </summary>
    public static class LJM
    {
        /// <summary>
        /// Negative channel number meaning single-ended, against ground.
        /// </summary>
        public const int GND = 199;

        /// <summary>
        /// An LJM error; Message is the error's name.
        /// </summary>
        public class LJMException : Exception
        {
            public LJMException(string name) : base(name)
            {
            }
        }

        private const double LIBRARY_VERSION = 1.0;
        private const int LOOPBACK_ADDRESS = 0x7F000001;

        private static readonly object _sync = new object();
        private static readonly HashSet<int> _handles = new HashSet<int>();
        private static int _nextHandle = 1;
        private static int _serialNumber;
        private static Dictionary<string, double[]> _inputs = new Dictionary<string, double[]>();
        private static readonly Dictionary<string, double> _registers = new Dictionary<string, double>();
        private static readonly Dictionary<int, string> _addressNames = new Dictionary<int, string>();
        private static readonly List<string> _otherNames = new List<string>();

        private static bool _streaming;
        private static string[] _scanNames;
        private static int _scansPerRead;
        private static double _scanRate;
        private static long _scansDelivered;
        private static DateTime _nextRead;

        /// <summary>
        /// Opens the simulated device, reading its inputs from the file named by LJM_DEVICE_FILE.
        /// </summary>
        public static void OpenS(string deviceType, string connectionType, string identifier, ref int handle)
        {
            string path = Environment.GetEnvironmentVariable("LJM_DEVICE_FILE");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                throw new LJMException("LJME_DEVICE_NOT_FOUND");
            var inputs = new Dictionary<string, double[]>();
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split('=');
                if (parts.Length != 2)
                    continue;
                string[] words = parts[1].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                inputs[parts[0].Trim()] = Array.ConvertAll(words, w => double.Parse(w, CultureInfo.InvariantCulture));
            }
            lock (_sync)
            {
                _inputs = inputs;
                int.TryParse(identifier, out _serialNumber);
                handle = _nextHandle++;
                _handles.Add(handle);
            }
        }

        public static void GetHandleInfo(int handle, ref int devType, ref int connType, ref int serNum, ref int ipAddr, ref int port, ref int maxBytesPerMB)
        {
            lock (_sync)
            {
                CheckHandle(handle);
                devType = 7;
                connType = 3;
                serNum = _serialNumber;
                ipAddr = LOOPBACK_ADDRESS;
                port = 502;
                maxBytesPerMB = 1040;
            }
        }

        /// <summary>
        /// Turns an IPv4 address held in a number into its dotted form.
        /// </summary>
        public static void NumberToIP(int number, ref string ipv4String)
        {
            uint n = (uint)number;
            ipv4String = string.Format("{0}.{1}.{2}.{3}", n >> 24, (n >> 16) & 255, (n >> 8) & 255, n & 255);
        }

        public static void ReadLibraryConfigS(string parameter, ref double value)
        {
            if (parameter != "LJM_LIBRARY_VERSION")
                throw new LJMException("LJME_CONFIG_NAME_UNKNOWN");
            value = LIBRARY_VERSION;
        }

        public static void Close(int handle)
        {
            lock (_sync)
            {
                CheckHandle(handle);
                _handles.Remove(handle);
                _streaming = false;
            }
        }

        /// <summary>
        /// Fills one address per distinct name: AINn at 2n, other names from 60000 on.
        /// </summary>
        public static void NamesToAddresses(int numFrames, string[] names, int[] aAddresses, int[] aErrors)
        {
            lock (_sync)
            {
                for (int i = 0; i < numFrames; i++)
                {
                    int channel;
                    if (names[i].StartsWith("AIN") && int.TryParse(names[i].Substring(3), out channel))
                    {
                        aAddresses[i] = 2 * channel;
                    }
                    else
                    {
                        if (!_otherNames.Contains(names[i]))
                            _otherNames.Add(names[i]);
                        aAddresses[i] = 60000 + 2 * _otherNames.IndexOf(names[i]);
                    }
                    _addressNames[aAddresses[i]] = names[i];
                    aErrors[i] = 0;
                }
            }
        }

        public static void eWriteNames(int handle, int numFrames, string[] names, double[] values, ref int errorAddress)
        {
            lock (_sync)
            {
                CheckHandle(handle);
                var pairs = new string[numFrames];
                for (int i = 0; i < numFrames; i++)
                {
                    _registers[names[i]] = values[i];
                    pairs[i] = names[i] + "=" + values[i].ToString(CultureInfo.InvariantCulture);
                }
                Console.WriteLine(string.Join(" ", pairs));
            }
        }

        public static void eWriteName(int handle, string name, double value)
        {
            int errorAddress = 0;
            eWriteNames(handle, 1, new[] { name }, new[] { value }, ref errorAddress);
        }

        /// <summary>
        /// Reads a register: the value last written to it, else the device's input.
        /// </summary>
        public static void eReadName(int handle, string name, ref double value)
        {
            lock (_sync)
            {
                CheckHandle(handle);
                if (!_registers.TryGetValue(name, out value))
                    value = Input(name, 0);
            }
        }

        public static void eStreamStart(int handle, int scansPerRead, int numAddresses, int[] aScanList, ref double scanRate)
        {
            lock (_sync)
            {
                CheckHandle(handle);
                _scanNames = new string[numAddresses];
                for (int i = 0; i < numAddresses; i++)
                    _scanNames[i] = _addressNames[aScanList[i]];
                _scansPerRead = scansPerRead;
                _scanRate = scanRate;
                _scansDelivered = 0;
                _nextRead = DateTime.UtcNow;
                _streaming = true;
            }
        }

        /// <summary>
        /// Waits until one read's worth of scans has been taken since the previous read, then
        /// fills aData with them, interleaved: scan 0's channels, then scan 1's, and so on.
        /// </summary>
        public static void eStreamRead(int handle, double[] aData, ref int deviceScanBacklog, ref int ljmScanBacklog)
        {
            DateTime due;
            lock (_sync)
            {
                CheckHandle(handle);
                if (!_streaming)
                    throw new LJMException("STREAM_NOT_RUNNING");
                _nextRead = _nextRead.AddSeconds(_scansPerRead / _scanRate);
                due = _nextRead;
            }
            TimeSpan wait = due - DateTime.UtcNow;
            if (wait > TimeSpan.Zero)
                Thread.Sleep(wait);
            lock (_sync)
            {
                int numChannels = _scanNames.Length;
                for (int scan = 0; scan < _scansPerRead; scan++)
                {
                    long k = _scansDelivered + scan;
                    for (int c = 0; c < numChannels; c++)
                    {
                        string name = _scanNames[c];
                        double sample;
                        if (name == "STR_CNT")
                            sample = k;
                        else if (name == "STREAM_DEBUG_GET_SELF_INDEX")
                            sample = c;
                        else
                            sample = Input(name, k);
                        aData[scan * numChannels + c] = sample;
                    }
                }
                _scansDelivered += _scansPerRead;
            }
            deviceScanBacklog = 0;
            ljmScanBacklog = 0;
        }

        public static void eStreamStop(int handle)
        {
            lock (_sync)
            {
                CheckHandle(handle);
                if (!_streaming)
                    throw new LJMException("STREAM_NOT_RUNNING");
                _streaming = false;
            }
        }

        /// <summary>
        /// The device's input at scan k: value k mod count of its line in the device file, else 0.
        /// </summary>
        private static double Input(string name, long k)
        {
            double[] values;
            if (!_inputs.TryGetValue(name, out values) || values.Length == 0)
                return 0;
            return values[k % values.Length];
        }

        private static void CheckHandle(int handle)
        {
            if (!_handles.Contains(handle))
                throw new LJMException("LJME_INVALID_HANDLE");
        }
    }
}
