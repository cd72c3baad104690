/*
 * Drives the analyzer's main window from xunit tests, with every touch of a control passed to the
 * UI thread through Ui.Run or Ui.Post. Window subclasses the form to expose its protected
 * controls, and the counting processor plug-in records each frame, setting, activation and stop
 * that the window hands it. Each test opens a fresh window with Window.Open, works the combos and
 * buttons, and then checks the processor chain, the status text or a recorded file.
 * CountingProcessorCreator keeps static state that every test shares: Created only grows, and
 * NextToRemove must be set before each Add click. The "Windows" collection stops xunit from
 * running these tests in parallel with other window tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Analyzer.RawDataProcessor.Common;
using Galdetix.Analyzer;
using Galdetix.Helpers;
using Xunit;

namespace Analyzer.Tests
{
    /// <summary>
    /// The example's window, with its protected controls in reach.
    /// </summary>
    public class Window : Analyzer.MainForm
    {
        /// <summary>
        /// Each property reads the base form's protected field on every access, so tests click and
        /// inspect the same controls the form itself uses.
        /// </summary>
        public ComboBox Providers => providerComboBox;
        public ComboBox Creators => processorCreatorComboBox;
        public ListBox Processors => processorsListBox;
        public Panel ProviderPanel => providerControlContainerPanel;
        public Panel CreatorPanel => processorCreatorControlContainerPanel;
        public Button Add => addProcessorButton;
        public Button Remove => removeProcessorButton;
        public Button Clear => clearProcessorButton;
        public Button Activate => activateButton;
        public Button StartButton => startButton;
        public Button StopButton => stopButton;

        /// <summary>
        /// Callers get back a window whose plug-ins are already loaded and whose saved selections
        /// are already applied, because this returns only after the wait below has passed.
        /// </summary>
        public static Window Open()
        {
            var window = Ui.Run(() =>
            {
                var form = new Window();
                form.Show();
                return form;
            });
            // The status must end in ": Ready" and the provider combo must be filled, since the
            // tests select providers by name right after this returns.
            Ui.WaitFor(() => Ui.Status(window).EndsWith(": Ready") && window.Providers.Items.Count > 0);
            return window;
        }

        public void Select(ComboBox box, string name)
        {
            // The item is matched on its exact ToString text, and the first match wins. If no name
            // matches, IndexOf gives -1, and setting SelectedIndex to -1 clears the selection
            // rather than throwing.
            Ui.Run(() => box.SelectedIndex = box.Items.Cast<object>().Select(i => i.ToString()).ToList().IndexOf(name));
        }

        public void CloseAndWait()
        {
            // A closed form cannot be shown again, so tests that need another window call Open
            // again.
            Ui.Run(() => Close());
        }
    }

    /// <summary>
    /// A processor plug-in of the tests' own, found beside the window like the example's.
    /// </summary>
    public class CountingProcessorCreator : ProcessorCreator<Setting, Frame>
    {
        /// <summary>
        /// Shared by all creator instances and all tests, and never cleared. Create adds under the
        /// lock because the tests read the list from their own thread.
        /// </summary>
        public static readonly List<CountingProcessor> Created = new List<CountingProcessor>();
        /// <summary>
        /// Create reads this flag when it runs, so AddCounting sets it just before the click to
        /// give that one processor its value.
        /// </summary>
        public static bool NextToRemove;

        public override IProcessor<Setting, Frame> Create()
        {
            var processor = new CountingProcessor(NextToRemove);
            lock (Created) Created.Add(processor);
            return processor;
        }

        /// <summary>
        /// This text is what the creator combo shows and what Window.Select matches.
        /// </summary>
        public override string ToString() => "Counting processor";
    }

    public class CountingProcessor : Processor<Setting, Frame>
    {
        private readonly bool toRemove;
        public readonly List<Frame> Frames = new List<Frame>();
        public Setting Setting;
        public int Activated, Stopped;

        public CountingProcessor(bool toRemove)
        {
            this.toRemove = toRemove;
        }

        /// <summary>
        /// A fixed flag from construction. The run test expects a processor that returns true to
        /// leave the chain on Stop, while one that returns false stays.
        /// </summary>
        public override bool ToRemove => toRemove;
        /// <summary>
        /// Hides the base member only to make it public, so tests can assert disposal after Remove,
        /// Clear or Close.
        /// </summary>
        public new bool IsDisposed => base.IsDisposed;
        /// <summary>
        /// Process and Count may run on different threads, so both take the lock on Frames.
        /// </summary>
        public int Count { get { lock (Frames) return Frames.Count; } }

        /// <summary>
        /// The setting is kept by reference, so the run test can check that every processor got the
        /// same instance.
        /// </summary>
        public override void StartAndInitialize(Setting setting) => Setting = setting;
        public override void Stop() => Stopped++;
        public override void Process(Frame data) { lock (Frames) Frames.Add(data); }
        public override void Activate(IWin32Window owner) => Activated++;
    }

    [Collection("Windows")]
    public class AnalyzerWindowTests
    {
        [Fact]
        public void WindowLoadsBothKindsOfPlugInAndRestoresTheSavedSelections()
        {
            var window = Window.Open();
            // Sorting makes the check independent of the order in which plug-ins were found.
            Assert.Equal(new[] { "Frame record player", "Ot2020 device (live)" }, Ui.Run(() => window.Providers.Items.Cast<object>().Select(i => i.ToString()).OrderBy(n => n).ToArray()));
            Assert.Equal(new[] { "Counting processor", "Frame recorder" }, Ui.Run(() => window.Creators.Items.Cast<object>().Select(i => i.ToString()).OrderBy(n => n).ToArray()));
            window.Select(window.Providers, "Frame record player");
            window.Select(window.Creators, "Frame recorder");
            // Indices are captured here because the reopened window is expected to restore the
            // same positions.
            var selected = Ui.Run(() => new[] { window.Providers.SelectedIndex, window.Creators.SelectedIndex });
            window.CloseAndWait();

            window = Window.Open();
            try
            {
                Assert.Equal(selected, Ui.Run(() => new[] { window.Providers.SelectedIndex, window.Creators.SelectedIndex }));
                Assert.Equal("Frame record player", Ui.Run(() => window.Providers.SelectedItem.ToString()));
                // Single throws unless the panel holds exactly one control, and Same requires that
                // control to be the selected provider's own Navigator instance.
                Assert.Same(Ui.Run(() => ((IProvider<Setting, Frame>)window.Providers.SelectedItem).Navigator), Ui.Run(() => window.ProviderPanel.Controls.Cast<Control>().Single()));
                // The creator panel follows the same rule and holds only the selected creator's
                // Control.
                Assert.Same(Ui.Run(() => ((IProcessorCreator<Setting, Frame>)window.Creators.SelectedItem).Control), Ui.Run(() => window.CreatorPanel.Controls.Cast<Control>().Single()));
            }
            finally
            {
                window.CloseAndWait();
            }
        }

        /// <summary>
        /// Returns the newest entry in Created, which is the processor this click made when the
        /// click created one.
        /// </summary>
        private static CountingProcessor AddCounting(Window window, bool toRemove = false)
        {
            window.Select(window.Creators, "Counting processor");
            CountingProcessorCreator.NextToRemove = toRemove;
            Ui.Run(() => window.Add.PerformClick());
            lock (CountingProcessorCreator.Created) return CountingProcessorCreator.Created.Last();
        }

        private static object[] Chain(Window window)
        {
            // Items are copied into an array on the UI thread, so the snapshot stays fixed after
            // the list changes.
            return Ui.Run(() => window.Processors.Items.Cast<object>().ToArray());
        }

        private static void SetFileName(Control browseControl, string path)
        {
            // Sets the text of the first TextBox that Ui.Find returns inside the browse control.
            Ui.Run(() => Ui.Find<TextBox>(browseControl).Text = path);
        }

        [Fact]
        public void ProcessorsAreAddedRemovedClearedAndActivated()
        {
            var window = Window.Open();
            try
            {
                var first = AddCounting(window);
                var second = AddCounting(window);
                var third = AddCounting(window);
                Assert.Equal(new object[] { first, second, third }, Chain(window));
                // Clear is enabled only while the chain holds something. The end of this test
                // checks that it turns off again.
                Assert.True(Ui.Run(() => window.Clear.Enabled));

                // the recorder's overwrite prompt answered No: Create gives null, nothing is added
                var existing = Path.GetTempFileName();
                // Path.GetTempFileName has already created the file, so the recorder finds an
                // existing file and asks before overwriting it.
                window.Select(window.Creators, "Frame recorder");
                SetFileName(window.CreatorPanel, existing);
                // Post rather than Run, because the click opens a modal prompt and the test thread
                // must stay free to answer it.
                Ui.Post(() => window.Add.PerformClick());
                Assert.Equal("Yes No Override", Ui.Answer(DialogResult.No));
                // The chain is checked only after every modal form is gone, so the Add handler has
                // finished.
                Ui.WaitFor(() => Application.OpenForms.Cast<Form>().All(f => !f.Modal));
                Assert.Equal(3, Chain(window).Length);
                File.Delete(existing);

                Ui.Run(() => window.Processors.SelectedIndex = 1);
                // The panel holding Activate stays disabled here because nothing is running yet.
                // The run test activates only after Start.
                Assert.False(Ui.Run(() => window.Activate.Parent.Enabled));
                Ui.Run(() => window.Remove.PerformClick());
                Assert.True(second.IsDisposed);
                Assert.Equal(new object[] { first, third }, Chain(window));
                // Removing index 1 from [first, second, third] leaves [first, third], and the
                // selection stays at 1, which is now third. Removing third then leaves [first],
                // and the selection falls back to 0.
                Assert.Equal(1, Ui.Run(() => window.Processors.SelectedIndex));
                Ui.Run(() => window.Remove.PerformClick());
                Assert.Equal(0, Ui.Run(() => window.Processors.SelectedIndex));

                Ui.Run(() => window.Clear.PerformClick());
                Assert.Empty(Chain(window));
                // Clear disposes the processors it drops, just as Remove did for second.
                Assert.True(first.IsDisposed);
                Assert.False(Ui.Run(() => window.Clear.Enabled));
            }
            finally
            {
                window.CloseAndWait();
            }
        }

        [Fact]
        public void RunFeedsEveryProcessorAndStopDropsThoseToRemove()
        {
            var window = Window.Open();
            var staying = AddCounting(window);
            var leaving = AddCounting(window, true);
            // The live provider is selected after the processors are added, so both processors are
            // in the chain when Start runs.
            window.Select(window.Providers, "Ot2020 device (live)");
            Ui.Run(() => window.StartButton.PerformClick());
            Assert.EndsWith(": Started", Ui.Status(window));
            Ui.WaitFor(() => staying.Count >= 2 && leaving.Count >= 2);
            Assert.Contains("128x32 images", Ui.Status(window));
            // Setting.Data holds one entry. Its FrameSize of 4096 is 128 × 32, which matches the
            // "128x32 images" status and the 4096-byte first data block checked below.
            var meta = Assert.Single(staying.Setting.Data);
            Assert.Equal(4096u, meta.FrameSize);
            Assert.Equal(128, Assert.IsType<ImageSetting>(meta.Setting).Width);
            Assert.Same(staying.Setting, leaving.Setting);
            Assert.Equal(4096, staying.Frames[0].Data[0].Length);
            // Start stays disabled while the run is going, so it cannot be started twice.
            Assert.False(Ui.Run(() => window.StartButton.Enabled));
            Ui.Run(() => window.Processors.SelectedIndex = 1);
            // Activation works during a run. Index 1 is leaving, the second processor added.
            Ui.Run(() => window.Activate.PerformClick());
            Assert.Equal(1, leaving.Activated);

            Ui.Run(() => window.StopButton.PerformClick());
            Assert.EndsWith(": Stopped", Ui.Status(window));
            Assert.Equal(new object[] { staying }, Chain(window));
            // On Stop, every processor in the chain gets Stop, but only the one whose ToRemove is
            // true leaves the chain.
            Assert.Equal(1, leaving.Stopped);
            var count = staying.Count;
            // If the count is still the same after 200 ms, no frames kept arriving after Stop.
            Thread.Sleep(200);
            Assert.Equal(count, staying.Count);

            window.CloseAndWait();
            // Closing the window disposes the processors still in its chain.
            Assert.True(staying.IsDisposed);
        }

        [Fact]
        public void FramesAreRecordedToAFileAndPlayedBack()
        {
            // A GUID name keeps repeated runs from colliding and avoids the overwrite prompt.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".frames");
            var window = Window.Open();
            try
            {
                // an empty path is refused
                window.Select(window.Creators, "Frame recorder");
                // A single space counts as an empty path. The error box is answered OK, and the
                // status then ends in ": Null path.".
                SetFileName(window.CreatorPanel, " ");
                Ui.Post(() => window.Add.PerformClick());
                Ui.Answer(DialogResult.OK);
                Ui.WaitFor(() => Ui.Status(window).EndsWith(": Null path."));
                Assert.Empty(Chain(window));

                SetFileName(window.CreatorPanel, path);
                Ui.Run(() => window.Add.PerformClick());
                // The recorder's display text carries the chosen path after "Save to: ".
                Assert.Equal("Frame recorder - Save to: " + path, Chain(window).Single().ToString());
                var watching = AddCounting(window);
                window.Select(window.Providers, "Ot2020 device (live)");
                Ui.Run(() => window.StartButton.PerformClick());
                Ui.WaitFor(() => watching.Count >= 3);
                Ui.Run(() => window.StopButton.PerformClick());
                // After Stop only watching remains, so the recorder was dropped from the chain.
                Assert.Equal(new object[] { watching }, Chain(window));

                var recorded = new FileRecordHelper("frames");
                recorded.OpenRead(path, out var information);
                Assert.True(recorded.FrameCount >= 3);
                recorded.Read(0, out var firstFrame);
                recorded.Close();
                // Frame 0 in the file equals the first frame watching saw, so recording began with
                // the same frame.
                Assert.Equal(watching.Frames[0].Data[0], firstFrame);

                window.Select(window.Providers, "Frame record player");
                // The player's navigator is the first control in the provider panel. Its file box
                // and playback controls are found inside it.
                var navigator = Ui.Run(() => window.ProviderPanel.Controls[0]);
                SetFileName(navigator, path);
                var played = watching.Count;
                Ui.Run(() => window.StartButton.PerformClick());
                // Starting playback feeds exactly one frame, which the next line checks is frame 0
                // of the file.
                Ui.WaitFor(() => watching.Count == played + 1);
                Assert.Equal(firstFrame, watching.Frames[played].Data[0]);
                // The setting is read back from the file and keeps the 128-pixel width of the
                // image it was recorded from.
                Assert.Equal(128, watching.Setting.Data[0].Setting is ImageSetting image ? image.Width : 0);

                var shown = Ui.Run(() => Ui.Find<Galdetix.Controls.GrayImagePanel>(navigator));
                Assert.Equal(new System.Drawing.Size(128, 32), Ui.Run(() => shown.Size));
                var slider = Ui.Run(() => Ui.Find<TrackBar>(navigator));
                Ui.Run(() => slider.Value = 1);
                Ui.Run(() => Ui.Find<Button>(navigator, b => b.Text == ">").PerformClick());
                // Start accounted for played + 1. Moving the slider to 1 and clicking ">" must
                // account for the other two frames, and the last one must be frame 2 of the file.
                Assert.Equal(played + 3, watching.Count);
                recorded.OpenRead(path, out information);
                recorded.Read(2, out var thirdFrame);
                recorded.Close();
                Assert.Equal(thirdFrame, watching.Frames.Last().Data[0]);

                Ui.Run(() => window.StopButton.PerformClick());
                // After Stop, the navigator no longer contains a TrackBar.
                Assert.Null(Ui.Run(() => Ui.Find<TrackBar>(navigator)));
            }
            finally
            {
                // The window is closed before the delete, and the delete runs even when an
                // assertion failed.
                window.CloseAndWait();
                File.Delete(path);
            }
        }
    }
}
