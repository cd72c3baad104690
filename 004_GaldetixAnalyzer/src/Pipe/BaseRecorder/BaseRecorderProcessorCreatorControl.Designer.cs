namespace Galdetix.Analyzer.Pipe.BaseRecorder
{
    partial class BaseRecorderProcessorCreatorControl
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.baseRecorderBrowseControl = new Galdetix.Analyzer.Pipe.BaseRecorder.BaseRecorderBrowseControl();
            this.SuspendLayout();
            // 
            // baseRecorderBrowseControl
            // 
            this.baseRecorderBrowseControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.baseRecorderBrowseControl.DefaultExt = null;
            this.baseRecorderBrowseControl.IsRead = false;
            this.baseRecorderBrowseControl.Location = new System.Drawing.Point(0, 0);
            this.baseRecorderBrowseControl.Name = "baseRecorderBrowseControl";
            this.baseRecorderBrowseControl.Size = new System.Drawing.Size(150, 23);
            this.baseRecorderBrowseControl.TabIndex = 0;
            // 
            // BaseRecorderProcessorCreatorControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.baseRecorderBrowseControl);
            this.Name = "BaseRecorderProcessorCreatorControl";
            this.ResumeLayout(false);

        }

        #endregion

        private BaseRecorderBrowseControl baseRecorderBrowseControl;
    }
}
