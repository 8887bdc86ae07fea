// Stand-in for SQL Server, which can't be had here: it listens on a 127.0.0.1 port, answers just
// the TDS that Mono's SqlClient sends for this project's statements, and runs each statement on a
// SQLite database file through Mono.Data.Sqlite, which does the SQL.
// Usage: mono SqlServer.exe PORT DATABASE-FILE SCHEMA-FILE (the tables are made when the file is new).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

public class SqlServer
{
    private const int PACKET_SIZE = 4096;
    private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    private static readonly DateTime Epoch = new DateTime(1900, 1, 1);

    private TcpClient client;
    private SqliteConnection database;

    public static void Main(string[] args)
    {
        bool created = !File.Exists(args[1]);
        SqliteConnection database = new SqliteConnection("Data Source=" + args[1] + ";BinaryGUID=False");
        database.Open();
        if (created)
        {
            new SqliteCommand(File.ReadAllText(args[2]), database).ExecuteNonQuery();
        }
        TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + args[0]);
        while (true)
        {
            SqlServer session = new SqlServer();
            session.client = listener.AcceptTcpClient();
            session.database = database;
            new Thread(session.Run).Start();
        }
    }

    private void Run()
    {
        using (this.client)
        {
            try
            {
                int type;
                byte[] request;
                while ((request = this.Receive(out type)) != null)
                {
                    // Packets of any other type get no reply in this stub, unlike SQL Server,
                    // which answers them.
                    if (type == 0x12) this.Send(this.Prelogin());
                    else if (type == 0x10) this.Send(this.Login());
                    else if (type == 0x01) this.Send(this.Batch(request));
                    else if (type == 0x03) this.Send(this.Rpc(request));
                }
            }
            catch (IOException)
            {
            }
        }
    }

    private byte[] Receive(out int type)
    {
        Stream stream = this.client.GetStream();
        MemoryStream message = new MemoryStream();
        byte[] header = new byte[8];
        type = 0;
        do
        {
            if (!ReadFully(stream, header)) return null;
            type = header[0];
            byte[] data = new byte[((header[2] << 8) | header[3]) - 8];
            if (!ReadFully(stream, data)) return null;
            message.Write(data, 0, data.Length);
        }
        while ((header[1] & 0x01) == 0);
        return message.ToArray();
    }

    private static bool ReadFully(Stream stream, byte[] buffer)
    {
        int read = 0, n;
        while (read < buffer.Length && (n = stream.Read(buffer, read, buffer.Length - read)) > 0) read += n;
        return read == buffer.Length;
    }

    private void Send(byte[] reply)
    {
        Stream stream = this.client.GetStream();
        int packet = 0;
        for (int offset = 0; offset < reply.Length; offset += PACKET_SIZE - 8)
        {
            int length = Math.Min(PACKET_SIZE - 8, reply.Length - offset);
            bool last = offset + length == reply.Length;
            byte[] header = { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, (byte)++packet, 0 };
            stream.Write(header, 0, 8);
            stream.Write(reply, offset, length);
        }
    }

    private byte[] Prelogin()
    {
        // VERSION, ENCRYPTION not supported, INSTOPT, THREADID, MARS off
        byte[][] options = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
        MemoryStream reply = new MemoryStream();
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            reply.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length }, 0, 5);
            offset += options[i].Length;
        }
        reply.WriteByte(0xFF);
        foreach (byte[] option in options) reply.Write(option, 0, option.Length);
        return reply.ToArray();
    }

    /// <summary>
    /// Every login succeeds here, whatever the LOGIN7 packet holds; SQL Server checks the login
    /// name and password and rejects a wrong one.
    /// </summary>
    private byte[] Login()
    {
        MemoryStream reply = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(reply);
        writer.Write((byte)0xE3);
        writer.Write((ushort)8);
        writer.Write((byte)7);
        writer.Write((byte)5);
        writer.Write(Collation);
        writer.Write((byte)0);
        string name = "SqlServer stand-in";
        writer.Write((byte)0xAD);
        writer.Write((ushort)(10 + 2 * name.Length));
        writer.Write((byte)1);
        writer.Write(new byte[] { 0x74, 0, 0, 0x04 });
        WriteBVarChar(writer, name);
        writer.Write(new byte[] { 15, 0, 0x07, 0xD0 });
        WriteDone(writer, 0xFD, 0, 0);
        return reply.ToArray();
    }

    private byte[] Batch(byte[] request)
    {
        int headers = BitConverter.ToInt32(request, 0);
        string sql = Encoding.Unicode.GetString(request, headers, request.Length - headers);
        return this.Execute(sql, new List<SqliteParameter>(), false);
    }

    /// <summary>
    /// The request is read as an sp_executesql call by its numeric id, whatever procedure it names;
    /// SQL Server runs the procedure that is named.
    /// </summary>
    private byte[] Rpc(byte[] request)
    {
        // ALL_HEADERS, then sp_executesql by its id and the option flags
        int pos = BitConverter.ToInt32(request, 0) + 6;
        string sql = null;
        List<SqliteParameter> parameters = new List<SqliteParameter>();
        while (pos < request.Length)
        {
            string name = Encoding.Unicode.GetString(request, pos + 1, 2 * request[pos]);
            pos += 1 + 2 * request[pos] + 1;
            byte type = request[pos];
            object value = DBNull.Value;
            if (type == 0xA7 || type == 0xE7)
            {
                int length = BitConverter.ToUInt16(request, pos + 8);
                if (length == 0xFFFF)
                {
                    length = 0;
                }
                else
                {
                    value = (type == 0xE7 ? Encoding.Unicode : Encoding.GetEncoding(1252)).GetString(request, pos + 10, length);
                }
                pos += 10 + length;
            }
            else
            {
                int length = request[pos + 2];
                if (length > 0 && type == 0x26)
                {
                    value = BitConverter.ToInt32(request, pos + 3);
                }
                else if (length > 0 && type == 0x6F)
                {
                    value = Epoch.AddDays(BitConverter.ToUInt16(request, pos + 3)).AddMinutes(BitConverter.ToUInt16(request, pos + 5));
                }
                else if (length > 0 && type == 0x24)
                {
                    byte[] guid = new byte[16];
                    Array.Copy(request, pos + 3, guid, 0, 16);
                    value = new Guid(guid).ToString();
                }
                else if (length > 0)
                {
                    // An unlisted parameter type ends the session here, because Run swallows the
                    // IOException and closes the connection; SQL Server accepts these types.
                    throw new IOException("TDS type " + type + " is not supported");
                }
                pos += 3 + length;
            }
            // the statement and the parameters' declarations come first
            if (sql == null) sql = (string)value;
            else if (name != "") parameters.Add(new SqliteParameter(name, value));
        }
        return this.Execute(sql, parameters, true);
    }

    /// <summary>
    /// SQLite runs the statements, so only SQL that SQLite understands works; a T-SQL-only
    /// statement fails here, though SQL Server would run it.
    /// </summary>
    private byte[] Execute(string sql, List<SqliteParameter> parameters, bool rpc)
    {
        MemoryStream reply = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(reply);
        long count = 0;
        // All sessions share one connection, so their statements run one at a time; SQL Server
        // runs sessions concurrently.
        lock (this.database)
        {
            try
            {
                using (SqliteCommand command = new SqliteCommand(sql, this.database))
                {
                    command.Parameters.AddRange(parameters.ToArray());
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        count = reader.FieldCount == 0 ? reader.RecordsAffected : WriteRows(writer, reader);
                    }
                }
            }
            catch (SqliteException exp)
            {
                // Every failure goes out as error 50000 with severity 16 and the SQLite message,
                // not as SQL Server's own error number for that failure.
                string message = exp.Message;
                writer.Write((byte)0xAA);
                writer.Write((ushort)(15 + 2 * message.Length));
                writer.Write(50000);
                writer.Write((byte)1);
                writer.Write((byte)16);
                writer.Write((ushort)message.Length);
                writer.Write(Encoding.Unicode.GetBytes(message));
                writer.Write((byte)0);
                writer.Write((byte)0);
                writer.Write(1);
                WriteDone(writer, 0xFD, 0x02, 0);
                return reply.ToArray();
            }
        }
        if (rpc)
        {
            WriteDone(writer, 0xFF, 0x11, count);
            writer.Write((byte)0x79);
            writer.Write(0);
            WriteDone(writer, 0xFE, 0, 0);
        }
        else
        {
            WriteDone(writer, 0xFD, 0x10, count);
        }
        return reply.ToArray();
    }

    private static long WriteRows(BinaryWriter writer, SqliteDataReader reader)
    {
        byte[][] types = new byte[reader.FieldCount][];
        writer.Write((byte)0x81);
        writer.Write((ushort)types.Length);
        for (int i = 0; i < types.Length; i++)
        {
            types[i] = TypeInfo(reader.GetDataTypeName(i));
            writer.Write(0);
            writer.Write((ushort)1);
            writer.Write(types[i]);
            WriteBVarChar(writer, reader.GetName(i));
        }
        long count = 0;
        while (reader.Read())
        {
            writer.Write((byte)0xD1);
            for (int i = 0; i < types.Length; i++)
            {
                WriteValue(writer, types[i], reader.GetValue(i));
            }
            count++;
        }
        return count;
    }

    // TYPE_INFO of a nullable column from its declared type; text of any other type goes as nvarchar
    private static byte[] TypeInfo(string declared)
    {
        switch ((declared ?? "").Split('(')[0].Trim().ToLowerInvariant())
        {
            case "int": return new byte[] { 0x26, 4 };
            case "smallint": return new byte[] { 0x26, 2 };
            case "tinyint": return new byte[] { 0x26, 1 };
            case "bit": return new byte[] { 0x68, 1 };
            case "uniqueidentifier": return new byte[] { 0x24, 16 };
            case "smalldatetime": return new byte[] { 0x6F, 4 };
            default: return new byte[] { 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 };
        }
    }

    private static void WriteValue(BinaryWriter writer, byte[] type, object value)
    {
        bool isNull = value == null || value == DBNull.Value;
        if (type[0] == 0xE7)
        {
            byte[] text = isNull ? new byte[0] : Encoding.Unicode.GetBytes(Convert.ToString(value));
            writer.Write((ushort)(isNull ? 0xFFFF : text.Length));
            writer.Write(text);
            return;
        }
        if (isNull)
        {
            writer.Write((byte)0);
            return;
        }
        byte[] data;
        if (type[0] == 0x26)
        {
            data = BitConverter.GetBytes(Convert.ToInt64(value));
        }
        else if (type[0] == 0x68)
        {
            data = new byte[] { (byte)(Convert.ToBoolean(value) ? 1 : 0) };
        }
        else if (type[0] == 0x24)
        {
            data = (value is Guid ? (Guid)value : new Guid(value.ToString())).ToByteArray();
        }
        else
        {
            DateTime date = Convert.ToDateTime(value);
            data = new byte[4];
            BitConverter.GetBytes((ushort)(date - Epoch).Days).CopyTo(data, 0);
            BitConverter.GetBytes((ushort)date.TimeOfDay.TotalMinutes).CopyTo(data, 2);
        }
        writer.Write(type[1]);
        writer.Write(data, 0, type[1]);
    }

    private static void WriteBVarChar(BinaryWriter writer, string text)
    {
        writer.Write((byte)text.Length);
        writer.Write(Encoding.Unicode.GetBytes(text));
    }

    private static void WriteDone(BinaryWriter writer, byte token, ushort status, long count)
    {
        writer.Write(token);
        writer.Write(status);
        writer.Write((ushort)0);
        writer.Write(count);
    }
}
