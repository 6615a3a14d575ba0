// Stand-in for FTDI's D2XX wrapper (FTD2XX_NET.FTDI): only the members HardwareCommunicatorClass calls.
// The devices come from the environment variable FTD2XX_DEVICES, "DESCRIPTION=PORT;DESCRIPTION=PORT"
// (e.g. "PROUSB=/dev/pts/4;ACOCDN=COM5"), read each time the devices are listed or opened; each entry
// is one device, reached through System.IO.Ports.SerialPort on its port. With no setting there is no device.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;

namespace FTD2XX_NET
{
    /// <summary>
    /// Here a device is only this Description plus a serial port; the library's device info node
    /// also carries flags, type, ID, location, serial number and handle.
    /// </summary>
    public class FTDI
    {
        public enum FT_STATUS
        {
            FT_OK,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_IO_ERROR
        }

        public class FT_DEVICE_INFO_NODE
        {
            public string Description;
        }

        private SerialPort port;

        private static List<KeyValuePair<string, string>> Devices()
        {
            List<KeyValuePair<string, string>> devices = new List<KeyValuePair<string, string>>();
            string setting = Environment.GetEnvironmentVariable("FTD2XX_DEVICES") ?? "";
            foreach (string entry in setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = entry.IndexOf('=');
                if (eq > 0)
                    devices.Add(new KeyValuePair<string, string>(entry.Substring(0, eq).Trim(), entry.Substring(eq + 1).Trim()));
            }
            return devices;
        }

        public bool IsOpen
        {
            get { return port != null && port.IsOpen; }
        }

        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            devcount = (uint)Devices().Count;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            List<KeyValuePair<string, string>> devices = Devices();
            for (int i = 0; i < devicelist.Length && i < devices.Count; i++)
                devicelist[i] = new FT_DEVICE_INFO_NODE { Description = devices[i].Key };
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenByDescription(string description)
        {
            foreach (KeyValuePair<string, string> device in Devices())
            {
                if (device.Key != description)
                    continue;
                try
                {
                    // The device is reached as a serial port opened at 9600 baud; the library
                    // opens the USB device itself through the D2XX driver.
                    port = new SerialPort(device.Value, 9600);
                    port.Open();
                    return FT_STATUS.FT_OK;
                }
                catch
                {
                    port = null;
                    return FT_STATUS.FT_DEVICE_NOT_OPENED;
                }
            }
            return FT_STATUS.FT_DEVICE_NOT_FOUND;
        }

        public FT_STATUS Close()
        {
            if (port != null)
                port.Close();
            port = null;
            return FT_STATUS.FT_OK;
        }

        // Runs one action on the open port; a closed port or a failing action is an error status.
        private FT_STATUS Do(Action action)
        {
            if (!IsOpen)
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            try
            {
                action();
                return FT_STATUS.FT_OK;
            }
            catch
            {
                return FT_STATUS.FT_IO_ERROR;
            }
        }

        public FT_STATUS SetBaudRate(uint baudrate)
        {
            return Do(() => port.BaudRate = (int)baudrate);
        }

        public FT_STATUS SetRTS(bool enable)
        {
            return Do(() => port.RtsEnable = enable);
        }

        // A reset of the link: whatever waits in either direction is dropped.
        public FT_STATUS ResetPort()
        {
            return Do(() => { port.DiscardInBuffer(); port.DiscardOutBuffer(); });
        }

        // Timeouts in milliseconds; 0 waits without end.
        public FT_STATUS SetTimeouts(uint readTimeout, uint writeTimeout)
        {
            return Do(() =>
            {
                port.ReadTimeout = readTimeout == 0 ? SerialPort.InfiniteTimeout : (int)readTimeout;
                port.WriteTimeout = writeTimeout == 0 ? SerialPort.InfiniteTimeout : (int)writeTimeout;
            });
        }

        public FT_STATUS GetRxBytesAvailable(ref uint rxQueue)
        {
            uint available = 0;
            FT_STATUS status = Do(() => available = (uint)port.BytesToRead);
            rxQueue = available;
            return status;
        }

        // Waits for numBytesToRead bytes until the read timeout; what arrived is counted in numBytesRead.
        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            uint read = 0;
            FT_STATUS status = Do(() =>
            {
                try
                {
                    while (read < numBytesToRead)
                        read += (uint)port.Read(dataBuffer, (int)read, (int)(numBytesToRead - read));
                }
                catch (TimeoutException)
                {
                }
            });
            numBytesRead = read;
            return status;
        }

        public FT_STATUS Read(out string dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            byte[] data = new byte[numBytesToRead];
            FT_STATUS status = Read(data, numBytesToRead, ref numBytesRead);
            dataBuffer = Encoding.ASCII.GetString(data, 0, (int)numBytesRead);
            return status;
        }

        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            FT_STATUS status = Do(() => port.Write(dataBuffer, 0, numBytesToWrite));
            // The count is all or nothing here; the library reports how many bytes the driver
            // actually wrote.
            numBytesWritten = status == FT_STATUS.FT_OK ? (uint)numBytesToWrite : 0;
            return status;
        }
    }
}
