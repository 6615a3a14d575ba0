/*
 * Converts name-list records between a 64-byte device layout and an object holding an address, a
 * 24-bit alias and a name, and parses address and alias strings into bytes.
 */
using System;
using System.Linq;
using System.Text;

namespace PROv3Libraries
{
    public class NameListEntry
    {
        public UInt16 Address { get; set; }
        public UInt32 Alias { get; set; }
        public string Name { get; set; }
        public static NameListEntry Analyze(byte[] bytes)
        {
            string message = string.Empty;

            byte[] bytes1 = new Byte[] { 0xFF };
            string endChar = System.Text.Encoding.UTF8.GetString(bytes1);
            NameListEntry nameListEntry = new NameListEntry();
            // Bytes 0-1 hold the address high byte first, and bytes 2-4 hold the alias the same
            // way, so 0x01 0x2C gives address 300.
            nameListEntry.Address = bytes[1];
            nameListEntry.Address += (UInt16)(bytes[0] << 8);

            nameListEntry.Alias = bytes[4];
            nameListEntry.Alias += ((UInt32)bytes[3]) << 8;
            nameListEntry.Alias += ((UInt32)bytes[2]) << 16;

            // Decoding a 0xFF padding byte as UTF-8 gives the replacement character U+FFFD, which
            // endChar also holds, so the name ends at the first padding byte.
            message = Encoding.UTF8.GetString(bytes.Skip(5).ToArray());
            nameListEntry.Name = message.Split(endChar[0])[0]; //jeżeli ciąg ma znaki FF są one uciete


            return nameListEntry;
        }
        public static byte[] PreperToWrite(NameListEntry nameListEntry)
        {
            // Unused bytes stay 0xFF so that Analyze can find where the name ends; names longer
            // than 59 bytes are cut.
            byte[] outArray = new byte[64];
            for (int i = 0;i<outArray.Length;i++)
            {
                outArray[i] = 0xFF;
            }
            outArray[0] = (byte)(nameListEntry.Address >> 8);
            outArray[1] = (byte)(nameListEntry.Address);

            outArray[2] = (byte)(nameListEntry.Alias >> 16);
            outArray[3] = (byte)(nameListEntry.Alias >> 8);
            outArray[4] = (byte)(nameListEntry.Alias);
            byte[] bytes2 = Encoding.UTF8.GetBytes(nameListEntry.Name);
            for(int i=0;i<bytes2.Length && 5 + i < outArray.Length;i++)
            {
                outArray[5+i] = (byte)(bytes2[i]);
            }
            return outArray;
        }
        public byte[] AddressFromString(string address)
        {
            // Each pair of characters is parsed as decimal, so "1234" gives bytes 12 and 34, and
            // fewer than four characters throws.
            string sub1 = address.Substring(0, 2);
            string sub2 = address.Substring(2, 2);
            return new byte[] { Convert.ToByte(sub1), Convert.ToByte(sub2) };
        }
        public byte[] AliasFromString(string alias)
        {
            string sub1 = alias.Substring(0, 2);
            string sub2 = alias.Substring(2, 2);
            string sub3 = alias.Substring(4, 2);
            return new byte[] { Convert.ToByte(sub1), Convert.ToByte(sub2), Convert.ToByte(sub3) };
        }
        public override string ToString()
        {
            return "Adres: " + Address.ToString() + "\nAlias: " + Alias.ToString() + "\nNazwa: " + Name.ToString();
        }
    }
}
