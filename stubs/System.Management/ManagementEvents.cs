// Stand-in for Windows' WMI: instance events, found by polling the class's folder.
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent)
        {
            NewEvent = newEvent;
        }

        public ManagementBaseObject NewEvent { get; private set; }
    }

    public class ConnectionOptions
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public string Authority { get; set; }
    }

    /// <summary>
    /// Only the local machine's data folder is served, so there is nothing to connect to.
    /// </summary>
    public class ManagementScope
    {
        public ManagementScope(string path, ConnectionOptions options)
        {
        }

        public void Connect()
        {
        }
    }

    public class EventQuery
    {
        public EventQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; private set; }
    }

    /// <summary>
    /// Polls the folder of the class in "Within seconds Where TargetInstance ISA 'class'" at that
    /// interval, and raises EventArrived once for each instance file created, changed or deleted
    /// since the last poll.
    /// </summary>
    public class ManagementEventWatcher
    {
        private readonly string className;
        private readonly TimeSpan interval;
        private ManualResetEvent stopped;

        public event EventArrivedEventHandler EventArrived;

        public ManagementEventWatcher(ManagementScope scope, EventQuery query)
        {
            // Only the class after ISA and the Within interval are read; the FROM event class and
            // the rest of the Where clause are ignored, so creations, changes and deletions all
            // raise EventArrived, whereas WMI delivers only the event class the query names.
            className = Regex.Match(query.QueryString, @"ISA\s+'(\w+)'", RegexOptions.IgnoreCase).Groups[1].Value;
            string within = Regex.Match(query.QueryString, @"Within\s+([\d.]+)", RegexOptions.IgnoreCase).Groups[1].Value;
            interval = TimeSpan.FromSeconds(double.Parse(within, CultureInfo.InvariantCulture));
        }

        public void Start()
        {
            SortedDictionary<string, string> seen = SpoolFolder.ReadInstances(className);
            ManualResetEvent stop = stopped = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                while (!stop.WaitOne(interval))
                    seen = Poll(seen);
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            if (stopped != null)
                stopped.Set();
        }

        private SortedDictionary<string, string> Poll(SortedDictionary<string, string> seen)
        {
            SortedDictionary<string, string> now = SpoolFolder.ReadInstances(className);
            foreach (KeyValuePair<string, string> instance in now)
            {
                string before;
                if (!seen.TryGetValue(instance.Key, out before) || before != instance.Value)
                    Raise(instance.Value);
            }
            foreach (KeyValuePair<string, string> instance in seen)
            {
                if (!now.ContainsKey(instance.Key))
                    Raise(instance.Value);
            }
            return now;
        }

        private void Raise(string instanceText)
        {
            EventArrivedEventHandler handler = EventArrived;
            if (handler == null)
                return;
            Dictionary<string, object> newEvent = new Dictionary<string, object>();
            newEvent["TargetInstance"] = new ManagementBaseObject(SpoolFolder.Parse(instanceText));
            handler(this, new EventArrivedEventArgs(new ManagementBaseObject(newEvent)));
        }
    }
}
