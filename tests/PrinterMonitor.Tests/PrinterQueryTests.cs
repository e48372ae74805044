/*
 * Each test gets its own TestSpool, which points SPOOL_DIR at a fresh folder, and a monitor whose
 * queries are answered from that folder; printers are written as Name-only files or copied from
 * the repository's sample. The tests check the name list, the typed settings of a known printer,
 * the property listing, and that an unknown name gives an empty result.
 */
using System;
using System.IO;
using System.Linq;
using PrintLibrary;
using Xunit;

namespace PrinterMonitor.Tests
{
    /// <summary>
    /// The printer queries of PrintJobListMonitor, answered from a spool folder.
    /// </summary>
    public class PrinterQueryTests : IDisposable
    {
        private readonly TestSpool spool = new TestSpool();
        private readonly PrintJobListMonitor monitor = new PrintJobListMonitor();

        public void Dispose()
        {
            spool.Dispose();
        }

        /// <summary>
        /// Copies the sample printer of stubs/spool, which has every property the queries read.
        /// </summary>
        private void AddSamplePrinter()
        {
            string directory = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binary folder until stubs/spool is found; if none exists,
            // GetDirectoryName reaches null and Path.Combine throws ArgumentNullException.
            while (!Directory.Exists(Path.Combine(directory, "stubs", "spool")))
                directory = Path.GetDirectoryName(directory);
            File.Copy(Path.Combine(directory, "stubs", "spool", "Win32_Printer", "Office"), Path.Combine(spool.Directory, "Win32_Printer", "Office"));
        }

        [Fact]
        public void GetListofPrintersGivesEveryPrinterName()
        {
            spool.AddPrinter("Office");
            spool.AddPrinter("Lab, 2");

            // The monitor's order is not asserted, so names are sorted first; the comma checks
            // that such a name comes back whole.
            Assert.Equal(new[] { "Lab, 2", "Office" }, monitor.GetListofPrinters().Cast<string>().OrderBy(n => n));
        }

        [Fact]
        public void GetPrinterSettingsGivesTypedValuesAndNothingForAnUnknownName()
        {
            AddSamplePrinter();

            // Asked as "office" for a printer named Office, so the lookup must ignore case.
            PrinterSetting setting = monitor.GetPrinterSettings("office").Single();
            Assert.Equal("Office", setting.Name);
            Assert.Equal(3140, setting.Attributes);
            Assert.Equal((short)3, setting.PrinterStatus);
            Assert.Equal((short)2, setting.DetectedErrorState);
            Assert.True(setting.Default);
            // WMI's uint16 arrays are read as short[], so only the length and items are compared.
            Assert.Equal(4, setting.Capabilities.Length);
            Assert.Equal((short)5, setting.Capabilities[3]);
            Assert.Equal(new[] { "A4", "A3", "Letter" }, setting.PrinterPaperNames);
            Assert.Equal(new DateTime(2026, 1, 5, 7, 0, 0), setting.StartTime);

            Assert.Empty(monitor.GetPrinterSettings("Nowhere"));
        }

        [Fact]
        public void GetPrinterPropertiesWritesALinePerArrayItemAndNothingForAnUnknownName()
        {
            AddSamplePrinter();

            string[] lines = monitor.GetPrinterProperties("Office").Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Contains("Name: Office", lines);
            Assert.Contains("WorkOffline: False", lines);
            // Each array item gets its own line; three items give three lines, in order.
            Assert.Equal(new[] { "PaperSizesSupported: 7", "PaperSizesSupported: 8", "PaperSizesSupported: 9" }, lines.Where(l => l.StartsWith("PaperSizesSupported")));

            Assert.Equal(string.Empty, monitor.GetPrinterProperties("Nowhere"));
        }
    }
}
