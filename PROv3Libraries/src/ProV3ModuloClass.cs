/*
 * Reads and writes the settings of a panel variant that adds ringing and conversation volumes and
 * three switch bits kept in the shared configuration byte. Incoming frames are decoded by
 * DevAnalyse, and outgoing frames are built by DevPrepareToWrite. Frame 0 carries version and
 * unlock data, frame 1 carries button codes, volumes and lock timing, and frame 2 carries
 * timeouts, the configuration byte, the password and the ring address. Both methods hide the
 * ProV3PanelClass versions with new, so the variant's layout is used only when the object is
 * reached through a ProV3ModuloClass reference.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace PROv3Libraries
{
    /// <summary>
    /// Extends the panel with volume bytes and with bits 0x01, 0x02 and 0x04 of _ConfigBytes; bits
    /// 0x80 and 0x40 are left to the base class.
    /// </summary>
    public class ProV3ModuloClass:ProV3PanelClass
    {
        /// <summary>
        /// Not part of _ConfigBytes; travels as its own byte at payload offset 9 of frame 1.
        /// </summary>
        public byte RingingVolume { get; set; }
        public byte ConversationVolume { get; set; }

        /// <summary>
        /// Bit 0x02 of _ConfigBytes; clearing masks with 0xFD, so 0x07 becomes 0x05 and the other
        /// bits stay as they were.
        /// </summary>
        public bool VoiceCommandsEnable
        {
            get
            {
                if ((_ConfigBytes & 0x02) == 0x02)
                {
                    return true;
                }
                return false;
            }
            set
            {
                if (value == true)
                {
                    _ConfigBytes = (Byte)(_ConfigBytes | 0x02);
                }
                else
                {
                    _ConfigBytes = (Byte)(_ConfigBytes & (Byte)0xFD);
                }
                
            }
        }
        /// <summary>
        /// Bit 0x01 of _ConfigBytes; clearing masks with 0xFE, so 0x03 becomes 0x02.
        /// </summary>
        public bool PanelMasterEnable
        {
            get
            {
                if ((_ConfigBytes & 0x01) == 0x01)
                {
                    return true;
                }
                return false;
            }
            set
            {
                if (value == true)
                {
                    _ConfigBytes = (Byte)(_ConfigBytes | 0x01);
                }
                else
                {
                    _ConfigBytes = (Byte)(_ConfigBytes & (Byte)0xFE);
                }
            }
        }

        /// <summary>
        /// Bit 0x04 of _ConfigBytes; clearing masks with 0xFB, so 0x07 becomes 0x03.
        /// </summary>
        public bool ExternalPowerEnable
        {
            get
            {
                if ((_ConfigBytes & 0x04) == 0x04)
                {
                    return true;
                }
                return false;
            }
            set
            {
                if (value == true)
                {
                    _ConfigBytes = (Byte)(_ConfigBytes | 0x04);
                }
                else
                {
                    _ConfigBytes = (Byte)(_ConfigBytes & (Byte)0xFB);
                }
            }
        }
        public ProV3ModuloClass()
        {

        }
        /// <summary>
        /// The base constructor copies the panel fields and bits 0x80 and 0x40, and the three
        /// setters below add bits 0x01, 0x02 and 0x04 to the copy's _ConfigBytes.
        /// </summary>
        public ProV3ModuloClass(ProV3ModuloClass other):base(other)
        {
            RingingVolume=other.RingingVolume;
            ConversationVolume = other.ConversationVolume;
            VoiceCommandsEnable = other.VoiceCommandsEnable;
            PanelMasterEnable = other.PanelMasterEnable;
            ExternalPowerEnable = other.ExternalPowerEnable;
        }
        /// <summary>
        /// Returns true for frames 0, 1 and 2 and false for any other number, leaving state
        /// unchanged in that case. Unlike the base version, frame 0 does not set DevType here.
        /// </summary>
        public new bool DevAnalyse(ref byte[] sourceArray, byte paramNmbr)
        {
            bool bResult = false;
            switch (paramNmbr)
            {
                case 0:
                    _SoftVer = 0;
                    for (int i = 0; i < Constants.SIZEOF_VER_FLD; i++)
                    {
                        // Builds the version big-endian from the bytes starting at index 1, so the
                        // first byte read ends up as the most significant.
                        _SoftVer = (UInt32)(_SoftVer + ((uint)(sourceArray[1 + i]) << ((Constants.SIZEOF_VER_FLD - 1 - i) * 8)));
                    }
                    // Only bit 0 of byte 4 decides the unlock flag; the other bits of that byte
                    // are ignored.
                    if (1 == (sourceArray[4 + 0] & 0x01))
                    {
                        _FlagUnock = true;

                    }
                    else
                    {
                        _FlagUnock = false;
                    }
                    bResult = true;
                    break;
                case 1:
                    UInt16 temp = 0;
                    // Reads exactly four little-endian codes from bytes 0–7; for example, 0x34
                    // then 0x12 gives 0x1234. Bytes 8 and 10 are skipped.
                    for (int i = 0; i < 8; i = i + 2)
                    {
                        temp = (ushort)sourceArray[i];
                        temp = (ushort)(temp + ((sourceArray[i + 1]) << 8));
                        // Appends to the existing list, so a second frame-1 decode adds four more
                        // codes unless the list was cleared first.
                        ButtonList.Add(temp);
                    }
                    RingingVolume = sourceArray[9];
                    ConversationVolume = sourceArray[11];
                    RingGlobal = sourceArray[12];
                    // The wire holds ten times the stored value, and the division truncates: 45 is
                    // stored as 4 and written back as 40.
                    ElockTime = (byte)(sourceArray[13] / 10);
                    ElockType = (eLockType)sourceArray[14];
                    InputDelay = (byte)(sourceArray[15] / 10);
                    
                    bResult = true;
                    break;
                case 2:
                    RingTimeout = sourceArray[0];
                    TalkTimeout = sourceArray[1];
                    _ConfigBytes = sourceArray[2];
                    _Password = (ushort)sourceArray[3];
                    _Password = (ushort)(_Password + ((sourceArray[4]) << 8));
                    _PasswordToUnlock = _Password;
                    // A five-byte frame 2 leaves _tempByte and the ring address unchanged. A
                    // longer array must hold at least eight bytes, because index 7 is read.
                    if (sourceArray.Length > 5)
                    {
                        _tempByte = sourceArray[5];
                        _InputRingAddress = sourceArray[6];
                        _InputRingAddress = (ushort)(_InputRingAddress + ((sourceArray[7]) << 8));
                    }
                    bResult = true;
                    break;
                default: break;
            }
            return bResult;
        }

        /// <summary>
        /// Every frame starts with four MAC bytes and the frame number; frames other than 1 and 2
        /// get only those five bytes.
        /// </summary>
        public new List<byte> DevPrepareToWrite(byte frameOffset)
        {
            List<byte> output = new List<byte>();
            output.Add(MacByte(0));
            output.Add(MacByte(1));
            output.Add(MacByte(2));
            output.Add(MacByte(3));
            output.Add(frameOffset);
            switch (frameOffset)
            {
                case 1:
                    UInt16 tempUint16 = 0;
                    for (int i = 0; i < ButtonList.Count; i++)
                    {
                        tempUint16 = ButtonList[i];
                        output.Add((byte)(tempUint16 & 0xFF));
                        output.Add((byte)((int)tempUint16 >> 8));
                    }
                    // The 0xFF fillers put the volumes at payload offsets 9 and 11, which matches
                    // DevAnalyse only when ButtonList holds exactly four codes.
                    output.Add((byte)0xFF);
                    output.Add((byte)RingingVolume);
                    output.Add((byte)0xFF);
                    output.Add((byte)ConversationVolume);
                    output.Add(RingGlobal);
                    // The product is cast to a byte, so an ElockTime of 26 gives 260, which wraps
                    // to 4.
                    output.Add((byte)(ElockTime*10));
                    output.Add((byte)ElockType);
                    output.Add((byte)(InputDelay*10));
                    break;
                case 2:
                    output.Add(RingTimeout);
                    output.Add(TalkTimeout);
                    output.Add(_ConfigBytes);
                    output.Add((byte)(_Password & 0xFF));
                    output.Add((byte)((uint)_Password >> 8));
                    output.Add(_tempByte);
                    output.Add((byte)(InputRingAddress & 0xFF));
                    output.Add((byte)(InputRingAddress >> 8));
                    break;

                default: break;
            }
            return output;
        }
        /// <summary>
        /// After the base comparison, checks the volumes and the three local bits. _tempByte and
        /// the other bits of _ConfigBytes are not compared.
        /// </summary>
        public bool Compare(ProV3ModuloClass other)
        {
            bool returnBool = base.Compare(other);
            if (returnBool == true)
            {
                if (RingingVolume != other.RingingVolume) { return false; };
                if (ConversationVolume != other.ConversationVolume) { return false; };
                if (VoiceCommandsEnable != other.VoiceCommandsEnable) { return false; };
                if (PanelMasterEnable != other.PanelMasterEnable) { return false; };
                if (ExternalPowerEnable != other.ExternalPowerEnable) { return false; };
            }
            return returnBool;
        }


        
    }
}
