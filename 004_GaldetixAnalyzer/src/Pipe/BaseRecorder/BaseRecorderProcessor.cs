/*
 * Records a session to a file: at start it builds a serializer from the session setting and opens
 * the file with the header bytes the serializer creator returns, then appends one serialized
 * record per data item until Stop closes the file. Because ToRemove is always true, the form drops
 * it from the processor list after every session.
 */
using System;
using System.Windows.Forms;
using Galdetix.Helpers;

namespace Galdetix.Analyzer.Pipe.BaseRecorder
{
    internal class BaseRecorderProcessor<TSetting, TData> : Processor<TSetting, TData>
    {
        private readonly ISerializerCreator<TSetting, TData> serializerCreator;
        private readonly FileRecordHelper recorder;
        private ISerializer<TData> serializer;

        private string id;
        private string path;


        /// <summary>
        /// The id shown in the list combines idHead with the trimmed path, so idHead "Rec" and path
        /// " a.dat " give "Rec - Save to: a.dat"; the untrimmed path is the one opened for writing.
        /// </summary>
        internal BaseRecorderProcessor(string path, string extension, string idHead, ISerializerCreator<TSetting, TData> serializerCreator)
        {
            this.id = string.Format("{0} - Save to: {1}", idHead, path.Trim());
            this.serializerCreator = serializerCreator;
            recorder = new FileRecordHelper(extension);

            this.path = path;
        }

        public override string ToString()
        {
            return id;
        }

        public override void Activate(IWin32Window owner)
        {
            MessageBox.Show(string.Format("Save path: {0}", path), id);
        }

        public override void StartAndInitialize(TSetting setting)
        {
            if (path == null)
            {
                throw new ArgumentNullException();
            }

            byte[] privateHeaderData;
            // The creator returns header bytes alongside the serializer; those bytes and the
            // serializer's buffer length are handed to the file when it is opened.
            serializer = serializerCreator.Create(setting, out privateHeaderData);

            recorder.OpenWrite(path, privateHeaderData, serializer.BufferLength);
        }

        public override void Stop()
        {
            recorder.Close();
            serializer = null;
        }

        /// <summary>
        /// Valid only between StartAndInitialize and Stop, because Stop sets serializer to null.
        /// </summary>
        public override void Process(TData data)
        {
            recorder.WriteNext(serializer.Serialize(data));
        }

        public override bool ToRemove
        {
            get
            {
                return true;
            }
        }

        #region Read only code

        /// <summary>
        /// The base call sits in finally so the disposed flag is set even if disposing the recorder
        /// throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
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
