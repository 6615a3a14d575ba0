/*
 * Detects and talks to USB transmitters through an FTDI handle and through libUSB, which covers
 * the eAD_ProUsbST device. A worker thread created in the constructor and started by CreateChecker
 * or InitializeDeviceCheckingProcess polls every 300 ms. It scans only while _checkDeviceOrder is
 * set by EnableDeviceChecking, and stores each result in findedDevices, which the Get...Status
 * properties and GetConnectedUsbDevices read. Send routes by the Transciver choice, while
 * GetRxBytesAvailable and ReadByteData route by the last detection result, so the two should agree
 * before reading. The FTDI handle is opened lazily by Send or InitializeDeviceSendingProcess, and
 * closed by FinalizeDeviceSendingProcess or Dispose.
 */
using FTD2XX_NET;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Threading;

namespace HardwareCommunicator
{
    public class HardwareCommunicatorClass : IDisposable
    {
        private bool disposed;
        public enum eSelvedexDev
        {
            eAD_CdnUsb = 0x0,
            eAD_ProUsb = 0x1,
            eAD_ProUsbST = 0x02,
            eAD_DirectUsb = 0x3
        }

        /// <summary>
        /// These values do not line up with eSelvedexDev (eCA_CdnUsb is 2, eAD_CdnUsb is 0), so do
        /// not cast one enum to the other.
        /// </summary>
        public enum eCheckerAnswer
        {
            eCA_NoDevice = 0x0,
            eCA_TooManyDevices = 0x1,
            eCA_CdnUsb = 0x2,
            eCA_ProUsb = 0x3,
            eCA_BothDevices = 0x4,
            eCA_ProUsbST = 0x5,
            eCA_DirectUsb = 0x6
        }

        public enum eTransmitterState
        {
            eTS_Closed = 0x0,
            eTS_Open = 0x1,
            eTS_HoldOpened = 0x2
        }

        /// <summary>
        /// Written by Enable/DisableDeviceChecking and read by the checker thread on every 300 ms
        /// pass; while false, findedDevices keeps its last value.
        /// </summary>
        public bool _checkDeviceOrder;
        /// <summary>
        /// Reused as the ref target of each FTDI GetRxBytesAvailable call and returned from it on
        /// success.
        /// </summary>
        private uint _numBytesAvailable;
        /// <summary>
        /// Shared by the polling thread, which enumerates devices through it, and by the send and
        /// read methods, which open and use it.
        /// </summary>
        private FTDI myFtdiDevice = new FTDI();
        private HardwareCommunicatorClass.eCheckerAnswer findedDevices;
        private HardwareCommunicatorClass.eSelvedexDev selectedTransmitter;
        public Thread deviceCheckerThread;
        public bool tunnelOpened;
        public bool isMultiGate;
        // Apartments WriteApartments empties on a panel: FromApto up to ToApto - 1.
        public int FromApto = 1;
        public int ToApto = 101;

        /// <summary>
        /// The thread is only created here and does not run until InitializeDeviceCheckingProcess
        /// is called.
        /// </summary>
        public HardwareCommunicatorClass()
        {
            this.deviceCheckerThread = new Thread(new ThreadStart(this.hwCheckerProcces));
        }

