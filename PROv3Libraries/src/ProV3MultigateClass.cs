/*
 * Handles a device whose only own setting is a password and converts it to and from byte frames.
 * DevAnalyse decodes frame 0 (software version and unlock flag) or frame 1 (password).
 * DevPrepareToWrite builds the frame-1 write, and Compare looks at the password alone.
 */
using System;
using System.Collections.Generic;

namespace PROv3Libraries
{
    public class ProV3MultigateClass : ProV3DeviceClass
    {
        #region PUBLIC CONSTRUCTORS/DESTRUCTORS
        public ProV3MultigateClass() : base() { }
        /// <summary>
        /// Copies only Password; everything else comes from the base default constructor.
        /// </summary>
        public ProV3MultigateClass(ProV3MultigateClass other)
        {
            this.Password = other.Password;
        }
        #endregion

        #region PUBLIC METHODS
        public Boolean DevAnalyse(ref byte[] sourceArray, Byte paramNmbr)
        {
            Boolean retVal = false;
            switch (paramNmbr)
            {
                // No device-type byte is checked or stored here.
                case 0:
                    _SoftVer = 0;
                    for (int i = 0; i < Constants.SIZEOF_VER_FLD; i++)
                    {
                        _SoftVer += ((UInt32)(sourceArray[1 + i]) << ((Constants.SIZEOF_VER_FLD - 1 - i) * 8));
                    }
                    if (1 == (sourceArray[4] & 1)) _FlagUnock = true; else _FlagUnock = false;

                    retVal = true;
                    break;
                case 1:
                    UInt32 j = 0;
                    // The password is little-endian, so bytes 0x34, 0x12 give 0x1234; it is also
                    // kept as the unlock password.
                    _Password = sourceArray[j++];
                    _Password += (UInt16)(sourceArray[j++] << 8);
                    _PasswordToUnlock = _Password;

                    retVal = true;
                    break;
                default: break;
            }
            return retVal;
        }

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
                // Low byte first, matching DevAnalyse frame 1; any other offset sends only the
                // header.
                retVal.Add((Byte)(_Password & 0xFF));
                retVal.Add((Byte)(_Password >> 8));
            }
            return retVal;
        }

        public Boolean Compare(ProV3MultigateClass other)
        {
            Boolean isEqual = true;

            if (Password != other.Password) return false;
            return isEqual;
        }
        #endregion
    }
}
