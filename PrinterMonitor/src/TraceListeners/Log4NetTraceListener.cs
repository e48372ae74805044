/*
 * Forwards System.Diagnostics trace output to a log4net logger at Debug level, treating Write and
 * WriteLine alike. A null logger passed to the second constructor turns both into no-ops.
 */
using log4net;

namespace PrinterMonitor.TraceListeners
{
    public class Log4NetTraceListener : System.Diagnostics.TraceListener
    {
        private readonly ILog _log;

        public Log4NetTraceListener()
        {
            _log = LogManager.GetLogger("System.Diagnostics.Redirection");
        }

        public Log4NetTraceListener(ILog log)
        {
            _log = log;
        }

        public override void Write(string message)
        {
            if (_log != null)
            {
                _log.Debug(message);
            }
        }

        public override void WriteLine(string message)
        {
            if (_log != null)
            {
                _log.Debug(message);
            }
        }
    }
}
