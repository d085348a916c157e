// Stand-in for SQL Server, which cannot be had here: a small TDS server (default 127.0.0.1:14330)
// that hands every query to PostgreSQL, in the database named by the login's Initial Catalog.
// It speaks only what the service's SqlClient needs: PRELOGIN (no encryption), LOGIN7, SQLBatch and
// RPC sp_executesql with int and nvarchar parameters, and rewrites T-SQL only as far as the
// project's own queries need. Arguments: [host:port] [PostgreSQL connection string].
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Npgsql;

internal static class Program
{
    private static void Main(string[] args)
    {
        string[] endpoint = (args.Length > 0 ? args[0] : "127.0.0.1:14330").Split(':');
        string postgres = args.Length > 1 ? args[1] : "Host=127.0.0.1;Port=5432;Username=backend;Password=backend";
        var listener = new TcpListener(IPAddress.Parse(endpoint[0]), int.Parse(endpoint[1]));
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on " + listener.LocalEndpoint);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => new TdsSession(client, postgres).Run()) { IsBackground = true }.Start();
        }
    }
}

internal sealed class TdsSession
{
    private const byte PreLogin = 0x12, Login7 = 0x10, SqlBatch = 0x01, Rpc = 0x03, TabularResult = 0x04;
    private const int PacketSize = 4096;
    private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    private readonly TcpClient client;
    private readonly NetworkStream stream;
    private readonly string postgres;
    private NpgsqlConnection database;

    internal TdsSession(TcpClient client, string postgres)
    {
        this.client = client;
        this.postgres = postgres;
        stream = client.GetStream();
    }

    internal void Run()
    {
        try
        {
            byte type;
            byte[] message;
            // Messages of other types, such as attention or transaction-manager requests, get no
            // answer here, while SQL Server replies to them.
            while ((message = ReadMessage(out type)) != null)
            {
                if (type == PreLogin)
                    Send(PreLoginAnswer());
                else if (type == Login7)
                    Send(Login(message));
                else if (type == SqlBatch)
                    Send(Execute(Text(message, AllHeadersLength(message), message.Length - AllHeadersLength(message)), new List<NpgsqlParameter>()));
                else if (type == Rpc)
                    Send(ExecuteRpc(message));
            }
        }
        catch (IOException)
        {
        }
        finally
        {
            if (database != null)
                database.Dispose();
            client.Close();
        }
    }

    /// <summary>Reads one message, joining its packets; null when the client has gone.</summary>
    private byte[] ReadMessage(out byte type)
    {
        var message = new MemoryStream();
        type = 0;
        while (true)
        {
            byte[] header = ReadExactly(8);
            if (header == null)
                return null;
            type = header[0];
            int length = (header[2] << 8) | header[3];
            byte[] body = ReadExactly(length - 8);
            if (body == null)
                return null;
            message.Write(body, 0, body.Length);
            if ((header[1] & 0x01) != 0)
                return message.ToArray();
        }
    }

    private byte[] ReadExactly(int count)
    {
        var buffer = new byte[count];
        for (int read = 0; read < count;)
        {
            int n = stream.Read(buffer, read, count - read);
            if (n == 0)
                return null;
            read += n;
        }
        return buffer;
    }

