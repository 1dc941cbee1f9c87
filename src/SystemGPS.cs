/*
 * Drives a serial GPS system node. On user creation it forwards initialization to its GPS channel
 * children, and it validates the sample rate. On request it scans serial ports for a device that
 * sends NMEA-style lines. OnComAutoDetect reads the node's serial parameters as list indices and
 * turns them into SerialPort settings with the static mapping helpers. It then probes each port
 * that GetPortsByBruteForce could open and writes the first matching port number back to the
 * "comPort" parameter. The port-change handlers are empty.
 */
using IPETRONIK.IPEmotion.Acquisition.MalApi;
using IPETRONIK.Shared.Types;
using Microsoft.Win32;
using System;
using System.Collections;
using System.IO.Ports;
using System.Management;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using GPS.Configuration.Properties;
using System.Linq;

namespace GPS
{
    public class SystemGPS : IMalNodeExtension
    {
        private IMalNode malNode;

        public void InitAfterUserCreate()
        {
            // Only children whose extension is a PacketGPSChannel are initialized, and other
            // extension types are skipped. Channel special tasks and digits therefore get set when
            // the system node is created.
            foreach (IMalNodeExtension child in malNode.ChildExtensionList)
            {
                PacketGPSChannel packet = child as PacketGPSChannel;
                if (packet != null)
                {
                    packet.InitAfterUserCreate();
                }                
            }
        }

        public void InitAfterLoad()
        {
        }

        public void CleanupBeforeUserDelete()
        {
        }

        public IMalNode MalNode
        {
            get
            {
                return malNode;
            }
            set
            {
                malNode = value;
            }
        }

        public void OnComPortChanged(object newValue)
        {
        }

        public void OnParityChanged(object newValue)
        {
        }

        public void OnStopBitsChanged(object newValue)
        {
        }

        public void OnDataBitsChanged(object newValue)
        {
        }

        public void OnBaudRateChanged(object newValue)
        {
        }

        /// <summary>
        /// Returns an empty string when valid and the resource error text otherwise. The range is
        /// inclusive, so 0.5 and 10 pass while 0.4 or 10.5 fail. The value must be a boxed double
        /// or the cast throws.
        /// </summary>
        public string OnValidateSampleRate(object newValue)
        {
            double sampleRate = (double)newValue;
            if ((sampleRate < 0.5) || (sampleRate > 10))
            {
                return Resources.INVALID_SAMPLERATE;
            }
            return String.Empty;
        }

        public void OnSampleRateChanged(object newValue)
        {
            // The cast throws unless the new value is a boxed double.
            double sampleRate = (double)newValue;

            malNode.AddStatusInformation(Resources.INFO_ADAPT_GPS_SAMPLERATE);
        }

