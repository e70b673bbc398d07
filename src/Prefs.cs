/*
 * Holds one coil's settings as typed wrappers, each pairing a key string with a default and a
 * public value that starts equal to that default. A new Prefs therefore carries only defaults
 * until other code assigns the value fields, since the load and save hooks do nothing. Form1 reads
 * coilType to choose between the QCW panel and the (DR)SSTC panel. It also uses maxQcwPw as the
 * Maximum of both QCW pulse-width sliders before assigning their values, so maxQcwPw must not be
 * below the coil's current pulse widths. SettingsForm is handed the same Prefs object by
 * reference, so any value it changes is changed on the coil's own Prefs before Form1 calls
 * WriteSettings.
 */
using System;

namespace bluemidi
{
  public class Prefs
  {

    /// <summary>
    /// Gives each preference a load and save hook; every implementation below leaves them empty.
    /// Each value starts at the default its constructor is given.
    /// </summary>
    private interface IPreference
    {
      void load();
      void save();
    }

    // for some presets of the interrupter
    private static String kInterrupterSourceBluetooth = "0";
    private static String kInterrupterSourceOpticalMidi = "1";
    private static String kInterrupterSourceOptical = "2";

    /// <summary>
    /// Coil type codes stored as strings in coilType. Form1 compares coilType.value to kCoilQcw
    /// with Equals, so only that exact string selects QCW mode. Any other value, including the
    /// other two codes, shows the (DR)SSTC panel for a connected coil.
    /// </summary>
    public static String kCoilDrsstc = "0";
    public static String kCoilSstc = "1";
    public static String kCoilQcw= "2";

    // General
    public BooleanPreference disableTouchScreen = new BooleanPreference("disable_touchscreen", false);

    // Play mode
    public StringPreference midiPath = new StringPreference("midi_path", "/sdcard/midi");
    /// <summary>
    /// SettingsForm shows this value as its window title when it is constructed.
    /// </summary>
    public IntPreference maxPw = new IntPreference("max_pw", 50);
    public IntPreference maxFreq = new IntPreference("max_freq", 200);
    public BooleanPreference useNoteVolume = new BooleanPreference("use_note_volume", false);
    public IntPreference midiCutoffFreq = new IntPreference("midi_cutoff_freq", 300);
    public IntPreference midiPwAtCutoffFreq = new IntPreference("midi_pw_at_cutoff_freq", 20);

    // OCD
    public IntPreference ocdR = new IntPreference("ocd_r_mohms", 3300);
    public IntPreference ocdK = new IntPreference("ocd_k", 1089); // 33 * 33
    public IntPreference ocdCurrent = new IntPreference("ocd_current", 200); // 200A

    // Last played parameters
    public IntPreference lastPw = new IntPreference("last_pw", 0);
    public IntPreference lastFreq = new IntPreference("last_freq", 0);
    public IntPreference lastModDuty = new IntPreference("last_mod_duty", 50);
    public IntPreference lastModFreq = new IntPreference("last_mod_freq", 3);
    public StringPreference lastMidiFile = new StringPreference("last_midi_file", null);
    public IntPreference lastMidiTrack = new IntPreference("last_midi_track", 0);
    public IntPreference lastMidiVolume = new IntPreference("last_midi_volume", 50);

    // Standard synthesizer stuff
    public IntPreference lastAttack = new IntPreference("last_attack", 0);
    public IntPreference lastDecay = new IntPreference("last_decay", 0);
    public IntPreference lastSustain = new IntPreference("last_sustain", 127);
    public IntPreference lastRelease = new IntPreference("last_release", 0);
    public IntPreference lastPortamento = new IntPreference("last_portamento", 0);
    public IntPreference lastPortamentoType = new IntPreference("last_portamento_type", 0);
    public IntPreference lastLfoType = new IntPreference("last_lfo_type", 0);
    public IntPreference lastLfoFreq = new IntPreference("last_lfo_freq", 10);
    public IntPreference lastLfoPwMod = new IntPreference("last_lfo_pw_mod", 0);
    public IntPreference lastLfoFreqMod = new IntPreference("last_lfo_freq_mod", 0);

    // Bluetooth
    public StringPreference deviceName = new StringPreference("device_name", "Tesla");
    public StringPreference devicePin = new StringPreference("device_pin", "1234");
    public StringPreference menuPassword = new StringPreference("menu_password", "");

