// Stand-in for SQL Server: it listens on 127.0.0.1, speaks the part of the TDS protocol that
// System.Data.SqlClient uses (PRELOGIN, LOGIN7, SQL batches) and runs each batch on SQLite.
// Usage: SqlServer <port> <database file> [script.sql ...]   (port 0 takes a free port)
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
    class Program
    {
        const byte BigInt = 0x26, Float = 0x6D, NVarChar = 0xE7;
        static string connectionString;

        static void Main(string[] args)
        {
            connectionString = new SqliteConnectionStringBuilder { DataSource = args[1] }.ToString();
            using (SqliteConnection db = new SqliteConnection(connectionString))
            {
                db.Open();
                for (int i = 2; i < args.Length; i++)
                {
                    SqliteCommand cmd = db.CreateCommand();
                    cmd.CommandText = File.ReadAllText(args[i]);
                    cmd.ExecuteNonQuery();
                }
            }

            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("Listening on 127.0.0.1:{0}", ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (SqliteConnection db = new SqliteConnection(connectionString))
            {
                db.Open();
                Stream stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        byte type;
                        byte[] message = ReadMessage(stream, out type);
                        // Messages of any other type, such as RPC requests or attention signals,
                        // get no reply from this stub, whereas SQL Server answers them.
                        if (type == 0x12)
                        {
                            // PRELOGIN: version 16.0, encryption not supported
                            Send(stream, new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 0x02 });
                        }
                        else if (type == 0x10)
                        {
                            // Any login name and password are accepted without a check, unlike SQL
                            // Server, which validates them and can answer with a login error.
                            Send(stream, LoginAck());
                        }
                        else if (type == 0x01)
                        {
                            Send(stream, RunBatch(db, message));
                        }
                    }
                }
                catch (IOException)
                {
                    // the client closed the connection
                }
            }
        }

        // Joins the packets of one message; the last one has the end-of-message bit (0x01) in its status.
        static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                stream.ReadExactly(header);
                byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(body);
                message.Write(body);
            } while ((header[1] & 0x01) == 0);
            type = header[0];
            return message.ToArray();
        }

        // Sends a tabular result in packets of 4096 bytes, the size the client keeps.
        static void Send(Stream stream, byte[] data)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int size = Math.Min(4096 - 8, data.Length - offset);
                byte[] packet = new byte[size + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(offset + size == data.Length ? 0x01 : 0x00);
                packet[2] = (byte)((size + 8) >> 8);
                packet[3] = (byte)(size + 8);
                packet[6] = packetId++;
                Array.Copy(data, offset, packet, 8, size);
                stream.Write(packet);
                offset += size;
            } while (offset < data.Length);
        }

        static byte[] LoginAck()
        {
            MemoryStream ack = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ack);
            w.Write((byte)0x01);
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            WriteBVarChar(w, "SqlServer stand-in");
            w.Write(new byte[] { 16, 0, 0, 0 });

            MemoryStream output = new MemoryStream();
            WriteToken(new BinaryWriter(output), 0xAD, ack.ToArray());
            WriteDone(new BinaryWriter(output), 0x00, 0);
            return output.ToArray();
        }

        static byte[] RunBatch(SqliteConnection db, byte[] message)
        {
            int headersLength = BitConverter.ToInt32(message, 0);
            string sql = Encoding.Unicode.GetString(message, headersLength, message.Length - headersLength);
            // NOLOCK table hints are stripped because SQLite does not accept that syntax, so reads
            // here never get SQL Server's no-shared-lock behaviour.
            sql = Regex.Replace(sql, @"\bwith\s*\(\s*nolock\s*\)", " ", RegexOptions.IgnoreCase);

            MemoryStream output = new MemoryStream();
            BinaryWriter w = new BinaryWriter(output);
            try
            {
                SqliteCommand cmd = db.CreateCommand();
                cmd.CommandText = sql;
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    List<object[]> rows = new List<object[]>();
                    while (reader.Read())
                    {
                        object[] values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        rows.Add(values);
                    }

                    byte[] types = new byte[reader.FieldCount];
                    w.Write((byte)0x81);
                    w.Write((ushort)types.Length);
                    for (int c = 0; c < types.Length; c++)
                    {
                        // Column types come from the returned values rather than from the table
                        // schema, so every column is nvarchar, float or bigint, unlike SQL Server,
                        // which reports each column's declared type.
                        types[c] = ColumnType(rows, c);
                        w.Write(0);
                        w.Write((ushort)0x0001);
                        w.Write(types[c]);
                        if (types[c] == NVarChar)
                        {
                            w.Write((ushort)8000);
                            w.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 });
                        }
                        else
                        {
                            w.Write((byte)8);
                        }
                        WriteBVarChar(w, reader.GetName(c));
                    }

                    foreach (object[] row in rows)
                    {
                        w.Write((byte)0xD1);
                        for (int c = 0; c < types.Length; c++)
                        {
                            WriteValue(w, types[c], row[c]);
                        }
                    }
                    // Statements that return no rows, such as INSERT or UPDATE, report a count of
                    // zero here, whereas SQL Server by default reports the number of rows
                    // affected.
                    WriteDone(w, 0x10, rows.Count);
                }
            }
            catch (SqliteException ex)
            {
                output.SetLength(0);
                MemoryStream error = new MemoryStream();
                BinaryWriter e = new BinaryWriter(error);
                // The error number is SQLite's own code rather than a SQL Server error number, so
                // SqlException.Number on the client shows different values.
                e.Write(ex.SqliteErrorCode);
                e.Write((byte)1);
                e.Write((byte)16);
                e.Write((ushort)ex.Message.Length);
                e.Write(Encoding.Unicode.GetBytes(ex.Message));
                WriteBVarChar(e, "SqlServer stand-in");
                WriteBVarChar(e, "");
                e.Write(1);
                WriteToken(w, 0xAA, error.ToArray());
                WriteDone(w, 0x02, 0);
            }
            return output.ToArray();
        }

        // A column is nvarchar when it holds any text (or only NULLs), float when it holds reals, else bigint.
        static byte ColumnType(List<object[]> rows, int column)
        {
            bool integers = false, reals = false;
            foreach (object[] row in rows)
            {
                object value = row[column];
                if (value is long)
                {
                    integers = true;
                }
                else if (value is double)
                {
                    reals = true;
                }
                else if (value != DBNull.Value)
                {
                    return NVarChar;
                }
            }
            return reals ? Float : integers ? BigInt : NVarChar;
        }

        static void WriteValue(BinaryWriter w, byte type, object value)
        {
            if (type == NVarChar)
            {
                if (value == DBNull.Value)
                {
                    w.Write((ushort)0xFFFF);
                    return;
                }
                byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                w.Write((ushort)text.Length);
                w.Write(text);
            }
            else if (value == DBNull.Value)
            {
                w.Write((byte)0);
            }
            else
            {
                w.Write((byte)8);
                if (type == BigInt)
                {
                    w.Write(Convert.ToInt64(value));
                }
                else
                {
                    w.Write(Convert.ToDouble(value));
                }
            }
        }

        static void WriteToken(BinaryWriter w, byte token, byte[] body)
        {
            w.Write(token);
            w.Write((ushort)body.Length);
            w.Write(body);
        }

        static void WriteDone(BinaryWriter w, ushort status, long rowCount)
        {
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write((ushort)0xC1);
            w.Write(rowCount);
        }

        static void WriteBVarChar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }
    }
}
