/*
 * Drives an interrupter over a serial port, using 0xf0/0xf7 command frames and raw MIDI bytes.
 * Connect opens the port on a BackgroundWorker, runs Identify (which also reads the settings into
 * prefs), and reports progress through StatusEvent. StartMidi then forwards events from a MIDI
 * input device to the port, with a timer sending keep-alive bytes. The public commands, MIDI
 * callbacks and timer lock the controller object while they write, so their frames are not mixed
 * on the port. StopMidi detaches the MIDI device, and Disconnect cancels a pending connect or
 * closes the port.
 */
using Midi;
using System;
using System.Linq;
using System.Threading;
using System.IO.Ports;
using System.ComponentModel;
using System.Timers;

namespace bluemidi
{
    class TeslaController
    {
        /// <summary>
        /// Replaced on every Connect call; each command and callback writes to whichever port is
        /// current.
        /// </summary>
        SerialPort _serial;
        /// <summary>
        /// Fires every 100 ms while MIDI mode is on, driving midi_KeepAlive.
        /// </summary>
        System.Timers.Timer _timer;
        InputDevice _midi;
        public Prefs prefs;
        public delegate void StatusEventHandler(TeslaController sender, string event_name);
        /// <summary>
        /// Raised with plain text messages from the worker, the inner open thread and the
        /// completion handler, so subscribers may be called off the thread that called Connect.
        /// </summary>
        public event StatusEventHandler StatusEvent;
        
        /// <summary>
        /// Clock used to convert the test-generator frequency setting to and from the divider value
        /// the device stores.
        /// </summary>
        static int kUtcFpgaFrequency = 160000000;

        /// <summary>
        /// Command codes placed right after the 0xf0 start byte of a frame.
        /// </summary>
        static byte CMD_IDENTIFY = 1;
        static byte CMD_SIMPLE_START = 2;
        static byte CMD_SIMPLE_PULSE = 3;
        static byte CMD_CHANGE_CONTROLLER = 4;
        static byte CMD_READ_SETTINGS = 5;
        static byte CMD_WRITE_SETTINGS = 6;
        static byte CMD_ENTER_BOOTLOADER = 7;
        static byte CMD_MEASURE_PRIMARY_FREQ = 8;
        static byte CMD_MEASURE_SECONDARY_FREQ = 9;
        static byte CMD_SAVE_CONTROLLERS = 10;
        static byte CMD_WRITE_FPGA = 11;
        static byte CMD_CHECKSUMM_FPGA = 12;
        static byte CMD_RESET_FPGA = 13;
        static byte CMD_QCW_START = 14;
        static byte CMD_QCW_PULSE = 15;
        /// <summary>
        /// Milliseconds the worker waits for the port to open.
        /// </summary>
        public int kConnectionTimeout = 20000;

        public TeslaController ()
        {
            // 100 ms interval; the timer only starts in StartMidi.
            _timer = new System.Timers.Timer(100);
            
        }

        /// <summary>
        /// Set true only by the completion handler once the port is open and identified.
        /// </summary>
        public bool Connected;
        /// <summary>
        /// Cleared by Connect and set when the connect attempt finishes or Disconnect is called, so
        /// a caller can poll it to learn that Connected is final.
        /// </summary>
        public bool ConnectionResultAvailible;
        /// <summary>
        /// Pulse widths used only in QCW MIDI mode, for notes C2 (bass) and D2 (snare); 0 means
        /// that note sends nothing.
        /// </summary>
        public int qcwSnarePulseWidth;
        public int qcwBassPulseWidth;
        /// <summary>
        /// Last volume given to SetMidiVolume, kept before masking so GetMidiVolume returns it
        /// unchanged.
        /// </summary>
        byte _midiVolume;
        /// <summary>
        /// Chosen in StartMidi; makes midi_NoteOn send QCW pulse frames instead of note-on bytes.
        /// </summary>
        bool _qcwMidi;