    // Other
    public BooleanPreference midiRestart = new BooleanPreference("midi_restart", true);
    public StringPreference lastConnectionAddress = new StringPreference("last_connection_address", null);

    public StringPreference interrupterSource = new StringPreference("interrrupter_source", kInterrupterSourceBluetooth);
    /// <summary>
    /// Defaults to kCoilDrsstc, so a Prefs whose coilType is never set puts Form1 on the (DR)SSTC
    /// panel.
    /// </summary>
    public StringPreference coilType = new StringPreference("coil_type", kCoilDrsstc);

    // Options for SSTC mode
    public IntPreference utcTestGeneratorFrequency = new IntPreference("test_generator_frequency", 100*1000);
    public BooleanPreference utcUseTestFeedback = new BooleanPreference("use_test_feedback", false);
    public IntPreference utcForcedStartPeriods = new IntPreference("forced_start_periods", 0);
    public IntPreference utcFeedbackFilter = new IntPreference("feeback_filter", 0);
    public BooleanPreference utcOutputPhase = new BooleanPreference("output_phase", false);
    public IntPreference utcOcdFilterTime = new IntPreference("ocd_filter_time", 0);
    public IntPreference utcLead = new IntPreference("lead", 0);
    public IntPreference utcUvloVoltage = new IntPreference("uvlo_voltage_V", 0);

    //Options for QCW mode
    public IntPreference maxQcwPw = new IntPreference("max_qcw_pw", 10);
    public FloatPreference maxQcwFreq = new FloatPreference("max_qcw_freq", 1.0f);
    public IntPreference lastQcwPw = new IntPreference("last_qcw_pw", 10);
    public IntPreference lastQcwFreq = new IntPreference("last_qcw_freq", 10);

    /// <summary>
    /// Does nothing: every preference gets its key and default from the field initializers above.
    /// Those initializers run for each new instance, so two Prefs objects never share wrapper
    /// instances.
    /// </summary>
    public Prefs()
    {

    }

    /// <summary>
    /// Wraps an integer setting. Nothing here checks value, so it is kept in no range. For example,
    /// maxQcwPw is built with default 10, so both value and getDefault() return 10 until value is
    /// assigned.
    /// </summary>
    public class IntPreference : IPreference
    {
      public int value;
      private String mKey;
      private int mDefaultValue;

      public String getKey()
      {
        return mKey;
      }

      /// <summary>
      /// Returns the constructor's default even after value has changed, which lets a caller
      /// restore it.
      /// </summary>
      public int getDefault()
      {
        return mDefaultValue;
      }

      public IntPreference(String key, int defaultValue)
      {
        mKey = key;
        mDefaultValue = defaultValue;
        value = defaultValue;
      }

      public void load()
      {
      }

      public void save()
      {
      }
    }

    /// <summary>
    /// Same shape as IntPreference, but for a float; maxQcwFreq, starting at 1.0, is its only use
    /// here.
    /// </summary>
    public class FloatPreference : IPreference
    {
      public float value;
      private String mKey;
      private float mDefaultValue;

      public String getKey()
      {
        return mKey;
      }

      public float getDefault()
      {
        return mDefaultValue;
      }

      public FloatPreference(String key, float defaultValue)
      {
        mKey = key;
        mDefaultValue = defaultValue;
        value = defaultValue;
      }

      public void load()
      {
      }

      public void save()
      {
      }
    }


    /// <summary>
    /// Same shape as IntPreference but without a getDefault accessor, so the default it keeps
    /// cannot be read from outside.
    /// </summary>
    public class BooleanPreference : IPreference
    {
      public bool value;
      private String mKey;
      private bool mDefaultValue;

      public String getKey()
      {
        return mKey;
      }

      public BooleanPreference(String key, bool defaultValue)
      {
        mKey = key;
        mDefaultValue = defaultValue;
        value = defaultValue;
      }

      public void load()
      {
      }

      public void save()
      {

      }
    }

    /// <summary>
    /// Unlike the other wrappers, the default may be null, as for lastMidiFile and
    /// lastConnectionAddress. In that case value starts null too, and readers must allow for it.
    /// </summary>
    public class StringPreference : IPreference
    {
      public string value;
      private string mKey;
      private string mDefaultValue;

      public string getKey()
      {
        return mKey;
      }

      public StringPreference(string key, string defaultValue)
      {
        mKey = key;
        mDefaultValue = defaultValue;
        value = defaultValue;
      }

      public void load()
      {
      }

      public void save()
      {
      }
    }



  }//class

}//namespace
