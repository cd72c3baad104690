/*
 * Runs a generic analyzer window that loads provider and processor-creator plugins from the
 * executable's folder, lets the user pick one provider and build a list of processors, then passes
 * every data item the provider raises through all processors in list order. Start asks the
 * provider for a parameter, resolves its setting as background work, starts each processor with
 * that setting and only then starts the provider. Stop reverses this and drops processors that ask
 * to be removed. The processors list and the processor list box are kept in the same order,
 * because removal and activation both index by the list box selection. Both combo box choices are
 * saved on close and restored on the next load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Galdetix.Controls;
using Galdetix.Helpers;

namespace Galdetix.Analyzer
{
	/// <summary>
	/// Abstract base that binds the form to one setting type and one data type; plugins are
	/// searched for by the provider and processor-creator interfaces with exactly these two type
	/// arguments.
	/// </summary>
	public abstract class AnalyzerForm<TSetting, TData> : BaseAnalyzerForm
	{
		/// <summary>
		/// One adapter shared by every provider and processor creator, so their background requests
		/// go through this form's RunOnBackgroundThread.
		/// </summary>
		private readonly BackgroundWorker backgroundWorker;
        /// <summary>
        /// The provider selected in the combo box; replaced on every selection change and used by
        /// Start and Stop.
        /// </summary>
        private IProvider<TSetting, TData> provider;
        /// <summary>
        /// Processors in pipeline order, kept index for index with processorsListBox.Items; created
        /// in LoadPlugin, so it is null until plugin loading reaches that step.
        /// </summary>
        private List<IProcessor<TSetting, TData>> processors;

        public AnalyzerForm()
		{
			InitializeEvents();

            backgroundWorker = new BackgroundWorker(this);
        }

        private void InitializeEvents()
        {
            Shown += new EventHandler(MainForm_Shown);
            FormClosed += new FormClosedEventHandler(MainForm_FormClosed);

            providerComboBox.SelectedIndexChanged += new EventHandler(providerComboBox_SelectedIndexChanged);
            processorCreatorComboBox.SelectedIndexChanged += new EventHandler(processorCreatorComboBox_SelectedIndexChanged);

            addProcessorButton.Click += new EventHandler(AddProcessorButton_Click);
            removeProcessorButton.Click += new EventHandler(RemoveProcessorButton_Click);
            clearProcessorButton.Click += new EventHandler(ClearProcessorButton_Click);
            activateButton.Click += new EventHandler(ActivateButton_Click);

            startButton.Click += new EventHandler(StartButton_Click);
            stopButton.Click += new EventHandler(StopButton_Click);
        }

        /// <summary>
        /// Feeds one data item to every processor in list order; an exception from one processor is
        /// shown as a message, and the remaining processors still get the item.
        /// </summary>
        private void OnReceived(TData data)
        {
            foreach (var processor in processors)
            {
                try
                {
                    processor.Process(data);
                }
                catch (Exception ex)
                {
                    ShowMessage(ex.Message);
                }
            }
        }

        private void OnMessaged(ProviderMessage message)
        {
            ShowMessage(message.Message);
        }

        private void OnMessaged(ProcessorMessage message)
        {
            ShowMessage(message.Message);
        }

        /// <summary>
        /// Plugin loading is handed to a background run so the window can appear before the folder
        /// scan finishes; the status is set to configuring right away.
        /// </summary>
        private void MainForm_Shown(object sender, EventArgs e)
        {
            RunOnBackgroundThread(new MethodInvoker(LoadPlugin));
            SetStatus(LocalStatus.Configrating);
        }

        /// <summary>
        /// Scans the executable's folder twice, first for providers and then for processor
        /// creators, reporting each scan as one half of the progress bar, then switches to the UI
        /// thread to create one instance per found type and fill both combo boxes.
        /// </summary>
        private void LoadPlugin()
        {
            var curProgress = 0;

            ShowMessage(mainStringProvider.LoadingPlugins);

            // The callback maps a scan's progress p into its half: with curProgress 0 and p 40 it
            // reports (0*100 + 40*50)/100 = 20, and during the second scan, with curProgress 50,
            // the same p gives 70.
            var providers = PlugInHelper.GetAllTypes<IProvider<TSetting, TData>>(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), p => { SetProgress((curProgress * 100 + p * 50) / 100); });
            curProgress += 50;
            SetProgress(curProgress);

            var processorCreators = PlugInHelper.GetAllTypes<IProcessorCreator<TSetting, TData>>(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), p => { SetProgress((curProgress * 100 + p * 50) / 100); });
            curProgress += 50;
            SetProgress(curProgress);

            // Created before the combo boxes are filled, because selecting a saved index raises
            // selection events, and later handlers use this list.
            processors = new List<IProcessor<TSetting, TData>>();
            // Creating instances and adding combo items is UI work, so it runs through Invoke on
            // the form's thread.
            Invoke(new MethodInvoker(delegate
                {
                    foreach (var creator in providers)
                    {
                        var instance = creator.Create();
                        if (instance.Navigator != null)
                        {
                            instance.Navigator.Dock = DockStyle.Fill;
                        }
                        // Providers get the shared adapter so that their protected Invoke helpers
                        // route through the form instead of running inline.
                        instance.SetBackgroundWorker(backgroundWorker);

                        providerComboBox.Items.Add(instance);
                    }

                    // Setting SelectedIndex raises providerComboBox_SelectedIndexChanged, which
                    // mounts the provider's navigator; a saved index outside the item range makes
                    // the setter throw, and the catch leaves the box with no selection.
                    try
                    {
                        providerComboBox.SelectedIndex = Properties.Settings.Default.ProviderIndex;
                    }
                    catch
                    {
                        providerComboBox.SelectedIndex = -1;
                    }

                    // Processor creators get the same docking, adapter and saved-index restore as
                    // providers.
                    foreach (var creator in processorCreators)
                    {
                        var instance = creator.Create();
                        if (instance.Control != null)
                        {
                            instance.Control.Dock = DockStyle.Fill;
                        }
                        instance.SetBackgroundWorker(backgroundWorker);

                        processorCreatorComboBox.Items.Add(instance);
                    }

                    try
                    {
                        processorCreatorComboBox.SelectedIndex = Properties.Settings.Default.ProcessorIndex;
                    }
                    catch
                    {
                        processorCreatorComboBox.SelectedIndex = -1;
                    }
                }));

            ShowMessage(mainStringProvider.Ready);
        }

		/// <summary>
		/// Disposes every provider and creator instance listed in the combo boxes, then the
		/// selected provider and all live processors, and finally stores both combo selections for
		/// the next start.
		/// </summary>
		private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
		{
            foreach (var o in providerComboBox.Items)
            {
                var itemProvider = o as IProvider<TSetting, TData>;
                if (itemProvider != null)
                {
                    itemProvider.Dispose();
                }
            }

            foreach (var o in processorCreatorComboBox.Items)
            {
                var processorCreator = o as IProcessorCreator<TSetting, TData>;
                if (processorCreator != null)
                {
                    processorCreator.Dispose();
                }
            }

            // The selected provider is also one of the combo items; for providers derived from
            // Provider, the isDisposed flag makes this second Dispose return without doing
            // anything.
            if (provider != null)
            {
                provider.Dispose();
            }
            if (processors != null)
            {
                foreach (var processor in processors)
                {
                    if (processor != null)
                    {
                        processor.Dispose();
                    }
                }
            }
            
            // The indexes are read after disposal; the combo boxes still hold their items at this
            // point.
            Properties.Settings.Default.ProviderIndex = providerComboBox.SelectedIndex;
            Properties.Settings.Default.ProcessorIndex = processorCreatorComboBox.SelectedIndex;
            Properties.Settings.Default.Save();
		}

        /// <summary>
        /// Swaps the provider navigator shown in the container panel and records the new selection;
        /// a null selection (index -1) leaves the panel empty and provider null.
        /// </summary>
        private void providerComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            var newProvider = providerComboBox.SelectedItem as IProvider<TSetting, TData>;

            providerControlContainerPanel.Controls.Clear();
            if (newProvider != null)
            {
                providerControlContainerPanel.Controls.Add(newProvider.Navigator);
            }

            provider = newProvider;

            // Called after provider is assigned, so the hook sees the new selection.
            ProviderSelectedIndexChanged(sender, e);
        }

        private void processorCreatorComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            processorCreatorControlContainerPanel.Controls.Clear();

            var processorCreator = processorCreatorComboBox.SelectedItem as IProcessorCreator<TSetting, TData>;
            if (processorCreator != null)
            {
                processorCreatorControlContainerPanel.Controls.Add(processorCreator.Control);
            }

            ProcessorCreatorSelectedIndexChanged(sender, e);
        }

        /// <summary>
        /// Creates a processor from the selected creator, subscribes to its messages and appends it
        /// to both the list and the list box at the same position; a creator returning null adds
        /// nothing, and any exception is shown as an error.
        /// </summary>
        private void AddProcessorButton_Click(object sender, EventArgs e)
        {
            try
            {
                var creatorIndex = processorCreatorComboBox.SelectedIndex;
                if (creatorIndex >= 0)
                {
                    var processor = (processorCreatorComboBox.SelectedItem as
                        IProcessorCreator<TSetting, TData>).Create();

                    if (processor != null)
                    {
                        processor.Message += new Action<ProcessorMessage>(OnMessaged);

                        processors.Add(processor);
                        processorsListBox.Items.Add(processor);

                        ProcessorListBox_ItemChanged(sender, e);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError(ex.Message, true);
            }
        }

        /// <summary>
        /// Disposes the processor at the list box selection and removes it from both collections at
        /// the same index, then selects the item now at that position, or the previous one if the
        /// last item was removed: removing index 2 of 3 leaves 2 items and selects index 1, while
        /// removing the only item selects -1.
        /// </summary>
        private void RemoveProcessorButton_Click(object sender, EventArgs e)
        {
            try
            {
                var processorIndex = processorsListBox.SelectedIndex;
                if (processorIndex >= 0)
                {
                    processors[processorIndex].Dispose();

                    processors.RemoveAt(processorIndex);
                    processorsListBox.Items.RemoveAt(processorIndex);

                    ProcessorListBox_ItemChanged(sender, e);

                    // A failure while reselecting is swallowed, so a removal that already
                    // succeeded is not reported as an error.
                    try
                    {
                        if (processorIndex < processorsListBox.Items.Count)
                        {
                            processorsListBox.SelectedIndex = processorIndex;
                        }
                        else
                        {
                            processorsListBox.SelectedIndex = processorIndex - 1;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError(ex.Message, true);
            }
        }

        /// <summary>
        /// Disposes every processor before emptying both collections.
        /// </summary>
        private void ClearProcessorButton_Click(object sender, EventArgs e)
        {
            try
            {
                foreach (var processor in processors)
                {
                    processor.Dispose();
                }
                processors.Clear();
                processorsListBox.Items.Clear();

                ProcessorListBox_ItemChanged(sender, e);
            }
            catch (Exception ex)
            {
                ShowError(ex.Message, true);
            }
        }

        /// <summary>
        /// Passes this form as owner so the processor can show its own window, as
        /// BaseRecorderProcessor does with a message box.
        /// </summary>
        private void ActivateButton_Click(object sender, EventArgs e)
        {
            try
            {
                var processorIndex = processorsListBox.SelectedIndex;
                if (processorIndex >= 0)
                {
                    processors[processorIndex].Activate(this);
                }
            }
            catch (Exception ex)
            {
                ShowError(ex.Message, true);
            }
        }

        /// <summary>
        /// Runs a receive session: Prepare on the UI thread, GetSetting as background work, then
        /// processor start and provider start in the completion callback.
        /// </summary>
        private void StartButton_Click(object sender, EventArgs e)
        {
            var param = provider.Prepare();

            // The work delegate packs the setting, the provider's private object and the original
            // parameter into one array; a null result tells the callback that GetSetting failed.
            if (RunOnBackgroundThread<object[], object>(delegate(object _param)
                {
                    try
                    {
                        // Handlers are attached before GetSetting so they are in place when Start
                        // runs; the failure branch of the callback detaches them again.
                        provider.Receive += OnReceived;
                        provider.Message += OnMessaged;

                        object providerPrivateStuff;
                        var setting = provider.GetSetting(_param, out providerPrivateStuff);

                        return new[] { setting, providerPrivateStuff, _param };
                    }
                    catch (Exception exception)
                    {
                        ShowError(exception.Message, true);
                        return null;
                    }
                },
                param,
                delegate(object[] _param)
                {
                    if (_param != null)
                    {
                        var setting = (TSetting)_param[0];
                        var providerPrivateStuff = _param[1];
                        var providerParam = _param[2];

                        // Every processor is started with the setting before provider.Start,
                        // because a provider may send data from inside Start, as
                        // BaseRecorderProvider does with its first frame; a processor that throws
                        // here is reported and stays in the list.
                        foreach (var processor in processors)
                        {
                            try
                            {
                                processor.StartAndInitialize(setting);
                            }
                            catch (Exception ex)
                            {
                                ShowMessage(ex.Message);
                            }
                        }

                        provider.Start(providerParam, providerPrivateStuff);
                    }
                    else
                    {
                        // GetSetting failed: return to configuring and undo the subscriptions made
                        // in the work delegate.
                        SetStatus(LocalStatus.Configrating);
                        provider.Receive -= OnReceived;
                        provider.Message -= OnMessaged;
                    }
                }))
            {
                // The start message and receiving status depend only on the value
                // RunOnBackgroundThread returns.
                ShowMessage(mainStringProvider.Start);
                SetStatus(LocalStatus.Receiving);
            }
        }

        /// <summary>
        /// Stops and unhooks the provider first so no new data reaches processors while they stop;
        /// an exception from one processor is reported without skipping the rest.
        /// </summary>
        private void StopButton_Click(object sender, EventArgs e)
        {
            if (provider != null)
            {
                try
                {
                    provider.Stop();
                    provider.Receive -= OnReceived;
                    provider.Message -= OnMessaged;
                }
                catch (Exception ex)
                {
                    ShowMessage(ex.Message);
                }
            }

            // Processors whose ToRemove is true after Stop are collected first and removed
            // afterwards, because the foreach over processors does not allow changing the list
            // during iteration; removing by reference keeps list and list box aligned.
            // BaseRecorderProcessor always reports ToRemove, so each recorder lasts one session.
            var processorsToRemove = new List<IProcessor<TSetting, TData>>();
            foreach (var processor in processors)
            {
                try
                {
                    processor.Stop();
                    if (processor.ToRemove)
                    {
                        processorsToRemove.Add(processor);
                    }
                }
                catch (Exception ex)
                {
                    ShowMessage(ex.Message);
                }
            }
            if (processorsToRemove.Count != 0)
            {
                foreach (var processor in processorsToRemove)
                {
                    processors.Remove(processor);
                    processorsListBox.Items.Remove(processor);
                }
                ProcessorListBox_ItemChanged(sender, e);
            }

            ShowMessage(mainStringProvider.Stop);
            SetStatus(LocalStatus.Configrating);
        }

        #region Read only code

        /// <summary>
        /// Adapter that turns each IBackgroundWorker overload into the form's single
        /// RunOnBackgroundThread shape: a function of one argument, that argument, and a callback
        /// for the result.
        /// </summary>
        private class BackgroundWorker : IBackgroundWorker
        {
            private readonly AnalyzerForm<TSetting, TData> parent;

            public BackgroundWorker(AnalyzerForm<TSetting, TData> parent)
            {
                this.parent = parent;
            }

            #region IBackgroundWorker Members

            public void Invoke<T, S>(Galdetix.Analyzer.Function<T, S> func, S param, Action<T> callback)
            {
                parent.RunOnBackgroundThread(func != null ?
                    new Galdetix.Controls.BaseForm.Function<T, S>(delegate(S p)
                    { return func(p); }) : null, param, callback);
            }

            /// <summary>
            /// A parameterless function is wrapped to ignore its object argument, and null is
            /// passed as that argument.
            /// </summary>
            public void Invoke<T>(Galdetix.Analyzer.Function<T> func, Action<T> callback)
            {
                parent.RunOnBackgroundThread(func != null ?
                    new Galdetix.Controls.BaseForm.Function<T, object>(delegate(object p)
                    { return func(); }) : null, null, callback);
            }
            
            /// <summary>
            /// Work without a result returns null, and a parameterless callback is wrapped to
            /// ignore that null; a null func or callback is passed on as null rather than wrapped.
            /// </summary>
            public void Invoke<S>(Action<S> func, S param, MethodInvoker callback)
            {
                parent.RunOnBackgroundThread(func != null ?
                    new Galdetix.Controls.BaseForm.Function<object, S>(delegate(S p)
                    { func(p); return null; }) : null, param,
                    callback != null ? new Action<object>(delegate(object p)
                    { callback(); }) : null);
            }

            public void Invoke(MethodInvoker func, MethodInvoker callback)
            {
                parent.RunOnBackgroundThread(func != null ?
                    new Galdetix.Controls.BaseForm.Function<object, object>(delegate(object p)
                    { func(); return null; }) : null, null,
                    callback != null ? new Action<object>(delegate(object p)
                    { callback(); }) : null);
            }

            #endregion
        }

        #endregion
    }
}
