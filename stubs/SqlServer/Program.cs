// Stand-in for SQL Server on this machine: a small TDS server on the loopback port that its command
// line names, for Mono's System.Data.SqlClient. It logs in to the PostgreSQL database named by the
// login (with its user and password), hands each SQL batch and each sp_executesql call on to it
// through Npgsql and sends back the result sets (ints, floats, strings, NULL) with their row counts,
// or PostgreSQL's error as a SQL Server error.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Npgsql;

namespace BELSABEX.Stubs
{
    class SqlServer
    {
        // Latin1_General_CI_AS
        static readonly byte[] collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            NpgsqlConnection pg = null;
            try
            {
                NetworkStream stream = client.GetStream();
                byte type;
                byte[] msg;
                while ((msg = Receive(stream, out type)) != null)
                {
                    MemoryStream reply = new MemoryStream();
                    BinaryWriter w = new BinaryWriter(reply);
                    // Only these four message types are answered with tokens. Any other type, such
                    // as an attention (cancel) message, gets an empty reply here, whereas SQL
                    // Server answers an attention with a DONE token flagged as its
                    // acknowledgement.
                    switch (type)
                    {
                        case 0x12: // PRELOGIN: version 15.0, encryption not supported, instance ok, no MARS
                            w.Write(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 2, 0, 0 });
                            break;
                        case 0x10: // LOGIN7
                            pg = Login(msg, w);
                            break;
                        case 0x01: // SQL batch, after its headers
                            int headers = BitConverter.ToInt32(msg, 0);
                            Run(new NpgsqlCommand(SqlDialect.ToPostgres(Encoding.Unicode.GetString(msg, headers, msg.Length - headers)), pg), w);
                            break;
                        case 0x03: // RPC: sp_executesql
                            Run(ExecuteSql(msg, pg), w);
                            break;
                    }
                    Send(stream, reply.ToArray());
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                if (pg != null) pg.Dispose();
                client.Close();
            }
        }

