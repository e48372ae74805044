/*
 * Watches print jobs and uploads completed ones to a server in batches. Instance hands out one
 * shared Watcher. On its first call, Start configures logging, opens the local job store and
 * starts print monitoring; each call then stores the upload settings, subscribes to job status
 * events and starts a timer. Finished jobs are saved as their events arrive. On each tick, a
 * background worker posts all stored jobs as XML and deletes them after an OK answer. The store
 * object doubles as the lock that keeps saves and uploads from overlapping.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Xml.Serialization;
using System.Xml;
using System.Timers;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using log4net;
using PrinterMonitor.Storage;
using PrinterMonitor.TraceListeners;
using PrinterMonitor.Configuration;
using PrintLibrary;

namespace PrinterMonitor
{
    public class Watcher
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Watcher));

        private static Watcher watcher;
        
        private bool initialized;

        /// <summary>
        /// Creates the Watcher on first access and returns the same one afterwards.
        /// </summary>
        public static Watcher Instance
        {
            get
            {
                if (watcher != null)
                    return watcher;

                return watcher = new Watcher();
            }
        }

        /// <summary>
        /// Runs once before the class is first used, so from then on Trace output goes to log4net.
        /// </summary>
        static Watcher()
        {
            System.Diagnostics.Trace.Listeners.Add(new Log4NetTraceListener());
        }

        /// <summary>
        /// The default of 30000 ms gives an upload attempt every 30 seconds; AutoReset keeps the
        /// timer firing until Stop.
        /// </summary>
        private Watcher(int interval = 30000)
        {
            currentPrinterNames = new HashSet<string>();
            timer = new System.Timers.Timer(interval);
            timer.AutoReset = true;
            timer.Elapsed += timerCallback;

            senderBackgroundWorker = new BackgroundWorker();
            senderBackgroundWorker.DoWork += senderCallback;
        }
        /// <summary>
        /// JobIds already saved in this run, so repeated status events for a finished job store it
        /// only once.
        /// </summary>
        Dictionary<int, bool> trackedIds = new Dictionary<int, bool>();
        PrintLibrary.PrintJobListMonitor objPrintJobMonitor = new PrintLibrary.PrintJobListMonitor();
        HashSet<String> currentPrinterNames;
        PrintJobModel printJobModel;
        BackgroundWorker senderBackgroundWorker;
        System.Timers.Timer timer;
        IWebProxy proxy;
        string uploadUrl;
        string email;
        string passhash;
        string appDirectory;
        bool encrypt;
       
        /// <summary>
        /// SHA-1 of the UTF-8 bytes, as 40 lowercase hex characters with the dashes BitConverter
        /// inserts removed.
        /// </summary>
        private string ComputeHash(string str)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            byte[] vals = encoding.GetBytes(str);
            SHA1CryptoServiceProvider provider = new SHA1CryptoServiceProvider();
            return BitConverter.ToString(provider.ComputeHash(vals)).Replace("-", "").ToLower();
        }

        /// <summary>
        /// Appends a fixed suffix before hashing, so the same input always gives the same hash.
        /// </summary>
        private string SaltCode(string text)
        {
            return ComputeHash(text + "SALT_PLACEHOLDER");
        }

        /// <summary>
        /// Only the first call builds logging, the store and the monitor; later calls replace the
        /// upload settings and restart the timer. Stop does not undo the first-call setup.
        /// </summary>
        public void Start(string appDirectory, string uploadUrl, string email, string passhash, IWebProxy proxy = null, bool encrypt = false)
        {
            if (!initialized)
            {
                log4net.Config.BasicConfigurator.Configure(Configurator.Log4NetConfig(appDirectory));
                log.Info("Monitor initialized...");
                printJobModel = new PrintJobModel(appDirectory);
                log.Info("Model initialized...");
                // The added check accepts a server certificate only when there are no SSL policy
                // errors.
                ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                this.initialized = true;
                objPrintJobMonitor.StartMonitoringJobs();
            }

            log.Info("Monitoring starting...");

            this.appDirectory = appDirectory;
            this.uploadUrl = uploadUrl;
            this.email = email;
            this.passhash = passhash;
            this.proxy = proxy;
            this.encrypt = encrypt;

            objPrintJobMonitor.OnJobStatusChange += objPrintJobMonitor_OnJobStatusChange;

            if (!timer.Enabled)
                timer.Start();

            log.Info("Monitoring started.");
        }

        public void Stop()
        {
            log.Info("Monitoring stopping...");

            objPrintJobMonitor.OnJobStatusChange -= objPrintJobMonitor_OnJobStatusChange;

            if (timer.Enabled)
                timer.Stop();

            log.Info("Monitoring stopped.");
        }


        /// <summary>
        /// A job is saved only when fully printed, meaning PagesPrinted equals TotalPages and is
        /// above zero, and its JobId has not been tracked before.
        /// </summary>
        void objPrintJobMonitor_OnJobStatusChange(object Sender, JobChangeEventArgs e)
        {
            log.Info("Job status changed");
            foreach (PrintJob pj in e.JobInfo)
            {
                if (pj != null && pj.TotalPages == pj.PagesPrinted && pj.PagesPrinted > 0 && !trackedIds.ContainsKey(pj.JobId))
                {
                    trackedIds[pj.JobId] = true;
                    
                    log.DebugFormat("Job Id: {0}", pj.JobId);
                    log.DebugFormat("Job time {0}: ", pj.StartTime.ToString());

                    // When the queue name has the form \\HOST, the result is \\HOST\owner;
                    // splitting that on backslash gives four parts, "", "", "HOST" and "owner",
                    // the shape the encrypt branch checks for.
                    string username = pj.HostPrintQueue.Replace(@"\\\\", @"\\\") + @"\" + pj.Owner;
                    
                    if (encrypt)
                    {
                        string[] parts = username.Split('\\');
                        // Names of any other shape are kept in clear text.
                        if (parts.Length == 4)
                        {
                            username = @"\\" + SaltCode(parts[2]) + @"\" + SaltCode(parts[3]);
                        }
                    }

                    // The stored time is when this handler ran, not pj.StartTime. The Id reuses
                    // the job's JobId, so SaveJob overwrites any stored row with the same id.
                    printJob printJob = new printJob
                    {
                        Id = pj.JobId,
                        date_time = DateTime.Now,
                        document_filename = pj.Document,
                        full_username = username,
                        is_color = pj.Color.ToLower() == "color",
                        pages = pj.PagesPrinted,
                        printer_name = pj.Name,
                        copies = pj.Copies,
                        page_format = pj.PaperSize

                    };
                    // A failed save is logged and the event handling carries on with the remaining
                    // jobs. The lock waits for an upload underway, so its delete cannot take this
                    // job.
                    try
                    {
                        lock (printJobModel)
                            printJobModel.SaveJob(printJob);
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex.Message);
                        log.Error(ex.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// Skips the tick while the previous upload is still running, so at most one upload runs at
        /// a time.
        /// </summary>
        private void timerCallback(object sender, ElapsedEventArgs e)
        {
            if (!senderBackgroundWorker.IsBusy)
                senderBackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Exceptions are logged here because nothing else observes failures on the worker thread.
        /// The store's one connection is locked from reading the jobs to deleting them.
        /// </summary>
        private void senderCallback(object sender, DoWorkEventArgs e)
        {
            try
            {
                lock (printJobModel)
                    sendBufferedJobs();
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        private void sendBufferedJobs()
        {
            string current = WindowsIdentity.GetCurrent().Name;
            int position = current.IndexOf('\\');
            current = position != -1 ? current.Substring(position + 1) : current;

            UploadRequest xml = new UploadRequest
            {
                user = new UserAccount
                {
                    email = this.email,
                    passhash = this.passhash,
                    account_login = current
                },
                printJobs = new List<printJob>()
            };

             IEnumerable<printJob> jobs = this.printJobModel.GetJobs();
             // maxId is the highest id among the jobs read now. Deleting up to it after an OK
             // response removes only what was sent, and the lock keeps new saves out meanwhile.
             int maxId = -1;
             foreach (printJob job in jobs)
             {
                 if (job.Id > maxId)
                     maxId = job.Id;
             }

            xml.printJobs.AddRange(jobs);

            if (xml.printJobs.Count == 0) // There is no need to send empty request
                return;

            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(this.uploadUrl);
            request.Method = "POST";

            if (proxy != null)                
                request.Proxy = proxy;
            
            // The body is written and the request stream closed before GetResponse sends it.
            using (StreamWriter writer = new StreamWriter(request.GetRequestStream()))
            {
                string content;
                try
                {
                    content = XmlSerialize(xml);
                    log.DebugFormat("Senfing {0} print jobs", xml.printJobs.Count);
                    writer.Write(content);
                }
                finally
                {
                    if (writer != null)
                        writer.Dispose();
                }

                // A non-OK response or a thrown error leaves the jobs stored, so the next tick
                // sends them again along with any new ones.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                        printJobModel.DeleteJobs(maxId);
                }
            }
        }

        /// <summary>
        /// Serializes with the object's runtime type and without the XML declaration; the returned
        /// string is the whole request body.
        /// </summary>
        private static string XmlSerialize(object o)
        {
            using (StringWriter writer = new StringWriter())
            {
                XmlWriterSettings settings = new XmlWriterSettings { OmitXmlDeclaration = true };
                XmlWriter xmlWriter = XmlWriter.Create(writer, settings);
                try
                {
                    XmlSerializer serializer = new XmlSerializer(o.GetType());
                    serializer.Serialize(xmlWriter, o);
                }
                finally
                {
                    if (xmlWriter != null)
                        xmlWriter.Dispose();
                }
               
                return writer.ToString();
            }
        }

    }
}
