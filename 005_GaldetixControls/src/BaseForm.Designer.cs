namespace Galdetix.Controls
{
	partial class BaseForm
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.statusStripMain = new System.Windows.Forms.StatusStrip();
			this.toolStripStatusLabelMain = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripProgressBarMain = new System.Windows.Forms.ToolStripProgressBar();
			this.panelTitle = new System.Windows.Forms.Panel();
			this.labelCompany = new System.Windows.Forms.Label();
			this.productLabel = new System.Windows.Forms.Label();
			this.panelTag = new System.Windows.Forms.Panel();
			this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
			this.statusStripMain.SuspendLayout();
			this.panelTitle.SuspendLayout();
			this.SuspendLayout();
			// 
			// statusStripMain
			// 
			this.statusStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.toolStripStatusLabelMain,
			this.toolStripProgressBarMain});
			this.statusStripMain.Location = new System.Drawing.Point(0, 307);
			this.statusStripMain.Name = "statusStripMain";
			this.statusStripMain.Size = new System.Drawing.Size(487, 22);
			this.statusStripMain.SizingGrip = false;
			this.statusStripMain.TabIndex = 1;
			this.statusStripMain.Text = "statusStrip1";
			// 
			// toolStripStatusLabelMain
			// 
			this.toolStripStatusLabelMain.Font = new System.Drawing.Font("Microsoft YaHei UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.toolStripStatusLabelMain.Name = "toolStripStatusLabelMain";
			this.toolStripStatusLabelMain.Size = new System.Drawing.Size(472, 17);
			this.toolStripStatusLabelMain.Spring = true;
			this.toolStripStatusLabelMain.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// toolStripProgressBarMain
			// 
			this.toolStripProgressBarMain.Name = "toolStripProgressBarMain";
			this.toolStripProgressBarMain.Size = new System.Drawing.Size(100, 16);
			this.toolStripProgressBarMain.Visible = false;
			// 
			// panelTitle
			// 
			this.panelTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.panelTitle.Controls.Add(this.labelCompany);
			this.panelTitle.Controls.Add(this.productLabel);
			this.panelTitle.Controls.Add(this.panelTag);
			this.panelTitle.Location = new System.Drawing.Point(0, 0);
			this.panelTitle.Margin = new System.Windows.Forms.Padding(0);
			this.panelTitle.Name = "panelTitle";
			this.panelTitle.Size = new System.Drawing.Size(487, 61);
			this.panelTitle.TabIndex = 0;
			// 
			// labelCompany
			// 
			this.labelCompany.AutoSize = true;
			this.labelCompany.Font = new System.Drawing.Font("Segoe UI Symbol", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.labelCompany.Location = new System.Drawing.Point(12, 1);
			this.labelCompany.Name = "labelCompany";
			this.labelCompany.Size = new System.Drawing.Size(131, 32);
			this.labelCompany.TabIndex = 1;
			this.labelCompany.Text = "[Company]";
			// 
			// productLabel
			// 
			this.productLabel.AutoSize = true;
			this.productLabel.Font = new System.Drawing.Font("Segoe UI Symbol", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.productLabel.Location = new System.Drawing.Point(13, 37);
			this.productLabel.Name = "productLabel";
			this.productLabel.Size = new System.Drawing.Size(84, 25);
			this.productLabel.TabIndex = 2;
			this.productLabel.Text = "[Product]";
			// 
			// panelTag
			// 
			this.panelTag.BackColor = System.Drawing.Color.DarkGreen;
			this.panelTag.Location = new System.Drawing.Point(0, 8);
			this.panelTag.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.panelTag.Name = "panelTag";
			this.panelTag.Size = new System.Drawing.Size(6, 54);
			this.panelTag.TabIndex = 0;
			// 
			// backgroundWorker
			// 
			this.backgroundWorker.WorkerReportsProgress = true;
			this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
			this.backgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker_ProgressChanged);
			this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted);
			// 
			// BaseForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(487, 329);
			this.Controls.Add(this.panelTitle);
			this.Controls.Add(this.statusStripMain);
			this.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "BaseForm";
			this.Text = "BaseForm";
			this.statusStripMain.ResumeLayout(false);
			this.statusStripMain.PerformLayout();
			this.panelTitle.ResumeLayout(false);
			this.panelTitle.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.StatusStrip statusStripMain;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelMain;
		private System.Windows.Forms.ToolStripProgressBar toolStripProgressBarMain;
		private System.Windows.Forms.Panel panelTitle;
		private System.Windows.Forms.Label labelCompany;
		private System.Windows.Forms.Label productLabel;
		private System.Windows.Forms.Panel panelTag;
		private System.ComponentModel.BackgroundWorker backgroundWorker;
	}
}
