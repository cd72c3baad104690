/*
 * Base window with a title banner, a status line showing timestamped messages, and a progress bar,
 * plus two ways to run work off the UI thread. SetStatus switches between Idle and Busy. The
 * BackgroundWorker path and the older Thread path both set Busy when they start and Idle when they
 * finish, and derived forms can react through OnStatusChanged. Work for the worker travels into
 * DoWork as an object array of task, parameter and callback, and comes back to RunWorkerCompleted
 * on the UI thread as callback and output. The message and error helpers move themselves onto the
 * UI thread when called from another thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel.Design;

namespace Galdetix.Controls
{
	public partial class BaseForm : Form
	{
		private const string DefaultDateTimeFormat = "HH:mm:ss";
		/// <summary>
		/// Caption without the version suffix; the Text getter returns this, while the window title
		/// gets the version appended.
		/// </summary>
		private string _text;
		private Thread thread;
		/// <summary>
		/// Guards isThreadRunning so that starting the thread and raising the flag happen as one
		/// step, as seen by the thread itself and by abortBackgroundThread.
		/// </summary>
		private object threadLock;
		/// <summary>
		/// True from just after the legacy thread starts until its delegate returns normally;
		/// abortBackgroundThread aborts only while it is true.
		/// </summary>
		private bool isThreadRunning;

		public BaseForm() {
			InitializeComponent();
			// Matches the DefaultValue attribute on DateTimeFormat, so the designer treats this
			// value as the default.
			this.DateTimeFormat = DefaultDateTimeFormat;
			// 多线程变量初始化
			this.isThreadRunning = false;
			this.threadLock = new object();
		}

		#region 自定义属性与事件
		public override string Text {
			get
			{
				return this._text;
			}
			set{
				// Stores the bare caption; e.g. setting "Editor" shows "Editor - " followed by
				// Application.ProductVersion in the title bar, yet Text still reads "Editor".
				this._text = value;
				base.Text = string.Format("{0} - {1}", this._text, Application.ProductVersion);
			}
		}
		[Localizable(true)]
		public string Company
		{
			get {
				return this.labelCompany.Text; 
			}
			set { 
				this.labelCompany.Text = value; 
				// 取Company的HashCode对360取模，作为标记颜色的色相
				this.panelTag.BackColor = Get((uint)this.labelCompany.Text.GetHashCode() % 360, 1F, 0.45F);
			}
		}
		[Localizable(true)]
		public string ProductDescription
		{
			get { return this.productLabel.Text; }
			set { this.productLabel.Text = value; }
		}
		[DefaultValue(DefaultDateTimeFormat), Browsable(true)]
		public string DateTimeFormat { get; set; }
		/// <summary>
		/// 设置窗体运行状态
		/// </summary>
		protected void SetStatus(Status status)
		{
			// Idle hides the bar and rewinds it to 0. Busy only shows it and keeps the old value.
			// Both cases then call the OnStatusChanged hook.
			switch (status)
			{
				case Status.Idle:
					this.toolStripProgressBarMain.Visible = false;
					this.toolStripProgressBarMain.Value = 0;
					break;
				case Status.Busy:
					this.toolStripProgressBarMain.Visible = true;
					break;
			}
			this.OnStatusChanged(new StatusChangedEventArgs(status));
		}
		/// <summary>
		/// 显示状态变更事件
		/// </summary>
		protected virtual void OnStatusChanged(StatusChangedEventArgs e) { }
		/// <summary>
		/// 窗体运行状态
		/// </summary>
		protected enum Status
		{
			/// <summary>
			/// 空闲
			/// </summary>
			Idle = 0x00,
			/// <summary>
			/// 忙碌
			/// </summary>
			Busy = 0x01
		}
		/// <summary>
		/// 状态改变的事件参数
		/// </summary>
		protected class StatusChangedEventArgs : EventArgs
		{
			public StatusChangedEventArgs(Status status) {
				this.Status = status;
			}
			public Status Status { get; private set; }
		}
		#endregion

		#region 消息框显示封装
		/// <summary>
		/// 更新通讯和显示区消息
		/// </summary>
		/// <param name="message">消息内容</param>
		protected void ShowMessage(string message) {
			// Stamps the message with the current time at the call, not when the UI thread later
			// draws it.
			this.ShowMessage(message ?? string.Empty, DateTime.Now);
		}
		/// <summary>
		/// 更新通讯和显示区消息，并在系统消息框中显示
		/// </summary>
		/// <param name="message">消息内容</param>
		protected void ShowError(string message, bool isBlocking = true) {
			// A null message becomes empty. When blocking, a worker-thread caller waits until the
			// user closes the error box.
			this.ShowError(message ?? string.Empty, DateTime.Now, isBlocking);
		}
		/// <summary>
		/// 设置进度
		/// </summary>
		/// <param name="percentProgress">进度数值[0-100]</param>
		protected void SetProgress(int percentProgress) {
			// Goes through the BackgroundWorker, which raises ProgressChanged on the UI thread;
			// WorkerReportsProgress is enabled in InitializeComponent. A value outside 0 to 100
			// makes the bar's Value setter throw there.
			this.backgroundWorker.ReportProgress(percentProgress);
		}
		#endregion

		#region 线程安全控制
		/// <summary>
		/// 更新通讯和显示区消息
		/// </summary>
		/// <param name="message">消息内容</param>
		/// <param name="dt">消息日期时间</param>
		private void ShowMessage(string message, DateTime dt) {
			if (this.InvokeRequired) {
				// 异步执行
				this.BeginInvoke(new ShowMessageInvoker(this.ShowMessage), new object[] { message, dt });
			}
			else {
				// Line breaks are removed so the status line stays single-line; e.g. at 09:05:30
				// "a\r\nb" shows as "09:05:30: ab".
				this.toolStripStatusLabelMain.Text = string.Format("{0}: {1}", dt.ToString(this.DateTimeFormat), message.Replace("\r", string.Empty).Replace("\n", string.Empty));
			}
		}
		/// <summary>
		/// 更新通讯和显示区消息，并在系统消息框中显示
		/// </summary>
		/// <param name="message">消息内容</param>
		/// <param name="dt">消息日期时间</param>
		private void ShowError(string message, DateTime dt, bool isBlocking) {
			if (this.InvokeRequired) {
				if (isBlocking) {
					// 同步执行
					this.Invoke(new ShowErrorInvoker(this.ShowError), new object[] { message, dt, false });
				}
				else {
					// 异步执行
					this.BeginInvoke(new ShowErrorInvoker(this.ShowError), new object[] { message, dt, false });
				}
			}
			else {
				// The caption comes from the Text getter, so the error box shows the caption
				// without the version. The status line is updated only after the box is closed.
				MessageBox.Show(this, message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				this.ShowMessage(message, dt);
			}
		}
		/// <summary>
		/// 显示消息框，类型为信息
		/// </summary>
		/// <param name="message"></param>
		private delegate void ShowMessageInvoker(string message, DateTime dt);
		/// <summary>
		/// 显示消息框，类型为错误
		/// </summary>
		/// <param name="message"></param>
		private delegate void ShowErrorInvoker(string message, DateTime dt, bool isBlocking);
		#endregion

		#region 窗体控件异步线程调用
		/// <summary>
		/// 是否正在运行异步任务
		/// </summary>
		protected bool IsBackgroundTaskRunning { get { return this.backgroundWorker.IsBusy; } }
		/// <summary>
		/// 异步执行Task
		/// </summary>
		/// <param name="param">输入参数类型</param>
		/// <param name="result">输出参数类型</param>
		/// <param name="process">异步执行委托</param>
		/// <param name="parameter">异步执行输入</param>
		/// <param name="callback">异步执行回调</param>
		/// <returns>是否成功开启异步任务</returns>
		protected bool RunOnBackgroundThread<T, S>(Function<T, S> process, S parameter, Action<T> callback){
			Task task;
			WaitCallback completeHandler;
			// Only one worker task at a time; the caller learns of the refusal from the false
			// return.
			if (this.backgroundWorker.IsBusy) {
				// 存在异步任务未完成
				return false;
			}
			else {
				// Adapts the typed process to the untyped Task: the parameter is cast back to S
				// and the result is boxed. A null process yields null output.
				task = delegate(object param)
				{
					object output = null;
					if (process != null) {
						output = process((S)param);
					}
					return output;
				};
				// Runs later on the UI thread from RunWorkerCompleted and casts the output back to
				// T.
				completeHandler = delegate(object param) {
					if (callback != null) {
						callback((T)param);
					}
				};
				// 组合参数
				object[] argument = new object[] {
					task,
					parameter,
					completeHandler
				};
				// 开启异步任务
				this.backgroundWorker.RunWorkerAsync(argument);
				// 设置状态为繁忙（用于完成时重置状态）
				this.SetStatus(Status.Busy);
				return true;
			}
		}
		/// <summary>
		/// 异步执行Task
		/// </summary>
		/// <param name="process">异步执行委托</param>
		/// <returns>是否成功开启异步任务</returns>
		protected bool RunOnBackgroundThread(MethodInvoker process) {
			Task task;
			object[] argument;
			if (this.backgroundWorker.IsBusy) {
				// 存在异步任务未完成
				return false;
			}
			else {
				// Adapts the parameterless process to Task. It ignores the parameter and always
				// returns null.
				task = delegate(object param)
				{
					if (process != null) {
						process();
					}
					return null;
				};
				// 组合参数
				argument = new object[] {
					task,
					null,
					null	// 不会执行任何动作
				};
				// 开启异步任务
				this.backgroundWorker.RunWorkerAsync(argument);
				// 设置状态为繁忙（用于完成时重置状态）
				this.SetStatus(Status.Busy);
				return true;
			}
		}
		/// <summary>
		/// 异步执行方法的委托
		/// </summary>
		/// <param name="param">输入的参数</param>
		public delegate T Function<T, S>(S param);
		/// <summary>
		/// 异步执行方法的委托
		/// </summary>
		/// <param name="param">输入的参数</param>
		private delegate object Task(object param);

		private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e) {
			// Runs on the worker thread. Any exception from the task is caught by the
			// BackgroundWorker and passed on as RunWorkerCompletedEventArgs.Error.
			object[] argument = (object[])e.Argument;
			Task task = (Task)argument[0];
			object parameter = argument[1];
			WaitCallback completeHandler = (WaitCallback)argument[2];
			object output = null;
			if (task != null) {
				output = task(parameter);
			}
			// Order (handler, output) must match the indexes read in
			// backgroundWorker_RunWorkerCompleted.
			e.Result = new object[] { completeHandler, output };
		}

		private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e) {
			// Progress and completion are posted through the message loop and can arrive after the
			// form has been disposed.
			if (this.IsDisposed) {
				return;
			}
			// Maximum first, as a legacy SetProgress may have left it below the new value.
			this.toolStripProgressBarMain.Maximum = 100;
			this.toolStripProgressBarMain.Value = e.ProgressPercentage;
		}

		/// <summary>
		/// Idle is set before the callback runs. A callback that starts another task therefore
		/// keeps the Busy status that task sets. A task that threw has no output: its exception
		/// is shown in an error box instead.
		/// </summary>
		private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
			if (this.IsDisposed) {
				return;
			}
			// 重置状态
			this.SetStatus(Status.Idle);
			if (e.Error != null) {
				this.ShowException(e.Error);
				return;
			}
			// Read only after the error check, since BackgroundWorker throws when Result is read
			// on a failed run.
			object[] result = (object[])e.Result;
			WaitCallback completeHandler = (WaitCallback)result[0];
			object output = result[1];
			if (completeHandler != null) {
				completeHandler(output);
			}
		}
		#endregion

		#region 颜色计算
		/// <summary>
		/// 由色相、饱和度、亮度计算颜色
		/// </summary>
		/// <param name="hue">色相[0-360)</param>
		/// <param name="saturation">饱和度</param>
		/// <param name="brightness">亮度</param>
		private static Color Get(float hue, float saturation, float brightness) {
			if (hue < 0F || hue >= 360F) {
				throw new ArgumentException();
			}
			// Each channel is a cosine offset 120 degrees from the next, scaled to span -0.5 to
			// 1.5. E.g. hue 0 gives red 1.5, green 0 and blue 0.
			float red = ((float)Math.Cos((hue - 0F) * Math.PI / 180D) * 2F + 1F) / 2F;
			float green = ((float)Math.Cos((hue - 120F) * Math.PI / 180D) * 2F + 1F) / 2F;
			float blue = ((float)Math.Cos((hue - 240F) * Math.PI / 180D) * 2F + 1F) / 2F;
			// Saturation blends each channel toward 1, then brightness scales it. At saturation 1
			// and brightness 0.45, hue 0 gives 0.675, 0 and 0.
			red = (red + (1F - red) * (1F - saturation)) * brightness;
			green = (green + (1F - green) * (1F - saturation)) * brightness;
			blue = (blue + (1F - blue) * (1F - saturation)) * brightness;
			// Out-of-range channels are clamped to 0 to 1. Hue 0 then ends as (172, 0, 0); hue 60
			// gives 0.45, 0.45 and -0.225 before clamping, so (114, 114, 0).
			red = red < 0F ? 0F : red > 1F ? 1F : red;
			green = green < 0F ? 0F : green > 1F ? 1F : green;
			blue = blue < 0F ? 0F : blue > 1F ? 1F : blue;
			return Color.FromArgb((byte)(red * 255F), (byte)(green * 255F), (byte)(blue * 255F));
		}
		#endregion

		#region 旧版后台线程调用
		/// <summary>
		/// 设置进度
		/// </summary>
		/// <param name="value">当前值</param>
		/// <param name="total">总数</param>
		[Obsolete]
		protected void SetProgress(uint value, uint total) {
			if (this.InvokeRequired) {
				this.BeginInvoke(new ProgressHandler(this.SetProgress), new object[] { value, total });
				return;
			}
			// The bar's Value must stay within Maximum. When Maximum grows, it is raised first,
			// then Value. When Maximum shrinks, Value is set while the old, larger Maximum still
			// holds. E.g. Maximum 10 with (30, 50) raises to 50 first, while Maximum 100 with (30,
			// 50) sets 30 first.
			if (this.toolStripProgressBarMain.Maximum < total) {
				this.toolStripProgressBarMain.Maximum = (int)total;
				this.toolStripProgressBarMain.Value = (int)value;
			}
			else {
				this.toolStripProgressBarMain.Value = (int)value;
				this.toolStripProgressBarMain.Maximum = (int)total;
			}
		}
		/// <summary>
		/// 是否正在运行后台线程
		/// </summary>
		[Obsolete]
		protected bool IsBackgroundProcessing { get { return this.thread != null; } }
		/// <summary>
		/// 在后台线程中执行
		/// </summary>
		/// <param name="process">执行委托</param>
		/// <param name="parameter">执行输入</param>
		/// <returns>是否成功开启后台线程</returns>
		[Obsolete]
		protected bool ProcessBackground<T>(Action<T> process, T parameter) {
			// thread is cleared only by OnBackgroundThreadDone on the UI thread, so a new run is
			// refused until that posted call has run.
			if (this.thread != null) {
				return false;
			}
			KeyValuePair<Action<T>, T> argument = new KeyValuePair<Action<T>, T>(process, parameter);
			ParameterizedThreadStart start = delegate(object param) {
				try {
					KeyValuePair<Action<T>, T> pair = (KeyValuePair<Action<T>, T>)param;
					if (pair.Key != null) {
						pair.Key(pair.Value);
					}
					// Reached only when the delegate returns normally, so a thread that has
					// finished its work is no longer aborted.
					lock (this.threadLock) {
						this.isThreadRunning = false;
					}
				}
				catch (ThreadAbortException) {
				}
				catch (Exception ex) {
					// From the worker thread this is a blocking ShowError, so the thread waits
					// here until the error box is closed.
					this.ShowException(ex);
				}
				finally {
					// A form closed meanwhile has no handle left and nothing to clean up.
					try {
						// Runs even after an abort or an error, so the status goes back to Idle
						// and thread is cleared.
						this.BeginInvoke(new MethodInvoker(this.OnBackgroundThreadDone));
					}
					catch (InvalidOperationException) {
					}
				}
			};
			// A background thread does not keep the process alive after the last foreground thread
			// ends.
			this.thread = new Thread(start) { IsBackground = true };
			this.SetStatus(Status.Busy);
			// Holding the lock across Start means the thread's own reset of the flag, which needs
			// the same lock, cannot run before the flag is set to true.
			lock (this.threadLock) {
				this.thread.Start(argument);
				this.isThreadRunning = true;
			}
			return true;
		}
		/// <summary>
		/// 在后台线程中执行
		/// </summary>
		/// <param name="process">执行委托</param>
		/// <returns>是否成功开启后台线程</returns>
		[Obsolete]
		protected bool ProcessBackground(ThreadStart process) {
			if (this.thread != null) {
				return false;
			}
			ParameterizedThreadStart start = delegate(object param) {
				try {
					ThreadStart action = (ThreadStart)param;
					if (action != null) {
						action();
					}
					lock (this.threadLock) {
						this.isThreadRunning = false;
					}
				}
				catch (ThreadAbortException) {
				}
				catch (Exception ex) {
					this.ShowException(ex);
				}
				finally {
					try {
						this.BeginInvoke(new MethodInvoker(this.OnBackgroundThreadDone));
					}
					catch (InvalidOperationException) {
					}
				}
			};
			this.thread = new Thread(start) { IsBackground = true };
			this.SetStatus(Status.Busy);
			lock (this.threadLock) {
				// process itself is passed as the thread argument and cast back to ThreadStart
				// inside the delegate.
				this.thread.Start(process);
				this.isThreadRunning = true;
			}
			return true;
		}
		/// <summary>
		/// 中止后台线程
		/// </summary>
		[Obsolete]
		protected void AbortBackgroundProcessing() {
			this.abortBackgroundThread();
		}

		private void abortBackgroundThread() {
			if (this.thread == null) {
				return;
			}
			// Checked under the lock so the flag cannot be reset between the test and the Abort
			// call.
			lock (this.threadLock) {
				if (this.isThreadRunning) {
					this.thread.Abort();
				}
			}
		}

		private void ShowException(Exception ex) {
			string message = ex.Message;
			// Appends each inner message on its own line; e.g. outer "A" over inner "B" gives
			// "A\r\nB" in the box and "AB" on the status line.
			for (ex = ex.InnerException; ex != null; ex = ex.InnerException) {
				message = string.Format("{0}\r\n{1}", message, ex.Message);
			}
			// Called both from the legacy thread and from RunWorkerCompleted on the UI thread;
			// ShowError handles either.
			this.ShowError(message, true);
		}

		private void OnBackgroundThreadDone() {
			this.SetStatus(Status.Idle);
			// The thread is in its finally block right after posting this call, so the wait is
			// short. Clearing thread afterwards allows a new ProcessBackground.
			this.thread.Join();
			this.thread = null;
		}
		/// <summary>
		/// 进度设置的委托
		/// </summary>
		public delegate void ProgressHandler(uint value, uint total);
		#endregion

		#region 重写Form行为
		protected override void OnLoad(EventArgs e) {
			// 设置初始状态
			this.SetStatus(Status.Idle);
			base.OnLoad(e);
		}

		protected override void OnClosing(CancelEventArgs e) {
			// Only the legacy thread is aborted; a running BackgroundWorker task is left alone.
			this.abortBackgroundThread();
			base.OnClosing(e);
		}
		#endregion
	}
}
