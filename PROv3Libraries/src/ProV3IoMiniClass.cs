/*
 * Models a PRO-I/O-60 module's settings and converts them to and from the byte frames exchanged
 * with the device. DevAnalyse decodes a received frame into the protected fields,
 * DevPrepareToWrite encodes the same fields back in matching order, and the properties let callers
 * read or change them in between. Compare checks two modules setting by setting. The password,
 * DevType, version, unlock flag and MAC bytes come from ProV3DeviceClass.
 */
using System;
using System.Collections.Generic;

namespace PROv3Libraries
{
    /// <summary>
    /// The PRO-I/O-60 module. Frame 0 identifies it, frame 1 carries every setting (the only
    /// frame WriteDevice writes).
    /// </summary>
    public class ProV3IoMiniClass : ProV3DeviceClass
    {
        #region PROTECTED ATTRIBUTES DATA-MEMBERS
        /// <summary>
        /// Backing fields read and written directly by DevAnalyse and DevPrepareToWrite; the
        /// properties below wrap them with no range checks.
        /// </summary>
        protected UInt16 _AddressGlobal;
        protected Byte _AddressIntercom;
        protected ModeConfigFromDpsw _modeConfigFromDpsw;
        protected ModeOutputMode _modeOutputMode;
        protected ModeOutputStable _modeOutputStable;
        protected ModeOutputWithElock _modeOutputWithElock;
        /// <summary>
        /// Both times are single raw bytes, 0 to 255, received and sent unchanged.
        /// </summary>
        protected Byte _MonostableTime;
        protected Byte _RelayKeppOffSynchronous;
        #endregion

        #region PUBLIC CONSTRUCTORS/DESTRUCTORS
        public ProV3IoMiniClass() : base() { }
        /// <summary>
        /// Copies the nine settings through the properties after the parameterless base constructor
        /// runs; the DevType, version, unlock flag and MAC bytes of other are not copied here.
        /// </summary>
        public ProV3IoMiniClass(ProV3IoMiniClass other)
        {
            this.AddressGlobal = other.AddressGlobal;
            this.AddressIntercom = other.AddressIntercom;
            this.ModeConfigFromDpsw1 = other.ModeConfigFromDpsw1;
            this.ModeOutputMode1 = other.ModeOutputMode1;
            this.ModeOutputStable1 = other.ModeOutputStable1;
            this.ModeOutputWithElock1 = other.ModeOutputWithElock1;
            this.MonostableTime = other.MonostableTime;
            this.RelayKeppOffSynchronous = other.RelayKeppOffSynchronous;
            this.Password = other.Password;
        }
        #endregion

        #region PUBLIC PROPERTIES
        /// <summary>
        /// Each of the four enums names the two states of one bit in frame 1's flag byte: the
        /// member valued 0 when the bit is clear, the member valued 1 when it is set.
        /// </summary>
        public enum ModeConfigFromDpsw
        {
            Memory = 0,
            Dipswitch = 1
        }
        public enum ModeOutputMode
        {
            InputOutput = 0,
            OutputOnly = 1
        }
        public enum ModeOutputStable
        {
            Monostable = 0,
            Bistable = 1
        }
        public enum ModeOutputWithElock
        {
            Disabled = 0,
            Enabled = 1
        }
        public UInt16 AddressGlobal
        {
            get { return _AddressGlobal; }
            set { _AddressGlobal = value; }
        }
        public Byte AddressIntercom
        {
            get { return _AddressIntercom; }
            set { _AddressIntercom = value; }
        }
        public ModeConfigFromDpsw ModeConfigFromDpsw1
        {
            get { return _modeConfigFromDpsw; }
            set { _modeConfigFromDpsw = value; }
        }
        public ModeOutputMode ModeOutputMode1
        {
            get { return _modeOutputMode; }
            set { _modeOutputMode = value; }
        }
        public ModeOutputStable ModeOutputStable1
        {
            get { return _modeOutputStable; }
            set { _modeOutputStable = value; }
        }
        public ModeOutputWithElock ModeOutputWithElock1
        {
            get { return _modeOutputWithElock; }
            set { _modeOutputWithElock = value; }
        }
        public Byte MonostableTime
        {
            get { return _MonostableTime; }
            set { _MonostableTime = value; }
        }
        public Byte RelayKeppOffSynchronous
        {
            get { return _RelayKeppOffSynchronous; }
            set { _RelayKeppOffSynchronous = value; }
        }
        #endregion

