/*
 * Defines plain settings entries that copy the values of device classes into settable properties,
 * each with a copying constructor and an empty one.
 */
using HardwareCommunicator;
using System;

namespace PROv3Libraries
{
    public class ModuloEntry : PanelEntry
    {
        /// <summary>
        /// Shared panel fields are copied by the PanelEntry base constructor; only the module's
        /// volumes and enable flags are taken here, with ConversationVolume going to
        /// ConverstationVolume.
        /// </summary>
        public ModuloEntry(ProV3ModuloClass _modulo) : base(_modulo)
        {
            RingingVolume =_modulo.RingingVolume;
            ConverstationVolume = _modulo.ConversationVolume;
            VoiceCommandsEnable = _modulo.VoiceCommandsEnable;
            PanelMasterEnable = _modulo.PanelMasterEnable;
            ExternalPowerEnable = _modulo.ExternalPowerEnable;
}
        /// <summary>
        /// The empty constructors leave every property at its type's default, 0 or false.
        /// </summary>
        public ModuloEntry() { }
        public byte RingingVolume { get; set; }
        public byte ConverstationVolume { get; set; }
        public bool VoiceCommandsEnable { get; set; }
        public bool PanelMasterEnable { get; set; }
        public bool ExternalPowerEnable { get; set; }
    }
    public class MultigateEntry
    {
        /// <summary>
        /// Only the password is kept from the multigate, and this type has no base entry class.
        /// </summary>
        public MultigateEntry(ProV3MultigateClass _multigate)
        {
            Password = _multigate.Password;
        }
        public MultigateEntry() { }
        public UInt16 Password { get; set; }
    }
    public class PanelZSEntry : PanelEntry
    {
        /// <summary>
        /// As with ModuloEntry, the base copies the panel fields and this constructor adds two
        /// flags.
        /// </summary>
        public PanelZSEntry(ProV3PanelZSClass _panelZS):base(_panelZS)
        {
            LockCodeChange = _panelZS.LockCodeChange;
            CallFromKeyboard = _panelZS.CallFromKeyboard;
        }
        public PanelZSEntry() { }
        public bool LockCodeChange { get; set; }
        public bool CallFromKeyboard { get; set; }
    }
    public class XPro800Entry : MonitorEntry
    {
        /// <summary>
        /// This constructor calls the parameterless MonitorEntry constructor, so every inherited
        /// value is set here; the properties assigned but not declared in this class come from
        /// MonitorEntry. ConfigFromDpsw is taken from ModeConfigFromDpsw1, and only ActiveF2Time
        /// and IntercomRingingAddress are added by XPro800Entry.
        /// </summary>
        public XPro800Entry(ProV3xPro800Class _xpro800)
        {
            Address = _xpro800.Address;
            IntercomAddress = _xpro800.IntercomAddress;
            IntercomNew = _xpro800.IntercomNew;
            RingingVolume = _xpro800.RingingVolume;
            ConversationVolume = _xpro800.ConversationVolume;
            Brightness = _xpro800.Brightness;
            Color = _xpro800.Color;
            RingGlobalType = _xpro800.RingGlobalType;
            RingIntercomType = _xpro800.RingIntercomType;
            Password = _xpro800.Password;
            ConfigFromDpsw = _xpro800.ModeConfigFromDpsw1;
            ActiveF2Time = _xpro800.ActiveF2Time;
            IntercomRingingAddress = _xpro800.IntercomRingingAddress;
            AbilityToAutoOpening = _xpro800.AbilityToAutoOpening;
            AbilityToPreview = _xpro800.AbilityToPreview;
            EnableAutoOpening = _xpro800.EnableAutoOpening;
            EnablePreview = _xpro800.EnablePreview;
            EnableAutoCallEnd = _xpro800.EnableAutoCallEnd;
            ConversationTime = _xpro800.ConversationTime;
        }
        public XPro800Entry() { }
        public byte ActiveF2Time { get; set; }
        public byte IntercomRingingAddress { get; set; }
    }
}