        /// <summary>
        /// Starts an asynchronous connect and returns at once; the result arrives through
        /// StatusEvent and the Connected and ConnectionResultAvailible fields.
        /// </summary>
        public void Connect (string port)
        {
            // A previous connection's port is disposed, then the method waits 100 ms before
            // building the new one on the given port name.
            if (Connected)
            {
                _serial.Dispose();                
                Thread.Sleep(100);

            }
            // 38400 baud, with 2 s read and write timeouts, so a silent device makes Identify's
            // reads throw instead of blocking.
            _serial = new SerialPort(port, 38400);
            _serial.ReadTimeout = 2000;
            _serial.WriteTimeout = 2000;
            Connected = false;
            ConnectionResultAvailible = false;
            Port = port;

            // A fresh worker per call; Disconnect uses this reference to cancel the attempt still
            // in progress.
            bw = new BackgroundWorker();
            bw.DoWork += ConnectDoWork;
            bw.WorkerSupportsCancellation = true;
            bw.RunWorkerAsync();
            bw.RunWorkerCompleted += bw_RunWorkerCompleted;
        }       

        /// <summary>
        /// Judges success only by whether the port ended up open, since the worker closes it on
        /// timeout, failed identify or cancellation.
        /// </summary>
        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ConnectionResultAvailible = true;
            // A port that failed is disposed here, so a later command needs a new Connect.
            if (!_serial.IsOpen)
            {
                Connected = false;
                if (e.Cancelled)
                    StatusEvent?.Invoke(this, "Cancelled.");
                else StatusEvent?.Invoke(this, "Can't establish connection.");
                _serial.Dispose();
                return;
            }
            // The status text uses the device name and firmware version filled in by Identify.
            Connected = true;
            StatusEvent?.Invoke(this, string.Format("Connected to {0} (FW v{1}.{2})", prefs.deviceName.value, version_major, version_minor));            
        }

        /// <summary>
        /// While the worker is busy this only requests cancellation; the worker closes the port
        /// once it reaches its cancellation check.
        /// </summary>
        public void Disconnect()
        {
            if (bw != null && bw.IsBusy) bw.CancelAsync();
            else if (_serial != null) _serial.Close();
            ConnectionResultAvailible = true;
            Connected = false;
            Port = "";
            StatusEvent?.Invoke(this, "Disconnected.");
        }

        public string Port;
        BackgroundWorker bw;

        // try to establish connection, wait for timeout
        // if not connected, close the port
        // if connected then identify the device
        void ConnectDoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread; the port is opened on yet another thread so a hanging
            // Open can be abandoned after kConnectionTimeout.
            BackgroundWorker w = sender as BackgroundWorker;

            // connection thread
            Thread connectThread = new Thread(() => { try { StatusEvent?.Invoke(this, "Connecting..."); _serial.Open(); }catch(Exception ex){try{_serial.Close();}catch(Exception exx){} } } );
            // The open thread swallows any failure and closes the port, so a failed open still
            // returns before the timeout and Identify then fails on the closed port, giving "No
            // answer.".
            connectThread.Start();
            // joining with connection thread,
            if (!connectThread.Join(kConnectionTimeout))
            {
                // no answer from connection thread, interrupting it
                connectThread.Interrupt();
            } else
            {
                // Reached whenever the open thread finished in time, whether or not Open
                // succeeded.
                StatusEvent?.Invoke(this, "Identifying...");
                // connection is OK
                // identifying
                try {
                    // Any exception from Identify or its settings read, such as a read timeout,
                    // closes the port and so marks the attempt as failed.
                    Identify();
                } catch(Exception ex)
                {
                    _serial.Close();
                    StatusEvent?.Invoke(this, "No answer.");
                }
            }

