namespace Galdetix.Controls
{
	partial class ComboListControl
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
			this.itemNameLabel = new System.Windows.Forms.Label();
			this.itemListComboBox = new System.Windows.Forms.ComboBox();
			this.requestButton = new System.Windows.Forms.Button();
			this.splitContainer = new System.Windows.Forms.SplitContainer();
			this.splitContainer.Panel1.SuspendLayout();
			this.splitContainer.Panel2.SuspendLayout();
			this.splitContainer.SuspendLayout();
			this.SuspendLayout();
			// 
			// itemNameLabel
			// 
			this.itemNameLabel.AutoSize = true;
			this.itemNameLabel.Location = new System.Drawing.Point(3, 5);
			this.itemNameLabel.Name = "itemNameLabel";
			this.itemNameLabel.Size = new System.Drawing.Size(35, 12);
			this.itemNameLabel.TabIndex = 0;
			this.itemNameLabel.Text = "Item:";
			// 
			// itemListComboBox
			// 
			this.itemListComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.itemListComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.itemListComboBox.FormattingEnabled = true;
			this.itemListComboBox.Location = new System.Drawing.Point(0, 1);
			this.itemListComboBox.Name = "itemListComboBox";
			this.itemListComboBox.Size = new System.Drawing.Size(456, 20);
			this.itemListComboBox.TabIndex = 1;
			// 
			// requestButton
			// 
			this.requestButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.requestButton.Location = new System.Drawing.Point(462, 0);
			this.requestButton.Name = "requestButton";
			this.requestButton.Size = new System.Drawing.Size(75, 23);
			this.requestButton.TabIndex = 2;
			this.requestButton.Text = "Request";
			this.requestButton.UseVisualStyleBackColor = true;
			// 
			// splitContainer
			// 
			this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.splitContainer.IsSplitterFixed = true;
			this.splitContainer.Location = new System.Drawing.Point(0, 0);
			this.splitContainer.Name = "splitContainer";
			// 
			// splitContainer.Panel1
			// 
			this.splitContainer.Panel1.Controls.Add(this.itemNameLabel);
			// 
			// splitContainer.Panel2
			// 
			this.splitContainer.Panel2.Controls.Add(this.requestButton);
			this.splitContainer.Panel2.Controls.Add(this.itemListComboBox);
			this.splitContainer.Size = new System.Drawing.Size(580, 23);
			this.splitContainer.SplitterDistance = 42;
			this.splitContainer.SplitterWidth = 1;
			this.splitContainer.TabIndex = 3;
			// 
			// ComboListControl
			// 
			this.Controls.Add(this.splitContainer);
			this.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
			this.Name = "ComboListControl";
			this.Size = new System.Drawing.Size(580, 23);
			this.splitContainer.Panel1.ResumeLayout(false);
			this.splitContainer.Panel1.PerformLayout();
			this.splitContainer.Panel2.ResumeLayout(false);
			this.splitContainer.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private System.Windows.Forms.Label itemNameLabel;
		private System.Windows.Forms.ComboBox itemListComboBox;
		private System.Windows.Forms.Button requestButton;
		private System.Windows.Forms.SplitContainer splitContainer;
	}
}
