using System;
using System.Collections.Generic;

namespace PrintLibrary
    {
    /// <summary>
    /// This is a class of types that defines all the available properties of this job
    /// </summary>
    public class PrintJob
        {
        /// <summary>
        /// job number value
        /// </summary>
        public int JobId { get; set; }
        /// <summary>
        /// Caption for this job
        /// </summary>
        public string Caption { get; set; }
        /// <summary>
        /// Color mode for printing
        /// </summary>
        public string Color { get; set; }
        /// <summary>
        /// Data type to be printed
        /// </summary>
        public string DataType { get; set; }
        /// <summary>
        /// Job Description
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Document name to be printed
        /// </summary>
        public string Document { get; set; }
        /// <summary>
        /// printer driver name
        /// </summary>
        public string DriverName { get; set; }
        /// <summary>
        /// How long has the printer been printing?
        /// </summary>
        public DateTime ElapsedTime { get; set; }
        /// <summary>
        /// Print queue handling this
        /// </summary>
        public string HostPrintQueue { get; set; }
        /// <summary>
        /// Installation Date?
        /// </summary>
        public DateTime InstallDate { get; set; }

        /// <summary>
        /// What is the status of this print job?
        /// </summary>
        public string JobStatus { get; set; }
        /// <summary>
        /// Name of this job
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Who should printer notify once the job has completed
        /// </summary>
        public string Notify { get; set; }
        /// <summary>
        /// Who submitted this job?
        /// </summary>
        public string Owner { get; set; }

        /// <summary>
        /// How many pages have been printed?
        /// </summary>
        public int PagesPrinted { get; set; }
        /// <summary>
        /// PaperLength in inches
        /// </summary>
        public int PaperLength { get; set; }
        /// <summary>
        /// Size name of paper? - May be blank
        /// </summary>
        public string PaperSize { get; set; }
        /// <summary>
        /// PaperWidth in inches
        /// </summary>
        public int PaperWidth { get; set; }
        /// <summary>
        /// Parameters that were passed in to the job
        /// </summary>
        public string Parameters { get; set; }
        /// <summary>
        /// What print processor is being used by this job?
        /// </summary>
        public string PrintProcessor { get; set; }
        /// <summary>
        /// What is the priority of this job?
        /// </summary>
        public int Priority { get; set; }
        /// <summary>
        /// What is the size of this job?
        /// </summary>
        public int Size { get; set; }
        /// <summary>
        /// What is the specified start time of this job?
        /// </summary>
        public DateTime StartTime { get; set; }
        /// <summary>
        /// What is the status of this job?
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// What is the status mask of this job?
        /// </summary>
        public int StatusMask { get; set; }
        /// <summary>
        /// When was this job submitted?
        /// </summary>
        public DateTime TimeSubmitted { get; set; }
        /// <summary>
        /// How many pages total are in this job?
        /// </summary>
        public int TotalPages { get; set; }
        /// <summary>
        /// What is the specified end time of this job?
        /// </summary>
        public DateTime UntilTime { get; set; }
        /// <summary>
        /// How many pages of each job to be printed?
        /// </summary>
        public int Copies { get; set; }
        /// <summary>
        /// Duplexing mode for the job
        /// </summary>
        public Duplexing Duplex { get; set; }
        }

    /// <summary>
    /// This is the type that defines event details for individual jobs
    /// </summary>
    public class PrintJobChangeEventArgs : EventArgs
        {
        /// <summary>
        /// These fields are set only in the constructor and have no setters, so the values stay
        /// fixed for the life of the event args.
        /// </summary>
        private int _jobID;
        /// <summary>
        /// Only the reference is fixed; the PrintJob's own properties stay writable by anyone
        /// holding it.
        /// </summary>
        private PrintJob _jobInfo;

        /// <summary>
        /// Job ID
        /// </summary>
        public int JobID { get { return _jobID; } }

        /// <summary>
        /// All Job Info
        /// </summary>
        public PrintJob JobInfo { get { return _jobInfo; } }

        /// <summary>
        /// Object constructor
        /// </summary>
        /// <param name="intJobID">Job ID</param>
        /// <param name="objJobInfo">Job Info</param>
        public PrintJobChangeEventArgs(int intJobID, PrintJob objJobInfo)
            {
            // The id is held apart from JobInfo.JobId and nothing makes the two agree. A handler
            // that needs the job's number should read JobID, which is set even when JobInfo is
            // null.
            _jobID = intJobID;
            // The job record is kept by reference. Later changes to that PrintJob by the raiser
            // show through JobInfo. A null record is accepted, so the event can still report a job
            // id when no details are available.
            _jobInfo = objJobInfo;
            }
        }    
    
    /// <summary>
    /// This defines the event args for a job change event for a printer
    /// </summary>
    public class JobChangeEventArgs : EventArgs
        {
        /// <summary>
        /// The getter hands out this same list instance. Any handler can change it, and later
        /// handlers will see that change.
        /// </summary>
        private List<PrintJob> _jobInfo;

        /// <summary>
        /// List of job details
        /// </summary>
        public List<PrintJob> JobInfo { get { return _jobInfo; } }

        /// <summary>
        /// Object Constructor
        /// </summary>
        /// <param name="PrinterJobInfo">List of Job Info</param>
        public JobChangeEventArgs(List<PrintJob> PrinterJobInfo)
            {
            // The caller's list is stored by reference, not copied. Adding to or removing from it
            // after the event is raised changes what every handler sees. A null list is accepted
            // without a check, so handlers should expect JobInfo to be null.
            _jobInfo = PrinterJobInfo;
            }
        }    
    }
