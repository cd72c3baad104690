/*
 * Tests QueueProcessorHelper, which hands pushed items to a callback on a background thread. Items
 * run one at a time in push order. Dispose discards items still queued but waits for the one in
 * progress. The result lists are read only after the helper is disposed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Galdetix.Helpers;
using Xunit;

namespace Helpers.Tests
{
    public class QueueProcessorHelperTests
    {
        [Fact]
        public void ItemsAreProcessedInPushOrderOnOneBackgroundThread()
        {
            var processed = new List<int>();
            var threads = new HashSet<int>();
            var done = new ManualResetEventSlim();
            using (var helper = new QueueProcessorHelper<int>(item =>
            {
                processed.Add(item);
                threads.Add(Thread.CurrentThread.ManagedThreadId);
                if (item == 99)
                {
                    done.Set();
                }
            }))
            {
                for (var i = 0; i < 100; i++)
                {
                    helper.Push(i);
                }
                // The callback signals after the last item; the wait is bounded to five seconds so
                // a stalled worker fails the test instead of hanging it.
                Assert.True(done.Wait(5000));
            }
            Assert.Equal(Enumerable.Range(0, 100), processed);
            // Every item ran on the same thread, and that thread is not the test's own.
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, Assert.Single(threads));
        }

        [Fact]
        public void DisposeDropsWhatIsQueuedAndWaitsForTheRunningItem()
        {
            var processed = new List<string>();
            var started = new ManualResetEventSlim();
            var gate = new ManualResetEventSlim();
            var helper = new QueueProcessorHelper<string>(item =>
            {
                started.Set();
                gate.Wait();
                processed.Add(item);
            });
            helper.Push("running");
            Assert.True(started.Wait(5000));
            helper.Push("queued 1");
            helper.Push("queued 2");

            var disposing = new Thread(helper.Dispose);
            disposing.Start();
            // Dispose is still blocked after 500 ms because the running item is waiting on the
            // gate.
            Assert.False(disposing.Join(500));
            gate.Set();
            Assert.True(disposing.Join(5000));
            // The two queued items were dropped once Dispose began.
            Assert.Equal(new[] { "running" }, processed);
            // A second Dispose on a helper that is already disposed does not throw.
            helper.Dispose();
        }
    }
}
