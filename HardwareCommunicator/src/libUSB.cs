using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text.RegularExpressions;

namespace HardwareCommunicator
{
    /// <summary>
    /// The PROUSB ST programmer, which the system shows as a COM port (USB VID 0483, PID A35C).
    /// One port at a time carries the traffic; it stays open until disableConnection.
    /// </summary>
    public static class libUSB
    {
        private static SerialPort serialPort;

        /// <summary>
        /// The COM port names Windows has given to devices with this VID and PID (registry
        /// SYSTEM\CurrentControlSet\Enum, Device Parameters\PortName). Ports of unplugged devices
        /// stay listed there, so enableConnection tells which are present. Without a registry
        /// (Linux) the list is empty.
        /// </summary>
        public static List<string> ComPortNames(string VID, string PID)
        {
            List<string> comports = new List<string>();
            Regex rx = new Regex(string.Format("^VID_{0}.PID_{1}", VID, PID), RegexOptions.IgnoreCase);
            try
            {
                using (RegistryKey enumKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum"))
                {
                    foreach (string bus in enumKey.GetSubKeyNames())
                    {
                        using (RegistryKey busKey = enumKey.OpenSubKey(bus))
                        {
                            foreach (string device in busKey.GetSubKeyNames())
                            {
                                if (!rx.IsMatch(device))
                                    continue;
                                using (RegistryKey deviceKey = busKey.OpenSubKey(device))
                                {
                                    foreach (string instance in deviceKey.GetSubKeyNames())
                                    {
                                        using (RegistryKey parameters = deviceKey.OpenSubKey(instance + "\\Device Parameters"))
                                        {
                                            string portName = parameters == null ? null : parameters.GetValue("PortName") as string;
                                            if (!string.IsNullOrEmpty(portName))
                                                comports.Add(portName);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // No registry on this system (or no access to it): no port is known.
            }
            return comports;
        }

        /// <summary>
        /// True when a programmer answers on the port: it is the open one, or it opens. The first
        /// port that opens carries the traffic; another one is only tried and closed again, so that
        /// the checker counts it.
        /// </summary>
        public static bool enableConnection(string port)
        {
            if (serialPort != null && serialPort.IsOpen && serialPort.PortName == port)
                return true;
            try
            {
                SerialPort serial = new SerialPort(port, 9600);
                serial.ReadTimeout = 500;
                serial.WriteTimeout = 500;
                serial.Open();
                if (serialPort != null && serialPort.IsOpen)
                    serial.Close();
                else
                    serialPort = serial;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Closes the open port when it is the one named, or any open port when the name is empty.
        /// </summary>
        public static void disableConnection(string port)
        {
            if (serialPort != null && (port == "" || serialPort.PortName == port))
            {
                serialPort.Close();
                serialPort = null;
            }
        }

        public static void sendTroughCOM(byte[] data)
        {
            if (serialPort != null && serialPort.IsOpen)
                serialPort.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Bytes waiting on the open port, at most 255 (the rest waits for the next read); 0 when
        /// no port is open.
        /// </summary>
        public static byte GetBytesAvailable()
        {
            if (serialPort == null || !serialPort.IsOpen)
                return 0;
            return (byte)Math.Min(serialPort.BytesToRead, 255);
        }

        /// <summary>
        /// Reads count bytes, waiting up to 500 ms for those not yet there; bytes that do not
        /// arrive stay 0.
        /// </summary>
        public static byte[] ReadDataByte(byte count)
        {
            byte[] data = new byte[count];
            int read = 0;
            try
            {
                while (read < count)
                    read += serialPort.Read(data, read, count - read);
            }
            catch (Exception)
            {
            }
            return data;
        }
    }
}
