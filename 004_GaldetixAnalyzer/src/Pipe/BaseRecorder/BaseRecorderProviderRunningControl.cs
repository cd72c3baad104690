/*
 * Plays back a run of recorded frames by moving a slider from frame 0 to the last frame, one step
 * per timer tick, and shows an optional demonstration control below it. Play sets a target frame
 * and starts the timer, each tick advances the slider until it reaches that target, and Pause,
 * Reset and the step buttons move or stop it by hand. The slider value is the single source of the
 * current frame: outside code reads it through FrameIndex and hears every move through
 * FrameIndexChanged. UpdateUI has to run after each state change so the buttons match the current
 * state and position.
 */
using System;
using System.Windows.Forms;

namespace Galdetix.Analyzer.Pipe.BaseRecorder
{
    class BaseRecorderProviderRunningControl : UserControl
    {
        /// <summary>
        /// Play means the timer is advancing the slider toward dstIndex; Pause means only the user
        /// moves it.
        /// </summary>
        private enum RunningState
        {
            Play,
            Pause,
        }

        private System.ComponentModel.IContainer components;
        private Button buttonPlayPause;
        private Button buttonReset;
        private Button buttonStepLeft;
        private Button buttonStepRight;
        private Timer timerMain;
        private Label labelIndex;
        private Label labelSlash;
        private Label labelTotal;
        private Label labelFps;
        private NumericUpDown numericUpDownFps;
        private Panel panelContainer;
        private Button buttonGoto;
        private NumericUpDown numericUpDownGoto;
        private TrackBar trackBarMain;

        private RunningState runningState;

