using System;
using System.Windows.Forms;

namespace bluemidi
{
  public partial class SettingsForm : Form
  {
    public Prefs _prefs;
    public SettingsForm(Prefs prefs)
    {
      InitializeComponent();
      // Keeps the same Prefs instance the caller passed in, so any change made through _prefs
      // reaches the caller.
      _prefs = prefs;
      Text = prefs.maxPw.value.ToString(); 
    }

    private void SettingsForm_Load(object sender, EventArgs e)
    {
    }

    private void buttonSave_Click(object sender, EventArgs e)
    {
      // Closes the form as confirmed; Form1 then writes the settings to the coil.
      DialogResult = DialogResult.OK;
      Close();
    }
  }
}
