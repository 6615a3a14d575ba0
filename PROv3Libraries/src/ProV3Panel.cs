/*
 * Holds the panel settings and converts them to and from numbered frames: frame 0 carries version
 * and unlock data, frame 1 carries button codes and lock timing, and frame 2 carries timeouts, the
 * configuration byte, the password and the ring address. _ConfigBytes is a bit map shared with
 * subclasses. This class uses bits 0x80 and 0x40, ProV3PanelZSClass adds 0x20 and 0x10, and other
 * subclasses can claim lower bits. ProV3PanelZSClass hides DevAnalyse and DevPrepareToWrite with
 * new for a layout that holds two buttons. Copy constructors and Compare chain through the base,
 * so each level handles only its own fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PROv3Libraries
{
    /// <summary>
    /// Frame offsets in DevAnalyse count from the first payload byte, which is the byte after the
    /// five-byte header that DevPrepareToWrite puts in front.
    /// </summary>
    public class ProV3PanelClass : ProV3DeviceClass
    {
        /// <summary>
        /// Decoded straight from a byte, so a value above 2 becomes an unnamed enum value and is
        /// written back unchanged.
        /// </summary>
        public enum eLockType { lt_electroLock, lt_relay, lt_reversed };
        private eLockType _eThisLockType;
        public byte RingGlobal
        {
            get
            {
                return (byte)_RingGlobal;
            }
            set
            {
                _RingGlobal = value;
            }
        }
        public byte ElockTime
        {
            get
            {
                return (byte)(_ElockTime);
            }
            set
            {
                _ElockTime = value;
            }
        }
        public ProV3PanelClass.eLockType ElockType
        {
            get
            {
                return _eThisLockType;
            }
            set
            {
                _eThisLockType = value;
            }
        }
        public byte InputDelay
        {
            get
            {
                return (byte)(_InputDelay);
            }
            set
            {
                _InputDelay = value;
            }
        }
        public byte RingTimeout
        {
            get
            {
                return (byte)(_RingTimeout);
            }
            set
            {
                _RingTimeout = value;
            }
        }
        public byte TalkTimeout
        {
            get
            {
                return (byte)(_TalkTimeout);
            }
            set
            {
                _TalkTimeout = value;
            }
        }

        /// <summary>
        /// These defaults stand until a frame-1 or frame-2 decode overwrites them.
        /// </summary>
        private byte _RingGlobal = 1;
        private byte _ElockTime = 4;

        /// <summary>
        /// Public bit map that is decoded whole from frame 2. Each bool property reads or sets one
        /// bit, so setting one flag leaves the others intact.
        /// </summary>
        public byte _ConfigBytes = 0x00;
        /// <summary>
        /// Passed through from frame-2 offset 5 and written back as it is. It is not copied by the
        /// copy constructor and not checked by Compare.
        /// </summary>
        public byte _tempByte = 0x00;


        #region Panel Parameters
        private byte _InputDelay = 0;
        private byte _RingTimeout = 45;
        private byte _TalkTimeout = 240;

        /// <summary>
        /// Button codes in frame order; decoding appends to this list and encoding writes each
        /// entry as two bytes.
        /// </summary>
        private List<UInt16> _buttonList = new List<UInt16>();

        /// <summary>
        /// The setter replaces the list reference itself, so the caller and the object then share
        /// one list.
        /// </summary>
        public List<UInt16> ButtonList { get { return _buttonList; } set { _buttonList = value; } }
        /// <summary>
        /// Bit 0x80 of _ConfigBytes; clearing masks with 0x7F, so 0xC0 becomes 0x40.
        /// </summary>
        public bool ResetDisabled
        {
            get
            {
                if ((_ConfigBytes & 0x80) == 0x80)
                {
                    return true;
                }
                return false;
            }
            set
            {
                if (value == true)
                {
                    _ConfigBytes = (Byte)(_ConfigBytes | 0x80);
                }
                else
                {
                    _ConfigBytes = (Byte)(_ConfigBytes & (Byte)0x7F);
                }
            }
        }
        /// <summary>
        /// Bit 0x40 of _ConfigBytes; clearing masks with 0xBF, so 0xC0 becomes 0x80.
        /// </summary>
        public bool InputType
        {
            get
            {
                if ((_ConfigBytes & 0x40) == 0x40)
                {
                    return true;
                }
                return false;
            }
            set
            {
                if (value == true)
                {
                    _ConfigBytes = (Byte)(_ConfigBytes | 0x40);
                }
                else
                {
                    _ConfigBytes = (Byte)(_ConfigBytes & (Byte)0xBF);
                }
            }
        }
        public UInt16 InputRingAddress
        {
            get
            {
                return _InputRingAddress;
            }
            set
            {
                _InputRingAddress = value;
            }
        }
        /// <summary>
        /// Public, so DevAnalyse can assemble it byte by byte; the property above reads and writes
        /// the same field.
        /// </summary>
        public UInt16 _InputRingAddress = 0;
        private bool _InputType;

        #endregion
        public ProV3PanelClass()
        {

        }       
        /// <summary>
        /// ButtonList is copied into a new list, so the copy and the source do not share one list.
        /// </summary>
        public ProV3PanelClass(ProV3PanelClass other)
        {
            // No base constructor is chained. Bits 0x80 and 0x40 are the only parts of
            // _ConfigBytes copied here, and subclass constructors copy their own bits after this
            // one runs.
            RingGlobal = other.RingGlobal;
            ElockTime = other.ElockTime;
            ElockType = other.ElockType;
            InputDelay = other.InputDelay;
            RingTimeout = other.RingTimeout;
            TalkTimeout = other.TalkTimeout;
            ResetDisabled = other.ResetDisabled;
            InputDelay = other.InputDelay;
            InputRingAddress = other.InputRingAddress;
            ButtonList = other.ButtonList == null ? null : new List<UInt16>(other.ButtonList);
            InputType = other.InputType;
            Password = other.Password;
        }
        /// <summary>
        /// Returns true for frames 0, 1 and 2 and false for any other number. Frames are decoded
        /// independently, so any order works, but every call to frame 1 adds to ButtonList.
        /// </summary>
        public bool DevAnalyse(ref byte[] sourceArray, byte paramNmbr)
        {
            bool bResult = false;
            switch (paramNmbr)
            {
                case 0:
                    // Frame 0 of the base layout also sets the device type from byte 0, before the
                    // version bytes.
                    DevType = (eDevType)sourceArray[0];
                    _SoftVer = 0;
                    for (int i = 0; i < Constants.SIZEOF_VER_FLD; i++)
                    {
                        // Builds the version big-endian: each byte after the type byte is shifted
                        // by eight bits less than the one before it.
                        _SoftVer = (UInt32)(_SoftVer + ((uint)(sourceArray[1 + i]) << ((Constants.SIZEOF_VER_FLD - 1 - i) * 8)));
                    }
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
                    // Reads six little-endian codes from bytes 0–11, so the timing bytes start at
                    // offset 12.
                    for (int i = 0; i < 12; i = i + 2)
                    {
                        temp = (ushort)sourceArray[i];
                        temp = (ushort)(temp + ((sourceArray[i + 1]) << 8));
                        _buttonList.Add(temp);
                    }
                    _RingGlobal = sourceArray[12];
                    // The wire value is ten times the stored one; for example, 40 is stored as 4,
                    // and 47 is also stored as 4.
                    _ElockTime = (byte)(sourceArray[13] / 10);
                    _eThisLockType = (eLockType)sourceArray[14];
                    _InputDelay = (byte)(sourceArray[15] / 10);

                    bResult = true;
                    break;
                case 2:
                    _RingTimeout = sourceArray[0];
                    _TalkTimeout = sourceArray[1];
                    // The whole configuration byte is taken as it is, so every flag property,
                    // including those of subclasses, sees the device's bits.
                    _ConfigBytes = sourceArray[2];
                    // Assembled little-endian from bytes 3 and 4, and also saved as the unlock
                    // password.
                    _Password = (ushort)sourceArray[3];
                    _Password = (ushort)(_Password + ((sourceArray[4]) << 8));
                    _PasswordToUnlock = _Password;
                    // The short five-byte form leaves _tempByte and the ring address as they were;
                    // a longer form must hold at least eight bytes.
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
        /// Output layout: four MAC bytes, the frame number, then the payload. Frame 1 matches
        /// DevAnalyse offsets only when ButtonList holds six codes.
        /// </summary>
        public List<byte> DevPrepareToWrite(byte frameOffset)
        {
            List<byte> output = new List<byte>();
            output.Add(MacByte(0));
            output.Add(MacByte(1));
            output.Add(MacByte(2));
            output.Add(MacByte(3));
            output.Add((byte)frameOffset);
            switch (frameOffset)
            {
                case 1:
                    UInt16 tempUint16 = 0;
                    // The count comes from ButtonList and the items from _buttonList, which is the
                    // same list; each code is written low byte first.
                    for (int i = 0; i < ButtonList.Count; i++)
                    {
                        tempUint16 = _buttonList[i];
                        output.Add((byte)(tempUint16 & 0xFF));
                        output.Add((byte)((int)tempUint16 >> 8));
                    }
                    output.Add((byte)_RingGlobal);
                    // Multiplied back to the wire scale and cast to a byte, so values above 25
                    // wrap; for example, 26 gives 4.
                    output.Add((byte)(_ElockTime*10));
                    output.Add((byte)_eThisLockType);
                    output.Add((byte)(_InputDelay*10));
                    break;
                case 2:
                    output.Add((byte)_RingTimeout);
                    output.Add((byte)_TalkTimeout);
                    output.Add((byte)_ConfigBytes);
                    output.Add((byte)(_Password & 0xFF));
                    // High byte of the password, the second half of its little-endian pair.
                    output.Add((byte)((uint)_Password >> 8));
                    output.Add((byte)_tempByte);
                    output.Add((byte)(_InputRingAddress & 0xFF));
                    output.Add((byte)(_InputRingAddress >> 8));
                    break;

                default: break;
            }
            return output;

        }
        /// <summary>
        /// Stops at the first field that differs. Only bits 0x80 and 0x40 of _ConfigBytes are
        /// checked; subclasses compare their own bits after calling this method.
        /// </summary>
        public bool Compare(ProV3PanelClass other)
        {
            bool returnBool = true;
            if (RingGlobal != other.RingGlobal) { return false; };
            if (ElockTime != other.ElockTime) { return false; };
            if (ElockType != other.ElockType) { return false; };
            if (InputDelay != other.InputDelay) { return false; };
            if (RingTimeout != other.RingTimeout) { return false; };
            if (TalkTimeout != other.TalkTimeout) { return false; };
            if (ResetDisabled != other.ResetDisabled) { return false; };
            if (InputDelay != other.InputDelay) { return false; };
            if (InputRingAddress != other.InputRingAddress) { return false; };
            // Compares list contents, so two separately read lists with equal codes count as equal.
            if (ButtonList != other.ButtonList && (ButtonList == null || other.ButtonList == null || !ButtonList.SequenceEqual(other.ButtonList))) { return false; };
            if (InputType != other.InputType) { return false; };
            if (Password != other.Password) { return false; };

            return returnBool;
        }


    }
    /// <summary>
    /// Adds bits 0x20 and 0x10 of _ConfigBytes and a frame-1 layout that holds two button codes
    /// followed by eight padding bytes.
    /// </summary>
    public class ProV3PanelZSClass : ProV3PanelClass
    {
        /// <summary>
        /// Bit 0x20. Setting it clears the bit and then adds 0x20, which gives the same result as
        /// OR: 0x25 becomes 0x05 and then 0x25 again.
        /// </summary>
        public bool LockCodeChange
        {
            get
            {
                if ((_ConfigBytes & 0x20) == 0x20)
                {
                    return true;
                }
                return false;
            }
            set
            {
                if (value == true)
                {
                    _ConfigBytes = (byte)(0x20 + (0xDF & _ConfigBytes));
                }
                else
                {
                    _ConfigBytes = (byte)(0xDF & _ConfigBytes);
                }
            }
        }
        /// <summary>
        /// Bit 0x10, set and cleared in the same way as LockCodeChange, with 0xEF as the mask.
        /// </summary>
        public bool CallFromKeyboard
        {
            get
            {
                if ((_ConfigBytes & 0x10) == 0x10)
                {
                    return true;
                }
                return false;
            }
            set
            {
                if (value == true)
                {
                    _ConfigBytes = (byte)(0x10 + (0xEF & _ConfigBytes));
                }
                else
                {
                    _ConfigBytes = (byte)(0xEF & _ConfigBytes);
                }
            }
        }
        public ProV3PanelZSClass()
        {

        }
        /// <summary>
        /// The base constructor copies the panel fields and bits 0x80 and 0x40, and the two setters
        /// then copy bits 0x20 and 0x10.
        /// </summary>
        public ProV3PanelZSClass(ProV3PanelZSClass other):base(other)
        {
            LockCodeChange = other.LockCodeChange;
            CallFromKeyboard = other.CallFromKeyboard;
        }
        /// <summary>
        /// Hides the base decoder only for calls made through a ProV3PanelZSClass reference; unlike
        /// the base version, frame 0 does not set DevType.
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
                        _SoftVer = (UInt32)(_SoftVer + ((uint)(sourceArray[1 + i]) << ((Constants.SIZEOF_VER_FLD - 1 - i) * 8)));
                    }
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
                    // Reads two codes from bytes 0–3. Bytes 4–11 are skipped, and the timing bytes
                    // are still read from offset 12.
                    for (int i = 0; i < 4; i = i + 2)
                    {
                        temp = (ushort)sourceArray[i];
                        temp = (ushort)(temp + ((sourceArray[i + 1]) << 8));
                        ButtonList.Add(temp);
                    }
                    RingGlobal = sourceArray[12];
                    ElockTime = (byte)(sourceArray[13] / 10);
                    ElockType = (eLockType)sourceArray[14];
                    // The wire value is ten times the stored one, and the division truncates.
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
        /// Frames other than 1 and 2 produce only the five-byte header.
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
                    // Eight zero bytes fill offsets 4–11, so with two buttons the timing bytes
                    // land at offset 12, where DevAnalyse reads them.
                    byte[] zerosArray=new byte[8];
                    output.AddRange(zerosArray);
                    output.Add(RingGlobal);
                    output.Add((byte)(ElockTime * 10));
                    output.Add((byte)ElockType);
                    output.Add((byte)(InputDelay * 10));
                    break;
                case 2:
                    output.Add(RingTimeout);
                    output.Add(TalkTimeout);
                    output.Add(_ConfigBytes);
                    output.Add((byte)(_Password & 0xFF));
                    output.Add((byte)((uint)_Password >> 8));
                    // A zero is written where the base class writes _tempByte, so a value decoded
                    // from offset 5 is not sent back.
                    output.Add((byte)0x00);
                    output.Add((byte)(InputRingAddress & 0xFF));
                    output.Add((byte)(InputRingAddress >> 8));
                    break;
                default: break;
            }
            return output;
        }
        /// <summary>
        /// After the base checks, compares bits 0x20 and 0x10; a false result from the base is
        /// returned without these checks.
        /// </summary>
        public bool Compare(ProV3PanelZSClass other)
        {
            bool returnBool = base.Compare(other);
            if (returnBool == true)
            {
                if (LockCodeChange != other.LockCodeChange) { return false; };
                if (CallFromKeyboard != other.CallFromKeyboard) { return false; };
            }
            return returnBool;
        }
    }
}
