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
}
