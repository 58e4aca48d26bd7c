/*
 * Reads column, identity and foreign-key information for one SQL Server table by sending catalog
 * queries over a connection string the caller supplies. Each public method puts the table and
 * column names into its query as N'...' strings built by Literal, then runs the query through
 * Query, which opens a fresh connection for each call and fills a DataTable. GetDBU is a shared
 * instance. The class keeps no other state, so calls need no particular order.
 */
using System.Data;
using System.Data.SqlClient;

namespace DBUtility
{
    /// <summary>
    /// 读取SQL Server表结构
    /// </summary>
    public class DBU
    {
        /// <summary>
        /// 共享实例
        /// </summary>
        public static readonly DBU GetDBU = new DBU();

        #region 表结构
        /// <summary>
        /// 表的列信息：name, Type, max_length, is_nullable, is_identity1(主键为1), description
        /// </summary>
        public DataTable GetTableInfo(string TableName, string DefaultConn)
        {
            // max_length is returned as text. Columns that sys.columns marks with max_length -1,
            // the (MAX) columns, give '2^31-1'; all others give COLUMNPROPERTY's PRECISION, for
            // example 50 for nvarchar(50). Despite its name, is_identity1 is 1 for primary-key
            // columns, not for IDENTITY ones. Columns without an MS_Description property get an
            // empty description.
            string sql = "SELECT c.name AS name, t.name AS Type,"
                + " CASE WHEN c.max_length = -1 THEN N'2^31-1' ELSE CAST(COLUMNPROPERTY(c.object_id, c.name, 'PRECISION') AS nvarchar(10)) END AS max_length,"
                + " c.is_nullable AS is_nullable,"
                + " CASE WHEN EXISTS (SELECT 1 FROM sys.indexes i JOIN sys.index_columns ic ON ic.object_id = i.object_id AND ic.index_id = i.index_id"
                + " WHERE i.object_id = c.object_id AND i.is_primary_key = 1 AND ic.column_id = c.column_id) THEN 1 ELSE 0 END AS is_identity1,"
                + " ISNULL(CAST(ep.value AS nvarchar(4000)), N'') AS description"
                + " FROM sys.columns c JOIN sys.types t ON t.user_type_id = c.user_type_id"
                + " LEFT JOIN sys.extended_properties ep ON ep.major_id = c.object_id AND ep.minor_id = c.column_id AND ep.name = N'MS_Description'"
                + " WHERE c.object_id = OBJECT_ID(" + Literal(TableName) + ") ORDER BY c.column_id";
            return Query(sql, DefaultConn);
        }

        /// <summary>
        /// 列是否为递增(IDENTITY)列
        /// </summary>
        public bool IsIdentityAdd(string DefaultConn, string TableName, string ColumnName)
        {
            string sql = "SELECT ic.name FROM sys.identity_columns ic"
                + " WHERE ic.object_id = OBJECT_ID(" + Literal(TableName) + ") AND ic.name = " + Literal(ColumnName);
            // Any matching row makes this true. An unknown table makes OBJECT_ID return NULL, so
            // no row matches and the result is false.
            return Query(sql, DefaultConn).Rows.Count > 0;
        }

        /// <summary>
        /// 表的外键：name 为引用的表，ChildCol 为本表的列
        /// </summary>
        public DataTable GetPKWaiJian(string TableName, string DefaultConn)
        {
            string sql = "SELECT OBJECT_NAME(fkc.referenced_object_id) AS name, COL_NAME(fkc.parent_object_id, fkc.parent_column_id) AS ChildCol"
                + " FROM sys.foreign_key_columns fkc WHERE fkc.parent_object_id = OBJECT_ID(" + Literal(TableName) + ")";
            return Query(sql, DefaultConn);
        }
        #endregion

        /// <summary>
        /// 执行查询语句，返回结果表
        /// </summary>
        private DataTable Query(string sql, string DefaultConn)
        {
            DataTable table = new DataTable();
            using (SqlConnection conn = new SqlConnection(DefaultConn))
            using (SqlDataAdapter adapter = new SqlDataAdapter(sql, conn))
            {
                // Fill opens the closed connection itself and closes it afterwards, so the using
                // blocks only dispose the objects.
                adapter.Fill(table);
            }
            return table;
        }

        /// <summary>
        /// 名称转换为 N'...' 字符串
        /// </summary>
        private static string Literal(string name)
        {
            // Doubling each quote keeps the whole name inside the literal, so a'b becomes N'a''b'.
            // A null name throws NullReferenceException.
            return "N'" + name.Replace("'", "''") + "'";
        }
    }
}
