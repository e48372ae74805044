// Stand-in for Windows' WMI: the objects and the searcher that the project calls.
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>
    /// A WMI instance: its properties by name; a property that it does not hold is null.
    /// </summary>
    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementBaseObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName]
        {
            get
            {
                object value;
                // A name the object lacks gives null here and through Properties, whereas WMI
                // throws ManagementException for a property the class does not define.
                properties.TryGetValue(propertyName, out value);
                return value;
            }
        }

        public PropertyDataCollection Properties
        {
            get { return new PropertyDataCollection(this); }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(Dictionary<string, object> properties) : base(properties)
        {
        }
    }

    public class PropertyDataCollection
    {
        private readonly ManagementBaseObject owner;

        internal PropertyDataCollection(ManagementBaseObject owner)
        {
            this.owner = owner;
        }

        public PropertyData this[string propertyName]
        {
            get { return new PropertyData(owner[propertyName]); }
        }
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    /// <summary>
    /// Answers "SELECT * FROM class" with the class's instances.
    /// </summary>
    public class ManagementObjectSearcher
    {
        private readonly string className;

        public ManagementObjectSearcher(string queryString)
        {
            // Only the class after FROM is read; a WHERE clause is ignored and every instance
            // returned, unlike WMI, which filters.
            className = Regex.Match(queryString, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
        }

        public ManagementObjectCollection Get()
        {
            List<ManagementObject> objects = new List<ManagementObject>();
            foreach (string text in SpoolFolder.ReadInstances(className).Values)
                objects.Add(new ManagementObject(SpoolFolder.Parse(text)));
            return new ManagementObjectCollection(objects);
        }
    }
}
