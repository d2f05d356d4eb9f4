using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;

namespace ZenleNix.Client.SQL
{
    /// <summary>
    /// One SQLite database file in the database folder. The connection is opened by the
    /// constructor when the file exists and stays null otherwise, until CreateDatabase makes the
    /// file. Times are written in UTC and read back as local times.
    /// </summary>
    public class DB_Base : IDisposable
    {
        protected SQLiteConnection Connection = null;
        private readonly string FullPathFilename;
        private readonly bool ReadOnly;

        public static string Path
        {
            get { return Config.GetDatabaseFolder(); }
        }

        protected DB_Base(string filename, bool readOnly)
        {
            FullPathFilename = Path + filename;
            ReadOnly = readOnly;
            if (DatabaseExists())
                Open();
        }

        private void Open()
        {
            Connection = new SQLiteConnection("Data Source=" + FullPathFilename + ";Version=3;" + (ReadOnly ? "Read Only=True;" : ""));
            Connection.Open();
        }

        public bool DatabaseExists()
        {
            return File.Exists(FullPathFilename);
        }

        /// <summary>
        /// Creates the folder and an empty database file, then opens it.
        /// </summary>
        public void CreateDatabase()
        {
            Directory.CreateDirectory(Path);
            SQLiteConnection.CreateFile(FullPathFilename);
            Open();
        }

        public bool TableExists(string table)
        {
            using (SQLiteCommand command = new SQLiteCommand("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @name", Connection))
            {
                command.Parameters.Add(new SQLiteParameter("@name", table));
                return Convert.ToInt64(command.ExecuteScalar()) > 0;
            }
        }

        public void Dispose()
        {
            if (Connection != null)
                Connection.Dispose();
            Connection = null;
        }

        /// <summary>
        /// One object for each row of the query; a database that does not exist yet gives none.
        /// </summary>
        protected List<T> Read<T>(string query, Func<SQLiteDataReader, T> readRow, params SQLiteParameter[] parameters)
        {
            var list = new List<T>();
            if (Connection == null)
                return list;

            using (SQLiteCommand command = new SQLiteCommand(query, Connection))
            {
                command.Parameters.AddRange(parameters);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        list.Add(readRow(reader));
                }
            }
            return list;
        }

        #region Reading columns by name: a missing column or NULL gives the default

        private static object SafeGetValue(SQLiteDataReader reader, string column)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {
                if (string.Equals(reader.GetName(i), column, StringComparison.OrdinalIgnoreCase))
                    return reader.IsDBNull(i) ? null : reader.GetValue(i);
            }
            return null;
        }

        protected static string SafeGetString(SQLiteDataReader reader, string column)
        {
            object value = SafeGetValue(reader, column);
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        protected static long SafeGetLong(SQLiteDataReader reader, string column)
        {
            return SafeGetLongWithNull(reader, column) ?? 0;
        }

        protected static long? SafeGetLongWithNull(SQLiteDataReader reader, string column)
        {
            object value = SafeGetValue(reader, column);
            return value == null ? (long?)null : Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        protected static bool? SafeGetBoolWithNull(SQLiteDataReader reader, string column)
        {
            long? value = SafeGetLongWithNull(reader, column);
            return value == null ? (bool?)null : value != 0;
        }

        protected static Guid SafeGetGUID(SQLiteDataReader reader, string column)
        {
            Guid guid;
            return Guid.TryParse(SafeGetString(reader, column), out guid) ? guid : Guid.Empty;
        }

        /// <summary>
        /// DATETIME columns come back as DateTime holding the stored UTC time; computed columns
        /// such as MAX(date_created) come back as text. Both give local time; NULL gives MinValue.
        /// </summary>
        protected static DateTime SafeGetDateTime(SQLiteDataReader reader, string column)
        {
            object value = SafeGetValue(reader, column);
            if (value == null)
                return DateTime.MinValue;

            DateTime time = value is DateTime ? (DateTime)value : DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            return DateTime.SpecifyKind(time, DateTimeKind.Utc).ToLocalTime();
        }

        #endregion
    }
}
