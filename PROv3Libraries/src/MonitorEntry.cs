/*
 * Plain property bag of seventeen monitor settings read from a ProV3Mpro7Class, so one monitor's
 * configuration can be held and serialized apart from the device object.
 */
using System;

namespace PROv3Libraries
{
    /// <summary>
    /// Snapshot of one monitor's settings copied from a ProV3Mpro7Class; XPro800Entry extends it.
    /// The parameterless constructor is needed for XML serialization.
    /// </summary>
    public class MonitorEntry
    {
        /// <summary>
        /// Reads each value once, at construction; all of them are value types, so later changes to
        /// _mpro7 do not reach this entry, and a null argument throws NullReferenceException.
        /// </summary>
        public MonitorEntry(ProV3Mpro7Class _mpro7)
        {
            Address = _mpro7.Address;
            IntercomAddress = _mpro7.IntercomAddress;
            IntercomNew = _mpro7.IntercomNew;
            RingingVolume = _mpro7.RingingVolume;
            ConversationVolume = _mpro7.ConversationVolume;
            Brightness = _mpro7.Brightness;
            Color = _mpro7.Color;
            RingGlobalType = _mpro7.RingGlobalType;
            RingIntercomType = _mpro7.RingIntercomType;
            Password = _mpro7.Password;
            // The source value must be assignable to ProV3UMpro4Class.ModeConfigFromDpsw, the type
            // that the ConfigFromDpsw property declares.
            ConfigFromDpsw = _mpro7.ModeConfigFromDpsw1;
            AbilityToAutoOpening = _mpro7.AbilityToAutoOpening;
            AbilityToPreview = _mpro7.AbilityToPreview;
            EnableAutoOpening = _mpro7.EnableAutoOpening;
            EnablePreview = _mpro7.EnablePreview;
            EnableAutoCallEnd = _mpro7.EnableAutoCallEnd;
            ConversationTime = _mpro7.ConversationTime;
        }
        /// <summary>
        /// Every property starts at zero, false or the enum's zero member until a setter or the
        /// serializer fills it.
        /// </summary>
        public MonitorEntry() { }

        public UInt16 Address { get; set; }
        public byte IntercomAddress { get; set; }
        public bool IntercomNew { get; set; }
        public byte RingingVolume { get; set; }
        public byte ConversationVolume { get; set; }
        public UInt16 Brightness { get; set; }
        public UInt16 Color { get; set; }
        public byte RingGlobalType { get; set; }
        public byte RingIntercomType { get; set; }
        public UInt16 Password { get; set; }
        public ProV3UMpro4Class.ModeConfigFromDpsw ConfigFromDpsw { get; set; }
        public bool AbilityToAutoOpening { get; set; }
        public bool AbilityToPreview { get; set; }
        public bool EnableAutoOpening { get; set; }
        public bool EnablePreview { get; set; }
        public bool EnableAutoCallEnd { get; set; }
        public byte ConversationTime { get; set; }
    }
}
