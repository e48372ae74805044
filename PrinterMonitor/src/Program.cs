/*
 * Checks the command line, starts the shared Watcher with those arguments and keeps it running
 * until Enter is read, then stops it and exits with code 0.
 */
using System;

namespace PrinterMonitor
{
    /// <summary>
    /// Starts the monitor: PrinterMonitor appDirectory uploadUrl email passhash [encrypt].
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // The arguments must be exactly four, or five with the literal "encrypt" last;
            // anything else prints the usage line and exits with code 2.
            if (args.Length < 4 || args.Length > 5 || (args.Length == 5 && args[4] != "encrypt"))
            {
                Console.Error.WriteLine("usage: PrinterMonitor <appDirectory> <uploadUrl> <email> <passhash> [encrypt]");
                return 2;
            }

            // The encrypt flag is true only when the fifth argument is present, which by the check
            // above means it is "encrypt".
            Watcher.Instance.Start(args[0], args[1], args[2], args[3], null, args.Length == 5);
            Console.WriteLine("Monitoring print jobs; press Enter to stop.");
            Console.ReadLine();
            Watcher.Instance.Stop();
            return 0;
        }
    }
}
