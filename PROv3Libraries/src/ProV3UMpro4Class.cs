/*
 * Holds the configuration of an eDT_UMPRO4 device (addresses, ring types, password, feature flags
 * and conversation time) and converts it to and from numbered byte frames. DevAnalyse decodes
 * frame 0 (identity and version), frame 1 (main settings) or frame 2 (conversation time) into the
 * protected fields. DevPrepareToWrite writes frames 1 and 2 back in the same byte positions.
 * Compare and the copy constructor cover the same set of properties. ProV3Mpro7Class derives from
 * this class and reuses these fields with its own frame layouts.
 */
using System;
using System.Collections.Generic;

namespace PROv3Libraries
{
    public class ProV3UMpro4Class : ProV3DeviceClass
    {
        #region PROTECTED ATTRIBUTES DATA-MEMBERS
        /// <summary>
        /// Frame 0 fills only the low 10 bits while frame 1 supplies all 16, so whichever frame is
        /// decoded last decides the value.
        /// </summary>
        protected UInt16 _Address;
        /// <summary>
        /// Only bits 1–0 are taken from received frames.
        /// </summary>
        protected Byte _IntercomAddress;
        protected Boolean _IntercomNew;
        protected Byte _RingGlobalType;
        protected Byte _RingIntercomType;
        /// <summary>
        /// Mirrors bit 0 of the flags byte: 1 means Dipswitch, 0 means Memory.
        /// </summary>
        protected ModeConfigFromDpsw _modeConfigFromDpsw;
        protected Boolean _abilityToAutoOpening;
        protected Boolean _abilityToPreview;
        protected Boolean _enableAutoOpening;
        protected Boolean _enablePreview;
        protected Boolean _enableAutoCallEnd;
        protected Byte _ConversationTime;
        #endregion

        #region PUBLIC CONSTRUCTORS/DESTRUCTORS
        public ProV3UMpro4Class() : base() { }
        /// <summary>
        /// No base copy constructor is called, so Password is the only inherited value carried
        /// over; the rest of the base starts from its default constructor.
        /// </summary>
        public ProV3UMpro4Class(ProV3UMpro4Class other)
        {
            this.AbilityToAutoOpening = other.AbilityToAutoOpening;
            this.AbilityToPreview = other.AbilityToPreview;
            this.EnableAutoOpening = other.EnableAutoOpening;
            this.EnablePreview = other.EnablePreview;
            this.EnableAutoCallEnd = other.EnableAutoCallEnd;
            this.ConversationTime = other.ConversationTime;
            this.ModeConfigFromDpsw1 = other.ModeConfigFromDpsw1;
            this.Address = other.Address;
            this.IntercomAddress = other.IntercomAddress;
            this.IntercomNew = other.IntercomNew;
            this.RingGlobalType = other.RingGlobalType;
            this.RingIntercomType = other.RingIntercomType;
            this.Password = other.Password;
        }
        #endregion

        #region PUBLIC PROPERTIES
        public enum ModeConfigFromDpsw
        {
            Memory = 0,
            Dipswitch = 1
        }
        public Boolean AbilityToAutoOpening
        {
            get { return _abilityToAutoOpening; }
            set { _abilityToAutoOpening = value; }
        }
        public Boolean AbilityToPreview
        {
            get { return _abilityToPreview; }
            set { _abilityToPreview = value; }
        }
        public Boolean EnableAutoOpening
        {
            get { return _enableAutoOpening; }
            set { _enableAutoOpening = value; }
        }
        public Boolean EnablePreview
        {
            get { return _enablePreview; }
            set { _enablePreview = value; }
        }
        public Boolean EnableAutoCallEnd
        {
            get { return _enableAutoCallEnd; }
            set { _enableAutoCallEnd = value; }
        }
        public Byte ConversationTime
        {
            get { return _ConversationTime; }
            set { _ConversationTime = value; }
        }

