/*
 * Models a device that adds ringing volume, conversation volume, brightness and colour to the
 * settings inherited from ProV3UMpro4Class, and converts them to and from byte frames. DevAnalyse
 * decodes the frame whose number is passed into the protected fields. DevPrepareToWrite builds the
 * outgoing frame for the same number from those fields. Compare checks the inherited settings
 * before the four added ones. Only frame 0 checks the device-type byte; frames 1 and 2 are stored
 * without any check.
 */
using System;
using System.Collections.Generic;

namespace PROv3Libraries
{
    public class ProV3Mpro7Class : ProV3UMpro4Class
    {
        #region PROTECTED ATTRIBUTES DATA-MEMBERS
        protected Byte _RingingVolume;
        protected Byte _ConversationVolume;
        /// <summary>
        /// _Brightness and _Color hold the raw device value, which runs from 127 at 0 % down to 0
        /// at 100 %; the public properties convert to and from a percentage.
        /// </summary>
        protected Byte _Brightness;
        protected Byte _Color;
        #endregion
        #region PUBLIC CONSTRUCTORS/DESTRUCTORS
        public ProV3Mpro7Class() : base() { }
        /// <summary>
        /// Brightness and Color are copied through their percentage properties, so the raw byte is
        /// rebuilt from a truncated percentage rather than copied directly.
        /// </summary>
        public ProV3Mpro7Class(ProV3Mpro7Class other) : base(other)
        {
            this.RingingVolume = other.RingingVolume;
            this.ConversationVolume = other.ConversationVolume;
            this.Brightness = other.Brightness;
            this.Color = other.Color;
        }
        #endregion
        #region PUBLIC PROPERTIES
        public Byte RingingVolume
        {
            get { return _RingingVolume; }
            set { _RingingVolume = value; }
        }

        public Byte ConversationVolume
        {
            get { return _ConversationVolume; }
            set { _ConversationVolume = value; }
        }

        /// <summary>
        /// Maps 0–100 onto raw 127–0 and truncates both ways. Setting 50 stores (Byte)63.5 = 63,
        /// which reads back as (UInt16)(100 - 49.6) = 50. Different raw values can share one
        /// percentage: raw 4 and raw 5 both read as 96.
        /// </summary>
        public UInt16 Brightness
        {
            get { return (UInt16)(100 - (_Brightness/1.27)); }
            set { _Brightness = (Byte)(127 - ((double)value * 1.27)); }
        }

        public UInt16 Color
        {
            get { return (UInt16)(100 - (_Color / 1.27)); }
            set { _Color = (Byte)(127 - ((double)value * 1.27)); }
        }
        #endregion
        #region PUBLIC METHODS
        public Boolean DevAnalyse(ref byte[] sourceArray, Byte paramNmbr)
            {
                Boolean retVal = false;
                switch (paramNmbr)
                {
                    case 0:
                        // A type mismatch returns false before any field is changed.
                        if (sourceArray[0] != Convert.ToByte(eDevType.eDT_MPRO7)) return false;
                        DevType = eDevType.eDT_MPRO7;
                        _SoftVer = 0;
                        // The version is read big-endian starting at byte 1, so byte 1 lands in
                        // the most significant position; bit 0 of byte 4 is the unlock flag.
                        for (int i = 0; i < Constants.SIZEOF_VER_FLD; i++)
                        {
                            _SoftVer += ((UInt32)(sourceArray[1 + i]) << ((Constants.SIZEOF_VER_FLD - 1 - i) * 8));
                        }
                        if (1 == (sourceArray[4] & 1)) _FlagUnock = true; else _FlagUnock = false;
                        // Frame 0 gives only a 10-bit address: byte 5 supplies bits 0–7, and bits
                        // 7–6 of byte 6 become bits 9–8. For example, 0x10 and 0xC0 give 0x10 +
                        // 0x300 = 0x310. Bits 1–0 of byte 6 are the intercom address and bit 3 is
                        // the new-intercom flag.
                        _Address = (UInt16)sourceArray[5];
                        _Address += (UInt16)((sourceArray[6] & 0xC0) << 2);
                        _IntercomAddress = (Byte)(sourceArray[6] & 0x03);
                        if ((sourceArray[6] & 0x08) == 0x08) _IntercomNew = true; else _IntercomNew = false;

                        retVal = true;
                        break;
                    case 1:
                        // At least six bytes are read, in the order DevPrepareToWrite emits them;
                        // the seventh, conversation time, is optional and is left unchanged when
                        // absent.
                        _RingingVolume = sourceArray[0];
                        _ConversationVolume = sourceArray[1];
                        _Brightness = sourceArray[2];
                        _Color = sourceArray[3];
                        _RingGlobalType = sourceArray[4];
                        _RingIntercomType = sourceArray[5];
                        if (sourceArray.Length > 6) _ConversationTime = sourceArray[6];

                        retVal = true;
                        break;
                    case 2:
                        // Password is big-endian in bytes 0–1. Byte 2 holds the flags: bit 0 is
                        // Dipswitch rather than Memory, bits 2–6 are the feature flags. Byte 3
                        // holds the intercom address in bits 1–0 and the new-intercom flag in bit
                        // 7. Bytes 4–5 hold a full 16-bit big-endian address.
                        _Password = (UInt16)(sourceArray[0] << 8);
                        _Password += (UInt16)((sourceArray[1]) & 0xFF);
                        byte tmpByte = (byte)sourceArray[2];
                        if ((tmpByte & 0x01) == 0x01) _modeConfigFromDpsw = ModeConfigFromDpsw.Dipswitch; else _modeConfigFromDpsw = ModeConfigFromDpsw.Memory;
                        if ((tmpByte & 0x04) == 0x04) _abilityToAutoOpening = true; else _abilityToAutoOpening = false;
                        if ((tmpByte & 0x08) == 0x08) _abilityToPreview = true; else _abilityToPreview = false;
                        if ((tmpByte & 0x10) == 0x10) _enableAutoOpening = true; else _enableAutoOpening = false;
                        if ((tmpByte & 0x20) == 0x20) _enablePreview = true; else _enablePreview = false;
                        if ((tmpByte & 0x40) == 0x40) _enableAutoCallEnd = true; else _enableAutoCallEnd = false;
                        _IntercomAddress = (byte)(sourceArray[3] & 0x03);
                        if ((sourceArray[3] & 0x80) == 0x80) _IntercomNew = true; else _IntercomNew = false;
                        _Address = (UInt16)(sourceArray[4] << 8);
                        _Address += (UInt16)((sourceArray[5]) & 0xFF);

                        retVal = true;
                        break;
                    default: break;
                }
                return retVal;
            }

