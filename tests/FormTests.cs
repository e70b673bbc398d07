/*
 * Drives Form1 through its private fields and handlers by reflection, with Coil helper processes
 * on /dev/ttyUSB9x ports and, in one test, a named-pipe MIDI input. Show deletes the saved
 * Devices.xml unless told to keep it. Pick clicks a grid cell and chooses a port from the combo
 * box that appears. Settings clicks the Settings button while a timer watches for the dialog. The
 * tests cover sending volume and a test bang, one coil per grid row, writing settings from the
 * dialog, and saving rows on close, then restoring and reconnecting them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using bluemidi;
using Xunit;

/// <summary>What the window does, run through its own handlers.</summary>
public class FormTests : IDisposable
{
  /// <summary>
  /// Closes what a test left open; closing a form saves Devices.xml beside the test host, which
  /// each test removes.
  /// </summary>
  public void Dispose()
  {
    // OpenForms is copied first, because closing a form removes it from that collection while it
    // is being walked.
    foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
      form.Close();
    File.Delete(Saved);
  }

  static T Field<T>(object o, string name)
  {
    // A wrong name makes GetField return null, and the test then fails with a
    // NullReferenceException.
    return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
  }

  static object Call(object o, string name, params object[] args)
  {
    // Calling the non-public handler directly makes it run as if its control had raised the event;
    // args must match its parameters.
    return o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
  }

  static readonly string Saved = Path.Combine(Application.StartupPath, "Devices.xml");

  static Form1 Show(bool keep_saved_rows = false)
  {
    // Each test starts with no saved rows unless it checks restoring.
    if (!keep_saved_rows)
      File.Delete(Saved);
    Form1 form = new Form1();
    form.Show();
    // DoEvents lets the form handle the messages queued by Show before the test touches its
    // controls.
    Application.DoEvents();
    return form;
  }

  /// <summary>
  /// Picks a port in a row as the dropdown does and waits for a connect to end; returns what the
  /// dropdown offered.
  /// </summary>
  static string[] Pick(Form1 form, int row, int column, string port)
  {
    DataGridView devices = Field<DataGridView>(form, "devices");
    Call(form, "devices_CellClick", devices, new DataGridViewCellEventArgs(column, row));
    // The click handler is expected to leave a ComboBox as the grid's editing control.
    ComboBox combo = (ComboBox)devices.EditingControl;
    string[] offered = combo.Items.Cast<string>().ToArray();
    combo.SelectedItem = port;
    combo.DroppedDown = false;
    // Only column 0 holds coil ports, and picking there starts a connect; the wait ends once the
    // grid is enabled again and column 2 of the row no longer reads Connecting...
    if (column == 0)
      Coil.WaitFor(() => devices.Enabled && devices[2, row].Value.ToString() != "Connecting...");
    return offered;
  }

  [Fact]
  public void DrsstcPanelSendsVolumeAndTestBang()
  {
    using (Coil stand_in = new Coil("/dev/ttyUSB90", "--name Panel --type 0"))
    {
      Form1 form = Show();
      Pick(form, 0, 0, stand_in.Port);
      Assert.True(Field<GroupBox>(form, "drsstcControl").Visible);

      Field<TrackBar>(form, "midiVolume").Value = 90;
      // Setting Value does not raise Scroll, so the handler is called directly to make the form
      // send the new volume.
      Call(form, "midiVolume_Scroll", null, null);
      Field<Button>(form, "bangButton").PerformClick();
      // Frames drops everything up to read settings, so the two frames expected here are the
      // volume change and the bang.
      Coil.WaitFor(() => MidiTests.Frames(stand_in).Length == 2);

      Assert.Equal(new[] { "control change: controller 12 value 90", "simple pulse: width 50" }, MidiTests.Frames(stand_in));
      form.Close();
    }
  }

  [Fact]
  public void EachRowDrivesItsOwnCoilAndDeletingARowDisconnectsIt()
  {
    using (Coil a = new Coil("/dev/ttyUSB91", "--name A --type 0"))
    using (Coil b = new Coil("/dev/ttyUSB92", "--name B --type 2"))
    {
      Form1 form = Show();
      DataGridView devices = Field<DataGridView>(form, "devices");
      Pick(form, 0, 0, a.Port);

      string[] offered = Pick(form, 1, 0, b.Port);

      // The second row offers an empty entry and the free port b, but not a, which row 0 already
      // holds.
      Assert.Contains("", offered);
      Assert.Contains(b.Port, offered);
      Assert.DoesNotContain(a.Port, offered);
      Assert.Equal("Connected to B (FW v1.0)", devices[2, 1].Value);
      Assert.True(Field<GroupBox>(form, "qcwControl").Visible);

      // Removing row 0 moves B's row to index 0; the coil process prints port closed once A's port
      // is let go.
      devices.Rows.RemoveAt(0);
      Coil.WaitFor(() => a.Lines.Contains("port closed"));
      // Selecting the remaining row makes the panel follow B, so the QCW group is expected to stay
      // visible.
      devices.CurrentCell = devices[0, 0];

      Assert.Equal("Connected to B (FW v1.0)", devices[2, 0].Value);
      Assert.True(Field<GroupBox>(form, "qcwControl").Visible);
      form.Close();
    }
  }

  /// <summary>Clicks the Settings button; the dialog it opens is handed to answer.</summary>
  static void Settings(Form1 form, Action<SettingsForm> answer)
  {
    // The timer is started before the click so that its ticks, handled in the message loop that
    // runs while the dialog is open, can find the dialog and pass it to answer.
    Timer timer = new Timer { Interval = 100 };
    timer.Tick += (s, e) =>
    {
      SettingsForm dialog = Application.OpenForms.OfType<SettingsForm>().FirstOrDefault();
      if (dialog == null)
        return;
      timer.Stop();
      answer(dialog);
    };
    timer.Start();
    Field<Button>(form, "settingsButton").PerformClick();
    // If no dialog opened, the timer is disposed without answer having run.
    timer.Dispose();
  }

  [Fact]
  public void SettingsSavedInTheDialogAreWrittenToTheSelectedCoil()
  {
    using (Coil stand_in = new Coil("/dev/ttyUSB93", "--name W --type 0"))
    {
      Form1 form = Show();
      bool opened = false;
      Settings(form, dialog => { opened = true; dialog.Close(); });
      // With no coil connected in the selected row, Settings opens no dialog.
      Assert.False(opened);
      Pick(form, 0, 0, stand_in.Port);
      string title = null;

      // This first dialog is closed without saving, so the single write-settings frame checked
      // below comes only from the second one.
      Settings(form, dialog => dialog.Close());
      Settings(form, dialog => { title = dialog.Text; Field<Button>(dialog, "buttonSave").PerformClick(); });
      Coil.WaitFor(() => MidiTests.Frames(stand_in).Length > 0);

      // The title is expected to read 150, the same as maxPw in the written frame.
      Assert.Equal("150", title);
      Assert.Equal(new[] { "write settings: maxPw=150 maxFreq=800 midiCutoffFreq=300 midiPwAtCutoffFreq=20 " +
        "useNoteVolume=True ocdR=3300 ocdK=1089 ocdCurrent=400 interrupterSource=1 deviceName='W' devicePin='1234' " +
        "utcUseTestFeedback=False utcForcedStartPeriods=3 testGeneratorDivider=79 utcFeedbackFilter=2 " +
        "utcOutputPhase=False utcOcdFilterTime=5 utcLead=12 utcUvloVoltage=20 coilType=0 maxQcwPw=40 " +
        "maxQcwFreqTenths=125 menuPassword='' midiRestart=True" }, MidiTests.Frames(stand_in));
      form.Close();
    }
  }

  [Fact]
  public void RowsAreSavedOnCloseThenRestoredAndConnectedOnStart()
  {
    using (Coil a = new Coil("/dev/ttyUSB94", "--name A --type 0"))
    using (Coil b = new Coil("/dev/ttyUSB95", "--name B --type 2"))
    {
      // Pipe creates the FIFO and sets MIDI_INPUT_DIR, so the form lists midiC7D0 as a MIDI input.
      string input = MidiTests.Pipe("midiC7D0");
      Form1 form = Show();
      DataGridView devices = Field<DataGridView>(form, "devices");
      Pick(form, 0, 0, a.Port);
      // Column 1 picks the MIDI input; Pick does not wait here, since no connect starts.
      Pick(form, 0, 1, input);
      Pick(form, 1, 0, b.Port);
      devices.CurrentCell = devices[0, 0];
      Field<TrackBar>(form, "midiVolume").Value = 90;
      Call(form, "midiVolume_Scroll", null, null);
      Coil.WaitFor(() => a.Lines.Contains("control change: controller 12 value 90"));
      // The program's process ends with its window; here the first window's MIDI inputs are
      // stopped so that they do not read the pipe that the restored row reads.
      List<TeslaController> first = new List<TeslaController>(Field<List<TeslaController>>(form, "st"));
      form.Close();
      first.ForEach(coil => coil.StopMidi());
      // Lines from here on belong to the restored window.
      int lines = a.Lines.Length;

      // Keeping Devices.xml makes the new window restore both rows and connect them on its own.
      form = Show(true);
      devices = Field<DataGridView>(form, "devices");
      Coil.WaitFor(() => a.After(lines).Contains("control change: controller 12 value 90"));
      Coil.WaitFor(() => (devices[2, 1].Value ?? "").ToString().StartsWith("Connected"));
      MidiTests.Send(input, 0x90, 60, 100);
      Coil.WaitFor(() => a.After(lines).Contains("note on: pitch 60 velocity 100"));

      Assert.Equal(new object[] { a.Port, input, "Connected to A (FW v1.0)" }, new[] { devices[0, 0].Value, devices[1, 0].Value, devices[2, 0].Value });
      Assert.Equal(new object[] { b.Port, "", "Connected to B (FW v1.0)" }, new[] { devices[0, 1].Value, devices[1, 1].Value, devices[2, 1].Value });
      // After reconnecting, A is identified and read again, then gets volume 127 before the
      // restored 90; keep-alive and port lines are left out.
      Assert.Equal(new[] { "identify", "read settings", "control change: controller 12 value 127", "control change: controller 12 value 90" },
        a.After(lines).Where(l => !l.StartsWith("keep-alive") && !l.StartsWith("port ")).Take(4));
      form.Close();

      // Given a cut-off Devices.xml, the form is expected to open with a single row.
      File.WriteAllText(Saved, "<DeviceSettings><rows>");
      form = Show(true);
      Assert.Equal(1, Field<DataGridView>(form, "devices").Rows.Count);
      form.Close();
    }
  }
}
