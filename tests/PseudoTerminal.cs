/*
 * Opens a pseudo-terminal pair through libc and keeps both descriptors until Dispose closes them.
 * Read collects a fixed number of bytes within one overall deadline, while ReadAll keeps reading
 * until quietMs passes with nothing new. Both loop over ReadSome, which polls the master
 * descriptor and then reads whatever is waiting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

// A pseudo-terminal pair (openpty, both ends raw): the code under test opens SlavePath as its serial
// port, the test plays the device on the master end.
internal sealed class PseudoTerminal : IDisposable
{
    [StructLayout(LayoutKind.Sequential)]
    private struct PollFd { public int fd; public short events; public short revents; }

    [DllImport("libc", SetLastError = true)] private static extern int openpty(out int master, out int slave, IntPtr name, IntPtr termp, IntPtr winp);
    [DllImport("libc")] private static extern IntPtr ptsname(int fd);
    [DllImport("libc")] private static extern int tcgetattr(int fd, byte[] termios);
    [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
    [DllImport("libc")] private static extern int tcsetattr(int fd, int action, byte[] termios);
    [DllImport("libc")] private static extern int poll(ref PollFd fds, uint nfds, int timeout);
    [DllImport("libc")] private static extern nint read(int fd, byte[] buf, nint count);
    [DllImport("libc")] private static extern nint write(int fd, byte[] buf, nint count);
    [DllImport("libc")] private static extern int close(int fd);

    private readonly int master, slave;

    public PseudoTerminal()
    {
        if (openpty(out master, out slave, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero) != 0)
            throw new InvalidOperationException("openpty failed: " + Marshal.GetLastWin32Error());
        foreach (int fd in new[] { master, slave })
        {
            byte[] termios = new byte[256]; // larger than struct termios
            tcgetattr(fd, termios);
            cfmakeraw(termios);
            // cfmakeraw turns off echo, line buffering and byte translation, so binary frames pass
            // through unchanged; action 0 is TCSANOW, applying the settings at once.
            tcsetattr(fd, 0, termios);
        }
        // ptsname on the master descriptor yields the slave's device path, which the code under
        // test opens.
        SlavePath = Marshal.PtrToStringAnsi(ptsname(master));
    }

    public string SlavePath { get; }

    public void Write(byte[] data) => write(master, data, data.Length);

    public byte[] Read(int count, int timeoutMs)
    {
        List<byte> got = new List<byte>();
        Stopwatch clock = Stopwatch.StartNew();
        // Each pass polls only for the time left: with a 2000 ms timeout and 1500 ms gone, the
        // next wait is at most 500 ms. At zero ReadSome returns false, so fewer than count bytes
        // may come back.
        while (got.Count < count && ReadSome(got, count - got.Count, timeoutMs - (int)clock.ElapsedMilliseconds))
        {
        }
        return got.ToArray();
    }

    public byte[] ReadAll(int quietMs)
    {
        List<byte> got = new List<byte>();
        // Returns only after a gap of quietMs with no data, and an empty array when nothing came
        // at all.
        while (ReadSome(got, 4096, quietMs))
        {
        }
        return got.ToArray();
    }

    // Waits at most timeoutMs for bytes, then adds up to max of them; false when none came.
    private bool ReadSome(List<byte> got, int max, int timeoutMs)
    {
        PollFd p = new PollFd { fd = master, events = 1 }; // POLLIN
        // A zero or negative remaining time returns before poll, because a negative timeout would
        // make poll wait without limit.
        if (timeoutMs <= 0 || poll(ref p, 1, timeoutMs) <= 0)
            return false;
        byte[] buf = new byte[max];
        // read can return fewer bytes than max; zero or a negative result ends the loop in the
        // caller.
        int n = (int)read(master, buf, max);
        if (n <= 0)
            return false;
        got.AddRange(new ArraySegment<byte>(buf, 0, n));
        return true;
    }

    public void Dispose()
    {
        close(slave);
        close(master);
    }
}
