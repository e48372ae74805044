/*
 * Request body for an upload: the account plus its jobs, serialized under a root element named
 * xml.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrinterMonitor.Storage
{
    [Serializable]
    [XmlRoot("xml")]
    public class UploadRequest
    {
        public UserAccount user { get; set;}
        public List<printJob> printJobs { get; set;}
    }
}
