/*
 * Decodes and encodes the parameter frames of a monitor device derived from ProV3Mpro7Class,
 * adding two settings, ActiveF2Time and IntercomRingingAddress, to the inherited fields.
 * DevAnalyse fills fields from one received parameter block chosen by its number.
 * DevPrepareToWrite builds an outgoing frame from the same fields behind a header of MAC bytes and
 * the parameter number. Parameters 1 and 2 use matching byte positions in both directions, so a
 * layout change must be made in both methods. Compare extends the base comparison with the two
 * added settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PROv3Libraries
{
    // Мониторная трубка, 2 поколения (Pro800) + вложенная ВП, имеющая абсолютно те же характеристики
    public class ProV3xPro800Class:ProV3Mpro7Class
    {

        public ProV3xPro800Class()
        { }  //пустой конструктор

        //конструктор копирования
        public ProV3xPro800Class(ProV3xPro800Class other)
            : base(other)
        {
            // other goes to the base constructor first; only the two properties this class adds
            // are copied here.
            ActiveF2Time = other.ActiveF2Time;
            IntercomRingingAddress = other.IntercomRingingAddress;
        }

        //функции дофункционального интерфейса
        public byte ActiveF2Time { get; set; }
        /// <summary>
        /// Byte 8 of parameter 1, read and written at the same position; ActiveF2Time is byte 7.
        /// </summary>
        public byte IntercomRingingAddress { get; set; }


        // методы

        //конвертация данных из HF формата
        public new bool DevAnalyse(ref byte[] sourceArray, byte paramNmbr)
        {
            // Declared with new, so it hides the base DevAnalyse and runs only when called through
            // a ProV3xPro800Class reference. It returns true for parameter numbers 0, 1 and 2, and
            // false with no field changed for any other number. The array length is not checked,
            // so a short block throws IndexOutOfRangeException.
            bool res = false;

            switch (paramNmbr) 
            {
                // 0 параметр состоянтия трубки
                case 0:

                    // DevType
                    DevType = (eDevType)sourceArray[0];

                    // DevVersion
                    _SoftVer = 0;
                    for (int i = 0; i < Constants.SIZEOF_VER_FLD; i++)
                    {
                        // Big-endian: the first version byte, at index 1, gets the largest shift,
                        // and each following byte lands eight bits lower.
                        _SoftVer += (UInt32)sourceArray[1 + i] << (Constants.SIZEOF_VER_FLD - 1 - i) * 8;
                    }

                    // FlagUnlock
                    if (1 == (sourceArray[4] & 1))
                    {
                        _FlagUnock = true;
                    }
                    else
                    {
                        _FlagUnock = false;
                    }

                    // MacAdr и Address старший байт и признак старого формата интеркомов
                    _Address = sourceArray[5];
                    // The address here is 10 bits: byte 5 gives the low eight, and bits 6-7 of
                    // byte 6 (mask 192) move to bits 8-9, so 0x10 and 0xC0 give 0x310. Bits 0-1 of
                    // byte 6 are the intercom address and bit 3 is the new-intercom flag.
                    _Address += (UInt16)((sourceArray[6]&192)<<2);
                    _IntercomAddress = (byte)(sourceArray[6] & 3);
                    if ((sourceArray[6] & 8) == 8)
                    {
                        _IntercomNew = true;
                    }
                    else
                    {
                        _IntercomNew = false;
                    }

                    res = true;

                    break;

                //1 параметр
                case 1:
                    // Ringing Volume
                    _RingingVolume = (sourceArray[0]);

                    // Conversation Volume
                    _ConversationVolume = (sourceArray[1]);

                    // Brightness
                    _Brightness = (sourceArray[2]);

                    // Color
                    _Color = (sourceArray[3]);

                    // RingGlobalType
                    _RingGlobalType = (sourceArray[4]);

                    // RingIntercomType
                    _RingIntercomType = (sourceArray[5]);

                    // ConversationTimeF1
                    _ConversationTime = (sourceArray[6]);

                    // ConversationTimeF2
                    ActiveF2Time = (sourceArray[7]);

                    // IntercomRingingAdress
                    IntercomRingingAddress = (sourceArray[8]);

                    // Parameter 1 is nine one-byte settings at indexes 0 to 8, in the same order
                    // that DevPrepareToWrite emits them.
                    res = true;

                    break;

                //2 параметр
                case 2:
                    
                    //Password
                    _Password = (UInt16)(sourceArray[0]<<8);
                    // The password is big-endian in bytes 0 and 1, so 0x12, 0x34 gives 0x1234.
                    _Password += (UInt16)(sourceArray[1] & 255);

                    //Мешок бит №1
                    byte paramByte2=sourceArray[2];
                    //--------------------

                    //config from DPSW
                    if ((paramByte2 & 1) == 1)
                    {
                        // Byte 2 is a bit set: bit 0 picks Dipswitch or Memory, bit 1 marks the
                        // old intercom format, and bits 2 to 6 hold the ability and enable flags
                        // in the order below.
                        _modeConfigFromDpsw = ModeConfigFromDpsw.Dipswitch;
                    }
                    else
                    {
                        _modeConfigFromDpsw = ModeConfigFromDpsw.Memory;
                    }

                    //IntercomNew
                    if ((paramByte2 & 2) == 2)
                    {
                        // Inverted: a set bit 1 clears _IntercomNew.
                        _IntercomNew = false;
                    }
                    else
                    {
                        _IntercomNew = true;
                    }

                    //AbilityToAutoOpening
                    if ((paramByte2 & 4) == 4)
                    {
                        _abilityToAutoOpening = true;
                    }
                    else
                    {
                        _abilityToAutoOpening = false;
                    }

                    //AbilityToPreview
                    if ((paramByte2 & 8) == 8)
                    {
                        _abilityToPreview = true;
                    }
                    else
                    {
                        _abilityToPreview = false;
                    }

                    //_enableAutoOpening
                    if ((paramByte2 & 16) == 16)
                    {
                        _enableAutoOpening = true;
                    }
                    else
                    {
                        _enableAutoOpening = false;
                    }

                    //_enablePreview
                    if ((paramByte2 & 32) == 32)
                    {
                        _enablePreview = true;
                    }
                    else
                    {
                        _enablePreview = false;
                    }

                    //_enableAutoCallEnd
                    if ((paramByte2 & 64) == 64)
                    {
                        _enableAutoCallEnd = true;
                    }
                    else
                    {
                        _enableAutoCallEnd = false;
                    }
                    //----------------------

                    //Адрес интеркома и старого формата
                    _IntercomAddress = (byte)(sourceArray[3] & 3);
                    // This is assigned after the byte 2 bit, so bit 7 of byte 3 finally decides
                    // _IntercomNew for this parameter; bits 0-1 of byte 3 hold the intercom
                    // address.
                    if ((sourceArray[3] & 128) == 128)
                    {
                        _IntercomNew = true;
                    }
                    else
                    {
                        _IntercomNew = false;
                    }
                    //-----------------

                    //Старший и младший байт адреса
                    _Address = (UInt16)(sourceArray[4] << 8);
                    // Unlike parameter 0, the address here is a full 16 bits, high byte first at
                    // index 4.
                    _Address += (UInt16)(sourceArray[5] & 255);
                    //-----------------------

                    res = true;
                    break;

            }

            return res;
        }

        //конвертация данных в формат для загрузки
        public List<byte> DevPrepareToWrite(byte frameOffset)
        {
            // The frame is four MacByte values, then the parameter number, then its payload; any
            // frameOffset other than 1 or 2, including 0, returns only this five-byte header.
            List<byte> resArray=new List<byte>();

            //заполняем MAC-адрес
            resArray.Add(MacByte(0));
            resArray.Add(MacByte(1));
            resArray.Add(MacByte(2));
            resArray.Add(MacByte(3));

            //прописываем параметр который пишем
            resArray.Add(frameOffset);

            switch (frameOffset)
            {
                //1 параметр
                case 1:
                    // Nine bytes mirroring DevAnalyse parameter 1, which gives a 14-byte frame.
                    resArray.Add(_RingingVolume);
                    resArray.Add(_ConversationVolume);
                    resArray.Add(_Brightness);
                    resArray.Add(_Color);
                    resArray.Add(_RingGlobalType);
                    resArray.Add(_RingIntercomType);
                    resArray.Add(_ConversationTime);
                    resArray.Add(ActiveF2Time);
                    resArray.Add(IntercomRingingAddress);


                    break;

                //2 параметр
                case 2:

                    //Password
                    resArray.Add((byte)(_Password>>8));
                    // Big-endian, matching the read side: 0x1234 becomes 0x12 then 0x34.
                    resArray.Add((byte)(_Password & 255));
                    //----------------

                    //Мешок бит №1
                    byte paramByte2;
                    //--------------------

                    //config from DPSW
                    if (_modeConfigFromDpsw == ModeConfigFromDpsw.Dipswitch)
                    {
                        // The flags byte is built by adding bit values; Dipswitch, new intercom,
                        // auto-opening ability and auto-opening enabled give 1 + 4 + 16 = 21.
                        paramByte2 = 1;
                    }
                    else
                    {
                        paramByte2 = 0;
                    }

                    //IntercomNew
                    if (_IntercomNew == false)
                    {
                        // Set only for the old format, the inverse of _IntercomNew, matching how
                        // DevAnalyse reads bit 1.
                        paramByte2 += 2;
                    }

                    //AbilityToAutoOpening
                    if (_abilityToAutoOpening == true)
                    {
                        paramByte2 += 4;
                    }


                    //AbilityToPreview
                    if (_abilityToPreview == true)
                    {
                        paramByte2 += 8;
                    }


                    //_enableAutoOpening
                    if (_enableAutoOpening == true)
                    {
                        paramByte2 += 16;
                    }


                    //_enablePreview
                    if (_enablePreview == true)
                    {
                        paramByte2 += 32;
                    }


                    //_enableAutoCallEnd
                    if (_enableAutoCallEnd == true)
                    {
                        paramByte2 += 64;
                    }

                    resArray.Add(paramByte2);

                    //-------------

                    //Адрес интеркома и старого формата
                    resArray.Add(_IntercomAddress);

                    //-----------------

                    //Старший и младший байт адреса
                    resArray.Add((byte)(_Address >> 8));
                    // The intercom address byte comes first, then the 16-bit address high byte
                    // first; a parameter 2 frame totals 11 bytes.
                    resArray.Add((byte)(_Address & 255));
                    //-----------------------
                    break;

            }

            return resArray;
        }

        //Сравнение эк
        public bool Compare(ProV3xPro800Class other)
        {
            // The two added settings are checked only when the base comparison matches, and the
            // first difference returns false.
            bool res = base.Compare(other);

            if (res == true)
            {
                //если в параметрах есть разница то обнуляем результат
                if (ActiveF2Time != other.ActiveF2Time)
                {
                    return false;
                }

                if (IntercomRingingAddress != other.IntercomRingingAddress)
                {
                    return false;
                }

            }

            return res;
        }
    }
}
