/*
 * Loads a firmware image made of 16-byte blocks from disk, reads the device type and version from
 * its 64-byte header, and then pushes the remaining blocks to a device through a
 * CommunicationClass and HardwareCommunicatorClass pair. OpenFile must succeed before
 * LoadFirmwareToDevice, because it fills the block list, the block count and the type and version
 * that the load sequence sends. The load is one blocking sequence with fixed sleeps between
 * frames: an unlock or tunnel close, a config frame announcing type, version and block count, one
 * frame per block, and a closing config frame.
 */
using HardwareCommunicator;
using System;
using System.Collections.Generic;
using System.IO;

namespace PROv3Libraries
{
    public class FirmwareClass
    {
        public bool OpenFile(string path)
        {
            // The block list and the sent counter are reset first, so blocks from an earlier file
            // are never mixed with this one.
            blocksLoadedFromFile.Clear();
            _numberOfSendedBlocks = 0;
            BinaryReader binaryReader;
            try
            {
                binaryReader = new BinaryReader(File.Open(path, FileMode.Open));
                // The image must be whole 16-byte blocks: an 80-byte file passes with 5 blocks,
                // and a 70-byte file is rejected.
                if (binaryReader.BaseStream.Length % 16 != 0)
                {
                    binaryReader.Close();
                    return false;
                }
                numberOfBytesInFile = (ushort)binaryReader.BaseStream.Length;
                _numberOfBlocksInFile = (ushort)(binaryReader.BaseStream.Length / 16);
                // checksum is a byte sum over every byte of the file, header included, wrapping at
                // 256, so bytes 0xF0 and 0x20 give 0x10.
                checksum = 0;
//  Wczytywanie pliku z pamięci do klasy
                for(ushort i=0;i <_numberOfBlocksInFile;i++)
                {
                    List<byte> blockInListForm = new List<byte>();
                    for (ushort j = 0; j < 16; j++)
                    {
                        byte b = binaryReader.ReadByte();
                        checksum += b;
                        blockInListForm.Add(b);
                    }
                    blocksLoadedFromFile.Add(blockInListForm);
                }
                // ReadHeader looks only at the first four blocks, so the whole file must already
                // be split into blocks.
                if (!ReadHeader())
                {
                    binaryReader.Close();
                    return false;
                }
            }
            catch
            {
                // Any open or read error, including a file shorter than the header, ends here as
                // false.
                return false;
            }
            // The four header blocks (64 bytes) are dropped so that index 0 is the first firmware
            // block; an 80-byte file leaves 1 block to send.
            blocksLoadedFromFile.RemoveAt(0);
            blocksLoadedFromFile.RemoveAt(0);
            blocksLoadedFromFile.RemoveAt(0);
            blocksLoadedFromFile.RemoveAt(0);
            _numberOfBlocksInFile -= 4;

            binaryReader.Close();
            return true;
        }
        public void LoadFirmwareToDevice(CommunicationClass communicator, ref HardwareCommunicatorClass sender)
        {
            _numberOfSendedBlocks = 0;
            // USB devices only need the tunnel closed and the answer mode switched to direct USB,
            // while other types get an unlock order with bytes 0x11, 0x00, 0x00. The 500 ms sleep
            // gives the device time before the bootloader config frame.
            if(supportedDevType == ProV3DeviceClass.eDevType.eDT_PRO_USB)
            {
                sender.GetConnectedUsbDevices = HardwareCommunicatorClass.eCheckerAnswer.eCA_DirectUsb;
                communicator.CloseTunnel(ref sender);
                System.Threading.Thread.Sleep(500);
            }
            else
            {
                communicator.Initialize(CommunicationClass.eCommOrder.CommOrder_UnlockDevice);
                communicator.LoadByte(0x11);
                communicator.LoadByte(0x00);
                communicator.LoadByte(0x00);
                communicator.Send(ref sender);
                System.Threading.Thread.Sleep(500);
            }
            // The config frame carries the device type, the fixed byte 0xB5, the three version
            // bytes from the header, and the data block count high byte first; version 0x010203 is
            // sent as 01 02 03, and 300 blocks as 0x01 0x2C.
            communicator.Initialize(CommunicationClass.eCommOrder.CommOrder_BootloaderConfig);
            communicator.LoadByte((byte)supportedDevType);
            communicator.LoadByte(0xB5);/* 0xB5 hex = 181 dec*/
            communicator.LoadByte((byte)(versionBinary >> 16 & 0xFFul));
            communicator.LoadByte((byte)(versionBinary >> 8 & 0xFFul));
            communicator.LoadByte((byte)(versionBinary & 0xFFul));
            communicator.LoadByte((byte)(_numberOfBlocksInFile >> 8 & 0xFF));
            communicator.LoadByte((byte)(_numberOfBlocksInFile & 0xFF));
            communicator.Send(ref sender);
            
            System.Threading.Thread.Sleep(500);

            byte[] output = blocksLoadedFromFile[_numberOfSendedBlocks].ToArray();
            _numberOfSendedBlocks = 0;
            // Each frame holds the device type, the block index high byte first, and that block's
            // 16 bytes, so the device can place blocks by index.
            while (_numberOfSendedBlocks < _numberOfBlocksInFile)
            {
                output = blocksLoadedFromFile[_numberOfSendedBlocks].ToArray();
                communicator.Initialize(CommunicationClass.eCommOrder.CommOrder_BootloaderLoad);
                communicator.LoadByte((byte)supportedDevType);
                communicator.LoadByte((byte)(_numberOfSendedBlocks >> 8 & 0xFF));
                communicator.LoadByte((byte)(_numberOfSendedBlocks & 0xFF));
                communicator.LoadArray(ref output, 16);
                communicator.Send(ref sender);

                if (sender.GetProUsbSTStatus || supportedDevType == ProV3DeviceClass.eDevType.eDT_PRO_USB) //zwiększenie szybkości ładowania, gdyż tryb USB oraz out SetStStatus nie czyta poleceń zwrotnych
                {
                    System.Threading.Thread.Sleep(1);
                }
                else
                {
                    System.Threading.Thread.Sleep(100);
                }
                _numberOfSendedBlocks++;
            }
            // After the last block, a config frame with the byte 0x4A ends the sequence.
            System.Threading.Thread.Sleep(100);
            communicator.Initialize(CommunicationClass.eCommOrder.CommOrder_BootloaderConfig);
            communicator.LoadByte((byte)supportedDevType);
            communicator.LoadByte(0x4A);
            communicator.Send(ref sender);
            System.Threading.Thread.Sleep(200);
        }
        private bool ReadHeader()
        {
            // The 64-byte table joins the four header blocks, so a tag may cross a block boundary.
            byte[] tableToCheck = new byte[64];
            bool devTypeIdentified = false;
            bool versionIdentified = false;
            try
            {
                for (int ii = 0; ii < 4; ii++)
                {
                    System.Buffer.BlockCopy(blocksLoadedFromFile[ii].ToArray(), 0, tableToCheck, ii * 16, 16);
                }
                // The scan looks for ASCII tags: 'Dev' followed by one type byte, and 'Ver'
                // followed by three version bytes, high first. It returns as soon as both have
                // been seen. A header missing either tag gives false, and a tag too near the end
                // makes the index run past 63, which throws and is caught as false.
                for (int j = 0; j < 64; j++)
                {
                    if (tableToCheck[j] == 'D' && tableToCheck[j + 1] == 'e' && tableToCheck[j + 2] == 'v')
                    {
                        supportedDevType = (ProV3DeviceClass.eDevType)tableToCheck[j + 3];
                        devTypeIdentified = true;
                    }
                    else if (tableToCheck[j] == 'V' && tableToCheck[j + 1] == 'e' && tableToCheck[j + 2] == 'r')
                    {
                        UInt32 verNoConv = ((UInt32)(tableToCheck[j + 3]) << 16);
                        verNoConv += (UInt32)(tableToCheck[j + 4] << 8);
                        verNoConv += tableToCheck[j + 5];
                        versionBinary = verNoConv;
                        versionIdentified = true;
                    }
                    if (devTypeIdentified && versionIdentified)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }

        }
        /// <summary>
        /// These are read-only outside the class and hold what the last OpenFile and ReadHeader
        /// found.
        /// </summary>
        public ProV3DeviceClass.eDevType supportedDevType { get; private set; }
        /// <summary>
        /// After a successful open, this counts data blocks only, with the four header blocks
        /// excluded.
        /// </summary>
        public ushort numberOfBlocksInFile { get { return _numberOfBlocksInFile; } }
        public ushort numberOfBytesInFile { get; private set; }
        /// <summary>
        /// This counts frames sent by LoadFirmwareToDevice and equals numberOfBlocksInFile when its
        /// loop ends.
        /// </summary>
        public ushort numberOfSendedBlocks { get { return _numberOfSendedBlocks; } }
        public byte checksum { get; private set; }

        /// <summary>
        /// Each inner list holds exactly 16 bytes, as OpenFile reads them.
        /// </summary>
        private List<List<byte>> blocksLoadedFromFile = new List<List<byte>>();

        private UInt32 _versionBinary;
        public UInt32 versionBinary
        {
            get
            {
                return _versionBinary;
            }
            private set
            {
                // Setting the version also rebuilds versionText as dotted decimal bytes, so
                // 0x010203 becomes "1.2.3".
                _versionBinary = value;
                _versionText = Convert.ToString((_versionBinary >> 16) & 0xFFul);
                _versionText += ".";
                _versionText += Convert.ToString((_versionBinary >> 8) & 0xFFul);
                _versionText += ".";
                _versionText += Convert.ToString(_versionBinary & 0xFFul);
            }
        }
        string _versionText;
        public string versionText
        {
            get
            {
                return _versionText;
            }
            private set
            {
                _versionText = value;
            }
        }
        ushort _numberOfSendedBlocks;
        ushort _numberOfBlocksInFile;
    }
}