        static byte[] Receive(Stream stream, out byte type)
        {
            MemoryStream msg = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFully(stream, header)) return null;
                byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFully(stream, body)) return null;
                msg.Write(body, 0, body.Length);
            } while ((header[1] & 1) == 0);
            type = header[0];
            return msg.ToArray();
        }

        static bool ReadFully(Stream stream, byte[] buffer)
        {
            for (int got = 0, n; got < buffer.Length; got += n)
                if ((n = stream.Read(buffer, got, buffer.Length - got)) == 0) return false;
            return true;
        }

        // a reply in packets of at most 4096 bytes, the last one marked end of message
        static void Send(Stream stream, byte[] data)
        {
            byte id = 1;
            for (int offset = 0; ; offset += 4088)
            {
                int length = Math.Min(4088, data.Length - offset);
                bool last = offset + length == data.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, id++, 0 }, 0, 8);
                stream.Write(data, offset, length);
                if (last) return;
            }
        }

        static string LoginText(byte[] login, int at)
        {
            return Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, at), BitConverter.ToUInt16(login, at + 2) * 2);
        }

        static NpgsqlConnection Login(byte[] login, BinaryWriter w)
        {
            // the password's bytes come with their nibbles swapped and XORed with 0xA5
            int at = BitConverter.ToUInt16(login, 44);
            for (int i = at; i < at + BitConverter.ToUInt16(login, 46) * 2; i++)
                login[i] = (byte)(((login[i] ^ 0xA5) >> 4) | ((login[i] ^ 0xA5) << 4));
            NpgsqlConnection pg = new NpgsqlConnection(new NpgsqlConnectionStringBuilder { Host = "localhost", Database = LoginText(login, 68), Username = LoginText(login, 40), Password = LoginText(login, 44) }.ToString());
            try
            {
                pg.Open();
            }
            catch (Exception e)
            {
                Error(w, 18456, e.Message);
                return null;
            }
            Token(w, 0xE3, t => { t.Write((byte)7); t.Write((byte)5); t.Write(collation); t.Write((byte)0); });
            Token(w, 0xAD, t => { t.Write((byte)1); t.Write(new byte[] { 0x74, 0, 0, 4 }); BVarChar(t, "SQL Server stand-in"); t.Write(new byte[] { 15, 0, 0, 0 }); });
            Done(w, 0, 0, 0);
            return pg;
        }

        static NpgsqlCommand ExecuteSql(byte[] rpc, NpgsqlConnection pg)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(rpc));
            r.ReadBytes(r.ReadInt32() - 4);
            // Any other stored procedure throws here, and because Serve catches IOException, this
            // ends the connection without an error token, whereas SQL Server runs the named
            // procedure.
            if (r.ReadUInt16() != 0xFFFF || r.ReadUInt16() != 10) throw new IOException("only sp_executesql is served");
            r.ReadUInt16();
            NpgsqlCommand cmd = new NpgsqlCommand("", pg);
            // @stmt, then the parameters' declarations, then the parameters
            for (int i = 0; r.BaseStream.Position < rpc.Length; i++)
            {
                string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                r.ReadByte();
                object value = DBNull.Value;
                byte type = r.ReadByte();
                // Only INTN and NVARCHAR parameters are decoded; any other type throws
                // IOException, which also ends the connection.
                if (type == 0x26) // INTN
                {
                    r.ReadByte();
                    int length = r.ReadByte();
                    if (length > 0) value = length == 4 ? r.ReadInt32() : length == 8 ? r.ReadInt64() : length == 2 ? (object)r.ReadInt16() : r.ReadByte();
                }
                else if (type == 0xE7) // NVARCHAR
                {
                    ushort max = r.ReadUInt16();
                    r.ReadBytes(5);
                    if (max == 0xFFFF)
                    {
                        if (r.ReadUInt64() != ulong.MaxValue)
                        {
                            MemoryStream text = new MemoryStream();
                            for (int chunk; (chunk = r.ReadInt32()) > 0; ) text.Write(r.ReadBytes(chunk), 0, chunk);
                            value = Encoding.Unicode.GetString(text.ToArray());
                        }
                    }
                    else
                    {
                        ushort length = r.ReadUInt16();
                        if (length != 0xFFFF) value = Encoding.Unicode.GetString(r.ReadBytes(length));
                    }
                }
                else throw new IOException("parameter type " + type + " is not served");
                if (i == 0) cmd.CommandText = SqlDialect.ToPostgres((string)value);
                else if (i > 1) cmd.Parameters.AddWithValue(name, value);
            }
            return cmd;
        }

        static void Run(NpgsqlCommand cmd, BinaryWriter w)
        {
            try
            {
                int recordsAffected;
                using (NpgsqlDataReader r = cmd.ExecuteReader())
                {
                    do
                    {
                        if (r.FieldCount == 0) continue;
                        // COLMETADATA: ints as INTN, floats as FLTN, the rest as NVARCHAR(MAX)
                        byte[] sizes = new byte[r.FieldCount];
                        w.Write((byte)0x81);
                        w.Write((ushort)r.FieldCount);
                        for (int i = 0; i < r.FieldCount; i++)
                        {
                            Type t = r.GetFieldType(i);
                            // Columns are typed more coarsely than SQL Server does. Decimals go
                            // out as 8-byte floats and lose exactness, and dates, booleans and
                            // every other non-numeric type go out as NVARCHAR(MAX) text.
                            sizes[i] = (byte)(t == typeof(short) ? 2 : t == typeof(int) ? 4 : t == typeof(long) ? 8 : 0);
                            w.Write(0);
                            w.Write((ushort)1);
                            if (sizes[i] > 0)
                            {
                                w.Write((byte)0x26);
                                w.Write(sizes[i]);
                            }
                            else if (t == typeof(float) || t == typeof(double) || t == typeof(decimal))
                            {
                                sizes[i] = 0x6D;
                                w.Write(new byte[] { 0x6D, 8 });
                            }
                            else
                            {
                                w.Write((byte)0xE7);
                                w.Write((ushort)0xFFFF);
                                w.Write(collation);
                            }
                            BVarChar(w, r.GetName(i));
                        }
                        long rows = 0;
                        for (; r.Read(); rows++)
                        {
                            w.Write((byte)0xD1);
                            for (int i = 0; i < r.FieldCount; i++)
                            {
                                object value = r.GetValue(i);
                                if (sizes[i] == 0x6D)
                                {
                                    w.Write((byte)(value is DBNull ? 0 : 8));
                                    if (!(value is DBNull)) w.Write(Convert.ToDouble(value));
                                }
                                else if (sizes[i] > 0)
                                {
                                    w.Write((byte)(value is DBNull ? 0 : sizes[i]));
                                    if (!(value is DBNull)) w.Write(BitConverter.GetBytes(Convert.ToInt64(value)), 0, sizes[i]);
                                }
                                else if (value is DBNull)
                                {
                                    w.Write(ulong.MaxValue);
                                }
                                else
                                {
                                    byte[] text = Encoding.Unicode.GetBytes(value.ToString());
                                    w.Write((ulong)text.Length);
                                    if (text.Length > 0)
                                    {
                                        w.Write(text.Length);
                                        w.Write(text);
                                    }
                                    w.Write(0);
                                }
                            }
                        }
                        Done(w, 0x11, 0xC1, rows);
                    } while (r.NextResult());
                    recordsAffected = r.RecordsAffected;
                }
                Done(w, recordsAffected < 0 ? 0 : 0x10, 0, Math.Max(recordsAffected, 0));
            }
            catch (Exception e)
            {
                // Every failure of the PostgreSQL command is sent as error 50000, severity 16,
                // with PostgreSQL's message, not the number SQL Server would give for that error.
                Error(w, 50000, e.Message);
            }
        }

        static void Error(BinaryWriter w, int number, string message)
        {
            Token(w, 0xAA, t => { t.Write(number); t.Write(new byte[] { 1, 16 }); t.Write((ushort)message.Length); t.Write(Encoding.Unicode.GetBytes(message)); t.Write(new byte[] { 0, 0 }); t.Write(0); });
            Done(w, 0x02, 0, 0);
        }

        static void Done(BinaryWriter w, int status, int command, long rows)
        {
            w.Write((byte)0xFD);
            w.Write((ushort)status);
            w.Write((ushort)command);
            w.Write(rows);
        }

        static void Token(BinaryWriter w, byte type, Action<BinaryWriter> body)
        {
            MemoryStream data = new MemoryStream();
            body(new BinaryWriter(data));
            w.Write(type);
            w.Write((ushort)data.Length);
            w.Write(data.ToArray());
        }

        static void BVarChar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }
    }
}
