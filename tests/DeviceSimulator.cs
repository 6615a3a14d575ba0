using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using HardwareCommunicator;
using PROv3Libraries;

// Test helper: one ProV3 bus device, answering the orders CommunicationClass sends from its own
// state (parameter frames, flash blocks, password, a card at the reader, ring tones, firmware).
internal sealed class SimDevice
{
    public uint Mac = 0x44332211;
    public ProV3DeviceClass.eDevType Type = ProV3DeviceClass.eDevType.eDT_PanelPro6NP;
    public uint Version = 0x030109;
    public ushort Password;
    public bool Unlocked, HeldByWrite;
    public uint? Card;
    public byte[] Firmware;
    public readonly Dictionary<byte, byte[]> Params = new Dictionary<byte, byte[]>();   // frames 1.., as written
    public readonly Dictionary<int, byte[]> Flash = new Dictionary<int, byte[]>();      // 16-byte blocks; absent = erased
    public readonly Dictionary<byte, byte[]> Rings = new Dictionary<byte, byte[]>();
    public bool Silent, SplitReply, BadChecksum;                                        // how the replies travel
    private List<byte> ring;
    private byte ringType;
    private byte[][] boot;
    private uint bootVersion;

    /// <summary>A device holding the frames 1..frames-1 that seed's DevPrepareToWrite builds.</summary>
    public static SimDevice Holding(dynamic seed, int frames)
    {
        SimDevice d = new SimDevice { Mac = seed.MAC, Type = seed.DevType, Password = seed.Password, Unlocked = true };
        for (byte n = 1; n < frames; n++)
            d.Params[n] = ((List<byte>)seed.DevPrepareToWrite(n)).Skip(5).ToArray();
        return d;
    }

    // Frame 0: type, version (major first), unlock flag, then the address bytes of the UMPRO family (0).
    private byte[] Frame0 => new byte[] { (byte)Type, (byte)(Version >> 16), (byte)(Version >> 8), (byte)Version, (byte)(Unlocked ? 1 : 0), 0, 0 };

    private byte[] Block(int n) => Flash.TryGetValue(n, out byte[] b) ? b : Enumerable.Repeat((byte)0xFF, 16).ToArray();

    private byte[] MacBytes => BitConverter.GetBytes(Mac);

    private static byte[] Cat(params IEnumerable<byte>[] parts) => parts.SelectMany(p => p).ToArray();

    /// <summary>The reply (order and payload) to one frame from the bus, or null for none.</summary>
    public byte[] Answer(byte order, byte[] p)
    {
        bool mine = p.Length >= 4 && BitConverter.ToUInt32(p, 0) == Mac;
        byte done = (byte)(Unlocked ? 0x55 : 0x00);
        int at = p.Length >= 6 ? p[4] << 8 | p[5] : 0;
        switch (order)
        {
            case 0x24:
                return Cat(new byte[] { 0x24 }, MacBytes, Frame0.Take(5));
            case 0x20 when mine:
                byte[] frame = p[4] == 0 ? Frame0 : Params.GetValueOrDefault(p[4]);
                return frame == null ? null : Cat(new byte[] { 0x21 }, MacBytes, frame);
            case 0x22 when mine:
                if (Unlocked)
                    Params[p[4]] = p.Skip(5).ToArray();
                return new byte[] { 0x22, done };
            case 0x25 when p[0] == 0x22 && BitConverter.ToUInt32(p, 1) == Mac:
                Unlocked = (p[5] | p[6] << 8) == Password;
                return new byte[] { 0x25, (byte)(Unlocked ? 1 : 0) };
            case 0x25 when p[0] == 0x11 && (p[1] | p[2] << 8) == Password:
                Unlocked = true;
                return new byte[] { 0x25, 1 };
            case 0x13 when mine:
                HeldByWrite = p[4] == 0x4A;
                return new byte[] { 0x13, 0x55 };
            case 0x23 when mine:
                return Card == null ? null : Cat(new byte[] { 0x23 }, BitConverter.GetBytes(Card.Value).Reverse());
            case 0x32 when mine:
                if (Unlocked)
                    Flash.Clear();
                return new byte[] { 0x32, done };
            case 0x33 when mine:
                if (Unlocked)
                    Flash[at] = p.Skip(6).Take(16).ToArray();
                return new byte[] { 0x33, done };
            case 0x34 when mine:
                return Cat(new byte[] { 0x34 }, Block(at));
            case 0x30 when p[0] == 0x4A:
                ring = new List<byte>();
                ringType = p[1];
                return null;
            case 0x30 when ring != null:
                Rings[ringType] = ring.ToArray();
                ring = null;
                return null;
            case 0x31 when ring != null && (p[0] << 8 | p[1]) == ring.Count / 16:
                ring.AddRange(p.Skip(2));
                return new byte[] { 0x31, 0x55 };
            case 0x14 when p[0] == (byte)Type && p[1] == 0xB5:
                bootVersion = (uint)(p[2] << 16 | p[3] << 8 | p[4]);
                boot = new byte[p[5] << 8 | p[6]][];
                return null;
            case 0x14 when p[0] == (byte)Type && boot != null && boot.All(b => b != null):
                Firmware = boot.SelectMany(b => b).ToArray();
                Version = bootVersion;
                boot = null;
                return null;
            case 0x15 when p[0] == (byte)Type && boot != null:
                boot[p[1] << 8 | p[2]] = p.Skip(3).ToArray();
                return new byte[] { 0x15, 0x55 };
        }
        return null;
    }
}

