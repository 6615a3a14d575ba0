/*
 * Holds the identity of one device parsed from a raw byte frame: a 32-bit MAC, a device type code,
 * a packed software version and an unlock flag, plus passwords and update metadata. DevAnalyse is
 * the entry point for a received frame. It fills the MAC through MacLoadByArray and then sets the
 * type, version and flag fields, after which MacString, SoftVerString and DevName present them as
 * text. Static lookups turn a type into a display label, a firmware folder under the configured
 * address, and a file name. The MAC setter is the only place that rebuilds the cached text form,
 * and every MAC change in this class goes through it.
 */
using System;

namespace PROv3Libraries
{
    public class ProV3DeviceClass : IDisposable
    {
        #region IDisposable Support
        private bool disposed = false; // To detect redundant calls
        ~ProV3DeviceClass() { Dispose(false); }
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        /// <summary>
        /// Only sets the disposed flag; subclasses can override this to release their own state.
        /// The finalizer calls it with false and Dispose() with true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;
            disposed = true;        // podczas dalszych konstrukcji blokujemy ponowne próby Dispose
        }       
        #endregion IDisposable Support

        #region Variables
        /// <summary>
        /// Cached "XX:XX:XX:XX" text, written only by the MAC setter; it stays null until MAC is
        /// first assigned.
        /// </summary>
        protected string _MacString;
        /// <summary>
        /// The first octet of the MAC sits in the lowest byte, as loaded by MacLoadByArray.
        /// </summary>
        protected uint _Mac;
        /// <summary>
        /// Packed version: bits 16–23 major, 8–15 minor, 0–7 build; the top byte is not shown by
        /// SoftVerString.
        /// </summary>
        protected uint _SoftVer;
        protected eDevType _eThisDevType;
        protected bool _FlagUnock;
        protected ushort _Password;
        protected ushort _PasswordToUnlock;
        private string xmlPath = "https://update.vendor.example/firmware/";

        #endregion Variables

        #region Public Properties

