// Stand-in for SQL Server, so that Mailservice runs where no SQL Server can be had.
// It speaks as much TDS as Mono's SqlClient needs to log in, run a SQL batch, read rows and get
// errors, and runs each batch on SQLite (Microsoft.Data.Sqlite): one database file per database
// name sent at login, in the data folder. The few T-SQL forms that Mailservice sends and SQLite
// does not take are rewritten first; dates are kept as text 'yyyy-MM-dd HH:mm:ss.fff'.
// Start: dotnet run --project stubs/SqlServer -- [port] [data folder]   (1433 and ./data)
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace Mailservice.Stubs
{
    public static class SqlServer
    {
        private static readonly byte[] m_bytCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime m_dtBaseDate = new DateTime(1900, 1, 1);
        private static string m_strDataFolder;

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
            m_strDataFolder = Path.GetFullPath(args.Length > 1 ? args[1] : "data");
            Directory.CreateDirectory(m_strDataFolder);

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + port + ", databases in " + m_strDataFolder);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client)
        {
            SqliteConnection db = null;
            try
            {
                NetworkStream stream = client.GetStream();
                byte type;
                byte[] message;
                while ((message = ReadMessage(stream, out type)) != null)
                {
                    MemoryStream reply = new MemoryStream();
                    BinaryWriter w = new BinaryWriter(reply, Encoding.Unicode);
                    if (type == 0x12)
                    {
                        // PRELOGIN: VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS
                        w.Write(new byte[] { 0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1, 0x03, 0, 34, 0, 0, 0x04, 0, 34, 0, 1, 0xFF,
                                             16, 0, 0, 0, 0, 0, 0x02, 0x00, 0x00 });
                    }
                    else if (type == 0x10 && BitConverter.ToUInt16(message, 42) == 0)
                    {
                        Error(w, "Login failed for user ''.");
                    }
                    else if (type == 0x10)
                    {
                        string database = Encoding.Unicode.GetString(message, BitConverter.ToUInt16(message, 68), 2 * BitConverter.ToUInt16(message, 70));
                        // Any database name opens or creates its own SQLite file here, so a
                        // database SQL Server does not know is accepted instead of failing the
                        // login, and no password is ever checked.
                        db = new SqliteConnection("Data Source=" + Path.Combine(m_strDataFolder, database + ".db"));
                        db.Open();
                        Token(w, 0xE3, b => { b.Write((byte)1); BVarChar(b, database); BVarChar(b, ""); });
                        Token(w, 0xE3, b => { b.Write((byte)7); b.Write((byte)5); b.Write(m_bytCollation); b.Write((byte)0); });
                        Token(w, 0xE3, b => { b.Write((byte)4); BVarChar(b, "4096"); BVarChar(b, ""); });
                        Token(w, 0xAD, b => { b.Write((byte)1); b.Write(new byte[] { 0x74, 0, 0, 4 }); BVarChar(b, "SqlServer stand-in"); b.Write(new byte[] { 16, 0, 0, 0 }); });
                        Done(w, 0, 0);
                    }
                    else if (type == 0x01)
                    {
                        int headers = BitConverter.ToInt32(message, 0);
                        Batch(db, Translate(Encoding.Unicode.GetString(message, headers, message.Length - headers)), w);
                    }
                    else
                    {
                        // Only pre-login, login and SQL batch messages are handled; other message
                        // types, such as remote procedure calls, get an error here where SQL
                        // Server would serve them.
                        Error(w, "The SQL Server stand-in does not take TDS packets of type " + type);
                    }
                    Send(stream, reply.ToArray());
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Connection ended: " + ex.Message);
            }
            finally
            {
                if (db != null)
                    db.Dispose();
                client.Close();
            }
        }

        // Rewrites the T-SQL forms that Mailservice sends into SQLite's.
        private static string Translate(string sql)
        {
            // Other T-SQL passes through unchanged, so a form that SQL Server takes and SQLite
            // does not comes back as an error.
            RegexOptions ic = RegexOptions.IgnoreCase;
            sql = Regex.Replace(sql, @"\bIF\s+OBJECT_ID\s*\(\s*'[^']*'\s*\)\s+IS\s+NULL\s+CREATE\s+TABLE\b", "CREATE TABLE IF NOT EXISTS", ic);
            sql = Regex.Replace(sql, @"\b\w+\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)\s+PRIMARY\s+KEY\b", "INTEGER PRIMARY KEY AUTOINCREMENT", ic);
            sql = Regex.Replace(sql, @"\bDATEADD\s*\(\s*ss\s*,\s*(-?\d+)\s*,\s*(\w+(?:\s*\(\s*\))?)\s*\)", "strftime('%Y-%m-%d %H:%M:%f',$2,'$1 seconds')", ic);
            sql = Regex.Replace(sql, @"\bgetdate\s*\(\s*\)", "(strftime('%Y-%m-%d %H:%M:%f','now','localtime'))", ic);
            return Regex.Replace(sql, @"\bisnull\s*\(", "ifnull(", ic);
        }

        private static void Batch(SqliteConnection db, string sql, BinaryWriter w)
        {
            try
            {
                using (SqliteCommand command = new SqliteCommand(sql, db))
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount > 0)
                            Rows(reader, w);
                    } while (reader.NextResult());
                    Done(w, (ushort)(reader.RecordsAffected >= 0 ? 0x10 : 0), Math.Max(reader.RecordsAffected, 0));
                }
            }
            catch (SqliteException ex)
            {
                // Only SQLite errors come back as an error message; any other exception ends the
                // whole connection, whereas SQL Server keeps the session open after a failed
                // batch.
                Error(w, ex.Message);
            }
        }

        private static void Rows(SqliteDataReader reader, BinaryWriter w)
        {
            bool more = reader.Read();
            char[] kind = new char[reader.FieldCount];
            byte[] size = new byte[reader.FieldCount];
            w.Write((byte)0x81);
            w.Write((ushort)reader.FieldCount);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                // INTN of its size, BITN, DATETIMN or NVARCHAR, from the declared type
                string declared = reader.GetDataTypeName(i).ToUpperInvariant();
                // Declared types other than BIT, those containing INT and those starting with DATE
                // all go out as NVARCHAR text, so a column SQL Server would send as a decimal or
                // float reaches the client as a string.
                kind[i] = declared == "BIT" ? 'b' : declared.Contains("INT") ? 'i' : declared.StartsWith("DATE") ? 'd' : 's';
                size[i] = (byte)(kind[i] == 'b' ? 1 : declared == "INT" ? 4 : declared == "SMALLINT" ? 2 : declared == "TINYINT" ? 1 : 8);
                w.Write(0u);
                w.Write((ushort)1);
                if (kind[i] == 's')
                {
                    w.Write((byte)0xE7);
                    w.Write((ushort)8000);
                    w.Write(m_bytCollation);
                }
                else
                {
                    w.Write((byte)(kind[i] == 'b' ? 0x68 : kind[i] == 'i' ? 0x26 : 0x6F));
                    w.Write(size[i]);
                }
                BVarChar(w, reader.GetName(i));
            }

            long count = 0;
            for (; more; more = reader.Read(), count++)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    if (reader.IsDBNull(i))
                    {
                        if (kind[i] == 's')
                            w.Write((ushort)0xFFFF);
                        else
                            w.Write((byte)0);
                    }
                    else if (kind[i] == 's')
                    {
                        byte[] text = Encoding.Unicode.GetBytes(reader.GetString(i));
                        w.Write((ushort)text.Length);
                        w.Write(text);
                    }
                    else if (kind[i] == 'd')
                    {
                        DateTime value = reader.GetDateTime(i);
                        w.Write((byte)8);
                        w.Write((value.Date - m_dtBaseDate).Days);
                        w.Write((uint)(value.TimeOfDay.Ticks * 3 / 100000));
                    }
                    else
                    {
                        long value = reader.GetInt64(i);
                        w.Write(size[i]);
                        w.Write(BitConverter.GetBytes(value), 0, size[i]);
                    }
                }
            }
            Done(w, 0x11, count);
        }

        private static void Error(BinaryWriter w, string message)
        {
            // Every error carries the same fixed number, state, severity and line, whatever went
            // wrong, where SQL Server reports each error's own values.
            Token(w, 0xAA, b => { b.Write(50000); b.Write((byte)1); b.Write((byte)16); b.Write((ushort)message.Length); b.Write(Encoding.Unicode.GetBytes(message));
                                  BVarChar(b, "SqlServer stand-in"); BVarChar(b, ""); b.Write(1); });
            Done(w, 0x02, 0);
        }

        private static void Done(BinaryWriter w, ushort status, long count)
        {
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write((ushort)0);
            w.Write(count);
        }

        private static void Token(BinaryWriter w, byte token, Action<BinaryWriter> body)
        {
            MemoryStream data = new MemoryStream();
            body(new BinaryWriter(data));
            w.Write(token);
            w.Write((ushort)data.Length);
            w.Write(data.ToArray());
        }

        private static void BVarChar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }

        // One client message: its packets' data up to the one whose status says it is the last.
        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                if (stream.ReadAtLeast(header, 8, false) < 8)
                {
                    type = 0;
                    return null;
                }
                byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(data);
                message.Write(data);
                type = header[0];
            } while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        // A reply as packets of at most 4096 bytes, the last marked as such.
        private static void Send(Stream stream, byte[] data)
        {
            int offset = 0;
            byte packet = 1;
            do
            {
                int length = Math.Min(4088, data.Length - offset);
                byte last = (byte)(offset + length == data.Length ? 1 : 0);
                stream.Write(new byte[] { 0x04, last, (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packet++, 0 });
                stream.Write(data, offset, length);
                offset += length;
            } while (offset < data.Length);
        }
    }
}