            // Checked only after the open and identify steps, so cancellation cannot cut a pending
            // 20 s wait short.
            if (w.CancellationPending)
            {
                _serial.Close();
                e.Cancel = true;
            }
        }               

        // Commands

        // Device identification. After sending request device
        // answers with a length byte followed by the answer itself:
        // type, major and minor firmware version and capabilities
        public void Identify()
        {
            // Identify holds the lock only for its own exchange; LoadSettings takes it again
            // separately afterwards.
            lock (this)
            {

                // Raw sysex frame: 0xf0, the identify command, then 0xf7.
                byte[] data = { 0xf0, CMD_IDENTIFY, 0xf7 };
                _serial.Write(data, 0, data.Length);

                // The answer must hold at least five bytes; its first byte is not used.
                byte[] answer = GetAnswer();

                // type
                type = (Type)answer[1];
                // Type, version and capabilities are raw bytes; type indexes the Type enum (0 or
                // 1).
                version_major = answer[2];
                version_minor = answer[3];
                capabilities = answer[4];
            }

            // settings also might be stored in other menus, so reopen it
            prefs = LoadSettings();
        }

        /// <summary>
        /// Locked so a MIDI callback reading the width sees a complete update.
        /// </summary>
        public void SetQcwSnarePulseWidth(int pw)
        {
            lock (this)
            {
                qcwSnarePulseWidth = pw;
            }
        }

        public void SetQcwBassPulseWidth(int pw) 
        {
            lock (this)
            {
                qcwBassPulseWidth = pw;
            }
        }

        public bool InMidiMode;

        // Start reading midi and processing it
        public void StartMidi(InputDevice input, bool qcw)
        {
            // Detaches any earlier device first, so handlers are never attached to two devices.
            StopMidi();

            _midi = input;
            _midi.Open();
            

            _midi.NoteOn += new InputDevice.NoteOnHandler(midi_NoteOn);
            // In QCW mode only note-on is forwarded; note-off, controller and pitch bend messages
            // are not subscribed.
            if (!qcw)
            {
                _midi.NoteOff += new InputDevice.NoteOffHandler(midi_NoteOff);
                _midi.ControlChange += new InputDevice.ControlChangeHandler(midi_ControlChange);                
                _midi.PitchBend += new InputDevice.PitchBendHandler(midi_PitchBend);
            }
            // Handlers are attached before receiving starts, so no early message is missed.
            _midi.StartReceiving(null);

            _qcwMidi = qcw;

            // keep alive timer, subscribed once however often MIDI is restarted
            _timer.Elapsed -= midi_KeepAlive;
            _timer.Elapsed += midi_KeepAlive;
            _timer.Enabled = true;

            InMidiMode = true;
        }

        // stop reading midi
        public void StopMidi()
        {            
            // Without a device there is nothing to stop; _midi is never cleared, so a later call
            // stops the same device again.
            if (_midi == null) return;
            _timer.Enabled = false;
            // Errors while closing the device are ignored so that InMidiMode is still cleared.
            try
            {
                _midi.StopReceiving();
                _midi.RemoveAllEventHandlers();
                _midi.Close();
            }
            catch (Exception e)
            {
            }
            InMidiMode = false;
        }

        // MIDI ****************

        // force interrupter to quit MIDI mode
        public void Stop()
        {
            // Sends the single MIDI system reset byte 0xff; write errors are ignored.
            lock (this)
            {
                try
                {
                    byte[] data = { 0xff };
                    _serial.Write(data, 0, data.Length);
                }
                catch (Exception e)
                {
                }
            }
        }

        /// <summary>
        /// Fires one pulse: frame 0xf0, 3, two 7-bit halves of pw, four zero bytes, 0xf7.
        /// </summary>
        public void Bang (int pw) {
            lock (this)
            {
                try
                {
                    byte[] data = { 0xf0, CMD_SIMPLE_PULSE, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0xf7 };
                    // High bits first: pw 300 gives 300 >> 7 = 2 and 300 & 127 = 44; each half
                    // fits in 7 bits only when pw is below 16384.
                    data[2] = (byte)(pw >> 7);
                    data[3] = (byte)(pw & 127);
                    _serial.Write(data, 0, data.Length);
                }
                catch (Exception e)
                {
                }
            }
        }

        // alllows to receive amount of data
        // which is not dependent on port's configured
        // in-buffer size
        private void PortRead(byte[] data, int len)
        {
            // Loops because Read may return fewer bytes than asked; len 0 returns at once, and a
            // silent port ends the loop with the read timeout exception.
            int cur = 0;

            while (cur != len)
                cur += _serial.Read(data, cur, (len - cur));

        }

        private void PortWrite(byte[] data, int start, int len)
        {
            try {
                _serial.Write(data, start, len);
            }
            catch (Exception e)
            {
                ;
            }
        }

        /// <summary>
        /// Answer frame: one length byte, then that many bytes; a length of 0 gives an empty array.
        /// </summary>
        private byte[] GetAnswer()
        {
            byte[] len = new byte[1];
            
            PortRead(len, 1);

            byte[] answer = new byte[len[0]];
            PortRead(answer, len[0]);

            return answer;
        }

        // must be used for single MIDI cycle, because normally
        // MIDI commands are directly going to object
        // so present volume is not known to application
        public void SetMidiVolume(byte volume)
        {
            // Sends controller 12 on channel 1 as the volume, under the same lock as the other
            // writers.
            lock (this)
            {
                _midiVolume = volume;

                byte[] data;

                // some interrupters simply don't respect 0x7f
                volume = (byte)(volume & 127);
                // Volume 200 is stored as 200 but sent as 200 & 127 = 72.
                data = new byte[] { 0xb0, 12, volume };
                PortWrite(data, 0, data.Length);
            }
        }

        public byte GetMidiVolume()
        {
            return _midiVolume;
        }

        // settings
        public Prefs LoadSettings()
        {
            // Sends the read-settings frame and parses the answer in the fixed field order below;
            // later blocks are read only while bytes remain, so a shorter answer leaves those
            // prefs at their defaults.
            lock (this)
            {
                Prefs prefs = new Prefs();
                // Supported commands

                TeslaSysexPacket p = TeslaSysexPacket.start(CMD_READ_SETTINGS).end();
                byte[] data = p.getBytes();
                PortWrite(data, 0, data.Length);

                // receiving answer
                TeslaSysexPacket ans = new TeslaSysexPacket(GetAnswer());

                prefs.maxPw.value = ans.getUint14();
                prefs.maxFreq.value = ans.getUint14();
                prefs.midiCutoffFreq.value = ans.getUint14();
                prefs.midiPwAtCutoffFreq.value = ans.getUint14();
                prefs.useNoteVolume.value = ans.getBool();
                prefs.ocdR.value = ans.getUint14();
                prefs.ocdK.value = ans.getUint14();
                prefs.ocdCurrent.value = ans.getUint14();
                prefs.interrupterSource.value = ans.getUint7().ToString();

                if (ans.remaining() > 0)
                {
                    prefs.deviceName.value = ans.getNullTerminatedString(21);
                    prefs.devicePin.value = ans.getNullTerminatedString(5);                    
                }

                // UTC parameters
                if (ans.remaining() > 0)
                {
                    prefs.utcUseTestFeedback.value = (ans.getUint7() == 1);
                    prefs.utcForcedStartPeriods.value = ans.getUint7();
                    // Raw divider 799 gives 160000000 / (2.0 * 800) = 100000.
                    int frequency = (int)(kUtcFpgaFrequency / (2.0 * (ans.getUint14() + 1)));
                    prefs.utcTestGeneratorFrequency.value = frequency;
                    prefs.utcFeedbackFilter.value = ans.getUint7();
                    prefs.utcOutputPhase.value = ans.getBool();
                    prefs.utcOcdFilterTime.value = ans.getUint7();
                    prefs.utcLead.value = ans.getUint14();
                    prefs.utcUvloVoltage.value = ans.getUint7();
                    prefs.coilType.value = ans.getUint7().ToString();
                }
                if (ans.remaining() > 0)
                {
                    prefs.maxQcwPw.value = ans.getUint14();
                    // Stored in tenths: raw 125 becomes 12.5.
                    prefs.maxQcwFreq.value = ans.getUint14() / 10.0f;
                }

                if (ans.remaining() > 0)
                {
                    prefs.menuPassword.value = ans.getNullTerminatedString(10);
                    prefs.midiRestart.value = ans.getBool();
                }

                return prefs;
            }
        }
        
        /// <summary>
        /// Builds the whole frame before taking the lock, and write errors are swallowed, so the
        /// caller gets no signal that the device did not receive it; interrupterSource and coilType
        /// must parse as bytes or byte.Parse throws before anything is sent.
        /// </summary>
        public void WriteSettings(Prefs prefs)
        {
            // converting frequency for UTC
            // test generator sub-frequency
            int downk = (int)(kUtcFpgaFrequency / (2.0 * prefs.utcTestGeneratorFrequency.value) - 1.0);

            // Frequency 100000 becomes 160000000 / 200000 - 1 = 799 in downk; maxQcwFreq 12.5 is
            // sent as 125.
            TeslaSysexPacket p = TeslaSysexPacket
                .start(CMD_WRITE_SETTINGS)
                .putUint14(prefs.maxPw.value)
                .putUint14(prefs.maxFreq.value)
                .putUint14(prefs.midiCutoffFreq.value)
                .putUint14(prefs.midiPwAtCutoffFreq.value)
                .putBool(prefs.useNoteVolume.value)
                .putUint14(prefs.ocdR.value)
                .putUint14(prefs.ocdK.value)
                .putUint14(prefs.ocdCurrent.value)
                .putUint7(byte.Parse(prefs.interrupterSource.value))
                .putString(prefs.deviceName.value, 21)
                .putString(prefs.devicePin.value, 5)
                .putBool(prefs.utcUseTestFeedback.value)
                .putUint7(prefs.utcForcedStartPeriods.value)
                .putUint21(downk)
                .putUint14(prefs.utcFeedbackFilter.value)
                .putBool(prefs.utcOutputPhase.value)

                .putUint14(prefs.utcOcdFilterTime.value)
                .putUint21(prefs.utcLead.value)
                .putUint7(prefs.utcUvloVoltage.value)
                .putUint7(byte.Parse(prefs.coilType.value))
                .putUint14(prefs.maxQcwPw.value)
                .putUint14((int)(prefs.maxQcwFreq.value * 10.0f))
                .putString(prefs.menuPassword.value, 10)
                .putBool(prefs.midiRestart.value)
                .end();

            lock (this)
            {
                try {
                    byte[] data = p.getBytes();
                    PortWrite(data, 0, data.Length);
                } catch (Exception e){}
            }
        }
        
        // MIDI callbacks
        private void midi_NoteOff(Midi.NoteOffMessage msg)
        {
            lock (this)
            {
                byte[] data;

                // Note-off status 0x80 (channel 1) with pitch and velocity, passed straight
                // through.
                data = new byte[] { 0x80, (byte)msg.Pitch, (byte)msg.Velocity };
                PortWrite(data, 0, data.Length);
            }
        }

        // From MTC
        // The QCW pulse command will cause the system to remain on after the pulse has completed.
        // The length of the on period will be A2A1A0/10 milliseconds,
        // and the off period will be B2B1B0/10 milliseconds.
        // Only the top 10 bits of A and B are used.
        // The sustain period will remain while the note is depressed.
        // When the key is released, the sustain period will end and both
        // the PA2X and the NTSC synthesizer outputs will stop

        private void midi_NoteOn(Midi.NoteOnMessage msg)
        {

            lock (this)
            {
                byte[] data;
                // Normal mode forwards note-on (0x90, channel 1) unchanged.
                if (!_qcwMidi) {
                        data = new byte[] { 0x90, (byte)msg.Pitch, (byte)msg.Velocity };
                        PortWrite(data, 0, data.Length);
                }
                else
                {
                    int pw = 0;

                    // Only C2 and D2 map to a pulse width; any other pitch keeps pw at 0 and sends
                    // nothing.
                    if (msg.Pitch == Pitch.C2) pw = qcwBassPulseWidth;
                    if (msg.Pitch == Pitch.D2) pw = qcwSnarePulseWidth;

                    if (pw != 0)
                    {
                        // Frame 0xf0, 15, on time pw as a 14-bit value, off time 0, 0xf7.
                        TeslaSysexPacket s = TeslaSysexPacket
                         .start(CMD_QCW_PULSE)
                         .putUint14(pw)
                         .putUint14(0)
                         .end();

                        byte[] sd = s.getBytes();
                        PortWrite(sd, 0, sd.Length);                        
                    }
                }
            }

        }

        private void midi_ControlChange(Midi.ControlChangeMessage msg)
        {
            lock (this)
            {
                byte[] data;
                 
                // Controller status 0xb0 (channel 1), passed straight through.
                data = new byte[] { 0xb0, (byte)msg.Control, (byte)msg.Value };
                
                PortWrite(data, 0, data.Length);
            }
        }

        // received byte0 gets byte1 and byte0 is ignored by interrupters
        private void midi_PitchBend(Midi.PitchBendMessage msg)
        {
            lock (this)

            {
                byte[] data;
                // The 14-bit bend value is split low 7 bits first: the centre value 8192 sends 0
                // then 64.
                data = new byte[] { 0xe0, (byte)(msg.Value&127), (byte)(msg.Value >> 7) };
                PortWrite(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Runs on the timer every 100 ms while MIDI mode is on, sending the MIDI clock byte 0xf8.
        /// </summary>
        private void midi_KeepAlive(object sender, ElapsedEventArgs e)
        {
            lock (this)
            {
                byte[] data;
                data = new byte[] { 0xf8 };
                PortWrite(data, 0, data.Length);

            }
        }




        /// <summary>
        /// Indexed by the type byte in the identify answer.
        /// </summary>
        public enum Type
        {
            [System.ComponentModel.Description("SimpleTesla2")]
            SimpleTesla2 = 0,

            [System.ComponentModel.Description("SimpleInterrupter")]
            SimpleInterrutper = 1
        };

        public Type type;

        public byte version_major;
        public byte version_minor;

        /// <summary>
        /// Raw capability byte from the identify answer, stored as received.
        /// </summary>
        public byte capabilities;
        public int Row;
    }
}