        public List<Byte> DevPrepareToWrite(Byte frameOffset)
        {
            List<Byte> retVal = new List<byte>();
            // Every frame starts with four MacByte values and the frame number; any other offset
            // yields only these five bytes.
            retVal.Add(MacByte(0));
            retVal.Add(MacByte(1));
            retVal.Add(MacByte(2));
            retVal.Add(MacByte(3));
            retVal.Add(frameOffset);

            switch (frameOffset)
            {
                case 1:
                    retVal.Add(_RingingVolume);
                    retVal.Add(_ConversationVolume);
                    // The raw stored bytes are sent, not the percentages.
                    retVal.Add(_Brightness);
                    retVal.Add(_Color);
                    retVal.Add(_RingGlobalType);
                    retVal.Add(_RingIntercomType);
                    retVal.Add(_ConversationTime);
                    break;

                case 2:
                    retVal.Add((byte)(_Password >> 8));
                    retVal.Add((byte)(_Password & 0xFF));

                    // The flag bits are distinct, so adding them acts as OR. The new-intercom
                    // state goes out only as bit 0x02, set when it is false, while DevAnalyse
                    // reads it from bit 7 of byte 3, which is sent here as the bare intercom
                    // address.
                    Byte flagsByte = 0;

                    if (_modeConfigFromDpsw == ModeConfigFromDpsw.Dipswitch) flagsByte = 0x01; else flagsByte = 0x00;
                    if (!_IntercomNew) flagsByte += 0x02;
                    if (_abilityToAutoOpening) flagsByte += 0x04;
                    if (_abilityToPreview) flagsByte += 0x08;
                    if (_enableAutoOpening) flagsByte += 0x10;
                    if (_enablePreview) flagsByte += 0x20;
                    if (_enableAutoCallEnd) flagsByte += 0x40;
                    retVal.Add(flagsByte);

                    retVal.Add(_IntercomAddress);
                    retVal.Add((byte)(_Address >> 8));
                    retVal.Add((byte)(_Address & 0xFF));
                    break;
                default:
                    break;
            }
            return retVal;
        }

        public Boolean Compare(ProV3Mpro7Class other)
        {
            // The base Compare catches the exception from a null other and returns false, so other
            // is not read here in that case. Brightness and Color are compared as percentages, so
            // raw 4 and raw 5 count as equal.
            Boolean isEqual = base.Compare(other);
            if (isEqual == true)
            {
                if (RingingVolume != other.RingingVolume) return false;
                else if (ConversationVolume != other.ConversationVolume) return false;
                else if (Brightness != other.Brightness) return false;
                else if (Color != other.Color) return false;              
            }
            return isEqual;
        }
        #endregion
    }
}
