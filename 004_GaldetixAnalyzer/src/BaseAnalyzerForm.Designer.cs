namespace Galdetix.Analyzer
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    public abstract class BaseAnalyzerForm : Galdetix.Controls.BaseForm
    {
        private System.ComponentModel.IContainer components;

        // init status
        protected LocalStatus status = LocalStatus.Configrating;

        public BaseAnalyzerForm()
        {
            InitializeComponent();

            string title = FormTitle;
            if (string.IsNullOrEmpty(title)) {
                System.Reflection.Assembly assembly;
                assembly = System.Reflection.Assembly.GetExecutingAssembly();
                this.Text = assembly.GetName().Name;
            }
            else {
                this.Text = title;
                this.ProductDescription = title;
            }
        }

        #region Windows Form Designer generated code

        protected enum LocalStatus
        {
            Configrating,
            Receiving,
        }

        protected void SetStatus(LocalStatus status)
        {
            switch (status) {
                case LocalStatus.Configrating:
                    this.settingPanel.Enabled = true;
                    this.runningPanel.Enabled = false;
                    this.startButton.Enabled = true;
                    this.stopButton.Enabled = false;
                    this.providerComboBox.Enabled = true;
                    this.processorCreatorComboBox.Enabled = true;
                    this.processorCreatorControlContainerPanel.Enabled = true;
                    break;
                case LocalStatus.Receiving:
                    this.settingPanel.Enabled = false;
                    this.runningPanel.Enabled = true;
                    this.startButton.Enabled = false;
                    this.stopButton.Enabled = true;
                    this.providerComboBox.Enabled = false;
                    this.processorCreatorComboBox.Enabled = false;
                    this.processorCreatorControlContainerPanel.Enabled = false;
                    break;
            }
        }

        

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(BaseAnalyzerForm));
            this.providerLabel = new Label();
            this.processorCreatorLabel = new Label();
            this.addProcessorButton = new Button();
            this.removeProcessorButton = new Button();
            this.clearProcessorButton = new Button();
            this.activateButton = new Button();
            this.processorsListBox = new ListBox();
            this.startButton = new Button();
            this.stopButton = new Button();
            this.providerControlContainerPanel = new Panel();
            this.mainPanel = new Panel();
            this.processorCreatorControlContainerPanel = new Panel();
            this.processorCreatorComboBox = new ComboBox();
            this.providerComboBox = new ComboBox();
            this.runningPanel = new Panel();
            this.settingPanel = new Panel();
            this.mainStringProvider = new Galdetix.Analyzer.StringProvider(this.components);
            this.mainPanel.SuspendLayout();
            this.runningPanel.SuspendLayout();
            this.settingPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // providerLabel
            // 
            resources.ApplyResources(this.providerLabel, "providerLabel");
            this.providerLabel.Name = "providerLabel";
            // 
            // processorCreatorLabel
            // 
            resources.ApplyResources(this.processorCreatorLabel, "processorCreatorLabel");
            this.processorCreatorLabel.Name = "processorCreatorLabel";
            // 
            // addProcessorButton
            // 
            resources.ApplyResources(this.addProcessorButton, "addProcessorButton");
            this.addProcessorButton.Name = "addProcessorButton";
            this.addProcessorButton.UseVisualStyleBackColor = true;
            // 
            // removeProcessorButton
            // 
            resources.ApplyResources(this.removeProcessorButton, "removeProcessorButton");
            this.removeProcessorButton.Name = "removeProcessorButton";
            this.removeProcessorButton.UseVisualStyleBackColor = true;
            // 
            // clearProcessorButton
            // 
            resources.ApplyResources(this.clearProcessorButton, "clearProcessorButton");
            this.clearProcessorButton.Name = "clearProcessorButton";
            this.clearProcessorButton.UseVisualStyleBackColor = true;
            // 
            // activateButton
            // 
            resources.ApplyResources(this.activateButton, "activateButton");
            this.activateButton.Name = "activateButton";
            this.activateButton.UseVisualStyleBackColor = true;
            // 
            // processorsListBox
            // 
            resources.ApplyResources(this.processorsListBox, "processorsListBox");
            this.processorsListBox.FormattingEnabled = true;
            this.processorsListBox.Name = "processorsListBox";
            this.processorsListBox.SelectedIndexChanged += this.ProcessorsListBox_SelectedIndexChanged;
            // 
            // startButton
            // 
            resources.ApplyResources(this.startButton, "startButton");
            this.startButton.Name = "startButton";
            this.startButton.UseVisualStyleBackColor = true;
            // 
            // stopButton
            // 
            resources.ApplyResources(this.stopButton, "stopButton");
            this.stopButton.Name = "stopButton";
            this.stopButton.UseVisualStyleBackColor = true;
            // 
            // providerControlContainerPanel
            // 
            resources.ApplyResources(this.providerControlContainerPanel, "providerControlContainerPanel");
            this.providerControlContainerPanel.Name = "providerControlContainerPanel";
            // 
            // mainPanel
            // 
            resources.ApplyResources(this.mainPanel, "mainPanel");
            this.mainPanel.Controls.Add(this.stopButton);
            this.mainPanel.Controls.Add(this.processorCreatorControlContainerPanel);
            this.mainPanel.Controls.Add(this.processorCreatorComboBox);
            this.mainPanel.Controls.Add(this.startButton);
            this.mainPanel.Controls.Add(this.providerComboBox);
            this.mainPanel.Controls.Add(this.runningPanel);
            this.mainPanel.Controls.Add(this.settingPanel);
            this.mainPanel.Controls.Add(this.providerLabel);
            this.mainPanel.Controls.Add(this.providerControlContainerPanel);
            this.mainPanel.Controls.Add(this.processorsListBox);
            this.mainPanel.Controls.Add(this.processorCreatorLabel);
            this.mainPanel.Name = "mainPanel";
            // 
            // processorCreatorControlContainerPanel
            // 
            resources.ApplyResources(this.processorCreatorControlContainerPanel, "processorCreatorControlContainerPanel");
            this.processorCreatorControlContainerPanel.Name = "processorCreatorControlContainerPanel";
            // 
            // processorCreatorComboBox
            // 
            resources.ApplyResources(this.processorCreatorComboBox, "processorCreatorComboBox");
            this.processorCreatorComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.processorCreatorComboBox.FormattingEnabled = true;
            this.processorCreatorComboBox.Name = "processorCreatorComboBox";
            // 
            // providerComboBox
            // 
            resources.ApplyResources(this.providerComboBox, "providerComboBox");
            this.providerComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.providerComboBox.FormattingEnabled = true;
            this.providerComboBox.Name = "providerComboBox";
            // 
            // runningPanel
            // 
            resources.ApplyResources(this.runningPanel, "runningPanel");
            this.runningPanel.Controls.Add(this.activateButton);
            this.runningPanel.Name = "runningPanel";
            // 
            // settingPanel
            // 
            resources.ApplyResources(this.settingPanel, "settingPanel");
            this.settingPanel.Controls.Add(this.addProcessorButton);
            this.settingPanel.Controls.Add(this.removeProcessorButton);
            this.settingPanel.Controls.Add(this.clearProcessorButton);
            this.settingPanel.Name = "settingPanel";
            // 
            // mainStringProvider
            // 
            resources.ApplyResources(this.mainStringProvider, "mainStringProvider");
            // 
            // BaseAnalyzerForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.mainPanel);
            this.Name = "BaseAnalyzerForm";
            this.Controls.SetChildIndex(this.mainPanel, 0);
            this.mainPanel.ResumeLayout(false);
            this.runningPanel.ResumeLayout(false);
            this.settingPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
        private Label providerLabel;
        private Label processorCreatorLabel;
        protected Button addProcessorButton;
        protected Button removeProcessorButton;
        protected Button clearProcessorButton;
        protected Button activateButton;
        protected ListBox processorsListBox;
        protected Button startButton;
        protected Button stopButton;
        protected Panel providerControlContainerPanel;
        protected StringProvider mainStringProvider;
        private Panel mainPanel;
        private Panel settingPanel;
        private Panel runningPanel;
        protected ComboBox providerComboBox;
        protected ComboBox processorCreatorComboBox;
        protected Panel processorCreatorControlContainerPanel;
        private void ProcessorsListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.activateButton.Enabled = (this.processorsListBox.SelectedIndex >= 0);
            this.removeProcessorButton.Enabled = (this.processorsListBox.SelectedIndex >= 0);
        }

        protected void ProviderSelectedIndexChanged(object sender, EventArgs e)
        {
            this.startButton.Enabled = (this.providerComboBox.SelectedIndex >= 0);
        }

        protected void ProcessorListBox_ItemChanged(object sender, EventArgs e)
        {
            this.clearProcessorButton.Enabled = (this.processorsListBox.Items.Count > 0);
        }

        protected void ProcessorCreatorSelectedIndexChanged(object sender, EventArgs e)
        {
            this.addProcessorButton.Enabled = (processorCreatorComboBox.SelectedIndex >= 0);
        }

        protected abstract string FormTitle { get; }

        protected override void OnStatusChanged(Galdetix.Controls.BaseForm.StatusChangedEventArgs e)
        {
            switch (e.Status) {
                case Galdetix.Controls.BaseForm.Status.Idle:
                    this.mainPanel.Enabled = true;
                    break;
                case Galdetix.Controls.BaseForm.Status.Busy:
                    this.mainPanel.Enabled = false;
                    break;
            }
            base.OnStatusChanged(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
