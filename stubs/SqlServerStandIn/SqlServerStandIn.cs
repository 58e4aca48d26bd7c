// SQL Server 的替身（stand-in）：SQL Server 不能在这些机器上运行。
// 它只讲 System.Data.SqlClient 登录并以 SQL batch 执行 DBUtility.DBU 三个查询所需的 TDS，
// 按查询读取的系统目录区分这三个查询，从 N'...' 字符串取表名、列名，
// 再由表结构文件（JSON）算出每一行。它不执行 SQL；其他语句只得到一个 DONE，没有结果集。
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
    #region 表结构文件
    /// <summary>
    /// 一个数据库的表结构
    /// </summary>
    public class SchemaFile
    {
        public string Database { get; set; }
        public List<TableDef> Tables { get; set; } = new List<TableDef>();
    }

    /// <summary>
    /// 表：列与外键
    /// </summary>
    public class TableDef
    {
        public string Name { get; set; }
        public List<ColumnDef> Columns { get; set; } = new List<ColumnDef>();
        public List<ForeignKeyDef> ForeignKeys { get; set; } = new List<ForeignKeyDef>();
    }

    /// <summary>
    /// 列：Length 为字符数或精度，-1 表示 (MAX)
    /// </summary>
    public class ColumnDef
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public int Length { get; set; }
        public bool Nullable { get; set; }
        public bool PrimaryKey { get; set; }
        public bool Identity { get; set; }
        public string Description { get; set; } = "";
    }

    /// <summary>
    /// 外键：本表的列与引用的表
    /// </summary>
    public class ForeignKeyDef
    {
        public string Column { get; set; }
        public string References { get; set; }
    }
    #endregion

    /// <summary>
    /// 在 127.0.0.1 上应答 TDS 的服务
    /// </summary>
    public class TdsServer
    {
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private readonly SchemaFile schema;
        private TcpListener listener;

        public TdsServer(string schemaPath)
        {
            schema = JsonSerializer.Deserialize<SchemaFile>(File.ReadAllText(schemaPath), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }

        /// <summary>
        /// 开始监听，port 为 0 时取空闲端口；返回所用端口
        /// </summary>
        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        #region 连接
        private void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        byte type;
                        byte[] message = ReadMessage(stream, out type);
                        if (type == 0x12)
                        {
                            // The same fixed pre-login reply is sent whatever options the client
                            // offered, whereas SQL Server builds its reply from its own settings
                            // and from the client's request.
                            Send(stream, PreLoginAnswer());
                        }
                        else if (type == 0x10)
                        {
                            // Every login gets the same success answer, and the message is not
                            // read, so any user name or password is accepted, whereas SQL Server
                            // checks the credentials and can refuse the login.
                            Send(stream, LoginAnswer());
                        }
                        else if (type == 0x01)
                        {
                            int headersLength = BitConverter.ToInt32(message, 0);
                            Send(stream, BatchAnswer(Answer(Encoding.Unicode.GetString(message, headersLength, message.Length - headersLength))));
                        }
                        else
                        {
                            // Any other message type ends the connection without a reply, whereas
                            // SQL Server answers such requests, for example RPC calls or attention
                            // signals.
                            return;
                        }
                    }
                }
                catch (IOException)
                {
                    // 客户端关闭或中断连接（含 EndOfStreamException）
                }
            }
        }

        /// <summary>
        /// 读一条消息（直到状态含 0x01 的最后一个包）
        /// </summary>
        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream data = new MemoryStream();
            byte[] header = new byte[8];
            while (true)
            {
                stream.ReadExactly(header, 0, 8);
                type = header[0];
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                stream.ReadExactly(body, 0, body.Length);
                data.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                {
                    return data.ToArray();
                }
            }
        }

        /// <summary>
        /// 以类型 0x04 的包发送应答，每包最多 4096 字节
        /// </summary>
        private static void Send(Stream stream, byte[] data)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int size = Math.Min(4096 - 8, data.Length - offset);
                bool last = offset + size == data.Length;
                byte[] header = { 0x04, (byte)(last ? 0x01 : 0x00), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, packetId++, 0 };
                stream.Write(header, 0, 8);
                stream.Write(data, offset, size);
                offset += size;
            }
            while (offset < data.Length);
        }
        #endregion

        #region 应答
        private static byte[] PreLoginAnswer()
        {
            return new byte[]
            {
                0x00, 0, 26, 0, 6,
                0x01, 0, 32, 0, 1,
                0x02, 0, 33, 0, 1,
                0x03, 0, 34, 0, 0,
                0x04, 0, 34, 0, 1,
                0xFF,
                15, 0, 0x07, 0xD0, 0, 0,
                0x02,
                0,
                0
            };
        }

        private byte[] LoginAnswer()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            // The database named in the schema file is always reported as the current one,
            // whatever database the login asked for, whereas SQL Server switches to the requested
            // database or refuses the login if that database does not exist.
            string database = schema.Database;
            w.Write((byte)0xE3);
            w.Write((ushort)(3 + database.Length * 2 + "master".Length * 2));
            w.Write((byte)1);
            WriteBVarChar(w, database);
            WriteBVarChar(w, "master");
            w.Write((byte)0xE3);
            w.Write((ushort)8);
            w.Write((byte)7);
            w.Write((byte)5);
            w.Write(Collation);
            w.Write((byte)0);
            string program = "SqlServerStandIn";
            w.Write((byte)0xAD);
            w.Write((ushort)(10 + program.Length * 2));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0, 0, 4 });
            WriteBVarChar(w, program);
            w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            WriteDone(w, 0, 0, 0);
            return ms.ToArray();
        }

        /// <summary>
        /// 结果集：COLMETADATA、每行 ROW、DONE；没有结果集时只有 DONE
        /// </summary>
        private static byte[] BatchAnswer(DataTable table)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            if (table == null)
            {
                WriteDone(w, 0, 0xC1, 0);
                return ms.ToArray();
            }
            w.Write((byte)0x81);
            w.Write((ushort)table.Columns.Count);
            foreach (DataColumn column in table.Columns)
            {
                w.Write(0u);
                w.Write((ushort)0x0001);
                if (column.DataType == typeof(int))
                {
                    w.Write(new byte[] { 0x26, 4 });
                }
                else if (column.DataType == typeof(bool))
                {
                    w.Write(new byte[] { 0x68, 1 });
                }
                else
                {
                    w.Write((byte)0xE7);
                    w.Write((ushort)8000);
                    w.Write(Collation);
                }
                WriteBVarChar(w, column.ColumnName);
            }
            foreach (DataRow row in table.Rows)
            {
                w.Write((byte)0xD1);
                foreach (object value in row.ItemArray)
                {
                    if (value is int)
                    {
                        w.Write((byte)4);
                        w.Write((int)value);
                    }
                    else if (value is bool)
                    {
                        w.Write((byte)1);
                        w.Write((bool)value);
                    }
                    else
                    {
                        byte[] text = Encoding.Unicode.GetBytes((string)value);
                        w.Write((ushort)text.Length);
                        w.Write(text);
                    }
                }
            }
            WriteDone(w, 0x0010, 0xC1, table.Rows.Count);
            return ms.ToArray();
        }

        private static void WriteBVarChar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }

        private static void WriteDone(BinaryWriter w, ushort status, ushort command, long rowCount)
        {
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write(command);
            w.Write(rowCount);
        }
        #endregion

        #region 查询
        /// <summary>
        /// 按查询读取的系统目录算出结果；不认识的语句返回 null
        /// </summary>
        private DataTable Answer(string sql)
        {
            string tableName = Literal(sql, @"OBJECT_ID\(");
            TableDef table = schema.Tables.Find(t => string.Equals(t.Name, tableName, StringComparison.OrdinalIgnoreCase)) ?? new TableDef();
            DataTable result = new DataTable();
            if (sql.Contains("sys.identity_columns"))
            {
                string columnName = Literal(sql, @"\.name = ");
                result.Columns.Add("name", typeof(string));
                foreach (ColumnDef column in table.Columns)
                {
                    if (column.Identity && string.Equals(column.Name, columnName, StringComparison.OrdinalIgnoreCase))
                    {
                        result.Rows.Add(column.Name);
                    }
                }
            }
            else if (sql.Contains("sys.foreign_key_columns"))
            {
                result.Columns.Add("name", typeof(string));
                result.Columns.Add("ChildCol", typeof(string));
                foreach (ForeignKeyDef key in table.ForeignKeys)
                {
                    result.Rows.Add(key.References, key.Column);
                }
            }
            else if (sql.Contains("sys.columns"))
            {
                result.Columns.Add("name", typeof(string));
                result.Columns.Add("Type", typeof(string));
                result.Columns.Add("max_length", typeof(string));
                result.Columns.Add("is_nullable", typeof(bool));
                result.Columns.Add("is_identity1", typeof(int));
                result.Columns.Add("description", typeof(string));
                foreach (ColumnDef column in table.Columns)
                {
                    result.Rows.Add(column.Name, column.Type, column.Length == -1 ? "2^31-1" : column.Length.ToString(), column.Nullable, column.PrimaryKey ? 1 : 0, column.Description);
                }
            }
            else
            {
                return null;
            }
            return result;
        }

        /// <summary>
        /// 取 prefix 之后的 N'...' 字符串
        /// </summary>
        private static string Literal(string sql, string prefix)
        {
            Match match = Regex.Match(sql, prefix + @"N'((?:[^']|'')*)'");
            return match.Success ? match.Groups[1].Value.Replace("''", "'") : null;
        }
        #endregion
    }

    /// <summary>
    /// SqlServerStandIn 表结构文件 端口
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: SqlServerStandIn <schema file> <port>");
                return 1;
            }
            int port = new TdsServer(args[0]).Start(int.Parse(args[1]));
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
