/*
 * Runs the singleton Watcher against a temporary spool folder and a local HTTP listener, then
 * checks what it records in its store and what it uploads. The fixture starts the listener thread,
 * then the Watcher, then opens its own store on the same app directory. Because the fixture is
 * shared across tests, any test that stops or restarts the Watcher restarts it unencrypted before
 * finishing. Each test prints under its own document name, since upload bodies accumulate for the
 * whole class.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using PrinterMonitor.Storage;
using Xunit;

namespace PrinterMonitor.Tests
{
    /// <summary>
    /// One Start of the single Watcher, with a spool folder and an upload server of the tests' own.
    /// </summary>
    public sealed class WatcherFixture : IDisposable
    {
        /// <summary>
        /// Serves the upload URL on a background thread; closing it in Dispose ends that thread.
        /// </summary>
        private readonly HttpListener listener = new HttpListener();
        private readonly PrintJobModel store;

        public TestSpool Spool { get; private set; }
        public string AppDirectory { get; private set; }
        public string Url { get; private set; }
        /// <summary>
        /// The status the server answers with; an error keeps the uploaded jobs in the store.
        /// </summary>
        public HttpStatusCode Answer = HttpStatusCode.InternalServerError;
        /// <summary>
        /// Every request body in arrival order, never cleared, so lookups search all uploads so
        /// far.
        /// </summary>
        public ConcurrentQueue<string> Bodies = new ConcurrentQueue<string>();
        /// <summary>
        /// The server answers once this is set; reset, it holds each upload for up to 30 seconds.
        /// </summary>
        public ManualResetEventSlim Gate = new ManualResetEventSlim(true);

        public WatcherFixture()
        {
            Spool = new TestSpool();
            Spool.AddPrinter("Front");
            AppDirectory = Path.Combine(Path.GetTempPath(), "pm-app-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(AppDirectory);

            // Binding to port 0 makes the OS pick a free loopback port, which is read back and
            // released so the HttpListener can claim it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Url = string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)free.LocalEndpoint).Port);
            free.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();

            Start(false);
            store = new PrintJobModel(AppDirectory);
        }

        public void Start(bool encrypt)
        {
            Watcher.Instance.Start(AppDirectory, Url, "alice@example.com", "5f4dcc3b", null, encrypt);
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext throws HttpListenerException once the listener is closed, which
                    // is how Serve exits.
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                using (StreamReader reader = new StreamReader(context.Request.InputStream))
                {
                    Bodies.Enqueue(reader.ReadToEnd());
                }
                // While Gate is reset the response is withheld for up to 30 seconds, keeping the
                // Watcher's upload pending.
                Gate.Wait(TimeSpan.FromSeconds(30));
                context.Response.StatusCode = (int)Answer;
                context.Response.Close();
            }
        }

        /// <summary>
        /// The documents in the Watcher's store, read through a connection of the test's own.
        /// </summary>
        public printJob[] StoredJobs()
        {
            return store.GetJobs().ToArray();
        }

        public void Dispose()
        {
            // Stops the Watcher before closing the listener so no further uploads hit a closed
            // server.
            Watcher.Instance.Stop();
            listener.Close();
            Spool.Dispose();
        }
    }

    /// <summary>
    /// Recording and uploading through Watcher as the start uses it. Uploads are tried every 30
    /// seconds, so the upload tests wait for a tick.
    /// </summary>
    public class WatcherTests : IClassFixture<WatcherFixture>
    {
        /// <summary>
        /// Wait limit for upload tests, set above the 30-second upload period.
        /// </summary>
        private const int Tick = 40;
        private readonly WatcherFixture fixture;

        public WatcherTests(WatcherFixture fixture)
        {
            this.fixture = fixture;
            // xUnit builds a new test class instance per test while sharing the fixture, so this
            // restores the error answer that earlier tests may have changed.
            fixture.Answer = HttpStatusCode.InternalServerError;
        }

        private bool Stored(string document)
        {
            return fixture.StoredJobs().Any(j => j.document_filename == document);
        }

        private XElement UploadedJob(string document)
        {
            // Each body is parsed as XML whose root holds printJobs/printJob elements and a user
            // element; the first job with a matching document_filename is returned.
            return fixture.Bodies.Select(XElement.Parse).SelectMany(b => b.Element("printJobs").Elements("printJob"))
                .FirstOrDefault(j => (string)j.Element("document_filename") == document);
        }

        [Fact]
        public void PrintedJobIsUploadedWithItsFieldsAndLeavesTheStoreAfter200()
        {
            fixture.Answer = HttpStatusCode.OK;
            fixture.Spool.Print("Front", "upload.pdf", 2, copies: 3, color: "Color");

            Assert.True(TestSpool.Eventually(() => UploadedJob("upload.pdf") != null, Tick));
            XElement job = UploadedJob("upload.pdf");
            Assert.Equal("Front", (string)job.Element("printer_name"));
            Assert.Equal("2", (string)job.Element("pages"));
            Assert.Equal("3", (string)job.Element("copies"));
            Assert.Equal("true", (string)job.Element("is_color"));
            Assert.Equal("A4", (string)job.Element("page_format"));
            Assert.Equal(@"\\host\alice", (string)job.Element("full_username"));
            // Parent.Parent climbs from printJob through printJobs to the root, where the user
            // element sits.
            Assert.Equal("alice@example.com", (string)job.Parent.Parent.Element("user").Element("email"));
            Assert.True(TestSpool.Eventually(() => !Stored("upload.pdf"), 5));
        }

        [Fact]
        public void UploadAnsweredWithAnErrorKeepsTheJobs()
        {
            fixture.Spool.Print("Front", "kept.pdf", 1);

            Assert.True(TestSpool.Eventually(() => UploadedJob("kept.pdf") != null, Tick));
            // Gives the Watcher time to handle the error answer before checking that the job is
            // still stored.
            Thread.Sleep(500);
            Assert.True(Stored("kept.pdf"));
        }

        [Fact]
        public void JobStoredWhileAnUploadIsUnderwayIsNotDeletedWithIt()
        {
            fixture.Answer = HttpStatusCode.OK;
            // Holding the answer keeps the upload of later.pdf in flight while another job is
            // recorded.
            fixture.Gate.Reset();
            try
            {
                fixture.Spool.Print("Front", "later.pdf", 1);
                Assert.True(TestSpool.Eventually(() => UploadedJob("later.pdf") != null, Tick));
                // A job with a lower id, started earlier, finishes while the upload waits for its
                // answer.
                fixture.Spool.Print("Front", "earlier.pdf", 1, jobId: 50);
                // The result is not asserted; this only waits for the second job to be stored
                // before the answer is released.
                TestSpool.Eventually(() => Stored("earlier.pdf"), 2);
            }
            finally
            {
                fixture.Gate.Set();
            }

            Assert.True(TestSpool.Eventually(() => !Stored("later.pdf"), 5));
            // earlier.pdf was stored after the upload was sent, so it must survive the 200 answer
            // even though its id, 50, is lower.
            Assert.True(TestSpool.Eventually(() => Stored("earlier.pdf"), 5));
        }

        [Fact]
        public void JobThatPrintedNoPagesIsNotStored()
        {
            fixture.Spool.Print("Front", "empty.pdf", 0);
            // The one-page job is a marker: once it is stored, the Watcher has had time to record
            // the empty job too.
            fixture.Spool.Print("Front", "control.pdf", 1);

            Assert.True(TestSpool.Eventually(() => Stored("control.pdf"), 5));
            Assert.False(Stored("empty.pdf"));
        }

        [Fact]
        public void WithEncryptTheStoredUserNameIsHashed()
        {
            Watcher.Instance.Stop();
            fixture.Start(true);
            try
            {
                fixture.Spool.Print("Front", "secret.pdf", 1);

                Assert.True(TestSpool.Eventually(() => Stored("secret.pdf"), 5));
                string username = fixture.StoredJobs().Single(j => j.document_filename == "secret.pdf").full_username;
                // In the expected form both the host and the user part are replaced by 40
                // lowercase hex digits, for example \\ followed by 40 hex, a backslash, and 40
                // more.
                Assert.Matches(@"^\\\\[0-9a-f]{40}\\[0-9a-f]{40}$", username);
            }
            finally
            {
                Watcher.Instance.Stop();
                // Restores the unencrypted Watcher that the other tests expect.
                fixture.Start(false);
            }
        }

        [Fact]
        public void AfterStopAPrintedJobIsNotStored()
        {
            Watcher.Instance.Stop();
            try
            {
                fixture.Spool.Print("Front", "stopped.pdf", 1);
                // With no Watcher running, a fixed pause stands in for the time a recording would
                // take.
                Thread.Sleep(500);

                Assert.False(Stored("stopped.pdf"));
            }
            finally
            {
                // The Watcher is already stopped here, so it only needs to be started again.
                fixture.Start(false);
            }
        }
    }
}
