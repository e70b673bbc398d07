// Stand-in for the Windows MIDI input library that the program's Midi namespace comes from, which
// no package registry serves. It holds only the members the program calls. Each input is a raw
// MIDI byte stream: a midiC*D* file that Linux gives in /dev/snd, or one in the folder that the
// environment variable MIDI_INPUT_DIR names, where a named pipe can feed it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Midi
{
  /// <summary>MIDI note numbers; only the names the program uses.</summary>
  public enum Pitch
  {
    C2 = 36,
    D2 = 38
  }

  public class NoteOnMessage
  {
    public Pitch Pitch { get; internal set; }
    public int Velocity { get; internal set; }
  }

  public class NoteOffMessage
  {
    public Pitch Pitch { get; internal set; }
    public int Velocity { get; internal set; }
  }

  public class ControlChangeMessage
  {
    public int Control { get; internal set; }
    public int Value { get; internal set; }
  }

  public class PitchBendMessage
  {
    /// <summary>The 14-bit bend, 8192 at rest.</summary>
    public int Value { get; internal set; }
  }

  public class InputDevice
  {
    public delegate void NoteOnHandler(NoteOnMessage msg);
    public delegate void NoteOffHandler(NoteOffMessage msg);
    public delegate void ControlChangeHandler(ControlChangeMessage msg);
    public delegate void PitchBendHandler(PitchBendMessage msg);

    public event NoteOnHandler NoteOn;
    public event NoteOffHandler NoteOff;
    public event ControlChangeHandler ControlChange;
    public event PitchBendHandler PitchBend;

    const int O_NONBLOCK = 0x800;
    const short POLLIN = 1;

    struct PollFd
    {
      public int fd;
      public short events;
      public short revents;
    }

    [DllImport("libc", SetLastError = true)]
    static extern int open(string path, int flags);
    [DllImport("libc", SetLastError = true)]
    static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
    [DllImport("libc", SetLastError = true)]
    static extern int poll(ref PollFd fds, uint nfds, int timeout);
    [DllImport("libc")]
    static extern int close(int fd);

    readonly string path;
    int fd = -1;
    Thread receiver;
    volatile bool receiving;
    int status;
    readonly byte[] data = new byte[2];
    int count;

    InputDevice(string path)
    {
      this.path = path;
    }

    public static IEnumerable<InputDevice> InstalledDevices
    {
      get
      {
        string dir = Environment.GetEnvironmentVariable("MIDI_INPUT_DIR") ?? "/dev/snd";
        if (!Directory.Exists(dir))
          return new InputDevice[0];
        return Directory.GetFiles(dir, "midiC*D*").OrderBy(p => p).Select(p => new InputDevice(p)).ToArray();
      }
    }

    public string Name
    {
      get { return Path.GetFileName(path); }
    }

    /// <summary>
    /// Opens without blocking, so a named pipe that nobody writes to yet does not hold up the caller.
    /// </summary>
    public void Open()
    {
      fd = open(path, O_NONBLOCK);
      if (fd < 0)
        throw new IOException("Can't open " + path + ": errno " + Marshal.GetLastWin32Error());
    }

    public void Close()
    {
      StopReceiving();
      close(fd);
      fd = -1;
    }

    /// <summary>Starts reading on a thread of its own; the clock is not used.</summary>
    public void StartReceiving(object clock)
    {
      receiving = true;
      status = 0;
      receiver = new Thread(Receive) { IsBackground = true, Name = "MIDI " + Name };
      receiver.Start();
    }

    public void StopReceiving()
    {
      receiving = false;
      if (receiver != null && receiver != Thread.CurrentThread)
        receiver.Join();
      receiver = null;
    }

    public void RemoveAllEventHandlers()
    {
      NoteOn = null;
      NoteOff = null;
      ControlChange = null;
      PitchBend = null;
    }

    void Receive()
    {
      byte[] buffer = new byte[256];
      while (receiving)
      {
        PollFd p = new PollFd { fd = fd, events = POLLIN };
        if (poll(ref p, 1, 100) <= 0)
          continue;
        int n = (int)read(fd, buffer, (IntPtr)buffer.Length);
        if (n == 0)
        {
          // The last writer of a named pipe went away: open it again for the next one.
          close(fd);
          fd = open(path, O_NONBLOCK);
        }
        for (int i = 0; i < n && receiving; i++)
          Parse(buffer[i]);
      }
    }

    void Parse(byte b)
    {
      if (b >= 0xf8)
        return; // real-time bytes may stand anywhere and keep the running status
      if (b >= 0xf0)
      {
        status = 0; // system exclusive and common messages are skipped with their data
        return;
      }
      if (b >= 0x80)
      {
        status = b;
        count = 0;
        return;
      }
      if (status == 0)
        return;

      data[count++] = b;
      int kind = status & 0xf0;
      if (count < (kind == 0xc0 || kind == 0xd0 ? 1 : 2))
        return;
      // Running status: further data bytes reuse the last status byte.
      count = 0;
      switch (kind)
      {
        case 0x80:
          NoteOff?.Invoke(new NoteOffMessage { Pitch = (Pitch)data[0], Velocity = data[1] });
          break;
        case 0x90:
          NoteOn?.Invoke(new NoteOnMessage { Pitch = (Pitch)data[0], Velocity = data[1] });
          break;
        case 0xb0:
          ControlChange?.Invoke(new ControlChangeMessage { Control = data[0], Value = data[1] });
          break;
        case 0xe0:
          PitchBend?.Invoke(new PitchBendMessage { Value = data[0] | (data[1] << 7) });
          break;
      }
    }
  }
}
