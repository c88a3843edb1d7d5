/*
 * Exercises TrackerManager against a local TrackerListServer. The tests check what it saves to
 * Domain.txt, what GetTrackers returns, what it logs through the Log list, and on which thread it
 * resolves host names. Each test gets a new manager whose log callback appends to Log, and the
 * manager is disposed before the base cleanup runs. Failures come from fetching from a server that
 * is already disposed. The auto-fetch timer is reached by reflection so that a tick can run at
 * once.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace EasyFirewall.Tests
{
    public class TrackerManagerTests : TestSupport
    {
        private readonly TrackerManager trackerManager;

        public TrackerManagerTests()
        {
            trackerManager = new TrackerManager(Log.Add);
        }

        public override void Dispose()
        {
            trackerManager.Dispose();
            base.Dispose();
        }

        [Fact]
        public async Task FetchTrackers_ParsesResolvesAndSavesTheList()
        {
            using (var server = new TrackerListServer(
                "http://localhost:6969/announce\r\nhttp://localhost:7070/announce\n10.20.30.40\nnot a tracker\n"))
            {
                await trackerManager.FetchTrackers(server.Url);
            }

            // Two saved lines show that both localhost URLs merged into one entry and that the
            // non-tracker line was dropped.
            Assert.Equal(2, File.ReadAllLines(DomainFile).Length);
            var trackers = trackerManager.GetTrackers();
            var localhost = trackers.Single(t => t.Domain == "localhost");
            Assert.Equal("http", localhost.Protocol);
            Assert.Equal(new[] { 6969, 7070 }, localhost.Ports.OrderBy(p => p));
            // Contains rather than Equal, because localhost may also resolve to other addresses
            // such as ::1.
            Assert.Contains("127.0.0.1", localhost.IpAddresses);
            var bareIp = trackers.Single(t => t.Domain == "10.20.30.40");
            Assert.Equal("ip", bareIp.Protocol);
            Assert.Equal(new[] { "10.20.30.40" }, bareIp.IpAddresses);
            // A bare address is kept under protocol ip, with itself as its only address and no
            // ports.
            Assert.Empty(bareIp.Ports);
        }

        /// <summary>
        /// Post only queues each callback, and the test loop runs the queue on the test thread.
        /// Send is not overridden.
        /// </summary>
        private sealed class QueueContext : SynchronizationContext
        {
            public readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();

            public override void Post(SendOrPostCallback callback, object state) => Queue.Add(() => callback(state));
        }

        [Fact]
        public void FetchTrackers_ResolvesTheHostsOffTheUIThread()
        {
            Thread resolvingThread = null;
            // Records the thread that is running when the resolving success message is logged.
            var manager = new TrackerManager(message => { if (message.StartsWith("成功解析")) resolvingThread = Thread.CurrentThread; });
            // Like the UI thread's, this context runs every continuation on this thread.
            var uiContext = new QueueContext();
            var previousContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(uiContext);
            try
            {
                using (var server = new TrackerListServer("http://localhost:6969/announce\n"))
                {
                    var fetch = manager.FetchTrackers(server.Url);
                    // Acts as the message loop. Each queued continuation runs on this thread, and
                    // the 20 ms timeout lets the loop check again whether the fetch has finished.
                    while (!fetch.IsCompleted)
                        if (uiContext.Queue.TryTake(out var continuation, 20))
                            continuation();
                }
            }
            finally
            {
                // Restored in finally, so a failing fetch does not leave the queue context
                // installed on the test thread.
                SynchronizationContext.SetSynchronizationContext(previousContext);
            }

            Assert.NotNull(resolvingThread);
            // Had the resolving run in a continuation posted to the context, it would have been on
            // this thread.
            Assert.NotEqual(Thread.CurrentThread, resolvingThread);
        }

        [Fact]
        public async Task FetchTrackers_LogsAndRethrowsAFailure_AndKeepsTheSavedList()
        {
            File.WriteAllLines(DomainFile, new[] { "tracker.test|http|80|10.1.1.1" });
            string url;
            // The server is disposed at once, so only its URL is kept and the fetch finds nothing
            // listening.
            using (var server = new TrackerListServer(""))
            {
                url = server.Url;
            }

            await Assert.ThrowsAnyAsync<System.Exception>(() => trackerManager.FetchTrackers(url));

            Assert.Contains(Log, line => line.StartsWith("抓取tracker列表失败"));
            // The one entry written before the fetch still loads, so a failed fetch leaves the
            // saved list as it was.
            Assert.Single(trackerManager.GetTrackers());
        }

        [Fact]
        public void AutoFetch_NeedsAUrl_StartsAndStops()
        {
            // A whitespace-only URL is rejected with a log message and starts nothing.
            trackerManager.StartAutoFetch(5, " ");
            trackerManager.StartAutoFetch(5, "http://127.0.0.1/trackers.txt");
            trackerManager.StopAutoFetch();

            // Only the last three log lines are compared, in order.
            Assert.Equal(new[] { "请先输入抓取URL", "已启动定时抓取，间隔 5 分钟", "已停止定时抓取" }, Log.Skip(Log.Count - 3));
        }

        [Fact]
        public void AutoFetch_AFailedFetchOnATickIsNotRethrown()
        {
            string url;
            using (var server = new TrackerListServer(""))
            {
                url = server.Url;
            }
            trackerManager.StartAutoFetch(1, url);
            // The private timer field is read by name, so renaming it makes GetField return null
            // and this line throw. Invoking the protected OnTick below runs the Tick handlers at
            // once, without waiting for the interval.
            var timer = typeof(TrackerManager).GetField("_fetchTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(trackerManager);

            // xunit waits for the tick's async void handler and fails the test on what it throws.
            typeof(System.Windows.Forms.Timer).GetMethod("OnTick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(timer, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void ClearTrackers_EmptiesTheList()
        {
            File.WriteAllLines(DomainFile, new[] { "tracker.test|http|80|10.1.1.1" });

            // Clearing empties what GetTrackers returns but leaves Domain.txt in place.
            trackerManager.ClearTrackers();

            Assert.Empty(trackerManager.GetTrackers());
            Assert.True(File.Exists(DomainFile));
        }
    }
}
