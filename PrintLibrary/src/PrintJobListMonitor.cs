/*
 * Watches the local print spooler and reports print jobs to subscribers, and also reads printer
 * details through WMI. StartMonitoringJobs first creates a PrinterHandles entry for each
 * Win32_Printer name in the printerHandles table, then wires the per-job handler and starts a WMI
 * watcher on Win32_PrintJob instance events. Each WMI event makes WmiEventHandler pull the pending
 * Win32 change notification for that job's printer, merge page, copy and duplex data with the WMI
 * job properties into printerJobsIdentifier, and raise the protected per-job event. That event's
 * handler stores the job in allPrinterJobsIdentifier and raises OnJobStatusChange with every job
 * held there. DisposeObjects closes the stored printer handles and stops the watcher.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;

namespace PrintLibrary
{
    /// <summary>
    /// Holds three tables that live for the whole monitoring session: printer handles by printer
    /// name, merged job state by job id, and the published job list by job id. StartMonitoringJobs
    /// must run before any job event can be handled, because WmiEventHandler drops events for
    /// printers it has no handle for.
    /// </summary>
    public class PrintJobListMonitor
    {
        #region Datamembers

        /// <summary>
        /// Win32 JOB_NOTIFY_TYPE value; an entry in the notification buffer is used only when its
        /// Type equals this, so printer-level entries that share field numbers are ignored.
        /// </summary>
        internal const ushort JOB_NOTIFY_TYPE = 1;
        /// <summary>
        /// Win32 job notification field numbers. DEVMODE carries a pointer to a DEVMODE structure,
        /// while STATUS, TOTAL_PAGES and PAGES_PRINTED carry plain numbers in the notify data.
        /// </summary>
        internal const ushort JOB_NOTIFY_FIELD_DEVMODE = 9;
        internal const ushort JOB_NOTIFY_FIELD_STATUS = 10;
        internal const ushort JOB_NOTIFY_FIELD_TOTAL_PAGES = 20;
        internal const ushort JOB_NOTIFY_FIELD_PAGES_PRINTED = 21;

        /// <summary>
        /// Win32 PRINTER_CHANGE_* bits returned in the change flags of
        /// FindNextPrinterChangeNotification; WmiEventHandler tests these to decide whether a
        /// notification concerns jobs at all.
        /// </summary>
        internal const int PRINTER_CHANGE_ADD_JOB = 0x00000100;
        internal const int PRINTER_CHANGE_SET_JOB = 0x00000200;
        internal const int PRINTER_CHANGE_DELETE_JOB = 0x00000400;
        internal const int PRINTER_CHANGE_WRITE_JOB = 0x00000800;
        /// <summary>
        /// The Win32 mask that combines the job bits above (0x0100 | 0x0200 | 0x0400 | 0x0800 lie
        /// inside 0xFF00).
        /// </summary>
        private const int PRINTER_CHANGE_JOB = 0x0000FF00;

        /// <summary>
        /// Holds the PrinterHandles object created last in StartMonitoringJobs; the table
        /// printerHandles is what the event handler and DisposeObjects read.
        /// </summary>
        PrinterHandles objPrinterHandles = null;

        /// <summary>
        /// Full Win32_Printer Name mapped to its PrinterHandles; WmiEventHandler looks it up with
        /// the part of the job Name before the first comma, so those two strings must match for a
        /// job's events to be processed.
        /// </summary>
        Hashtable printerHandles = new Hashtable();
        /// <summary>
        /// Job id mapped to the PrintJob last handed to subscribers, including the "Printed" status
        /// set in PrintJobListMonitor_OnPrintJobStatusChange; entries are only replaced, never
        /// removed here, so the published list holds every job seen since monitoring began.
        /// </summary>
        Hashtable allPrinterJobsIdentifier = new Hashtable();
        /// <summary>
        /// Job id mapped to the merged job state built by WmiEventHandler; later notifications for
        /// the same id are merged against this entry so that copies and page counts do not fall
        /// back to lower values.
        /// </summary>
        Hashtable printerJobsIdentifier = new Hashtable();

        /// <summary>
        /// Backing delegate for the public OnJobStatusChange event; null while nobody is
        /// subscribed, which is checked before each raise.
        /// </summary>
        PrinterJobStatusChanged callback;
        /// <summary>
        /// Backing delegate for the protected per-job event; StartMonitoringJobs subscribes
        /// PrintJobListMonitor_OnPrintJobStatusChange to it, which is how per-job updates become
        /// the full list callers receive.
        /// </summary>
        PrintJobStatusChanged statusChanged;

        /// <summary>
        /// Created and started by EventWatcherAsync; stays null until then, which is why
        /// DisposeObjects checks it before stopping.
        /// </summary>
        ManagementEventWatcher Watcher;

        #endregion

        #region Events

        /// <summary>
        /// Raised with the current list of print jobs whenever a job changes
        /// </summary>
        public event PrinterJobStatusChanged OnJobStatusChange
        {
            // Delegate.Combine appends the handler to the multicast delegate; Remove takes out its
            // last matching instance and leaves the field null when none remain.
            add { this.callback = (PrinterJobStatusChanged)System.Delegate.Combine(this.callback, value); }
            remove { this.callback = (PrinterJobStatusChanged)System.Delegate.Remove(this.callback, value); }
        }

        /// <summary>
        /// Raised once per job STATUS notification with that job's merged state; it feeds the list
        /// builder rather than outside callers.
        /// </summary>
        protected event PrintJobStatusChanged OnPrintJobStatusChange
        {
            add { this.statusChanged = (PrintJobStatusChanged)System.Delegate.Combine(this.statusChanged, value); }
            remove { this.statusChanged = (PrintJobStatusChanged)System.Delegate.Remove(this.statusChanged, value); }
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Runs for each WMI Win32_PrintJob instance event. It uses the event only to find the
        /// printer, then reads the detailed job data from the printer's Win32 change notification,
        /// and finally merges both into printerJobsIdentifier and raises the per-job event for each
        /// job STATUS entry found.
        /// </summary>
        private void WmiEventHandler(object sender, EventArrivedEventArgs e)
        {
            // Win32_PrintJob names have the form "printer, job id", so splitting on the comma
            // keeps the printer name; for example "OfficeLaser, 12" gives "OfficeLaser", which is
            // then the key into printerHandles.
            string printerName = ((ManagementBaseObject)e.NewEvent.Properties["TargetInstance"].Value)["Name"].ToString().Split(',')[0];
            IntPtr printerHandle = IntPtr.Zero;
            IntPtr hPrinterChange = IntPtr.Zero;

            // A printer added after StartMonitoringJobs ran has no entry, leaves printerHandle at
            // IntPtr.Zero and the event is ignored by the check below.
            if (printerHandles.ContainsKey(printerName))
            {
                PrinterHandles handles = (PrinterHandles)printerHandles[printerName];
                printerHandle = handles.PrinterHandle;
                hPrinterChange = handles.ChangeHandle;
            }

            if (printerHandle == IntPtr.Zero)
            {
                return;
            }

            // Options passed to FindNextPrinterChangeNotification through the PrinterHandles
            // wrapper, with Count set to 1.
            var PrinterNotifyOptions = new PRINTER_NOTIFY_OPTIONS();

            PrinterNotifyOptions.Count = 1;

            // Receives the PRINTER_CHANGE_* bits; starts at 0 so a call that sets nothing counts
            // as no job change.
            int change = 0;

            // On success this points to a spooler-allocated PRINTER_NOTIFY_INFO block that must be
            // released with FreePrinterNotifyInfo on every path that got a non-zero pointer.
            IntPtr rawPrinterNotifyInfo;

            // change receives the PRINTER_CHANGE_* flags, tested below.
            bool retValue = PrinterHandles.FindNextPrinterChangeNotification(hPrinterChange, out change, PrinterNotifyOptions, out rawPrinterNotifyInfo);


            // Return if nothing changed, or we have a null pointer

            if (!retValue || rawPrinterNotifyInfo == IntPtr.Zero)
            {
                // Nothing was allocated on this path, so there is nothing to free.
                return;
            }

            // Only continue for job related changes

            bool jobChanged = ((change & PRINTER_CHANGE_ADD_JOB) == PRINTER_CHANGE_ADD_JOB)
                || ((change & PRINTER_CHANGE_SET_JOB) == PRINTER_CHANGE_SET_JOB)
                || ((change & PRINTER_CHANGE_DELETE_JOB) == PRINTER_CHANGE_DELETE_JOB)
                || ((change & PRINTER_CHANGE_JOB) == PRINTER_CHANGE_JOB)
                || ((change & PRINTER_CHANGE_WRITE_JOB) == PRINTER_CHANGE_WRITE_JOB);

            // Notifications unrelated to jobs are discarded, but the buffer was allocated and is
            // released before returning.
            if (jobChanged == false)
            {
                PrinterHandles.FreePrinterNotifyInfo(rawPrinterNotifyInfo);
                return;
            }

            // Copies only the fixed header of PRINTER_NOTIFY_INFO; its Count tells how many
            // PRINTER_NOTIFY_INFO_DATA entries follow in the unmanaged block at the aData offset.
            PRINTER_NOTIFY_INFO pPrinterNotifyInfo = (PRINTER_NOTIFY_INFO)Marshal.PtrToStructure(rawPrinterNotifyInfo, typeof(PRINTER_NOTIFY_INFO));

            //
            // We have the structure. Next we need to get the pointer to the data buffer
            // so we can copy the array of PRINTER_NOTIFY_INFO_DATA structures contained
            //
            Int64 iPtr = (long)rawPrinterNotifyInfo + (long)Marshal.OffsetOf(typeof(PRINTER_NOTIFY_INFO), "aData");

            // Each entry is copied out one at a time, advancing by the managed size of the
            // structure; for example with the array at base + 16 and 32-byte entries, entry 2 is
            // read at base + 80. The address is kept as Int64 so the arithmetic holds for both
            // 32-bit and 64-bit pointers.
            PRINTER_NOTIFY_INFO_DATA[] pData = new PRINTER_NOTIFY_INFO_DATA[pPrinterNotifyInfo.Count];
            uint index;
            for (index = 0; index < pPrinterNotifyInfo.Count; index++)
            {
                pData[index] = (PRINTER_NOTIFY_INFO_DATA)Marshal.PtrToStructure((IntPtr)iPtr, typeof(PRINTER_NOTIFY_INFO_DATA));
                iPtr += Marshal.SizeOf(typeof(PRINTER_NOTIFY_INFO_DATA));
            }

            // These are declared once per buffer and set as entries are walked in array order, so
            // a STATUS entry sees the latest copies, duplex and page values that appeared earlier
            // in the same array.
            int totalPages = 0;
            int NoOfCopies = 0;
            int duplex = 0;
            int pages = 0;

            for (int count = 0; count < pData.Count(); count++)
            {
                // For numeric fields the value is read through cbBuf, which in the Win32
                // NOTIFY_DATA union shares storage with the first number of adwData.
                if (pData[count].Field == JOB_NOTIFY_FIELD_TOTAL_PAGES && pData[count].Type == JOB_NOTIFY_TYPE)
                    totalPages = (int)pData[count].NotifyData.Data.cbBuf;

                if (pData[count].Field == JOB_NOTIFY_FIELD_PAGES_PRINTED && pData[count].Type == JOB_NOTIFY_TYPE)
                    pages = (int)pData[count].NotifyData.Data.cbBuf;

                // For DEVMODE the union holds a pointer into the notification buffer, so the
                // structure is copied out here, before the buffer is freed at the end of the
                // method.
                if (pData[count].Field == JOB_NOTIFY_FIELD_DEVMODE && pData[count].Type == JOB_NOTIFY_TYPE)
                {
                    var devMode = (DEVMODE)Marshal.PtrToStructure(pData[count].NotifyData.Data.pBuf, typeof(DEVMODE));
                    NoOfCopies = devMode.dmCopies;
                    duplex = devMode.dmDuplex;
                }

                // A STATUS entry is the point where a job update is produced: the values collected
                // so far are merged into the stored job and the per-job event is raised.
                if (pData[count].Field == JOB_NOTIFY_FIELD_STATUS && pData[count].Type == JOB_NOTIFY_TYPE)
                {
                    // Starts as the spooler's job id from the notification; it is replaced by the
                    // WMI JobId below, and stays the spooler id only when reading the WMI
                    // properties throws first.
                    int jobID = (int)pData[count].Id;
                    // duplex is still 0 when no DEVMODE entry came before this STATUS entry. That
                    // is default(Duplexing), which the merge below treats as "not reported".
                    Duplexing duplexing = (Duplexing)duplex;

                    try
                    {
                        // The job properties come from the WMI event's TargetInstance, not from
                        // the notification entry, so every STATUS entry in one buffer builds its
                        // PrintJob from that same WMI job.
                        PrintJob pJob = ExtractPrintJobDetails((ManagementBaseObject)(e.NewEvent.Properties["TargetInstance"].Value));
                        jobID = pJob.JobId;

                        // A copies count of 0 means no DEVMODE was seen, so the WMI value is kept.
                        if (NoOfCopies > 0)
                        {
                            pJob.Copies = NoOfCopies;
                        }
                        // A first sighting stores the job as built; duplex here can be 0 when no
                        // DEVMODE entry preceded this STATUS entry.
                        if (!printerJobsIdentifier.ContainsKey(jobID))
                        {
                            pJob.Duplex = duplexing;
                            printerJobsIdentifier.Add(jobID, pJob);
                        }
                        else
                        {
                            // For a job already stored, copies, pages printed and total pages keep
                            // the larger of the stored and new values; for example stored Copies 3
                            // with a new WMI Copies 1 and no DEVMODE keeps 3.
                            PrintJob jobInfo = (PrintJob)printerJobsIdentifier[jobID];

                            if (jobInfo.Copies > pJob.Copies)
                            {
                                pJob.Copies = jobInfo.Copies;
                            }

                            if (jobInfo.PagesPrinted > pJob.PagesPrinted)
                            {
                                pJob.PagesPrinted = jobInfo.PagesPrinted;
                            }

                            if (jobInfo.TotalPages > pJob.TotalPages)
                            {
                                pJob.TotalPages = jobInfo.TotalPages;
                            }

                            // Duplex is taken from this notification only when one was reported,
                            // otherwise the stored setting is carried over.
                            if (duplexing != default(Duplexing))
                            {
                                pJob.Duplex = duplexing;
                            }
                            else
                            {
                                pJob.Duplex = jobInfo.Duplex;
                            }

                            // Hashtable.Add throws on an existing key, so the old entry is removed
                            // before the merged job is added under the same id.
                            printerJobsIdentifier.Remove(jobID);
                            printerJobsIdentifier.Add(jobID, pJob);
                        }

                        // The printed-page count from this notification is written after the merge
                        // above, so it replaces the stored value even when lower; it applies only
                        // when the job is stored, which the merge above ensures unless an
                        // exception interrupted it.
                        if (pages > 0)
                        {
                            if (printerJobsIdentifier.ContainsKey(jobID))
                            {
                                PrintJob jobInfo = (PrintJob)printerJobsIdentifier[jobID];
                                jobInfo.PagesPrinted = pages;
                                printerJobsIdentifier.Remove(jobID);
                                printerJobsIdentifier.Add(jobID, jobInfo);
                            }
                        }

                        // Same rule for the total page count from the notification: a positive
                        // value overwrites what the merge left.
                        if (totalPages > 0)
                        {
                            if (printerJobsIdentifier.ContainsKey(jobID))
                            {
                                PrintJob jobInfo = (PrintJob)printerJobsIdentifier[jobID];
                                jobInfo.TotalPages = totalPages;
                                printerJobsIdentifier.Remove(jobID);
                                printerJobsIdentifier.Add(jobID, jobInfo);
                            }
                        }
                    }
                    catch
                    {
                    }

                    // Reached even when the block above threw and was swallowed; the event then
                    // carries whatever state is already stored for jobID, and is skipped if
                    // nothing is stored yet.
                    if (statusChanged != null && printerJobsIdentifier.ContainsKey(jobID))
                    {
                        // The subscriber is PrintJobListMonitor_OnPrintJobStatusChange, wired in
                        // StartMonitoringJobs, which turns this single job into the list passed to
                        // OnJobStatusChange.
                        statusChanged(this, new PrintJobChangeEventArgs(jobID, (PrintJob)printerJobsIdentifier[jobID]));
                    }
                }
            }

            // The DEVMODE entries point into the buffer, so it is freed only after the walk.
            PrinterHandles.FreePrinterNotifyInfo(rawPrinterNotifyInfo);
        }
        #endregion

        #region Support methods

        /// <summary>
        /// Copies Win32_PrintJob properties onto a new PrintJob, each only when the property is not
        /// null, so absent properties leave the PrintJob's own defaults in place. Any conversion
        /// failure throws out of this method, and WmiEventHandler's catch then leaves the stored
        /// job unchanged for that notification.
        /// </summary>
        private PrintJob ExtractPrintJobDetails(ManagementBaseObject managementBaseObject)
        {
            PrintJob pJob = new PrintJob();

            // Convert.ToInt32 on the boxed WMI value; a value outside the Int32 range throws
            // OverflowException.
            if (managementBaseObject["JobId"] != null)
            {
                pJob.JobId = Convert.ToInt32(managementBaseObject["JobId"]);
            }

            if (managementBaseObject["Caption"] != null)
            {
                pJob.Caption = managementBaseObject["Caption"].ToString();
            }

            if (managementBaseObject["Color"] != null)
            {
                pJob.Color = managementBaseObject["Color"].ToString();
            }

            if (managementBaseObject["DataType"] != null)
            {
                pJob.DataType = managementBaseObject["DataType"].ToString();
            }

            if (managementBaseObject["Description"] != null)
            {
                pJob.Description = managementBaseObject["Description"].ToString();
            }

            if (managementBaseObject["Document"] != null)
            {
                pJob.Document = managementBaseObject["Document"].ToString();
            }

            if (managementBaseObject["DriverName"] != null)
            {
                pJob.DriverName = managementBaseObject["DriverName"].ToString();
            }

            if (managementBaseObject["HostPrintQueue"] != null)
            {
                pJob.HostPrintQueue = managementBaseObject["HostPrintQueue"].ToString();
            }

            // A job without an install date gets today's date rather than DateTime's default.
            if (managementBaseObject["InstallDate"] != null)
            {
                pJob.InstallDate = Convert.ToDateTime(managementBaseObject["InstallDate"]);
            }
            else
            {
                pJob.InstallDate = DateTime.Today;
            }

            // JobStatus is always set, to an empty string when WMI has none, so later code can
            // compare it without a null check.
            if (managementBaseObject["JobStatus"] != null)
            {
                pJob.JobStatus = managementBaseObject["JobStatus"].ToString();
            }
            else
            {
                pJob.JobStatus = string.Empty;
            }

            // Keeps only the printer part of "printer, job id"; a name without a comma is kept
            // whole, and a missing name gives an empty string.
            string name = string.Empty;
            if (managementBaseObject["Name"] != null)
            {
                name = managementBaseObject["Name"].ToString();
            }
            pJob.Name = name.Split(',')[0];

            if (managementBaseObject["Notify"] != null)
            {
                pJob.Notify = managementBaseObject["Notify"].ToString();
            }

            if (managementBaseObject["Owner"] != null)
            {
                pJob.Owner = managementBaseObject["Owner"].ToString();
            }

            if (managementBaseObject["PaperLength"] != null)
            {
                pJob.PaperLength = Convert.ToInt32(managementBaseObject["PaperLength"]);
            }

            if (managementBaseObject["PaperSize"] != null)
            {
                pJob.PaperSize = managementBaseObject["PaperSize"].ToString();
            }

            if (managementBaseObject["PaperWidth"] != null)
            {
                pJob.PaperWidth = Convert.ToInt32(managementBaseObject["PaperWidth"]);
            }

            if (managementBaseObject["Parameters"] != null)
            {
                pJob.Parameters = managementBaseObject["Parameters"].ToString();
            }

            if (managementBaseObject["PrintProcessor"] != null)
            {
                pJob.PrintProcessor = managementBaseObject["PrintProcessor"].ToString();
            }

            if (managementBaseObject["Priority"] != null)
            {
                pJob.Priority = Convert.ToInt32(managementBaseObject["Priority"]);
            }

            if (managementBaseObject["Size"] != null)
            {
                pJob.Size = Convert.ToInt32(managementBaseObject["Size"]);
            }

            if (managementBaseObject["StartTime"] != null)
            {
                pJob.StartTime = Convert.ToDateTime(managementBaseObject["StartTime"]);
            }

            if (managementBaseObject["Status"] != null)
            {
                pJob.Status = managementBaseObject["Status"].ToString();
            }

            if (managementBaseObject["StatusMask"] != null)
            {
                pJob.StatusMask = Convert.ToInt32(managementBaseObject["StatusMask"]);
            }

            // Becomes the baseline that WmiEventHandler compares with the stored and notified page
            // totals.
            if (managementBaseObject["TotalPages"] != null)
            {
                pJob.TotalPages = Convert.ToInt32(managementBaseObject["TotalPages"]);
            }

            if (managementBaseObject["UntilTime"] != null)
            {
                pJob.UntilTime = Convert.ToDateTime(managementBaseObject["UntilTime"]);
            }

            return pJob;
        }

        #endregion

        #region Event watcher

        /// <summary>
        /// Defining WMI event
        /// </summary>
        public void EventWatcherAsync()
        {
            // Subscribes to WMI instance events for Win32_PrintJob on the local machine and starts
            // delivery; from Start onward WmiEventHandler is called as job instances are created,
            // changed or deleted.
            try
            {
                string host = "localhost";
                ManagementScope managementScope;
                if (!host.Equals("localhost", StringComparison.OrdinalIgnoreCase))
                {
                    ConnectionOptions connectionOptions = new ConnectionOptions();
                    connectionOptions.Username = "";
                    connectionOptions.Password = "";
                    connectionOptions.Authority = "ntlmdomain:DOMAIN";
                    managementScope = new ManagementScope(string.Format(@"\\{0}\root\CIMV2", host), connectionOptions);
                }
                else
                {
                    // Scope is root\CIMV2 on the named host with default connection options.
                    managementScope = new ManagementScope(string.Format(@"\\{0}\root\CIMV2", host), null);
                }
                // Connecting here makes an unreachable or refused namespace fail now, inside the
                // try, instead of at Start.
                managementScope.Connect();

                // __InstanceOperationEvent covers creation, modification and deletion of
                // instances; WITHIN sets the WMI polling interval in seconds, here 0.02.
                string eventString = "Select * From __InstanceOperationEvent Within 0.02 Where TargetInstance ISA 'Win32_PrintJob' ";

                Watcher = new ManagementEventWatcher(managementScope, new EventQuery(eventString));
                // The handler is attached before Start so no event can arrive without a
                // subscriber.
                Watcher.EventArrived += new EventArrivedEventHandler(WmiEventHandler);
                Watcher.Start();
            }
            catch (Exception e)
            {
                // A failed connect or query is written to the console and rethrown, so
                // StartMonitoringJobs fails instead of returning with no job events to come.
                Console.WriteLine("Exception {0} Trace {1}", e.Message, e.StackTrace);
                throw;
            }
        }


        /// <summary>
        /// Returns the Name of each Win32_Printer on the local machine as strings in an untyped
        /// ArrayList, in the order WMI enumerates them; an empty list means no printers were found.
        /// </summary>
        public IList GetListofPrinters()
        {
            IList pList = new ArrayList();

            string query = "SELECT * FROM Win32_Printer";

            ManagementObjectSearcher mos = new ManagementObjectSearcher(query);

            ManagementObjectCollection objectCollection = mos.Get();

            foreach (ManagementObject mObj in objectCollection)
            {
                pList.Add(mObj.Properties["Name"].Value.ToString());
            }
            return pList;
        }

        /// <summary>
        /// Must be called once before any job event is reported: it fills printerHandles for all
        /// current printers, attaches the per-job handler, then starts the watcher, in that order,
        /// because WmiEventHandler ignores printers that have no handle yet. A second call attaches
        /// the handler again and replaces the Watcher field with a new watcher.
        /// </summary>
        public void StartMonitoringJobs()
        {
            #region Read Printer List
            string query = "SELECT * FROM Win32_Printer";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            ManagementObjectCollection collection = searcher.Get();
            foreach (ManagementObject obj in collection)
            {
                // A PrinterHandles is constructed for every printer returned; the table keeps the
                // first one stored for a given name.
                objPrinterHandles = new PrinterHandles(obj.Properties["Name"].Value.ToString());

                if (!printerHandles.ContainsKey(obj.Properties["Name"].Value.ToString()))
                {
                    printerHandles.Add(obj.Properties["Name"].Value.ToString(), objPrinterHandles);
                }
            }
            #endregion

            // Attached before the watcher starts so per-job events raised by the first
            // notifications already reach the list builder.
            OnPrintJobStatusChange += new PrintJobStatusChanged(PrintJobListMonitor_OnPrintJobStatusChange);
            EventWatcherAsync();
        }

        /// <summary>
        /// Turns one job update into the full job list: it marks a finished job as printed,
        /// replaces that job's entry in allPrinterJobsIdentifier, copies every stored job into a
        /// new list and raises OnJobStatusChange with it.
        /// </summary>
        private void PrintJobListMonitor_OnPrintJobStatusChange(object Sender, PrintJobChangeEventArgs e)
        {
            List<PrintJob> queueJobs = new List<PrintJob>();

            int jobID = e.JobID;

            PrintJob printJobInfo = e.JobInfo;

            // A job counts as printed once the printed pages reach the total, for example 5 of 5;
            // 0 of 0 stays unchanged because at least one page must have printed.
            if (printJobInfo.PagesPrinted == printJobInfo.TotalPages && printJobInfo.PagesPrinted > 0)
            {
                printJobInfo.JobStatus = "Printed";
            }

            #region Set Collection for 'All Print jobs'
            if (allPrinterJobsIdentifier == null)
            {
                allPrinterJobsIdentifier = new Hashtable();
            }

            // Remove then Add replaces the entry, since Hashtable.Add throws when the key exists.
            if (allPrinterJobsIdentifier.ContainsKey(jobID))
            {
                allPrinterJobsIdentifier.Remove(jobID);  // remove the key-value pair for this job
                allPrinterJobsIdentifier.Add(jobID, printJobInfo);   // add the latest key-value pair for this job
            }
            else
            {
                allPrinterJobsIdentifier.Add(jobID, printJobInfo);
            }

            // The list order follows Hashtable enumeration, which is not the order jobs were added
            // or changed.
            if ((allPrinterJobsIdentifier != null) && (allPrinterJobsIdentifier.Keys.Count > 0))
            {
                foreach (DictionaryEntry individualJobInfo in allPrinterJobsIdentifier)
                {
                    queueJobs.Add((PrintJob)individualJobInfo.Value);
                }
            }
            #endregion

            // Each raise passes a fresh list, so subscribers can keep it without it changing under
            // them as later jobs arrive.
            if (callback != null)
            {
                callback(this, new JobChangeEventArgs(queueJobs));
            }
        }

        /// <summary>
        /// Closes the printer handle of each stored printer, then stops the watcher in the finally
        /// block so event delivery ends even if closing a handle threw.
        /// </summary>
        public void DisposeObjects()
        {
            try
            {
                if (printerHandles.Count > 0)
                {
                    foreach (DictionaryEntry printerObjects in printerHandles)
                    {
                        PrinterHandles objPrinterHandle = (PrinterHandles)printerObjects.Value;

                        IntPtr intPrinterHandle = objPrinterHandle.PrinterHandle;

                        // Entries whose handle is IntPtr.Zero are skipped.
                        if (intPrinterHandle != IntPtr.Zero)
                        {
                            // The handle is passed to the ClosePrinter overload that matches the
                            // pointer width; converting a 64-bit IntPtr to int can throw
                            // OverflowException, hence the branch.
                            if (Environment.Is64BitProcess)
                            {
                                PrinterHandles.ClosePrinter((long)intPrinterHandle);
                            }
                            else
                            {
                                PrinterHandles.ClosePrinter((int)intPrinterHandle);
                            }
                        }
                    }
                }
            }
            catch
            {
                Marshal.GetLastWin32Error();
            }
            finally
            {
                // Watcher is null when EventWatcherAsync never ran or failed before creating it.
                if (Watcher != null)
                {
                    Watcher.Stop();
                }
            }
        }
        #endregion

        #region Printer Specific Queue Info

        /// <summary>
        /// Scans all Win32_Printer instances and fills a PrinterSetting for each whose name, up to
        /// the first comma, matches printerName ignoring case; an unmatched name returns an empty
        /// list. There is no try block, so any failure below reaches the caller.
        /// </summary>
        public List<PrinterSetting> GetPrinterSettings(string printerName)
        {
            List<PrinterSetting> printerSettings = new List<PrinterSetting>();
            // One PrinterSetting instance is created before the loop and filled and added on each
            // match.
            PrinterSetting printerSetting = new PrinterSetting();

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Printer");
            foreach (ManagementObject obj in searcher.Get())
            {
                string printer = obj.Properties["Name"].Value.ToString();
                string pName = printer.Split(',')[0];
                // String.Compare with ignoreCase true, so "officelaser" matches "OfficeLaser".
                if (String.Compare(pName, printerName, true) == 0)
                {
                    // Convert.To* methods turn a null WMI property into 0, or DateTime.MinValue
                    // for dates, whereas .ToString() calls and (bool) casts throw
                    // NullReferenceException on a null property and end the whole call.
                    printerSetting.Attributes = Convert.ToInt32(obj["Attributes"]);
                    printerSetting.Availability = Convert.ToInt16(obj["Availability"]);
                    printerSetting.AvailableJobSheets = (string[])obj["AvailableJobSheets"];
                    printerSetting.AveragePagesPerMinute = Convert.ToInt32(obj["AveragePagesPerMinute"]);
                    printerSetting.Capabilities = (short[])obj["Capabilities"];
                    printerSetting.CapabilityDescriptions = (string[])obj["CapabilityDescriptions"];
                    printerSetting.Caption = obj["Caption"].ToString();
                    printerSetting.CharSetsSupported = (string[])obj["CharSetsSupported"];
                    printerSetting.Comment = obj["Comment"].ToString();
                    printerSetting.ConfigManagerErrorCode = Convert.ToInt32(obj["ConfigManagerErrorCode"]);
                    printerSetting.ConfigManagerUserConfig = (bool)obj["ConfigManagerUserConfig"];
                    printerSetting.CreationClassName = obj["CreationClassName"].ToString();
                    printerSetting.CurrentCapabilities = (short[])obj["CurrentCapabilities"];
                    printerSetting.CurrentCharSet = obj["CurrentCharSet"].ToString();
                    printerSetting.CurrentLanguage = Convert.ToInt16(obj["CurrentLanguage"]);
                    printerSetting.CurrentMimeType = obj["CurrentMimeType"].ToString();
                    printerSetting.CurrentNaturalLanguage = obj["CurrentNaturalLanguage"].ToString();
                    printerSetting.CurrentPaperType = obj["CurrentPaperType"].ToString();
                    printerSetting.Default = (bool)obj["Default"];
                    printerSetting.DefaultCapabilities = (short[])obj["DefaultCapabilities"];
                    printerSetting.DefaultCopies = Convert.ToInt32(obj["DefaultCopies"]);
                    printerSetting.DefaultLanguage = Convert.ToInt16(obj["DefaultLanguage"]);
                    printerSetting.DefaultMimeType = obj["DefaultMimeType"].ToString();
                    printerSetting.DefaultNumberUp = Convert.ToInt32(obj["DefaultNumberUp"]);
                    printerSetting.DefaultPaperType = obj["DefaultPaperType"].ToString();
                    printerSetting.DefaultPriority = Convert.ToInt32(obj["DefaultPriority"]);
                    printerSetting.Description = obj["Description"].ToString();
                    printerSetting.DetectedErrorState = Convert.ToInt16(obj["DetectedErrorState"]);
                    printerSetting.DeviceID = obj["DeviceID"].ToString();
                    printerSetting.Direct = (bool)obj["Direct"];
                    printerSetting.DriverName = obj["DriverName"].ToString();
                    printerSetting.EnableBIDI = (bool)obj["EnableBIDI"];
                    printerSetting.EnableDevQueryPrint = (bool)obj["EnableDevQueryPrint"];
                    printerSetting.ErrorCleared = (bool)obj["ErrorCleared"];
                    printerSetting.ErrorDescription = obj["ErrorDescription"].ToString();
                    printerSetting.ErrorInformation = (string[])obj["ErrorInformation"];
                    printerSetting.ExtendedDetectedErrorState = Convert.ToInt16(obj["ExtendedDetectedErrorState"]);
                    printerSetting.ExtendedPrinterStatus = Convert.ToInt16(obj["ExtendedPrinterStatus"]);
                    printerSetting.Hidden = (bool)obj["Hidden"];
                    printerSetting.HorizontalResolution = Convert.ToInt32(obj["HorizontalResolution"]);
                    printerSetting.JobCountSinceLastReset = Convert.ToInt32(obj["JobCountSinceLastReset"]);
                    printerSetting.KeepPrintedJobs = (bool)obj["KeepPrintedJobs"];
                    printerSetting.LanguagesSupported = (short[])obj["LanguagesSupported"];
                    printerSetting.LastErrorCode = Convert.ToInt32(obj["LastErrorCode"]);
                    printerSetting.Local = (bool)obj["Local"];
                    printerSetting.Location = obj["Location"].ToString();
                    printerSetting.MarkingTechnology = Convert.ToInt16(obj["MarkingTechnology"]);
                    printerSetting.MaxCopies = Convert.ToInt32(obj["MaxCopies"]);
                    printerSetting.MaxNumberUp = Convert.ToInt32(obj["MaxNumberUp"]);
                    printerSetting.MaxSizeSupported = Convert.ToInt32(obj["MaxSizeSupported"]);
                    printerSetting.MimeTypesSupported = (string[])obj["MimeTypesSupported"];
                    printerSetting.Name = obj["Name"].ToString();
                    printerSetting.NaturalLanguagesSupported = (string[])obj["NaturalLanguagesSupported"];
                    printerSetting.Network = (bool)obj["Network"];
                    printerSetting.PaperSizesSupported = (short[])obj["PaperSizesSupported"];
                    printerSetting.PaperTypesAvailable = (string[])obj["PaperTypesAvailable"];
                    printerSetting.Parameters = obj["Parameters"].ToString();
                    printerSetting.PNPDeviceID = obj["PNPDeviceID"].ToString();
                    printerSetting.PortName = obj["PortName"].ToString();
                    printerSetting.PowerManagementCapabilities = (short[])obj["PowerManagementCapabilities"];
                    printerSetting.PowerManagementSupported = (bool)obj["PowerManagementSupported"];
                    printerSetting.PrinterPaperNames = (string[])obj["PrinterPaperNames"];
                    printerSetting.PrinterState = Convert.ToInt32(obj["PrinterState"]);
                    printerSetting.PrinterStatus = Convert.ToInt16(obj["PrinterStatus"]);
                    printerSetting.PrintJobDataType = obj["PrintJobDataType"].ToString();
                    printerSetting.PrintProcessor = obj["PrintProcessor"].ToString();
                    printerSetting.Priority = Convert.ToInt32(obj["Priority"]);
                    printerSetting.Published = (bool)obj["Published"];
                    printerSetting.Queued = (bool)obj["Queued"];
                    printerSetting.RawOnly = (bool)obj["RawOnly"];
                    printerSetting.SeparatorFile = obj["SeparatorFile"].ToString();
                    printerSetting.ServerName = obj["ServerName"].ToString();
                    printerSetting.Shared = (bool)obj["Shared"];
                    printerSetting.ShareName = obj["ShareName"].ToString();
                    printerSetting.SpoolEnabled = (bool)obj["SpoolEnabled"];
                    printerSetting.StartTime = Convert.ToDateTime(obj["StartTime"]);
                    printerSetting.Status = obj["Status"].ToString();
                    printerSetting.StatusInfo = Convert.ToInt16(obj["StatusInfo"]);
                    printerSetting.SystemCreationClassName = obj["SystemCreationClassName"].ToString();
                    printerSetting.SystemName = obj["SystemName"].ToString();
                    printerSetting.TimeOfLastReset = Convert.ToDateTime(obj["TimeOfLastReset"]);
                    printerSetting.UntilTime = Convert.ToDateTime(obj["UntilTime"]);
                    printerSetting.VerticalResolution = Convert.ToInt32(obj["VerticalResolution"]);
                    printerSetting.WorkOffline = (bool)obj["WorkOffline"];
                    // Added only after every property above was read without an exception.
                    printerSettings.Add(printerSetting);
                }
            }
            // Holds one entry per matching printer, so usually zero or one.
            return printerSettings;
        }

        /// <summary>
        /// Builds a text report of every property of the printer whose name, up to the first comma,
        /// matches printerName ignoring case, one "Name: value" line each; an unmatched name
        /// returns an empty string.
        /// </summary>
        public string GetPrinterProperties(string printerName)
        {
            StringBuilder sb = new StringBuilder();
            // Any exception is swallowed, so the caller receives the lines appended before the
            // failure and cannot tell a partial report from a complete one.
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Printer");
                foreach (ManagementObject obj in searcher.Get())
                {
                    string printer = obj.Properties["Name"].Value.ToString();
                    string pName = printer.Split(',')[0];
                    if (String.Compare(pName, printerName, true) == 0)
                    {
                        sb.AppendLine(string.Format("Attributes: {0}", obj["Attributes"]));
                        sb.AppendLine(string.Format("Availability: {0}", obj["Availability"]));

                        // Array properties give one line per element under the same label, for
                        // example Capabilities {4, 7} becomes "Capabilities: 4" and "Capabilities:
                        // 7"; a null array gives one line with the label and an empty value, since
                        // string.Format writes null as empty text.
                        if (obj["AvailableJobSheets"] == null)
                        {
                            sb.AppendLine(string.Format("AvailableJobSheets: {0}", obj["AvailableJobSheets"]));
                        }
                        else
                        {
                            string[] availableJobSheets = (string[])obj["AvailableJobSheets"];

                            foreach (string ajs in availableJobSheets)
                            {
                                sb.AppendLine(string.Format("AvailableJobSheets: {0}", ajs));
                            }
                        }

                        sb.AppendLine(string.Format("AveragePagesPerMinute: {0}", obj["AveragePagesPerMinute"]));

                        if (obj["Capabilities"] == null)
                        {
                            sb.AppendLine(string.Format("Capabilities: {0}", obj["Capabilities"]));
                        }
                        else
                        {
                            // Read as ushort[], the element type WMI uses for these uint16 arrays;
                            // the same cast is used for each numeric array property below.
                            ushort[] capabilities = (ushort[])obj["Capabilities"];

                            foreach (ushort capability in capabilities)
                            {
                                sb.AppendLine(string.Format("Capabilities: {0}", capability));
                            }
                        }

                        if (obj["CapabilityDescriptions"] == null)
                        {
                            sb.AppendLine(string.Format("CapabilityDescriptions: {0}", obj["CapabilityDescriptions"]));
                        }
                        else
                        {
                            string[] capabilityDescriptions = (string[])obj["CapabilityDescriptions"];

                            foreach (string capabilityDescription in capabilityDescriptions)
                            {
                                sb.AppendLine(string.Format("CapabilityDescriptions: {0}", capabilityDescription));
                            }
                        }

                        sb.AppendLine(string.Format("Caption: {0}", obj["Caption"]));

                        if (obj["CharSetsSupported"] == null)
                        {
                            sb.AppendLine(string.Format("CharSetsSupported: {0}", obj["CharSetsSupported"]));
                        }
                        else
                        {
                            string[] charSetsSupported = (string[])obj["CharSetsSupported"];

                            foreach (string charSetSupported in charSetsSupported)
                            {
                                sb.AppendLine(string.Format("CharSetsSupported: {0}", charSetSupported));
                            }
                        }

                        sb.AppendLine(string.Format("Comment: {0}", obj["Comment"]));
                        sb.AppendLine(string.Format("ConfigManagerErrorCode: {0}", obj["ConfigManagerErrorCode"]));
                        sb.AppendLine(string.Format("ConfigManagerUserConfig: {0}", obj["ConfigManagerUserConfig"]));
                        sb.AppendLine(string.Format("CreationClassName: {0}", obj["CreationClassName"]));

                        if (obj["CurrentCapabilities"] == null)
                        {
                            sb.AppendLine(string.Format("CurrentCapabilities: {0}", obj["CurrentCapabilities"]));
                        }
                        else
                        {
                            ushort[] currentCapabilities = (ushort[])obj["CurrentCapabilities"];

                            foreach (ushort currentCapability in currentCapabilities)
                            {
                                sb.AppendLine(string.Format("CurrentCapabilities: {0}", currentCapability));
                            }
                        }

                        sb.AppendLine(string.Format("CurrentCharSet: {0}", obj["CurrentCharSet"]));
                        sb.AppendLine(string.Format("CurrentLanguage: {0}", obj["CurrentLanguage"]));
                        sb.AppendLine(string.Format("CurrentMimeType: {0}", obj["CurrentMimeType"]));
                        sb.AppendLine(string.Format("CurrentNaturalLanguage: {0}", obj["CurrentNaturalLanguage"]));
                        sb.AppendLine(string.Format("CurrentPaperType: {0}", obj["CurrentPaperType"]));
                        sb.AppendLine(string.Format("Default: {0}", obj["Default"]));

                        if (obj["DefaultCapabilities"] == null)
                        {
                            sb.AppendLine(string.Format("DefaultCapabilities: {0}", obj["DefaultCapabilities"]));
                        }
                        else
                        {
                            ushort[] defaultCapabilities = (ushort[])obj["DefaultCapabilities"];

                            foreach (ushort defaultCapability in defaultCapabilities)
                            {
                                sb.AppendLine(string.Format("DefaultCapabilities: {0}", defaultCapability));
                            }
                        }

                        sb.AppendLine(string.Format("DefaultCopies: {0}", obj["DefaultCopies"]));
                        sb.AppendLine(string.Format("DefaultLanguage: {0}", obj["DefaultLanguage"]));
                        sb.AppendLine(string.Format("DefaultMimeType: {0}", obj["DefaultMimeType"]));
                        sb.AppendLine(string.Format("DefaultNumberUp: {0}", obj["DefaultNumberUp"]));
                        sb.AppendLine(string.Format("DefaultPaperType: {0}", obj["DefaultPaperType"]));
                        sb.AppendLine(string.Format("DefaultPriority: {0}", obj["DefaultPriority"]));
                        sb.AppendLine(string.Format("Description: {0}", obj["Description"]));
                        sb.AppendLine(string.Format("DetectedErrorState: {0}", obj["DetectedErrorState"]));
                        sb.AppendLine(string.Format("DeviceID: {0}", obj["DeviceID"]));
                        sb.AppendLine(string.Format("Direct: {0}", obj["Direct"]));
                        sb.AppendLine(string.Format("DriverName: {0}", obj["DriverName"]));
                        sb.AppendLine(string.Format("EnableBIDI: {0}", obj["EnableBIDI"]));
                        sb.AppendLine(string.Format("EnableDevQueryPrint: {0}", obj["EnableDevQueryPrint"]));
                        sb.AppendLine(string.Format("ErrorCleared: {0}", obj["ErrorCleared"]));
                        sb.AppendLine(string.Format("ErrorDescription: {0}", obj["ErrorDescription"]));

                        if (obj["ErrorInformation"] == null)
                        {
                            sb.AppendLine(string.Format("ErrorInformation: {0}", obj["ErrorInformation"]));
                        }
                        else
                        {
                            string[] errorInformation = (string[])obj["ErrorInformation"];

                            foreach (string errorInfo in errorInformation)
                            {
                                sb.AppendLine(string.Format("ErrorInformation: {0}", errorInfo));
                            }
                        }

                        sb.AppendLine(string.Format("ExtendedDetectedErrorState: {0}", obj["ExtendedDetectedErrorState"]));
                        sb.AppendLine(string.Format("ExtendedPrinterStatus: {0}", obj["ExtendedPrinterStatus"]));
                        sb.AppendLine(string.Format("Hidden: {0}", obj["Hidden"]));
                        sb.AppendLine(string.Format("HorizontalResolution: {0}", obj["HorizontalResolution"]));
                        sb.AppendLine(string.Format("InstallDate: {0}", obj["InstallDate"]));
                        sb.AppendLine(string.Format("JobCountSinceLastReset: {0}", obj["JobCountSinceLastReset"]));
                        sb.AppendLine(string.Format("KeepPrintedJobs: {0}", obj["KeepPrintedJobs"]));

                        if (obj["LanguagesSupported"] == null)
                        {
                            sb.AppendLine(string.Format("LanguagesSupported: {0}", obj["LanguagesSupported"]));
                        }
                        else
                        {
                            ushort[] languagesSupported = (ushort[])obj["LanguagesSupported"];

                            foreach (ushort languageSupported in languagesSupported)
                            {
                                sb.AppendLine(string.Format("LanguagesSupported: {0}", languageSupported));
                            }
                        }

                        sb.AppendLine(string.Format("LastErrorCode: {0}", obj["LastErrorCode"]));
                        sb.AppendLine(string.Format("Local: {0}", obj["Local"]));
                        sb.AppendLine(string.Format("Location: {0}", obj["Location"]));
                        sb.AppendLine(string.Format("MarkingTechnology: {0}", obj["MarkingTechnology"]));
                        sb.AppendLine(string.Format("MaxCopies: {0}", obj["MaxCopies"]));
                        sb.AppendLine(string.Format("MaxNumberUp: {0}", obj["MaxNumberUp"]));
                        sb.AppendLine(string.Format("MaxSizeSupported: {0}", obj["MaxSizeSupported"]));

                        if (obj["MimeTypesSupported"] == null)
                        {
                            sb.AppendLine(string.Format("MimeTypesSupported: {0}", obj["MimeTypesSupported"]));
                        }
                        else
                        {
                            string[] mimeTypesSupported = (string[])obj["MimeTypesSupported"];

                            foreach (string mimeTypeSupported in mimeTypesSupported)
                            {

                                sb.AppendLine(string.Format("MimeTypesSupported: {0}", mimeTypeSupported));
                            }
                        }

                        sb.AppendLine(string.Format("Name: {0}", obj["Name"]));

                        if (obj["NaturalLanguagesSupported"] == null)
                        {
                            sb.AppendLine(string.Format("NaturalLanguagesSupported: {0}", obj["NaturalLanguagesSupported"]));
                        }
                        else
                        {
                            string[] naturalLanguagesSupported = (string[])obj["NaturalLanguagesSupported"];

                            foreach (string naturalLanguageSupported in naturalLanguagesSupported)
                            {
                                sb.AppendLine(string.Format("NaturalLanguagesSupported: {0}", naturalLanguageSupported));
                            }
                        }

                        sb.AppendLine(string.Format("Network: {0}", obj["Network"]));

                        if (obj["PaperSizesSupported"] == null)
                        {
                            sb.AppendLine(string.Format("PaperSizesSupported: {0}", obj["PaperSizesSupported"]));
                        }
                        else
                        {
                            ushort[] papersSizesSupported = (ushort[])obj["PaperSizesSupported"];

                            foreach (ushort paperSize in papersSizesSupported)
                            {
                                sb.AppendLine(string.Format("PaperSizesSupported: {0}", paperSize));
                            }
                        }

                        if (obj["PaperTypesAvailable"] == null)
                        {
                            sb.AppendLine(string.Format("PaperTypesAvailable: {0}", obj["PaperTypesAvailable"]));
                        }
                        else
                        {
                            string[] paperTypesAvailable = (string[])obj["PaperTypesAvailable"];

                            foreach (string paperType in paperTypesAvailable)
                            {
                                sb.AppendLine(string.Format("PaperTypesAvailable: {0}", paperType));
                            }
                        }

                        sb.AppendLine(string.Format("Parameters: {0}", obj["Parameters"]));
                        sb.AppendLine(string.Format("PNPDeviceID: {0}", obj["PNPDeviceID"]));
                        sb.AppendLine(string.Format("PortName: {0}", obj["PortName"]));

                        if (obj["PowerManagementCapabilities"] == null)
                        {
                            sb.AppendLine(string.Format("PowerManagementCapabilities: {0}", obj["PowerManagementCapabilities"]));
                        }
                        else
                        {
                            ushort[] powerManagementCapabilities = (ushort[])obj["PowerManagementCapabilities"];

                            foreach (ushort powerManagementCapability in powerManagementCapabilities)
                            {
                                sb.AppendLine(string.Format("PowerManagementCapabilities: {0}", powerManagementCapability));
                            }
                        }

                        sb.AppendLine(string.Format("PowerManagementSupported: {0}", obj["PowerManagementSupported"]));

                        if (obj["PrinterPaperNames"] == null)
                        {
                            sb.AppendLine(string.Format("PrinterPaperNames: {0}", obj["PrinterPaperNames"]));
                        }
                        else
                        {
                            string[] printerPaperNames = (string[])obj["PrinterPaperNames"];

                            foreach (string printerPaperName in printerPaperNames)
                            {
                                sb.AppendLine(string.Format("PrinterPaperNames: {0}", printerPaperName));
                            }
                        }

                        sb.AppendLine(string.Format("PrinterState: {0}", obj["PrinterState"]));
                        sb.AppendLine(string.Format("PrinterStatus: {0}", obj["PrinterStatus"]));
                        sb.AppendLine(string.Format("PrintJobDataType: {0}", obj["PrintJobDataType"]));
                        sb.AppendLine(string.Format("PrintProcessor: {0}", obj["PrintProcessor"]));
                        sb.AppendLine(string.Format("Priority: {0}", obj["Priority"]));
                        sb.AppendLine(string.Format("Published: {0}", obj["Published"]));
                        sb.AppendLine(string.Format("Queued: {0}", obj["Queued"]));
                        sb.AppendLine(string.Format("RawOnly: {0}", obj["RawOnly"]));
                        sb.AppendLine(string.Format("SeparatorFile: {0}", obj["SeparatorFile"]));
                        sb.AppendLine(string.Format("ServerName: {0}", obj["ServerName"]));
                        sb.AppendLine(string.Format("Shared: {0}", obj["Shared"]));
                        sb.AppendLine(string.Format("ShareName: {0}", obj["ShareName"]));
                        sb.AppendLine(string.Format("SpoolEnabled: {0}", obj["SpoolEnabled"]));
                        sb.AppendLine(string.Format("StartTime: {0}", obj["StartTime"]));
                        sb.AppendLine(string.Format("Status: {0}", obj["Status"]));
                        sb.AppendLine(string.Format("StatusInfo: {0}", obj["StatusInfo"]));
                        sb.AppendLine(string.Format("SystemCreationClassName: {0}", obj["SystemCreationClassName"]));
                        sb.AppendLine(string.Format("SystemName: {0}", obj["SystemName"]));
                        sb.AppendLine(string.Format("TimeOfLastReset: {0}", obj["TimeOfLastReset"]));
                        sb.AppendLine(string.Format("UntilTime: {0}", obj["UntilTime"]));
                        sb.AppendLine(string.Format("VerticalResolution: {0}", obj["VerticalResolution"]));
                        sb.AppendLine(string.Format("WorkOffline: {0}", obj["WorkOffline"]));
                    }
                }
            }
            catch
            {

            }

            // Lines are joined with Environment.NewLine by AppendLine; when more than one printer
            // matches, their reports follow one another without a separator.
            return sb.ToString();
        }
        #endregion
    }
}
