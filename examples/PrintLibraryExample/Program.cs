/*
 * A console walk through PrintJobListMonitor in a fixed order: the printer queries run once up
 * front, the handler is attached before StartMonitoringJobs, so the first report it gets is
 * already written, and the main thread then blocks on Console.ReadLine while reports are written
 * by the handler; DisposeObjects is the last call, made after Enter.
 */
using System;
using System.Collections;
using PrintLibrary;

namespace PrintLibraryExample
{
    /// <summary>
    /// Lists the printers, writes one printer's properties and settings, then writes each job list
    /// that PrintJobListMonitor reports until Enter is pressed.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            PrintJobListMonitor monitor = new PrintJobListMonitor();

            IList printers = monitor.GetListofPrinters();
            Console.WriteLine("Printers:");
            // The foreach casts each item to string, so an item that is not a string would throw
            // InvalidCastException.
            foreach (string name in printers)
                Console.WriteLine("  " + name);

            // With no printers the properties and settings are skipped, but job monitoring still
            // starts.
            if (printers.Count > 0)
            {
                // A command-line argument is not checked against the list, so an unknown name goes
                // to the queries as typed.
                string printer = args.Length > 0 ? args[0] : (string)printers[0];
                Console.WriteLine();
                Console.WriteLine("Properties of {0}:", printer);
                Console.Write(monitor.GetPrinterProperties(printer));
                foreach (PrinterSetting setting in monitor.GetPrinterSettings(printer))
                {
                    Console.WriteLine();
                    Console.WriteLine("Settings of {0}: driver {1}, port {2}, location {3}, default {4}, {5} dpi",
                        setting.Name, setting.DriverName, setting.PortName, setting.Location, setting.Default, setting.HorizontalResolution);
                }
            }

            monitor.OnJobStatusChange += (sender, e) =>
            {
                Console.WriteLine("{0:T} jobs:", DateTime.Now);
                foreach (PrintJob job in e.JobInfo)
                {
                    Console.WriteLine("  {0} {1}: {2} of {3} pages printed, status \"{4}\", {5} copies, duplex {6}",
                        job.JobId, job.Document, job.PagesPrinted, job.TotalPages, job.JobStatus, job.Copies, job.Duplex);
                }
            };
            monitor.StartMonitoringJobs();

            Console.WriteLine();
            Console.WriteLine("Watching print jobs; press Enter to stop.");
            Console.ReadLine();
            monitor.DisposeObjects();
        }
    }
}
