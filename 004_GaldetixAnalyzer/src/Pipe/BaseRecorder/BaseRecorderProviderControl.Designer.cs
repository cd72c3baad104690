using System.Windows.Forms;

namespace Galdetix.Analyzer.Pipe.BaseRecorder
{
    public class BaseRecorderProviderControl : UserControl
    {
        // running control
        private Control runningControl;

        private System.ComponentModel.IContainer components;
        private BaseRecorderBrowseControl baseRecorderBrowseControl;
        private Panel panelContainer;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            panelContainer = new Panel();
            baseRecorderBrowseControl = new BaseRecorderBrowseControl();
            SuspendLayout();
            // 
            // panelContainer
            // 
            panelContainer.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            panelContainer.Location = new System.Drawing.Point(0, 29);
            panelContainer.Name = "panelContainer";
            panelContainer.Size = new System.Drawing.Size(713, 277);
            panelContainer.TabIndex = 1;
            // 
            // baseRecorderBrowseControl
            // 
            baseRecorderBrowseControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            baseRecorderBrowseControl.Location = new System.Drawing.Point(0, 0);
            baseRecorderBrowseControl.Name = "baseRecorderBrowseControl";
            baseRecorderBrowseControl.Size = new System.Drawing.Size(713, 23);
            baseRecorderBrowseControl.TabIndex = 0;
            // 
            // BaseRecorderProviderControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(panelContainer);
            Controls.Add(baseRecorderBrowseControl);
            Name = "BaseRecorderProviderControl";
            Size = new System.Drawing.Size(713, 306);
            ResumeLayout(false);
        }

        public BaseRecorderProviderControl()
        {
            InitializeComponent();
        }

        public string FileName
        {
            get { return this.baseRecorderBrowseControl.FileName; }
        }

        public void SetIdle()
        {
            this.panelContainer.Controls.Clear();
            this.runningControl = null;
            this.baseRecorderBrowseControl.Enabled = true;
        }

        public void SetRunning(Control runningControl)
        {
            this.runningControl = runningControl;

            if (this.runningControl != null) {
                this.panelContainer.Controls.Add(this.runningControl);
            }

            this.baseRecorderBrowseControl.Enabled = false;
        }

        public bool IsRead
        {
            get { return this.baseRecorderBrowseControl.IsRead; }
            set { this.baseRecorderBrowseControl.IsRead = value; }
        }

        public string DefaultExt
        {
            get { return this.baseRecorderBrowseControl.DefaultExt; }
            set { this.baseRecorderBrowseControl.DefaultExt = value; }
        }
    }
}