        public uint MAC
        {
            get { return _Mac; }
            set
            {
                _Mac = value;
                // Octets are printed lowest byte first, so 0x04030201 becomes "01:02:03:04".
                _MacString = (_Mac & 0xFF).ToString("X2");
                _MacString += ":" + ((_Mac >> 8) & 0xFF).ToString("X2");
                _MacString += ":" + ((_Mac >> 16) & 0xFF).ToString("X2");
                _MacString += ":" + ((_Mac >> 24) & 0xFF).ToString("X2");
            }
        }
        public uint MACreversedValue
        {
            // Byte-swaps the stored value, so 0x04030201 gives 0x01020304, putting the first octet
            // in the high byte.
            get { return ((_Mac & 0x000000FF) << 24) + ((_Mac & 0x0000FF00) << 8) + ((_Mac & 0x00FF0000) >> 8) + ((_Mac & 0xFF000000) >> 24); }
        }
        public enum eDevType : int
        {
            eDT_NotDeclared = 0x00,
            eDT_Transceiver = 0x01,
            eDT_MPRO7 = 0x02,
            eDT_PanelPro6NP = 0x03,
            eDT_PrzystawkaIP = 0x04,
            eDT_VideoSW2Mini = 0x05,
            eDT_PRO_IO60 = 0x06,
            eDT_UMPRO4 = 0x07,
            eDT_PanelProZS = 0x08,
            eDT_PRO_USB = 0x09,
            eDT_xPRO800 = 0x0A,
            eDT_xPRO800V = 0x0B,
            eDT_MODULO = 0x0C,
            eDT_Multigate = 0x0D,
            eDT_UPRO = 0x0E,
        }
        /// <summary>
        /// Reads the type code from byte 0 of the array. Only eight codes are recognised. Codes
        /// 0x01 and 0x09–0x0D, and any other value, return eDT_NotDeclared. DevAnalyse does not use
        /// this and reads the type from byte 4 instead.
        /// </summary>
        public eDevType GetDevType(ref byte[] sourceArray)
        {
            switch (sourceArray[0x00])
            {
                case (byte)eDevType.eDT_MPRO7:
                    return eDevType.eDT_MPRO7;
                case (byte)eDevType.eDT_PanelPro6NP:
                    return eDevType.eDT_PanelPro6NP;
                case (byte)eDevType.eDT_PrzystawkaIP:
                    return eDevType.eDT_PrzystawkaIP;
                case (byte)eDevType.eDT_VideoSW2Mini:
                    return eDevType.eDT_VideoSW2Mini;
                case (byte)eDevType.eDT_PRO_IO60:
                    return eDevType.eDT_PRO_IO60;
                case (byte)eDevType.eDT_UMPRO4:
                    return eDevType.eDT_UMPRO4;
                case (byte)eDevType.eDT_UPRO:
                    return eDevType.eDT_UPRO;
                case (byte)eDevType.eDT_PanelProZS:
                    return eDevType.eDT_PanelProZS;

                default:
                    return eDevType.eDT_NotDeclared;
            }
        }
        public string MacString
        {
            get { return _MacString; }
        }
        public eDevType DevType
        {
            get { return _eThisDevType; }
            set { _eThisDevType = value; }
        }
        public string DevName
        {
            get
            {
                string staticOutputString = "";
                // CommunicationClass.deLanguage selects the longer label set with the extra
                // suffix; otherwise the short labels are used. A type with no entry, including
                // eDT_Transceiver and eDT_PRO_USB, yields an empty string.
                if (CommunicationClass.deLanguage)
                {
                    if (_eThisDevType == eDevType.eDT_PanelPro6NP) { staticOutputString = "COMO-PRO / VT100: TA2/TV2"; }
                    else if (_eThisDevType == eDevType.eDT_MPRO7) { staticOutputString = "GLASS-PRO-7 / VT1007M2"; }
                    else if (_eThisDevType == eDevType.eDT_PrzystawkaIP) { staticOutputString = "selvedexGO! PRO / VT100SIP2"; }
                    else if (_eThisDevType == eDevType.eDT_VideoSW2Mini) { staticOutputString = "PRO-VIDEO-SW2-60 (G3) / VT100KU2"; }
                    else if (_eThisDevType == eDevType.eDT_PRO_IO60) { staticOutputString = "PRO-I/O-60 (G3) / VT100EA3"; }
                    else if (_eThisDevType == eDevType.eDT_UMPRO4)
                    {
                        staticOutputString = "UPRO (G3) / MPRO (G3) / VT100: H2/4M3";
                        // SoftVerString always has three numeric parts, so this Version
                        // constructor gets a well-formed string.
                        Version checkedSoft = new Version(this.SoftVerString);
                        Version separationSoft = new Version("3.0.6");
                        // The label is replaced only when the version is strictly above 3.0.6:
                        // "3.0.7" switches to the single label, while "3.0.6" keeps the combined
                        // one.
                        if (separationSoft < checkedSoft)
                            staticOutputString = "MPRO (G3)";
                    }
                    else if (_eThisDevType == eDevType.eDT_PanelProZS) { staticOutputString = "COMO-PRO-CODE"; }
                    else if (_eThisDevType == eDevType.eDT_xPRO800) { staticOutputString = "UPRO800"; }
                    else if (_eThisDevType == eDevType.eDT_xPRO800V) { staticOutputString = "UPRO800V / MPRO800 3,5"; }
                    else if (_eThisDevType == eDevType.eDT_MODULO) { staticOutputString = "MODULO"; }
                    else if (_eThisDevType == eDevType.eDT_Multigate) { staticOutputString = "MULTIGATE"; }
                    else if (_eThisDevType == eDevType.eDT_UPRO) { staticOutputString = "UPRO (G3)"; }
                }
                else
                {
                    if (_eThisDevType == eDevType.eDT_PanelPro6NP) { staticOutputString = "COMO-PRO"; }
                    else if (_eThisDevType == eDevType.eDT_MPRO7) { staticOutputString = "GLASS-PRO-7"; }
                    else if (_eThisDevType == eDevType.eDT_PrzystawkaIP) { staticOutputString = "selvedexGO! PRO"; }
                    else if (_eThisDevType == eDevType.eDT_VideoSW2Mini) { staticOutputString = "PRO-VIDEO-SW2-60 (G3)"; }
                    else if (_eThisDevType == eDevType.eDT_PRO_IO60) { staticOutputString = "PRO-I/O-60 (G3)"; }
                    else if (_eThisDevType == eDevType.eDT_UMPRO4)
                    {
                        staticOutputString = "UPRO (G3) / MPRO (G3)";
                        Version checkedSoft = new Version(this.SoftVerString);
                        Version separationSoft = new Version("3.0.6");
                        if (separationSoft < checkedSoft)
                            staticOutputString = "MPRO (G3)";
                    }
                    else if (_eThisDevType == eDevType.eDT_PanelProZS) { staticOutputString = "COMO-PRO-CODE"; }
                    else if (_eThisDevType == eDevType.eDT_xPRO800) { staticOutputString = "UPRO800"; }
                    else if (_eThisDevType == eDevType.eDT_xPRO800V) { staticOutputString = "UPRO800V / MPRO800 3,5"; }
                    else if (_eThisDevType == eDevType.eDT_MODULO) { staticOutputString = "MODULO"; }
                    else if (_eThisDevType == eDevType.eDT_Multigate) { staticOutputString = "MULTIGATE"; }
                    else if (_eThisDevType == eDevType.eDT_UPRO) { staticOutputString = "UPRO (G3)"; }
                }
                return staticOutputString;
            }
        }

