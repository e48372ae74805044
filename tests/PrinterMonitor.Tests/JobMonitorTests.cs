/*
 * Tests PrintJobListMonitor end to end. Each test gets a fresh TestSpool with an "Office" printer
 * and an already-started monitor. The monitor's job-list event turns every job into one text line
 * in a queue, so the assertions compare strings.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using PrintLibrary;
using Xunit;

namespace PrinterMonitor.Tests
{
    /// <summary>
    /// Job monitoring through PrintJobListMonitor, on the WMI and spooler stand-ins.
    /// </summary>
    public class JobMonitorTests : IDisposable
    {
        private readonly TestSpool spool = new TestSpool();
        private readonly PrintJobListMonitor monitor = new PrintJobListMonitor();
        /// <summary>
        /// Each job of each reported list, as it stood when the list was reported.
        /// </summary>
        private readonly ConcurrentQueue<string> reported = new ConcurrentQueue<string>();
        /// <summary>
        /// Counts raised job lists; the handler may run off the test thread, hence Interlocked and
        /// the ConcurrentQueue.
        /// </summary>
        private int lists;

        public JobMonitorTests()
        {
            spool.AddPrinter("Office");
            monitor.OnJobStatusChange += (sender, e) =>
            {
                Interlocked.Increment(ref lists);
                foreach (PrintJob job in e.JobInfo)
                {
                    // The line format is "Document Printed/Total Status copies=N duplex=D", so a
                    // status that formats as empty leaves two spaces before "copies".
                    reported.Enqueue(string.Format("{0} {1}/{2} {3} copies={4} duplex={5}",
                        job.Document, job.PagesPrinted, job.TotalPages, job.JobStatus, job.Copies, job.Duplex));
                }
            };
            monitor.StartMonitoringJobs();
        }

        public void Dispose()
        {
            // The monitor is torn down before the spool it watches.
            monitor.DisposeObjects();
            spool.Dispose();
        }

        [Fact]
        public void JobPrintedPageByPageIsReportedPrintedWithItsDevmode()
        {
            spool.Print("Office", "report.pdf", 3, copies: 2, duplex: Duplexing.Vertical);

            Assert.True(TestSpool.Eventually(() => reported.Contains("report.pdf 3/3 Printed copies=2 duplex=Vertical"), 5),
                string.Join("; ", reported));
            // An earlier list must have caught the job at page 1 of 3 with an empty status, with
            // copies and duplex already set.
            Assert.Contains("report.pdf 1/3  copies=2 duplex=Vertical", reported);
        }

        [Fact]
        public void JobOnAPrinterThatWasNotRegisteredIsReportedToNobody()
        {
            spool.AddPrinter("Lab");
            spool.Print("Lab", "unregistered.pdf", 1);
            // Lab is printed to first and Office second, so waiting for the Office job gives the
            // Lab job time to show up if it were reported.
            spool.Print("Office", "registered.pdf", 1);

            Assert.True(TestSpool.Eventually(() => reported.Any(r => r.StartsWith("registered.pdf 1/1 Printed")), 5));
            Assert.DoesNotContain(reported, r => r.StartsWith("unregistered.pdf"));
        }

        [Fact]
        public void NoJobListArrivesAfterDisposeObjects()
        {
            // Dispose calls DisposeObjects again later, so a second call must not fail.
            monitor.DisposeObjects();
            spool.Print("Office", "late.pdf", 1);
            Thread.Sleep(500);

            // Zero means not even an empty job list arrived during the 500 ms wait.
            Assert.Equal(0, lists);
        }
    }
}
