using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Analyzer.Tests
{
    /// <summary>
    /// One UI thread with its own message loop for every WinForms test, as an application has.
    /// </summary>
    internal static class Ui
    {
        private static readonly Control marshal = Start();

        private static Control Start()
        {
            Control control = null;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                control = new Control();
                control.CreateControl();
                var handle = control.Handle;
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            return control;
        }

        public static T Run<T>(Func<T> function)
        {
            return (T)marshal.Invoke(function);
        }

        public static void Run(Action action)
        {
            marshal.Invoke(action);
        }

        /// <summary>
        /// Queued without waiting, for an action that opens a modal box.
        /// </summary>
        public static void Post(Action action)
        {
            marshal.BeginInvoke(action);
        }

        public static void WaitFor(Func<bool> condition, int timeout = 10000)
        {
            var end = DateTime.Now.AddMilliseconds(timeout);
            while (!Run(condition))
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Waits for a modal box to open and closes it with the given result; returns the text of
        /// its controls and its title.
        /// </summary>
        public static string Answer(DialogResult result)
        {
            Form box = null;
            WaitFor(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal)) != null);
            return Run(() =>
            {
                var text = string.Join(" ", box.Controls.Cast<Control>().Select(c => c.Text).Concat(new[] { box.Text }));
                box.DialogResult = result;
                return text;
            });
        }

        public static T Find<T>(Control parent, Func<T, bool> match = null) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                if (child is T found && (match == null || match(found)))
                {
                    return found;
                }
                var inner = Find(child, match);
                if (inner != null)
                {
                    return inner;
                }
            }
            return null;
        }

        public static string Status(Form form)
        {
            return Run(() => Find<StatusStrip>(form).Items[0].Text);
        }
    }
}