        /// <summary>
        /// Static counterpart of DevName for a type alone. With no software version available,
        /// eDT_UMPRO4 always gets the combined label. Keep both tables in step when adding a type.
        /// </summary>
        public static string GetDevName(eDevType _eThisDevType)
        {
            string staticOutputString = "";
            if (CommunicationClass.deLanguage)
            {
                if (_eThisDevType == eDevType.eDT_PanelPro6NP) { staticOutputString = "COMO-PRO / VT100: TA2/TV2"; }
                else if (_eThisDevType == eDevType.eDT_MPRO7) { staticOutputString = "GLASS-PRO-7 / VT1007M2"; }
                else if (_eThisDevType == eDevType.eDT_PrzystawkaIP) { staticOutputString = "selvedexGO! PRO / VT100SIP2"; }
                else if (_eThisDevType == eDevType.eDT_VideoSW2Mini) { staticOutputString = "PRO-VIDEO-SW2-60 (G3) / VT100KU2"; }
                else if (_eThisDevType == eDevType.eDT_PRO_IO60) { staticOutputString = "PRO-I/O-60 (G3) / VT100EA3"; }
                else if (_eThisDevType == eDevType.eDT_UMPRO4) { staticOutputString = "UPRO (G3) / MPRO (G3) / VT100: H2/4M3"; }
                else if (_eThisDevType == eDevType.eDT_PanelProZS) { staticOutputString = "COMO-PRO-CODE"; }
                else if (_eThisDevType == eDevType.eDT_xPRO800) { staticOutputString = "UPRO800"; }
                else if (_eThisDevType == eDevType.eDT_xPRO800V) { staticOutputString = "UPRO800V / MPRO800 3,5"; }
                else if (_eThisDevType == eDevType.eDT_MODULO) { staticOutputString = "MODULO"; }
                else if (_eThisDevType == eDevType.eDT_Multigate) { staticOutputString = "MULTIGATE"; }
                else if (_eThisDevType == eDevType.eDT_UPRO) { staticOutputString = "UPRO (G3)"; }
            }
            else
            {
                if (_eThisDevType == eDevType.eDT_PanelPro6NP) { staticOutputString = "COMO-PRO"; }
                else if (_eThisDevType == eDevType.eDT_MPRO7) { staticOutputString = "GLASS-PRO-7"; }
                else if (_eThisDevType == eDevType.eDT_PrzystawkaIP) { staticOutputString = "selvedexGO! PRO"; }
                else if (_eThisDevType == eDevType.eDT_VideoSW2Mini) { staticOutputString = "PRO-VIDEO-SW2-60 (G3)"; }
                else if (_eThisDevType == eDevType.eDT_PRO_IO60) { staticOutputString = "PRO-I/O-60 (G3)"; }
                else if (_eThisDevType == eDevType.eDT_UMPRO4) { staticOutputString = "UPRO (G3) / MPRO (G3)"; }
                else if (_eThisDevType == eDevType.eDT_PanelProZS) { staticOutputString = "COMO-PRO-CODE"; }
                else if (_eThisDevType == eDevType.eDT_xPRO800) { staticOutputString = "UPRO800"; }
                else if (_eThisDevType == eDevType.eDT_xPRO800V) { staticOutputString = "UPRO800V / MPRO800 3,5"; }
                else if (_eThisDevType == eDevType.eDT_MODULO) { staticOutputString = "MODULO"; }
                else if (_eThisDevType == eDevType.eDT_Multigate) { staticOutputString = "MULTIGATE"; }
                else if (_eThisDevType == eDevType.eDT_UPRO) { staticOutputString = "UPRO (G3)"; }
            }
            return staticOutputString;
        }
        public static string GetLinkPath(eDevType eDevType)
        {
            // Starts from the configured base address. Types without an entry (eDT_Transceiver,
            // eDT_xPRO800, eDT_xPRO800V, eDT_MODULO, eDT_Multigate, eDT_NotDeclared) get the base
            // unchanged.
            string xmlPathToCheckNow = Settings.Default.FirmwareAddress;
            {
                if (eDevType == eDevType.eDT_PanelPro6NP) { xmlPathToCheckNow += "WP0131/"; }
                else if (eDevType == eDevType.eDT_MPRO7) { xmlPathToCheckNow += "WP0130/"; }
                else if (eDevType == eDevType.eDT_PrzystawkaIP) { xmlPathToCheckNow += "WP0139/"; }
                else if (eDevType == eDevType.eDT_VideoSW2Mini) { xmlPathToCheckNow += "WP0141/"; }
                else if (eDevType == eDevType.eDT_PRO_IO60) { xmlPathToCheckNow += "WP0142/"; }
                else if (eDevType == eDevType.eDT_UMPRO4) { xmlPathToCheckNow += "WP0144/"; }
                else if (eDevType == eDevType.eDT_PanelProZS) { xmlPathToCheckNow += "WP0148/"; }
                else if (eDevType == eDevType.eDT_PRO_USB) { xmlPathToCheckNow += "WP0155/"; }
                else if (eDevType == eDevType.eDT_UPRO) { xmlPathToCheckNow += "WP0144/"; }
            }
            return xmlPathToCheckNow;
        }
        /// <summary>
        /// Same mapping as GetLinkPath without the trailing slash. Types without an entry return an
        /// empty string. Both tables must list the same types.
        /// </summary>
        public static string GetFileName(eDevType eDevType)
        {
            string FileName = "";
            {
                if (eDevType == eDevType.eDT_PanelPro6NP) { FileName = "WP0131"; }
                else if (eDevType == eDevType.eDT_MPRO7) { FileName = "WP0130"; }
                else if (eDevType == eDevType.eDT_PrzystawkaIP) { FileName = "WP0139"; }
                else if (eDevType == eDevType.eDT_VideoSW2Mini) { FileName = "WP0141"; }
                else if (eDevType == eDevType.eDT_PRO_IO60) { FileName = "WP0142"; }
                else if (eDevType == eDevType.eDT_UMPRO4) { FileName = "WP0144"; }
                else if (eDevType == eDevType.eDT_PanelProZS) { FileName = "WP0148"; }
                else if (eDevType == eDevType.eDT_PRO_USB) { FileName = "WP0155"; }
                else if (eDevType == eDevType.eDT_UPRO) { FileName = "WP0144"; }
            }
            return FileName;
        }

