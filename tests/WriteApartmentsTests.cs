/*
 * Runs the apartment-writing sequence against a simulated panel and monitor behind a PROUSB ST
 * module, then checks what the panel's flash holds. Two apartments are written first as old
 * contents. Then the monitor is held, the flash cleared, apartment 0 written, the card lists in
 * the FromApto to ToApto range removed, the remaining apartments written and the monitor released.
 * Finally every apartment is read back and compared with what was written.
 */
using System.Collections.Generic;
using System.Linq;
using HardwareCommunicator;
using PROv3Libraries;
using PROv3Manager;
using Xunit;
using DevType = PROv3Libraries.ProV3DeviceClass.eDevType;

public class WriteApartmentsTests
{
    [Fact]
    public void WriteApartments_LeavesThePanelHoldingTheApartmentsToWrite()
    {
        // The panel starts unlocked because the simulated device stores erase and block writes
        // only while Unlocked is true; the monitor stays locked.
        SimDevice panelDevice = new SimDevice { Type = DevType.eDT_PanelProZS, Unlocked = true };
        SimDevice monitor = new SimDevice { Mac = 0x88776655, Type = DevType.eDT_UMPRO4 };
        using DeviceSimulator sim = new DeviceSimulator(true, panelDevice, monitor);
        // Sender and checker are the same instance, since the methods take both by ref.
        HardwareCommunicatorClass hwSender = sim.Link, hwChecker = sim.Link;
        CommunicationClass communicator = new CommunicationClass();
        ProV3PanelClass _panelToEdit = new ProV3PanelZSClass { MAC = panelDevice.Mac };
        List<ProV3DeviceClass> devices = new List<ProV3DeviceClass> { new ProV3DeviceClass { MAC = panelDevice.Mac }, new ProV3DeviceClass { MAC = monitor.Mac } };
        // Apartments from before, one in the range to clear and one beyond it.
        foreach (ushort number in new ushort[] { 2, 5 })
            Assert.True(communicator.ApartmentWrite(new ApartmentEntry { Number = number, Code = 0x1111, AssociatedCards = CommunicationTests.Cards(0x0BADCAFE) }, ref _panelToEdit, ref hwSender, ref hwChecker, true));
        List<ApartmentEntry> apartmentsToWrite = new List<ApartmentEntry>
        {
            new ApartmentEntry { Number = 0, AssociatedCards = CommunicationTests.Cards(0xA0A0A0A0) },
            new ApartmentEntry { Number = 1, Code = 0x2143, OpenNotification = true, AssociatedCards = CommunicationTests.Cards(0x00123456, 0x00ABCDEF) },
            new ApartmentEntry { Number = 3, Code = 0x4321, AssociatedCards = CommunicationTests.Cards(0x00000042) },
        };
        // The removal loop below runs i from 1 to 3, because ToApto is exclusive.
        hwSender.FromApto = 1;
        hwSender.ToApto = 4;

        // WriteApartments (MainWindow.Cards.cs), step by step.
        communicator.LockCodeChange(ref hwSender, true, devices, _panelToEdit);
        // HeldByWrite becomes true only when the monitor receives order 0x13 with 0x4A after its
        // MAC.
        Assert.True(monitor.HeldByWrite);
        communicator.ApartmentClear(ref _panelToEdit, ref hwSender, ref hwChecker);
        ApartmentEntry apartmentWithAdministrate = apartmentsToWrite.Find(result => result.Number == 0);
        communicator.ApartmentWrite(apartmentWithAdministrate, ref _panelToEdit, ref hwSender, ref hwChecker, true);
        for (int i = hwSender.FromApto; i < hwSender.ToApto; i++)
            communicator.CardListRemove(ref _panelToEdit, ref hwSender, ref hwChecker, (ushort)i, true);
        foreach (ApartmentEntry tempEntry in apartmentsToWrite.Where(a => a.Number != 0))
            communicator.ApartmentWrite(tempEntry, ref _panelToEdit, ref hwSender, ref hwChecker, true);
        communicator.LockCodeChange(ref hwSender, false, devices, _panelToEdit);
        Assert.False(monitor.HeldByWrite);

        // The flash was erased (apartment 5 gone), then apartments 0 to 3 written (blocks 0 to 15).
        Assert.Equal(Enumerable.Range(0, 16), panelDevice.Flash.Keys.OrderBy(k => k));
        // Apartment 2 is not written again, so it is expected back with code 0xFFFF, the value of
        // erased flash bytes.
        List<ApartmentEntry> expected = new List<ApartmentEntry>(apartmentsToWrite) { new ApartmentEntry { Number = 2, Code = 0xFFFF } };
        foreach (ApartmentEntry written in expected)
        {
            // The preset code 0x9999 makes the assertion prove that ApartmentAnalyse replaced the
            // code rather than leaving it untouched.
            ApartmentEntry read = new ApartmentEntry { Number = written.Number, Code = 0x9999 };
            communicator.ApartmentAnalyse(ref read, ref _panelToEdit, ref hwSender, ref hwChecker, true);
            Assert.Equal((written.Code, written.OpenNotification), (read.Code, read.OpenNotification));
            // Cards are compared only by ID, and in order.
            Assert.Equal(written.AssociatedCards.Select(c => c.cardID), read.AssociatedCards.Select(c => c.cardID));
        }
    }
}
