/*
 * Connects a TeslaController to a Coil helper process, writes raw MIDI bytes into a named pipe
 * that InputDevice lists as an input, and checks the frames the coil prints. Pipe points
 * MIDI_INPUT_DIR at a temp folder and makes the FIFO, Send writes bytes to it, Input finds the
 * device by file name, and Frames keeps what was printed after read settings, minus keep-alive and
 * port lines.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using bluemidi;
using Midi;
using Xunit;

public class MidiTests
{
  static readonly string Folder = Path.Combine(Path.GetTempPath(), "bluemidi-midi");

  /// <summary>A named pipe that the MIDI stand-in lists as an input.</summary>
  internal static string Pipe(string name)
  {
    Directory.CreateDirectory(Folder);
    Environment.SetEnvironmentVariable("MIDI_INPUT_DIR", Folder);
    // mkfifo runs only when the pipe is missing, since the folder outlives each test.
    if (!File.Exists(Path.Combine(Folder, name)))
      Process.Start("mkfifo", Path.Combine(Folder, name)).WaitForExit();
    return name;
  }

  internal static void Send(string name, params byte[] bytes)
  {
    // Opening a FIFO for writing blocks until a reader has it open, so Send needs a started MIDI
    // input.
    using (FileStream pipe = new FileStream(Path.Combine(Folder, name), FileMode.Open, FileAccess.Write))
      pipe.Write(bytes, 0, bytes.Length);
  }

  static InputDevice Input(string name)
  {
    // Single throws if no device, or more than one, has this name.
    return InputDevice.InstalledDevices.Single(device => device.Name == name);
  }

  /// <summary>What the stand-in printed after the settings were read, keep-alives left out.</summary>
  internal static string[] Frames(Coil stand_in)
  {
    return stand_in.Lines.SkipWhile(l => l != "read settings").Skip(1)
      .Where(l => !l.StartsWith("keep-alive") && !l.StartsWith("port ")).ToArray();
  }

  [Fact]
  public void ForwardsMidiToADrsstcCoilWithAKeepAliveEvery100ms()
  {
    using (Coil stand_in = new Coil("/tmp/ttyMidi", "--type 0"))
    {
      TeslaController coil = new TeslaController();
      ConnectTests.Connect(coil, stand_in.Port);
      string input = Pipe("midiC5D0");

      Stopwatch started = Stopwatch.StartNew();
      coil.StartMidi(Input(input), false);
      // Starting twice checks that a second StartMidi does not add a second keep-alive stream; the
      // bound below allows one per 100 ms.
      coil.StartMidi(Input(input), false);
      // Traced: note on 60/100, running-status note on 62/80, note off 60, controller 7 set to
      // 100, then pitch bend 0 | (64 << 7) = 8192, the rest value.
      Send(input, 0x90, 60, 100, 62, 80, 0x80, 60, 0, 0xb0, 7, 100, 0xe0, 0, 64);
      Coil.WaitFor(() => Frames(stand_in).Contains("pitch bend: 8192"));
      Coil.WaitFor(() => stand_in.Lines.Count(l => l.StartsWith("keep-alive")) >= 2);

      Assert.Equal(new[] {
        "note on: pitch 60 velocity 100", "note on: pitch 62 velocity 80", "note off: pitch 60 velocity 0",
        "control change: controller 7 value 100", "pitch bend: 8192" }, Frames(stand_in));

      coil.StopMidi();
      long elapsed = started.ElapsedMilliseconds;
      Thread.Sleep(2000);
      int lines = stand_in.Lines.Length;
      // One keep-alive every 100 ms at most, however often MIDI was started; a late timer may
      // bunch them, so the whole run is counted rather than one second of it.
      int sent = stand_in.Lines.Where(l => l.StartsWith("keep-alive x")).Sum(l => int.Parse(l.Substring(12)));
      // With elapsed at 1000 ms, for example, the count may be 5 to 12.
      Assert.InRange(sent, 5, elapsed / 100 + 2);
      Thread.Sleep(1500);
      // Nothing printed in the last 1.5 s may be a keep-alive, long after StopMidi returned.
      Assert.DoesNotContain(stand_in.After(lines), l => l.StartsWith("keep-alive"));
    }
  }

  [Fact]
  public void QcwCoilFiresBassOnC2AndSnareOnD2Only()
  {
    using (Coil stand_in = new Coil("/tmp/ttyDrums", "--type 2"))
    {
      TeslaController coil = new TeslaController();
      ConnectTests.Connect(coil, stand_in.Port);
      string input = Pipe("midiC6D0");
      coil.SetQcwBassPulseWidth(7);
      coil.SetQcwSnarePulseWidth(3);

      coil.StartMidi(Input(input), true);
      // Note on 40, note off 36, a controller and a pitch bend all fire nothing; only the closing
      // note-ons 36 (C2) and 38 (D2, by running status) fire pulses with the widths 7 and 3 set
      // above.
      Send(input, 0x90, 40, 100, 0x80, 36, 0, 0xb0, 7, 1, 0xe0, 0, 64, 0x90, 36, 100, 38, 100);
      Coil.WaitFor(() => Frames(stand_in).Contains("QCW pulse: width 3, off 0"));

      Assert.Equal(new[] { "QCW pulse: width 7, off 0", "QCW pulse: width 3, off 0" }, Frames(stand_in));
      coil.StopMidi();
    }
  }
}