        /// <summary>
        /// Returns an empty string on every path. The outcome is reported through status
        /// information and, on success, the "comPort" parameter. Each port can cost up to two 2.5 s
        /// read timeouts, so scanning many openable ports can take a while.
        /// </summary>
        public string OnComAutoDetect(IMalNode[] nodes)
        {
            bool foundGPSDevice = false;

            //get specified serial port parameter
            int parity = Convert.ToInt32(malNode.GetParameter("serialParity"));
            Parity serialParity = GetSerialParity(parity);

            int stopBits = Convert.ToInt32(malNode.GetParameter("serialStopBits"));
            StopBits serialStopBits = GetSerialStopBits(stopBits);

            int dataBits = Convert.ToInt32(malNode.GetParameter("serialDataBits"));

            int baudRate = Convert.ToInt32(malNode.GetParameter("serialBaudRate"));
            // The stored baud value is an index, e.g. 3 becomes 9600. Parity and stop bits are
            // mapped the same way, while data bits are passed through unchanged.
            int serialBaudRate = GetSerialBaudRate(baudRate);

            //detect com ports
            string[] ports = GetPortsByBruteForce();
            //try to find GPS device at any of the ports and keep specified settings
            //since there is no time to regconize which port is the COM port  
            foreach (string port in ports)
            {
                // Lets the Windows Forms message loop process pending messages between ports,
                // since the whole scan runs on the calling thread.
                Application.DoEvents();
                string devicePort = port;

                SerialPort serialPort = new SerialPort(devicePort, serialBaudRate, serialParity, dataBits, serialStopBits);
                if (!serialPort.IsOpen)
                {
                    try
                    {
                        malNode.TraceInformation("Trying to open port " + serialPort.PortName);
                        // A port that cannot be opened, for example because it is in use, is
                        // logged and skipped.
                        serialPort.Open();
                    }
                    catch (Exception)
                    {
                        malNode.TraceInformation("Opening port " + serialPort.PortName + " failed");
                        continue;
                    }

                    //Sets the number of milliseconds before a time-out occurs when a read operation does not finish
                    serialPort.ReadTimeout = 2500;
                    
                    string line;
                    // ReadLine blocks until a newline arrives or the 2500 ms timeout expires. Only
                    // the second line is tested, so the first, possibly partial, line is
                    // discarded.
                    try
                    {
                        malNode.TraceInformation("Listening for NMEA messages at port " + serialPort.PortName);
                        line = serialPort.ReadLine();
                        //detection failes in many cases at first call, so try it twice 
                        line = serialPort.ReadLine();
                    }
                    catch (Exception)
                    {
                        malNode.TraceInformation("Timeout reading port " + serialPort.PortName);
                        serialPort.Close();
                        continue;
                    }

                    // A port counts as a GPS device when the second line contains "$GP" or "$PG"
                    // anywhere. The first such port ends the scan, and later ports are not tried.
                    if (line.Contains("$GP") || line.Contains("$PG"))
                    {
                        serialPort.Close();
                        //eg. COM1 ,remove "COM" get the ComNumber
                        devicePort = devicePort.Remove(0, 3);
                        uint commport;
                        // If the remainder is not a plain unsigned number, the scan ends without
                        // setting comPort, so the not-found message follows.
                        if (!uint.TryParse(devicePort, out commport))
                        {
                            break;
                        }
                        
                        malNode.AddStatusInformation(Resources.GPS_DEVICE_FOUND_AT + devicePort);
                        // The port is stored as its number alone, e.g. "COM12" yields 12.
                        malNode.SetParameter("comPort", commport);
                        foundGPSDevice = true;
                        break;
                    }
                    else
                    {
                        serialPort.Close();
                        continue;
                    }
                }

                
            }
            if (!foundGPSDevice)
            {
                malNode.AddStatusInformation(Resources.NO_GPS_DEVICE_FOUND);
            }

            return String.Empty;
        }

        /// <summary>
        /// Merges port names from two WMI classes: Win32_SerialPort by DeviceId, and
        /// MSSerial_PortName under root\WMI by PortName. It keeps the first occurrence of each name
        /// in query order.
        /// </summary>
        private string[] GetPortsByWmi()
        {
            ArrayList serialPorts = new ArrayList();
            ManagementObjectSearcher Searcher = new ManagementObjectSearcher("SELECT * FROM Win32_SerialPort");
            foreach (ManagementObject queryObj in Searcher.Get())
            {
                if (!serialPorts.Contains((string)queryObj["DeviceId"]))
                {
                    serialPorts.Add((string)queryObj["DeviceId"]);
                }
            }

            Searcher = new ManagementObjectSearcher("root\\WMI", "SELECT * FROM MSSerial_PortName");
            foreach (ManagementObject queryObj in Searcher.Get())
            {
                if (!serialPorts.Contains((string)queryObj["PortName"]))
                {
                    serialPorts.Add((string)queryObj["PortName"]);
                }
            }

            return serialPorts.ToArray(typeof(string)) as string[];
        }

