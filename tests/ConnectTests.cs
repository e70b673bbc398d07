/*
 * Connects a TeslaController to a Coil helper process on a pseudo-terminal and checks the statuses
 * it raises and the settings it reads, for a coil that answers fully, one whose settings answer is
 * short and one that stays mute. Connect subscribes to StatusEvent before calling Connect, waits
 * until a status arrives with ConnectionResultAvailible set, and returns every status seen, in
 * order.
 */
using System.Collections.Generic;
using bluemidi;
using Xunit;

public class ConnectTests
{
  internal static List<string> Connect(TeslaController coil, string port)
  {
    List<string> statuses = new List<string>();
    bool ended = false;
    // The result is flagged before its status is raised, so the wait is for that status.
    coil.StatusEvent += (sender, status) => { lock (statuses) statuses.Add(status); ended = sender.ConnectionResultAvailible; };
    coil.Connect(port);
    // WaitFor throws TimeoutException after 10 s, so a connect that never flags a result fails the
    // test rather than hanging it.
    Coil.WaitFor(() => ended);
    return statuses;
  }

  [Fact]
  public void ConnectsToACoilThatAnswersAndReadsItsSettings()
  {
    using (Coil stand_in = new Coil("/tmp/ttyConnect", "--name QCW-B --type 2 --fw 2.1"))
    {
      TeslaController coil = new TeslaController();

      List<string> statuses = Connect(coil, stand_in.Port);

      Assert.Equal(new[] { "Connecting...", "Identifying...", "Connected to QCW-B (FW v2.1)" }, statuses);
      Assert.True(coil.Connected);
      Assert.Equal(Prefs.kCoilQcw, coil.prefs.coilType.value);
      Assert.Equal(150, coil.prefs.maxPw.value);
      Assert.Equal(40, coil.prefs.maxQcwPw.value);
      Assert.Equal(12.5f, coil.prefs.maxQcwFreq.value);
      // The stand-in sends divider 79: 160 MHz / (2 * 80).
      Assert.Equal(1000000, coil.prefs.utcTestGeneratorFrequency.value);
      Assert.Contains("read settings", stand_in.Lines);
    }
  }

  [Fact]
  public void ShortSettingsAnswerConnectsWithTheDefaults()
  {
    using (Coil stand_in = new Coil("/tmp/ttyShort", "--name Old --fw 1.2 --short"))
    {
      TeslaController coil = new TeslaController();

      List<string> statuses = Connect(coil, stand_in.Port);

      // Only the last status is checked here; with no --name the expected status names Tesla, and
      // the values below are the defaults the test expects after a short settings answer.
      Assert.Equal("Connected to Tesla (FW v1.2)", statuses[statuses.Count - 1]);
      Assert.Equal(Prefs.kCoilDrsstc, coil.prefs.coilType.value);
      Assert.Equal(10, coil.prefs.maxQcwPw.value);
      Assert.Equal(100000, coil.prefs.utcTestGeneratorFrequency.value);
    }
  }

  [Fact]
  public void PortWithNoCoilAnsweringEndsInNoAnswer()
  {
    using (Coil stand_in = new Coil("/tmp/ttyMute", "--mute"))
    {
      TeslaController coil = new TeslaController();

      List<string> statuses = Connect(coil, stand_in.Port);

      // The mute coil answers nothing, so both failure messages follow Identifying... and
      // Connected stays false.
      Assert.Equal(new[] { "Connecting...", "Identifying...", "No answer.", "Can't establish connection." }, statuses);
      Assert.False(coil.Connected);
    }
  }
}