/// <summary>
/// Test helper: a pseudo-terminal whose far end is either the PROUSB ST module (its own orders,
/// the tunnel, the search) or a CDN programmer (FTDI stand-in, frames go straight to the bus), with
/// the devices behind it. Link is the HardwareCommunicatorClass set up as the program sets it.
/// </summary>
internal sealed class DeviceSimulator : IDisposable
{
    private readonly PseudoTerminal pty = new PseudoTerminal();
    public readonly List<SimDevice> Devices;
    public readonly HardwareCommunicatorClass Link;
    private bool tunnelOpen;
    public bool TunnelOpen => tunnelOpen;
    private readonly bool st;
    private readonly List<byte> input = new List<byte>();
    private readonly Thread thread;
    private volatile bool stop;

    public DeviceSimulator(bool viaProUsbSt, params SimDevice[] devices)
    {
        st = viaProUsbSt;
        Devices = devices.ToList();
        if (st)
        {
            libUSB.enableConnection(pty.SlavePath);
            Link = new HardwareCommunicatorClass { Transciver = HardwareCommunicatorClass.eSelvedexDev.eAD_ProUsbST, GetConnectedUsbDevices = HardwareCommunicatorClass.eCheckerAnswer.eCA_ProUsbST };
        }
        else
        {
            Environment.SetEnvironmentVariable("FTD2XX_DEVICES", "ACOCDN=" + pty.SlavePath);
            Link = new HardwareCommunicatorClass { Transciver = HardwareCommunicatorClass.eSelvedexDev.eAD_CdnUsb, GetConnectedUsbDevices = HardwareCommunicatorClass.eCheckerAnswer.eCA_CdnUsb };
            Link.InitializeDeviceSendingProcess("ACOCDN");
            Link.SetRTS(true);
        }
        thread = new Thread(Run) { IsBackground = true };
        thread.Start();
    }

    private void Run()
    {
        while (!stop)
        {
            input.AddRange(pty.ReadAll(2));
            byte[] frame;
            while ((frame = Take(input)) != null)
                FromLink(frame);
        }
    }

    // Cuts the next frame (AD, length, order, payload, XOR of order and payload) or the raw reset
    // D5 55 7F 7F off the front; null while it is incomplete.
    private static byte[] Take(List<byte> buf)
    {
        while (buf.Count > 0 && buf[0] != 0xAD && buf[0] != 0xD5)
            buf.RemoveAt(0);
        int n = buf.Count == 0 ? int.MaxValue : buf[0] == 0xD5 ? 4 : buf.Count < 2 ? int.MaxValue : buf[1] + 2;
        if (buf.Count < n)
            return null;
        byte[] f = buf.GetRange(0, n).ToArray();
        buf.RemoveRange(0, n);
        return f;
    }

    private static byte Xor(IEnumerable<byte> bytes) => bytes.Aggregate((byte)0, (a, b) => (byte)(a ^ b));

    // Order and payload of a well-formed frame; false for the raw reset or a corrupt frame.
    private static bool Open(byte[] f, out byte order, out byte[] payload)
    {
        bool ok = f.Length >= 4 && f[0] == 0xAD && f.Length == f[1] + 2 && Xor(f.Skip(2).Take(f[1] - 1)) == f[f.Length - 1];
        order = ok ? f[2] : (byte)0;
        payload = ok ? f.Skip(3).Take(f[1] - 2).ToArray() : null;
        return ok;
    }

    private void FromLink(byte[] f)
    {
        if (!Open(f, out byte order, out byte[] p))
            return;
        if (st && order == 0x53)
        {
            // A tunnel frame carries one bus frame, whether the tunnel is open or not.
            if (Open(p, out byte inner, out byte[] q))
                Bus(inner, q);
        }
        else if (!st || (tunnelOpen && order != 0x54))
            Bus(order, p);
        else if (order == 0x52)
            tunnelOpen = true;
        else if (order == 0x54)
            tunnelOpen = false;
        else if (order == 0x50)
        {
            // The module's search: each MAC on its own (4 bytes, low byte first), then AD 04 51 00 n.
            List<SimDevice> found = Devices.Where(d => !d.Silent).ToList();
            foreach (SimDevice d in found)
            {
                Thread.Sleep(50);
                pty.Write(BitConverter.GetBytes(d.Mac));
            }
            Thread.Sleep(50);
            pty.Write(Frame(new byte[] { 0x51, 0, (byte)found.Count }));
        }
    }

    private void Bus(byte order, byte[] p)
    {
        foreach (SimDevice d in Devices)
        {
            byte[] answer = d.Answer(order, p);
            if (answer == null || d.Silent)
                continue;
            byte[] f = Frame(answer);
            if (d.BadChecksum)
                f[f.Length - 1] ^= 0xFF;
            if (d.SplitReply)
            {
                // The first byte alone, then part of the rest, then the remainder.
                pty.Write(f.Take(1).ToArray());
                Thread.Sleep(200);
                pty.Write(f.Skip(1).Take(f.Length / 2).ToArray());
                Thread.Sleep(200);
                f = f.Skip(1 + f.Length / 2).ToArray();
            }
            pty.Write(f);
        }
    }

    private static byte[] Frame(byte[] body) => new byte[] { 0xAD, (byte)(body.Length + 1) }.Concat(body).Concat(new[] { Xor(body) }).ToArray();

    public void Dispose()
    {
        stop = true;
        thread.Join();
        Link.Dispose();
        libUSB.disableConnection("");
        Environment.SetEnvironmentVariable("FTD2XX_DEVICES", null);
        pty.Dispose();
    }
}
