/*
 * Extension methods that turn SQL Server column type text into C# or SQL source fragments, parse
 * strings, and reshape DataTables. The type mappers take either a bare type name or a "type,name"
 * / "type,length" pair split on commas, and return snippets such as parameter declarations,
 * argument names, property types, conversion method names and column definitions. The DataTable
 * helpers filter with Select, sort through DefaultView and page by row index, copying rows into a
 * cloned schema before ToList maps each row onto a new object by reflection. ToListDictionary and
 * DictionaryToTable convert between tables and lists of string dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

public static class Expand
{
    /// <summary>
    /// 搜索条件
    /// </summary>
    /// <param name="str">syscolumns表的查询的列的类型</param>
    public static string ToSearch(this string str)
    {
        // Expects "type,name"; without a comma Split yields one element and index [1] throws
        // IndexOutOfRangeException. Example: "datetime,Created" gives
        // "DateTime?Created=null,DateTime?CreatedMin=null,DateTime?CreatedMax=null", and "int,Id"
        // gives "int Id=-1".
        switch (str.Trim().Split(',')[0].ToLower())
        {
            case "int":
                return "int " + str.Trim().Split(',')[1] + "=-1";
            case "date":
            case "datetime":
                return "DateTime?" + str.Trim().Split(',')[1] + "=null," + "DateTime?" + str.Trim().Split(',')[1] + "Min=null" + "," + "DateTime?" + str.Trim().Split(',')[1] + "Max=null";
            case "decimal":
                return "decimal?" + str.Trim().Split(',')[1] + "=-1";
            case "float":
                return "float?" + str.Trim().Split(',')[1] + "=-1";
            case "bit":
            case "bool":
                return "bool?" + str.Trim().Split(',')[1] + "=true";
            default:
                break;

        }
        // Any type not matched above becomes a string parameter defaulting to null.
        return "string " + str.Trim().Split(',')[1] + "=null";
    }
    /// <summary>
    /// 搜索参数
    /// </summary>
    /// <param name="str">syscolumns表的查询的列的类型</param>
    public static string ToSearchCanShu(this string str)
    {
        // Produces the argument names that line up with the declarations from ToSearch; date types
        // return only the range bounds, e.g. "date,Created" gives "CreatedMin ,CreatedMax", while
        // every other type returns the bare name.
        switch (str.Trim().Split(',')[0].ToLower())
        {
            case "int":
                return str.Trim().Split(',')[1];
            case "date":
            case "datetime":
                return str.Trim().Split(',')[1] + "Min ," + str.Trim().Split(',')[1] + "Max";
            case "decimal":
            case "float":
                return str.Trim().Split(',')[1];
            case "bit":
            case "bool":
                return str.Trim().Split(',')[1];
            default:
                break;

        }
        return str.Trim().Split(',')[1];
    }
    /// <summary>
    /// 模型
    /// </summary>
    /// <param name="str">syscolumns表的查询的列的类型</param>
    public static string ToModel(this string str)
    {
        // Takes a bare type name with no comma part; every result starts with a space, "bit" also
        // ends with one, and unknown types fall back to string.
        switch (str.Trim().ToLower())
        {
            case "uniqueidentifier":
                return " Guid";
            case "int":
                return " int";
            case "bigint":
                return " Int64";
            case "date":
            case "datetime":
                return " DateTime";
            case "varchar":
            case "char":
            case "nvarchar":
            case "nchar":
                return " string";
            case "bit":
                return " bool ";
            case "decimal":
            case "numeric":
                return " decimal";
            case "float":
                return " float";
            case "image":
            case "text":
                return " string";
            default:
                break;

        }
        return " string";
    }
    /// <summary>
    /// DataRow类型转换
    /// </summary>
    public static string ToConvert(this string str)
    {
        // Returns a method name such as ToInt32 or ToDecimal as text; "uniqueidentifier" breaks
        // out and shares the "ToString" default with unmatched types, and the "bit" result keeps a
        // trailing space.
        switch (str.Trim().ToLower())
        {
            case "int":
                return "ToInt32";
            case "bigint":
                return "ToInt64";
            case "date":
            case "datetime":
                return "ToDateTime";
            case "varchar":
            case "char":
            case "nvarchar":
            case "nchar":
                return "ToString";
            case "decimal":
            case "numeric":
                return "ToDecimal";
            case "float":
                return "ToSingle";
            case "bit":
                return "ToBoolean ";
            case "uniqueidentifier":
                break;

        }
        return "ToString";
    }
    /// <summary>
    /// Sql列的添加中的类型的转换
    /// </summary>
    /// <param name="str">syscolumns表的查询的列的类型</param>
    public static string ToPro(this string str)
    {
        // Only the length-bearing types read index [1], so "int" works without a comma but
        // "varchar" needs "varchar,50", which gives "varchar(50) ". The length text "2^31-1"
        // becomes Max, e.g. "nvarchar,2^31-1" gives "nvarchar(Max) "; decimal always gets scale 2,
        // so "decimal,18" gives "decimal(18,2) ".
        switch (str.Trim().ToLower().Split(',')[0])
        {
            case "int":
                return "int ";
            case "bigint":
                return "bigint ";
            case "uniqueidentifier":
                return "varchar(36) ";
            case "date":
                return "date ";
            case "datetime":
                return "datetime ";
            case "varchar":
                return "varchar(" + ((str.Trim().ToLower().Split(',')[1] == "2^31-1") ? "Max" : str.Trim().ToLower().Split(',')[1]) + ") ";
            case "char":
                return "char(" + ((str.Trim().ToLower().Split(',')[1] == "2^31-1") ? "Max" : str.Trim().ToLower().Split(',')[1]) + ") ";
            case "nvarchar":
                return "nvarchar(" + ((str.Trim().ToLower().Split(',')[1] == "2^31-1") ? "Max" : str.Trim().ToLower().Split(',')[1]) + ") ";
            case "nchar":
                return "nchar(" + ((str.Trim().ToLower().Split(',')[1] == "2^31-1") ? "Max" : str.Trim().ToLower().Split(',')[1]) + ") ";
            case "decimal":
                return "decimal(" + ((str.Trim().ToLower().Split(',')[1] == "2^31-1") ? "Max" : str.Trim().ToLower().Split(',')[1]) + ",2) ";
            case "float":
                return "float(" + ((str.Trim().ToLower().Split(',')[1] == "2^31-1") ? "Max" : str.Trim().ToLower().Split(',')[1]) + ") ";
            case "bit":
            case "bool":
                return " bit ";
            default:
                break;

        }
        return "varchar(max) ";
    }
    /// <summary>
    /// Sql类型转换成.Net的DBA类型
    /// </summary>
    public static string ToDBAType(this string str)
    {
        // Results are SqlDbType-style member names, mostly with a trailing space except "Date";
        // uniqueidentifier and anything unrecognised map to NVarChar.
        switch (str.Trim().ToLower())
        {
            case "int":
                return "Int ";
            case "bigint":
                return "BigInt ";
            case "date":
                return "Date";
            case "datetime":
                return "DateTime ";
            case "varchar":
                return "VarChar ";
            case "char":
                return "Char ";
            case "nvarchar":
            case "uniqueidentifier":
                return "NVarChar ";
            case "nchar":
                return "NChar ";
            case "decimal":
                return "Decimal ";
            case "float":
                return "Float ";
            case "bit":
                return "Bit ";
            case "image":
            case "text":
                return "Text ";
            default:
                break;

        }
        return "NVarChar ";
    }
    /// <summary>
    /// 字符串转换成整型
    /// </summary>
    public static int ToInt(this string str)
    {
        // Parses with the current culture and throws FormatException on bad text; the same holds
        // for ToDecimal and ToTime below.
        return int.Parse(str);
    }

    /// <summary>
    /// 字符串转换decimal数值型
    /// </summary>
    public static decimal ToDecimal(this string str)
    {
        return decimal.Parse(str);
    }

    /// <summary>
    /// 字符串转换为日期
    /// </summary>
    public static DateTime ToTime(this string str)
    {
        return DateTime.Parse(str);
    }
    /// <summary>
    /// 数据表转换集合
    /// </summary>
    public static List<Dictionary<string, string>> ToListDictionary(this DataTable table)
    {
        int cellCount = table.Columns.Count;
        List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
        int rowCount = table.Rows.Count;
        for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
        {
            var item = new Dictionary<string, string>();
            for (int i = 0; i < cellCount; i++)
            {
                // Keys are lowercased, so two columns differing only in case collide and Add
                // throws ArgumentException; DBNull cells become empty strings.
                item.Add(table.Columns[i].ColumnName.ToLower(), table.Rows[rowIndex][i].ToString());
            }
            list.Add(item);
        }
        return list;
    }
    /// <summary>
    /// 数据集转换集合
    /// </summary>
    public static List<TResult> ToList<TResult>(this DataTable dt) where TResult : class,new()
    {
        List<TResult> list = new List<TResult>();
        if (dt == null)
            return list;
        var rowCount = dt.Rows.Count;
        for (int i = 0; i < rowCount; i++)
        {
            TResult instance = new TResult();
            foreach (DataColumn column in dt.Rows[i].Table.Columns)
            {
                // DBNull.Value converts to an empty string, so null-valued and empty cells are
                // skipped and the property keeps its default.
                if (dt.Rows[i][column.ColumnName] == null || string.IsNullOrEmpty(dt.Rows[i][column.ColumnName].ToString()))
                    continue;
                // Tries an exact-case property match first, then a case-insensitive public
                // instance match; columns with no matching property are ignored.
                var pro = instance.GetType().GetProperty(column.ColumnName) ?? instance.GetType().GetProperty(column.ColumnName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (pro == null)
                    continue;
                // The raw cell object is assigned without conversion, so its type must be
                // assignable to the property type or SetValue throws ArgumentException.
                pro.SetValue(instance, dt.Rows[i][column.ColumnName], null);
            }
            list.Add(instance);
        }
        // The table passed in is disposed after mapping; assigning null clears only this local
        // parameter, not the caller's reference.
        dt.Dispose();
        dt = null;
        return list;
    }
    /// <summary>
    /// 使其默认视图生成一个排序的DataTable
    /// </summary>
    public static DataTable OrderBy(this DataTable dt, string orderBy)
    {
        // Setting Sort changes the source table's default view for later users too; ToTable then
        // copies the rows in sorted order, e.g. orderBy "Name DESC".
        dt.DefaultView.Sort = orderBy;
        return dt.DefaultView.ToTable();
    }
    /// <summary>
    /// 多条件查询DataTable
    /// </summary>
    public static DataTable Where(this DataTable dt, string where)
    {
        // Clone copies only the schema; Select takes a DataColumn expression filter such as "Age >
        // 30 AND City = 'X'", and each match is copied by its ItemArray values.
        DataTable whereTable = dt.Clone();
        DataRow[] rows = dt.Select(where);
        foreach (var item in rows)
            whereTable.Rows.Add(item.ItemArray);
        return whereTable;
    }
    /// <summary>
    /// Order转换
    /// </summary>
    public static List<TResult> OrderByToList<TResult>(this DataTable dt, string orderBy) where TResult : class, new()
    {
        // ToList disposes the sorted copy, not dt itself; WhereToList below behaves the same with
        // the filtered copy.
        return OrderBy(dt, orderBy).ToList<TResult>();
    }
    /// <summary>
    /// Where转换
    /// </summary>
    public static List<TResult> WhereToList<TResult>(this DataTable dt, string where) where TResult : class, new()
    {
        return Where(dt, where).ToList<TResult>();
    }

    /// <summary>
    /// 数据表循环获取分页数据列表集合
    /// </summary>
    /// <param name="pageIndex">当前页数</param>
    /// <param name="pageSize">每页显示条数</param>
    public static List<TResult> ToPageList<TResult>(this DataTable dt, int pageIndex, int pageSize, out int totalRecords) where TResult : class, new()
    {
        totalRecords = dt.Rows.Count;
        // pageIndex is 1-based: with 25 rows, pageSize 10 and pageIndex 3, startIndex is 20 and
        // endIndex 30, and the loop stops at row 25, returning 5 items.
        var startIndex = (pageIndex - 1) * pageSize;
        var endIndex = startIndex + pageSize;
        // Out-of-range pages fall back to the first page: pageIndex 0 gives startIndex -10, and
        // pageIndex 5 over 25 rows gives 40, both reset to rows 0 to 9. A start exactly equal to
        // the row count is not reset and yields an empty list.
        if (startIndex > totalRecords || startIndex < 0)
        {
            startIndex = 0;
            endIndex = pageSize;
        }
        if (endIndex > totalRecords + pageSize)
        {
            startIndex = totalRecords - pageSize;
            endIndex = totalRecords;
        }
        DataTable dataList = dt.Clone();
        for (int i = startIndex; i < endIndex; i++)
        {
            // Stops at the last row when the final page is partial or the table has fewer rows
            // than pageSize.
            if (i >= totalRecords)
            {
                break;
            }
            dataList.Rows.Add(dt.Rows[i].ItemArray);
        }
        // Only the cloned page table is disposed inside ToList; the source dt stays intact.
        return dataList.ToList<TResult>();
    }
    /// <summary>
    /// 字典集合转成DataTable
    /// </summary>
    public static DataTable DictionaryToTable(this List<Dictionary<string, string>> list)
    {
        // Columns come only from the first dictionary's keys and are typed as string; a later
        // dictionary with a key the first lacks throws ArgumentException, and missing keys leave
        // the cell null. An empty list returns a table with no columns.
        DataTable tableResult = new DataTable();
        for (int i = 0; i < list.Count; i++)
        {
            if (i == 0)//创建列
            {
                foreach (var item in list[0])
                    tableResult.Columns.Add(item.Key);
            }//创建行 
            DataRow row = tableResult.NewRow();
            foreach (var item in list[i])
                row[item.Key] = item.Value;
            tableResult.Rows.Add(row);
        }
        return tableResult;
    }
    /// <summary>
    /// 判断表是否有数据
    /// </summary>
    public static DataTable IsNull(this DataTable table)
    {
        // Returns null instead of an empty table so callers can test the result for null; a null
        // argument throws NullReferenceException.
        if (table.Rows.Count != 0)
        {
            return table;
        }
        return null;
    }
}