    private void Send(byte[] payload)
    {
        byte packetId = 1;
        for (int offset = 0; offset == 0 || offset < payload.Length; offset += PacketSize - 8)
        {
            int size = Math.Min(PacketSize - 8, payload.Length - offset);
            bool last = offset + size >= payload.Length;
            byte[] packet = new byte[size + 8];
            packet[0] = TabularResult;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)((size + 8) >> 8);
            packet[3] = (byte)(size + 8);
            packet[6] = packetId++;
            Array.Copy(payload, offset, packet, 8, size);
            stream.Write(packet, 0, packet.Length);
        }
    }

    /// <summary>VERSION, ENCRYPTION (not supported, so no TLS), INSTOPT and MARS, then the data.</summary>
    private static byte[] PreLoginAnswer()
    {
        byte[][] options = { new byte[] { 0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[] { 0x00 } };
        byte[] tokens = { 0x00, 0x01, 0x02, 0x04 };
        var answer = new TokenWriter();
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            answer.Byte(tokens[i]);
            answer.UShortBigEndian(offset);
            answer.UShortBigEndian(options[i].Length);
            offset += options[i].Length;
        }
        answer.Byte(0xFF);
        foreach (byte[] option in options)
            answer.Bytes(option);
        return answer.ToArray();
    }

    private byte[] Login(byte[] login)
    {
        // Only the database name is read from LOGIN7. The user name and password are ignored and
        // the PostgreSQL connection string's own credentials connect, where SQL Server would check
        // the login.
        int databaseOffset = BitConverter.ToUInt16(login, 68);
        int databaseLength = BitConverter.ToUInt16(login, 70);
        string databaseName = Encoding.Unicode.GetString(login, databaseOffset, databaseLength * 2);
        var builder = new NpgsqlConnectionStringBuilder(postgres) { Database = databaseName };
        database = new NpgsqlConnection(builder.ConnectionString);
        database.Open();

        var answer = new TokenWriter();
        var ack = new TokenWriter();
        // The acknowledgement always names the same server and version, whatever serves the
        // queries.
        ack.Byte(1);
        ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        ack.BVarChar("Microsoft SQL Server");
        ack.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
        answer.Token(0xAD, ack.ToArray());

        var change = new TokenWriter();
        change.Byte(1);
        change.BVarChar(databaseName);
        change.BVarChar("master");
        answer.Token(0xE3, change.ToArray());

        change = new TokenWriter();
        change.Byte(7);
        change.Byte((byte)Collation.Length);
        change.Bytes(Collation);
        change.Byte(0);
        answer.Token(0xE3, change.ToArray());

        change = new TokenWriter();
        change.Byte(4);
        change.BVarChar(PacketSize.ToString());
        change.BVarChar(PacketSize.ToString());
        answer.Token(0xE3, change.ToArray());

        answer.Done(0x0000, 0);
        return answer.ToArray();
    }

    private static int AllHeadersLength(byte[] message)
    {
        return BitConverter.ToInt32(message, 0);
    }

    private static string Text(byte[] message, int offset, int length)
    {
        return Encoding.Unicode.GetString(message, offset, length);
    }

    /// <summary>sp_executesql: the statement, the parameter declarations, then the values.</summary>
    private byte[] ExecuteRpc(byte[] message)
    {
        int position = AllHeadersLength(message);
        int nameLength = BitConverter.ToUInt16(message, position);
        position += 2;
        position += nameLength == 0xFFFF ? 2 : nameLength * 2;
        position += 2;

        string statement = null;
        var parameters = new List<NpgsqlParameter>();
        for (int index = 0; position < message.Length; index++)
        {
            int nameChars = message[position++];
            string name = Text(message, position, nameChars * 2);
            position += nameChars * 2 + 1;
            object value = ReadValue(message, ref position);
            if (index == 0)
                statement = (string)value;
            else if (index > 1)
                parameters.Add(new NpgsqlParameter(name.TrimStart('@'), value ?? DBNull.Value));
        }
        return Execute(statement, parameters);
    }

    private static object ReadValue(byte[] message, ref int position)
    {
        // Only INTN and NVARCHAR parameters are read. Any other type throws NotSupportedException,
        // while SQL Server accepts every parameter type it defines.
        byte type = message[position++];
        if (type == 0x26)
        {
            position++;
            int length = message[position++];
            object value = length == 0 ? null : length == 8 ? BitConverter.ToInt64(message, position) : (object)BitConverter.ToInt32(message, position);
            position += length;
            return value;
        }
        if (type != 0xE7)
            throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported.");

        int maxLength = BitConverter.ToUInt16(message, position);
        position += 2 + Collation.Length;
        if (maxLength != 0xFFFF)
        {
            int length = BitConverter.ToUInt16(message, position);
            position += 2;
            if (length == 0xFFFF)
                return null;
            position += length;
            return Text(message, position - length, length);
        }

        ulong total = BitConverter.ToUInt64(message, position);
        position += 8;
        if (total == ulong.MaxValue)
            return null;
        var text = new StringBuilder();
        for (int chunk; (chunk = BitConverter.ToInt32(message, position)) != 0; position += chunk)
        {
            position += 4;
            text.Append(Text(message, position, chunk));
        }
        position += 4;
        return text.ToString();
    }

    private byte[] Execute(string sql, List<NpgsqlParameter> parameters)
    {
        var answer = new TokenWriter();
        try
        {
            using (var command = new NpgsqlCommand(ToPostgres(sql), database))
            {
                command.Parameters.AddRange(parameters.ToArray());
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    bool more;
                    do
                    {
                        var result = new TokenWriter();
                        long rows = reader.FieldCount == 0 ? Math.Max(reader.RecordsAffected, 0) : WriteResultSet(reader, result);
                        more = reader.NextResult();
                        answer.Bytes(result.ToArray());
                        answer.Done(more ? 0x0011 : 0x0010, rows);
                    }
                    while (more);
                }
            }
        }
        catch (PostgresException ex)
        {
            // Every PostgreSQL error is reported as number 50000, state 1, severity 16 with
            // PostgreSQL's text, not with SQL Server's own number and message for that failure.
            answer = new TokenWriter();
            var error = new TokenWriter();
            error.Int(50000);
            error.Byte(1);
            error.Byte(16);
            error.UsVarChar(ex.MessageText);
            error.BVarChar("postgres");
            error.BVarChar("");
            error.Int(1);
            answer.Token(0xAA, error.ToArray());
            answer.Done(0x0002, 0);
        }
        return answer.ToArray();
    }

    /// <summary>
    /// COLMETADATA and one ROW a row. int -> INTN, numeric -> DECIMALN (the column's largest scale),
    /// timestamp -> DATETIME2N, bool -> BITN, all else -> NVARCHAR.
    /// </summary>
    private static long WriteResultSet(NpgsqlDataReader reader, TokenWriter answer)
    {
        int count = reader.FieldCount;
        var rows = new List<object[]>();
        while (reader.Read())
        {
            var row = new object[count];
            reader.GetValues(row);
            rows.Add(row);
        }

        var types = new Type[count];
        var scales = new int[count];
        answer.Byte(0x81);
        answer.UShort(count);
        for (int column = 0; column < count; column++)
        {
            Type type = reader.GetFieldType(column);
            types[column] = type == typeof(short) ? typeof(int) : type;
            foreach (object[] row in rows)
                if (row[column] is decimal)
                    scales[column] = Math.Max(scales[column], (decimal.GetBits((decimal)row[column])[3] >> 16) & 0xFF);

            answer.Int(0);
            answer.UShort(0x0001);
            if (types[column] == typeof(int) || types[column] == typeof(long))
                answer.Bytes(new byte[] { 0x26, (byte)(types[column] == typeof(int) ? 4 : 8) });
            else if (types[column] == typeof(decimal))
                answer.Bytes(new byte[] { 0x6A, 17, 38, (byte)scales[column] });
            else if (types[column] == typeof(DateTime))
                answer.Bytes(new byte[] { 0x2A, 7 });
            else if (types[column] == typeof(bool))
                answer.Bytes(new byte[] { 0x68, 1 });
            else
            {
                answer.Byte(0xE7);
                answer.UShort(8000);
                answer.Bytes(Collation);
            }
            answer.BVarChar(reader.GetName(column));
        }

        foreach (object[] row in rows)
        {
            answer.Byte(0xD1);
            for (int column = 0; column < count; column++)
                WriteValue(answer, types[column], scales[column], row[column]);
        }
        return rows.Count;
    }

    private static void WriteValue(TokenWriter answer, Type type, int scale, object value)
    {
        if (value == null || value is DBNull)
        {
            if (type == typeof(int) || type == typeof(long) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(bool))
                answer.Byte(0);
            else
                answer.UShort(0xFFFF);
        }
        else if (type == typeof(int))
        {
            answer.Byte(4);
            answer.Int(Convert.ToInt32(value));
        }
        else if (type == typeof(long))
        {
            answer.Byte(8);
            answer.Bytes(BitConverter.GetBytes((long)value));
        }
        else if (type == typeof(decimal))
        {
            int[] bits = decimal.GetBits((decimal)value);
            var magnitude = (new BigInteger((uint)bits[2]) << 64) | (new BigInteger((uint)bits[1]) << 32) | (uint)bits[0];
            magnitude *= BigInteger.Pow(10, scale - ((bits[3] >> 16) & 0xFF));
            byte[] digits = new byte[16];
            byte[] raw = magnitude.ToByteArray();
            Array.Copy(raw, digits, Math.Min(raw.Length, 16));
            answer.Byte(17);
            answer.Byte((byte)(bits[3] < 0 ? 0 : 1));
            answer.Bytes(digits);
        }
        else if (type == typeof(DateTime))
        {
            var moment = (DateTime)value;
            answer.Byte(8);
            answer.Bytes(BitConverter.GetBytes(moment.TimeOfDay.Ticks), 5);
            answer.Bytes(BitConverter.GetBytes((int)(moment.Date.Ticks / TimeSpan.TicksPerDay)), 3);
        }
        else if (type == typeof(bool))
        {
            answer.Byte(1);
            answer.Byte((byte)((bool)value ? 1 : 0));
        }
        else
        {
            // Columns are described as NVARCHAR(4000) and longer text is cut at 8000 bytes,
            // whereas SQL Server returns nvarchar(max) values whole.
            byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
            answer.UShort(Math.Min(text.Length, 8000));
            answer.Bytes(text, Math.Min(text.Length, 8000));
        }
    }

    /// <summary>
    /// [x] -> "x", TOP (n) -> LIMIT n, OUTER APPLY (...) AS a -> LEFT JOIN LATERAL (...) AS a ON TRUE,
    /// ISNULL( -> COALESCE(.
    /// </summary>
    internal static string ToPostgres(string sql)
    {
        sql = Regex.Replace(sql, @"\[([^\]]*)\]", "\"$1\"");
        sql = Regex.Replace(sql, @"\bISNULL\(", "COALESCE(", RegexOptions.IgnoreCase);

        Match top = Regex.Match(sql, @"\bTOP\s*\(\s*(\d+)\s*\)\s*", RegexOptions.IgnoreCase);
        if (top.Success)
        {
            sql = sql.Remove(top.Index, top.Length);
            int end = sql.IndexOf(';', top.Index);
            sql = sql.Insert(end < 0 ? sql.Length : end, " LIMIT " + top.Groups[1].Value);
        }

        for (Match apply; (apply = Regex.Match(sql, @"\bOUTER\s+APPLY\b", RegexOptions.IgnoreCase)).Success;)
        {
            sql = sql.Remove(apply.Index, apply.Length).Insert(apply.Index, "LEFT JOIN LATERAL");
            int depth = 0, position = sql.IndexOf('(', apply.Index);
            do
            {
                if (sql[position] == '(')
                    depth++;
                else if (sql[position] == ')')
                    depth--;
                position++;
            }
            while (depth > 0);
            Match alias = Regex.Match(sql.Substring(position), @"^\s*AS\s+(""[^""]+""|\w+)", RegexOptions.IgnoreCase);
            sql = sql.Insert(position + alias.Length, " ON TRUE");
        }
        return sql;
    }
}