        private string[] GetPortsByBruteForce()
        {
            malNode.TraceInformation("Start detecting available COM ports by bruteforce...");
            ArrayList serialPorts = new ArrayList();
            // Probes COM1 through COM254 in order. Only ports that open successfully here are
            // listed, so ports that are absent or held by another program are left out.
            for (int port = 1; port < 255; port++)
            {
                var serialPort = new SerialPort("COM" + port);

                if (serialPort.IsOpen)
                {
                    serialPorts.Add(serialPort.PortName);
                }
                else
                {
                    try
                    {
                        serialPort.Open();
                        serialPorts.Add(serialPort.PortName);
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // Runs whether Open succeeded or threw, so no probed port stays open
                        // before OnComAutoDetect reopens it with its own settings.
                        serialPort.Close();
                    }
                }
            }

            malNode.TraceInformation("Detecting available COM ports finished.");
            return serialPorts.ToArray(typeof(string)) as string[];
        }

        /// <summary>
        /// Reads the value data under HKLM\HARDWARE\DEVICEMAP\SERIALCOMM. If that key is missing,
        /// the result is an empty array.
        /// </summary>
        private string[] GetPortsAlternative()
        {
            //query from registry
            ArrayList serialPorts = new ArrayList();
            var key = Registry.LocalMachine;
            key = key.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM");
            if (key != null)
            {
                var subKeyValueNames = key.GetValueNames();
                foreach (var subKeyValueName in subKeyValueNames)
                {
                    var comPortValue = key.GetValue(subKeyValueName) as string;
                    if (!String.IsNullOrEmpty(comPortValue))
                    {
                        comPortValue = CleanString(comPortValue);
                        serialPorts.Add(comPortValue);
                    }
                }

                key.Close();
            }

            return serialPorts.ToArray(typeof(string)) as string[];
        }

        private string CleanString(string portName)
        {
            // Keeps only the characters C, O, M and digits wherever they occur, e.g. "COM3" stays
            // "COM3" while any other character is dropped.
            return Regex.Replace(portName, @"[^COM0-9]", "");
        }

        /// <summary>
        /// Maps a stored index to a baud rate: 0 to 7 give 1200, 2400, 4800, 9600, 19200, 38400,
        /// 57600 and 115200. Any other index falls back to 4800, the same as index 2.
        /// </summary>
        private static int GetSerialBaudRate(int baudRate)
        {
            int serialBaudRate;

            switch (baudRate)
            {
                case 0:
                    serialBaudRate = 1200;
                    break;
                case 1:
                    serialBaudRate = 2400;
                    break;
                case 2:
                    serialBaudRate = 4800;
                    break;
                case 3:
                    serialBaudRate = 9600;
                    break;
                case 4:
                    serialBaudRate = 19200;
                    break;
                case 5:
                    serialBaudRate = 38400;
                    break;
                case 6:
                    serialBaudRate = 57600;
                    break;
                case 7:
                    serialBaudRate = 115200;
                    break;

                default:
                    serialBaudRate = 4800;
                    break;
            }

            return serialBaudRate;
        }

        /// <summary>
        /// Indices 0, 1 and 2 give one, one and a half, and two stop bits. Any other index gives
        /// one.
        /// </summary>
        private static StopBits GetSerialStopBits(int stopBits)
        {
            StopBits serialStopBits;

            switch (stopBits)
            {
                case 0:
                    serialStopBits = StopBits.One;
                    break;
                case 1:
                    serialStopBits = StopBits.OnePointFive;
                    break;
                case 2:
                    serialStopBits = StopBits.Two;
                    break;
                default:
                    serialStopBits = StopBits.One;
                    break;
            }

            return serialStopBits;
        }

        /// <summary>
        /// Indices 0 to 4 give None, Odd, Even, Mark and Space. Any other index gives None.
        /// </summary>
        private static Parity GetSerialParity(int parity)
        {
            Parity serialParity;

            switch (parity)
            {
                case 0:
                    serialParity = Parity.None;
                    break;
                case 1:
                    serialParity = Parity.Odd;
                    break;
                case 2:
                    serialParity = Parity.Even;
                    break;
                case 3:
                    serialParity = Parity.Mark;
                    break;
                case 4:
                    serialParity = Parity.Space;
                    break;
                default:
                    serialParity = Parity.None;
                    break;
            }
            return serialParity;
        }
    }
}
