using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Media;
using System.IO.Ports;
using Midi;
using System.Linq.Expressions;

namespace bluemidi
{
  public partial class Form1 : Form
  {
    /// <summary>
    /// Holds one controller per grid row, kept index-aligned with devices.Rows: RowsAdded appends
    /// and RowsRemoved removes at the same index, so row i always drives st[i].
    /// </summary>
    List<TeslaController> st = new List<TeslaController>();
    bool table_editable = true;
    TeslaController _current_st = null;
    /// <summary>
    /// MIDI volumes of the rows restored from Devices.xml, given back to each coil once its MIDI
    /// has started (which sets 127).
    /// </summary>
    Dictionary<TeslaController, byte> saved_volumes = new Dictionary<TeslaController, byte>();

    public Form1()
    {
      InitializeComponent();
    }
    
    /// <summary>
    /// Applies a grid edit to the controller of that row. Column 0 connects or disconnects the
    /// serial port, column 1 starts or stops MIDI; an empty value means the user picked the blank
    /// entry.
    /// </summary>
    private void StModify(int row, int column, string value)
    {
      if (column == 0)
      /*ポート選択セル*/
      {
        // The grid stays disabled with a wait cursor until st_StatusEvent sees
        // ConnectionResultAvailible, which stops a second port change while a connect is pending.
        devices.Enabled = false;
        Cursor.Current = Cursors.WaitCursor;

        if (value != "")
          st[row].Connect(value);
        else
          st[row].Disconnect();
        
      }

      if (column == 1)
      /*MIDIポート選択セル*/
      {
        if (value != "")
        {
          foreach (Midi.InputDevice device in InputDevice.InstalledDevices)
          {
            // Skips rows whose prefs are still null, since the coil type decides how MIDI is
            // started; such a row gets no MIDI until a later status event calls back here.
            if (device.Name != value || st[row].prefs == null)
              continue;

            // QCW coils get pulse widths set before StartMidi, with bass 10 and snare 1; other
            // coils start first and then take full volume 127.
            if (st[row].prefs.coilType.value.Equals(Prefs.kCoilQcw))
            {
              st[row].SetQcwBassPulseWidth(10);
              st[row].SetQcwSnarePulseWidth(1);
              st[row].StartMidi(device, true);
            }
            else
            {
              st[row].StartMidi(device, false);
              st[row].SetMidiVolume(127);
              byte saved;
              if (saved_volumes.TryGetValue(st[row], out saved) && saved_volumes.Remove(st[row]))
                st[row].SetMidiVolume(saved);
            }
            RefreshParamControls();
          }
        }
        else
          st[row].StopMidi();
      }

    }
    /// <summary>
    /// Writes the status text into column 2 of the sender's row. If the sender is not found, i ends
    /// equal to st.Count.
    /// </summary>
    private void st_StatusEvent(TeslaController sender, string event_name)
    {
      int i = 0;
      for (; i < st.Count; i++)
      {
        if (sender == st[i])
        {
          devices[2, i].Value = event_name;
          break;
        }
      }
      
      
      if (sender.ConnectionResultAvailible)
      {
        devices.Enabled = true;
        Cursor.Current = Cursors.Default;
        //コントロールを再初期化
        RefreshParamControls();
      }

      // Once connected, re-applies the row's MIDI choice so a device picked before the link came
      // up gets started.
      if (sender.Connected)
        StModify(i, 1, devices[1, i].Value == null ? "" : devices[1, i].Value.ToString());

    }

    /// <summary>
    /// Returns the current value of one column for every row, with empty strings for unset cells,
    /// so the dropdown can leave out ports other rows already use.
    /// </summary>
    private string[] GetUsedElements(int column)
    {
      string[] result = new string[devices.Rows.Count];
      int i = 0;
      foreach (DataGridViewRow row in devices.Rows)
      {
        result[i] = (row.Cells[column].Value != null)? row.Cells[column].Value.ToString() : string.Empty;
        i++;
      }

      return result;
    }
    
    private string[] GetPorts(int column)
    {
      // Port names are trimmed of trailing NUL characters so they compare equal to the names
      // stored in the grid.
      if (column == 0)
        return SerialPort.GetPortNames().Select(port => port.TrimEnd('\0')).ToArray();
      else
        return InputDevice.InstalledDevices.Select(device => device.Name).ToArray();
    }

