// Stand-in for the Jet 4.0 OLE DB provider (System.Data.OleDb), which Mono does not implement.
// It holds only the members that BazaPodataka calls and hands the work on to SQLite through
// Mono.Data.Sqlite: the given SQL runs as it stands, `?` placeholders bound in the order of the
// parameters. Values come back as Jet gives them: integers as Int32 (Jet 4.0 has no 64-bit
// integer), and dates from the text that the server stores.
using System.Collections;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        private string dataSource;
        internal SqliteConnection Sqlite;

        public OleDbConnection(string connectionString)
        {
            foreach (string part in connectionString.Split(';'))
            {
                if (part.StartsWith("Data Source=", StringComparison.OrdinalIgnoreCase))
                    dataSource = part.Substring("Data Source=".Length);
            }
        }

        public void Open()
        {
            // Jet opens an existing database file; it never creates one.
            if (!File.Exists(dataSource))
                throw new FileNotFoundException("Could not find file '" + dataSource + "'.", dataSource);
            Sqlite = new SqliteConnection("Data Source=" + dataSource);
            Sqlite.Open();
        }
    }

    public class OleDbParameterCollection
    {
        internal ArrayList Values = new ArrayList();

        public void AddWithValue(string parameterName, object value)
        {
            Values.Add(value);
        }
    }

    public class OleDbCommand
    {
        private string text;
        private OleDbConnection connection;

        public OleDbCommand(string cmdText, OleDbConnection conn)
        {
            text = cmdText;
            connection = conn;
            Parameters = new OleDbParameterCollection();
        }

        public OleDbParameterCollection Parameters { get; private set; }

        private SqliteCommand Prepare()
        {
            SqliteCommand cmd = new SqliteCommand(text, connection.Sqlite);
            foreach (object value in Parameters.Values)
                cmd.Parameters.Add(new SqliteParameter { Value = value });
            return cmd;
        }

        public object ExecuteScalar()
        {
            object o = Prepare().ExecuteScalar();
            return (o is long) ? (object)(int)(long)o : o;
        }

        public int ExecuteNonQuery()
        {
            return Prepare().ExecuteNonQuery();
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(Prepare().ExecuteReader());
        }
    }

    public class OleDbDataReader
    {
        private SqliteDataReader reader;

        internal OleDbDataReader(SqliteDataReader r)
        {
            reader = r;
        }

        public bool Read() { return reader.Read(); }
        public void Close() { reader.Close(); }
        public int GetInt32(int i) { return Convert.ToInt32(reader.GetValue(i)); }
        public short GetInt16(int i) { return Convert.ToInt16(reader.GetValue(i)); }
        public byte GetByte(int i) { return Convert.ToByte(reader.GetValue(i)); }
        public string GetString(int i) { return reader.GetString(i); }
        public DateTime GetDateTime(int i) { return DateTime.Parse(reader.GetString(i)); }
    }
}