        ~HardwareCommunicatorClass()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The thread is aborted only on the explicit Dispose path; the finalizer path skips it and
        /// only closes the FTDI handle. The disposed flag makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.deviceCheckerThread.IsAlive)
                        this.deviceCheckerThread.Abort();
                }
                myFtdiDevice.Close();
                this.disposed = true;
            }
        }        



        public HardwareCommunicatorClass.eSelvedexDev Transciver
        {
            get
            {
                return this.selectedTransmitter;
            }
            set
            {
                this.selectedTransmitter = value;
            }
        }

        public HardwareCommunicatorClass.eCheckerAnswer GetConnectedUsbDevices
        {
            get
            {
                return this.findedDevices;
            }
            set
            {
                this.findedDevices = value;
            }
        }

        public bool GetCdnUsbStatus
        {
            get
            {
                // CDN counts as present both when found alone and when found alongside another
                // device, which is reported as eCA_BothDevices.
                return (this.findedDevices == HardwareCommunicatorClass.eCheckerAnswer.eCA_BothDevices || this.findedDevices == HardwareCommunicatorClass.eCheckerAnswer.eCA_CdnUsb);
            }
        }

        public bool GetProUsbStatus
        {
            get
            {
                return (this.findedDevices == HardwareCommunicatorClass.eCheckerAnswer.eCA_BothDevices || this.findedDevices == HardwareCommunicatorClass.eCheckerAnswer.eCA_ProUsb);
            }
        }

        public bool GetProUsbSTStatus
        {
            get
            {
                return (this.findedDevices == HardwareCommunicatorClass.eCheckerAnswer.eCA_ProUsbST);
            }
        }

        public bool GetDirectUsbSatus
        {
            get
            {
                return this.findedDevices == HardwareCommunicatorClass.eCheckerAnswer.eCA_DirectUsb;
            }
        }

        /// <summary>
        /// Each FTDI wrapper below turns FT_STATUS into a bool: true only for FT_OK.
        /// </summary>
        public bool SetBaudrate(uint baudrate)
        {
            if (this.myFtdiDevice.SetBaudRate(baudrate) != FTDI.FT_STATUS.FT_OK)
                return false;
            else
                return true;
        }

        public bool SetRTS(bool state)
        {
            if (this.myFtdiDevice.SetRTS(state) != FTDI.FT_STATUS.FT_OK)
                return false;
            else
                return true;
        }

        public bool ResetFTDI()
        {
            if (this.myFtdiDevice.ResetPort() != FTDI.FT_STATUS.FT_OK)
                return false;
            else
                return true;
        }

        public uint GetRxBytesAvailable()
        {
            // Routes on the last detection result, not on Transciver; when an ST device was
            // detected, the count comes from libUSB and the FTDI handle is not touched.
            if (this.GetConnectedUsbDevices == HardwareCommunicatorClass.eCheckerAnswer.eCA_ProUsbST)
                return libUSB.GetBytesAvailable();
            // On any FTDI error this reports zero bytes, so a failed query cannot be told apart
            // from an empty buffer.
            if (this.myFtdiDevice.GetRxBytesAvailable(ref this._numBytesAvailable) != FTDI.FT_STATUS.FT_OK)
                return 0;
            return this._numBytesAvailable;
        }

        /// <summary>
        /// Has no libUSB branch. On failure it returns the literal text "error" instead of data.
        /// </summary>
        public string ReadStringData(uint bytesToRead)
        {
            string result;
            uint num = 0;
            if (this.myFtdiDevice.Read(out result, bytesToRead, ref num) != FTDI.FT_STATUS.FT_OK)
            {
                return "error";
            }
            return result;
        }

        public byte[] ReadByteData(uint bytesToRead)
        {
            // The buffer is allocated before the ST check, so that branch ignores it and returns
            // whatever libUSB gives back.
            byte[] result = new byte[(int)bytesToRead];
            uint num = 0;
            if (this.GetConnectedUsbDevices == HardwareCommunicatorClass.eCheckerAnswer.eCA_ProUsbST)
            {
                // Convert.ToByte throws OverflowException when bytesToRead is above 255, so ST
                // reads are limited to 255 bytes per call.
                return libUSB.ReadDataByte(Convert.ToByte(bytesToRead));
            }
            // Sets the FTDI read timeout to 5000 ms and the write timeout to 0 before every FTDI
            // read.
            this.myFtdiDevice.SetTimeouts(5000, 0);
            if (this.myFtdiDevice.Read(result, bytesToRead, ref num) != FTDI.FT_STATUS.FT_OK)
            {
                // A failed read yields a one-byte array holding zero, not an empty array or an
                // exception.
                return new byte[1];
            }
            return result;
        }

        /// <summary>
        /// Writes to the FTDI handle as it is, without opening it, choosing a transmitter or
        /// pausing afterwards, so the handle must already be open, for example via
        /// InitializeDeviceSendingProcess.
        /// </summary>
        public void DirectSend(ref List<byte> listByte)
        {
            byte[] array = listByte.ToArray();
            uint num = 0;
            this.myFtdiDevice.Write(array, array.Length, ref num);
        }

        public void Send(ref List<byte> listByte)
        {
            byte[] array = listByte.ToArray();
            uint num = 0;
            // Stays "ACOCDN" when Transciver holds a value outside the four named members.
            string deviceDescription = "ACOCDN";
            try
            {
                switch (this.selectedTransmitter)
                {
                    case HardwareCommunicatorClass.eSelvedexDev.eAD_CdnUsb:
                        deviceDescription = "ACOCDN";
                        break;
                    case HardwareCommunicatorClass.eSelvedexDev.eAD_ProUsb:
                        deviceDescription = "PROUSB";
                        break;
                    case HardwareCommunicatorClass.eSelvedexDev.eAD_ProUsbST:
                        deviceDescription = "PROUSBST";
                        break;
                    case HardwareCommunicatorClass.eSelvedexDev.eAD_DirectUsb:
                        deviceDescription = "DIRECTUSB";
                        break;
                }
                // ST data goes through libUSB and returns before any FTDI open or write.
                if (this.selectedTransmitter == HardwareCommunicatorClass.eSelvedexDev.eAD_ProUsbST)
                {
                    libUSB.sendTroughCOM(array);
                    return;
                }
                // The device is opened and RTS is set only on the first send; later sends reuse
                // the open handle, even if Transciver has changed since then.
                if (!this.myFtdiDevice.IsOpen)
                {
                    this.myFtdiDevice.OpenByDescription(deviceDescription);
                    HardwareCommunicatorClass.eSelvedexDev transmitter = this.selectedTransmitter;
                    // RTS is raised for CdnUsb and lowered for ProUsb; DirectUsb leaves it as the
                    // driver set it. The baud rate is not set here.
                    if (transmitter != HardwareCommunicatorClass.eSelvedexDev.eAD_CdnUsb)
                    {
                        if (transmitter == HardwareCommunicatorClass.eSelvedexDev.eAD_ProUsb)
                        {
                            this.myFtdiDevice.SetRTS(false);
                        }
                    }
                    else
                    {
                        this.myFtdiDevice.SetRTS(true);
                    }
                }
                this.myFtdiDevice.Write(array, array.Length, ref num);
                // Each FTDI send blocks the caller for 50 ms after the write.
                Thread.Sleep(50);
            }
            catch
            {
            }
        }

        public void EnableDeviceChecking()
        {
            this._checkDeviceOrder = true;
        }

        public void DisableDeviceChecking()
        {
            this._checkDeviceOrder = false;
        }

        /// <summary>
        /// Returns an instance whose polling thread is already running; scanning still waits for
        /// EnableDeviceChecking.
        /// </summary>
        public static HardwareCommunicatorClass CreateChecker()
        {
            HardwareCommunicatorClass checkerInstance = new HardwareCommunicatorClass();
            checkerInstance.InitializeDeviceCheckingProcess();
            return checkerInstance;
        }

        public virtual void InitializeDeviceCheckingProcess()
        {
            // Thread.Start throws if it is called a second time on the same instance, including
            // after CreateChecker has already called it.
            this.deviceCheckerThread.Start();
        }

        public virtual void InitializeDeviceSendingProcess(string deviceType)
        {
            // If the handle is already open, for example from Send, neither the description nor
            // the 9600 baud setting is applied.
            if (!this.myFtdiDevice.IsOpen)
            {
                this.myFtdiDevice.OpenByDescription(deviceType);
                this.myFtdiDevice.SetBaudRate(9600);
            }
        }

        public virtual void FinalizeDeviceSendingProcess()
        {
            this.myFtdiDevice.Close();
        }

        /// <summary>
        /// The loop has no exit condition; Dispose(true) ends it by aborting the thread.
        /// </summary>
        private void hwCheckerProcces()
        {
            while (true)
            {
                if (this._checkDeviceOrder)
                {
                    this.findedDevices = this.checker(this.myFtdiDevice);
                }
                Thread.Sleep(300);
            }
        }

        /// <summary>
        /// Builds the answer from FTDI descriptions and then from the libUSB scan. A second ACOCDN
        /// or PROUSB entry returns eCA_TooManyDevices at once, while repeated DIRECTUSB entries
        /// just set the flag again. Example: the FTDI list holds ACOCDN and PROUSB, and libUSB
        /// finds nothing, which gives eCA_BothDevices. Any exception makes the result eCA_NoDevice.
        /// </summary>
        private HardwareCommunicatorClass.eCheckerAnswer checker(FTDI ftdiDevice)
        {
            uint findedDevicesCount = 0u;
            bool detectedCdn = false;
            bool detectedPro = false;
            bool detectedProST = false;
            bool detectedDir = false;
            HardwareCommunicatorClass.eCheckerAnswer result;
            try
            {
                ftdiDevice.GetNumberOfDevices(ref findedDevicesCount);
                // The array is sized from the count read just before, so it matches the device
                // list as it stood at that moment.
                FTDI.FT_DEVICE_INFO_NODE[] ftDevicesInfo = new FTDI.FT_DEVICE_INFO_NODE[findedDevicesCount];
                ftdiDevice.GetDeviceList(ftDevicesInfo);
                FTDI.FT_DEVICE_INFO_NODE[] array = ftDevicesInfo;
                for (int i = 0; i < array.Length; i++)
                {
                    FTDI.FT_DEVICE_INFO_NODE ftDeviceInfo = array[i];
                    if (ftDeviceInfo.Description == "ACOCDN")
                    {
                        if (detectedCdn)
                        {
                            result = HardwareCommunicatorClass.eCheckerAnswer.eCA_TooManyDevices;
                            return result;
                        }
                        detectedCdn = true;
                    }
                    else
                    {
                        if (ftDeviceInfo.Description == "PROUSB")
                        {
                            if (detectedPro)
                            {
                                result = HardwareCommunicatorClass.eCheckerAnswer.eCA_TooManyDevices;
                                return result;
                            }
                            detectedPro = true;
                        }
                        else if (ftDeviceInfo.Description == "DIRECTUSB")
                        {
                            detectedDir = true;
                        }
                    }
                }
                // Runs even after FTDI devices were found. More than one responding port ends the
                // scan with eCA_TooManyDevices at the check below.
                result = this.checker();
                // ST counts only when the FTDI list is empty. Example: the list holds ACOCDN and
                // libUSB finds one port, so result is eCA_ProUsbST but detectedProST stays false,
                // and the method returns eCA_CdnUsb.
                if (result == HardwareCommunicatorClass.eCheckerAnswer.eCA_ProUsbST && ftDevicesInfo.Length == 0)
                {
                    detectedProST = true;
                }
                if (result == HardwareCommunicatorClass.eCheckerAnswer.eCA_DirectUsb && ftDevicesInfo.Length == 0)
                {
                    detectedDir = true;
                }
                if (result == HardwareCommunicatorClass.eCheckerAnswer.eCA_TooManyDevices)
                {
                    return result;
                }
                // The order of these checks matters: CDN together with PRO wins first, then CDN
                // alone, then PRO alone, and the combinations that need every other flag to be
                // clear come last.
                if (detectedCdn && detectedPro)
                {
                    result = HardwareCommunicatorClass.eCheckerAnswer.eCA_BothDevices;
                    return result;
                }
                if (detectedCdn && !detectedProST)
                {
                    result = HardwareCommunicatorClass.eCheckerAnswer.eCA_CdnUsb;
                    return result;
                }
                if (detectedPro && !detectedProST)
                {
                    result = HardwareCommunicatorClass.eCheckerAnswer.eCA_ProUsb;
                    return result;
                }
                if (detectedProST && !detectedPro && !detectedCdn && !detectedDir)
                {
                    result = HardwareCommunicatorClass.eCheckerAnswer.eCA_ProUsbST;
                    return result;
                }
                if (detectedDir && !detectedPro && !detectedCdn && !detectedProST)
                {
                    result = HardwareCommunicatorClass.eCheckerAnswer.eCA_DirectUsb;
                    return result;
                }
                if (detectedProST)
                {
                    result = HardwareCommunicatorClass.eCheckerAnswer.eCA_BothDevices;
                    return result;
                }
                result = HardwareCommunicatorClass.eCheckerAnswer.eCA_NoDevice;
            }
            catch
            {
                result = HardwareCommunicatorClass.eCheckerAnswer.eCA_NoDevice;
            }
            return result;
        }

        /// <summary>
        /// Counts the ports named by libUSB.ComPortNames for which enableConnection returns true: 0
        /// gives eCA_NoDevice, 1 gives eCA_ProUsbST, and 2 or more gives eCA_TooManyDevices.
        /// </summary>
        private HardwareCommunicatorClass.eCheckerAnswer checker()
        {
            List<string> ports = libUSB.ComPortNames("0483", "A35C");
            int connectedDevCount = 0;
            foreach (string name in ports)
            {
                if (libUSB.enableConnection(name))
                {
                    connectedDevCount++;
                }
            }
            if (connectedDevCount > 1)
            {
                return HardwareCommunicatorClass.eCheckerAnswer.eCA_TooManyDevices;
            }
            if (connectedDevCount == 1)
            {
                return HardwareCommunicatorClass.eCheckerAnswer.eCA_ProUsbST;
            }
            return HardwareCommunicatorClass.eCheckerAnswer.eCA_NoDevice;
        }
    }
}