    protected DataGridViewCellEventArgs last_event_args = null;
    private void devices_CellClick(object sender, DataGridViewCellEventArgs e)
    {
      if (e.RowIndex == -1 || !table_editable)
        return;

      if (e.ColumnIndex != 0 && e.ColumnIndex != 1)
        return;
      
      DataGridView dgv = (sender as DataGridView);

      DataGridViewComboBoxCell comb = new DataGridViewComboBoxCell();
      DataGridViewTextBoxCell cell = dgv[e.ColumnIndex, e.RowIndex] as DataGridViewTextBoxCell;
      bool hasCurrentItem = false;

      // Offers only ports that no row uses, the current row included; the current row's own value
      // is added back below.
      string[] avaliable_elems = GetPorts(e.ColumnIndex).Except(GetUsedElements(e.ColumnIndex)).ToArray();

      // The blank first item lets the user clear the cell, which StModify treats as disconnect or
      // stop.
      comb.Items.Add("");

      //すでに設定されているポートがあった場合はすでに設定されているポートを切断して再選択できるようにする
      if (cell.Value != null && GetPorts(e.ColumnIndex).Contains(cell.Value.ToString()))
      {
        hasCurrentItem = true;
        comb.Items.Add(cell.Value.ToString());
      }

      comb.Items.AddRange(avaliable_elems);

      // Swaps the text cell for a combo cell only while editing; edit_combo_DropDownClosed puts a
      // text cell back.
      dgv[e.ColumnIndex, e.RowIndex] = comb;
      RemoveShiftedCell(e.ColumnIndex, e.RowIndex);
      // Mono keeps the replaced text cell current, and BeginEdit would edit that one.
      dgv.CurrentCell = comb;

      //ここで中の値をクリックして選択
      dgv.BeginEdit(true);
      ComboBox combo = (ComboBox)dgv.EditingControl;

      combo.SelectedIndex = combo.SelectedIndex == -1 ? 0 : combo.SelectedIndex;
      //すでに設定されているポートがあった場合はすでに設定されているポートを切断して再選択できるようにする
      if (hasCurrentItem)
        combo.SelectedIndex = 1;

      combo.DroppedDown = true;
      // Removing the handler before adding it keeps one subscription, since the grid may hand back
      // the same editing control on each click.
      combo.DropDownClosed -= edit_combo_DropDownClosed;
      combo.DropDownClosed += edit_combo_DropDownClosed;
      // Remembers which cell opened the dropdown, because DropDownClosed carries no cell position.
      last_event_args = e;
      return;
    }
    
    /// <summary>
    /// Mono's cell indexer inserts the new cell in front of the old one instead of replacing it;
    /// this removes the old one, so the row keeps one cell per column.
    /// </summary>
    private void RemoveShiftedCell(int column, int row)
    {
      if (devices.Rows[row].Cells.Count > devices.ColumnCount)
        devices.Rows[row].Cells.RemoveAt(column + 1);
    }

    private void edit_combo_DropDownClosed(object sender, EventArgs e)
    {
      devices.EndEdit();
      DataGridViewTextBoxCell tb = new DataGridViewTextBoxCell();
      tb.Value = (sender as ComboBox).SelectedItem.ToString();

      devices[last_event_args.ColumnIndex, last_event_args.RowIndex] = tb;
      RemoveShiftedCell(last_event_args.ColumnIndex, last_event_args.RowIndex);
      // Mono moves the current cell to the grid's new row once an edit of the new row ends; this
      // keeps it on the edited row, whose panel RefreshParamControls then shows.
      devices.CurrentCell = tb;
      // Lets the grid finish replacing the cell before connecting, which may block.
      Application.DoEvents();
      // Reconnects only when the chosen port differs from the current one, so reselecting the same
      // port does nothing.
      if (last_event_args.ColumnIndex == 0 && st[last_event_args.RowIndex].Port != tb.Value.ToString())
        StModify(last_event_args.RowIndex, 0, tb.Value.ToString());

      if (last_event_args.ColumnIndex == 1)
        StModify(last_event_args.RowIndex, 1, tb.Value.ToString());
    }
    
    /// <summary>
    /// Adds one controller up front; with the RowsAdded handler this matches the rows the grid
    /// creates.
    /// </summary>
    private void Form1_Load(object sender, EventArgs e)
    {
      // Mono rebinds the grid when a binding context is first asked for, which a combo cell's
      // first edit does, ending that edit; the grid gets its own here instead.
      devices.BindingContext = new BindingContext();
      TeslaController controller = new TeslaController();
      controller.StatusEvent += st_StatusEvent;
      st.Add(controller);

      // Restores the saved rows and connects each as if its COM port had been picked; its MIDI
      // input starts once connected (st_StatusEvent).
      foreach (LocalSettings.DeviceRow saved in LocalSettings.Load().rows)
      {
        int row = devices.Rows.Add(saved.comPort, saved.midiPort);
        saved_volumes[st[row]] = (byte)saved.midiVolume;
        StModify(row, 0, saved.comPort);
      }
    }

    /// <summary>
    /// Saves one row per grid row that has a COM port: the port, the MIDI port and the coil's MIDI
    /// volume.
    /// </summary>
    private void Form1_FormClosing(object sender, FormClosingEventArgs e)
    {
      LocalSettings settings = new LocalSettings();
      foreach (DataGridViewRow row in devices.Rows)
      {
        LocalSettings.DeviceRow saved = new LocalSettings.DeviceRow();
        saved.comPort = Convert.ToString(row.Cells[0].Value);
        saved.midiPort = Convert.ToString(row.Cells[1].Value);
        saved.midiVolume = st[row.Index].GetMidiVolume();
        if (saved.comPort != "")
          settings.rows.Add(saved);
      }
      settings.Save();
    }

    private void connectButton_Click(object sender, EventArgs e)
    {
    }

