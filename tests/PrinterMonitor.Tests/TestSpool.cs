using System;
using System.IO;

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

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("SPOOL_DIR", null);
            try { System.IO.Directory.Delete(Directory, true); } catch (IOException) { }
        }
    }
}