        public UInt16 Address
        {
            get { return _Address; }
            set { _Address = value; }
        }

        public Byte IntercomAddress
        {
            get { return _IntercomAddress; }
            set { _IntercomAddress = value; }
        }

        public Boolean IntercomNew
        {
            get { return _IntercomNew; }
            set { _IntercomNew = value; }
        }

        public Byte RingGlobalType
        {
            get { return _RingGlobalType; }
            set { _RingGlobalType = value; }
        }

        public Byte RingIntercomType
        {
            get { return _RingIntercomType; }
            set { _RingIntercomType = value; }
        }

        public ModeConfigFromDpsw ModeConfigFromDpsw1
        {
            get { return _modeConfigFromDpsw; }
            set { _modeConfigFromDpsw = value; }
        }
        #endregion

        #region PUBLIC METHODS
        public Boolean DevAnalyse(ref byte[] sourceArray, Byte paramNmbr)
        {
            Boolean retVal = false;
            switch (paramNmbr)
            {
                case 0:
                    // A type mismatch returns false before anything is written.
                    if (sourceArray[0] != Convert.ToByte(eDevType.eDT_UMPRO4)) return false;
                    DevType = eDevType.eDT_UMPRO4;
                    _SoftVer = 0;
                    // The version bytes start at index 1 and are big-endian, with byte 1 the most
                    // significant; bit 0 of byte 4 is the unlock flag.
                    for (int i = 0; i < Constants.SIZEOF_VER_FLD; i++)
                    {
                        _SoftVer += ((UInt32)(sourceArray[1 + i]) << ((Constants.SIZEOF_VER_FLD - 1 - i) * 8));
                    }
                    if (1 == (sourceArray[4] & 1)) _FlagUnock = true; else _FlagUnock = false;
                    // A 10-bit address: byte 5 gives bits 0–7 and bits 7–6 of byte 6 give bits
                    // 9–8, so 0xFF with 0x40 gives 0xFF + 0x100 = 0x1FF. Byte 6 also carries the
                    // intercom address in bits 1–0 and the new-intercom flag in bit 3.
                    _Address = (UInt16)sourceArray[5];
                    _Address += (UInt16)((sourceArray[6] & 0xC0) << 2);
                    _IntercomAddress = (Byte)(sourceArray[6] & 0x03);
                    if ((sourceArray[6] & 0x08) == 0x08) _IntercomNew = true; else _IntercomNew = false;

                    retVal = true;
                    break;
                case 1:
                    // Frame 1 needs at least eight bytes. Bytes 0–1 are the big-endian password,
                    // byte 2 the intercom ring type and byte 3 the global ring type. Byte 4 holds
                    // the intercom address in bits 1–0 and the new-intercom flag in bit 7. Bytes
                    // 5–6 are the big-endian address and byte 7 is the flags byte.
                    _Password = (UInt16)(sourceArray[0] << 8);
                    _Password += (UInt16)((sourceArray[1]) & 0xFF);
                    _RingIntercomType = sourceArray[2];
                    _RingGlobalType = sourceArray[3];
                    _IntercomAddress = (byte)(sourceArray[4] & 0x03);
                    if ((sourceArray[4] & 0x80) == 0x80) _IntercomNew = true;else _IntercomNew = false;
                    _Address = (UInt16)(sourceArray[5] << 8);
                    _Address += (UInt16)((sourceArray[6]) & 0xFF);
                    // Bit 0 selects Dipswitch, bits 2–6 are the ability and enable flags, and bit
                    // 1 is not read.
                    byte tmpByte = (byte)sourceArray[7];
                    if ((tmpByte & 0x01) == 0x01) _modeConfigFromDpsw = ModeConfigFromDpsw.Dipswitch; else _modeConfigFromDpsw = ModeConfigFromDpsw.Memory;
                    if ((tmpByte & 0x04) == 0x04) _abilityToAutoOpening = true; else _abilityToAutoOpening = false;
                    if ((tmpByte & 0x08) == 0x08) _abilityToPreview = true; else _abilityToPreview = false;
                    if ((tmpByte & 0x10) == 0x10) _enableAutoOpening = true; else _enableAutoOpening = false;
                    if ((tmpByte & 0x20) == 0x20) _enablePreview = true; else _enablePreview = false;
                    if ((tmpByte & 0x40) == 0x40) _enableAutoCallEnd = true; else _enableAutoCallEnd = false;
                    
                    retVal = true;
                    break;
                case 2:
                    // Frame 2 carries a single byte.
                    _ConversationTime = (byte)(sourceArray[0]);
                    
                    retVal = true;
                    break;
                // Unknown frame numbers change nothing and return false.
                default: break;
            }
            return retVal;
        }