    private void devices_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
    {
      TeslaController controller = new TeslaController();
      controller.StatusEvent += st_StatusEvent;
      st.Add(controller);
    }

    private void devices_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
    {
      // Taken out of st first: the row is already gone from the grid, so the "Disconnected." status
      // must not find the index, which now belongs to the next row.
      TeslaController removed = st[e.RowIndex];
      st.RemoveAt(e.RowIndex);
      if (removed.Connected)
        removed.Disconnect();
    }

    /// <summary>
    /// Shows the panel that matches the selected row's coil type, or none while disconnected, and
    /// loads its values from the controller.
    /// </summary>
    private void RefreshParamControls()
    {
      _current_st = st[devices.CurrentCell.RowIndex];
      if (_current_st.Connected)
      {
        if (_current_st.prefs.coilType.value.Equals(Prefs.kCoilQcw))
        {
          drsstcControl.Visible = false;
          qcwControl.Visible = true;
          // Maximum is set before Value, so a stored width above the old maximum does not throw.
          snarePw.Maximum = _current_st.prefs.maxQcwPw.value;
          snarePw.Value = _current_st.qcwSnarePulseWidth;
          bassPw.Maximum = _current_st.prefs.maxQcwPw.value;
          bassPw.Value = _current_st.qcwBassPulseWidth;
          // Calling the scroll handlers refreshes the captions and sends the widths back to the
          // controller.
          snarePw_Scroll(null, null);
          bassPw_Scroll(null, null);
          
        }
        else
        {
          drsstcControl.Visible = true;
          qcwControl.Visible = false;
          midiVolume.Value = _current_st.GetMidiVolume();
        }
      }
      else
      {
        drsstcControl.Visible = false;
        qcwControl.Visible = false;
      }
      
    }

    private void devices_SelectionChanged(object sender, EventArgs e)
    {
      // Mono adds the grid's new row without raising RowsAdded (and raises SelectionChanged before
      // Form1_Load); the row gets its controller here.
      while (st.Count < devices.Rows.Count)
        devices_RowsAdded(devices, null);
      RefreshParamControls();
    }

    private void bangButton_Click(object sender, EventArgs e)
    {
      // _current_st is only set by RefreshParamControls, and this button is visible only after a
      // connected row has been selected.
      if (_current_st.Connected)
        _current_st.Bang(50);
    }

    /// <summary>
    /// Opens the settings of the selected row's coil when it is connected, and writes them back to
    /// the coil when the form is closed with Save.
    /// </summary>
    private void settingsButton_Click(object sender, EventArgs e)
    {
      if (_current_st == null || !_current_st.Connected)
        return;

      SettingsForm settings = new SettingsForm(_current_st.prefs);
      if (settings.ShowDialog(this) == DialogResult.OK)
        _current_st.WriteSettings(settings._prefs);
    }

    private void midiVolume_Scroll(object sender, EventArgs e)
    {
      if (_current_st != null && _current_st.Connected)
        _current_st.SetMidiVolume((byte)midiVolume.Value);
    }

    private void snarePw_Scroll(object sender, EventArgs e)
    {
      snarePwCaption.Text = "Snare: " + snarePw.Value.ToString() + " ms";
      if (_current_st != null && _current_st.Connected)
        _current_st.SetQcwSnarePulseWidth(snarePw.Value);
    }

    private void bassPw_Scroll(object sender, EventArgs e)
    {
      bassPwCaption.Text = "Bass: " + bassPw.Value.ToString() + " ms";
      if (_current_st != null && _current_st.Connected)
        _current_st.SetQcwBassPulseWidth(bassPw.Value);
    }

    private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      Process.Start("http://quasanor.example");
    }
  }

  [XmlRoot(ElementName = "DeviceSettings", IsNullable = false)]
  public class LocalSettings
  {
    [XmlRoot(ElementName = "DeviceRow", IsNullable = false)]
    public struct DeviceRow
    {
      public String comPort;
      public String midiPort;
      public Int32 midiVolume;
    }

    public List<DeviceRow> rows = new List<DeviceRow>();

    /// <summary>
    /// Reads Devices.xml from the application folder; any failure returns an empty settings object
    /// with no rows.
    /// </summary>
    public static LocalSettings Load()
    {
      LocalSettings ret = new LocalSettings();
      try
      {
        XmlSerializer s = new XmlSerializer(typeof(LocalSettings));
        using (StreamReader fs = new System.IO.StreamReader(Application.StartupPath + "\\Devices.xml"))
          ret = (LocalSettings)s.Deserialize(fs);
      }
      catch
      {
        /*読み取りに失敗*/
      }

      return ret;
    }

    /// <summary>
    /// Writes Devices.xml to the application folder and ignores any I/O or serialization error.
    /// </summary>
    public void Save()
    {
      try
      {
        XmlSerializer s = new XmlSerializer(typeof(LocalSettings));
        StreamWriter fs = new System.IO.StreamWriter(Application.StartupPath + "\\Devices.xml");
        s.Serialize(fs, this);
        fs.Close();
      }
      catch
      {
        /*書き込みに失敗*/
      }

    }
  }
}
