// Stand-in for the upload server: writes out the print jobs that PrinterMonitor uploads.
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Linq;

namespace UploadServer
{
    /// <summary>
    /// Listens on http://127.0.0.1:port/, writes each uploaded user and print job and answers 200;
    /// a body that is not an upload gets 400.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            int port;
            if (args.Length != 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: UploadServer <port>");
                return 2;
            }

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:{0}/", port);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream))
                {
                    body = reader.ReadToEnd();
                }
                context.Response.StatusCode = Report(body) ? 200 : 400;
                context.Response.Close();
            }
        }

        /// <summary>
        /// Writes the user and one line per print job of an upload; false when the body is not one.
        /// </summary>
        private static bool Report(string body)
        {
            XElement root = null;
            try
            {
                root = XElement.Parse(body);
            }
            catch (XmlException)
            {
            }

            if (root == null || root.Name != "xml" || root.Element("user") == null || root.Element("printJobs") == null)
            {
                Console.WriteLine("{0:T} refused: {1}", DateTime.Now, body);
                return false;
            }

            XElement user = root.Element("user");
            Console.WriteLine("{0:T} upload from {1} (login {2}, passhash {3}):", DateTime.Now,
                (string)user.Element("email"), (string)user.Element("account_login"), (string)user.Element("passhash"));
            foreach (XElement job in root.Element("printJobs").Elements("printJob"))
            {
                Console.WriteLine("  {0}: {1}, {2} pages, {3} copies, {4}, {5}, {6}, {7}",
                    (string)job.Element("printer_name"), (string)job.Element("document_filename"),
                    (string)job.Element("pages"), (string)job.Element("copies"),
                    (string)job.Element("is_color") == "true" ? "colour" : "monochrome",
                    (string)job.Element("page_format"), (string)job.Element("full_username"), (string)job.Element("date_time"));
            }
            return true;
        }
    }
}
