/*
 * Each test gets a fresh PrintJobModel over its own temporary folder, made in the constructor and
 * deleted in Dispose, since xUnit builds a new instance per test, so rows never carry over. The
 * tests check that a saved job reads back unchanged under a comma-decimal culture, that saving an
 * Id twice keeps only the last row, and that DeleteJobs removes Ids up to its argument and returns
 * how many.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using PrinterMonitor.Storage;
using Xunit;

namespace PrinterMonitor.Tests
{
    /// <summary>
    /// The store rules that recording and uploading rest on, on a real database in a temporary
    /// folder.
    /// </summary>
    public class PrintJobModelTests : IDisposable
    {
        /// <summary>
        /// The GUID in the name keeps each test instance's folder distinct.
        /// </summary>
        private readonly string directory = Path.Combine(Path.GetTempPath(), "pm-model-" + Guid.NewGuid().ToString("N"));
        private readonly PrintJobModel model;

        public PrintJobModelTests()
        {
            Directory.CreateDirectory(directory);
            model = new PrintJobModel(directory);
        }

        public void Dispose()
        {
            // Collecting and waiting for finalizers before the delete gives unreferenced objects a
            // chance to release files in the folder; a delete that still fails with IOException is
            // ignored, leaving the folder behind rather than failing the test.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            try { Directory.Delete(directory, true); } catch (IOException) { }
        }

        private static printJob Job(int id, string document = "report.pdf")
        {
            return new printJob
            {
                Id = id,
                document_filename = document,
                pages = 3,
                date_time = new DateTime(2026, 12, 13, 14, 15, 16),
                printer_name = "Office",
                is_color = true,
                full_username = @"\\host\alice",
                copies = 2,
                page_format = "A4"
            };
        }

        [Fact]
        public void SavedJobReadsBackWithEveryFieldUnderAnotherCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma and dates day-first, so a store that formatted
            // values with the current culture would not read them back equal.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                model.SaveJob(Job(7));
                printJob read = model.GetJobs().Single();

                Assert.Equal(7, read.Id);
                Assert.Equal("report.pdf", read.document_filename);
                Assert.Equal(3, read.pages);
                Assert.Equal(new DateTime(2026, 12, 13, 14, 15, 16), read.date_time);
                Assert.Equal("Office", read.printer_name);
                Assert.True(read.is_color);
                Assert.Equal(@"\\host\alice", read.full_username);
                Assert.Equal(2, read.copies);
                Assert.Equal("A4", read.page_format);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SavingTheSameIdAgainReplacesTheRow()
        {
            model.SaveJob(Job(5, "first.pdf"));
            model.SaveJob(Job(5, "second.pdf"));

            Assert.Equal(new[] { "second.pdf" }, model.GetJobs().Select(j => j.document_filename));
        }

        [Fact]
        public void DeleteJobsRemovesRowsUpToMaxIdAndKeepsLaterOnes()
        {
            model.SaveJob(Job(1));
            model.SaveJob(Job(2));
            model.SaveJob(Job(3));

            // Ids 1 and 2 are at or below 2, so the count is 2 and only Id 3 is left.
            Assert.Equal(2, model.DeleteJobs(2));
            Assert.Equal(new[] { 3 }, model.GetJobs().Select(j => j.Id));
        }
    }
}
