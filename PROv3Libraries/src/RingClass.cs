using System;
using System.IO;

namespace PROv3Libraries
{
    /// <summary>
    /// Holds a ringtone file in memory as a byte array read in 16-byte lines.
    /// </summary>
    public class RingClass
    {
        #region PRIVATE ATTRIBUTES DATA-MEMBERS
        private String _pathToFile;
        private Byte[] _wsad = new Byte[65536];
        private UInt32 _wsadIloscLinii = 0;
        private UInt32 _fileType;
        #endregion

        public UInt32 FileType
        {
            get { return _fileType; }
            set { _fileType = value; }
        }

        public void OpenFile(String path)
        {
            _pathToFile = path;

            using (StreamReader reader = new StreamReader(path))
            {
                using (var ms = new MemoryStream())
                {
                    reader.BaseStream.CopyTo(ms);
                    // Counts whole 16-byte lines only, so a 40-byte file gives 2 lines and its
                    // last 8 bytes are never read by line.
                    _wsadIloscLinii = Convert.ToUInt32(ms.Length) / 16;
                    // Replaces the 64 KiB initial buffer with an array exactly the size of the
                    // file.
                    _wsad = ms.ToArray();
                }
            }
        }

        public String GetPath
        {
            get { return _pathToFile; }
        }
        public void ClearFile()
        {
            // Zeroes the buffer but keeps its size.
            Array.Clear(_wsad, 0, _wsad.Length);
            _pathToFile = "";
            _wsadIloscLinii = 0;
        }

        public UInt32 GetNumberOfLines { get { return _wsadIloscLinii; } }

        /// <summary>
        /// Copies line lineNmbr (bytes 16*lineNmbr onward) into destArray at startIndex. Both
        /// arrays must have room for 16 bytes, or an IndexOutOfRangeException is thrown.
        /// </summary>
        public void LoadLineToArray(ref Byte[] destArray, Int32 startIndex, Int32 lineNmbr)
        {
            for (int i = 0; i < 16; i++)
            {
                destArray[i + startIndex] = _wsad[i + (16 * lineNmbr)];
            }
        }
        #region PUBLIC CONSTRUCTORS/DESTRUCTORS
        public RingClass()
        {
        }
        #endregion

        public enum eBellType
        {
            /// <summary> Melodia nr 1 w pierwotnym pliku WAV </summary>
            eBT_Ring1 = 1,
            /// <summary> Melodia nr 2 w pierwotnym pliku WAV </summary>
            eBT_Ring2 = 2,
            /// <summary> Melodia nr 3 w pierwotnym pliku WAV </summary>
            eBT_Ring3 = 3,
            /// <summary> Melodia nr 4 w pierwotnym pliku WAV </summary>
            eBT_Ring4 = 4,
            /// <summary> Melodia nr 5 w pierwotnym pliku WAV </summary>
            eBT_Ring5 = 5,
            /// <summary> Melodia nr 6 w pierwotnym pliku WAV </summary>
            eBT_Ring6 = 6,
            /// <summary> Melodia nr 7 w pierwotnym pliku WAV </summary>
            eBT_Ring7 = 7,
            /// <summary> Melodia nr 8 w pierwotnym pliku WAV </summary>
            eBT_Ring8 = 8,
            /// <summary> Melodia sygnału wewnętrznego </summary>
            eBT_Intercom = 10,
            /// <summary> Melodia połączenia domofonowego </summary>
            eBT_Ring = 11,
            /// <summary> Melodia połączenia panelowego </summary>
            eBT_PanelBell = 12,
            /// <summary> Melodia komendy nr 1 </summary>
            eBT_Command1 = 13,
            /// <summary> Melodia komendy nr 2 </summary>
            eBT_Command2 = 14,
            /// <summary> Melodia komendy nr 3 </summary>
            eBT_Command3 = 15,
            /// <summary> Melodia sygnału zajęty </summary>
            eBT_Busy = 200,
            /// <summary> Melodia standardowa sygnału otwarcia </summary>
            eBT_Open = 201
        }
    }
}
