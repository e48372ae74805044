/*
 * One completed print job as stored locally and uploaded. Id is the local row key and is excluded
 * from XML serialization, so it is never sent.
 */
using System;
using System.Xml.Serialization;

namespace PrinterMonitor.Storage
{
    [Serializable]
    public class printJob
    {
        [XmlIgnore]
        public int Id { get; set; }

        public string document_filename { get; set; }

        public int pages { get; set; }

        public DateTime date_time { get; set; }

        public string printer_name { get; set; }

        public bool is_color { get; set; }

        public string full_username { get; set; }

        public int copies { get; set; }

        public string page_format { get; set; }
    }
}
