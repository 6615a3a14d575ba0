/*
 * Defines plain data objects. umproEntry takes a snapshot of a ProV3UMpro4Class's settings in its
 * constructor. UpdateData, Revision, Firmware and Software describe an XML layout through
 * XmlSerializer attributes: a root element holding revisions, each with a version string and
 * firmware and software file entries.
 */
using System;
using System.Collections.Generic;

using System.Xml;
using System.Xml.Serialization;

namespace PROv3Libraries
{
    public class umproEntry
    //класс для хранения данных 1 вызывной панели из системы
    {
        public umproEntry(ProV3UMpro4Class _umpro)
        {
            // Every copied value is a value type, so later changes to the device object do not
            // affect this entry.
            Address = _umpro.Address;
            IntercomAddress = _umpro.IntercomAddress;
            ConfigFromDpsw = _umpro.ModeConfigFromDpsw1;
            IntercomNew = _umpro.IntercomNew;
            RingGlobalType = _umpro.RingGlobalType;
            RingIntercomType = _umpro.RingIntercomType;
            Password = _umpro.Password;
            AbilityToAutoOpening = _umpro.AbilityToAutoOpening;
            AbilityToPreview = _umpro.AbilityToPreview;
            EnableAutoOpening = _umpro.EnableAutoOpening;
            EnablePreview = _umpro.EnablePreview;
            EnableAutoCallEnd = _umpro.EnableAutoCallEnd;
            ConversationTime = _umpro.ConversationTime;
            DevType = _umpro.DevType;
        }
        public umproEntry ()
        { }

        //UMPRO
        public UInt16 Address { get; set; }
        public byte IntercomAddress { get; set; }
        public ProV3UMpro4Class.ModeConfigFromDpsw ConfigFromDpsw { get; set; }
        public bool IntercomNew { get; set; }

        //1
        public byte RingGlobalType { get; set; }
        public byte RingIntercomType { get; set; }

        //2
        public UInt16 Password { get; set; }
        public bool AbilityToAutoOpening { get; set; }
        public bool AbilityToPreview { get; set; }
        public bool EnableAutoOpening { get; set; }
        public bool EnablePreview { get; set; }
        public bool EnableAutoCallEnd { get; set; }
        public byte ConversationTime { get; set; }

        
        public ProV3DeviceClass.eDevType DevType { get; set; }
    }

    [XmlRoot("UpdateData")]
    public class UpdateData
    {
        public UpdateData()
        {
            // Initialised so the list is not null after construction. XmlElement on the list makes
            // each item a Revision element directly under UpdateData, with no wrapper element.
            Revision = new List<Revision>();
        }
        [XmlElement("Revision")]
        public List<Revision> Revision { get; set; }
    }
    public class Revision
    {
        [XmlElement("RevisionVersion")]
        public string RevisionVersion { get; set; }

        /// <summary>
        /// Public fields created at construction, so Firmware and Software are not null on a new
        /// Revision; XmlSerializer writes public fields as elements as well.
        /// </summary>
        [XmlElement("Firmware")]
        public Firmware Firmware = new Firmware();
        [XmlElement("Software")]
        public Software Software = new Software();
    }

    public class Firmware
    {

        [XmlElement("Version")]
        public string Version { get; set; }

        [XmlElement("File")]
        public string File  { get; set; }

        [XmlElement("MD5")]
        public string MD5 { get; set; }
    }

    /// <summary>
    /// Inherits Version, File and MD5, so a Software element has the same children as a Firmware
    /// element.
    /// </summary>
    public class Software:Firmware
    {
        

    }
}
