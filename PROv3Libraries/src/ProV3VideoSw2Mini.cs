/*
 * Models a PRO-VIDEO-SW2-60 switch's settings and converts them to and from device byte frames.
 * DevAnalyse fills the protected fields from a received frame, DevPrepareToWrite encodes them back
 * in the same order, and Compare checks them one by one. The password, DevType, version, unlock
 * flag and MAC bytes come from ProV3DeviceClass.
 */
using System;
using System.Collections.Generic;

namespace PROv3Libraries
{
    /// <summary>
    /// The PRO-VIDEO-SW2-60 video switch. Frame 0 identifies it, frame 1 carries every setting
    /// (the only frame WriteDevice writes).
    /// </summary>
    public class ProV3VideoSw2Mini : ProV3DeviceClass
    {
        #region PROTECTED ATTRIBUTES DATA-MEMBERS
        /// <summary>
        /// Set by DevAnalyse from frame 1 and sent back unchanged by DevPrepareToWrite; the
        /// properties add no range checks.
        /// </summary>
        protected UInt16 _AddressGlobal;
        protected Byte _SwitchNumber;
        protected ModeConfigFromDpsw _modeConfigFromDpsw;
        #endregion

        #region PUBLIC CONSTRUCTORS/DESTRUCTORS
        public ProV3VideoSw2Mini() : base() { }
        /// <summary>
        /// Copies the three settings and the password; DevType, version, unlock flag and MAC bytes
        /// stay as the implicitly called parameterless base constructor leaves them.
        /// </summary>
        public ProV3VideoSw2Mini(ProV3VideoSw2Mini other)
        {
            this.AddressGlobal = other.AddressGlobal;
            this.SwitchNumber = other.SwitchNumber;
            this.ModeConfigFromDpsw1 = other.ModeConfigFromDpsw1;
            this.Password = other.Password;
        }
        #endregion

        #region PUBLIC PROPERTIES
        public enum ModeConfigFromDpsw
        {
            Memory = 0,
            Dipswitch = 1
        }
        public UInt16 AddressGlobal
        {
            get { return _AddressGlobal; }
            set { _AddressGlobal = value; }
        }
        public Byte SwitchNumber
        {
            get { return _SwitchNumber; }
            set { _SwitchNumber = value; }
        }
        public ModeConfigFromDpsw ModeConfigFromDpsw1
        {
            get { return _modeConfigFromDpsw; }
            set { _modeConfigFromDpsw = value; }
        }
        #endregion

        #region PUBLIC METHODS
        /// <summary>
        /// Frame 0: type, version, unlock flag. Frame 1: password and global address (high byte
        /// first), switch number, flags (bit 0 dipswitch). Any other number returns false with
        /// nothing changed.
        /// </summary>
        public Boolean DevAnalyse(ref byte[] sourceArray, Byte paramNmbr)
        {
            Boolean retVal = false;
            switch (paramNmbr)
            {
                case 0:
                    // A type byte from any other device returns false before anything changes;
                    // frame 0 needs at least five bytes.
                    if (sourceArray[0] != Convert.ToByte(eDevType.eDT_VideoSW2Mini)) return false;
                    DevType = eDevType.eDT_VideoSW2Mini;
                    _SoftVer = 0;
                    // Bytes 1 to 3 form the version high byte first: 0x02, 0x00, 0x05 give
                    // 0x020005 = 131077.
                    for (int i = 0; i < Constants.SIZEOF_VER_FLD; i++)
                    {
                        _SoftVer += ((UInt32)(sourceArray[1 + i]) << ((Constants.SIZEOF_VER_FLD - 1 - i) * 8));
                    }
                    if (1 == (sourceArray[4] & 1)) _FlagUnock = true; else _FlagUnock = false;

                    retVal = true;
                    break;
                case 1:
                    // Frame 1 needs at least six bytes; with fewer, IndexOutOfRangeException is
                    // thrown after the earlier fields are already set.
                    _Password = (UInt16)(sourceArray[0] << 8);
                    _Password += (UInt16)((sourceArray[1]) & 0xFF);
                    _AddressGlobal = (UInt16)(sourceArray[2] << 8);
                    _AddressGlobal += (UInt16)((sourceArray[3]) & 0xFF);
                    _SwitchNumber = sourceArray[4];
                    // Only bit 0 of byte 5 is read, so 0xFF and 0x01 both select Dipswitch.
                    if ((sourceArray[5] & 0x01) == 0x01) _modeConfigFromDpsw = ModeConfigFromDpsw.Dipswitch; else _modeConfigFromDpsw = ModeConfigFromDpsw.Memory;

                    retVal = true;
                    break;
                default: break;
            }
            return retVal;
        }

        /// <summary>
        /// Builds a write frame: four MAC bytes, the frame number, then frame 1's payload in the
        /// order DevAnalyse reads it. Any other number gives only the five-byte header.
        /// </summary>
        public List<Byte> DevPrepareToWrite(Byte frameOffset)
        {
            List<Byte> retVal = new List<byte>();
            retVal.Add(MacByte(0));
            retVal.Add(MacByte(1));
            retVal.Add(MacByte(2));
            retVal.Add(MacByte(3));
            retVal.Add(frameOffset);

            if (frameOffset == 1)
            {
                retVal.Add((byte)(_Password >> 8));
                retVal.Add((byte)(_Password & 0xFF));
                retVal.Add((byte)(_AddressGlobal >> 8));
                retVal.Add((byte)(_AddressGlobal & 0xFF));
                retVal.Add(_SwitchNumber);
                // Writes only 0x00 or 0x01, so any other bits of byte 5 go out as 0; frame 1
                // totals 5 + 6 = 11 bytes.
                if (_modeConfigFromDpsw == ModeConfigFromDpsw.Dipswitch) retVal.Add(0x01); else retVal.Add(0x00);
            }
            return retVal;
        }

        /// <summary>
        /// Returns false at the first differing setting, checking AddressGlobal, SwitchNumber, mode
        /// and Password in that order; a null other throws inside the try and yields false.
        /// </summary>
        public Boolean Compare(ProV3VideoSw2Mini other)
        {
            try
            {
                if (AddressGlobal != other.AddressGlobal) return false;
                else if (SwitchNumber != other.SwitchNumber) return false;
                else if (ModeConfigFromDpsw1 != other.ModeConfigFromDpsw1) return false;
                else if (Password != other.Password) return false;
                else return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
    }
}