        public List<Byte> DevPrepareToWrite(Byte frameOffset)
        {
            List<Byte> retVal = new List<byte>();
            // The header of four MacByte values and the frame number comes first; any offset other
            // than 1 or 2 yields only these five bytes.
            retVal.Add(MacByte(0));
            retVal.Add(MacByte(1));
            retVal.Add(MacByte(2));
            retVal.Add(MacByte(3));            
            retVal.Add(frameOffset);

            switch (frameOffset)
            {
                case 1:
                    // High byte first, matching the order DevAnalyse reads.
                    retVal.Add((byte)(_Password >> 8));
                    retVal.Add((byte)(_Password & 0xFF));
                    retVal.Add(_RingIntercomType);
                    retVal.Add(_RingGlobalType);
                    retVal.Add(_IntercomAddress);
                    retVal.Add((Byte)(_Address>>8));
                    retVal.Add((Byte)(_Address&0xFF));

                    // The bits are distinct, so addition acts as OR. The new-intercom state is
                    // sent only as bit 0x02, set when it is false, while DevAnalyse takes it from
                    // bit 7 of byte 4, which is sent here as the bare intercom address.
                    Byte flagsByte = 0;

                    if (_modeConfigFromDpsw == ModeConfigFromDpsw.Dipswitch) flagsByte = 0x01; else flagsByte = 0x00;
                    if (!_IntercomNew) flagsByte += 0x02;
                    if (_abilityToAutoOpening) flagsByte += 0x04;
                    if (_abilityToPreview) flagsByte += 0x08;
                    if (_enableAutoOpening) flagsByte += 0x10;
                    if (_enablePreview) flagsByte += 0x20;
                    if (_enableAutoCallEnd) flagsByte += 0x40;
                    retVal.Add(flagsByte);
                    break;
                case 2:
                    retVal.Add(_ConversationTime);
                    break;
                default:
                    break;
            }
            return retVal;
        }

        public Boolean Compare(ProV3UMpro4Class other)
        {
            Boolean isEqual = true;

            // Stops at the first differing property; the catch turns any exception, such as one
            // from a null other, into false.
            try
            {
                if (AbilityToAutoOpening != other.AbilityToAutoOpening) return false;
                else if (AbilityToPreview != other.AbilityToPreview) return false;
                else if (EnableAutoOpening != other.EnableAutoOpening) return false;
                else if (EnablePreview != other.EnablePreview) return false;
                else if (EnableAutoCallEnd != other.EnableAutoCallEnd) return false;
                else if (ConversationTime != other.ConversationTime) return false;
                else if (ModeConfigFromDpsw1 != other.ModeConfigFromDpsw1) return false;
                else if (Address != other.Address) return false;
                else if (IntercomAddress != other.IntercomAddress) return false;
                else if (IntercomNew != other.IntercomNew) return false;
                else if (RingGlobalType != other.RingGlobalType) return false;
                else if (RingIntercomType != other.RingIntercomType) return false;
                else if (Password != other.Password) return false;
                else return isEqual;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
    }
}
