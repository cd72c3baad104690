using System;
using System.Globalization;
using System.Windows.Forms;

namespace Galdetix.Analyzer.Pipe.BaseRecorder
{
    class BaseRecorderBrowseControl : UserControl
    {
        private System.ComponentModel.IContainer components;
        private Button BrowseButton;
        private TextBox fileNameTextBox;
        private Label MainLabel;

        public BaseRecorderBrowseControl()
        {
            InitializeComponent();
        }

        public bool IsRead { get; set; }

        public string DefaultExt { get; set; }

        public string FileName
        {
            get { return this.fileNameTextBox.Text; }
        }

        private void BrowseButton_Click(object sender, EventArgs e)
        {
            string defExt;
            string filter;

            if (this.DefaultExt != null) {
                defExt = this.DefaultExt.ToUpper(CultureInfo.InvariantCulture);
                filter = String.Format("{0} Files (*.{0})|*.{0}", this.DefaultExt);
            }
            else {
                defExt = null;
                filter = "All Files (*.*)|*.*";
            }

            if (this.IsRead) {
                using (OpenFileDialog ofd = new OpenFileDialog()) {
                    ofd.DefaultExt = defExt;
                    ofd.Filter = filter;
                    ofd.RestoreDirectory = false;

                    if (ofd.ShowDialog() == DialogResult.OK) {
                        this.fileNameTextBox.Text = ofd.FileName;
                    }
                }
            }
            else {
                using (SaveFileDialog sfd = new SaveFileDialog()) {
                    sfd.DefaultExt = defExt;
                    sfd.Filter = filter;
                    sfd.RestoreDirectory = false;
                    sfd.OverwritePrompt = false;

                    if (sfd.ShowDialog() == DialogResult.OK) {
                        this.fileNameTextBox.Text = sfd.FileName;
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            BrowseButton = new System.Windows.Forms.Button();
            fileNameTextBox = new System.Windows.Forms.TextBox();
            MainLabel = new System.Windows.Forms.Label();
            SuspendLayout();
            // 
            // BrowseButton
            // 
            this.BrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.BrowseButton.Location = new System.Drawing.Point(465, 0);
            this.BrowseButton.Margin = new System.Windows.Forms.Padding(0);
            this.BrowseButton.Name = "BrowseButton";
            this.BrowseButton.Size = new System.Drawing.Size(75, 23);
            this.BrowseButton.TabIndex = 5;
            this.BrowseButton.Text = "Browse";
            this.BrowseButton.UseVisualStyleBackColor = true;
            this.BrowseButton.Click += new EventHandler(BrowseButton_Click);
            // 
            // fileNameTextBox
            // 
            this.fileNameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.fileNameTextBox.Location = new System.Drawing.Point(35, 1);
            this.fileNameTextBox.Name = "fileNameTextBox";
            this.fileNameTextBox.Size = new System.Drawing.Size(427, 21);
            this.fileNameTextBox.TabIndex = 4;
            // 
            // MainLabel
            // 
            this.MainLabel.AutoSize = true;
            this.MainLabel.Location = new System.Drawing.Point(0, 5);
            this.MainLabel.Name = "MainLabel";
            this.MainLabel.Size = new System.Drawing.Size(29, 12);
            this.MainLabel.TabIndex = 3;
            this.MainLabel.Text = "File";
            // 
            // RecorderPipeCreatorControl
            // 
            this.Controls.Add(this.BrowseButton);
            this.Controls.Add(this.fileNameTextBox);
            this.Controls.Add(this.MainLabel);
            this.Name = "RecorderPipeCreatorControl";
            this.Size = new System.Drawing.Size(540, 23);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
