/*
 * Each test builds SimDevice values and hands them to a DeviceSimulator. Its Link is passed by ref
 * into CommunicationClass. The test then compares what the call returned, or left in its ref
 * arguments, with what the simulated device received or holds. Seed gives each device family
 * non-default settings, so settings frames can be checked byte for byte against DevPrepareToWrite
 * output after its first five bytes. Calls follow the program's order: unlock before examining,
 * OpenTunnel before a firmware load and CloseTunnel after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using HardwareCommunicator;
using PROv3Libraries;
using PROv3Manager;
using Xunit;
using DevType = PROv3Libraries.ProV3DeviceClass.eDevType;
using Status = PROv3Libraries.CommunicationClass.eCommExaminationStatus;

// The protocol jobs of CommunicationClass against devices played by DeviceSimulator, on the PROUSB
// ST tunnel (true) or a CDN programmer through the FTDI stand-in (false).
public class CommunicationTests
{
    /// <summary>
    /// xUnit makes a new instance of the class for every test case, so each case gets a fresh
    /// CommunicationClass and nothing carries over between cases.
    /// </summary>
    private readonly CommunicationClass comm = new CommunicationClass();

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Search_FindsTheDevicesOnTheLink(bool viaProUsbSt)
    {
        // The second device has its own MAC, type and version, so a mix-up between the two shows
        // in the comparison. On the tunnel both devices sit on the link; on the CDN link only the
        // first does.
        SimDevice[] devices = { new SimDevice(), new SimDevice { Mac = 0x88776655, Type = DevType.eDT_UMPRO4, Version = 0x030007 } };
        using DeviceSimulator sim = new DeviceSimulator(viaProUsbSt, devices.Take(viaProUsbSt ? 2 : 1).ToArray());
        // Kept in a local because every CommunicationClass call takes the link by ref.
        HardwareCommunicatorClass hw = sim.Link;
        // An unlock before the search holds the tunnel open; the flag must still tell the tunnel's state after it.
        comm.UnlockProV3Device(ref hw, new ProV3PanelClass { MAC = devices[0].Mac });
        // The same link goes in both ref parameters.
        List<ProV3DeviceClass> found = comm.GetConnectedProV3Devices(ref hw, ref hw);
        // Sequence equality also checks order, so the search must list devices in the simulator's
        // order.
        Assert.Equal(sim.Devices.Select(d => (d.Mac, d.Type, d.Version)), found.Select(f => (f.MAC, f.DevType, f.SoftVer)));
        Thread.Sleep(300);   // the simulator takes the last frame
        // Compares the simulator's own view of the tunnel with the flag the communicator keeps.
        Assert.Equal(sim.TunnelOpen, hw.tunnelOpened);
    }

    // A device holds what DevPrepareToWrite builds from a seed; ExamineProV3Device must read every
    // frame into a new object of the family so that it builds the same bytes again.
    [Theory]
    [InlineData(DevType.eDT_PanelPro6NP, 3)]
    [InlineData(DevType.eDT_PanelProZS, 3)]
    [InlineData(DevType.eDT_MODULO, 3)]
    [InlineData(DevType.eDT_MPRO7, 3)]
    [InlineData(DevType.eDT_UMPRO4, 3)]
    [InlineData(DevType.eDT_xPRO800, 3)]
    [InlineData(DevType.eDT_VideoSW2Mini, 2)]
    [InlineData(DevType.eDT_PRO_IO60, 2)]
    [InlineData(DevType.eDT_Multigate, 2)]
    public void Examine_ReadsTheFramesOfEachFamily(DevType type, int frames)
    {
        ProV3DeviceClass seed = Seed(type);
        using DeviceSimulator sim = new DeviceSimulator(true, SimDevice.Holding(seed, frames));
        // As found by the search (MPRO7 3.0.7 and later has three frames).
        dynamic read = Activator.CreateInstance(seed.GetType());
        // The object starts with only what a search would fill in, so everything else must come
        // from the examination.
        read.MAC = seed.MAC;
        // Version 3.0.7 packs one byte per part as 0x030007.
        read.SoftVer = 0x030007u;
        // The overload the program calls with a variable of that class.
        Type[] overload = { typeof(HardwareCommunicatorClass).MakeByRefType(), read.GetType().MakeByRefType() };
        // GetMethod with exact by-ref parameter types picks the overload for this concrete class
        // rather than for the base class.
        Assert.Equal(Status.eCommES_ok, typeof(CommunicationClass).GetMethod("ExamineProV3Device", overload).Invoke(comm, new object[] { sim.Link, read }));
        // Differs from the 0x030007 set above, so a pass shows the examination overwrote SoftVer.
        Assert.Equal(0x030109u, (uint)read.SoftVer);
        // Frames are numbered from 1 and n stops below frames. A three-frame family compares
        // frames 1 and 2; a two-frame family compares only frame 1.
        for (byte n = 1; n < frames; n++)
            Assert.Equal(sim.Devices[0].Params[n], ((List<byte>)read.DevPrepareToWrite(n)).Skip(5));
    }

    /// <summary>
    /// Every family except the default branch gets non-default values, so a field dropped while
    /// reading shows up as a byte mismatch. Multigate uses its defaults.
    /// </summary>
    private static ProV3DeviceClass Seed(DevType type)
    {
        ProV3DeviceClass d = type switch
        {
            DevType.eDT_PanelPro6NP => new ProV3PanelClass { ButtonList = { 0x101, 0x202, 0x303, 0x404, 0x505, 0x606 }, RingGlobal = 3, ElockTime = 7, ElockType = ProV3PanelClass.eLockType.lt_relay, InputDelay = 2, TalkTimeout = 90, InputRingAddress = 0x0105, ResetDisabled = true },
            DevType.eDT_PanelProZS => new ProV3PanelZSClass { ButtonList = { 0x101, 0x202 }, RingGlobal = 3, ElockTime = 7, RingTimeout = 20, LockCodeChange = true, InputRingAddress = 0x0105 },
            DevType.eDT_MODULO => new ProV3ModuloClass { ButtonList = { 0x101, 0x202, 0x303, 0x404 }, RingingVolume = 5, ConversationVolume = 6, ElockTime = 7, VoiceCommandsEnable = true },
            DevType.eDT_MPRO7 => new ProV3Mpro7Class { RingingVolume = 5, Brightness = 40, ConversationTime = 60, Address = 0x0123, EnablePreview = true },
            DevType.eDT_UMPRO4 => new ProV3UMpro4Class { Address = 0x0123, RingGlobalType = 2, IntercomAddress = 1, EnableAutoCallEnd = true, ConversationTime = 60 },
            DevType.eDT_xPRO800 => new ProV3xPro800Class { RingingVolume = 5, ActiveF2Time = 9, IntercomRingingAddress = 4, Address = 0x0123, ModeConfigFromDpsw1 = ProV3UMpro4Class.ModeConfigFromDpsw.Dipswitch },
            DevType.eDT_VideoSW2Mini => new ProV3VideoSw2Mini { AddressGlobal = 0x0123, SwitchNumber = 2, ModeConfigFromDpsw1 = ProV3VideoSw2Mini.ModeConfigFromDpsw.Dipswitch },
            DevType.eDT_PRO_IO60 => new ProV3IoMiniClass { AddressGlobal = 0x0123, AddressIntercom = 2, ModeOutputStable1 = ProV3IoMiniClass.ModeOutputStable.Bistable, MonostableTime = 8, RelayKeppOffSynchronous = 3 },
            _ => new ProV3MultigateClass(),
        };
        // MAC, type and password are shared by all families. The Modulo test reuses Password as
        // the unlock password.
        d.MAC = 0x44332211;
        d.DevType = type;
        d.Password = 0x1234;
        return d;
    }

    [Theory]
    [InlineData("split", Status.eCommES_ok)]
    [InlineData("checksum", Status.eCommES_error)]
    [InlineData("silent", Status.eCommES_error)]
    public void Examine_TakesASplitReplyAndRefusesAWrongChecksumOrSilence(string fault, Status expected)
    {
        // The fault string sets exactly one of the three flags. "split" is the only case expected
        // to succeed.
        SimDevice dev = new SimDevice { Type = DevType.eDT_UMPRO4, SplitReply = fault == "split", BadChecksum = fault == "checksum", Silent = fault == "silent" };
        using DeviceSimulator sim = new DeviceSimulator(false, dev);
        HardwareCommunicatorClass hw = sim.Link;
        // Only the MAC is set. On failure the type must stay eDT_NotDeclared, as asserted below.
        ProV3DeviceClass found = new ProV3DeviceClass { MAC = dev.Mac };
        // Runs on a task so a hang fails the test after 10 s instead of blocking the run. The
        // lambda captures hw and found, so the ref updates are visible here afterwards.
        Task<Status> examine = Task.Run(() => comm.ExamineProV3Device(ref hw, ref found));
        Assert.True(examine.Wait(10000), "a silent device keeps ExamineProV3Device waiting");
        Assert.Equal(expected, examine.Result);
        Assert.Equal(expected == Status.eCommES_ok ? dev.Type : DevType.eDT_NotDeclared, found.DevType);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void WriteDevice_SendsThePreparedFramesAndReportsTheAnswer(bool unlocked)
    {
        // Seeded values make the sent frames distinct and checkable.
        ProV3PanelClass panel = (ProV3PanelClass)Seed(DevType.eDT_PanelPro6NP);
        SimDevice dev = new SimDevice { Unlocked = unlocked };
        using DeviceSimulator sim = new DeviceSimulator(false, dev);
        HardwareCommunicatorClass hw = sim.Link;
        // The result must match the lock state: true only when the device accepted the frames.
        Assert.Equal(unlocked, comm.WriteDevice(panel, ref hw, ref hw));
        // A locked device refuses frame 1, and then frame 2 is not sent.
        for (byte n = 1; n <= 2; n++)
            Assert.Equal(unlocked ? panel.DevPrepareToWrite(n).Skip(5).ToArray() : null, dev.Params.GetValueOrDefault(n));
    }

    [Theory]
    [InlineData(0x1234, Status.eCommES_unblocked)]
    [InlineData(0x4321, Status.eCommES_error)]
    public void Unlock_OpensTheDeviceWithItsPassword(int password, Status expected)
    {
        // The device's password is 0x1234; the second case sends a wrong one.
        SimDevice dev = new SimDevice { Password = 0x1234 };
        using DeviceSimulator sim = new DeviceSimulator(true, dev);
        HardwareCommunicatorClass hw = sim.Link;
        ProV3PanelClass panel = new ProV3PanelClass { MAC = dev.Mac, PasswordToUnlock = (ushort)password };
        // Only a matching password gives eCommES_unblocked; any other gives eCommES_error.
        Assert.Equal(expected, comm.UnlockProV3Device(ref hw, ref panel));
        Assert.Equal(expected == Status.eCommES_unblocked, dev.Unlocked);
        // The panel's flag must follow the device's real state in both cases.
        Assert.Equal(dev.Unlocked, panel.FlagUnlock);
    }

    // The Modulo takes the 0x11 unlock; its reply must not be left on the link for the examination.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Modulo_UnlockedThenExamined_ReadsItsSettings(bool viaProUsbSt)
    {
        ProV3ModuloClass seed = (ProV3ModuloClass)Seed(DevType.eDT_MODULO);
        // The device holds the seed's three frames, then is made locked so the unlock really has
        // to happen.
        SimDevice dev = SimDevice.Holding(seed, 3);
        dev.Unlocked = false;
        using DeviceSimulator sim = new DeviceSimulator(viaProUsbSt, dev);
        HardwareCommunicatorClass hw = sim.Link;
        // The password comes from the seed (0x1234), matching what the device holds.
        ProV3ModuloClass modulo = new ProV3ModuloClass { MAC = seed.MAC, PasswordToUnlock = seed.Password };
        Assert.Equal(Status.eCommES_unblocked, comm.UnlockProV3Device(ref hw, ref modulo));
        Assert.True(modulo.FlagUnlock);
        // Fails if the unlock reply was left on the link and read as the examination's answer.
        Assert.Equal(Status.eCommES_ok, comm.ExamineProV3Device(ref hw, ref modulo));
        for (byte n = 1; n < 3; n++)
            Assert.Equal(dev.Params[n], modulo.DevPrepareToWrite(n).Skip(5));
    }

    [Fact]
    public void ApartmentWrite_ThenApartmentAnalyse_GiveTheSameApartment()
    {
        // Already unlocked, so the test needs no unlock step.
        SimDevice dev = new SimDevice { Type = DevType.eDT_PanelProZS, Unlocked = true };
        using DeviceSimulator sim = new DeviceSimulator(true, dev);
        HardwareCommunicatorClass hw = sim.Link;
        // A ZS instance in a ProV3PanelClass variable, because ApartmentWrite and ApartmentAnalyse
        // take that type by ref.
        ProV3PanelClass panel = new ProV3PanelZSClass { MAC = dev.Mac };
        ApartmentEntry written = new ApartmentEntry { Number = 5, Code = 0x2143, OpenNotification = true, AssociatedCards = Cards(0x00123456, 0xA1B2C3D4) };
        Assert.True(comm.ApartmentWrite(written, ref panel, ref hw, ref hw, true));
        // Only the number is set, so code, notification flag and cards must all come from the
        // device.
        ApartmentEntry read = new ApartmentEntry { Number = 5 };
        comm.ApartmentAnalyse(ref read, ref panel, ref hw, ref hw, true);
        // Writing apartment 5 must touch exactly flash keys 20 to 23 and no others.
        Assert.Equal(new[] { 20, 21, 22, 23 }, dev.Flash.Keys.OrderBy(k => k));
        Assert.Equal((written.Code, true), (read.Code, read.OpenNotification));
        // Card IDs are compared in order, so the read must keep the written order.
        Assert.Equal(written.AssociatedCards.Select(c => c.cardID), read.AssociatedCards.Select(c => c.cardID));
    }

    /// <summary>
    /// Turns raw IDs into card objects; internal static so other test classes can use it.
    /// </summary>
    internal static List<RfidCard> Cards(params uint[] ids) => ids.Select(id => new RfidCard { cardID = id }).ToList();

    // A silent reader gives the default card (ID 0), which the card dialog treats as no card.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ReadCard_GivesTheCardAtThePanelsReader(bool silent)
    {
        // With Silent set, the device does not answer the read.
        SimDevice dev = new SimDevice { Card = 0x12345678, Silent = silent };
        using DeviceSimulator sim = new DeviceSimulator(false, dev);
        HardwareCommunicatorClass hw = sim.Link;
        ProV3PanelClass panel = new ProV3PanelClass { MAC = dev.Mac };
        // The silent case must give ID 0 rather than throw or hang.
        Assert.Equal(silent ? 0u : 0x12345678u, comm.ReadCard(ref panel, ref hw, ref hw).cardID);
    }

    [Fact]
    public void LoadFirmwareToDevice_AsFirmwareSendingThreadDoesIt()
    {
        SimDevice dev = new SimDevice();
        using DeviceSimulator sim = new DeviceSimulator(true, dev);
        HardwareCommunicatorClass hw = sim.Link;
        // 64-byte header naming the device type and version 3.2.1, then 20 blocks.
        byte[] header = new byte[64];
        // The header is "Dev", the type byte, a zero, "Ver" and 3, 2, 1. The rest of the 64 bytes
        // stays zero.
        new byte[] { (byte)'D', (byte)'e', (byte)'v', (byte)dev.Type, 0, (byte)'V', (byte)'e', (byte)'r', 3, 2, 1 }.CopyTo(header, 0);
        // 20 blocks of 16 gives 320 bytes. Multiplying by 7 and casting to byte wraps modulo 256,
        // so misplaced blocks show up.
        byte[] body = Enumerable.Range(0, 20 * 16).Select(i => (byte)(i * 7)).ToArray();
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, header.Concat(body).ToArray());
        FirmwareClass firmware = new FirmwareClass();
        Assert.True(firmware.OpenFile(path));
        // The file is deleted right after OpenFile, so the send below works from what OpenFile
        // loaded.
        File.Delete(path);
        // FirmwareSendingProcess opens the tunnel, FirmwareSendingThread sends and closes it.
        comm.OpenTunnel(ref hw);
        firmware.LoadFirmwareToDevice(comm, ref hw);
        comm.CloseTunnel(ref hw);
        Assert.Equal(body, dev.Firmware);
        // The header's 3, 2, 1 become the device version 0x030201.
        Assert.Equal(0x030201u, dev.Version);
        Assert.Equal(firmware.numberOfBlocksInFile, firmware.numberOfSendedBlocks);
    }

    [Fact]
    public void SendRing_UploadsTheToneAndShowsItsProgress()
    {
        // SendRing reads its config.ini from this path, whatever the system.
        string config = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\ProductionProgrammer\config.ini";
        // File.WriteAllText throws if the ProductionProgrammer folder does not exist, so that
        // folder must already be there.
        File.WriteAllText(config, "sendRingHighSpeed=0\n");
        string path = Path.GetTempFileName();
        try
        {
            SimDevice dev = new SimDevice();
            using DeviceSimulator sim = new DeviceSimulator(false, dev);
            HardwareCommunicatorClass hw = sim.Link;
            // 165 bytes: ten whole 16-byte blocks plus 5 left over. The device is expected to keep
            // only the first 160.
            byte[] tone = Enumerable.Range(0, 10 * 16 + 5).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(path, tone);
            // FileType is the key under which the simulator stores the tone, read back below.
            RingClass ring = new RingClass { FileType = 11 };
            ring.OpenFile(path);
            List<short> progress = new List<short>();
            // The upload runs on its own task while this loop samples the progress every 5 ms.
            Task upload = Task.Run(() => comm.SendRing(ref hw, ring));
            while (!upload.IsCompleted)
            {
                progress.Add(comm.GetSendingProgress);
                Thread.Sleep(5);
            }
            upload.Wait();
            Assert.Equal(tone.Take(10 * 16), dev.Rings[11]);
            // The peak sampled value must be 90, and after the upload the progress is back at 0.
            Assert.Equal(90, progress.Max());
            Assert.Equal(0, comm.GetSendingProgress);
        }
        finally
        {
            // The finally block removes both files even when an assertion fails.
            File.Delete(config);
            File.Delete(path);
        }
    }
}
