namespace bluemidi
{
  partial class Form1
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
      this.bangButton = new System.Windows.Forms.Button();
      this.settingsButton = new System.Windows.Forms.Button();
      this.serial = new System.IO.Ports.SerialPort(this.components);
      this.midiVolume = new System.Windows.Forms.TrackBar();
      this.label3 = new System.Windows.Forms.Label();
      this.drsstcControl = new System.Windows.Forms.GroupBox();
      this.qcwControl = new System.Windows.Forms.GroupBox();
      this.bassPw = new System.Windows.Forms.TrackBar();
      this.bassPwCaption = new System.Windows.Forms.Label();
      this.snarePwCaption = new System.Windows.Forms.Label();
      this.snarePw = new System.Windows.Forms.TrackBar();
      this.devices = new System.Windows.Forms.DataGridView();
      this.com_port = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.midi_port = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.status = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.label1 = new System.Windows.Forms.Label();
      this.linkLabel1 = new System.Windows.Forms.LinkLabel();
      ((System.ComponentModel.ISupportInitialize)(this.midiVolume)).BeginInit();
      this.drsstcControl.SuspendLayout();
      this.qcwControl.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.bassPw)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.snarePw)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.devices)).BeginInit();
      this.SuspendLayout();
      // 
      // bangButton
      // 
      this.bangButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.bangButton.Location = new System.Drawing.Point(11, 91);
      this.bangButton.Name = "bangButton";
      this.bangButton.Size = new System.Drawing.Size(102, 21);
      this.bangButton.TabIndex = 0;
      this.bangButton.Text = "TestBang (50us)";
      this.bangButton.UseVisualStyleBackColor = true;
      this.bangButton.Click += new System.EventHandler(this.bangButton_Click);
      // 
      // settingsButton
      // 
      this.settingsButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.settingsButton.Location = new System.Drawing.Point(727, 332);
      this.settingsButton.Name = "settingsButton";
      this.settingsButton.Size = new System.Drawing.Size(75, 23);
      this.settingsButton.TabIndex = 15;
      this.settingsButton.Text = "Settings";
      this.settingsButton.UseVisualStyleBackColor = true;
      this.settingsButton.Click += new System.EventHandler(this.settingsButton_Click);
      // 
      // serial
      // 
      this.serial.BaudRate = 38400;
      this.serial.ReadTimeout = 1000;
      this.serial.WriteTimeout = 3000;
      // 
      // midiVolume
      // 
      this.midiVolume.Location = new System.Drawing.Point(8, 43);
      this.midiVolume.Maximum = 127;
      this.midiVolume.Name = "midiVolume";
      this.midiVolume.Size = new System.Drawing.Size(337, 45);
      this.midiVolume.SmallChange = 10;
      this.midiVolume.TabIndex = 6;
      this.midiVolume.TickFrequency = 10;
      this.midiVolume.Value = 100;
      this.midiVolume.Scroll += new System.EventHandler(this.midiVolume_Scroll);
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(15, 27);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(63, 13);
      this.label3.TabIndex = 7;
      this.label3.Text = "Midi volume";
      // 
      // drsstcControl
      // 
      this.drsstcControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.drsstcControl.Controls.Add(this.label3);
      this.drsstcControl.Controls.Add(this.midiVolume);
      this.drsstcControl.Controls.Add(this.bangButton);
      this.drsstcControl.Location = new System.Drawing.Point(12, 316);
      this.drsstcControl.Name = "drsstcControl";
      this.drsstcControl.Size = new System.Drawing.Size(802, 238);
      this.drsstcControl.TabIndex = 8;
      this.drsstcControl.TabStop = false;
      this.drsstcControl.Text = "(DR)SSTC mode";
      this.drsstcControl.Visible = false;
      // 
      // qcwControl
      // 
      this.qcwControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.qcwControl.Controls.Add(this.bassPw);
      this.qcwControl.Controls.Add(this.bassPwCaption);
      this.qcwControl.Controls.Add(this.snarePwCaption);
      this.qcwControl.Controls.Add(this.snarePw);
      this.qcwControl.Location = new System.Drawing.Point(12, 316);
      this.qcwControl.Name = "qcwControl";
      this.qcwControl.Size = new System.Drawing.Size(802, 238);
      this.qcwControl.TabIndex = 12;
      this.qcwControl.TabStop = false;
      this.qcwControl.Text = "QCW mode";
      this.qcwControl.Visible = false;
      // 
      // bassPw
      // 
      this.bassPw.Location = new System.Drawing.Point(11, 107);
      this.bassPw.Maximum = 127;
      this.bassPw.Name = "bassPw";
      this.bassPw.Size = new System.Drawing.Size(337, 45);
      this.bassPw.SmallChange = 10;
      this.bassPw.TabIndex = 11;
      this.bassPw.TickFrequency = 10;
      this.bassPw.Value = 100;
      this.bassPw.Scroll += new System.EventHandler(this.bassPw_Scroll);
      // 
      // bassPwCaption
      // 
      this.bassPwCaption.AutoSize = true;
      this.bassPwCaption.Location = new System.Drawing.Point(18, 91);
      this.bassPwCaption.Name = "bassPwCaption";
      this.bassPwCaption.Size = new System.Drawing.Size(79, 13);
      this.bassPwCaption.TabIndex = 10;
      this.bassPwCaption.Text = "Bass PW: 0 ms";
      // 
      // snarePwCaption
      // 
      this.snarePwCaption.AutoSize = true;
      this.snarePwCaption.Location = new System.Drawing.Point(18, 27);
      this.snarePwCaption.Name = "snarePwCaption";
      this.snarePwCaption.Size = new System.Drawing.Size(84, 13);
      this.snarePwCaption.TabIndex = 9;
      this.snarePwCaption.Text = "Snare PW: 0 ms";
      // 
      // snarePw
      // 
      this.snarePw.Location = new System.Drawing.Point(11, 43);
      this.snarePw.Maximum = 127;
      this.snarePw.Name = "snarePw";
      this.snarePw.Size = new System.Drawing.Size(337, 45);
      this.snarePw.SmallChange = 10;
      this.snarePw.TabIndex = 8;
      this.snarePw.TickFrequency = 10;
      this.snarePw.Value = 100;
      this.snarePw.Scroll += new System.EventHandler(this.snarePw_Scroll);
      // 
      // devices
      // 
      this.devices.AllowUserToResizeColumns = false;
      this.devices.AllowUserToResizeRows = false;
      this.devices.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.devices.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
      this.devices.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.Disable;
      this.devices.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.devices.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.com_port,
            this.midi_port,
            this.status});
      this.devices.Location = new System.Drawing.Point(12, 12);
      this.devices.Name = "devices";
      this.devices.Size = new System.Drawing.Size(802, 298);
      this.devices.TabIndex = 10;
      this.devices.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.devices_CellClick);
      this.devices.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.devices_RowsAdded);
      this.devices.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.devices_RowsRemoved);
      this.devices.SelectionChanged += new System.EventHandler(this.devices_SelectionChanged);
      // 
      // com_port
      // 
      this.com_port.HeaderText = "COM Port";
      this.com_port.Name = "com_port";
      // 
      // midi_port
      // 
      this.midi_port.HeaderText = "MIDI Port";
      this.midi_port.Name = "midi_port";
      // 
      // status
      // 
      this.status.HeaderText = "Status";
      this.status.Name = "status";
      this.status.ReadOnly = true;
      // 
      // label1
      // 
      this.label1.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
      this.label1.AutoSize = true;
      this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 16.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.label1.Location = new System.Drawing.Point(310, 375);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(207, 26);
      this.label1.TabIndex = 13;
      this.label1.Text = "Select coil to control";
      // 
      // linkLabel1
      // 
      this.linkLabel1.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
      this.linkLabel1.AutoSize = true;
      this.linkLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 16.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.linkLabel1.LinkColor = System.Drawing.Color.OrangeRed;
      this.linkLabel1.Location = new System.Drawing.Point(316, 438);
      this.linkLabel1.Name = "linkLabel1";
      this.linkLabel1.Size = new System.Drawing.Size(201, 26);
      this.linkLabel1.TabIndex = 14;
      this.linkLabel1.TabStop = true;
      this.linkLabel1.Text = "http://quasanor.example";
      this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
      // 
      // Form1
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(826, 564);
      this.Controls.Add(this.settingsButton);
      this.Controls.Add(this.devices);
      this.Controls.Add(this.drsstcControl);
      this.Controls.Add(this.qcwControl);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.linkLabel1);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "Form1";
      this.Text = "QuasaNor controller";
      this.Load += new System.EventHandler(this.Form1_Load);
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
      ((System.ComponentModel.ISupportInitialize)(this.midiVolume)).EndInit();
      this.drsstcControl.ResumeLayout(false);
      this.drsstcControl.PerformLayout();
      this.qcwControl.ResumeLayout(false);
      this.qcwControl.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.bassPw)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.snarePw)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.devices)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.Button bangButton;
    private System.Windows.Forms.Button settingsButton;
    private System.IO.Ports.SerialPort serial;
    private System.Windows.Forms.TrackBar midiVolume;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.GroupBox drsstcControl;
    private System.Windows.Forms.DataGridView devices;
    private System.Windows.Forms.DataGridViewTextBoxColumn com_port;
    private System.Windows.Forms.DataGridViewTextBoxColumn midi_port;
    private System.Windows.Forms.DataGridViewTextBoxColumn status;
    private System.Windows.Forms.GroupBox qcwControl;
    private System.Windows.Forms.TrackBar bassPw;
    private System.Windows.Forms.Label bassPwCaption;
    private System.Windows.Forms.Label snarePwCaption;
    private System.Windows.Forms.TrackBar snarePw;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.LinkLabel linkLabel1;

    

  }
}
