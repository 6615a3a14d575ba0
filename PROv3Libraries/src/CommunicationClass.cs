/*
 * Builds, sends and receives the byte frames used to find, examine, unlock and program ProV3
 * devices over a HardwareCommunicatorClass link, with some ProUsbST replies read straight from
 * libUSB. Most requests are built in senderList with Initialize and the Load methods; Send then
 * adds the length byte and XOR checksum, sends the frame directly or wrapped in a tunnel frame,
 * and may send a MultiGate frame before it. ReadCompleteFrame collects a reply, checks its
 * checksum and returns the order byte followed by the payload, so callers test recv[0] for the
 * order and, after writes, recv[1] for 0x55. The polling loops share the static semafor and
 * timeOut flags, which System.Timers timers change when a wait runs out, so one exchange has to
 * finish before the next starts. The higher-level methods chain these steps for device search,
 * parameter reads and writes, apartment flash blocks, ring upload and name list transfer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;

using HardwareCommunicator;
using PROv3Manager;
using PROv3Libraries;
using System.Windows;
using Timer = System.Timers.Timer;

namespace PROv3Libraries {
    /// <summary>
    /// Every method reuses the single senderList, and each Initialize wipes whatever an earlier
    /// call left there, so one instance cannot build two frames at the same time.
    /// </summary>
    public class CommunicationClass : IDisposable {
        public static bool deLanguage = false;
        /// <summary>
        /// Set only by OnTimedEvent when any wait timer fires. ReadCard and the general
        /// ExamineProV3Device clear it before they wait and stop as soon as it turns true.
        /// </summary>
        private static bool timeOut = false;
        // Zmienna blokująca obsługę usb kiedy wykryty został sygnał
        private static bool semafor = true;
        private bool disposed = false;
        /// <summary>
        /// Percent of ring lines sent. SendRing writes lineNumber*100/numberOfLines here and sets
        /// it back to 0 when the upload ends.
        /// </summary>
        private short _currentProgress;
        /// <summary>
        /// The frame being built. Initialize puts in the 0xAD start byte and the order, the Load
        /// methods append the payload, and Send inserts the length at index 1 and appends the
        /// checksum, so after Send this list holds the finished frame.
        /// </summary>
        private List<byte> senderList = new List<byte>();
        /// <summary>
        /// Outer frame for SendTroughTunnel, OpenTunnel and CloseTunnel. It is rebuilt on each call
        /// and never touches senderList.
        /// </summary>
        private List<byte> tunnelList = new List<byte>();
        /// <summary>
        /// Results returned by the Examine, Unlock and TimerExamine methods. blocked mostly stands
        /// for an empty reply or order 0x54; error stands for a failed unlock, a MAC mismatch or a
        /// caught exception; unblocked comes only from a successful unlock.
        /// </summary>
        public enum eCommExaminationStatus { eCommES_blocked, eCommES_unblocked, eCommES_error, eCommES_ok };
        /// <summary>
        /// Order codes, sent as the byte after the length in every frame: index 2 once the frame is
        /// built, index 0 of what ReadCompleteFrame returns. Several replies carry the same order
        /// byte as their request: 0x23, 0x24, 0x34, 0x35 and 0x37.
        /// </summary>
        public enum eCommOrder {
            CommOrder_NOP = 0x00,

            CommOrder_MACinit = 0x04,
            CommOrder_MACstartTransmission = 0x05,
            CommOrder_UART_HighSpeed = 0x06,
            CommOrder_Multigate_Activated = 0x07,
            
            CommOrder_LockDevice = 0x13,
            CommOrder_BootloaderConfig = 0x14,
            CommOrder_BootloaderLoad = 0x15,

            // Ten fragment jest wspóny dla wszystkich urządzeń
            // Wysyłaj rozkaz żądania parametrów urządzenia
            CommOrder_RequestParams = 0x20,
            // Odbierz rozkaz przesyłania parametrów urządzenia
            CommOrder_AnswerParams = 0x21,
            // Wyślij rozkaz zapisania parametrów urządzenia
            CommOrder_SaveParams = 0x22,
            // Czytaj numer karty zbliżeniowej i wyślij w odpowiedzi
            CommOrder_AnswerCardNumber = 0x23,
            CommOrder_RequestMACs = 0x24,
            CommOrder_UnlockDevice = 0x25,
            // Ten fragment dotyczy konkretnie panelu ProV3
            CommOrder_SaveBellActivate = 0x30,
            CommOrder_SaveBell = 0x31,
            CommOrder_SaveFlashActivate = 0x32,
            CommOrder_SaveFlash = 0x33,
            CommOrder_ReadFlash = 0x34,
            CommOrder_SaveFlashSectionActivate = 0x35,
            CommOrder_SaveFlashSection = 0x36,
            CommOrder_ReadFlashSection = 0x37,

            // Te dostępne są tylko w ProUSB
            // Szukaj wszystkie urządzenia
            CommOrder_SearchAllDevices = 0x50,

            /// <summary>
            /// These are the orders that OpenTunnel, SendTroughTunnel and CloseTunnel put into
            /// their frames.
            /// </summary>
            CommOrder_RunTunnelMode = 0x52,
            CommOrder_SendOrderThroughTunnel = 0x53,
            CommOrder_StopTunnelMode = 0x54,
            CommOrder_DirectReadParams = 0x55,

            CommOrder_CheckPresence = 0x70,
            CommOrder_Call = 0x71,
            CommOrder_Reset = 0x99,
            
            };

        /// <summary>
        /// Finalizer path of the dispose pattern. With disposing false it only marks the instance
        /// as disposed.
        /// </summary>
        ~CommunicationClass()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only guards against a second call and sets the flag. No field holds a port, timer or
        /// unmanaged handle, so nothing else is released here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
        }

        /// <summary>
        /// Ring upload progress in percent: 0 to 99 while SendRing runs, and 0 again once it
        /// finishes.
        /// </summary>
        public short GetSendingProgress
        {
            get
            {
                return _currentProgress;
            }
        }

        /// <summary>
        /// Starts a new frame in senderList and throws away any earlier one. Only the start byte
        /// 0xAD and the order are added here; Send or GenerateByteFrame adds the length and
        /// checksum later.
        /// </summary>
        public void Initialize(eCommOrder order)
        {
            senderList.Clear();
            senderList.Add(0xAD);
            senderList.Add(Convert.ToByte(order));
        }
        /// <summary>
        /// The parameter shadows the field of the same name, so this overload clears and starts the
        /// list that is passed in (tunnelList in this class) and leaves senderList as it is. The
        /// tunnel methods rely on this to wrap an already finished senderList.
        /// </summary>
        public void Initialize(eCommOrder order, List<byte> senderList)
        {
            senderList.Clear();
            senderList.Add(0xAD);
            senderList.Add(Convert.ToByte(order));
            
        }

        /// <summary>
        /// The flag is static, so setting it here changes it for every instance.
        /// </summary>
        public void SetDeLanguage(bool changeToDe)
        {
            deLanguage = changeToDe;
        }

        public void LoadByte(byte data)
        {
            senderList.Add(data);

        }
        /// <summary>
        /// Appends the first length bytes of array; length must not be larger than the array.
        /// SendRing passes 16 from a 25-byte buffer, so the rest of that buffer is never sent.
        /// </summary>
        public void LoadArray(ref byte[] array, byte length)
        {
            for (byte i = 0; i < length; i++)
            {
                senderList.Add(array[i]);

            }
        }
        public void LoadList(List<byte> list)
        {
            foreach (byte element in list)
            {
                senderList.Add(element);
            }
        }

        /// <summary>
        /// XOR of elements bytes starting at startIndex, the same checksum Send puts on its frames.
        /// Example: 01, 02, 04 and 08 give 0x0F. The ProUsb search uses it to check bytes 5 to 8 of
        /// a raw MAC answer against byte 9.
        /// </summary>
        private byte byCalcChecksum(byte[] sourceArray, byte startIndex, byte elements)
        {
            byte checksum = 0;

            for (byte i = 0; i < elements; i++)
            {
                checksum ^= sourceArray[startIndex + i];
            }
            return checksum;
        }
        /// <summary>
        /// Builds the frame in senderList in place and sends it. The length byte counts every byte
        /// after it (order, payload and checksum), and the checksum is the XOR of the order and
        /// payload bytes. Example: RequestParams for MAC 11 22 33 44, frame 0, starts as AD 20 11
        /// 22 33 44 00, gets length 07 and checksum 0x64, and goes out as AD 07 20 11 22 33 44 00
        /// 64. senderList keeps the finished frame, so every request must start with a new
        /// Initialize.
        /// </summary>
        public void Send(ref HardwareCommunicatorClass hardware)
        {
            // On a MultiGate link, a separate MultiGate_Activated frame goes out first and the
            // request follows it.
            if (hardware.isMultiGate == true)
            {
                // The pending request is copied out here because Initialize, just below, clears
                // senderList to build the prefix frame.
                byte[] temp = new byte[senderList.Count];
                senderList.CopyTo(temp);
                Initialize(eCommOrder.CommOrder_Multigate_Activated);
                byte crc = 0;

                // The same framing as below, applied to the two-byte prefix: AD 07 becomes AD 02
                // 07 07.
                senderList.Insert(1, Convert.ToByte(senderList.Count()));
                for (byte i = 2; i < Convert.ToByte(senderList.Count()); i++) 
                {
                    crc ^= senderList.ElementAt(i);
                }
                senderList.Add(crc);
                
                // The prefix takes the same route as an ordinary order: through the tunnel on
                // ProUsbST and directly on every other link.
                if (hardware.GetConnectedUsbDevices != HardwareCommunicatorClass.eCheckerAnswer.eCA_ProUsbST)
                {
                    hardware.Send(ref senderList);
                }
                else
                {
                    SendTroughTunnel(ref hardware);
                }

                // 50 ms gap between the prefix and the request.
                Thread.Sleep(50);
                
                // Puts the unframed request back, so the code below frames it as though no prefix
                // had been sent.
                senderList = temp.Cast<byte>().ToList();




            }

            byte checksum = 0;
            
            // Convert.ToByte throws OverflowException above 255, and the loop converts the count
            // after the insert. The list must therefore hold at most 254 bytes before the length
            // goes in. The largest frames here, the 128-byte name blocks, come to 132.
            senderList.Insert(1, Convert.ToByte(senderList.Count()));
            // Starts at index 2 to skip 0xAD and the length byte.
            for (byte i = 2; i < Convert.ToByte(senderList.Count()); i++)
            {
                checksum ^= senderList.ElementAt(i);
            }
            senderList.Add(checksum);

            // With a ProUsbST, only SearchAllDevices (0x50), UART_HighSpeed (0x06) and
            // DirectReadParams (0x55) go to the USB module itself. Every other order is wrapped in
            // a SendOrderThroughTunnel frame.
            if (hardware.GetConnectedUsbDevices == HardwareCommunicatorClass.eCheckerAnswer.eCA_ProUsbST)
            {
                if ((senderList.ElementAt(2) == 0x50) ||
                    (senderList.ElementAt(2) == 0x06) ||
                    (senderList.ElementAt(2) == 0x55))
                {
                    hardware.Send(ref senderList);
                }
                else
                {

                    SendTroughTunnel(ref hardware);

                }
            }
            else
            {
                hardware.Send(ref senderList);
                // A 50 ms pause follows on every transceiver except the ProUsbST.
                if (hardware.Transciver != HardwareCommunicatorClass.eSelvedexDev.eAD_ProUsbST)
                {
                    Thread.Sleep(50);
                }
                // On ProUsb, as many received bytes as the frame holds are read and dropped here,
                // before the caller reads its reply.
                if (hardware.Transciver == HardwareCommunicatorClass.eSelvedexDev.eAD_ProUsb)
                {
                    hardware.ReadByteData(Convert.ToUInt32(senderList.Count()));
                }
            }


        }

        /// <summary>
        /// Adds the length byte and XOR checksum to the list it is given, exactly as Send does, and
        /// returns that same list rather than a copy. Example: AD 52 becomes AD 02 52 52.
        /// </summary>
        public List<byte> GenerateByteFrame(List<byte> senderList)
        {
            byte checksum = 0;

            senderList.Insert(1, Convert.ToByte(senderList.Count()));
            for (byte i = 2; i < Convert.ToByte(senderList.Count()); i++)
            {
                checksum ^= senderList.ElementAt(i);
            }
            senderList.Add(checksum);

            return senderList;
        }

        /// <summary>
        /// Wysyła wiadomość po tunelu, a nie bezpośrednio do urządzenia. Nie musi wiedzieć który jest aktualnie ustawiony.
        /// </summary>
        /// <param name="hardware"></param>
        public void SendTroughTunnel(ref HardwareCommunicatorClass hardware)
        {
            // The outer frame is AD, its length, 0x53, then the whole inner frame with its own
            // length and checksum, then an outer checksum. Example: a 9-byte inner frame makes 11
            // bytes before framing, so the outer length byte is 0x0B. Send frames senderList
            // before it calls here, while ResetDevices passes its raw four bytes as the inner
            // part.
            Initialize(eCommOrder.CommOrder_SendOrderThroughTunnel, tunnelList);
            tunnelList.AddRange(senderList);
            tunnelList = GenerateByteFrame(tunnelList);
            hardware.Send(ref tunnelList);
        }
        /// <summary>
        /// Sends AD 02 52 52. hardware.tunnelOpened is not changed here; UnlockProV3Device sets it
        /// after its own call.
        /// </summary>
        public void OpenTunnel(ref HardwareCommunicatorClass hardware)
        {
            Initialize(eCommOrder.CommOrder_RunTunnelMode, tunnelList);
            tunnelList = GenerateByteFrame(tunnelList);
            hardware.Send(ref tunnelList);
        }
        /// <summary>
        /// Sends AD 02 54 54. The tunnelOpened flag on hardware is left for the callers to set.
        /// </summary>
        public void CloseTunnel(ref HardwareCommunicatorClass hardware)
        {
            Initialize(eCommOrder.CommOrder_StopTunnelMode, tunnelList);
            tunnelList = GenerateByteFrame(tunnelList);
            hardware.Send(ref tunnelList);
        }

        /// <summary>
        /// Handler for every wait timer in the class. Clearing semafor ends the polling loops, and
        /// timeOut lets ReadCard and the general ExamineProV3Device see that a wait ran out.
        /// </summary>
        private static void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            semafor = false;
            timeOut = true;
        }
        /// <summary>
        /// Polls the link until a whole frame has arrived or 5 s pass, checks the frame, and
        /// returns the order byte and payload without 0xAD, the length and the checksum. Any
        /// failure returns an empty array, never null. Example: AD arriving first and 03 22 55 77
        /// later are joined; length 3 needs 5 bytes in all, 0x22 ^ 0x55 = 0x77 matches, and 22 55
        /// is returned, the acknowledgement shape the write methods test.
        /// </summary>
        public byte[] ReadCompleteFrame(ref HardwareCommunicatorClass hardware)
        {
            ushort frameLength = 0;
            byte[] dataRead;
            uint numDataAvailable = 0;
            byte checksum = 0;

            // Setting semafor to true here also clears a timeout left over from an earlier wait.
            semafor = true;
            // AutoReset timer: it fires every 5 s until it is stopped below.
            Timer timer = new Timer(5000);
            timer.Elapsed += OnTimedEvent;
            timer.Enabled = true;

            // Replaced by the first read. Only its first dataReadCounter bytes are ever treated as
            // received.
            byte[] dataAllRead = new byte[50];
            UInt32 dataReadCounter = 0;
            // Poniższa pętla jest prowizoryczną implementacją mechanizmu odbierającego i składającego ramkę danych
            while (true)
            {

                // Busy poll with no sleep: each pass asks how many bytes are waiting.
                numDataAvailable = hardware.GetRxBytesAvailable();
                dataRead = new byte[numDataAvailable];
                
                //Jeżeli nie wykryto ramki to odbierz data i uporządkuj
                if ((dataReadCounter == 0) && (numDataAvailable >= 2))
                {
                    dataAllRead = hardware.ReadByteData(numDataAvailable);
                    dataReadCounter = numDataAvailable;

                    // A first chunk of two or more bytes is kept only if it starts with 0xAD.
                    // Otherwise the counter drops back to 0 and the chunk is thrown away, so stray
                    // bytes in front of a frame are skipped one chunk at a time.
                    if (dataAllRead[0] == 0xAD)
                    {
                        frameLength = dataAllRead[1];
                    }
                    else
                        dataReadCounter = 0;
                    
                    
                }
                else if (numDataAvailable > 0)
                {
                    // A later chunk is appended after the bytes already collected.
                    dataAllRead = dataAllRead.Take((int)dataReadCounter).Concat(hardware.ReadByteData(numDataAvailable)).ToArray();
                    dataReadCounter += numDataAvailable;
                    // The length is taken once the first two bytes are in, whichever piece brought them.
                    if ((frameLength == 0) && (dataReadCounter >= 2))
                        frameLength = dataAllRead[1];
                }
                // With too few bytes, polling goes on until a timer fires. After a timeout the
                // collected bytes are discarded, so an empty array comes back. With nothing
                // received yet, frameLength is 0 and the test 0 < 2 keeps the loop waiting.
                if (dataReadCounter < (frameLength + 2))
                {
                    if (semafor == true)
                    {
                        continue;
                    }
                    dataReadCounter = 0;
                }
                break;
                
            }

            
            // Bytes read past the end of the frame stay in dataRead but the checks below ignore
            // them, so they are lost to the next read.
            dataRead = new byte[dataReadCounter];
            Array.Copy(dataAllRead, dataRead, dataReadCounter);
            // semafor is reset for the next wait. A caller's own timer can only be noticed
            // afterwards through timeOut.
            semafor = true;
            timer.Enabled = false;
            timer.Stop();
            if ((dataRead.Length != 0) && (dataRead[0] == 0xAD))
            {
                frameLength = dataRead[1];
                // A declared length longer than the bytes received gives an empty result.
                if ((frameLength + 2) > dataRead.Length)
                {
                    return new byte[0];
                }
                // The checksum covers indices 2 to frameLength, that is the order and payload, and
                // is compared with the last byte at frameLength + 1.
                for (byte i = 0; i < (frameLength - 1); i++)
                {
                    checksum ^= dataRead[i + 2];
                }
                if (checksum == dataRead[frameLength + 1])
                {
                    // Skips 0xAD and the length and drops the checksum, leaving frameLength - 1
                    // bytes with the order byte first.
                    return (dataRead.Skip(2).Take(frameLength - 1).ToArray());
                }
                return new byte[0];
            }
            return new byte[0];

        }

        /// <summary>
        /// Sends the raw bytes D5 55 7F 7F, not an AD frame, after a 100 ms pause. The ProUsb
        /// search sends the same four bytes before MACinit.
        /// </summary>
        public void ResetDevices(ref HardwareCommunicatorClass sender)
        {

            Thread.Sleep(100);
            senderList.Clear();
            senderList.Add(0xd5);
            senderList.Add(0x55);
            senderList.Add(0x7f);
            senderList.Add(0x7f);


            // On a ProUsbST the four bytes become the inner part of a tunnel frame; other links
            // get them unchanged.
            if (sender.GetProUsbSTStatus == true)
            {
                //Powinien działać niezależnie czy tunel otwarty czy zamknięty.
                this.SendTroughTunnel(ref sender);
            }
            else
            {
                sender.Send(ref senderList);
            }


        }

        /// <summary>
        /// Zwraca wersję firmware Modułu USB jako string w formacie (v.x.y.z)
        /// </summary>
        public string GetProUsbSTFirmwareVersion(ref HardwareCommunicatorClass sender)
        {
            // The result stays empty when no matching reply comes within 500 ms. Send passes
            // DirectReadParams (0x55) straight to the USB module, and the reply is read with
            // libUSB rather than ReadCompleteFrame.
            string temp = "";
            senderList.Clear();
            this.Initialize(eCommOrder.CommOrder_DirectReadParams);
            this.Send(ref sender);
            semafor = true;
            // 500 ms timer; OnTimedEvent clears semafor to end the loop below.
            Timer timer = new Timer(500);
            timer.Elapsed += OnTimedEvent;
            timer.Enabled = true;
            while (true)
            {
                // Each pass reads whatever is waiting. The reply is only recognised when all 8
                // bytes arrive in one read with 0x55 at index 2; bytes read on other passes are
                // dropped.
                byte dataAvailable = libUSB.GetBytesAvailable();
                byte[] data = libUSB.ReadDataByte(dataAvailable);

                if ((dataAvailable > 0) && (dataAvailable == 8) && (data[2] == 0x55))
                {
                    // Bytes 4, 5 and 6 become the text; for example 1, 2 and 3 give " (v.1.2.3)"
                    // with a leading space.
                    temp = " (v." + data[4] + "." + data[5] + "." + data[6] + ")";
                    break;
                }
                else if (semafor == false)
                {
                    break;
                }
            }
            // semafor goes back to true for the next wait.
            semafor = true;
            timer.Enabled = false;
            timer.Stop();
            return temp;
        }

        /// <summary>
        /// The search depends on checker.GetConnectedUsbDevices. CdnUsb makes the Direct search for a
        /// single device, ProUsb the Mac scan at 1200 baud, and ProUsbST asks the USB module. Any other answer returns an
        /// empty list. The ProUsbST branch returns null when the module does not finish within 5 s,
        /// so callers must handle null as well as an empty list.
        /// </summary>
        public List<ProV3DeviceClass> GetConnectedProV3Devices(ref HardwareCommunicatorClass sender, ref HardwareCommunicatorClass checker)
        {
            // Returned empty when the checker reports none of the three adapters handled below.
            List<ProV3DeviceClass> devices = new List<ProV3DeviceClass>();

            if (checker.GetConnectedUsbDevices == HardwareCommunicatorClass.eCheckerAnswer.eCA_CdnUsb)
            {
                byte[] recv;
                ProV3DeviceClass ProV3Device = new ProV3DeviceClass();

                // Direct search: one RequestMACs frame and one reply. A reply whose first byte is
                // 0x24 carries the device data after that byte, and DevAnalyse fills the device
                // from it.
                Initialize(eCommOrder.CommOrder_RequestMACs);
                Send(ref sender);

                recv = ReadCompleteFrame(ref sender);


                if ((recv.Length != 0) && (recv[0] == 0x24))
                {
                    byte[] recvPayload = recv.Skip(1).ToArray();
                    ProV3Device.DevAnalyse(ref recvPayload);
                }

                devices.Clear();
                foreach (ProV3DeviceClass.eDevType E in (ProV3DeviceClass.eDevType[])Enum.GetValues
                    (typeof(ProV3DeviceClass.eDevType)))
                {
                    // Enum.GetValues limits this to defined eDevType values, and eDT_NotDeclared is
                    // excluded, so at most one device is returned.
                    if ((ProV3Device.DevType == E) && (ProV3Device.DevType != ProV3DeviceClass.eDevType.eDT_NotDeclared))
                    {
                        devices.Add(ProV3Device);
                        break;
                    }
                }
            }
            else if (checker.GetConnectedUsbDevices == HardwareCommunicatorClass.eCheckerAnswer.eCA_ProUsb)
            {
                // ProUsb search with raw frames built by hand: AD 02 07 07 is the framed
                // MultiGate_Activated order and D5 55 7F 7F is the ResetDevices sequence. A framed
                // MACinit follows them.
                byte[] dataRx = new byte[20];
                senderList.Clear();
                LoadByte(0xAD);
                LoadByte(0x02);
                LoadByte(0x07);
                LoadByte(0x07);
                sender.Send(ref senderList);
                Thread.Sleep(20);
                senderList.Clear();
                LoadByte(0xD5);
                LoadByte(0x55);
                LoadByte(0x7F);
                LoadByte(0x7F);
                sender.Send(ref senderList);
                Thread.Sleep(100);
                Initialize(eCommOrder.CommOrder_MACinit);
                Send(ref sender);


                // MAC collection runs at 1200 baud. AD 02 05 05 is the framed MACstartTransmission
                // order, sent again on every pass.
                sender.SetBaudrate(1200);
                senderList.Clear();
                LoadByte(0xAD);
                LoadByte(0x02);
                LoadByte(0x05);
                LoadByte(0x05);
                byte dataAvailable;
                // Each pass reads what arrived and keeps a 10-byte answer whose byte 9 is the XOR
                // of bytes 5 to 8. It then sends the start order again, raises RTS for 25 ms and
                // waits 150 ms. The loop ends when a pass leaves five bytes or fewer waiting, so
                // the first quiet period ends the scan.
                do
                {
                    dataAvailable = Convert.ToByte(sender.GetRxBytesAvailable());
                    if (dataAvailable > 0)
                    {
                        dataRx = sender.ReadByteData(Convert.ToUInt32(dataAvailable));
                        if ((dataAvailable == 10) && (dataRx[9] == byCalcChecksum(dataRx, 5, 4)))
                        {
                            // BitConverter reads bytes 5 to 8 in machine byte order, little-endian
                            // on x86, so 78 56 34 12 gives MAC 0x12345678.
                            UInt32 MAC = BitConverter.ToUInt32(dataRx, 5);
                            devices.Add(new ProV3DeviceClass() { MAC = MAC });
                        }
                    }
                    sender.Send(ref senderList);
                    sender.SetRTS(true);
                    Thread.Sleep(25);
                    sender.SetRTS(false);
                    Thread.Sleep(150);
                } while ((sender.GetRxBytesAvailable()) > 5);

                // Leftover bytes are read and dropped. After a 2 s pause the port goes back to
                // 9600 baud for the per-device reads.
                dataAvailable = Convert.ToByte(sender.GetRxBytesAvailable());
                dataRx = sender.ReadByteData(Convert.ToUInt32(dataAvailable));
                Thread.Sleep(2000);

                sender.SetBaudrate(9600);
                // Each MAC is examined with the general overload, which fills in DevType and
                // SoftVer. Its status is not checked here, so a device that does not answer stays
                // in the list with only the MAC from the scan.
                for (int i = 0; i < devices.Count; i++)
                {
                    ProV3DeviceClass tempDevice = devices[i];
                    ExamineProV3Device(ref sender, ref tempDevice);
                    devices[i] = tempDevice;
                }
            }
            else if (checker.GetConnectedUsbDevices == HardwareCommunicatorClass.eCheckerAnswer.eCA_ProUsbST)
            {
                // sender itself is marked as a ProUsbST, so Send routes frames by that adapter's
                // rules while the search runs.
                sender.GetConnectedUsbDevices = HardwareCommunicatorClass.eCheckerAnswer.eCA_ProUsbST;
                // The tunnel is opened before MultiGate_Activated, which Send then routes through
                // it. tunnelOpened stays false.
                if (sender.tunnelOpened == false)
                {
                    OpenTunnel(ref sender);
                    Thread.Sleep(100);
                }
                Initialize(eCommOrder.CommOrder_Multigate_Activated);
                Send(ref sender);

                // The tunnel is closed so that SearchAllDevices (0x50) reaches the USB module
                // directly.
                CloseTunnel(ref sender);
                sender.tunnelOpened = false;
                Thread.Sleep(20);
                Initialize(eCommOrder.CommOrder_SearchAllDevices);
                Send(ref sender);

                bool TimeOut = false;

                // Up to 5 s for the module to report devices; the answers are read with libUSB.
                semafor = true;
                Timer timer1 = new Timer(5000);
                timer1.Elapsed += OnTimedEvent;
                timer1.Enabled = true;

                while (true)
                {
                    // Answers are told apart by read size. 4 bytes are one MAC in machine byte
                    // order; 6 bytes with 0x51 at index 2 end the list; 5 bytes with 0x53 at index
                    // 2 close the tunnel and return the devices found so far without examining
                    // them. Anything else, including an answer split or merged across reads, is
                    // dropped.
                    byte dataAvailable = libUSB.GetBytesAvailable();
                    byte[] data = libUSB.ReadDataByte(dataAvailable);

                    if (dataAvailable > 0)
                    {
                        
                        if (dataAvailable == 4)
                        {
                            UInt32 MAC = BitConverter.ToUInt32(data, 0);
                            devices.Add(new ProV3DeviceClass() { MAC = MAC });
                            
                        }
                        else if ((dataAvailable == 6) && (data[2] == 0x51))
                        {
                            break;
                        }
                        else if ((dataAvailable == 5) && (data[2] == 0x53))
                        {
                            //Stop Tunnel
                            CloseTunnel(ref sender);
                            timer1.Stop();
                            return devices;
                        }
                    }
                    // When a timer fires, the method returns null instead of a list.
                    if (semafor == false)
                    {
                        TimeOut = true;
                        break;
                    }
                    
                }
                semafor = true;
                timer1.Enabled = false;
                timer1.Stop();
                if (TimeOut == true)
                {
                    return null;
                }
                // Once the list is complete, the tunnel is opened again for the per-device
                // parameter reads.
                Thread.Sleep(100);

                if (sender.tunnelOpened == false)
                {
                    OpenTunnel(ref sender);
                    Thread.Sleep(100);
                }

                // A blocked result (a reply with order 0x54) reopens the tunnel before the next
                // device while the flag is false.
                for (int i = 0; i < devices.Count; i++)
                {
                    ProV3DeviceClass tempDevice = devices[i];
                    if ((ExamineProV3Device(ref sender, ref tempDevice) == eCommExaminationStatus.eCommES_blocked) && (sender.tunnelOpened == false))
                    {
                        OpenTunnel(ref sender);
                        Thread.Sleep(100);
                    }
                    devices[i] = tempDevice;
                }

                // The flag is still false, since nothing in this branch sets it, so the tunnel
                // opened above is closed again here.
                Thread.Sleep(100);
                if (sender.tunnelOpened == false)
                {
                    CloseTunnel(ref sender);
                }
            }

            return devices;
        }
        /// <summary>
        /// Sends the same request as the Direct search, but eDT_NotDeclared is not filtered out, so a
        /// device reporting eDT_NotDeclared is still returned. An empty or non-matching reply gives an empty list.
        /// </summary>
        public List<ProV3DeviceClass> GetConnectedProV3DevicesViaCdnUsb(ref HardwareCommunicatorClass sender)
        {
            List<ProV3DeviceClass> devices = new List<ProV3DeviceClass>();
            byte[] recv;
            ProV3DeviceClass ProV3Device = new ProV3DeviceClass();

            // Same request as the Direct search; the reply is read once, within
            // ReadCompleteFrame's 5 s limit.
            Initialize(eCommOrder.CommOrder_RequestMACs);
            Send(ref sender);
            recv = ReadCompleteFrame(ref sender);
            if ((recv.Length != 0) && (recv[0] == 0x24))
            {
                byte[] recvPayload = recv.Skip(1).ToArray();
                ProV3Device.DevAnalyse(ref recvPayload);

                devices.Clear();
                foreach (ProV3DeviceClass.eDevType E in (ProV3DeviceClass.eDevType[])Enum.GetValues
                    (typeof(ProV3DeviceClass.eDevType)))
                {
                    if (ProV3Device.DevType == E)
                    {
                        devices.Add(ProV3Device);
                        break;
                    }
                }
            }
            return devices;
        }
        /// <summary>
        /// Reads one apartment's 64-byte record from the panel flash as four ReadFlash blocks,
        /// numbered Number*4 to Number*4+3; apartment 5 reads blocks 20 to 23. The apartment is
        /// updated only when the four replies together give exactly 64 bytes; otherwise it is left
        /// unchanged.
        /// </summary>
        public void ApartmentAnalyse(ref PROv3Manager.ApartmentEntry apartment, ref ProV3PanelClass device, ref HardwareCommunicatorClass sender, ref HardwareCommunicatorClass checker, bool isPanelZS)
        {
            ProV3DeviceClass eprom = new ProV3DeviceClass();
            byte[] recv;
            ushort flashBlock;
            List<byte> recvApartment = new List<byte>();
            flashBlock = (ushort)(apartment.Number * 4);
            for (ushort iFrame = 0; iFrame < 4; iFrame++)
            {
                Initialize(eCommOrder.CommOrder_ReadFlash);
                LoadByte(device.MacByte(0));
                LoadByte(device.MacByte(1));
                LoadByte(device.MacByte(2));
                LoadByte(device.MacByte(3));
                // The block number goes high byte first: block 20 is sent as 00 14.
                LoadByte(Convert.ToByte((flashBlock >> 8) & 0xFF));
                LoadByte(Convert.ToByte(flashBlock & 0xFF));
                Send(ref sender);
                flashBlock += 1;
                recv = ReadCompleteFrame(ref sender);
                // Only replies with order 0x34 add their bytes after the order byte.
                if (recv[0] == 0x34)
                {
                    recvApartment.AddRange(recv.Skip(1));
                }
            }
            // Layout read here: bit 7 of byte 1 is the open notification flag, and bytes 2 and 3
            // are the code, high byte first, read only for ZS panels. Up to ten four-byte card
            // numbers follow from byte 24, also high byte first.
            if (64 == recvApartment.Count())
            {
                List<RfidCard> cards = new List<RfidCard>();

                if ((recvApartment[1] & 0x80) == 0x80)
                {
                    apartment.OpenNotification = true;
                }
                else
                {
                    apartment.OpenNotification = false;
                }

                if (isPanelZS == true)
                {
                    // Example: bytes 12 34 give Code 0x1234. For other panels Code keeps whatever
                    // value it had.
                    apartment.Code = (ushort)(recvApartment[2] << 8);
                    apartment.Code += recvApartment[3];
                }

                // The 40 bytes from index 24 hold at most ten cards. A value of 0xFFFFFFFF, the
                // 0xFF filler ApartmentWrite leaves in unused slots, ends the list early. Example:
                // 00 12 34 56 gives card 0x00123456.
                int index = 24;
                while (index < recvApartment.Count())
                {
                    uint cardCode;
                    cardCode = (uint)recvApartment[index++] << 24;
                    cardCode += (uint)recvApartment[index++] << 16;
                    cardCode += (uint)recvApartment[index++] << 8;
                    cardCode += (uint)recvApartment[index++];
                    if (uint.MaxValue == (cardCode))
                    {
                        break;
                    }
                    RfidCard rfid = new RfidCard();
                    rfid.cardID = cardCode;
                    cards.Add(rfid);
                }
                // The card list is replaced, not merged.
                apartment.AssociatedCards = cards;

            }
        }

        /// <summary>
        /// Sends SaveFlashActivate with only the panel MAC. Success means a two-byte reply with
        /// 0x55 as its second byte; the reply's order byte is not checked.
        /// </summary>
        public bool ApartmentClear(ref ProV3PanelClass device, ref HardwareCommunicatorClass sender, ref HardwareCommunicatorClass checker)
        {
            Initialize(eCommOrder.CommOrder_SaveFlashActivate);
            LoadByte(device.MacByte(0));
            LoadByte(device.MacByte(1));
            LoadByte(device.MacByte(2));
            LoadByte(device.MacByte(3));
            Send(ref sender);
            byte[] recv = new byte[0];
            recv = ReadCompleteFrame(ref sender);
            if ((recv.Length != 2 || recv[1] != 0x55))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the 64-byte record that ApartmentAnalyse reads, starting from all 0xFF, and
        /// writes it as four 16-byte SaveFlash blocks to blocks Number*4 to Number*4+3. Each block
        /// must be acknowledged with two bytes, the second 0x55. Otherwise false is returned at
        /// once, and the blocks already written stay written.
        /// </summary>
        public bool ApartmentWrite(PROv3Manager.ApartmentEntry apartment, ref ProV3PanelClass device, ref HardwareCommunicatorClass sender, ref HardwareCommunicatorClass checker, bool isPanelZS)
        {
            ushort flashBlock;
            List<byte> saveApartment = new List<byte>();

            // Bytes left unset stay 0xFF, which also marks the end of the card list for
            // ApartmentAnalyse.
            saveApartment.AddRange(Enumerable.Repeat<byte>(0xFF, 64));

            flashBlock = (ushort)(apartment.Number * 4);

            if (apartment.OpenNotification == true)
            {
                // Only bit 7 of byte 1 changes; its other bits stay 1.
                saveApartment[1] |= 0x80;
            }
            else
            {
                saveApartment[1] &= 0x7F;
            }
            if (isPanelZS == true)
            {
                // The code is stored high byte first: 0x1234 puts 12 at index 2 and 34 at index 3.
                // For non-ZS panels both bytes stay 0xFF.
                saveApartment[3] = (byte)(apartment.Code & 0xFF);
                saveApartment[2] = (byte)(apartment.Code >> 8);
            }
            // Card bytes go in the order getCardByte(3), 2, 1, 0, and ApartmentAnalyse reads the
            // first of them as most significant. Bytes 24 to 63 fit ten cards; an eleventh would
            // index past the list and throw ArgumentOutOfRangeException.
            int index = 24;
            foreach (RfidCard card in apartment.AssociatedCards)
            {
                saveApartment[index++] = card.getCardByte(3);
                saveApartment[index++] = card.getCardByte(2);
                saveApartment[index++] = card.getCardByte(1);
                saveApartment[index++] = card.getCardByte(0);
            }
            flashBlock = (ushort)(apartment.Number * 4);

            List<byte> comparer;
            for (int i = 0; i < 4; i++)
            {

                // Block i holds record bytes i*16 to i*16+15. Its frame carries the MAC, the block
                // number high byte first, and then those 16 bytes.
                comparer = saveApartment.GetRange((i * 16), 16);
                this.Initialize(eCommOrder.CommOrder_SaveFlash);
                this.LoadByte(device.MacByte(0));
                this.LoadByte(device.MacByte(1));
                this.LoadByte(device.MacByte(2));
                this.LoadByte(device.MacByte(3));
                this.LoadByte(Convert.ToByte((flashBlock >> 8) & 0xFF));
                LoadByte(Convert.ToByte(flashBlock & 0xFF));
                LoadList(comparer);

                Send(ref sender);
                flashBlock += 1;
                // 20 ms pause before the acknowledgement is read.
                System.Threading.Thread.Sleep(20);
                byte[] x = ReadCompleteFrame(ref sender);
                if (x.Length != 2 || x[1] != 0x55)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Empties one apartment: it is written with no cards, no open notification and no code
        /// (0xFFFF, as the cleared flash holds), in ApartmentWrite's four blocks.
        /// </summary>
        public bool CardListRemove(ref ProV3PanelClass device, ref HardwareCommunicatorClass sender, ref HardwareCommunicatorClass checker, ushort apartmentNumber, bool isPanelZS)
        {
            PROv3Manager.ApartmentEntry emptyApartment = new PROv3Manager.ApartmentEntry();
            emptyApartment.Number = apartmentNumber;
            emptyApartment.Code = 0xFFFF;
            return ApartmentWrite(emptyApartment, ref device, ref sender, ref checker, isPanelZS);
        }
        /// <summary>
        /// Sends LockDevice to every listed device except the panel being written, with its MAC and
        /// 0x4A to lock (lockState true) or 0xB5 to release, as the activate frames use them. Each
        /// device acknowledges with 0x55; a missing acknowledgement gives false, but the rest are
        /// still sent.
        /// </summary>
        public bool LockCodeChange(ref HardwareCommunicatorClass sender, bool lockState, List<ProV3DeviceClass> devices, ProV3PanelClass panel)
        {
            bool result = true;
            // A null devices list sends nothing and returns true.
            foreach (ProV3DeviceClass device in devices ?? new List<ProV3DeviceClass>())
            {
                // Devices are compared by MAC, so the panel itself is never sent a lock here.
                if (device.MAC == panel.MAC)
                {
                    continue;
                }
                Initialize(eCommOrder.CommOrder_LockDevice);
                LoadByte(device.MacByte(0));
                LoadByte(device.MacByte(1));
                LoadByte(device.MacByte(2));
                LoadByte(device.MacByte(3));
                LoadByte(lockState ? (byte)0x4A : (byte)0xB5);
                Send(ref sender);
                byte[] recv = ReadCompleteFrame(ref sender);
                if (recv.Length != 2 || recv[1] != 0x55)
                {
                    result = false;
                }
            }
            return result;
        }
        /// <summary>
        /// Writes the parameters in two SaveParams frames, DevPrepareToWrite(1) and then (2). Each
        /// is followed by 200 ms and a wait for a two-byte reply with 0x55. If the first frame
        /// fails, false is returned and the second is never sent.
        /// </summary>
        public bool WriteDevice(ProV3PanelClass device, ref HardwareCommunicatorClass sender, ref HardwareCommunicatorClass checker)
        {
            Initialize(eCommOrder.CommOrder_SaveParams);
            LoadList(device.DevPrepareToWrite(1));
            Send(ref sender);

            Thread.Sleep(200);
            byte[] recv = new byte[0];
            recv = ReadCompleteFrame(ref sender);
            if ((recv.Length != 2 || recv[1] != 0x55))
            {
                return false;
            }

            Initialize(eCommOrder.CommOrder_SaveParams);
            LoadList(device.DevPrepareToWrite(2));
            Send(ref sender);

            Thread.Sleep(200);
            recv = new byte[0];
            recv = ReadCompleteFrame(ref sender);
            if ((recv.Length != 2 || recv[1] != 0x55))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same two-frame write as the ProV3PanelClass overload, using the ZS panel's own
        /// DevPrepareToWrite.
        /// </summary>
        public bool WriteDevice(ProV3PanelZSClass device, ref HardwareCommunicatorClass sender, ref HardwareCommunicatorClass checker)
        {
            Initialize(eCommOrder.CommOrder_SaveParams);
            LoadList(device.DevPrepareToWrite(1));
            Send(ref sender);

            Thread.Sleep(200);
            byte[] recv = new byte[0];
            recv = ReadCompleteFrame(ref sender);
            if ((recv.Length != 2 || recv[1] != 0x55))
            {
                return false;
            }

            Initialize(eCommOrder.CommOrder_SaveParams);
            LoadList(device.DevPrepareToWrite(2));
            Send(ref sender);

            Thread.Sleep(200);
            recv = new byte[0];
            recv = ReadCompleteFrame(ref sender);
            if ((recv.Length != 2 || recv[1] != 0x55))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same two-frame write for a Modulo.
        /// </summary>
        public bool WriteDevice(ProV3ModuloClass device, ref HardwareCommunicatorClass sender, ref HardwareCommunicatorClass checker)
        {
            Initialize(eCommOrder.CommOrder_SaveParams);
            LoadList(device.DevPrepareToWrite(1));
            Send(ref sender);

            Thread.Sleep(200);
            byte[] recv = new byte[0];
            recv = ReadCompleteFrame(ref sender);
            if ((recv.Length != 2 || recv[1] != 0x55))
            {
                return false;
            }

            Initialize(eCommOrder.CommOrder_SaveParams);
            LoadList(device.DevPrepareToWrite(2));
            Send(ref sender);

            Thread.Sleep(200);
            recv = new byte[0];
            recv = ReadCompleteFrame(ref sender);
            if ((recv.Length != 2 || recv[1] != 0x55))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// The frame count depends on SoftVerString. From 3.0.7 on, frames 1 and 2 are sent;
        /// earlier versions get frame 1 only, because the loop stops below number_of_frames.
        /// Example: "3.0.6" gives 2, so only frame 1 goes out.
        /// </summary>
        public bool WriteDevice(ProV3Mpro7Class device, ref HardwareCommunicatorClass sender, ref HardwareCommunicatorClass checker)
        {
            Version softVer = Version.Parse(device.SoftVerString);
            int number_of_frames;
            Version minimumVer = Version.Parse("3.0.7");
            if (softVer >= minimumVer)
            {
                number_of_frames = 3;
            }
            else
            {
                number_of_frames = 2;
            }
            for (byte frame = 1; frame < number_of_frames; frame++)
            {
                Initialize(eCommOrder.CommOrder_SaveParams);
                LoadList(device.DevPrepareToWrite(frame));
                Send(ref sender);

                Thread.Sleep(200);
                byte[] recv = new byte[0];
                recv = ReadCompleteFrame(ref sender);
                if ((recv.Length != 2 || recv[1] != 0x55))
                {
                    return false;
                }

            }
            return true;
        }
        /// <summary>
        /// Single-frame write: only DevPrepareToWrite(1) is sent.
        /// </summary>
        public bool WriteDevice(ProV3IoMiniClass device, ref HardwareCommunicatorClass sender, ref HardwareCommunicatorClass checker)
        {
            Initialize(eCommOrder.CommOrder_SaveParams);
            LoadList(device.DevPrepareToWrite(1));
            Send(ref sender);

            Thread.Sleep(200);
            byte[] recv = new byte[0];
            recv = ReadCompleteFrame(ref sender);
            if ((recv.Length != 2 || recv[1] != 0x55))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Single frame, as for the IoMini.
        /// </summary>
        public bool WriteDevice(ProV3VideoSw2Mini device, ref HardwareCommunicatorClass sender, ref HardwareCommunicatorClass checker)
        {
            Initialize(eCommOrder.CommOrder_SaveParams);
            LoadList(device.DevPrepareToWrite(1));
            Send(ref sender);

            Thread.Sleep(200);
            byte[] recv = new byte[0];
            recv = ReadCompleteFrame(ref sender);
            if ((recv.Length != 2 || recv[1] != 0x55))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Frames 1 and 2; a count of 3 means the loop stops before 3.
        /// </summary>
        public bool WriteDevice(ProV3UMpro4Class device, ref HardwareCommunicatorClass sender, ref HardwareCommunicatorClass checker)
        {
            int number_of_frames = 3;
            for (byte frame = 1; frame < number_of_frames; frame++)
            {
                Initialize(eCommOrder.CommOrder_SaveParams);
                LoadList(device.DevPrepareToWrite(frame));
                Send(ref sender);

                Thread.Sleep(200);
                byte[] recv = new byte[0];
                recv = ReadCompleteFrame(ref sender);
                if ((recv.Length != 2 || recv[1] != 0x55))
                {
                    return false;
                }

            }
            return true;
        }
        /// <summary>
        /// Frames 1 and 2, handled the same way as for the UMpro4.
        /// </summary>
        public bool WriteDevice(ProV3xPro800Class device, ref HardwareCommunicatorClass sender, ref HardwareCommunicatorClass checker)
        {
            int number_of_frames = 3;
            for (byte frame = 1; frame < number_of_frames; frame++)
            {
                Initialize(eCommOrder.CommOrder_SaveParams);
                LoadList(device.DevPrepareToWrite(frame));
                Send(ref sender);

                Thread.Sleep(200);
                byte[] recv = new byte[0];
                recv = ReadCompleteFrame(ref sender);
                if ((recv.Length != 2 || recv[1] != 0x55))
                {
                    return false;
                }

            }
            return true;
        }

        /// <summary>
        /// Single-frame write, acknowledged like the others.
        /// </summary>
        public bool WriteDevice(ProV3MultigateClass device, ref HardwareCommunicatorClass sender, ref HardwareCommunicatorClass checker)
        {
            Initialize(eCommOrder.CommOrder_SaveParams);
            LoadList(device.DevPrepareToWrite(1));
            Send(ref sender);

            Thread.Sleep(200);
            byte[] recv = new byte[0];
            recv = ReadCompleteFrame(ref sender);
            if ((recv.Length != 2 || recv[1] != 0x55))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Asks the panel for a card number and waits for a reply with order byte 0x23 followed by
        /// four bytes. Example: 23 12 34 56 78 gives cardID 0x12345678. Any other outcome returns a
        /// new RfidCard with cardID left at its default.
        /// </summary>
        public RfidCard ReadCard(ref ProV3PanelClass device, ref HardwareCommunicatorClass sender, ref HardwareCommunicatorClass checker)
        {
            Initialize(eCommOrder.CommOrder_AnswerCardNumber);
            LoadByte(device.MacByte(0));
            LoadByte(device.MacByte(1));
            LoadByte(device.MacByte(2));
            LoadByte(device.MacByte(3));
            Send(ref sender);
            Thread.Sleep(200);
            byte[] recv = new byte[0];
            recv = ReadCompleteFrame(ref sender);
            RfidCard card = new RfidCard();
            // timeOut is cleared after the first read, so only the timers started by the retries
            // below can end the loop.
            timeOut = false;
            // Retries every 200 ms while replies are empty, except on DirectUsb. A
            // ReadCompleteFrame that runs its 5 s timer out sets timeOut, so the first retry that
            // times out ends the loop. Empty results caused by a bad checksum or start byte keep
            // the loop going.
            while ((recv.Length == 0)&&(sender.Transciver != HardwareCommunicatorClass.eSelvedexDev.eAD_DirectUsb))
            {
                Thread.Sleep(200);
                recv = ReadCompleteFrame(ref sender);
                if (timeOut == true)
                    break;
            }
            if ((recv.Length == 5) && (recv[0] == 0x23))
            {

                // Reversing the bytes before BitConverter makes them read high byte first on a
                // little-endian machine.
                UInt32 ID = BitConverter.ToUInt32(recv.Skip(1).Reverse().ToArray(), 0);
                card.cardID = ID;

            }
            return card;
        }

        /// <summary>
        /// Sends UnlockDevice with the byte 0x11 and the 16-bit password low byte first (0x1234
        /// goes as 34 12), with no MAC. The reply is read raw 50 ms later, not through
        /// ReadCompleteFrame. Exactly five bytes must be waiting, with 0x25 at index 2 and 0x01 at
        /// index 3, the order byte and first payload byte of a framed reply. Success sets
        /// FlagUnlock; failure leaves it as it was.
        /// </summary>
        public eCommExaminationStatus UnlockAllProV3Device(ref HardwareCommunicatorClass hardware, ref ProV3PanelClass device)
        {
            Initialize(eCommOrder.CommOrder_UnlockDevice);
            LoadByte(0x11);
            int passwort = device.PasswordToUnlock & 0xFF;
            LoadByte((byte)passwort);
            passwort = (device.PasswordToUnlock >> 8) & 0xFF;
            LoadByte((byte)passwort);
            Send(ref hardware);
            Thread.Sleep(50);
            // Convert.ToByte throws if more than 255 bytes are waiting. Any count other than five
            // gives eCommES_error and leaves those bytes unread.
            byte recvNum = Convert.ToByte(hardware.GetRxBytesAvailable());
            if (recvNum == 5)
            {
                byte[] recv = hardware.ReadByteData(Convert.ToUInt32(recvNum));
                if ((recv[2] == 0x25) && (recv[3] == 0x01))
                {
                    device.FlagUnlock = true;
                    return eCommExaminationStatus.eCommES_unblocked;
                }
            }
            return eCommExaminationStatus.eCommES_error;
        }
        /// <summary>
        /// The typed overloads only cast to ProV3DeviceClass and call the general overload. The ref
        /// lets callers pass their own variables, but the reference is never replaced.
        /// </summary>
        public eCommExaminationStatus UnlockProV3Device(ref HardwareCommunicatorClass hardware, ref ProV3PanelClass device)
        {
            return UnlockProV3Device(ref hardware, (ProV3DeviceClass)device);
        }
        public eCommExaminationStatus UnlockProV3Device(ref HardwareCommunicatorClass hardware, ref ProV3Mpro7Class device)
        {

            return UnlockProV3Device(ref hardware, (ProV3DeviceClass)device);
        }
        public eCommExaminationStatus UnlockProV3Device(ref HardwareCommunicatorClass hardware, ref ProV3IoMiniClass device)
        {
            return UnlockProV3Device(ref hardware, (ProV3DeviceClass)device);
        }
        public eCommExaminationStatus UnlockProV3Device(ref HardwareCommunicatorClass hardware, ref ProV3VideoSw2Mini device)
        {
            return UnlockProV3Device(ref hardware, (ProV3DeviceClass)device);
        }
        public eCommExaminationStatus UnlockProV3Device(ref HardwareCommunicatorClass hardware, ref ProV3UMpro4Class device)
        {
            return UnlockProV3Device(ref hardware, (ProV3DeviceClass)device);
        }
        public eCommExaminationStatus UnlockProV3Device(ref HardwareCommunicatorClass hardware, ref ProV3PanelZSClass device)
        {
            return UnlockProV3Device(ref hardware, (ProV3DeviceClass)device);
        }
        public eCommExaminationStatus UnlockProV3Device(ref HardwareCommunicatorClass hardware, ref ProV3xPro800Class device)
        {
            return UnlockProV3Device(ref hardware, (ProV3DeviceClass)device);
        }
        public eCommExaminationStatus UnlockProV3Device(ref HardwareCommunicatorClass hardware, ref ProV3MultigateClass device)
        {

            return UnlockProV3Device(ref hardware, (ProV3DeviceClass)device);
        }

        /// <summary>
        /// The Modulo takes the 0x11 form; UnlockAllProV3Device sends it, reads the reply and sets
        /// FlagUnlock.
        /// </summary>
        public eCommExaminationStatus UnlockProV3Device(ref HardwareCommunicatorClass hardware, ref ProV3ModuloClass device)
        {
            ProV3PanelClass panel = device;
            return UnlockAllProV3Device(ref hardware, ref panel);
        }
        /// <summary>
        /// General unlock. On a ProUsbST the tunnel is opened first if the flag says it is closed.
        /// UnlockDevice then goes out with 0x22, the four MAC bytes and the password low byte
        /// first. The reply check matches UnlockAllProV3Device, but here a failure also sets
        /// FlagUnlock to false.
        /// </summary>
        public eCommExaminationStatus UnlockProV3Device(ref HardwareCommunicatorClass hardware, ProV3DeviceClass device)
        {
            // This is the one place in this class that sets tunnelOpened; the ST search clears it
            // when it closes the tunnel. OpenTunnel and CloseTunnel leave the flag alone.
            if ((hardware.GetProUsbSTStatus == true) && (hardware.tunnelOpened == false))
            {
                OpenTunnel(ref hardware);
                hardware.tunnelOpened = true;
                Thread.Sleep(100);
            }


            Initialize(eCommOrder.CommOrder_UnlockDevice);
            LoadByte(0x22);
            LoadByte(device.MacByte(0));
            LoadByte(device.MacByte(1));
            LoadByte(device.MacByte(2));
            LoadByte(device.MacByte(3));
            int passwort = device.PasswordToUnlock & 0xFF;
            LoadByte((byte)passwort);
            passwort = (device.PasswordToUnlock >> 8) & 0xFF;
            LoadByte((byte)passwort);
            Send(ref hardware);
            Thread.Sleep(50);
            byte recvNum = Convert.ToByte(hardware.GetRxBytesAvailable());
            if (recvNum == 5)
            {
                byte[] recv = hardware.ReadByteData(Convert.ToUInt32(recvNum));
                if ((recv[2] == 0x25) && (recv[3] == 0x01))
                {

                    device.FlagUnlock = true;
                    return eCommExaminationStatus.eCommES_unblocked;
                }
            }
            device.FlagUnlock = false;
            return eCommExaminationStatus.eCommES_error;
        }
        /// <summary>
        /// Reads parameter frame 0 and fills in only DevType and SoftVer. The result is error for
        /// no reply, a MAC mismatch or any exception (such as a reply too short to index), and
        /// blocked for a reply with order 0x54, whatever its MAC. It is ok otherwise, even when the
        /// order is not AnswerParams and nothing is filled in.
        /// </summary>
        public eCommExaminationStatus ExamineProV3Device(ref HardwareCommunicatorClass hardware, ref ProV3DeviceClass device)
        {
            try
            {
                Initialize(eCommOrder.CommOrder_RequestParams);
                LoadByte(device.MacByte(0));
                LoadByte(device.MacByte(1));
                LoadByte(device.MacByte(2));
                LoadByte(device.MacByte(3));
                LoadByte(0);
                
                Send(ref hardware);

                byte[] recv = new byte[0];
                semafor = true;
                // This 3 s limit sits on top of the 5 s limit in ReadCompleteFrame. Both timers
                // clear the static semafor, which ReadCompleteFrame sets back to true, so the wait
                // ends on timeOut, which only the timers set.
                timeOut = false;
                Timer timer1 = new Timer(3000);
                timer1.Elapsed += OnTimedEvent;
                timer1.Enabled = true;
                // An empty result that comes back early, for example from a bad checksum, is read
                // again. Once 3 s have passed or one read has hit its 5 s limit, timeOut ends the
                // loop.
                while (timeOut == false)
                {
                    recv = ReadCompleteFrame(ref hardware);
                    if (recv.Length != 0)
                        break;
                }
                timer1.Enabled = false;
                timer1.Stop();
                if(recv.Length == 0)
                {
                    // Restores the shared flag in case a timer cleared it after ReadCompleteFrame
                    // last set it.
                    semafor = true;
                    return eCommExaminationStatus.eCommES_error;
                }
                if (recv[0] == 0x54)
                {
                    return eCommExaminationStatus.eCommES_blocked;
                }
                // recv holds the order byte first, then the MAC in the order it was sent.
                if ((recv[1] != device.MacByte(0)) || (recv[2] != device.MacByte(1)) || (recv[3] != device.MacByte(2)) || (recv[4] != device.MacByte(3)))
                {
                    return eCommExaminationStatus.eCommES_error;
                }
                if (Convert.ToByte(eCommOrder.CommOrder_AnswerParams) == recv[0])
                {

                    // Byte 5 is the device type and bytes 6 to 8 the software version, high byte
                    // first, so 03 00 07 gives 0x030007.
                    device.DevType = (ProV3DeviceClass.eDevType)recv[5];
                    uint temp = ((uint)recv[6]) << 16;
                    temp += ((uint)recv[7]) << 8;
                    temp += recv[8];
                    device.SoftVer = temp;
                }

                return eCommExaminationStatus.eCommES_ok;
            }
            catch
            {
                return eCommExaminationStatus.eCommES_error;
            }
        }
        private void timer_Elapsed(Object sender, ElapsedEventArgs e)
        {
            semafor = false;
        }

        /// <summary>
        /// Reads parameter frames 0, 1 and 2 and passes each payload, the bytes after the order and
        /// MAC, to DevAnalyse with its frame number. ButtonList is cleared first, so DevAnalyse
        /// refills it. An empty reply returns blocked and a MAC mismatch returns error at once;
        /// frames already read stay applied.
        /// </summary>
        public eCommExaminationStatus ExamineProV3Device(ref HardwareCommunicatorClass hardware, ref ProV3PanelClass device)
        {
            byte nFrame = 0;
            device.ButtonList.Clear();
            for (; nFrame < 3; nFrame++)
            {
                Initialize(eCommOrder.CommOrder_RequestParams);
                LoadByte(device.MacByte(0));
                LoadByte(device.MacByte(1));
                LoadByte(device.MacByte(2));
                LoadByte(device.MacByte(3));
                LoadByte(nFrame);
                Send(ref hardware);
                byte[] recv = new byte[0];
                recv = ReadCompleteFrame(ref hardware);
                if (recv.Length == 0)
                {
                    return eCommExaminationStatus.eCommES_blocked;
                }
                if ((recv[1] != device.MacByte(0)) || (recv[2] != device.MacByte(1)) || (recv[3] != device.MacByte(2)) || (recv[4] != device.MacByte(3)))
                {
                    return eCommExaminationStatus.eCommES_error;
                }
                if (recv[0] == (byte)eCommOrder.CommOrder_AnswerParams)
                {
                    // Skip(5) drops the order byte and the four MAC bytes.
                    byte[] data = recv.Skip(5).ToArray();

                    device.DevAnalyse(ref data, nFrame);
                }
            }
            return eCommExaminationStatus.eCommES_ok;
        }

        /// <summary>
        /// Reads two frames before software 3.0.7 and three from it on. There is no empty-reply
        /// check: indexing an empty or short reply throws, and the catch turns that into
        /// eCommES_error. It does the same for a SoftVerString that Version.Parse cannot read.
        /// </summary>
        public eCommExaminationStatus ExamineProV3Device(ref HardwareCommunicatorClass hardware, ref ProV3Mpro7Class device)
        {
            try
            {
                Version softVer = Version.Parse(device.SoftVerString);
            byte nFrame;
            int number_of_frames;
            Version minimumVer = Version.Parse("3.0.7");
            if (softVer >= minimumVer)
            {
                number_of_frames = 3;
            }
            else
            {
                number_of_frames = 2;
            }
            for (nFrame = 0; nFrame < number_of_frames; nFrame++)
            {
                Initialize(eCommOrder.CommOrder_RequestParams);
                LoadByte(device.MacByte(0));
                LoadByte(device.MacByte(1));
                LoadByte(device.MacByte(2));
                LoadByte(device.MacByte(3));
                LoadByte(nFrame);
                Send(ref hardware);
                byte[] recv = new byte[0];
                recv = ReadCompleteFrame(ref hardware);

                if ((recv[1] != device.MacByte(0)) || (recv[2] != device.MacByte(1)) || (recv[3] != device.MacByte(2)) || (recv[4] != device.MacByte(3)))
                {
                    return eCommExaminationStatus.eCommES_error;
                }
                if (recv[0] == (byte)eCommOrder.CommOrder_AnswerParams)
                {
                    byte[] data = recv.Skip(5).ToArray();
                    device.DevAnalyse(ref data, nFrame);
                }
            }
            }
            catch (Exception e3)
            {
                return eCommExaminationStatus.eCommES_error;
            }
            return eCommExaminationStatus.eCommES_ok;
        }

        /// <summary>
        /// Two frames, 0 and 1. An empty reply ends in the catch as eCommES_error, not blocked.
        /// </summary>
        public eCommExaminationStatus ExamineProV3Device(ref HardwareCommunicatorClass hardware, ref ProV3IoMiniClass device)
        {
            byte nFrame;
            try
            {
                for (nFrame = 0; nFrame < 2; nFrame++)
                {
                    Initialize(eCommOrder.CommOrder_RequestParams);
                    LoadByte(device.MacByte(0));
                    LoadByte(device.MacByte(1));
                    LoadByte(device.MacByte(2));
                    LoadByte(device.MacByte(3));
                    LoadByte(nFrame);
                    Send(ref hardware);
                    byte[] recv = new byte[0];
                    recv = ReadCompleteFrame(ref hardware);

                    if ((recv[1] != device.MacByte(0)) || (recv[2] != device.MacByte(1)) || (recv[3] != device.MacByte(2)) || (recv[4] != device.MacByte(3)))
                    {
                        return eCommExaminationStatus.eCommES_error;
                    }
                    if (recv[0] == (byte)eCommOrder.CommOrder_AnswerParams)
                    {
                        byte[] data = recv.Skip(5).ToArray();
                        device.DevAnalyse(ref data, nFrame);
                    }
                }
            }
            catch (Exception e2)
            {
                return eCommExaminationStatus.eCommES_error;
            }
            return eCommExaminationStatus.eCommES_ok;
        }
        /// <summary>
        /// Same two-frame read and error handling as the IoMini overload.
        /// </summary>
        public eCommExaminationStatus ExamineProV3Device(ref HardwareCommunicatorClass hardware, ref ProV3VideoSw2Mini device)
        {
            byte nFrame;
            try
            {
                for (nFrame = 0; nFrame < 2; nFrame++)
                {
                    Initialize(eCommOrder.CommOrder_RequestParams);
                    LoadByte(device.MacByte(0));
                    LoadByte(device.MacByte(1));
                    LoadByte(device.MacByte(2));
                    LoadByte(device.MacByte(3));
                    LoadByte(nFrame);
                    Send(ref hardware);
                    byte[] recv = new byte[0];
                    recv = ReadCompleteFrame(ref hardware);

                    if ((recv[1] != device.MacByte(0)) || (recv[2] != device.MacByte(1)) || (recv[3] != device.MacByte(2)) || (recv[4] != device.MacByte(3)))
                    {
                        return eCommExaminationStatus.eCommES_error;
                    }
                    if (recv[0] == (byte)eCommOrder.CommOrder_AnswerParams)
                    {
                        byte[] data = recv.Skip(5).ToArray();
                        device.DevAnalyse(ref data, nFrame);
                    }
                }
            }
            catch (Exception e2)
            {
                return eCommExaminationStatus.eCommES_error;
            }
            return eCommExaminationStatus.eCommES_ok;
        }
        /// <summary>
        /// Three frames, with the same catch-based error handling.
        /// </summary>
        public eCommExaminationStatus ExamineProV3Device(ref HardwareCommunicatorClass hardware, ref ProV3UMpro4Class device)
        {
            byte nFrame;
            try
            {
                for (nFrame = 0; nFrame < 3; nFrame++)
                {
                    Initialize(eCommOrder.CommOrder_RequestParams);
                    LoadByte(device.MacByte(0));
                    LoadByte(device.MacByte(1));
                    LoadByte(device.MacByte(2));
                    LoadByte(device.MacByte(3));
                    LoadByte(nFrame);
                    Send(ref hardware);
                    byte[] recv = new byte[0];
                    recv = ReadCompleteFrame(ref hardware);

                    if ((recv[1] != device.MacByte(0)) || (recv[2] != device.MacByte(1)) || (recv[3] != device.MacByte(2)) || (recv[4] != device.MacByte(3)))
                    {
                        return eCommExaminationStatus.eCommES_error;
                    }
                    if (recv[0] == (byte)eCommOrder.CommOrder_AnswerParams)
                    {
                        byte[] data = recv.Skip(5).ToArray();
                        device.DevAnalyse(ref data, nFrame);
                    }
                }
            }
            catch (Exception e2)
            {
                return eCommExaminationStatus.eCommES_error;
            }
            return eCommExaminationStatus.eCommES_ok;
        }
        /// <summary>
        /// Three frames, handled as for the UMpro4.
        /// </summary>
        public eCommExaminationStatus ExamineProV3Device(ref HardwareCommunicatorClass hardware, ref ProV3xPro800Class device)
        {
            List<dynamic> outputFrame = new List<dynamic> { };
            byte nFrame;
            try
            {
                for (nFrame = 0; nFrame < 3; nFrame++)
                {
                    Initialize(eCommOrder.CommOrder_RequestParams);
                    LoadByte(device.MacByte(0));
                    LoadByte(device.MacByte(1));
                    LoadByte(device.MacByte(2));
                    LoadByte(device.MacByte(3));
                    LoadByte(nFrame);
                    Send(ref hardware);
                    byte[] recv = new byte[0];
                    recv = ReadCompleteFrame(ref hardware);

                    if ((recv[1] != device.MacByte(0)) || (recv[2] != device.MacByte(1)) || (recv[3] != device.MacByte(2)) || (recv[4] != device.MacByte(3)))
                    {
                        return eCommExaminationStatus.eCommES_error;
                    }
                    if (recv[0] == (byte)eCommOrder.CommOrder_AnswerParams)
                    {
                        byte[] data = recv.Skip(5).ToArray();
                        outputFrame.Add(data);
                        device.DevAnalyse(ref data, nFrame);
                    }
                }
            }
            catch (Exception e2)
            {
                return eCommExaminationStatus.eCommES_error;
            }
            return eCommExaminationStatus.eCommES_ok;
        }
        /// <summary>
        /// Same three-frame read and result codes as the ProV3PanelClass overload, including the
        /// cleared ButtonList.
        /// </summary>
        public eCommExaminationStatus ExamineProV3Device(ref HardwareCommunicatorClass hardware, ref ProV3PanelZSClass device)
        {
            byte nFrame = 0;
            device.ButtonList.Clear();
            for (; nFrame < 3; nFrame++)
            {
                Initialize(eCommOrder.CommOrder_RequestParams);
                LoadByte(device.MacByte(0));
                LoadByte(device.MacByte(1));
                LoadByte(device.MacByte(2));
                LoadByte(device.MacByte(3));
                LoadByte(nFrame);
                Send(ref hardware);
                byte[] recv = new byte[0];
                recv = ReadCompleteFrame(ref hardware);
                if (recv.Length == 0)
                {
                    return eCommExaminationStatus.eCommES_blocked;
                }
                if ((recv[1] != device.MacByte(0)) || (recv[2] != device.MacByte(1)) || (recv[3] != device.MacByte(2)) || (recv[4] != device.MacByte(3)))
                {
                    return eCommExaminationStatus.eCommES_error;
                }
                if (recv[0] == (byte)eCommOrder.CommOrder_AnswerParams)
                {
                    byte[] data = recv.Skip(5).ToArray();
                    device.DevAnalyse(ref data, nFrame);
                }
            }
            return eCommExaminationStatus.eCommES_ok;
        }
        /// <summary>
        /// Same sequence again for the Modulo: ButtonList cleared, three frames, blocked on an
        /// empty reply.
        /// </summary>
        public eCommExaminationStatus ExamineProV3Device(ref HardwareCommunicatorClass hardware, ref ProV3ModuloClass device)
        {
            byte nFrame = 0;
            device.ButtonList.Clear();
            for (; nFrame < 3; nFrame++)
            {
                Initialize(eCommOrder.CommOrder_RequestParams);
                LoadByte(device.MacByte(0));
                LoadByte(device.MacByte(1));
                LoadByte(device.MacByte(2));
                LoadByte(device.MacByte(3));
                LoadByte(nFrame);
                Send(ref hardware);
                byte[] recv = new byte[0];
                recv = ReadCompleteFrame(ref hardware);
                if (recv.Length == 0)
                {
                    return eCommExaminationStatus.eCommES_blocked;
                }
                if ((recv[1] != device.MacByte(0)) || (recv[2] != device.MacByte(1)) || (recv[3] != device.MacByte(2)) || (recv[4] != device.MacByte(3)))
                {
                    return eCommExaminationStatus.eCommES_error;
                }
                if (recv[0] == (byte)eCommOrder.CommOrder_AnswerParams)
                {
                    byte[] data = recv.Skip(5).ToArray();
                    device.DevAnalyse(ref data, nFrame);
                }
            }
            return eCommExaminationStatus.eCommES_ok;
        }

        /// <summary>
        /// Two frames, blocked on an empty reply; no list is cleared first.
        /// </summary>
        public eCommExaminationStatus ExamineProV3Device(ref HardwareCommunicatorClass hardware, ref ProV3MultigateClass device)
        {
            
            byte nFrame = 0;
            
            for (; nFrame < 2; nFrame++)
            {
                Initialize(eCommOrder.CommOrder_RequestParams);
                LoadByte(device.MacByte(0));
                LoadByte(device.MacByte(1));
                LoadByte(device.MacByte(2));
                LoadByte(device.MacByte(3));
                LoadByte(nFrame);
                Send(ref hardware);
                
                byte[] recv = new byte[0];
                recv = ReadCompleteFrame(ref hardware);
                if (recv.Length == 0)
                {
                    return eCommExaminationStatus.eCommES_blocked;
                }
                if ((recv[1] != device.MacByte(0)) || (recv[2] != device.MacByte(1)) || (recv[3] != device.MacByte(2)) || (recv[4] != device.MacByte(3)))
                {
                    return eCommExaminationStatus.eCommES_error;
                }
                if (recv[0] == (byte)eCommOrder.CommOrder_AnswerParams)
                {
                    byte[] data = recv.Skip(5).ToArray();
                    device.DevAnalyse(ref data, nFrame);
                }
            }
            return eCommExaminationStatus.eCommES_ok;
        }
        /// <summary>
        /// Sprawdza w pliku konfiguracyjnym, czy włączone jest wysyłanie dzwonków w wysokiej prędkości.
        /// </summary>
        /// <param name="folderPath"> Ścieżka bez nazwy pliku, która kończy się na '\'</param>
        /// <param name="configFileName"> Nazwa pliku konfiguracyjnego z rozszerzeniem</param>
        /// <returns>Flaga aktywacji transmisji w wysokiej prędkości 0/1</returns>
        public bool isHighSpeedEnabled(string folderPath, string configFileName)    
        {
            // The two strings are joined as they are, so folderPath needs its trailing backslash,
            // and a missing file throws from File.ReadAllLines. The first line starting with
            // sendRingHighSpeed decides, and the text after its first '=' must be exactly "1". So
            // "sendRingHighSpeed=1" gives true and "sendRingHighSpeed = 1" gives false. A file
            // without such a line gives false.
            string[] lines = File.ReadAllLines(folderPath + configFileName);
            foreach (var line in lines)
            {
                if (line.StartsWith("sendRingHighSpeed"))
                {
                    // Split('=')[1] throws IndexOutOfRangeException when the matching line has no
                    // '='.
                    string value = line.Split('=')[1];
                    if (value.Equals("1"))
                    {
                        return true;
                    }
                    else
                        return false;

                }
            }
            return false;
        }
        /// <summary>
        /// Uploads a ring file line by line. It may first switch to high speed, then sends
        /// SaveBellActivate with 0x4A and the file type, one SaveBell frame per line, and finally
        /// SaveBellActivate with 0xB5, returning the port to 9600 baud. The config file is
        /// ProductionProgrammer\config.ini under the user's Personal folder.
        /// </summary>
        public void SendRing(ref HardwareCommunicatorClass hardware, RingClass ring)
        {
            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\ProductionProgrammer\";

            if (isHighSpeedEnabled(folderPath, "config.ini") == true)
            {
                
                // On a ProUsbST the tunnel is closed so UART_HighSpeed (0x06) reaches the USB
                // module directly, and it is reopened afterwards for the line frames.
                if (hardware.GetConnectedUsbDevices == HardwareCommunicatorClass.eCheckerAnswer.eCA_ProUsbST)
                {
                    CloseTunnel(ref hardware);
                    Thread.Sleep(100);
                } 

                Initialize(eCommOrder.CommOrder_UART_HighSpeed);
                Send(ref hardware);

                Thread.Sleep(100);

                if (hardware.GetConnectedUsbDevices == HardwareCommunicatorClass.eCheckerAnswer.eCA_ProUsbST)
                {
                    OpenTunnel(ref hardware);
                    Thread.Sleep(100);
                }

                // Other adapters switch their own port to 57600 after sending the order; with a
                // ProUsbST the rate is left as it is.
                if (hardware.GetConnectedUsbDevices != HardwareCommunicatorClass.eCheckerAnswer.eCA_ProUsbST)
                {
                    hardware.SetBaudrate(57600);
                }
            }
            
            this.SendFileActivate(ref hardware, ring);
            Thread.Sleep(100);
            uint lineNumber = 0;
            byte[] lineTemp = new byte[25];
            uint numberOfLines = ring.GetNumberOfLines;
            // Each frame carries the line number high byte first, only its low 16 bits, followed
            // by the first 16 bytes that LoadLineToArray put into lineTemp. A line count of zero
            // sends no lines and never divides.
            for (lineNumber = 0; lineNumber < numberOfLines ; lineNumber++)
            {
                this.Initialize(eCommOrder.CommOrder_SaveBell);
                this.LoadByte(Convert.ToByte(((lineNumber >> 8) & 0xFF)));
                this.LoadByte(Convert.ToByte((lineNumber & 0xFF)));
                ring.LoadLineToArray(ref lineTemp, 0, Convert.ToInt32(lineNumber));
                this.LoadArray(ref lineTemp, 16);
                this.Send(ref hardware);
                this._currentProgress = Convert.ToInt16((lineNumber * 100) / numberOfLines);
                // On a ProUsbST, the reply bytes waiting after each line are read and dropped;
                // other links pause 25 ms instead.
                if (hardware.GetConnectedUsbDevices == HardwareCommunicatorClass.eCheckerAnswer.eCA_ProUsbST)
                {
                    UInt32 dataAvailable = hardware.GetRxBytesAvailable();
                    byte[] recv = new byte[dataAvailable];
                    recv = hardware.ReadByteData(dataAvailable);
                }
                else
                {
                    Thread.Sleep(25);
                }
            }
            Thread.Sleep(100);
            _currentProgress = 0;
            this.SendFileDeactivate(ref hardware);
        }
        /// <summary>
        /// Opens the ring upload: 0x4A followed by the ring's FileType.
        /// </summary>
        private void SendFileActivate(ref HardwareCommunicatorClass hardware, RingClass ring)
        {
            this.Initialize(eCommOrder.CommOrder_SaveBellActivate);
            this.LoadByte(0x4A);
            this.LoadByte(Convert.ToByte(ring.FileType));
            this.Send(ref hardware);
        }
        /// <summary>
        /// Closes the upload with 0xB5 and puts the port back to 9600 baud, whether or not high
        /// speed was used.
        /// </summary>
        private void SendFileDeactivate(ref HardwareCommunicatorClass hardware)
        {
            this.Initialize(eCommOrder.CommOrder_SaveBellActivate);
            this.LoadByte(0xB5);
            this.Send(ref hardware);
            hardware.SetBaudrate(9600);
        }
        public void ResetSendingProgress()
        {
            _currentProgress = 0;
        }
        public bool SendFirmwareBroadcastToDevice(ref HardwareCommunicatorClass hardware, FirmwareClass firmware, UInt32 password)
        {
            return true;
        }
        private void ActivateBootloader(ref HardwareCommunicatorClass hardware, FirmwareClass firmware)
        {
            Initialize(eCommOrder.CommOrder_BootloaderConfig);
            LoadByte((byte)firmware.supportedDevType);
            LoadByte(0xB5);

        }

        public bool checkRTS()
        {
            return false;
        }


        /// <summary>
        /// Short presence check. It requests parameter frame 1 (not 0), waits 100 ms and compares
        /// only the MAC in the reply; the payload is not parsed. An empty reply gives blocked, a
        /// MAC mismatch error, and anything else ok.
        /// </summary>
        public eCommExaminationStatus TimerExamine(ref HardwareCommunicatorClass hardware, ProV3DeviceClass device)
        {
            Initialize(eCommOrder.CommOrder_RequestParams);
            LoadByte(device.MacByte(0));
            LoadByte(device.MacByte(1));
            LoadByte(device.MacByte(2));
            LoadByte(device.MacByte(3));
            LoadByte(1);
            Send(ref hardware);
            Thread.Sleep(100);
            byte[] recv = new byte[0];
            recv = ReadCompleteFrame(ref hardware);
            if (recv.Length == 0)
            {
                return eCommExaminationStatus.eCommES_blocked;
            }
            if ((recv[1] != device.MacByte(0)) || (recv[2] != device.MacByte(1)) || (recv[3] != device.MacByte(2)) || (recv[4] != device.MacByte(3)))
            {
                return eCommExaminationStatus.eCommES_error;
            }
            return eCommExaminationStatus.eCommES_ok;
        }
        /// <summary>
        /// Reads the name list from flash section 0x13 in 128-byte steps and shows each entry in a
        /// message box; nothing is returned. Offsets go 00 00, 00 80, 01 00 and on, high byte
        /// first. The loop stops after offset 0xFF80 at the latest, before the offset would need a
        /// third byte.
        /// </summary>
        public void GetListNameFromDevice(ref HardwareCommunicatorClass hardware, ProV3DeviceClass device)
        {
            byte[] recv = new byte[255];


            UInt32 flashOffset = 0;
            bool notTerminated = false;
            List<NameListEntry> paczkiNames = new List<NameListEntry>();
            // notTerminated turns true when reading should stop; the loop runs while it is false.
            while (false==notTerminated)
            {
                Initialize(eCommOrder.CommOrder_ReadFlashSection);
                LoadByte(device.MacByte(0));
                LoadByte(device.MacByte(1));
                LoadByte(device.MacByte(2));
                LoadByte(device.MacByte(3));
                LoadByte(0x13); //PARAM
                LoadByte(Convert.ToByte(flashOffset >> 8));
                LoadByte(Convert.ToByte(flashOffset & 0xFF));
                Send(ref hardware);
                
                    try
                    { 
                    // Reads until a reply with order 0x37 comes. Indexing an empty reply throws,
                    // the catch swallows the exception, and the loop goes on to the next offset.
                    do
                    {
                       recv = ReadCompleteFrame(ref hardware);
                    } while (recv[0] != 0x37);



                    bool status1 = true;
                    bool status2 = true;
                        byte[][] data = new byte[2][];
                        // On DirectUsb the reply carries two 64-byte entries after the order byte.
                        // An entry starting FF FF is skipped and ends reading after this block,
                        // but the other entry of the same block is still kept.
                        if (true == hardware.GetDirectUsbSatus)
                        {
                            data[0] = recv.Skip(1).Take(64).ToArray();
                            data[1] = recv.Skip(65).ToArray();

                            if ((data[0][0] == 0xFF) && (data[0][1] == 0xFF))
                            {
                                status1 = false;
                                notTerminated = true;
                            }
                            if ((data[1][0] == 0xFF) && (data[1][1] == 0xFF))
                            {
                                status2 = false;
                                notTerminated = true;
                            }
                        }
                        else
                        {
                            // Other links stop after the first block.
                            notTerminated = true;
                             data[0] = recv.Skip(1).Take(16).ToArray();
                        }

                    if (true == hardware.GetDirectUsbSatus)
                    {
                        if (status1 == true)
                        {
                            NameListEntry paczkaName = new NameListEntry();
                            paczkaName = NameListEntry.Analyze(data[0]);
                            paczkiNames.Add(paczkaName);
                        }
                        if (status2 == true)
                        {
                            NameListEntry paczkaName = new NameListEntry();
                            paczkaName = NameListEntry.Analyze(data[1]);
                            paczkiNames.Add(paczkaName);
                        }
                    }
                    }
                    catch (Exception e2)
                    {
                        
                    }
                    flashOffset += 128;

                if (flashOffset > 0xFFFF)
                    break;
            }

            foreach (var item in paczkiNames)
            {
                // Each entry is shown with its ToString text, one box at a time.
                MessageBox.Show(item.ToString());
            }
        }
        /// <summary>
        /// Writes nameList to flash section 0x13. An opening frame with the MAC, 0x4A and 0x13
        /// comes first, then the data frames, then a closing frame with 0xB5 and 0x13. Data frames
        /// carry only the offset and data, no MAC, and go out 10 ms apart with no acknowledgement
        /// read; only the opening and closing frames wait for replies.
        /// </summary>
        public void SetListNameToDevice(ref HardwareCommunicatorClass hardware, ProV3DeviceClass device, List<NameListEntry> nameList)
        {
            byte[] recv = new byte[255];


            UInt32 flashOffset = 0;

            List<NameListEntry> paczkiNames = new List<NameListEntry>();
            
                Initialize(eCommOrder.CommOrder_SaveFlashSectionActivate);
                LoadByte(device.MacByte(0));
                LoadByte(device.MacByte(1));
                LoadByte(device.MacByte(2));
                LoadByte(device.MacByte(3));
                LoadByte(0x4A); //BELL
                LoadByte(0x13); //PARAM
                Send(ref hardware);
                // ReadCompleteFrame is repeated until a 0x35 0x55 reply comes. A silent device
                // (an empty reply after 5 s) ends the write before the entries are sent.
                do
                {
                    recv = ReadCompleteFrame(ref hardware);
                } while (recv.Length != 0 && (recv[0] != 0x35 || recv[1] != 0x55));
                if (recv.Length == 0)
                    return;



            // Holds each entry's bytes from PreperToWrite. Buffer.BlockCopy below copies 64 bytes
            // from each, so a shorter array throws ArgumentException.
            List<byte[]> ListOfNameParams = new List<byte[]>();
            foreach (NameListEntry Element in nameList)
            {
                byte[] data = NameListEntry.PreperToWrite(Element);
                ListOfNameParams.Add(data);
            }
            // 64 bytes of 0xFF fill the second half of the last block, and GetListNameFromDevice
            // skips an entry that starts FF FF.
            byte[] EmptyParam = new byte[64];
            for (int i = 0; i < EmptyParam.Length; i++)
            {
                EmptyParam[i] = 0xFF;
            }
            if (true == hardware.GetDirectUsbSatus)
            {
                // On DirectUsb, entries go in pairs, one 128-byte block per pair, rounded up: five
                // entries give three blocks, the last holding entry 4 and the padding. Each frame
                // is SaveFlashSection, the offset high and low, then 128 bytes, 132 bytes before
                // framing.
                for (int i = 0; i < ((ListOfNameParams.Count + 1) / 2); i++)
                {
                    byte[] dataToSend = new byte[128];
                    this.Initialize(eCommOrder.CommOrder_SaveFlashSection);
                    LoadByte(Convert.ToByte(flashOffset >> 8));
                    LoadByte(Convert.ToByte(flashOffset & 0xFF));

                    Buffer.BlockCopy(ListOfNameParams.ElementAt(i * 2), 0, dataToSend, 0,64);
                    if ((i * 2 + 1) < ListOfNameParams.Count)
                    {
                        Buffer.BlockCopy(ListOfNameParams.ElementAt(i * 2 + 1), 0, dataToSend, 64, 64);
                    }
                    else
                        Buffer.BlockCopy(EmptyParam, 0, dataToSend, 64, 64);

                    this.LoadArray(ref dataToSend, 128);
                    flashOffset += 128;
                    this.Send(ref hardware);
                    Thread.Sleep(10);
                }
            }
            else
            {
                // Other links send each 64-byte entry as four 16-byte frames, raising the offset
                // by 16 each time, and write no padding after the last entry.
                foreach (byte[] element in ListOfNameParams)
                {
                    for (int j = 0; j < 64; j += 16)
                    {
                        byte[] dataToSend = new byte[16];
                        this.Initialize(eCommOrder.CommOrder_SaveFlashSection);
                        LoadByte(Convert.ToByte(flashOffset >> 8));
                        LoadByte(Convert.ToByte(flashOffset & 0xFF));
                        Buffer.BlockCopy(element, j, dataToSend, 0, 16);
                        this.LoadArray(ref dataToSend, 16);
                        flashOffset += 16;
                        this.Send(ref hardware);
                        Thread.Sleep(10);

                    }
                }
            }


            // Closing frame, the same shape as the opening one but with 0xB5.
            Initialize(eCommOrder.CommOrder_SaveFlashSectionActivate);
            LoadByte(device.MacByte(0));
            LoadByte(device.MacByte(1));
            LoadByte(device.MacByte(2));
            LoadByte(device.MacByte(3));
            LoadByte(0xB5); //BELL
            LoadByte(0x13); //PARAM
            Send(ref hardware);
            // The closing frame waits for any reply whose order byte is 0x35; without a reply
            // the end message is not shown.
            do
            {
                recv = ReadCompleteFrame(ref hardware);
            } while (recv.Length != 0 && recv[0] != 0x35);
            if (recv.Length == 0)
                return;
            MessageBox.Show("zakończono");

        }



    }
}
