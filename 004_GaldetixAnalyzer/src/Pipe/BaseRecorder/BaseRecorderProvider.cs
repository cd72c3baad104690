/*
 * Replays a record file as a provider. GetSetting reads the file header, lets the derived class
 * turn it into a setting and a deserializer, and closes the file again; Start reopens it, sends
 * the frame at the running control's current index, then sends a frame each time that index
 * changes. Each frame goes to the optional demonstration before the Receive event. Stop detaches
 * the frame handler before tearing down the running control, demonstration and file.
 */
using System;
using System.Windows.Forms;
using Galdetix.Controls;
using Galdetix.Helpers;

namespace Galdetix.Analyzer.Pipe.BaseRecorder
{
    public abstract class BaseRecorderProvider<TSetting, TData> : Provider<TSetting, TData>
    {
        private readonly BaseRecorderProviderControl control;
        private readonly EventHandler frameIndexChanged;
        private readonly FileRecordHelper recorder;
        private BaseRecorderProviderRunningControl runningControl;
        private IDataDemonstration<TSetting, TData> demonstration;
        private IDeserializer<TData> deserializer;
        

        public abstract override string ToString();

        protected abstract IDeserializer<TData> CreateDeserializer(byte[] serializedSetting, out TSetting setting);


        protected abstract string DefaultExtension { get; }

        protected abstract IDataDemonstration<TSetting, TData> CreateDemonstration();


        /// <summary>
        /// DefaultExtension is read here, during base construction and before any derived
        /// constructor body runs, so an override must not rely on fields a derived constructor
        /// sets.
        /// </summary>
        public BaseRecorderProvider()
        {
            control = new BaseRecorderProviderControl();
            frameIndexChanged = new EventHandler(FrameIndexChanged);
            recorder = new FileRecordHelper(DefaultExtension);

            control.Dock = DockStyle.Fill;
            control.IsRead = true;
            control.DefaultExt = DefaultExtension;
        }


        public override Control Navigator
        {
            get { return control; }
        }

        /// <summary>
        /// The chosen file name becomes the param later passed to GetSetting and Start.
        /// </summary>
        public override object Prepare()
        {
            return control.FileName;
        }

        public override TSetting GetSetting(object param, out object privateObject)
        {
            var fileName = (string)param;

            TSetting setting;
            byte[] serializedSetting;

            // The file is opened only to read its header and is closed at once; Start opens it
            // again.
            recorder.OpenRead(fileName, out serializedSetting);
            recorder.Close();

            var deserializer = CreateDeserializer(serializedSetting, out setting);

            // Packs the deserializer and the setting in this order; Start unpacks them by the same
            // indexes.
            privateObject = new object[] { deserializer, setting };

            return setting;
        }

        public override void Start(object param, object privateObject)
        {
            var fileName = (string)param;
            var deserializer = (IDeserializer<TData>)((object[])privateObject)[0];
            var setting = (TSetting)((object[])privateObject)[1];

            byte[] serializedSetting;
            // The header comes back again on reopen but is ignored, because the setting from
            // GetSetting is reused.
            recorder.OpenRead(fileName, out serializedSetting);
            this.deserializer = deserializer;

            demonstration = CreateDemonstration();
            if (demonstration != null)
            {
                demonstration.Initialize(setting);
            }
            // The running control is built with the demonstration, which may be null, and the
            // file's frame count.
            runningControl = new BaseRecorderProviderRunningControl(demonstration, (int)recorder.FrameCount)
                { Dock = DockStyle.Fill };

            control.SetRunning(runningControl);

            // A negative index sends nothing now; the change handler is attached only after this
            // first send, so the starting frame goes out once.
            var frameIndex = runningControl.FrameIndex;
            if (frameIndex >= 0)
            {
                byte[] serializedData;
                recorder.Read(frameIndex, out serializedData);
                Send(deserializer.Deserialize(serializedData));
            }

            runningControl.FrameIndexChanged += frameIndexChanged;

            base.Start(param, privateObject);
        }

        /// <summary>
        /// The frame handler is removed first so no frame is read from a control or file being torn
        /// down.
        /// </summary>
        public override void Stop()
        {
            control.SetIdle();
            if (runningControl != null)
            {
                runningControl.FrameIndexChanged -= frameIndexChanged;
            }

            base.Stop();

            if (runningControl != null)
            {
                runningControl.Dispose();
                runningControl = null;
            }
            if (deserializer != null)
            {
                deserializer = null;
            }
            if (demonstration != null)
            {
                demonstration.Dispose();
                demonstration = null;
            }

            recorder.Close();
        }

        /// <summary>
        /// Needs a prior Start, because runningControl is only created there.
        /// </summary>
        public override void Pause()
        {
            runningControl.Pause();

            base.Pause();
        }

        /// <summary>
        /// Shows the frame in the demonstration, if one exists, before raising Receive for the
        /// processors.
        /// </summary>
        private void Send(TData data)
        {
            if (demonstration != null)
            {
                demonstration.SetData(data);
            }

            OnReceived(data);
        }

        /// <summary>
        /// Errors from reading or decoding a frame become provider messages instead of escaping
        /// into the running control's event.
        /// </summary>
        private void FrameIndexChanged(object sender, EventArgs e)
        {
            try
            {
                byte[] serializedData;
                recorder.Read(runningControl.FrameIndex, out serializedData);

                Send(deserializer.Deserialize(serializedData));
            }
            catch (Exception ex)
            {
                OnMessaged(new ProviderMessage { Message = ex.Message});
            }
        }


        #region Read only code

        /// <summary>
        /// Disposes the navigator control, any running control left from an unfinished session, and
        /// the file helper, with the base call in finally so the flag is always set.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (control != null)
                    {
                        control.Dispose();
                    }
                    if (runningControl != null)
                    {
                        runningControl.Dispose();
                        runningControl = null;
                    }
                    recorder.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
