/*
 * Tests the shared form and control library. ServiceForm and PartialMask subclass library types to
 * reach their protected members, and each test builds its form on the UI thread through Show,
 * drives it with Ui.Run or Ui.Post, and reads back statuses, property values or pixels. Pixel
 * draws a control into a bitmap and rebuilds the colour from its RGB parts, so results compare
 * with plain FromArgb values. Besides the normal paths, the tests cover zero-sized controls, tasks
 * that throw, duplicate item names, an unknown name and out-of-range hues. The auto-save test
 * relies on settings that one AutoSaveControl leaves behind for the next.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Galdetix.Controls;
using Xunit;

namespace Analyzer.Tests
{
    /// <summary>
    /// BaseForm's protected services, as a derived form uses them.
    /// </summary>
    public class ServiceForm : BaseForm
    {
        /// <summary>
        /// Every status the form raises, in order. The background tests read the last one or two
        /// entries to see Busy followed by Idle.
        /// </summary>
        public readonly List<string> Statuses = new List<string>();

        protected override void OnStatusChanged(StatusChangedEventArgs e)
        {
            // The status is recorded first and then handed to the base handler, so the form shows
            // it as usual.
            Statuses.Add(e.Status.ToString());
            base.OnStatusChanged(e);
        }

        /// <summary>
        /// Each member down to Busy is a public pass-through to a protected BaseForm service.
        /// </summary>
        public void Message(string message) => ShowMessage(message);
        public void Error(string message) => ShowError(message, false);
        public void Progress(int percent) => SetProgress(percent);
#pragma warning disable 612, 618
        public void Progress(uint value, uint total) => SetProgress(value, total);
        public bool Legacy(Action<int> action, int parameter) => ProcessBackground(action, parameter);
        public bool Legacy(ThreadStart process) => ProcessBackground(process);
        public void AbortLegacy() => AbortBackgroundProcessing();
        public bool LegacyRunning => IsBackgroundProcessing;
#pragma warning restore 612, 618
        /// <summary>
        /// The lambda is wrapped in the library's Function delegate type, the form this
        /// RunOnBackgroundThread overload takes.
        /// </summary>
        public bool Background(Func<int, int> process, int parameter, Action<int> callback) => RunOnBackgroundThread(new Function<int, int>(process), parameter, callback);
        public bool Background(MethodInvoker process) => RunOnBackgroundThread(process);
        public bool Busy => IsBackgroundTaskRunning;
        /// <summary>
        /// Single throws unless the status strip carries exactly one progress bar.
        /// </summary>
        public ToolStripProgressBar Bar => Ui.Find<StatusStrip>(this).Items.OfType<ToolStripProgressBar>().Single();

        /// <summary>
        /// The caption itself: Control.Text called past BaseForm's override.
        /// </summary>
        public string Caption()
        {
            // The last argument skips visibility checks, and attaching the method to the test
            // module lets it run as if it belonged there.
            var method = new System.Reflection.Emit.DynamicMethod("Caption", typeof(string), new[] { typeof(Control) }, typeof(ServiceForm).Module, true);
            var il = method.GetILGenerator();
            il.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
            // OpCodes.Call invokes the Control getter non-virtually. A base.Text from this class
            // would reach BaseForm's override instead, because ServiceForm derives from it.
            il.Emit(System.Reflection.Emit.OpCodes.Call, typeof(Control).GetProperty("Text").GetGetMethod());
            il.Emit(System.Reflection.Emit.OpCodes.Ret);
            return (string)method.Invoke(null, new object[] { this });
        }
    }

    /// <summary>
    /// An ImageMask painted for one region only, as a partial repaint does.
    /// </summary>
    public class PartialMask : ImageMask
    {
        /// <summary>
        /// Paints into a bitmap the size of the mask with only the clip rectangle given, as a
        /// partial repaint would, and returns one pixel's RGB.
        /// </summary>
        public Color PaintRegion(Rectangle clip, Point pixel)
        {
            using (var bitmap = new Bitmap(Width, Height))
            {
                using (var g = Graphics.FromImage(bitmap))
                {
                    OnPaint(new PaintEventArgs(g, clip));
                }
                var c = bitmap.GetPixel(pixel.X, pixel.Y);
                // Rebuilding from R, G and B drops alpha, so the colour compares equal to a plain
                // FromArgb value.
                return Color.FromArgb(c.R, c.G, c.B);
            }
        }
    }

    [Collection("Windows")]
    public class ControlsTests
    {
        /// <summary>
        /// Built with FromArgb rather than Color.White, because Color equality also compares
        /// whether a colour is named, and Color.White would never equal a pixel read back.
        /// </summary>
        private static readonly Color White = Color.FromArgb(255, 255, 255);

        /// <summary>
        /// Creates and shows the form on the UI thread and returns it to the test thread.
        /// </summary>
        private static T Show<T>(Func<T> create) where T : Form
        {
            return Ui.Run(() =>
            {
                var form = create();
                form.Show();
                return form;
            });
        }

        private static Color Pixel(Control control, int x, int y)
        {
            return Ui.Run(() =>
            {
                using (var bitmap = new Bitmap(control.Width, control.Height))
                {
                    // DrawToBitmap renders the control as it would paint on screen, without the
                    // form being visible on top.
                    control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
                    var c = bitmap.GetPixel(x, y);
                    return Color.FromArgb(c.R, c.G, c.B);
                }
            });
        }

        [Fact]
        public void BaseFormShowsTitleCompanyTagMessagesErrorsAndProgress()
        {
            var form = Show(() => new ServiceForm { Text = "Tool", Company = "Acme" });
            try
            {
                // Text hides the version suffix that the real caption carries, which Caption reads
                // past the override.
                Assert.Equal("Tool", Ui.Run(() => form.Text));
                Assert.Equal("Tool - " + Application.ProductVersion, Ui.Run(() => form.Caption()));
                var tag = Ui.Run(() => Ui.Find<Panel>(form, p => p.Name == "panelTag").BackColor);
                // The tag hue is the company string's hash cast to uint, modulo 360. A hash of -1,
                // for example, becomes 4294967295, and 4294967295 mod 360 is 255.
                Assert.Equal(HsbColor.Get((uint)"Acme".GetHashCode() % 360, 1F, 0.45F), tag);

                Ui.Run(() => form.Message("first line\r\nsecond"));
                // The status gets an hh:mm:ss: prefix, and the CR LF is removed rather than
                // replaced, so "first line\r\nsecond" shows as "first linesecond".
                Assert.Matches(@"^\d\d:\d\d:\d\d: first linesecond$", Ui.Status(form));
                // ShowMessage may be called from a worker thread, and its text still reaches the
                // status.
                new Thread(() => form.Message("from a worker")).Start();
                Ui.WaitFor(() => Ui.Status(form).EndsWith(": from a worker"));

                // Posted because ShowError opens a modal box. Once the box is answered OK, the
                // text also lands in the status.
                Ui.Post(() => form.Error("it failed"));
                Assert.Equal("OK Tool", Ui.Answer(DialogResult.OK));
                Ui.WaitFor(() => Ui.Status(form).EndsWith(": it failed"));

                Ui.Run(() => form.Progress(40));
                Assert.Equal(40, Ui.Run(() => form.Bar.Value));
                // With a value and total, the bar takes the total as its Maximum: 30 of 60 gives
                // value 30 and maximum 60.
                Ui.Run(() => form.Progress(30u, 60u));
                Assert.Equal(new[] { 30, 60 }, Ui.Run(() => new[] { form.Bar.Value, form.Bar.Maximum }));
                Ui.Run(() => form.Progress(80));
                // A percentage resets Maximum to 100, so 80 gives value 80 and maximum 100.
                Assert.Equal(new[] { 80, 100 }, Ui.Run(() => new[] { form.Bar.Value, form.Bar.Maximum }));
            }
            finally
            {
                Ui.Run(() => form.Close());
            }
        }

        [Fact]
        public void BackgroundTasksRunOffTheUiThreadAndReportBackOnIt()
        {
            var form = Show(() => new ServiceForm());
            try
            {
                var ui = Ui.Run(() => Thread.CurrentThread.ManagedThreadId);
                var gate = new ManualResetEventSlim();
                int worker = 0, callback = 0, result = 0;
                // The worker doubles 21 to 42 but first waits on gate, so the task is still
                // running while Busy and the refusal below are checked.
                Assert.True(Ui.Run(() => form.Background(p => { worker = Thread.CurrentThread.ManagedThreadId; gate.Wait(); return p * 2; }, 21,
                    r => { callback = Thread.CurrentThread.ManagedThreadId; result = r; })));
                Assert.True(Ui.Run(() => form.Busy));
                // A second task is refused with false while one is still running.
                Assert.False(Ui.Run(() => form.Background(() => { })));
                gate.Set();
                Ui.WaitFor(() => result == 42);
                Assert.NotEqual(ui, worker);
                // The result callback runs on the UI thread, while the work itself ran on another
                // thread.
                Assert.Equal(ui, callback);
                Assert.Equal(new[] { "Busy", "Idle" }, Ui.Run(() => form.Statuses.Skip(form.Statuses.Count - 2).ToArray()));

                var ran = false;
                Assert.True(Ui.Run(() => form.Background(() => ran = true)));
                Ui.WaitFor(() => ran && !form.Busy);

                // a task that throws shows its exception, and the form stays usable
                Ui.Run(() => form.Text = "Tasks");
                // The task throws, so the callback never runs and result keeps 42. An error box
                // captioned with the form text is answered, and the message reaches the status.
                Assert.True(Ui.Run(() => form.Background(p => throw new InvalidOperationException("no result"), 1, r => result = r)));
                Assert.Equal("OK Tasks", Ui.Answer(DialogResult.OK));
                Ui.WaitFor(() => Ui.Status(form).EndsWith(": no result") && !form.Busy);
                Assert.Equal(42, result);
                // After the failure the form still accepts tasks: 1 + 1 gives 2.
                Assert.True(Ui.Run(() => form.Background(p => p + 1, 1, r => result = r)));
                Ui.WaitFor(() => result == 2);
            }
            finally
            {
                Ui.Run(() => form.Close());
            }
        }

        [Fact]
        public void ObsoleteBackgroundThreadRunsOneAtATimeAndShowsItsException()
        {
            var form = Show(() => new ServiceForm { Text = "Legacy" });
            try
            {
                var gate = new ManualResetEventSlim();
                var seen = 0;
                // The parameter 7 reaches the worker, and gate keeps it running so the
                // one-at-a-time rule can be checked.
                Assert.True(Ui.Run(() => form.Legacy(p => { gate.Wait(); seen = p; }, 7)));
                Assert.True(Ui.Run(() => form.LegacyRunning));
                Assert.False(Ui.Run(() => form.Legacy(p => { }, 8)));
                gate.Set();
                Ui.WaitFor(() => !form.LegacyRunning);
                Assert.Equal(7, seen);
                Assert.Equal("Idle", Ui.Run(() => form.Statuses.Last()));
                var started = new ManualResetEventSlim();
                Assert.True(Ui.Run(() => form.Legacy(() => { started.Set(); Thread.Sleep(60000); })));
                // The abort is tried only once the thread has surely started. Its 60-second sleep
                // would otherwise hold the form busy.
                Assert.True(started.Wait(5000));
                Ui.Run(() => form.AbortLegacy());
                // Waits up to 5000 ms for the aborted thread to finish and for the form to return
                // to Idle.
                Ui.WaitFor(() => !form.LegacyRunning, 5000);
                Assert.Equal("Idle", Ui.Run(() => form.Statuses.Last()));

                Assert.True(Ui.Run(() => form.Legacy(p => throw new InvalidOperationException("outer", new Exception("inner")), 0)));
                Assert.Equal("OK Legacy", Ui.Answer(DialogResult.OK));
                // The status joins the outer and inner messages with nothing between them, which
                // gives "outerinner".
                Ui.WaitFor(() => Ui.Status(form).EndsWith(": outerinner") && !form.LegacyRunning);
            }
            finally
            {
                Ui.Run(() => form.Close());
            }
        }

        [Fact]
        public void ImagePanelsShowTheGivenImageAndPalette()
        {
            // Both panel types are checked with the same image. dynamic binds SetColor and
            // SetImage at run time on whichever type is current.
            foreach (var create in new Func<Panel>[] { () => new GrayImagePanel(), () => new EnumerationValuePanel() })
            {
                var form = Show(() => new Form());
                var panel = Ui.Run(() =>
                {
                    var p = create();
                    p.Size = new Size(4, 2);
                    form.Controls.Add(p);
                    return p;
                });
                dynamic image = panel;
                // Value 255 is mapped to red. The other values show as grey, with each channel
                // equal to the value.
                Ui.Run(() => { image.SetColor((byte)255, Color.Red); });
                // Eight bytes fill the 4 × 2 panel row by row: row 0 is 0, 64, 128, 255 and row 1
                // is 10, 20, 30, 255. So pixel (1,0) is grey 64, pixel (3,0) is red and pixel
                // (2,1) is grey 30.
                Ui.Run(() => { image.SetImage(new byte[] { 0, 64, 128, 255, 10, 20, 30, 255 }); });
                Assert.Equal(Color.FromArgb(64, 64, 64), Pixel(panel, 1, 0));
                Assert.Equal(Color.FromArgb(255, 0, 0), Pixel(panel, 3, 0));
                Assert.Equal(Color.FromArgb(30, 30, 30), Pixel(panel, 2, 1));
                // Three bytes do not fit eight pixels, and the panel keeps showing the previous
                // image.
                Ui.Run(() => { image.SetImage(new byte[] { 200, 200, 200 }); });
                Assert.Equal(Color.FromArgb(64, 64, 64), Pixel(panel, 1, 0));
                // an empty panel takes no image, and shows one again once it has a size
                Ui.Run(() => panel.Size = new Size(0, 2));
                Ui.Run(() => { image.SetImage(new byte[0]); });
                Ui.Run(() => panel.Size = new Size(4, 2));
                Ui.Run(() => { image.SetImage(new byte[] { 0, 64, 128, 255, 10, 20, 30, 255 }); });
                Assert.Equal(Color.FromArgb(255, 0, 0), Pixel(panel, 3, 0));
                Ui.Run(() => form.Close());
            }
        }

        [Fact]
        public void ChartPanelDrawsOneOrTwoTracesOverItsGrid()
        {
            var form = Show(() => new Form());
            try
            {
                var chart = Ui.Run(() =>
                {
                    // A height of 255 gives one row per byte value, from row 0 at y = 254 up to
                    // row 254 at y = 0.
                    var c = new ChartPanel { Size = new Size(4, 255) };
                    form.Controls.Add(c);
                    return c;
                });
                Ui.Run(() => chart.SetChart(new byte[] { 0, 10, 255, 3 }));
                // row y counts up from the bottom; y = 0 and y = 32 are grid rows
                Assert.Equal(White, Pixel(chart, 0, 254 - 1));
                // Column 1 holds 10: the trace is red at row 9 and white at row 10. At row 0, the
                // grid row, it shows a blended red.
                Assert.Equal(Color.FromArgb(255, 0, 0), Pixel(chart, 1, 254 - 9));
                Assert.Equal(White, Pixel(chart, 1, 254 - 10));
                Assert.Equal(Color.FromArgb(212, 42, 42), Pixel(chart, 1, 254));
                Assert.Equal(Color.FromArgb(128, 128, 128), Pixel(chart, 0, 254 - 32));

                // The first series draws red and the second blue. Column 0 has both and shows
                // their blend (127, 0, 127), and column 3 has neither and stays white.
                Ui.Run(() => chart.SetChart(new byte[] { 5, 0, 5, 0 }, new byte[] { 5, 5, 0, 0 }));
                Assert.Equal(Color.FromArgb(127, 0, 127), Pixel(chart, 0, 254 - 1));
                Assert.Equal(Color.FromArgb(0, 0, 255), Pixel(chart, 1, 254 - 1));
                Assert.Equal(Color.FromArgb(255, 0, 0), Pixel(chart, 2, 254 - 1));
                Assert.Equal(White, Pixel(chart, 3, 254 - 1));

                // a chart of no width draws nothing until it is widened again
                Ui.Run(() => chart.Width = 0);
                Ui.Run(() => chart.SetChart(new byte[] { 5 }));
                Ui.Run(() => chart.Width = 4);
                Ui.Run(() => chart.SetChart(new byte[] { 0, 0, 0, 5 }));
                // Column 3 holds 5, so row 1 is red again now that the chart has its width back.
                Assert.Equal(Color.FromArgb(255, 0, 0), Pixel(chart, 3, 254 - 1));
            }
            finally
            {
                Ui.Run(() => form.Close());
            }
        }

        [Fact]
        public void PaintAndMaskKeepWhatIsDrawnOnThem()
        {
            foreach (var create in new Func<ImagePanelBase>[] { () => new ImagePaint(), () => new PartialMask() })
            {
                var form = Show(() => new Form());
                var panel = Ui.Run(() =>
                {
                    var p = create();
                    p.Size = new Size(20, 10);
                    form.Controls.Add(p);
                    return p;
                });
                Ui.Run(() =>
                {
                    // Four kinds of drawing are stacked: a yellow background, a blue square at
                    // 2..5, a lime line at x = 10 and a red square at 15..16, 5..6. Each is
                    // checked at one pixel below.
                    panel.Clear(Color.Yellow);
                    panel.FillRectangle(Brushes.Blue, 2, 2, 4, 4);
                    panel.DrawLine(Pens.Lime, 10, 0, 10, 9);
                    panel.GraphicOperate(g => g.FillRectangle(Brushes.Red, 15, 5, 2, 2));
                });
                Assert.Equal(Color.FromArgb(255, 255, 0), Pixel(panel, 0, 0));
                Assert.Equal(Color.FromArgb(0, 0, 255), Pixel(panel, 3, 3));
                Assert.Equal(Color.FromArgb(0, 255, 0), Pixel(panel, 10, 5));
                Assert.Equal(Color.FromArgb(255, 0, 0), Pixel(panel, 16, 6));
                if (panel is PartialMask mask)
                {
                    // a repaint of the right half paints the right half of the drawing
                    Assert.Equal(Color.FromArgb(255, 0, 0), Ui.Run(() => mask.PaintRegion(new Rectangle(10, 0, 10, 10), new Point(16, 6))));
                }
                // drawing goes on while the panel has no height
                Ui.Run(() => panel.Height = 0);
                // Passes if drawing at zero height does not throw, and the panel then takes its
                // height back.
                Ui.Run(() => panel.FillRectangle(Brushes.Blue, 15, 5, 2, 2));
                Ui.Run(() => panel.Height = 10);
                Ui.Run(() => form.Close());
            }
        }

        [Fact]
        public void ComboListSelectsByNameOrPairAndRaisesItsEvents()
        {
            var form = Show(() => new Form());
            try
            {
                var combo = Ui.Run(() =>
                {
                    var c = new ComboListControl();
                    form.Controls.Add(c);
                    return c;
                });
                var changed = 0;
                object requester = null;
                Ui.Run(() =>
                {
                    combo.SelectedItemChanged += (s, e) => changed++;
                    combo.RequestButtonClick += (s, e) => requester = s;
                    combo.ItemName = "Longer item name:";
                    combo.RequestLabel = "Load";
                    // The names need not be unique: "b" appears twice, with the values 2 and 3.
                    combo.SetContent(new[] { new KeyValuePair<string, int>("a", 1), new KeyValuePair<string, int>("b", 2), new KeyValuePair<string, int>("b", 3) });
                });
                // SetContent selects the first pair and raises SelectedItemChanged once.
                Assert.Equal(1, changed);
                Assert.Equal(new object[] { "a", 1 }, Ui.Run(() => new[] { combo.SelectedName, combo.SelectedValue }));
                // Selecting by name takes the first "b", which has value 2. Selecting by pair
                // below reaches the second "b".
                Ui.Run(() => combo.Select("b"));
                Assert.Equal(2, Ui.Run(() => combo.SelectedValue));
                Ui.Run(() => combo.Select(new KeyValuePair<string, int>("b", 3)));
                Assert.Equal(3, Ui.Run(() => combo.SelectedValue));
                Ui.Run(() => combo.Select("none"));
                Assert.Equal(3, Ui.Run(() => combo.SelectedValue));
                // The unknown name leaves both the selection and the count unchanged: one event
                // from SetContent plus two from the selections makes 3.
                Assert.Equal(3, changed);

                var label = Ui.Run(() => Ui.Find<Label>(combo));
                // The splitter sits just past the label, at its width plus its left and right
                // margins, so the longer item name fits.
                Assert.Equal(Ui.Run(() => label.Width + label.Margin.Left + label.Margin.Right), Ui.Run(() => Ui.Find<SplitContainer>(combo).SplitterDistance));
                var button = Ui.Run(() => Ui.Find<Button>(combo));
                Assert.Equal("Load", Ui.Run(() => button.Text));
                Ui.Run(() => button.PerformClick());
                // The request event's sender is the button itself.
                Assert.Same(button, requester);

                Ui.Run(() => combo.ClearContent());
                Assert.Null(Ui.Run(() => combo.SelectedValue));
                // ClearContent empties the inner combo and leaves no selected value.
                Assert.Equal(0, Ui.Run(() => Ui.Find<ComboBox>(combo).Items.Count));
            }
            finally
            {
                Ui.Run(() => form.Close());
            }
        }

        [Fact]
        public void AutoSaveKeepsItsPathAndCheckInTheSettings()
        {
            // Each call builds a new form and AutoSaveControl, so anything the new control shows
            // came from settings the previous one saved.
            Func<AutoSaveControl> open = () => Ui.Run(() =>
            {
                var form = new Form { Text = "Logs" };
                var control = new AutoSaveControl();
                form.Controls.Add(control);
                form.Show();
                return control;
            });
            var first = open();
            Ui.Run(() => first.Checked = true);
            Ui.Run(() => first.Checked = false);
            // Checking and unchecking without choosing a folder leaves Path null, and the text box
            // turns off with the check.
            Assert.Null(Ui.Run(() => first.Path));
            Assert.False(Ui.Run(() => Ui.Find<TextBox>(first).Enabled));
            Ui.Run(() => first.Checked = true);
            Assert.True(Ui.Run(() => Ui.Find<Button>(first).Enabled));

            // The browse button opens a modal dialog, so the click is posted. The first node of
            // that dialog's TreeView is then selected, and the dialog is answered OK.
            Ui.Post(() => Ui.Find<Button>(first).PerformClick());
            Ui.WaitFor(() => Application.OpenForms.Cast<Form>().Any(f => f.Modal));
            Ui.Run(() =>
            {
                var tree = Ui.Find<TreeView>(Application.OpenForms.Cast<Form>().First(f => f.Modal));
                tree.SelectedNode = tree.Nodes[0];
            });
            Ui.Answer(DialogResult.OK);
            Ui.WaitFor(() => !string.IsNullOrEmpty(first.Path));
            var chosen = Ui.Run(() => first.Path);
            Ui.Run(() => first.ParentForm.Close());

            var second = open();
            Assert.True(Ui.Run(() => second.Checked));
            // A new control restores both the check and the chosen path.
            Assert.Equal(chosen, Ui.Run(() => second.Path));
            Ui.Run(() => second.Checked = false);
            Ui.Run(() => second.ParentForm.Close());
            // Unchecking is saved too. The form opened here is left showing and is closed on the
            // next line as the last open form.
            Assert.False(Ui.Run(() => open().Checked));
            Ui.Run(() => Application.OpenForms.Cast<Form>().Last().Close());
        }

        [Fact]
        public void NumericUpDownSelectsItsWholeTextOnFocus()
        {
            var form = Show(() => new Form());
            try
            {
                var number = Ui.Run(() =>
                {
                    var n = new EasyEditNumericUpDown { Maximum = 1000, Value = 123 };
                    // The extra TextBox comes first, so focus moving into the number box is a real
                    // focus change.
                    form.Controls.Add(new TextBox());
                    form.Controls.Add(n);
                    return n;
                });
                Ui.Run(() => number.Focus());
                // Controls[1] is the NumericUpDown's inner edit box. Its whole text "123" is
                // selected, so the selection length is 3.
                Ui.WaitFor(() => ((TextBox)number.Controls[1]).SelectionLength == 3);
            }
            finally
            {
                Ui.Run(() => form.Close());
            }
        }

        [Fact]
        public void HsbColorMapsHueSaturationAndBrightness()
        {
            Assert.Equal(Color.FromArgb(172, 0, 0), HsbColor.Get(0F, 1F, 0.45F));
            Assert.Equal(Color.FromArgb(0, 255, 0), HsbColor.Get(120F, 1F, 1F));
            // Saturation 0 gives grey whatever the hue: brightness 0.5 gives 127 in each channel.
            Assert.Equal(Color.FromArgb(127, 127, 127), HsbColor.Get(200F, 0F, 0.5F));
            // Hue must lie in [0, 360), and both 360 and -1 throw ArgumentException.
            Assert.Throws<ArgumentException>(() => HsbColor.Get(360F, 1F, 1F));
            Assert.Throws<ArgumentException>(() => HsbColor.Get(-1F, 1F, 1F));
        }
    }
}
