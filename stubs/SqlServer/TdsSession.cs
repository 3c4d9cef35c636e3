// Stands in for Microsoft SQL Server: one client connection — PRELOGIN, LOGIN7, SQL batches run on
// the database's SQLite file, and attention (cancel).
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
    internal sealed class TdsSession
    {
        private const int IntColumn = 0, FloatColumn = 1, TextColumn = 2, BinaryColumn = 3;

        private readonly StandInServer server;
        private readonly Socket socket;
        private readonly NetworkStream stream;
        private readonly TdsWriter writer;
        private readonly object gate = new object();

        private SQLiteConnection database;
        private string databaseName;
        private int textSize = int.MaxValue;
        private bool parseOnly, noCount, batchFailed, finished = true, attentionAnswered;
        private volatile bool cancelled;
        private Thread worker;

        public TdsSession(StandInServer server, Socket socket)
        {
            this.server = server;
            this.socket = socket;
            stream = new NetworkStream(socket);
            writer = new TdsWriter(stream);
        }

        public void Close()
        {
            socket.Close();
        }

        public void Run()
        {
            try
            {
                int type;
                byte[] message;
                while ((message = ReadMessage(out type)) != null)
                {
                    if (type == 0x12) PreLogin();
                    else if (type == 0x10 && !Login(message)) break;
                    else if (type == 0x06) Attention();
                    else if (type == 0x01 && database != null) StartBatch(Encoding.Unicode.GetString(message, BitConverter.ToInt32(message, 0), message.Length - BitConverter.ToInt32(message, 0)));
                }
            }
            catch (Exception)
            {
                // The client went away, or the server is closing.
            }
            finally
            {
                StopWorker();
                if (database != null) database.Dispose();
                socket.Close();
                server.Forget(this);
            }
        }

        private byte[] ReadMessage(out int type)
        {
            MemoryStream body = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFully(header, 8)) return null;
                type = header[0];
                byte[] data = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFully(data, data.Length)) return null;
                body.Write(data, 0, data.Length);
            }
            while ((header[1] & 1) == 0);
            return body.ToArray();
        }

        private bool ReadFully(byte[] data, int count)
        {
            for (int at = 0, read; at < count; at += read)
            {
                read = stream.Read(data, at, count - at);
                if (read <= 0) return false;
            }
            return true;
        }

        private void PreLogin()
        {
            // Options VERSION, ENCRYPTION = 2 (not supported), INSTOPT, THREADID (empty), MARS = 0; offsets big-endian.
            writer.Bytes(new byte[] { 0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 0, 4, 0, 34, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 2, 0, 0 });
            writer.End();
        }

        private bool Login(byte[] login)
        {
            Func<int, string> text = at => Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, at), BitConverter.ToUInt16(login, at + 2) * 2);
            byte[] password = new byte[BitConverter.ToUInt16(login, 46) * 2];
            for (int i = 0; i < password.Length; i++)
            {
                int b = login[BitConverter.ToUInt16(login, 44) + i] ^ 0xA5;
                password[i] = (byte)((b << 4) | (b >> 4));
            }
            string user = text(40), wanted = text(68);
            string name = server.FindDatabase(wanted.Length == 0 ? "master" : wanted);
            // A login that sets the integrated-security flag in OptionFlags2 is always refused
            // here, whereas SQL Server can accept Windows logins. Only the one SQL login and
            // password given to the server get in.
            bool known = (login[25] & 0x80) == 0 && string.Equals(user, server.Login, StringComparison.OrdinalIgnoreCase)
                && Encoding.Unicode.GetString(password) == server.Password;
            if (known && name == null)
            {
                writer.Message(4060, 11, string.Format("Cannot open database \"{0}\" requested by the login. The login failed.", wanted), server.Name, 0);
            }
            if (!known || name == null)
            {
                writer.Message(18456, 14, string.Format("Login failed for user '{0}'.", user), server.Name, 0);
                writer.Done(TdsWriter.DoneError, 0);
                writer.End();
                return false;
            }
            database = server.Open(name);
            databaseName = name;
            int packetSize = Math.Max(512, Math.Min(32767, BitConverter.ToInt32(login, 8)));
            writer.EnvChange(1, name, "master");
            writer.EnvChange(4, packetSize.ToString(CultureInfo.InvariantCulture), "4096");
            // The login acknowledgment names the program SqlServerStandIn with the fixed version
            // 15.0.2000, where SQL Server sends its own product name and real version.
            string program = "SqlServerStandIn";
            writer.U8(0xAD);
            writer.U16(1 + 4 + 1 + program.Length * 2 + 4);
            writer.U8(1);
            writer.Bytes(new byte[] { 0x74, 0, 0, 4 });
            writer.BVarChar(program);
            writer.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
            writer.Done(0, 0);
            writer.End();
            writer.PacketSize = packetSize;
            return true;
        }

        private void StartBatch(string text)
        {
            StopWorker();
            cancelled = false;
            finished = false;
            attentionAnswered = false;
            worker = new Thread(() => RunBatch(text)) { IsBackground = true };
            worker.Start();
        }

        private void Attention()
        {
            StopWorker();
            if (!attentionAnswered)
            {
                writer.Done(TdsWriter.DoneAttention, 0);
                writer.End();
            }
        }

        /// <summary>Interrupts the running batch, if any, and waits for its end.</summary>
        private void StopWorker()
        {
            if (worker == null) return;
            lock (gate)
            {
                cancelled = true;
                try
                {
                    if (!finished) database.Cancel();
                }
                catch (Exception)
                {
                }
            }
            worker.Join();
        }

        private void RunBatch(string text)
        {
            batchFailed = false;
            try
            {
                // Each statement runs on its own, and an error skips only that statement. SQL
                // Server compiles the batch first, so there a syntax error stops the whole batch
                // before any statement runs.
                foreach (Statement statement in TSql.Split(text))
                {
                    if (cancelled) break;
                    try
                    {
                        RunStatement(statement.Text, statement.Line);
                    }
                    catch (SQLiteException e)
                    {
                        if (cancelled) break;
                        string message;
                        int number = TSql.Translate(e.Message, out message);
                        // The error names the line where the statement starts, while SQL Server
                        // reports the line of the error itself.
                        Error(number, message, statement.Line);
                    }
                }
            }
            catch (Exception e)
            {
                if (!(e is IOException) && !cancelled) Error(50000, e.Message, 1);
            }
            lock (gate)
            {
                finished = true;
                attentionAnswered = cancelled;
            }
            try
            {
                writer.Done((batchFailed ? TdsWriter.DoneError : 0) | (attentionAnswered ? TdsWriter.DoneAttention : 0), 0);
                writer.End();
            }
            catch (IOException)
            {
            }
        }

        private void Error(int number, string message, int line)
        {
            batchFailed = true;
            writer.Message(number, 16, message, server.Name, line);
            writer.Done(TdsWriter.DoneMore | TdsWriter.DoneError, 0);
        }

        private void RunStatement(string sql, int line)
        {
            Match m = Regex.Match(sql, @"^(\w+)\s*(.*)$", RegexOptions.Singleline);
            string verb = m.Groups[1].Value.ToUpperInvariant(), rest = m.Groups[2].Value.Trim();
            if (verb == "SET")
            {
                // Only SET TEXTSIZE, PARSEONLY and NOCOUNT take effect. Any other SET option is
                // ignored without an error, whereas SQL Server applies it or rejects an unknown
                // one.
                Set(rest);
                return;
            }
            if (verb == "USE")
            {
                if (!parseOnly) Use(rest.Trim('[', ']', '"'), line);
                return;
            }
            sql = TSql.ToSqlite(TSql.Rewrite(verb == "PRINT" ? "SELECT " + rest : sql, Names));
            if (parseOnly)
            {
                try
                {
                    using (SQLiteCommand command = new SQLiteCommand(sql, database)) command.VerifyOnly();
                }
                catch (SQLiteException e)
                {
                    string message;
                    if (TSql.Translate(e.Message, out message) == 102) throw;
                }
                return;
            }
            if (verb == "PRINT")
            {
                using (SQLiteCommand command = new SQLiteCommand(sql, database))
                {
                    writer.Message(0, 0, Convert.ToString(command.ExecuteScalar(), CultureInfo.InvariantCulture), server.Name, line);
                }
                return;
            }
            using (SQLiteCommand command = new SQLiteCommand(sql, database))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                bool rows = reader.FieldCount > 0;
                long count = rows ? SendRows(reader) : reader.RecordsAffected;
                bool counted = rows || Regex.IsMatch(verb, "^(INSERT|UPDATE|DELETE|REPLACE|WITH)$");
                writer.Done(TdsWriter.DoneMore | (counted && !noCount ? TdsWriter.DoneCount : 0), Math.Max(0, count));
            }
        }

        /// <summary>db_name(), @@SERVERNAME and the database list, as SQL SQLite can run.</summary>
        private string Names(string code)
        {
            code = Regex.Replace(code, @"\bdb_name\s*\(\s*\)", Quote(databaseName), RegexOptions.IgnoreCase);
            code = Regex.Replace(code, @"@@SERVERNAME\b", Quote(server.Name), RegexOptions.IgnoreCase);
            // sysdatabases and sys.databases become a list with a single name column and one row
            // per .db file, unlike SQL Server's views, which have many columns.
            return Regex.Replace(code, @"\b(master\.(dbo)?\.)?sysdatabases\b|\bsys\.databases\b", m =>
            {
                List<string> names = new List<string>();
                foreach (string name in server.DatabaseNames()) names.Add("SELECT " + Quote(name) + " AS name");
                return "(" + string.Join(" UNION ALL ", names) + ")";
            }, RegexOptions.IgnoreCase);
        }

        private static string Quote(string text)
        {
            return "'" + text.Replace("'", "''") + "'";
        }

        private void Set(string option)
        {
            Match m = Regex.Match(option, @"^(\w+)\s*(\S*)");
            string name = m.Groups[1].Value.ToUpperInvariant(), value = m.Groups[2].Value.ToUpperInvariant();
            int size;
            if (name == "TEXTSIZE" && int.TryParse(value, out size)) textSize = size > 0 ? size : size == 0 ? 4096 : int.MaxValue;
            if (name == "PARSEONLY") parseOnly = value == "ON";
            if (name == "NOCOUNT") noCount = value == "ON";
        }

        private void Use(string name, int line)
        {
            string found = server.FindDatabase(name);
            if (found == null)
            {
                Error(911, string.Format("Database '{0}' does not exist. Make sure that the name is entered correctly.", name), line);
                return;
            }
            SQLiteConnection old = database;
            lock (gate) database = server.Open(found);
            old.Dispose();
            writer.EnvChange(1, found, databaseName);
            writer.Message(5701, 0, string.Format("Changed database context to '{0}'.", found), server.Name, line);
            databaseName = found;
        }

        /// <summary>COLMETADATA and the rows; column types come from the first rows' values.</summary>
        private long SendRows(SQLiteDataReader reader)
        {
            int columns = reader.FieldCount;
            List<object[]> first = new List<object[]>();
            while (first.Count < 1000 && !cancelled && reader.Read()) first.Add(ReadRow(reader));
            int[] kinds = new int[columns];
            bool[] max = new bool[columns];
            writer.U8(0x81);
            writer.U16(columns);
            for (int i = 0; i < columns; i++)
            {
                // Bits 1 integer, 2 real, 4 text, 8 blob: what the first rows hold, else what the column was declared as.
                int seen = 0;
                foreach (object[] row in first)
                {
                    object v = row[i];
                    seen |= v is long ? 1 : v is double ? 2 : v is string ? 4 : v is byte[] ? 8 : 0;
                    max[i] |= (v is string ? ((string)v).Length * 2 : v is byte[] ? ((byte[])v).Length : 0) > 8000;
                }
                string declared = (reader.GetDataTypeName(i) ?? "").ToUpperInvariant();
                if (seen == 0) seen = Regex.IsMatch(declared, "CHAR|TEXT|CLOB|DATE|TIME") ? 4 : Regex.IsMatch(declared, "BLOB|BINARY") ? 8 : Regex.IsMatch(declared, "REAL|FLOA|DOUB") ? 2 : 1;
                kinds[i] = seen == 8 ? BinaryColumn : seen >= 4 ? TextColumn : seen >= 2 ? FloatColumn : IntColumn;
                writer.I32(0);
                writer.U16(1);
                // Every column goes out as bigint, float, nvarchar or varbinary, chosen from the
                // first rows' values. SQL Server instead sends each column's declared type, such
                // as datetime or decimal.
                writer.Bytes(new[] { new byte[] { 0x26, 8 }, new byte[] { 0x6D, 8 }, new byte[] { 0xE7 }, new byte[] { 0xA5 } }[kinds[i]]);
                if (kinds[i] >= TextColumn) writer.U16(max[i] ? 0xFFFF : 8000);
                if (kinds[i] == TextColumn) writer.Bytes(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 });
                string name = reader.GetName(i) ?? "";
                writer.BVarChar(name.Length > 128 ? name.Substring(0, 128) : name);
            }
            foreach (object[] row in first) SendRow(row, kinds, max);
            long count = first.Count;
            for (; !cancelled && reader.Read(); count++) SendRow(ReadRow(reader), kinds, max);
            return count;
        }

        private static object[] ReadRow(SQLiteDataReader reader)
        {
            object[] row = new object[reader.FieldCount];
            for (int i = 0; i < row.Length; i++)
            {
                switch (reader.GetFieldAffinity(i))
                {
                    case TypeAffinity.Int64: row[i] = reader.GetInt64(i); break;
                    case TypeAffinity.Double: row[i] = reader.GetDouble(i); break;
                    case TypeAffinity.Blob: row[i] = (byte[])reader.GetValue(i); break;
                    case TypeAffinity.Null: break;
                    default: row[i] = reader.GetString(i); break;
                }
            }
            return row;
        }

        private void SendRow(object[] row, int[] kinds, bool[] max)
        {
            writer.U8(0xD1);
            for (int i = 0; i < row.Length; i++)
            {
                object v = row[i];
                if (kinds[i] <= FloatColumn)
                {
                    double d = 0;
                    bool number = v != null && !(v is byte[]) && double.TryParse(Convert.ToString(v, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
                    writer.U8(number ? 8 : 0);
                    if (number && kinds[i] == IntColumn) writer.I64(v is long ? (long)v : (long)d);
                    if (number && kinds[i] == FloatColumn) writer.Bytes(BitConverter.GetBytes(d));
                    continue;
                }
                byte[] data = null;
                if (kinds[i] == BinaryColumn && v != null) data = v as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
                if (kinds[i] == TextColumn && v != null) data = Encoding.Unicode.GetBytes(v is byte[] ? "0x" + BitConverter.ToString((byte[])v).Replace("-", "") : Convert.ToString(v, CultureInfo.InvariantCulture));
                int limit = max[i] ? textSize : 8000;
                // A value over 8000 bytes that first shows up after the 1000 sampled rows, in a
                // column not marked max, is cut to 8000 bytes. SQL Server would not cut it.
                if (data != null && data.Length > limit) Array.Resize(ref data, kinds[i] == TextColumn ? limit & ~1 : limit);
                if (max[i]) writer.Plp(data);
                else if (data == null) writer.U16(0xFFFF);
                else
                {
                    writer.U16(data.Length);
                    writer.Bytes(data);
                }
            }
            writer.Pump();
        }
    }
}