        #region ProtocolVariables
        public string SoftVerString
        {
            get
            {
                // Example: _SoftVer 0x00030106 gives "3.1.6"; each part is printed in decimal.
                string staticOutputString = ((_SoftVer >> 16) & 0xFF).ToString() + ".";
                staticOutputString += ((_SoftVer >> 8) & 0xFF).ToString() + ".";
                staticOutputString += (_SoftVer & 0xFF).ToString();
                return staticOutputString;
            }
            set
            {
                Version parsedSoft;
                // If parsing fails, the stored version is left unchanged. Version.TryParse needs
                // at least two parts, so "3" alone is rejected.
                if (Version.TryParse(value, out parsedSoft))
                    _SoftVer = ((uint)(parsedSoft.Major & 0xFF) << 16) + ((uint)(parsedSoft.Minor & 0xFF) << 8) + (uint)(Math.Max(parsedSoft.Build, 0) & 0xFF);
            }
        }
        public uint SoftVer
        {
            get { return _SoftVer; }
            set { _SoftVer = value; }
        }
        public bool FlagUnlock
        {
            get { return _FlagUnock; }
            set { _FlagUnock = value; }
        }
        public ushort Password
        {
            get { return _Password; }
            set { _Password = value; }
        }
        public ushort PasswordToUnlock
        {
            get { return _PasswordToUnlock; }
            set { _PasswordToUnlock = value; }
        }

        public Uri Picture { get; set; }
        public string DescriptionOfUpdate { get; set; }
        #endregion ProtocolVariables
        #endregion Public Properties

