// Stand-in for SQL Server: a small TDS server on 127.0.0.1 that runs each statement it receives on an
// in-memory SQLite database, loaded at start from sample.sql. Named procedures are statements kept in
// the table Procedury. Usage: SqlServer <port> [database script]
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

static class Program
{
    const int PacketSize = 4096;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly object Gate = new object();
    static SqliteConnection database;

    static void Main(string[] args)
    {
        int port = int.Parse(args[0]);
        // The data lives only in memory and is loaded from the script at each start, so every
        // change is lost when the process ends, unlike SQL Server, which keeps databases on disk;
        // statements run in SQLite's dialect, so T-SQL that SQLite lacks comes back as an error.
        database = new SqliteConnection("Data Source=:memory:");
        database.Open();
        using (SqliteCommand load = database.CreateCommand())
        {
            load.CommandText = File.ReadAllText(args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "sample.sql"));
            load.ExecuteNonQuery();
        }
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}");
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    static void Serve(TcpClient client)
    {
        using (client)
        using (NetworkStream stream = client.GetStream())
        {
            try
            {
                while (true)
                {
                    byte type;
                    byte[] message = Receive(stream, out type);
                    if (message == null)
                    {
                        return;
                    }
                    switch (type)
                    {
                        case 0x12: Send(stream, new byte[] { 0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF, 0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00, 0x02 }); break;
                        // Any login is accepted without being read, so no user, password or
                        // database is checked, unlike SQL Server, which refuses a login it cannot
                        // authenticate.
                        case 0x10: Send(stream, LoginAck()); break;
                        case 0x01: Send(stream, Batch(message)); break;
                        case 0x03: Send(stream, Rpc(message)); break;
                        // Any other message gets only a DONE token, unlike SQL Server, which
                        // carries out requests such as transaction requests.
                        default: Send(stream, Done(0x20, 0, 0)); break;
                    }
                }
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>Reads one message, joining its packets; null when the client has gone.</summary>
    static byte[] Receive(NetworkStream stream, out byte type)
    {
        MemoryStream message = new MemoryStream();
        byte[] header = new byte[8];
        type = 0;
        do
        {
            if (!ReadAll(stream, header))
            {
                return null;
            }
            type = header[0];
            byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
            if (!ReadAll(stream, body))
            {
                return null;
            }
            message.Write(body);
        } while ((header[1] & 0x01) == 0);
        return message.ToArray();
    }

    static bool ReadAll(NetworkStream stream, byte[] buffer)
    {
        for (int read = 0, n; read < buffer.Length; read += n)
        {
            if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0)
            {
                return false;
            }
        }
        return true;
    }

    static void Send(NetworkStream stream, byte[] reply)
    {
        int offset = 0;
        byte id = 1;
        do
        {
            int length = Math.Min(PacketSize - 8, reply.Length - offset);
            bool last = offset + length == reply.Length;
            stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, id++, 0 });
            stream.Write(reply, offset, length);
            offset += length;
        } while (offset < reply.Length);
    }

    static byte[] LoginAck()
    {
        MemoryStream reply = new MemoryStream();
        reply.Write(new byte[] { 0xE3, 0x08, 0x00, 0x07, 0x05, 0x09, 0x04, 0xD0, 0x00, 0x34, 0x00 });
        byte[] name = Encoding.Unicode.GetBytes("SQL Server stand-in");
        reply.WriteByte(0xAD);
        reply.Write(BitConverter.GetBytes((ushort)(10 + name.Length)));
        reply.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04, (byte)(name.Length / 2) });
        reply.Write(name);
        reply.Write(new byte[] { 0x0F, 0x00, 0x00, 0x01 });
        reply.Write(Done(0, 0, 0));
        return reply.ToArray();
    }

    static byte[] Batch(byte[] message)
    {
        int start = BitConverter.ToInt32(message, 0);
        return Execute(Encoding.Unicode.GetString(message, start, message.Length - start), new List<KeyValuePair<string, object>>());
    }

    /// <summary>sp_executesql (the statement, its declarations, then its parameters) or a procedure of the table Procedury.</summary>
    static byte[] Rpc(byte[] message)
    {
        int pos = BitConverter.ToInt32(message, 0);
        int nameLength = BitConverter.ToUInt16(message, pos);
        pos += 2;
        string procedure = null;
        // A procedure given by number is always run as sp_executesql, whatever the number, unlike
        // SQL Server, which runs the procedure that number names.
        if (nameLength == 0xFFFF)
        {
            pos += 2;
        }
        else
        {
            procedure = Encoding.Unicode.GetString(message, pos, nameLength * 2);
            pos += nameLength * 2;
        }
        pos += 2;
        List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
        while (pos < message.Length)
        {
            int length = message[pos++] * 2;
            string name = Encoding.Unicode.GetString(message, pos, length);
            pos += length + 1;
            parameters.Add(new KeyValuePair<string, object>(name, ReadValue(message, ref pos)));
        }
        if (procedure == null)
        {
            return Execute((string)parameters[0].Value, parameters.Skip(2).ToList());
        }
        procedure = procedure.Split('.').Last().Trim('[', ']');
        object body;
        lock (Gate)
        {
            using SqliteCommand find = database.CreateCommand();
            find.CommandText = "select Prikaz from Procedury where Nazev = $name";
            find.Parameters.AddWithValue("$name", procedure);
            body = find.ExecuteScalar();
        }
        return body is string sql ? Execute(sql, parameters) : Error($"Could not find stored procedure '{procedure}'.");
    }

    /// <summary>Reads a parameter's TYPE_INFO and value; dates become SQLite's text form.</summary>
    static object ReadValue(byte[] m, ref int pos)
    {
        byte type = m[pos++];
        switch (type)
        {
            case 0x26: case 0x68: case 0x6F:
            {
                pos++;
                int length = m[pos++];
                int at = pos;
                pos += length;
                if (length == 0)
                {
                    return null;
                }
                if (type == 0x6F)
                {
                    DateTime date = new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(m, at)).AddMilliseconds(BitConverter.ToUInt32(m, at + 4) / 0.3);
                    // Only whole seconds are kept, unlike SQL Server's datetime, which keeps time
                    // to about a three-hundredth of a second.
                    return date.ToString("yyyy-MM-dd HH:mm:ss");
                }
                return length == 8 ? BitConverter.ToInt64(m, at) : length == 4 ? BitConverter.ToInt32(m, at) : length == 2 ? BitConverter.ToInt16(m, at) : m[at];
            }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF:
            {
                bool plp = BitConverter.ToUInt16(m, pos) == 0xFFFF;
                pos += 7;
                Encoding encoding = type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.Latin1;
                if (!plp)
                {
                    int length = BitConverter.ToUInt16(m, pos);
                    pos += 2;
                    if (length == 0xFFFF)
                    {
                        return null;
                    }
                    pos += length;
                    return encoding.GetString(m, pos - length, length);
                }
                bool isNull = BitConverter.ToUInt64(m, pos) == ulong.MaxValue;
                pos += 8;
                MemoryStream text = new MemoryStream();
                for (int chunk; !isNull && (chunk = BitConverter.ToInt32(m, pos)) > 0; pos += chunk)
                {
                    pos += 4;
                    text.Write(m, pos, chunk);
                }
                pos += isNull ? 0 : 4;
                return isNull ? null : encoding.GetString(text.ToArray());
            }
            default:
                throw new NotSupportedException($"Parameter type 0x{type:X2} is not supported by the stand-in.");
        }
    }

    enum Kind { Int, Date, Text }

    /// <summary>Runs the statement and writes its result sets, or the error, as TDS tokens.</summary>
    static byte[] Execute(string sql, List<KeyValuePair<string, object>> parameters)
    {
        MemoryStream reply = new MemoryStream();
        // One lock serves every connection, so statements run one at a time, unlike SQL Server,
        // which runs sessions side by side.
        lock (Gate)
        {
            try
            {
                using SqliteCommand command = database.CreateCommand();
                command.CommandText = sql;
                foreach (KeyValuePair<string, object> p in parameters)
                {
                    command.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
                }
                using SqliteDataReader reader = command.ExecuteReader();
                bool results = false;
                do
                {
                    if (reader.FieldCount > 0)
                    {
                        results = true;
                        WriteResult(reply, reader);
                    }
                } while (reader.NextResult());
                reply.Write(results ? Done(0, 0, 0) : Done(0x10, 0xC5, Math.Max(reader.RecordsAffected, 0)));
            }
            catch (Exception ex) when (ex is SqliteException || ex is InvalidOperationException || ex is FormatException)
            {
                return Error(ex.Message);
            }
        }
        return reply.ToArray();
    }

    static void WriteResult(MemoryStream reply, SqliteDataReader reader)
    {
        Kind[] kinds = new Kind[reader.FieldCount];
        reply.WriteByte(0x81);
        reply.Write(BitConverter.GetBytes((ushort)kinds.Length));
        for (int i = 0; i < kinds.Length; i++)
        {
            string declared = reader.GetDataTypeName(i).ToUpperInvariant();
            // Only three column types go out, chosen by the declared SQLite type name, and
            // integers are cut to 32 bits, so a BIGINT column arrives as int, unlike SQL Server,
            // which sends each column's own type.
            kinds[i] = declared.Contains("INT") ? Kind.Int : declared.Contains("DATE") ? Kind.Date : Kind.Text;
            reply.Write(new byte[] { 0, 0, 0, 0, 0x09, 0x00 });
            reply.Write(kinds[i] == Kind.Int ? new byte[] { 0x26, 0x04 } : kinds[i] == Kind.Date ? new byte[] { 0x6F, 0x08 } : new byte[] { 0xE7, 0x40, 0x1F });
            if (kinds[i] == Kind.Text)
            {
                reply.Write(Collation);
            }
            byte[] name = Encoding.Unicode.GetBytes(reader.GetName(i));
            reply.WriteByte((byte)(name.Length / 2));
            reply.Write(name);
        }
        long rows = 0;
        for (; reader.Read(); rows++)
        {
            reply.WriteByte(0xD1);
            for (int i = 0; i < kinds.Length; i++)
            {
                bool isNull = reader.IsDBNull(i);
                if (kinds[i] == Kind.Text)
                {
                    byte[] text = isNull ? null : Encoding.Unicode.GetBytes(reader.GetString(i));
                    reply.Write(BitConverter.GetBytes(isNull ? (ushort)0xFFFF : (ushort)text.Length));
                    reply.Write(text ?? Array.Empty<byte>());
                }
                else if (isNull)
                {
                    reply.WriteByte(0);
                }
                else if (kinds[i] == Kind.Int)
                {
                    reply.WriteByte(4);
                    reply.Write(BitConverter.GetBytes((int)reader.GetInt64(i)));
                }
                else
                {
                    DateTime date = reader.GetDateTime(i);
                    reply.WriteByte(8);
                    reply.Write(BitConverter.GetBytes((int)(date.Date - new DateTime(1900, 1, 1)).TotalDays));
                    reply.Write(BitConverter.GetBytes((uint)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3)));
                }
            }
        }
        reply.Write(Done(0x11, 0xC1, rows));
    }

    static byte[] Done(ushort status, ushort command, long rows)
    {
        MemoryStream done = new MemoryStream();
        done.WriteByte(0xFD);
        done.Write(BitConverter.GetBytes(status));
        done.Write(BitConverter.GetBytes(command));
        done.Write(BitConverter.GetBytes(rows));
        return done.ToArray();
    }

    static byte[] Error(string message)
    {
        byte[] text = Encoding.Unicode.GetBytes(message);
        byte[] server = Encoding.Unicode.GetBytes("stand-in");
        MemoryStream error = new MemoryStream();
        error.WriteByte(0xAA);
        error.Write(BitConverter.GetBytes((ushort)(4 + 1 + 1 + 2 + text.Length + 1 + server.Length + 1 + 4)));
        // Every error gets number 50000, state 1 and class 16, unlike SQL Server, which gives each
        // kind of error its own number.
        error.Write(BitConverter.GetBytes(50000));
        error.Write(new byte[] { 1, 16 });
        error.Write(BitConverter.GetBytes((ushort)(text.Length / 2)));
        error.Write(text);
        error.WriteByte((byte)(server.Length / 2));
        error.Write(server);
        error.WriteByte(0);
        error.Write(BitConverter.GetBytes(1));
        error.Write(Done(0x02, 0, 0));
        return error.ToArray();
    }
}
