using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using HardwareCommunicator;
using Xunit;
using Answer = HardwareCommunicator.HardwareCommunicatorClass.eCheckerAnswer;

public class HardwareCommunicatorTests
{
    [Fact]
    public void ProUsbST_FrameGoesOutAndReplyComesBack()
    {
        using PseudoTerminal programmer = new PseudoTerminal();
        // What the checker does with each port the registry names for the programmer.
        Assert.True(libUSB.enableConnection(programmer.SlavePath));
        try
        {
            HardwareCommunicatorClass hw = new HardwareCommunicatorClass
            {
                Transciver = HardwareCommunicatorClass.eSelvedexDev.eAD_ProUsbST,
                GetConnectedUsbDevices = Answer.eCA_ProUsbST
            };
            // Frame layout: AD, length 3 (order, one payload byte, checksum), order 0x55, payload
            // 0x00, checksum 0x55 ^ 0x00 = 0x55.
            List<byte> frame = new List<byte> { 0xAD, 0x03, 0x55, 0x00, 0x55 };
            hw.Send(ref frame);
            Assert.Equal(frame.ToArray(), programmer.Read(5, 2000));

            // Length 6 counts order, four payload bytes and checksum; the checksum is 0x55 ^ 0x00
            // ^ 0x01 ^ 0x02 ^ 0x03 = 0x55.
            byte[] reply = { 0xAD, 0x06, 0x55, 0x00, 0x01, 0x02, 0x03, 0x55 };
            programmer.Write(reply);
            Stopwatch clock = Stopwatch.StartNew();
            // The reply may arrive in pieces, so this waits up to 2 s; on timeout the assertion
            // below fails on the short read.
            while (hw.GetRxBytesAvailable() < reply.Length && clock.ElapsedMilliseconds < 2000)
                Thread.Sleep(10);
            Assert.Equal(reply, hw.ReadByteData(hw.GetRxBytesAvailable()));
        }
        finally
        {
            libUSB.disableConnection("");
        }
    }

    [Theory]
    [InlineData("PROUSB=/dev/null", Answer.eCA_ProUsb, true, false)]
    [InlineData("ACOCDN=/dev/null;PROUSB=/dev/null", Answer.eCA_BothDevices, true, true)]
    [InlineData("ACOCDN=/dev/null;ACOCDN=/dev/null", Answer.eCA_TooManyDevices, false, false)]
    [InlineData("DIRECTUSB=/dev/null", Answer.eCA_DirectUsb, false, false)]
    public void Checker_AnswersFromTheListedProgrammers(string devices, Answer expected, bool pro, bool cdn)
    {
        Environment.SetEnvironmentVariable("FTD2XX_DEVICES", devices);
        HardwareCommunicatorClass checker = HardwareCommunicatorClass.CreateChecker();
        // A background thread cannot keep the test process alive if the checker never stops.
        checker.deviceCheckerThread.IsBackground = true;
        try
        {
            checker.EnableDeviceChecking();
            Stopwatch clock = Stopwatch.StartNew();
            // The checker works on its own thread, so its answer is polled for up to 3 s rather
            // than read at once.
            while (checker.GetConnectedUsbDevices != expected && clock.ElapsedMilliseconds < 3000)
                Thread.Sleep(20);
            Assert.Equal(expected, checker.GetConnectedUsbDevices);
            Assert.Equal(pro, checker.GetProUsbStatus);
            Assert.Equal(cdn, checker.GetCdnUsbStatus);
        }
        finally
        {
            checker.DisableDeviceChecking();
            Environment.SetEnvironmentVariable("FTD2XX_DEVICES", null);
        }
    }
}
