using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Galdetix.Controls {
	[DefaultEvent("CheckedChanged")]
	public partial class AutoSaveControl : UserControl {

		public AutoSaveControl() {
			this.InitializeComponent();
		}

		public string Path {
			get {
				if (this.MainCheckBox.Checked == true && !string.IsNullOrEmpty(this.PathTextBox.Text))
					return this.PathTextBox.Text;
				return null;
			}
		}

		[DefaultValue(false)]
		public bool Checked {
			get { return this.MainCheckBox.Checked; }
			set { this.MainCheckBox.Checked = value; }
		}

		protected override void OnLoad(EventArgs e) {
			string path = Properties.Settings.Default.AutoSavePath;
			this.MainCheckBox.Checked = Properties.Settings.Default.IsAutoSave;
			if (string.IsNullOrEmpty(path.Trim())) {
				if (this.ParentForm != null)
					this.PathTextBox.Text = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), this.ParentForm.Text);
				else
					this.PathTextBox.Text = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
			} else {
				this.PathTextBox.Text = path;
			}
			base.OnLoad(e);
		}

		private void MainCheckBox_CheckedChanged(object sender, EventArgs e) {
			this.BrowseButton.Enabled = this.MainCheckBox.Checked;
			this.PathTextBox.Enabled = this.MainCheckBox.Checked;
			Properties.Settings.Default.IsAutoSave = this.MainCheckBox.Checked;
			Properties.Settings.Default.Save();
		}

		private void BrowseButton_Click(object sender, EventArgs e) {
			if (this.MainFolderBrowserDialog.ShowDialog() == DialogResult.OK) {
				this.PathTextBox.Text = this.MainFolderBrowserDialog.SelectedPath;
				Properties.Settings.Default.AutoSavePath = this.PathTextBox.Text;
				Properties.Settings.Default.Save();
			}
		}

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.CheckBox MainCheckBox;
		private System.Windows.Forms.TextBox PathTextBox;
		private System.Windows.Forms.Button BrowseButton;
		private System.Windows.Forms.FolderBrowserDialog MainFolderBrowserDialog;

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutoSaveControl));
			this.MainCheckBox = new System.Windows.Forms.CheckBox();
			this.PathTextBox = new System.Windows.Forms.TextBox();
			this.BrowseButton = new System.Windows.Forms.Button();
			this.MainFolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.SuspendLayout();
			// 
			// MainCheckBox
			// 
			resources.ApplyResources(this.MainCheckBox, "MainCheckBox");
			this.MainCheckBox.Name = "MainCheckBox";
			this.MainCheckBox.UseVisualStyleBackColor = true;
			this.MainCheckBox.CheckedChanged += new System.EventHandler(this.MainCheckBox_CheckedChanged);
			// 
			// PathTextBox
			// 
			resources.ApplyResources(this.PathTextBox, "PathTextBox");
			this.PathTextBox.Name = "PathTextBox";
			this.PathTextBox.ReadOnly = true;
			// 
			// BrowseButton
			// 
			resources.ApplyResources(this.BrowseButton, "BrowseButton");
			this.BrowseButton.Name = "BrowseButton";
			this.BrowseButton.UseVisualStyleBackColor = true;
			this.BrowseButton.Click += new System.EventHandler(this.BrowseButton_Click);
			// 
			// AutoSaveControl
			// 
			this.Controls.Add(this.BrowseButton);
			this.Controls.Add(this.PathTextBox);
			this.Controls.Add(this.MainCheckBox);
			resources.ApplyResources(this, "$this");
			this.Name = "AutoSaveControl";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
