/*
 * A fixture starts stubs/maps_server.py with its own Argos data: 4.0 inactive and 4.1 active with
 * one app.ini file. All tests in the class share that process, while each test gets a new MWClient
 * and a cache folder inside the fixture's work folder. Download tests start the download and then
 * run the callbacks it posts, in order, on the test thread until a completion or failure event
 * fires. One test uses its own raw TCP responder instead of the script.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace LaunchPad.Tests
{
    /// <summary>
    /// Starts stubs/maps_server.py on a free port with sample data of its own.
    /// </summary>
    public class StandInServer : IDisposable
    {
        public readonly Process Process;
        public readonly string Url;
        /// <summary>
        /// Everything the fixture writes goes under this folder, including the cache the tests set,
        /// so Dispose removes it all in one step.
        /// </summary>
        public readonly string Work = Path.Combine(Path.GetTempPath(), "launchpad-tests-" + Guid.NewGuid().ToString("N"));

        public StandInServer()
        {
            var data = Path.Combine(Work, "data");
            // The layout is data/<application>/<version>/<files>, with versions.json giving each
            // version its GUID, the file to execute and whether it is active.
            Directory.CreateDirectory(Path.Combine(data, "Argos", "4.0"));
            Directory.CreateDirectory(Path.Combine(data, "Argos", "4.1"));
            File.WriteAllText(Path.Combine(data, "Argos", "4.1", "app.ini"), "version=4.1");
            File.WriteAllText(Path.Combine(data, "Argos", "versions.json"),
                "{\"4.0\": {\"ApplicationGuid\": \"g40\", \"Execute\": \"app.ini\", \"Active\": false},"
                + " \"4.1\": {\"ApplicationGuid\": \"g41\", \"Execute\": \"app.ini\", \"Active\": true}}");

            // Binding to port 0 makes the system pick a free port; the listener is stopped so that
            // the script can bind to that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The path climbs five levels from the test binary folder to reach the stubs folder,
            // so it depends on that build output layout.
            var script = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/maps_server.py"));
            Process = Process.Start(new ProcessStartInfo("python3",
                string.Format("\"{0}\" --port {1} --data \"{2}\" --launchpad-version 2.0", script, port, data))
                { UseShellExecute = false, RedirectStandardOutput = true });
            // Without this wait, the first request could reach the port before the script is
            // listening.
            Process.StandardOutput.ReadLine(); // the server says where it serves once it listens
            Url = "http://127.0.0.1:" + port;
        }

        public void Dispose()
        {
            Process.Kill();
            Directory.Delete(Work, true);
        }
    }

    /// <summary>
    /// IClassFixture creates one StandInServer for the whole class and disposes it after the last
    /// test.
    /// </summary>
    public class StandInServerTests : IClassFixture<StandInServer>
    {
        private readonly StandInServer server;
        private readonly MWClient client;

        public StandInServerTests(StandInServer server)
        {
            this.server = server;
            this.client = new MWClient(server.Url);
            // The cache sits under the fixture's work folder, so the fixture's Dispose deletes it.
            ApplicationCache.ServerMAPClientPathOverride = Path.Combine(server.Work, "cache");
        }

        [Fact]
        public void ServerPropertiesAndListsAreRead()
        {
            // "2.0" comes from the --launchpad-version argument given to the script.
            Assert.Equal("2.0", client.GetServerProperties()["launchpad_version"]);
            Assert.Equal(new[] { "Argos" }, client.ApplicationList());

            // Passing false lists only active versions, so 4.0 is left out; passing true returns
            // both.
            var active = client.ApplicationVersionList("Argos", false);
            Assert.Equal(new[] { "4.1" }, active.Select(v => v.Version));
            Assert.Equal("Argos", active[0].Name);
            Assert.Equal("g41", active[0].ApplicationGuid);
            Assert.Equal(2, client.ApplicationVersionList("Argos", true).Count);
        }

        [Fact]
        public void VersionFilesAreDownloadedAndPassValidation()
        {
            var app = client.ApplicationVersionList("Argos", false)[0];
            app.Files = client.ListFilesForApplicationVersion(app);
            var done = new ManualResetEvent(false);
            client.DownloadComplete += (s, e) => done.Set();

            // The files go into the cache folder that Validate reads, so validation checks the
            // downloaded bytes against the CRC-32 values the server listed.
            Assert.True(RunEventsInOrderUntil(done, () => client.DownloadAppResourceFiles(
                app, ApplicationCache.getMapClientResourceFolder(app.Name, app.Version, app.ApplicationGuid))));
            Assert.True(app.Validate());
        }

        [Fact]
        public void FileOfUnknownLengthGivesNoPercentOutOfRange()
        {
            // a server that sends no Content-Length and ends the file by closing the connection
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The handler serves a single connection and then closes it.
            listener.AcceptTcpClientAsync().ContinueWith(accepted =>
            {
                using (var connection = accepted.Result)
                using (var reader = new StreamReader(connection.GetStream()))
                {
                    // Reading up to the blank line consumes the whole request header before the
                    // reply is sent.
                    while (reader.ReadLine().Length > 0) { }
                    // HTTP/1.0 with no Content-Length leaves the body length unknown until the
                    // connection closes.
                    var reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\n\r\nversion=4.1");
                    connection.GetStream().Write(reply, 0, reply.Length);
                }
            });
            var unknownLength = new MWClient("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            var percents = new List<int>();
            var done = new ManualResetEvent(false);
            unknownLength.DownloadProgressChanged += (s, e) => percents.Add(e.GetPercent());
            unknownLength.DownloadComplete += (s, e) => done.Set();

            Assert.True(RunEventsInOrderUntil(done, () => unknownLength.DownloadAppResourceFiles("Argos", "4.1",
                new[] { new AppResourceFile { Name = "app.ini" } }.ToList(), Path.Combine(server.Work, "unknown"))));
            listener.Stop();
            // Every reported percent must stay between 0 and 100 even though no total length was
            // known.
            Assert.All(percents, percent => Assert.InRange(percent, 0, 100));
        }

        [Fact]
        public void MissingFileRaisesDownloadFailed()
        {
            Exception error = null;
            var failed = new ManualResetEvent(false);
            // The server has no such file, so its error reply should reach this handler as a
            // WebException.
            client.DownloadFailed += (s, e) => { error = e.GetError(); failed.Set(); };

            Assert.True(RunEventsInOrderUntil(failed, () => client.DownloadAppResourceFiles("Argos", "4.1",
                new[] { new AppResourceFile { Name = "missing.dll" } }.ToList(), Path.Combine(server.Work, "out"))));
            Assert.IsType<WebException>(error);
        }

        [Fact]
        public void FileNameLeadingOutsideIsRefusedBeforeAnyRequest()
        {
            var folder = Path.Combine(server.Work, "refused");
            // The first name is valid, but the whole list is checked before any request is made.
            var files = new[] { new AppResourceFile { Name = "app.ini" }, new AppResourceFile { Name = "../../evil.exe" } }.ToList();

            Assert.Throws<ArgumentException>(() => client.DownloadAppResourceFiles("Argos", "4.1", files, folder));
            // The target folder is not even created when any name is refused.
            Assert.False(Directory.Exists(folder));
        }

        /// <summary>
        /// Runs the download events one at a time on the test thread, in the order they were
        /// posted, as the launcher window's message loop does.
        /// </summary>
        private static bool RunEventsInOrderUntil(WaitHandle finished, Action start)
        {
            // Callbacks that the download posts to the current context are queued here rather than
            // run on other threads.
            var context = new InOrderContext();
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                start();
                Action next;
                // The loop runs one posted callback at a time until the wait handle is set. It
                // gives up when nothing is posted for 10 seconds, in which case the method returns
                // false.
                while (!finished.WaitOne(0) && context.Posted.TryTake(out next, 10000))
                    next();
                return finished.WaitOne(0);
            }
            finally
            {
                // The context is cleared so that later tests on this thread do not post into a
                // queue nobody drains.
                SynchronizationContext.SetSynchronizationContext(null);
            }
        }

        private class InOrderContext : SynchronizationContext
        {
            /// <summary>
            /// A BlockingCollection with no backing store given is a FIFO queue, so callbacks run
            /// in the order they were posted.
            /// </summary>
            public readonly BlockingCollection<Action> Posted = new BlockingCollection<Action>();

            /// <summary>
            /// Only Post is overridden, so callbacks are queued rather than run immediately.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                Posted.Add(() => d(state));
            }
        }
    }
}
