using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// Runs the coil stand-in (stubs/coil.py) on a pseudo-terminal linked at Port and collects what
/// it prints.
/// </summary>
sealed class Coil : IDisposable
{
  public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
  public readonly string Port;
  readonly Process process;
  readonly List<string> lines = new List<string>();

  public Coil(string port, string args)
  {
    Port = port;
    process = Process.Start(new ProcessStartInfo("python3", "-u " + Path.Combine(Root, "stubs", "coil.py") + " " + port + " " + args)
    {
      UseShellExecute = false,
      RedirectStandardOutput = true
    });
    process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
    process.BeginOutputReadLine();
    WaitFor(() => Lines.Any(l => l.StartsWith("coil ")));
  }

  public string[] Lines
  {
    get { lock (lines) return lines.ToArray(); }
  }

  /// <summary>The lines printed after the first n.</summary>
  public string[] After(int n)
  {
    return Lines.Skip(n).ToArray();
  }

  /// <summary>Waits up to 10 s, handling the window's messages meanwhile.</summary>
  public static void WaitFor(Func<bool> done)
  {
    DateTime end = DateTime.Now.AddSeconds(10);
    while (!done())
    {
      if (DateTime.Now > end)
        throw new TimeoutException();
      Application.DoEvents();
      Thread.Sleep(20);
    }
  }

  public void Dispose()
  {
    process.Kill();
    process.WaitForExit();
    File.Delete(Port);
  }

  static string FindRoot(string dir)
  {
    while (!File.Exists(Path.Combine(dir, "stubs", "coil.py")))
      dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
    return dir;
  }
}
