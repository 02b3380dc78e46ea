// SQL Server stand-in: SQL Server can't be had here, so this small server answers the part of TDS 7.4 that
// SqlClient sends for ShareFunc's database functions (pre-login without TLS, login, SQL batches, sp_executesql RPCs,
// transaction manager requests, bulk loads) and hands the SQL to SQLite through Mono.Data.Sqlite.
// It listens on 127.0.0.1 only, checks no login, and serves every client on one SQLite connection, one request at a time.
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerStandIn {
    public class TdsServer : IDisposable {
        // packet types
        const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, BulkLoad = 0x07, TransactionManager = 0x0E, Login = 0x10, PreLogin = 0x12;
        // tokens
        const byte ColMetadata = 0x81, Row = 0xD1, ReturnStatus = 0x79, Error = 0xAA, LoginAck = 0xAD, EnvChange = 0xE3, Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20, SelectCommand = 0xC1, OtherCommand = 0xC3;
        // data types
        const byte IntN = 0x26, BitN = 0x68, DecimalN = 0x6A, NumericN = 0x6C, FloatN = 0x6D, DateTimeN = 0x6F, NVarChar = 0xE7, NChar = 0xEF;
        const int PacketSize = 4096;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        readonly TcpListener listener;
        readonly SqliteConnection db;
        readonly object gate = new object();
        long transaction;
        bool inTransaction;

        public int Port {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public TdsServer(int port, string database) {
            db = new SqliteConnection("Data Source=" + database);
            db.Open();
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Dispose() {
            listener.Stop();
            lock (gate) db.Dispose();
        }

        class Column {
            public string Name = "";
            public byte Type;
            public int Size;
            public byte Precision, Scale;
        }

        class Client {
            public string BulkTable;
        }

        void Accept() {
            while (true) {
                TcpClient tcp;
                try {
                    tcp = listener.AcceptTcpClient();
                } catch (Exception) {
                    return;
                }
                new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient tcp) {
            var client = new Client();
            using (tcp)
            using (var stream = tcp.GetStream()) {
                try {
                    byte type;
                    for (byte[] message; (message = ReadMessage(stream, out type)) != null;) {
                        byte[] reply;
                        lock (gate) reply = Handle(client, type, message);
                        WriteMessage(stream, reply);
                    }
                } catch (Exception) {
                    // the client went away, or sent what this stand-in does not read: the connection ends
                }
            }
        }

        static byte[] ReadMessage(Stream stream, out byte type) {
            var body = new MemoryStream();
            var header = new byte[8];
            do {
                if (!ReadFull(stream, header)) {
                    type = 0;
                    return null;
                }
                type = header[0];
                var data = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFull(stream, data))
                    return null;
                body.Write(data, 0, data.Length);
            } while ((header[1] & 1) == 0);
            return body.ToArray();
        }

        static bool ReadFull(Stream stream, byte[] buffer) {
            for (int offset = 0, read; offset < buffer.Length; offset += read)
                if ((read = stream.Read(buffer, offset, buffer.Length - offset)) <= 0)
                    return false;
            return true;
        }

        static void WriteMessage(Stream stream, byte[] body) {
            int offset = 0;
            byte id = 1;
            do {
                int length = Math.Min(PacketSize - 8, body.Length - offset);
                var packet = new byte[length + 8];
                packet[0] = Reply;
                packet[1] = (byte)(offset + length == body.Length ? 1 : 0);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = id++;
                Buffer.BlockCopy(body, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
            } while (offset < body.Length);
        }

        byte[] Handle(Client client, byte type, byte[] message) {
            var buffer = new MemoryStream();
            var w = new BinaryWriter(buffer, Encoding.Unicode);
            var r = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
            // SQL batches, RPCs and transaction requests begin with ALL_HEADERS, whose first DWORD is its own length
            if (type == SqlBatch || type == Rpc || type == TransactionManager)
                r.BaseStream.Position = r.ReadUInt32();
            byte doneToken = type == Rpc ? DoneProc : Done;
            try {
                switch (type) {
                    case PreLogin:
                        return PreLoginReply();
                    case Login:
                        // Login always succeeds with this fixed collation change and
                        // acknowledgement. The user, password and database in the login message
                        // are never read, where SQL Server checks them.
                        WriteEnvChange(w, 7, Collation, new byte[0]);
                        LoginAckReply(w);
                        break;
                    case SqlBatch:
                        // The batch text goes to SQLite almost unchanged, apart from the DELETE
                        // rewrite in Execute. T-SQL that SQLite does not accept therefore fails
                        // with SQLite's own message, where SQL Server would run it.
                        Batch(w, client, Encoding.Unicode.GetString(r.ReadBytes(message.Length)));
                        break;
                    case Rpc:
                        ExecuteSql(w, r);
                        w.Write(ReturnStatus);
                        w.Write(0);
                        break;
                    case TransactionManager:
                        Transaction(w, r.ReadUInt16());
                        break;
                    case BulkLoad:
                        WriteDone(w, Done, DoneCount, OtherCommand, Bulk(r, client.BulkTable));
                        return buffer.ToArray();
                    case Attention:
                        // The reply only acknowledges the attention and cancels nothing. Each
                        // request has already run and been answered before the next message is
                        // read, whereas SQL Server stops the request that is still running.
                        WriteDone(w, Done, DoneAttention, 0, 0);
                        return buffer.ToArray();
                    default:
                        // Any other packet type ends in an error reply here, where SQL Server
                        // serves it.
                        throw new NotSupportedException("TDS packet type 0x" + type.ToString("X2"));
                }
                WriteDone(w, doneToken, 0, 0, 0);
            } catch (Exception e) {
                WriteError(w, e.Message);
                WriteDone(w, doneToken, DoneError, 0, 0);
            }
            return buffer.ToArray();
        }

        static byte[] PreLoginReply() {
            // VERSION, ENCRYPTION (0x02: not supported, so no TLS), INSTOPT, MARS
            byte[] tokens = { 0, 1, 2, 4 };
            byte[][] values = { new byte[] { 11, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
            var reply = new MemoryStream();
            int offset = tokens.Length * 5 + 1;
            for (int i = 0; i < tokens.Length; i++) {
                reply.Write(new[] { tokens[i], (byte)(offset >> 8), (byte)offset, (byte)0, (byte)values[i].Length }, 0, 5);
                offset += values[i].Length;
            }
            reply.WriteByte(0xFF);
            foreach (var value in values)
                reply.Write(value, 0, value.Length);
            return reply.ToArray();
        }

        static void LoginAckReply(BinaryWriter w) {
            const string name = "SQL Server stand-in";
            w.Write(LoginAck);
            w.Write((ushort)(1 + 4 + 1 + name.Length * 2 + 4));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            WriteBVarChar(w, name);
            w.Write(new byte[] { 11, 0, 0, 0 });
        }

        void Batch(BinaryWriter w, Client client, string sql) {
            var bulk = Regex.Match(sql, @"^\s*insert\s+bulk\s+(.+?)\s*\(", Options);
            var metadata = Regex.Match(sql, @"^\s*select\s+@@trancount;\s*SET\s+FMTONLY\s+ON\s+select\s+\*\s+from\s+(.+?)\s+SET\s+FMTONLY\s+OFF", Options);
            if (bulk.Success)
                client.BulkTable = bulk.Groups[1].Value;
            else if (metadata.Success)
                BulkMetadata(w, metadata.Groups[1].Value);
            else
                Execute(w, sql, new Dictionary<string, object>(), Done);
        }

        /// <summary>sp_executesql: @stmt, @params, then the parameters themselves</summary>
        void ExecuteSql(BinaryWriter w, BinaryReader r) {
            if (r.ReadUInt16() != 0xFFFF || r.ReadUInt16() != 10)
                throw new NotSupportedException("Only sp_executesql is served.");
            r.ReadUInt16();
            var values = new List<KeyValuePair<string, object>>();
            while (r.BaseStream.Position < r.BaseStream.Length) {
                var name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                r.ReadByte();
                values.Add(new KeyValuePair<string, object>(name, ReadValue(r, ReadType(r))));
            }
            Execute(w, (string)values[0].Value, values.Skip(2).ToDictionary(v => v.Key, v => v.Value), DoneInProc);
        }

        void Transaction(BinaryWriter w, ushort request) {
            var descriptor = BitConverter.GetBytes(transaction);
            // Only begin, commit and rollback requests are served. A nested begin reaches SQLite
            // as a second BEGIN, which SQLite refuses.
            if (request == 5) {
                Run("BEGIN");
                inTransaction = true;
                descriptor = BitConverter.GetBytes(++transaction);
                WriteEnvChange(w, 8, descriptor, new byte[0]);
            } else if (request == 7 || request == 8) {
                Run(request == 7 ? "COMMIT" : "ROLLBACK");
                inTransaction = false;
                WriteEnvChange(w, (byte)(request == 7 ? 9 : 10), new byte[0], descriptor);
            } else
                throw new NotSupportedException("Transaction request " + request);
        }

        /// <summary>SqlBulkCopy's first query: @@trancount, the target's columns with no rows, and their collations</summary>
        void BulkMetadata(BinaryWriter w, string table) {
            Column[] columns;
            using (var command = new SqliteCommand("select * from " + table + " where 0", db))
            using (var reader = command.ExecuteReader())
                columns = Columns(reader);

            var count = new[] { new Column { Type = IntN, Size = 4 } };
            WriteColumns(w, count);
            // @@trancount is reported as 1 inside a transaction and 0 outside it. SQL Server
            // reports the nesting depth, which can be above 1.
            WriteRow(w, count, inTransaction ? 1 : 0);
            WriteDone(w, Done, DoneMore | DoneCount, SelectCommand, 1);

            WriteColumns(w, columns);
            WriteDone(w, Done, DoneMore | DoneCount, SelectCommand, 0);

            var collations = new[] {
                new Column { Name = "colid", Type = IntN, Size = 4 },
                new Column { Name = "name", Type = NVarChar, Size = 256 },
                new Column { Name = "tds_collation_100", Type = NVarChar, Size = 10 },
                new Column { Name = "collation_name", Type = NVarChar, Size = 256 },
            };
            WriteColumns(w, collations);
            for (int i = 0; i < columns.Length; i++)
                WriteRow(w, collations, i + 1, columns[i].Name, null, null);
            WriteDone(w, Done, DoneMore | DoneCount, SelectCommand, columns.Length);
        }

        long Bulk(BinaryReader r, string table) {
            Column[] columns = null;
            SqliteCommand insert = null;
            long rows = 0;
            for (byte token; (token = r.ReadByte()) != Done;) {
                if (token == ColMetadata) {
                    columns = new Column[r.ReadUInt16()];
                    for (int i = 0; i < columns.Length; i++) {
                        r.ReadUInt32();
                        r.ReadUInt16();
                        columns[i] = ReadType(r);
                        columns[i].Name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                    }
                    insert = new SqliteCommand("insert into " + table + " (" + string.Join(", ", columns.Select(c => "[" + c.Name + "]"))
                        + ") values (" + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")", db);
                } else if (token == Row) {
                    insert.Parameters.Clear();
                    for (int i = 0; i < columns.Length; i++)
                        insert.Parameters.AddWithValue("@p" + i, ReadValue(r, columns[i]) ?? DBNull.Value);
                    rows += insert.ExecuteNonQuery();
                } else
                    throw new NotSupportedException("Bulk load token 0x" + token.ToString("X2"));
            }
            return rows;
        }

        /// <summary>Runs each statement of a batch; a statement's tokens are written only when all of it has run.</summary>
        void Execute(BinaryWriter w, string sql, Dictionary<string, object> args, byte doneToken) {
            foreach (var statement in Split(sql)) {
                // T-SQL's "DELETE table WHERE ..." needs FROM in SQLite
                var text = Regex.Replace(statement, @"^(\s*)delete\s+(?!from\s)", "$1DELETE FROM ", Options);
                var part = new MemoryStream();
                var pw = new BinaryWriter(part, Encoding.Unicode);
                using (var command = new SqliteCommand(text, db)) {
                    foreach (var arg in args)
                        if (Regex.IsMatch(text, Regex.Escape(arg.Key) + @"\b", RegexOptions.IgnoreCase))
                            command.Parameters.AddWithValue(arg.Key, arg.Value ?? DBNull.Value);
                    long before = TotalChanges();
                    bool select;
                    long rows = 0;
                    using (var reader = command.ExecuteReader()) {
                        select = reader.FieldCount > 0;
                        if (select) {
                            var columns = Columns(reader);
                            WriteColumns(pw, columns);
                            for (; reader.Read(); rows++)
                                WriteRow(pw, columns, Enumerable.Range(0, columns.Length).Select(i => Value(reader, i)).ToArray());
                        }
                    }
                    if (select)
                        WriteDone(pw, doneToken, DoneMore | DoneCount, SelectCommand, rows);
                    else if (Regex.IsMatch(text, @"^\s*(insert|update|delete)\b", Options))
                        WriteDone(pw, doneToken, DoneMore | DoneCount, OtherCommand, TotalChanges() - before);
                    else
                        WriteDone(pw, doneToken, DoneMore, OtherCommand, 0);
                }
                w.Write(part.ToArray());
            }
        }

        static IEnumerable<string> Split(string sql) {
            int start = 0;
            char quote = '\0';
            for (int i = 0; i < sql.Length; i++) {
                char c = sql[i];
                if (quote != '\0') {
                    if (c == quote)
                        quote = '\0';
                } else if (c == '\'' || c == '"')
                    quote = c;
                else if (c == '[')
                    quote = ']';
                else if (c == ';') {
                    if (sql.Substring(start, i - start).Trim() != "")
                        yield return sql.Substring(start, i - start);
                    start = i + 1;
                }
            }
            if (sql.Substring(start).Trim() != "")
                yield return sql.Substring(start);
        }

        void Run(string sql) {
            using (var command = new SqliteCommand(sql, db))
                command.ExecuteNonQuery();
        }

        long TotalChanges() {
            using (var command = new SqliteCommand("select total_changes()", db))
                return (long)command.ExecuteScalar();
        }

        static object Value(SqliteDataReader reader, int i) {
            if (reader.IsDBNull(i))
                return null;
            try {
                return reader.GetValue(i);
            } catch (FormatException) {
                // a date written as text that Mono.Data.Sqlite does not parse, such as 2016/04/27 00:00:00
                return reader.GetString(i);
            }
        }

        /// <summary>TDS types from the declared SQLite types: int, bigint, datetime, decimal(p,s), float, else nvarchar</summary>
        static Column[] Columns(SqliteDataReader reader) {
            var columns = new Column[reader.FieldCount];
            for (int i = 0; i < columns.Length; i++) {
                var declared = reader.GetDataTypeName(i).ToLowerInvariant();
                var field = reader.GetFieldType(i);
                var size = Regex.Match(declared, @"\((\d+)(?:\s*,\s*(\d+))?\)");
                // Types come from SQLite's declared type names, not from real SQL Server column
                // types. Unknown or undeclared types become nvarchar of 8000 bytes. nvarchar(n)
                // reports n times 2 bytes, capped at 8000: nvarchar(20) gives 40, and
                // nvarchar(5000) gives 8000.
                var c = columns[i] = new Column { Name = reader.GetName(i), Type = NVarChar, Size = 8000 };
                if (declared.StartsWith("bigint") || declared == "" && field == typeof(long)) {
                    c.Type = IntN;
                    c.Size = 8;
                } else if (declared.Contains("int")) {
                    c.Type = IntN;
                    c.Size = 4;
                } else if (declared.StartsWith("date")) {
                    c.Type = DateTimeN;
                    c.Size = 8;
                } else if (declared.StartsWith("decimal") || declared.StartsWith("numeric")) {
                    c.Type = DecimalN;
                    c.Size = 17;
                    c.Precision = (byte)(size.Success ? int.Parse(size.Groups[1].Value) : 18);
                    c.Scale = (byte)(size.Groups[2].Success ? int.Parse(size.Groups[2].Value) : 0);
                } else if (declared.StartsWith("float") || declared.StartsWith("real") || declared.StartsWith("double") || declared == "" && field == typeof(double)) {
                    c.Type = FloatN;
                    c.Size = 8;
                } else if (size.Success)
                    c.Size = Math.Min(int.Parse(size.Groups[1].Value) * 2, 8000);
            }
            return columns;
        }

        static Column ReadType(BinaryReader r) {
            var c = new Column { Type = r.ReadByte() };
            switch (c.Type) {
                case IntN:
                case BitN:
                case FloatN:
                case DateTimeN:
                    c.Size = r.ReadByte();
                    break;
                case DecimalN:
                case NumericN:
                    c.Size = r.ReadByte();
                    c.Precision = r.ReadByte();
                    c.Scale = r.ReadByte();
                    break;
                case NVarChar:
                case NChar:
                    c.Size = r.ReadUInt16();
                    r.ReadBytes(Collation.Length);
                    break;
                default:
                    throw new NotSupportedException("TDS data type 0x" + c.Type.ToString("X2"));
            }
            return c;
        }

        static object ReadValue(BinaryReader r, Column c) {
            if (c.Type == NVarChar || c.Type == NChar) {
                if (c.Size != 0xFFFF) {
                    int length = r.ReadUInt16();
                    return length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
                }
                // nvarchar(max): chunks until one of length 0
                if (r.ReadUInt64() == ulong.MaxValue)
                    return null;
                var text = new MemoryStream();
                for (int chunk; (chunk = r.ReadInt32()) != 0;)
                    text.Write(r.ReadBytes(chunk), 0, chunk);
                return Encoding.Unicode.GetString(text.ToArray());
            }
            int size = r.ReadByte();
            if (size == 0)
                return null;
            switch (c.Type) {
                case IntN:
                    return size == 1 ? r.ReadByte() : size == 2 ? r.ReadInt16() : size == 4 ? r.ReadInt32() : (object)r.ReadInt64();
                case BitN:
                    return r.ReadByte() != 0;
                case FloatN:
                    return size == 4 ? r.ReadSingle() : (object)r.ReadDouble();
                case DateTimeN:
                    return new SqlDateTime(r.ReadInt32(), r.ReadInt32()).Value;
                default:
                    bool positive = r.ReadByte() == 1;
                    var data = new int[4];
                    for (int i = 0; i < (size - 1) / 4; i++)
                        data[i] = r.ReadInt32();
                    return new SqlDecimal(c.Precision, c.Scale, positive, data).Value;
            }
        }

        static void WriteColumns(BinaryWriter w, Column[] columns) {
            w.Write(ColMetadata);
            w.Write((ushort)columns.Length);
            foreach (var c in columns) {
                w.Write(0u);
                w.Write((ushort)0x05); // nullable, read/write
                w.Write(c.Type);
                if (c.Type == NVarChar) {
                    w.Write((ushort)c.Size);
                    w.Write(Collation);
                } else {
                    w.Write((byte)c.Size);
                    if (c.Type == DecimalN)
                        w.Write(new[] { c.Precision, c.Scale });
                }
                WriteBVarChar(w, c.Name);
            }
        }

        static void WriteRow(BinaryWriter w, Column[] columns, params object[] values) {
            w.Write(Row);
            for (int i = 0; i < columns.Length; i++) {
                var c = columns[i];
                var v = values[i];
                if (c.Type == NVarChar) {
                    var bytes = v == null ? null : Encoding.Unicode.GetBytes(Convert.ToString(v, Invariant));
                    w.Write((ushort)(bytes == null ? 0xFFFF : bytes.Length));
                    if (bytes != null)
                        w.Write(bytes);
                    continue;
                }
                w.Write((byte)(v == null ? 0 : c.Size));
                if (v == null)
                    continue;
                if (c.Type == IntN && c.Size == 4)
                    w.Write(Convert.ToInt32(v, Invariant));
                else if (c.Type == IntN)
                    w.Write(Convert.ToInt64(v, Invariant));
                else if (c.Type == FloatN)
                    w.Write(Convert.ToDouble(v, Invariant));
                else if (c.Type == DateTimeN) {
                    var date = new SqlDateTime(Convert.ToDateTime(v, Invariant));
                    w.Write(date.DayTicks);
                    w.Write(date.TimeTicks);
                } else {
                    var number = SqlDecimal.ConvertToPrecScale(new SqlDecimal(Convert.ToDecimal(v, Invariant)), c.Precision, c.Scale);
                    w.Write((byte)(number.IsPositive ? 1 : 0));
                    foreach (int part in number.Data)
                        w.Write(part);
                }
            }
        }

        static void WriteDone(BinaryWriter w, byte token, int status, ushort command, long count) {
            w.Write(token);
            w.Write((ushort)status);
            w.Write(command);
            w.Write(count);
        }

        static void WriteEnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue) {
            w.Write(EnvChange);
            w.Write((ushort)(3 + newValue.Length + oldValue.Length));
            w.Write(type);
            w.Write((byte)newValue.Length);
            w.Write(newValue);
            w.Write((byte)oldValue.Length);
            w.Write(oldValue);
        }

        static void WriteError(BinaryWriter w, string message) {
            const string server = "stand-in";
            w.Write(Error);
            w.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4));
            // Every failure carries error number 50000, state 1 and severity 16, with SQLite's or
            // this server's message. SQL Server reports the number and severity of the actual
            // error.
            w.Write(50000);
            w.Write((byte)1);
            w.Write((byte)16);
            w.Write((ushort)message.Length);
            w.Write(Encoding.Unicode.GetBytes(message));
            WriteBVarChar(w, server);
            WriteBVarChar(w, "");
            w.Write(1);
        }

        static void WriteBVarChar(BinaryWriter w, string text) {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }
    }
}