/// <summary>Little-endian TDS token bytes.</summary>
internal sealed class TokenWriter
{
    private readonly MemoryStream bytes = new MemoryStream();

    internal void Byte(byte value)
    {
        bytes.WriteByte(value);
    }

    internal void Bytes(byte[] value, int count = -1)
    {
        bytes.Write(value, 0, count < 0 ? value.Length : count);
    }

    internal void UShort(int value)
    {
        Bytes(BitConverter.GetBytes((ushort)value));
    }

    internal void UShortBigEndian(int value)
    {
        Byte((byte)(value >> 8));
        Byte((byte)value);
    }

    internal void Int(int value)
    {
        Bytes(BitConverter.GetBytes(value));
    }

    internal void BVarChar(string value)
    {
        Byte((byte)value.Length);
        Bytes(Encoding.Unicode.GetBytes(value));
    }

    internal void UsVarChar(string value)
    {
        UShort(value.Length);
        Bytes(Encoding.Unicode.GetBytes(value));
    }

    /// <summary>A token with a USHORT length before its data.</summary>
    internal void Token(byte token, byte[] data)
    {
        Byte(token);
        UShort(data.Length);
        Bytes(data);
    }

    internal void Done(int status, long rows)
    {
        Byte(0xFD);
        UShort(status);
        UShort(0xC1);
        Bytes(BitConverter.GetBytes(rows));
    }

    internal byte[] ToArray()
    {
        return bytes.ToArray();
    }
}
