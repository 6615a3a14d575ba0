/*
 * Holds plain data for an apartment, a button and an RFID card. ApartmentEntry keeps its access
 * code as a packed 16-bit value and converts it to and from a four-digit string. RfidCard splits
 * its 32-bit ID into single bytes.
 */
using System;
using System.Collections.Generic;

using PROv3Libraries;

namespace PROv3Manager
{
    public class ApartmentEntry
    {
        /// <summary>
        /// Packed code layout: the first digit is in bits 8-11, the second in bits 12-15, the third
        /// in bits 0-3 and the fourth in bits 4-7; 0xFFFF marks a code that could not be parsed.
        /// </summary>
        private UInt16 _Code;

        public ApartmentEntry()
        {
            AssociatedCards = new List<RfidCard>();
        }

        public UInt16 Number { get; set; }
        public string Description { get; set; }
        public UInt16 Code
        {
            get
            {

                return _Code;
            }

            set
            {
                _Code = value;
            }
        }

        public string CodeHumanFormat
        {
            get
            {
                // Reads the nibbles in digit order 8, 12, 0, 4, so Code 0x2143 yields "1234";
                // values above 0x9999, including 0xFFFF, give an empty string.
                string res = Convert.ToString((Code >> 8) & 0xF);
                res += Convert.ToString((Code >> 12) & 0xF);
                res += Convert.ToString(Code & 0xF);
                res += Convert.ToString((Code >> 4) & 0xF);

                if (Code > 0x9999)
                {
                    res = "";
                }

                return res;
            }
            set
            {
                try
                {
                    UInt16 tmp;
                    // The inverse of the getter: "1234" builds 0x21, shifts it to 0x2100, then
                    // adds 3 and 4<<4 to reach 0x2143. Null, fewer than four characters or a
                    // non-digit (whose numeric value -1 overflows UInt16) throw and end in the
                    // catch, which stores 0xFFFF; characters after the fourth are ignored.
                    char[] abtmp=value.ToCharArray();
                    tmp = Convert.ToUInt16(Char.GetNumericValue(abtmp[0]));
                    tmp += Convert.ToUInt16(Convert.ToUInt16(Char.GetNumericValue(abtmp[1])) << 4);
                    tmp <<= 8;
                    tmp += Convert.ToUInt16(Char.GetNumericValue(abtmp[2]));
                    tmp += Convert.ToUInt16(Convert.ToUInt16(Char.GetNumericValue(abtmp[3])) << 4);

                    Code = tmp;
                }
                catch
                {
                    Code = 0xFFFF;
                }
            }
        }

        public bool OpenNotification { get; set; }
        public List<RfidCard> AssociatedCards { get; set; }
    }

    class ButtonEntry
    {
        public Byte Number { get; set; }
        public UInt16 ApartmentAddress { get; set; }
    }

    public class RfidCard
    {
        public UInt32 cardID { get; set; }

        public string Description { get; set; }

        public Byte getCardByte(Byte byteNmbr)
        {

            if (byteNmbr < 4)
            {
                // Byte 0 is the least significant: for 0x12345678, byte 0 is 0x78 and byte 3 is
                // 0x12; indexes 4 and up return 0xFF.
                return (Byte)((cardID >> (byteNmbr * 8)) & 0xFF);
            }

            return (0xFF);
        }

    }
}
