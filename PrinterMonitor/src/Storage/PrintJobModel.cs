/*
 * Keeps completed print jobs in a local SQLite file until they are uploaded. The constructor
 * creates the file when absent, opens the one connection every method shares, creates the tables
 * and runs the versioned schema updates, so it must finish before any other call. GetJobs reads
 * all rows in id order, SaveJob inserts or overwrites a row by id, and DeleteJobs removes rows up
 * to a given id; nothing here locks the connection, so callers serialize access.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using log4net;

namespace PrinterMonitor.Storage
{
    class PrintJobModel
    {
        /// <summary>
        /// Target schema version; ApplyUpdates runs the entries of updates above the stored version
        /// up to this number.
        /// </summary>
        private const int CurrentVersion = 1;

        /// <summary>
        /// Version 1 has no statements: the tables made by InitializeTables are the first schema,
        /// so applying it only records the version.
        /// </summary>
        private void DefineUpdates()
        {
            updates[1] = new string[0];
        }

        private Dictionary<int, string[]> updates = new Dictionary<int, string[]>();



        private static readonly ILog Log = LogManager.GetLogger(typeof(Watcher));


        SQLiteConnection connection;

        /// <summary>
        /// A failure while opening or initializing is logged and rethrown, so the constructor does
        /// not return a partly initialized instance.
        /// </summary>
        public PrintJobModel(string dataSourceDirectory)
        {
            string dbPath = Path.Combine(dataSourceDirectory, "data_printjobs.db");
            string connectionString = string.Format("Data Source={0};Version=3;", dbPath);

            DefineUpdates();

            // CreateFile makes an empty database file; an existing file is opened as it stands,
            // keeping its rows and version.
            if (!File.Exists(dbPath))
            {
                Log.DebugFormat("DB Creating at {0}", dbPath);
                SQLiteConnection.CreateFile(dbPath);
            }


            Log.DebugFormat("DB Connection Creating at {0}", dbPath);

            try
            {
                connection = new SQLiteConnection(connectionString);
                Log.DebugFormat("Connecting to database: {0}", connectionString);
                connection.Open();

                // Create tables to hold print job information
                Log.DebugFormat("Initializing DB");
                InitializeTables();

                // Apply available updates, if any
                Log.DebugFormat("Applying updates");
                ApplyUpdates();

                Log.DebugFormat("DB done");

            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                throw;
            }

        }

        /// <summary>
        /// IF NOT EXISTS makes this a no-op on an existing database, so it is safe to run on every
        /// start. date_time is CHAR(19) because SaveJob writes the invariant-culture form
        /// "MM/dd/yyyy HH:mm:ss", which is 19 characters.
        /// </summary>
        private void InitializeTables()
        {
            string sql = "CREATE TABLE IF NOT EXISTS PrintJobs (id INTEGER PRIMARY KEY," +
                                                              "document_filename VARCHAR(255)," +
                                                              "pages INTEGER," +
                                                              "date_time CHAR(19)," +
                                                              "printer_name VARCHAR(255)," +
                                                              "is_color INTEGER," +
                                                              "full_username VARCHAR(255)," +
                                                              "copies INTEGER," +
                                                              "page_format VARCHAR(15))";
            SQLiteCommand command = new SQLiteCommand(sql, connection);
            command.ExecuteNonQuery();

            sql = "CREATE TABLE IF NOT EXISTS Version (ver INTEGER PRIMARY KEY)";
            command = new SQLiteCommand(sql, connection);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns 0 when the Version table has no row, which is the state right after
        /// InitializeTables on a new file.
        /// </summary>
        public int GetDbVersion()
        {
            string sql = "SELECT ver FROM Version LIMIT 1";
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                if (reader.Read())
                {
                    return Convert.ToInt32(reader["ver"]);
                }
            }

            return 0;
        }

        /// <summary>
        /// Steps from the stored version to CurrentVersion inside one transaction. For a new file,
        /// dbVersion is 0, so version 1 runs its empty statement list, the UPDATE touches no row,
        /// the INSERT stores 1, the loop ends and the transaction commits. A failing statement
        /// rolls back and returns without committing, leaving the stored version as it was.
        /// </summary>
        private void ApplyUpdates()
        {
            int dbVersion = GetDbVersion();

            // Start transaction for updates
            SQLiteTransaction trans = connection.BeginTransaction();

            while (CurrentVersion > dbVersion)
            {
                int version = dbVersion + 1;
                if (updates.ContainsKey(version))
                {
                    string[] updateSql = updates[version];
                    foreach (string sql in updateSql)
                    {
                        try
                        {
                            SQLiteCommand command = new SQLiteCommand(sql, connection);
                            command.ExecuteNonQuery();
                        }
                        catch
                        {
                            trans.Rollback();
                            return;
                        }
                    }

                    // Update the database version
                    try
                    {
                        string sql = "UPDATE Version SET ver = ?";
                        SQLiteCommand command = new SQLiteCommand(sql, connection);
                        command.Parameters.AddWithValue("ver", version);
                        // The table starts empty, so the first version is inserted.
                        if (command.ExecuteNonQuery() == 0)
                        {
                            command.CommandText = "INSERT INTO Version (ver) VALUES (?)";
                            command.ExecuteNonQuery();
                        }
                    }
                    catch
                    {
                        trans.Rollback();
                        return;
                    }
                }
                dbVersion = version;
            }

            trans.Commit();

        }

        /// <summary>
        /// Only a null reference gives the default; any other value is converted with ToString.
        /// </summary>
        private string ToStringOrDefault(object value, string defaultValue)
        {
            if (value == null) return defaultValue;
            return value.ToString();
        }

        /// <summary>
        /// Maps one row to a printJob. The date is parsed with the invariant culture to match how
        /// SaveJob wrote it, and is_color is true only when the stored value reads as 1, the form
        /// the bool from SaveJob is stored in.
        /// </summary>
        private printJob PrintJobFromReader(SQLiteDataReader reader)
        {
            printJob printJob = new printJob()
            {
                Id = int.Parse(reader["id"].ToString()),
                document_filename = ToStringOrDefault(reader["document_filename"], ""),
                pages = int.Parse(reader["pages"].ToString()),
                date_time = DateTime.Parse(ToStringOrDefault(reader["date_time"], ""), CultureInfo.InvariantCulture),
                full_username = ToStringOrDefault(reader["full_username"], ""),
                is_color = int.Parse(reader["is_color"].ToString()) == 1,
                printer_name = ToStringOrDefault(reader["printer_name"], ""),
                copies = int.Parse(reader["copies"].ToString()),
                page_format = ToStringOrDefault(reader["page_format"], "")
            };

            return printJob;
        }

        /// <summary>
        /// Rows are copied into a list before the reader closes, so the result can be enumerated
        /// more than once after the command is disposed.
        /// </summary>
        public IEnumerable<printJob> GetJobs()
        {
            LinkedList<printJob> printJobs = new LinkedList<printJob>();

            string sql = "SELECT * FROM PrintJobs ORDER BY id ASC";
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    printJobs.AddLast(PrintJobFromReader(reader));
                }
            }

            return printJobs;
        }

        /// <summary>
        /// Deletes every row with id at or below maxId and returns how many were removed; rows with
        /// larger ids stay.
        /// </summary>
        public int DeleteJobs(int maxId)
        {
            string sql = "DELETE FROM PrintJobs WHERE id <= ?";
            SQLiteCommand command = new SQLiteCommand(sql, connection);
            command.Parameters.AddWithValue("id", maxId);
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// INSERT OR REPLACE keys on id, so a job whose Id matches a stored row overwrites it
        /// instead of failing. Values bind by position in table column order, so the parameter
        /// order must match InitializeTables. Returns the rows affected.
        /// </summary>
        public int SaveJob(printJob job)
        {
            string sql = "INSERT OR REPLACE INTO PrintJobs VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?)";
            SQLiteCommand command = new SQLiteCommand(sql, connection);

            command.Parameters.AddWithValue("id", job.Id);
            command.Parameters.AddWithValue("document_filename", job.document_filename);
            command.Parameters.AddWithValue("pages", job.pages);
            command.Parameters.AddWithValue("date_time", job.date_time.ToString(CultureInfo.InvariantCulture));
            command.Parameters.AddWithValue("printer_name", job.printer_name);
            command.Parameters.AddWithValue("is_color", job.is_color);
            command.Parameters.AddWithValue("full_username", job.full_username);
            command.Parameters.AddWithValue("copies", job.copies);
            command.Parameters.AddWithValue("page_format", job.page_format);

            return command.ExecuteNonQuery();
        }
    }
}