        #region PUBLIC METHODS
        /// <summary>
        /// Frame 0: type, version, unlock flag. Frame 1: password and global address (high byte
        /// first), intercom address, mode flags, monostable time, relay keep-off time. Any other
        /// number returns false with nothing changed.
        /// </summary>
        public Boolean DevAnalyse(ref byte[] sourceArray, Byte paramNmbr)
        {
            Boolean retVal = false;
            switch (paramNmbr)
            {
                case 0:
                    // A type byte from another device returns false before any field is touched;
                    // frame 0 needs at least five bytes.
                    if (sourceArray[0] != Convert.ToByte(eDevType.eDT_PRO_IO60)) return false;
                    DevType = eDevType.eDT_PRO_IO60;
                    _SoftVer = 0;
                    // Builds the version high byte first from bytes 1 to 3: bytes 1, 2, 3 give
                    // (1<<16)+(2<<8)+3 = 66051, or 0x010203.
                    for (int i = 0; i < Constants.SIZEOF_VER_FLD; i++)
                    {
                        _SoftVer += ((UInt32)(sourceArray[1 + i]) << ((Constants.SIZEOF_VER_FLD - 1 - i) * 8));
                    }
                    // Only bit 0 of byte 4 counts: 0x03 and 0x01 both set the flag, 0x02 clears
                    // it.
                    if (1 == (sourceArray[4] & 1)) _FlagUnock = true; else _FlagUnock = false;

                    retVal = true;
                    break;
                case 1:
                    // Frame 1 needs at least eight bytes; with fewer, IndexOutOfRangeException is
                    // thrown after the earlier fields are already changed. Password bytes 0x12,
                    // 0x34 give 0x1234 = 4660.
                    _Password = (UInt16)(sourceArray[0] << 8);
                    _Password += (UInt16)((sourceArray[1]) & 0xFF);
                    _AddressGlobal = (UInt16)(sourceArray[2] << 8);
                    _AddressGlobal += (UInt16)((sourceArray[3]) & 0xFF);
                    _AddressIntercom = sourceArray[4];
                    // Byte 5 flags: bit 0 dipswitch, bit 1 output only, bit 2 bistable, bit 3 e-lock.
                    byte tmpByte = sourceArray[5];
                    // Each bit is decoded on its own: flag byte 0x05 gives Dipswitch, InputOutput,
                    // Bistable and Disabled.
                    if ((tmpByte & 0x01) == 0x01) _modeConfigFromDpsw = ModeConfigFromDpsw.Dipswitch; else _modeConfigFromDpsw = ModeConfigFromDpsw.Memory;
                    if ((tmpByte & 0x02) == 0x02) _modeOutputMode = ModeOutputMode.OutputOnly; else _modeOutputMode = ModeOutputMode.InputOutput;
                    if ((tmpByte & 0x04) == 0x04) _modeOutputStable = ModeOutputStable.Bistable; else _modeOutputStable = ModeOutputStable.Monostable;
                    if ((tmpByte & 0x08) == 0x08) _modeOutputWithElock = ModeOutputWithElock.Enabled; else _modeOutputWithElock = ModeOutputWithElock.Disabled;
                    _MonostableTime = sourceArray[6];
                    _RelayKeppOffSynchronous = sourceArray[7];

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
            // For frame 1 the list ends up 5 + 8 = 13 bytes long.
            retVal.Add(frameOffset);

            if (frameOffset == 1)
            {
                // High byte first, as DevAnalyse reads it: password 4660 (0x1234) goes out as
                // 0x12, then 0x34.
                retVal.Add((byte)(_Password >> 8));
                retVal.Add((byte)(_Password & 0xFF));
                retVal.Add((byte)(_AddressGlobal >> 8));
                retVal.Add((byte)(_AddressGlobal & 0xFF));
                retVal.Add(_AddressIntercom);
                // Rebuilds the flag byte bit for bit as DevAnalyse reads it: Dipswitch with
                // Bistable gives 0x01 + 0x04 = 0x05, and the upper four bits are always 0.
                Byte flagsByte = 0;
                if (_modeConfigFromDpsw == ModeConfigFromDpsw.Dipswitch) flagsByte += 0x01;
                if (_modeOutputMode == ModeOutputMode.OutputOnly) flagsByte += 0x02;
                if (_modeOutputStable == ModeOutputStable.Bistable) flagsByte += 0x04;
                if (_modeOutputWithElock == ModeOutputWithElock.Enabled) flagsByte += 0x08;
                retVal.Add(flagsByte);
                retVal.Add(_MonostableTime);
                retVal.Add(_RelayKeppOffSynchronous);
            }
            return retVal;
        }

        /// <summary>
        /// Checks the nine settings in order and returns false at the first difference; type,
        /// version, unlock flag and MAC are not compared. A null other throws on the first access,
        /// and the catch turns that into false.
        /// </summary>
        public Boolean Compare(ProV3IoMiniClass other)
        {
            try
            {
                if (AddressGlobal != other.AddressGlobal) return false;
                else if (AddressIntercom != other.AddressIntercom) return false;
                else if (ModeConfigFromDpsw1 != other.ModeConfigFromDpsw1) return false;
                else if (ModeOutputMode1 != other.ModeOutputMode1) return false;
                else if (ModeOutputStable1 != other.ModeOutputStable1) return false;
                else if (ModeOutputWithElock1 != other.ModeOutputWithElock1) return false;
                else if (MonostableTime != other.MonostableTime) return false;
                else if (RelayKeppOffSynchronous != other.RelayKeppOffSynchronous) return false;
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
