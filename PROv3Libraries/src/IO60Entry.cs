/*
 * Plain property bag that holds one PRO-I/O-60 module's nine settings, filled from
 * ProV3IoMiniClass properties; the device type, version and unlock flag are not carried.
 */
using System;

namespace PROv3Libraries
{
    /// <summary>
    /// Snapshot of one PRO-I/O-60 module's settings copied from a ProV3IoMiniClass; the
    /// parameterless constructor is needed for XML serialization.
    /// </summary>
    public class IO60Entry
    {
        /// <summary>
        /// Copies each value through the device's public properties; a null _io throws
        /// NullReferenceException at the first read.
        /// </summary>
        public IO60Entry(ProV3IoMiniClass _io)
        {
            GlobalAddress = _io.AddressGlobal;
            IntercomAddress = _io.AddressIntercom;
            ConfigFromDpsw = _io.ModeConfigFromDpsw1;
            ModeOutputMode = _io.ModeOutputMode1;
            ModeOutputStable = _io.ModeOutputStable1;
            ModeOutputWithElock = _io.ModeOutputWithElock1;
            MonostableTime = _io.MonostableTime;
            RelayKeepOffSynchronous = _io.RelayKeppOffSynchronous;
            Password = _io.Password;
        }
        /// <summary>
        /// Leaves every property at its default: zero numbers and the enum members valued 0
        /// (Memory, InputOutput, Monostable, Disabled).
        /// </summary>
        public IO60Entry() { }

        public UInt16 GlobalAddress { get; set; }
        public byte IntercomAddress { get; set; }
        public ProV3IoMiniClass.ModeConfigFromDpsw ConfigFromDpsw { get; set; }
        public ProV3IoMiniClass.ModeOutputMode ModeOutputMode { get; set; }
        public ProV3IoMiniClass.ModeOutputStable ModeOutputStable { get; set; }
        public ProV3IoMiniClass.ModeOutputWithElock ModeOutputWithElock { get; set; }
        public byte MonostableTime { get; set; }
        public byte RelayKeepOffSynchronous { get; set; }
        public UInt16 Password { get; set; }
    }
}
