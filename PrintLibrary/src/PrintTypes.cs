using System;

namespace PrintLibrary
{
    /// <summary>
    /// Handler for PrintJobListMonitor.OnJobStatusChange, called with the whole job list.
    /// </summary>
    public delegate void PrinterJobStatusChanged(object Sender, JobChangeEventArgs e);

    /// <summary>
    /// Handler for the per-job change that PrintJobListMonitor raises inside the class.
    /// </summary>
    public delegate void PrintJobStatusChanged(object Sender, PrintJobChangeEventArgs e);

    /// <summary>
    /// DEVMODE dmDuplex values; zero stands for "not reported".
    /// </summary>
    public enum Duplexing
    {
        Simplex = 1,
        Vertical = 2,
        Horizontal = 3
    }

    /// <summary>
    /// The JOB_STATUS_* flags of a job's STATUS notification.
    /// </summary>
    [Flags]
    public enum JOBSTATUS : uint
    {
        JOB_STATUS_PAUSED = 0x00000001,
        JOB_STATUS_ERROR = 0x00000002,
        JOB_STATUS_DELETING = 0x00000004,
        JOB_STATUS_SPOOLING = 0x00000008,
        JOB_STATUS_PRINTING = 0x00000010,
        JOB_STATUS_OFFLINE = 0x00000020,
        JOB_STATUS_PAPEROUT = 0x00000040,
        JOB_STATUS_PRINTED = 0x00000080,
        JOB_STATUS_DELETED = 0x00000100,
        JOB_STATUS_BLOCKED_DEVQ = 0x00000200,
        JOB_STATUS_USER_INTERVENTION = 0x00000400,
        JOB_STATUS_RESTART = 0x00000800,
        JOB_STATUS_COMPLETE = 0x00001000,
        JOB_STATUS_RETAINED = 0x00002000,
        JOB_STATUS_RENDERING_LOCALLY = 0x00004000
    }
}
