/*
 * Plain property bag of ten panel settings taken from a ProV3PanelClass, including its button
 * address list, for holding or serializing one panel's configuration apart from the device.
 */
using System;
using System.Collections.Generic;

namespace PROv3Libraries
{
    /// <summary>
    /// Snapshot of one panel's settings copied from a ProV3PanelClass; ModuloEntry and
    /// PanelZSEntry extend it. The parameterless constructor is needed for XML serialization.
    /// </summary>
    public class PanelEntry
    {
        /// <summary>
        /// Takes the list that _panel.ButtonList returns as it stands; the other nine values are
        /// value types and are fixed at construction.
        /// </summary>
        public PanelEntry(ProV3PanelClass _panel)
        {
            ButtonList = _panel.ButtonList;
            ElockTime = _panel.ElockTime;
            ElockType = _panel.ElockType;
            InputDelay = _panel.InputDelay;
            InputType = _panel.InputType;
            InputRingAddress = _panel.InputRingAddress;
            Password = _panel.Password;
            RingTimeout = _panel.RingTimeout;
            TalkTimeout = _panel.TalkTimeout;
            ResetDisabled = _panel.ResetDisabled;
        }
        /// <summary>
        /// ButtonList stays null here until a setter or the serializer fills it.
        /// </summary>
        public PanelEntry() { }

        public List<UInt16> ButtonList { get; set; }
        public byte ElockTime { get; set; }
        public ProV3PanelClass.eLockType ElockType { get; set; }
        public byte InputDelay { get; set; }
        public bool InputType { get; set; }
        public UInt16 InputRingAddress { get; set; }
        public UInt16 Password { get; set; }
        public byte RingTimeout { get; set; }
        public byte TalkTimeout { get; set; }
        public bool ResetDisabled { get; set; }
    }
}
