/*
 * Holds one video switch's settings in a plain object: the constructor copies the global address,
 * switch number, config mode and password from a ProV3VideoSw2Mini, and the parameterless
 * constructor leaves them at their defaults.
 */
using System;

using System.Xml.Serialization;

namespace PROv3Libraries
{
    public class VideoSW2Entry
    //класс для хранения данных 1 видеокоммутатора 2-го поколения
    {
        public VideoSW2Entry(ProV3VideoSw2Mini _vSw2)
        {
            
            GlobalAddress = _vSw2.AddressGlobal;
            SwitchNumber = _vSw2.SwitchNumber;

            
            ConfigFromDpsw = _vSw2.ModeConfigFromDpsw1;
            Password = _vSw2.Password;
        }

        public VideoSW2Entry()
        { }

        public byte SwitchNumber { get; set; }
        public UInt16 GlobalAddress { get; set; }


        //0
        public ProV3VideoSw2Mini.ModeConfigFromDpsw ConfigFromDpsw { get; set; }

        public UInt16 Password { get; set; }
    }
}
