using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PrintLibrary;

namespace PrinterMonitor.Tests
{
    /// <summary>
    /// A spool folder of the test's own, named by SPOOL_DIR while the test runs.
    /// </summary>
    public sealed class TestSpool : IDisposable
    {
        public string Directory { get; private set; }

        public TestSpool()
        {
            Directory = Path.Combine(Path.GetTempPath(), "pm-spool-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(Path.Combine(Directory, "Win32_Printer"));
            System.IO.Directory.CreateDirectory(Path.Combine(Directory, "Win32_PrintJob"));
            Environment.SetEnvironmentVariable("SPOOL_DIR", Directory);
        }

        /// <summary>
        /// Writes a printer instance: its Name and the given Property=Value lines.
        /// </summary>
        public void AddPrinter(string name, params string[] lines)
        {
            File.WriteAllText(Path.Combine(Directory, "Win32_Printer", name), "Name=" + name + "\n" + string.Join("\n", lines) + "\n");
        }

        /// <summary>
        /// Prints a job as the printer stand-in does: spooling, one page at a time, printed, then
        /// removed. Returns its JobId, the next one unless jobId gives it.
        /// </summary>
        public int Print(string printer, string document, int pages, int copies = 1, Duplexing duplex = Duplexing.Simplex, string color = "Monochrome", int jobId = 0)
        {
            int id = jobId > 0 ? jobId : Interlocked.Increment(ref nextJobId);
            WriteJob(printer, id, document, pages, 0, 8, copies, duplex, color);
            for (int page = 1; page <= pages; page++)
            {
                Thread.Sleep(200);
                WriteJob(printer, id, document, pages, page, 16, copies, duplex, color);
            }
            Thread.Sleep(200);
            WriteJob(printer, id, document, pages, pages, 128, copies, duplex, color);
            Thread.Sleep(200);
            File.Delete(Path.Combine(Directory, "Win32_PrintJob", id.ToString()));
            return id;
        }

        private static int nextJobId = 100;

        private void WriteJob(string printer, int id, string document, int pages, int printed, int status, int copies, Duplexing duplex, string color)
        {
            string temporary = Path.Combine(Directory, "job.tmp");
            File.WriteAllText(temporary, string.Format(
                "JobId={1}\nName={0}, {1}\nDocument={2}\nOwner=alice\nHostPrintQueue=\\\\host\nColor={7}\nPaperSize=A4\n" +
                "TotalPages={3}\nPagesPrinted={4}\nStatusMask={5}\nCopies={6}\nDuplex={8}\n",
                printer, id, document, pages, printed, status, copies, color, (int)duplex));
            string file = Path.Combine(Directory, "Win32_PrintJob", id.ToString());
            if (File.Exists(file))
                File.Replace(temporary, file, null);
            else
                File.Move(temporary, file);
        }

        /// <summary>
        /// Waits up to the given time for the condition to hold.
        /// </summary>
        public static bool Eventually(Func<bool> condition, int seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>
        /// SPOOL_DIR keeps naming the removed folder, so watchers still polling find it empty.
        /// </summary>
        public void Dispose()
        {
            try { System.IO.Directory.Delete(Directory, true); } catch (IOException) { }
        }
    }
}