        /// <summary>
        /// Frame at which timed playback stops; set by Play and checked on each tick.
        /// </summary>
        private int dstIndex;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            buttonPlayPause = new Button();
            buttonReset = new Button();
            trackBarMain = new TrackBar();
            buttonStepLeft = new Button();
            buttonStepRight = new Button();
            timerMain = new Timer(components);
            labelIndex = new Label();
            labelSlash = new Label();
            labelTotal = new Label();
            numericUpDownFps = new NumericUpDown();
            labelFps = new Label();
            panelContainer = new Panel();
            buttonGoto = new Button();
            numericUpDownGoto = new NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)trackBarMain).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numericUpDownFps).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numericUpDownGoto).BeginInit();
            SuspendLayout();
            // 
            // buttonPlayPause
            // 
            buttonPlayPause.Location = new System.Drawing.Point(81, 63);
            buttonPlayPause.Name = "buttonPlayPause";
            buttonPlayPause.Size = new System.Drawing.Size(75, 23);
            buttonPlayPause.TabIndex = 5;
            buttonPlayPause.UseVisualStyleBackColor = true;
            buttonPlayPause.Click += new EventHandler(buttonPlayPause_Click);
            // 
            // buttonReset
            // 
            buttonReset.Location = new System.Drawing.Point(0, 63);
            buttonReset.Name = "buttonReset";
            buttonReset.Size = new System.Drawing.Size(75, 23);
            buttonReset.TabIndex = 4;
            buttonReset.Text = "Reset";
            buttonReset.UseVisualStyleBackColor = true;
            buttonReset.Click += new EventHandler(buttonReset_Click);
            // 
            // trackBarMain
            // 
            trackBarMain.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            trackBarMain.Location = new System.Drawing.Point(0, 0);
            trackBarMain.Name = "trackBarMain";
            trackBarMain.Size = new System.Drawing.Size(677, 45);
            trackBarMain.TabIndex = 0;
            trackBarMain.ValueChanged += new EventHandler(trackBarMain_ValueChanged);
            // 
            // buttonStepLeft
            // 
            buttonStepLeft.Location = new System.Drawing.Point(277, 63);
            buttonStepLeft.Name = "buttonStepLeft";
            buttonStepLeft.Size = new System.Drawing.Size(33, 23);
            buttonStepLeft.TabIndex = 6;
            buttonStepLeft.Text = "<";
            buttonStepLeft.UseVisualStyleBackColor = true;
            buttonStepLeft.Click += new EventHandler(buttonStepLeft_Click);
            // 
            // buttonStepRight
            // 
            buttonStepRight.Location = new System.Drawing.Point(316, 63);
            buttonStepRight.Name = "buttonStepRight";
            buttonStepRight.Size = new System.Drawing.Size(33, 23);
            buttonStepRight.TabIndex = 7;
            buttonStepRight.Text = ">";
            buttonStepRight.UseVisualStyleBackColor = true;
            buttonStepRight.Click += new EventHandler(buttonStepRight_Click);
            // 
            // timerMain
            // 
            timerMain.Tick += new EventHandler(timerMain_Tick);
            // 
            // labelIndex
            // 
            labelIndex.Location = new System.Drawing.Point(12, 48);
            labelIndex.Name = "labelIndex";
            labelIndex.Size = new System.Drawing.Size(41, 12);
            labelIndex.TabIndex = 1;
            labelIndex.Text = "0";
            labelIndex.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelSlash
            // 
            labelSlash.Location = new System.Drawing.Point(59, 48);
            labelSlash.Name = "labelSlash";
            labelSlash.Size = new System.Drawing.Size(11, 12);
            labelSlash.TabIndex = 2;
            labelSlash.Text = "/";
            // 
            // labelTotal
            // 
            labelTotal.Location = new System.Drawing.Point(76, 48);
            labelTotal.Name = "labelTotal";
            labelTotal.Size = new System.Drawing.Size(41, 12);
            labelTotal.TabIndex = 3;
            labelTotal.Text = "0";
            // 
            // numericUpDownFps
            // 
            numericUpDownFps.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            numericUpDownFps.DecimalPlaces = 1;
            numericUpDownFps.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            numericUpDownFps.Location = new System.Drawing.Point(615, 66);
            numericUpDownFps.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            numericUpDownFps.Name = "numericUpDownFps";
            numericUpDownFps.Size = new System.Drawing.Size(62, 21);
            numericUpDownFps.TabIndex = 11;
            numericUpDownFps.TextAlign = HorizontalAlignment.Right;
            numericUpDownFps.Value = new decimal(new int[] {
            120,
            0,
            0,
            0});
            numericUpDownFps.ValueChanged += new EventHandler(numericUpDownFps_ValueChanged);
            // 
            // labelFps
            // 
            labelFps.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            labelFps.AutoSize = true;
            labelFps.Location = new System.Drawing.Point(580, 68);
            labelFps.Name = "labelFps";
            labelFps.Size = new System.Drawing.Size(29, 12);
            labelFps.TabIndex = 10;
            labelFps.Text = "Fps:";
            // 
            // panelContainer
            // 
            panelContainer.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            panelContainer.Location = new System.Drawing.Point(0, 92);
            panelContainer.Name = "panelContainer";
            panelContainer.Size = new System.Drawing.Size(680, 161);
            panelContainer.TabIndex = 12;
            // 
            // buttonGoto
            // 
            buttonGoto.Location = new System.Drawing.Point(355, 63);
            buttonGoto.Name = "buttonGoto";
            buttonGoto.Size = new System.Drawing.Size(75, 23);
            buttonGoto.TabIndex = 8;
            buttonGoto.Text = "Goto";
            buttonGoto.UseVisualStyleBackColor = true;
            buttonGoto.Click += new EventHandler(buttonGoto_Click);
            // 
            // numericUpDownGoto
            // 
            numericUpDownGoto.Location = new System.Drawing.Point(436, 66);
            numericUpDownGoto.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            numericUpDownGoto.Name = "numericUpDownGoto";
            numericUpDownGoto.Size = new System.Drawing.Size(64, 21);
            numericUpDownGoto.TabIndex = 9;
            numericUpDownGoto.TextAlign = HorizontalAlignment.Right;
            // 
            // BaseRecorderProviderRunningControl
            // 
            Controls.Add(numericUpDownGoto);
            Controls.Add(buttonGoto);
            Controls.Add(panelContainer);
            Controls.Add(numericUpDownFps);
            Controls.Add(labelFps);
            Controls.Add(labelTotal);
            Controls.Add(labelSlash);
            Controls.Add(labelIndex);
            Controls.Add(buttonStepRight);
            Controls.Add(buttonStepLeft);
            Controls.Add(trackBarMain);
            Controls.Add(buttonReset);
            Controls.Add(buttonPlayPause);
            Name = "BaseRecorderProviderControl";
            Size = new System.Drawing.Size(680, 256);
            Load += new EventHandler(BaseRecorderProviderRunningControl_Load);
            ((System.ComponentModel.ISupportInitialize)trackBarMain).EndInit();
            ((System.ComponentModel.ISupportInitialize)numericUpDownFps).EndInit();
            ((System.ComponentModel.ISupportInitialize)numericUpDownGoto).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        public BaseRecorderProviderRunningControl(IDataDemonstration demonstration, int frameCount)
        {
            InitializeComponent();

            if (demonstration != null) {
                Control c = demonstration.Control;
                if (c != null) {
                    c.Dock = DockStyle.Fill;
                    this.panelContainer.Controls.Add(c);
                }
            }

            // Frames are numbered from zero, so 100 frames give a range of 0 to 99; with no frames
            // the range collapses to 0.
            int max = (frameCount > 0) ? frameCount - 1 : 0;

            labelTotal.Text = max.ToString();
            this.trackBarMain.Maximum = max;
            this.numericUpDownGoto.Maximum = max;

            // Whether the speed box is enabled also records whether any frames exist, because
            // UpdateUI copies it back onto the slider when pausing.
            if (frameCount > 0) {
                trackBarMain.Enabled = true;
                numericUpDownFps.Enabled = true;
            }
            else {
                trackBarMain.Enabled = false;
                numericUpDownFps.Enabled = false;
            }
        }

        public BaseRecorderProviderRunningControl()
            : this(null, 0)
        {}

        public void Play(int dstIndex)
        {
            // While playing, UpdateUI disables the slider, so a second Play call during playback
            // also returns here.
            if (!this.trackBarMain.Enabled) {
                // no data
                return;
            }
            // Starting from the last frame rewinds to frame 0 first, so Play can replay the whole
            // run.
            if (this.trackBarMain.Value == this.trackBarMain.Maximum) {
                this.trackBarMain.Value = 0;
            }
            // Playback only moves forward: a target at or before the current frame leaves the
            // state unchanged, though a rewind above may already have happened.
            if (dstIndex <= this.trackBarMain.Value) {
                // invalid value
                return;
            }

            runningState = RunningState.Play;
            this.dstIndex = dstIndex;

            // A speed of 0 never starts the timer, so the state shows Play while the slider stays
            // still.
            if (numericUpDownFps.Value != 0) {
                timerMain.Start();
            }

            UpdateUI();
        }

        public void Pause()
        {
            runningState = RunningState.Pause;
            timerMain.Stop();
            UpdateUI();
        }

        private void buttonReset_Click(object sender, EventArgs e)
        {
            runningState = RunningState.Pause;
            timerMain.Stop();
            this.trackBarMain.Value = 0;
            UpdateUI();
        }

        private void UpdateUI()
        {
            switch (runningState) {
                case RunningState.Play:
                    buttonPlayPause.Text = "Pause";
                    buttonStepLeft.Enabled = false;
                    buttonStepRight.Enabled = false;
                    trackBarMain.Enabled = false;
                    buttonGoto.Enabled = false;
                    numericUpDownGoto.Enabled = false;
                    break;
                case RunningState.Pause:
                    buttonPlayPause.Text = "Play";
                    // Each step button is enabled only while there is room to move that way, so
                    // the decrement and increment in the step handlers stay within the slider
                    // range.
                    buttonStepLeft.Enabled = (trackBarMain.Value > trackBarMain.Minimum);
                    buttonStepRight.Enabled = (trackBarMain.Value < trackBarMain.Maximum);
                    // The speed box stays disabled when there are no frames, and so does the
                    // slider.
                    trackBarMain.Enabled = numericUpDownFps.Enabled;
                    buttonGoto.Enabled = true;
                    numericUpDownGoto.Enabled = true;
                    break;
                default:
                    System.Diagnostics.Debug.Assert(false);
                    break;
            }
            this.labelIndex.Text = trackBarMain.Value.ToString();
        }

        private void timerMain_Tick(object sender, EventArgs e)
        {
            int next = trackBarMain.Value;
            
            // The slider is checked before it moves: from frame 3 with target 5 the ticks show 4,
            // then 5, and the next tick pauses.
            if (next == dstIndex) {
                Pause();
                return;
            }

            trackBarMain.Value = next + 1;
        }

        private void buttonStepLeft_Click(object sender, EventArgs e)
        {
            if (!this.trackBarMain.Enabled) {
                // no data
                return;
            }
            --trackBarMain.Value;
            UpdateUI();
        }

        private void buttonStepRight_Click(object sender, EventArgs e)
        {
            if (!this.trackBarMain.Enabled) {
                // no data
                return;
            }
            ++trackBarMain.Value;
            UpdateUI();
        }

        private void BaseRecorderProviderRunningControl_Load(object sender, EventArgs e)
        {
            runningState = RunningState.Pause;
            // The speed value is set before its handler is attached, so the handler is called here
            // to give the timer its first interval.
            numericUpDownFps_ValueChanged(sender, e);
            UpdateUI();
        }

        public int FrameIndex
        {
            get { return this.trackBarMain.Value; }
        }

        /// <summary>
        /// Subscribers attach straight to the slider, so they hear every move, whether it comes
        /// from playback, the step buttons, Reset or Goto.
        /// </summary>
        public event EventHandler FrameIndexChanged
        {
            add { this.trackBarMain.ValueChanged += value; }
            remove { this.trackBarMain.ValueChanged -= value; }
        }

        private void trackBarMain_ValueChanged(object sender, EventArgs e)
        {
            this.labelIndex.Text = trackBarMain.Value.ToString();
            UpdateUI();
        }

        private void numericUpDownFps_ValueChanged(object sender, EventArgs e)
        {
            if (numericUpDownFps.Value != 0) {
                // The interval is in milliseconds and truncated: 120 fps gives 1000 / 120 = 8.33,
                // stored as 8.
                timerMain.Interval = (int)(1000 / numericUpDownFps.Value);
                if (runningState == RunningState.Play) {
                    timerMain.Enabled = true;
                }
            }
            else {
                timerMain.Enabled = false;
            }
        }

        private void buttonPlayPause_Click(object sender, EventArgs e)
        {
            switch (runningState) {
                case RunningState.Play:
                    Pause();
                    break;
                case RunningState.Pause:
                    // The play button always plays through to the last frame.
                    Play(trackBarMain.Maximum);
                    break;
                default:
                    System.Diagnostics.Debug.Assert(false);
                    break;
            }
        }

        private void buttonGoto_Click(object sender, EventArgs e)
        {
            // The goto box's maximum is the last frame, so the target stays in range; playback
            // runs forward from the current frame to it.
            Play((int)numericUpDownGoto.Value);
        }
    }
}