        #region Methodss
        /// <summary>
        /// Expected frame layout: bytes 0–3 hold the MAC with the low byte first, byte 4 the type,
        /// bytes 5 onward the version (Constants.SIZEOF_VER_FLD bytes, first most significant), and
        /// byte 8 the unlock flag in bit 0. Shorter arrays throw IndexOutOfRangeException. It
        /// always returns true and leaves Password untouched.
        /// </summary>
        public bool DevAnalyse(ref byte[] sourceArray)
        {
            MacLoadByArray(ref sourceArray, 0);
            // The byte is cast without checking, so an unlisted code is kept as is and DevName
            // then returns an empty string.
            _eThisDevType = (eDevType)sourceArray[4];
            _SoftVer = 0;
            for(int iterator = 0; iterator < Constants.SIZEOF_VER_FLD; iterator++)
            {
                // With a field size of 3, bytes 03 00 07 shift by 16, 8 and 0 bits to give
                // 0x030007, shown as "3.0.7".
                _SoftVer += ((uint)sourceArray[5 + iterator] << (Constants.SIZEOF_VER_FLD - 1 - iterator)*8);
            }
            // Only bit 0 counts; the other bits of byte 8 are ignored.
            if (1 == (sourceArray[8] & 0x01))
                _FlagUnock = true;
            else
                _FlagUnock = false;
            return true;
        }
        /// <summary>
        /// function used for MAC by array, Shift left is made automatically cause of array used.
        /// </summary>
        /// <param name="arrayPtr">is a pointer for an array.</param>
        /// <param name="offset">is an offset which points a lover part of MAC.</param>
        public void MacLoadByArray(ref byte[] arrayPtr, byte offset)
        {
            // offset is a byte, so it can be at most 255, and offset+3 must lie inside the array.
            _Mac = arrayPtr[offset];
            _Mac += ((uint)arrayPtr[offset + 1]) << 8;
            _Mac += ((uint)arrayPtr[offset + 2]) << 16;
            _Mac += ((uint)arrayPtr[offset + 3]) << 24;
            // Assigning through the setter rebuilds _MacString. Without this line MacString would
            // keep the text of the previous MAC.
            this.MAC = _Mac;
        }
        /// <summary>
        /// Returns MAC octet 0–3, lowest first. Any other offset gives 0. The mask keeps
        /// Convert.ToByte in range.
        /// </summary>
        public byte MacByte(byte offset)
        {
            switch (offset)
            {
                case 0:
                    return Convert.ToByte(_Mac & 0xFF);
                case 1:
                    return Convert.ToByte(((_Mac >> 8) & 0xFF));
                case 2:
                    return Convert.ToByte(((_Mac >> 16) & 0xFF));
                case 3:
                    return Convert.ToByte(((_Mac >> 24) & 0xFF));
                default:
                    return 0x00;
            }
        }
        /// <summary>
        /// The string must match exactly, including case. The codes agree with eDT_Transceiver,
        /// eDT_MPRO7 and eDT_PanelPro6NP. Anything else gives 0.
        /// </summary>
        public byte DevNumber(string _devString)
        {
            switch (_devString)
            {
                case "Transciver": return 0x01;
                case "MPRO7": return 0x02;
                case "Panel": return 0x03;
                default: return 0x00;
            }
        }
        /// <summary>
        /// Copies identity from another device; MAC goes through the setter so the text form
        /// follows. FlagUnlock, Password, Picture and DescriptionOfUpdate are not copied. A null
        /// argument throws NullReferenceException.
        /// </summary>
        public void AdoptDevice(ProV3DeviceClass adoptedDevice)
        {
            this.MAC = adoptedDevice.MAC;
            this._SoftVer = adoptedDevice.SoftVer;
            this._PasswordToUnlock = adoptedDevice.PasswordToUnlock;
            this._eThisDevType = adoptedDevice._eThisDevType;
        }
        /// <summary>
        /// Splits the first four characters into two two-digit decimal numbers: "1234" gives {12,
        /// 34}. Characters after the fourth are ignored. Fewer than four characters throws
        /// ArgumentOutOfRangeException, and non-digits throw FormatException.
        /// </summary>
        public Byte[] PasswordFromString(string pass)
        {
            string toConvert = pass.Substring(0, 2);
            string toConvert2 = pass.Substring(2, 2);
            byte[] tabToReturn = { Convert.ToByte(toConvert), Convert.ToByte(toConvert2) };
            return tabToReturn;
        }
        #endregion Methods
    }
}
