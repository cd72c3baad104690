/*
 * Builds recording processors that write to a file the user picks in a browse control. The
 * constructor creates the control in save mode with the subclass's default extension. Create
 * checks the chosen name, asks before overwriting an existing file, and passes the name,
 * extension, id and serializer factory to the new processor. Dispose releases the control.
 */
namespace Galdetix.Analyzer.Pipe.BaseRecorder
{
	using System;
	using System.IO;
	using Galdetix.Helpers;
	using System.Windows.Forms;

	public abstract class BaseRecorderProcessorCreator<TSetting, TData> : ProcessorCreator<TSetting, TData>
	{
		#region Constructors
		public BaseRecorderProcessorCreator()
		{
			this.control
				= new BaseRecorderBrowseControl();
			this.control.IsRead
				= false;
			// DefaultExtension is read during base construction, so an override must return its
			// value without relying on state the derived constructor sets.
			this.control.DefaultExt
				= this.DefaultExtension;
		}

		#endregion

		#region Properties

		private readonly BaseRecorderBrowseControl control;

		public override Control Control
		{
			get
			{
				return this.control;
			}
		}

		protected abstract ISerializerCreator<TSetting, TData> SerializerCreator
		{
			get;
		}

		protected abstract String DefaultExtension
		{
			get;
		}

		protected abstract string ProcessorId
		{
			get;
		}

		public abstract override String ToString();
		#endregion

		#region Functions

		#region IProcessorCreator implementation
		public override IProcessor<TSetting, TData> Create()
		{
			// A name that is empty or only whitespace is rejected with an exception rather than a
			// null result.
			if(string.IsNullOrEmpty(this.control.FileName.Trim()))
			{
				throw new NullReferenceException("Null path.");
			}

			if(File.Exists(this.control.FileName))
			{
				// The dialog defaults to No. Answering No returns null, so callers must treat null
				// as a cancelled creation.
				if(MessageBox.Show(string.Format("File {0} already exists. Override?", this.control.FileName), "Override", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) == DialogResult.No)
				{
					return null;
				}
			}

			return new BaseRecorderProcessor<TSetting, TData>(this.control.FileName, this.DefaultExtension, this.ProcessorId, this.SerializerCreator);
		}
		#endregion

		#region Dispose pattern implementation
		protected override void Dispose(bool disposing)
		{
			try
			{
				if(disposing)
				{
					this.control.Dispose();
				}
			}
			finally
			{
				// This runs in finally, so the object is marked disposed even if disposing the
				// control throws.
				base.Dispose(disposing);
			}

		}
		#endregion
		#endregion
	}
}
