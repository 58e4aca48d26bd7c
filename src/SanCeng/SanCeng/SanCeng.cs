/*
 * Generates C# and T-SQL source text for one SQL Server table from its column metadata: a Model
 * class, a stored procedure script, a DAL class and a BLL class. Each public generator fetches the
 * column rows through DBU.GetDBU.GetTableInfo on its own, builds text in a StringBuilder and
 * passes it to Common.Write under path plus a Model, DAL, DAL SqlCmd or BLL folder. The generated
 * pieces are linked only by names. The DAL calls the procedure named Pro plus the table name, the
 * BLL calls the class named table plus DAL, and both use the Model class named after the table. So
 * all four should be generated for the same table and namespace. Private helpers build the
 * parameter, dictionary, row-mapping and search-filter fragments that the DAL and BLL splice in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using DBUtility;

namespace ZensaLix.SanCeng
{
   /// <summary>
   /// Has no fields, so each generator reads the metadata again and they can be called in any
   /// order. The methods read the metadata columns name, Type, is_nullable, is_identity1,
   /// description and max_length by name. They cast is_identity1 to int and is_nullable to bool, so
   /// those columns must come back boxed as exactly those types, or the cast throws
   /// InvalidCastException.
   /// </summary>
   internal   class SanCeng
    {
       #region 生成Model
        /// <summary>
        /// Emits a class with one auto-property per column, and isPartial only switches the
        /// declaration to partial. The namespace is NameSpace plus .Model, or just Model when
        /// NameSpace is null or empty; for example NameSpace Shop gives Shop.Model.
        /// </summary>
        public void Model(string path, string TableName, string NameSpace, string DefaultConn, bool isPartial = false)
        {
            DataTable table = DBU.GetDBU.GetTableInfo(TableName, DefaultConn);
            StringBuilder builder = new StringBuilder();
            builder.Append("using System;\n using System.Text;\n");
            builder.Append("namespace  " + (string.IsNullOrEmpty(NameSpace) ? "" : NameSpace + ".") + "Model \n {");
            if (isPartial)
            {
                builder.Append("public partial class " + TableName.Trim() + " \n {");
            }
            else
            {
                builder.Append("public class " + TableName.Trim() + " \n {");
            }

            // Both markers are reset at the top of every row, so a nullable or key marker from one
            // column never carries over to the next.
            string nullableMark = "  ";
            string keyLabel = "  ";
            foreach (DataRow row in table.Rows)
            {
                keyLabel = " ";
                nullableMark = " ";
                // Types whose Expand.ToModel text contains string never get a question mark. Other
                // types get one when is_nullable is true; for example, if Expand.ToModel returns
                // int for a nullable column, the property becomes int?.
                if (!Expand.ToModel(row["Type"].ToString()).Trim().ToLower().Contains("string"))
                {
                    nullableMark = ((bool)row["is_nullable"]) ? "?  " : " ";
                }
                // A column with is_identity1 equal to 1 is labelled as a key. IsIdentityAdd then
                // decides whether it gets the auto-increment label instead.
                if (((int)row["is_identity1"]) == 1)
                {
                    keyLabel = "主键";
                    if (DBU.GetDBU.IsIdentityAdd(DefaultConn, TableName, row["name"].ToString()))
                    {
                        keyLabel = "递增主键";
                    }
                }
                // The property's XML doc comment combines the column description, a can-be-null
                // note when is_nullable is true, and the key label, so the generated class carries
                // the schema notes.
                builder.Append("\n           /// <summary>\n" + 
                                  " /// " + row["description"] + ((bool)row["is_nullable"] ? "[字段可以为空]" : "") + keyLabel + "\n/// </summary>\n");
                builder.Append("            public " + Expand.ToModel(row["Type"].ToString()) + nullableMark + " " + row["name"] + " { set; get; }\n");
            }
            builder.Append("     }\n}");
            // Output goes to path/Model/NameSpace, and TableName is the file name passed to
            // Common.Write.
            Common.Write(path + "/Model/" + NameSpace, TableName, builder.ToString());
        }
        #endregion

       #region 生成存储过程语句

        public void SqlCmd(string path, string TableName, string NameSpace, string DefaultConn)
        {
            DataTable table = DBU.GetDBU.GetTableInfo(TableName, DefaultConn);
            StringBuilder builder = new StringBuilder();
            // The procedure name is Pro plus TableName with every occurrence of Common.SplitStr()
            // removed. The DAL and BLL generators build the same name the same way, so the calls
            // line up.
            builder.Append("IF EXISTS(SELECT * FROM sys.objects WHERE name='Pro" + TableName.Replace(Common.SplitStr(), "") + "')\r\n\t                        DROP PROCEDURE Pro" + TableName.Replace(Common.SplitStr(), "") + ";\r\n                        GO");
            builder.Append("\n CREATE PROCEDURE Pro" + TableName.Replace(Common.SplitStr(), "") + " \n");
            builder.Append("\t@Action            int      ,     --1插入，0更新 -1 删除 \n");
            // Every column becomes a parameter typed by Expand.ToPro from its type and max_length.
            // A comma follows every parameter except the last, so the list ends cleanly before the
            // AS clause.
            for (int i = 0; i < table.Rows.Count; i++)
            {
                DataRow row = table.Rows[i];
                builder.Append("\t@" + row["name"].ToString() + "     " + Expand.ToPro(row["type"].ToString() + "," + row["max_length"].ToString()) + " ");
                if (i != (table.Rows.Count - 1))
                {
                    builder.Append(",");
                }
                builder.Append(" \n");
            }
            // The WITH ENCRYPTION line is emitted as a SQL comment, so the procedure is created
            // unencrypted unless someone edits the script.
            builder.Append("--WITH ENCRYPTION --如果要加密 请去掉此行注释\r\n\tAS\r\n\tBEGIN\r\n        IF @Action=1 \r\n\t        BEGIN   ");
            // The scan leaves keyIndex at the last column whose is_identity1 is 1, and skipIndex
            // at the last such column that IsIdentityAdd reports as auto-incrementing. skipIndex
            // stays -1 when there is none, and then the INSERT lists every column.
            int skipIndex = -1;
            int keyIndex = 0;
            System.Data.DataRowCollection rows = table.Rows;
            for (int j = 0; j < rows.Count; j++)
            {
                if (((int)rows[j]["is_identity1"]) != 1)
                {
                    continue;
                }
                keyIndex = j;
                if (DBU.GetDBU.IsIdentityAdd(DefaultConn, TableName, rows[j]["name"].ToString()))
                {
                    skipIndex = j;
                }
            }
            // last is the index of the final column that will actually be written, so no trailing
            // comma appears. With 4 columns and the auto-increment column at index 3, last becomes
            // 2: columns 0, 1 and 2 are written with commas after 0 and 1 only.
            int last = (skipIndex == rows.Count - 1) ? rows.Count - 2 : rows.Count - 1;
            builder.Append("\n           INSERT INTO " + TableName + "(");
            for (int j = 0; j < rows.Count; j++)
            {
                if (j != skipIndex)
                {
                    builder.Append("[" + rows[j]["name"].ToString() + "]");
                    if (j != last)
                    {
                        builder.Append(",");
                    }
                }
            }
            builder.Append(") \n                 VALUES \n               (");
            for (int j = 0; j < rows.Count; j++)
            {
                if (j != skipIndex)
                {
                    builder.Append("@" + rows[j]["name"].ToString());
                    if (j != last)
                    {
                        builder.Append(",");
                    }
                }
            }
            // The same skipIndex is reused as the key for UPDATE and DELETE: the auto-increment
            // column if there is one, otherwise keyIndex. keyIndex is 0 when no column has
            // is_identity1 set, so the first column becomes the WHERE key. last is recomputed
            // because the skipped column may have changed.
            skipIndex = (skipIndex > -1) ? skipIndex : keyIndex;
            last = (skipIndex == rows.Count - 1) ? rows.Count - 2 : rows.Count - 1;

            builder.Append(")\n");
            // The insert branch ends by returning @@identity as the procedure's return value.
            builder.Append("/*返回Id*/\n               return @@identity \n");

            builder.Append("        End\r\n          ELSE\r\n              BEGIN \r\n                   ");

            builder.Append(" if @Action=0\r\n                       begin\r\n            ");
            builder.Append("\n                      update " + TableName + " set ");
            for (int j = 0; j < rows.Count; j++)
            {

                // The key column is left out of the SET list and used only in the WHERE clause, so
                // an update never rewrites the key.
                if (j != skipIndex)
                {
                    builder.Append("                            [" + rows[j]["name"].ToString() + "]= @" + rows[j]["name"].ToString());
                    if (j != last)
                    {
                        builder.Append(",");
                    }
                    builder.Append("\n");
                }
            }
            // keyName drives both the update WHERE clause and the delete branch, so the two always
            // target the same row.
            string keyName = rows[skipIndex]["name"].ToString().Trim();
            builder.Append("                        where [" + keyName + "]= @" + keyName);
            builder.Append("        \r\n                        end\r\n                        else\r\n                            begin "+ 
                " delete " + TableName + " where [" + keyName + "]= @" + keyName + "\r\n                            end  \r\n                      end\r\n                end");
            // The script goes to path/DAL/NameSpace/SqlCmd with the Pro-prefixed name, and sql is
            // passed as an extra argument to Common.Write.
            Common.Write(path + "/DAL/" + NameSpace + "/SqlCmd", "Pro" + TableName, "sql", builder.ToString());
        }
       #endregion

       #region 生成DAL
        /// <summary>
        /// Emits a DAL class with a lazily created static Instance and methods for stored-procedure
        /// insert, update and delete, batch writes in one transaction, delete by key, get by key
        /// and filtered paged listing. The key is the last column whose is_identity1 is 1, or the
        /// first column when none is.
        /// </summary>
        public void DAL(string path, string TableName, string NameSpace, string DefaultConn)
        {
            DataTable table = DBU.GetDBU.GetTableInfo(TableName, DefaultConn);
            StringBuilder builder = new StringBuilder();
            int keyIndex = -1;
            System.Data.DataRowCollection rows = table.Rows;
            for (int i = 0; i < rows.Count; i++)
            {
                if (((int)rows[i]["is_identity1"]) == 1)
                {
                    keyIndex = i;
                }
            }
            // Falls back to column 0 so the Delete and GetOne signatures always have a parameter,
            // even for a table without a flagged key.
            keyIndex = (keyIndex > -1) ? keyIndex : 0;

            string dalclassName = TableName + "DAL";
            builder.Append("using System;\r\nusing System.Collections.Generic;\r\nusing System.Linq;\r\nusing System.Text;\r\nusing System.Data;\r\nusing System.IO;\r\nusing System.Data.SqlClient;\r\nusing System.Web.Caching;\r\nusing DBUtility;");
            builder.Append("\n using " + (string.IsNullOrEmpty(NameSpace) ? "" : NameSpace + ".") + "Model;");
            builder.Append("\n namespace " + (string.IsNullOrEmpty(NameSpace) ? "" : NameSpace + ".") + "DAL \n {\n");

            builder.Append("    public class " + dalclassName + " \n {");

            builder.Append("           ///数据库连接字符串\n");
            // The generated class reads its connection string from
            // DBUtility.ConnectString.defaultConnect at construction, not from DefaultConn.
            // DefaultConn is used only here, to read the schema.
            builder.Append("           private string connnectString = DBUtility.ConnectString.defaultConnect.ToString();\n");


            // The emitted Instance property creates the object on first access and then returns
            // the same one.
            builder.Append("         \r\n        #region instance 构建静态实例\r\n        private static " + dalclassName + " instance;\r\n        public static " + dalclassName + " Instance\r\n        {\r\n            get {\r\n                if (instance == null)\r\n                    instance = new " + dalclassName + "();\r\n                return instance;\r\n            }\r\n        }\r\n        #endregion");
            builder.Append("\n\n          #region InsertUpdate 添加修改");//方法介绍
            builder.Append("\n           /// <param name=\"action\">插入/更新/删除</param>");//参数介绍
            builder.Append("\n           /// <param name=\"model\">Model 实体</param>");//参数介绍
            builder.Append("\n           /// <returns>返回 @@identity</returns>\n");//返回介绍
            builder.Append("        public int InsertUpdate(DbAction action," + TableName + "  model) \n {\n");
            builder.Append(" try{");
            // ItemList supplies the parmsDic array declaration, the mapping from action to
            // @Action, and one value assignment per column. The next line passes that array to
            // ExecuteNonQuery against the Pro procedure.
            builder.Append(ItemList(table, TableName));
            builder.Append("         return DBUtility.SqlHelper.ExecuteNonQuery(connnectString,CommandType.StoredProcedure,\"Pro" + TableName.Replace(Common.SplitStr(), "") + "\",parmsDic);\n");
            builder.Append("}\r\n            catch (Exception ex)\r\n            {\r\n                //  异常处理\r\n                 throw new DataException(\"" + TableName + "_InsertUpdate_Error\", ex);\r\n                return -1;\r\n            }");
            builder.Append("        }\n");
            builder.Append("\n          #endregion \n");
            StringBuilder builderBatchUpdate = new StringBuilder();

            builderBatchUpdate.Append("\n          #region ModelToDic model 转换为 Dic BatchUpdate批量添加 如果不是自增主键则全部为添加，没有修改 \n");
              builderBatchUpdate.Append("public Dictionary<string, object> ModelToDic(Model." + TableName + " model)\n{");
            builderBatchUpdate.Append(" try{");
            builderBatchUpdate.Append(ItemListDic(table, TableName, DefaultConn));
            builderBatchUpdate.Append("              return parmsDic;\n");
            builderBatchUpdate.Append("}\r\n            catch (Exception ex)\r\n            {\r\n                //  异常处理类 \r\n                 throw;\r\n                return null;\r\n            }");
            builderBatchUpdate.Append("\n}\n");

            builderBatchUpdate.Append("public int BatchUpdate(List<Model." + TableName + "> detailList){\n");
            // The emitted BatchUpdate wraps each model in a TransactionCommand for the same
            // procedure, with its parameters from ModelToDic. It hands the list to
            // ExecuteTransaction and maps true to 1 and false to -1.
            builderBatchUpdate.Append("try\r\n            {\r\n                List<TransactionCommand> liCmds = new List<TransactionCommand>();\r\n                Model."+TableName+" d = new  Model."+TableName+"();\r\n                for (int i = 0; i < detailList.Count; i++)\r\n                {\r\n                    d = detailList[i];                   \r\n                    TransactionCommand cmd = new TransactionCommand();\r\n                    cmd.CommandText = \"Pro"+TableName.Replace(Common.SplitStr(), "")+"\";\r\n                    cmd.CommandType = CommandType.StoredProcedure;\r\n                    cmd.parmsDic = this.ModelToDic(d);\r\n                    liCmds.Add(cmd);\r\n                }\r\n                return DBUtility.SqlHelper.ExecuteTransaction(connnectString,liCmds)?1:-1;\r\n            }\r\n            catch (Exception ex)\r\n            {  \r\n                //  异常处理\r\n                \r\n                 throw new DataException(\"" + TableName + "_BatchUpdate_Error\", ex);\r\n                return -1;\r\n            }");

            builderBatchUpdate.Append("\n}\n #endregion \n");
            builder.Append(builderBatchUpdate);
            builder.Append("\n          #region Delete 删除操作");
            builder.Append("\n           /// <param name=\"" + table.Rows[keyIndex]["name"].ToString() + "\">需要传递的参数[" + table.Rows[keyIndex]["description"].ToString() + "]</param>");
            builder.Append("\n           /// <returns>返回受影响的行数 Int 类型</returns>\n");
            builder.Append("             public int Delete(" + Expand.ToModel(table.Rows[keyIndex]["Type"].ToString()) + " " + table.Rows[keyIndex]["name"].ToString() + ")\n       {\n");

            // keyName comes from the same keyIndex row as the Delete and GetOne signatures, so
            // each parameter name matches the SQL placeholder it fills.
            string keyName = table.Rows[keyIndex]["name"].ToString();

            builder.Append(" try{");
            builder.Append("\n        string strdel = \"delete " + TableName + " where [" + keyName + "]=@" + keyName + "\";\n");
            // The key value travels as a SqlParameter rather than being spliced into the SQL. A
            // null key is sent as DBNull.Value.
            builder.Append("        SqlParameter[] parmsKey = { new SqlParameter(\"@" + keyName + "\", (object)" + keyName + " ?? DBNull.Value) };\n");
            builder.Append("             return DBUtility.SqlHelper.ExecuteNonQuery(connnectString, CommandType.Text, strdel, parmsKey);\n");
            builder.Append("}\r\n            catch (Exception ex)\r\n            {\r\n                  //  异常处理\r\n                 throw new DataException(\"" + TableName + "_Delete_Error\", ex);\r\n                return -1;\r\n            }");

            builder.Append("        }\n");
            builder.Append("\n          #endregion \n");

            builder.Append("\n          #region  GetOne 查询某一个的详情 返回Model");
            builder.Append("\n           /// <param name=\"" + table.Rows[keyIndex]["name"].ToString() + "\">需要传递的参数[" + table.Rows[keyIndex]["description"].ToString() + "]</param>");
            builder.Append("\n           /// <returns>返回 Model</returns>\n");
            builder.Append("             public " + TableName + " GetOne(" + Expand.ToModel(table.Rows[keyIndex]["Type"].ToString()) + " " + table.Rows[keyIndex]["name"].ToString() + ")\n       {");


            builder.Append(" try{");
            builder.Append("\n        string strsql = \"select * from " + TableName + " where [" + keyName + "]=@" + keyName + "\";\n");
            builder.Append("        SqlParameter[] parmsKey = { new SqlParameter(\"@" + keyName + "\", (object)" + keyName + " ?? DBNull.Value) };\n");
            // The emitted local is named table on purpose: the mapping code from ToModel reads
            // table.Rows, so renaming either one breaks the generated file.
            builder.Append("              DataTable table = DBUtility.SqlHelper.ExecuteDataset(connnectString, CommandType.Text, strsql, parmsKey).Tables[0];\n");
            builder.Append(ToModel(table, TableName));
            builder.Append("\n return model;\n");

            builder.Append("}\r\n            catch (Exception ex)\r\n            {\r\n                  //  异常处理\r\n                 throw new DataException(\"" + TableName + "_GetOne_Error\", ex);\r\n                return null;\r\n            }");

            builder.Append("        }\n");
            builder.Append("\n          #endregion \n");

            builder.Append("\n          #region GetList 分页 查询 列表");
            builder.Append("\n           ///<param name=\"searchExpression\">搜索表达式</param>");
            builder.Append("\n           ///<param name=\"splitpage\">分页的 Ref 参数  if PageIndex <1  则不分页</param>");
            builder.Append("\n           /// <returns>搜索到满足条件的结果</returns>\n");
            builder.Append("     public DataSet GetList(List<SQLExpression> searchExpression,ref SplitPage  splitpage)\n       {");
            builder.Append("\n        ");
            // With an empty expression list the emitted GetList selects every row. Otherwise the
            // WHERE text comes from SQLExpression.GetSQLStringForMSSQL. Paging is delegated to
            // ExecuteDatasetPage, which gets splitpage by ref.
            builder.Append(" try\r\n            {\r\n                string strSql = null;\r\n                if (searchExpression.Count < 1)\r\n                    strSql=\"SELECT * FROM " + TableName + "\";\r\n                   else\r\n                {\r\n                    strSql = \"SELECT * FROM " + TableName + " WHERE \"\r\n                    + SQLExpression.GetSQLStringForMSSQL(searchExpression);}\r\n                return DBUtility.SqlHelper.ExecuteDatasetPage(connnectString,strSql, ref splitpage);\r\n            }\r\n            catch (Exception ex)\r\n            {\r\n                  //  异常处理\r\n                 throw new DataException(\"" + TableName + "_GetList_Error\", ex);\r\n                return null;\r\n            }");

            builder.Append("        }\n");
            builder.Append("\n          #endregion \n");
            builder.Append("     }\n}");

            // The DAL file goes to path/DAL/NameSpace, next to the SqlCmd folder that holds the
            // procedure script.
            Common.Write(path + "/DAL/" + NameSpace, TableName, builder.ToString());
        }

       #endregion

       #region 生成BLL
        /// <summary>
        /// Emits a BLL class that wraps the DAL. InsertUpdate and BatchUpdate first check each
        /// related row from GetPKWaiJian through that table's DAL GetOne, then delegate, log
        /// exceptions and return -1. Delete and getOne pass straight through. Two GetList overloads
        /// turn typed filter arguments into SQLExpression lists. Key selection matches the DAL
        /// generator, so the signatures agree.
        /// </summary>
        public void BLL(string path, string TableName, string NameSpace, string DefaultConn)
        {

            StringBuilder builder = new StringBuilder();
           
            DataTable table = DBU.GetDBU.GetTableInfo(TableName, DefaultConn);
            int keyIndex = -1;
            System.Data.DataRowCollection rows = table.Rows;
            for (int i = 0; i < rows.Count; i++)
            {
                if (((int)rows[i]["is_identity1"]) == 1)
                {
                    keyIndex = i;
                }
            }
            keyIndex = (keyIndex > -1) ? keyIndex : 0;

            string BLLClassName = TableName + "BLL";
            builder.Append("using System;\r\nusing System.Collections.Generic;\r\nusing System.Linq;\r\nusing System.Text;\r\nusing System.Data;\r\nusing System.IO;\r\nusing log4net;///日志处理\r\nusing System.Data.SqlClient;\r\nusing DBUtility;\r\n");
            builder.Append("\n using " + (string.IsNullOrEmpty(NameSpace) ? "" : NameSpace + ".") + "Model;");
            builder.Append("\n using " + (string.IsNullOrEmpty(NameSpace) ? "" : NameSpace + ".") + "DAL;");
            builder.Append("\n namespace " + (string.IsNullOrEmpty(NameSpace) ? "" : NameSpace + ".") + "BLL \n {\n");

            builder.Append("    public class " + BLLClassName + " \n {");

            // Each BLL instance holds its own DAL instance rather than the DAL's static Instance.
            builder.Append(" DAL." + TableName + "DAL dal = new DAL." + TableName + "DAL();\n");


            builder.Append(" protected static readonly ILog logger = LogManager.GetLogger(\"" + TableName + "_BLL_Log\");\n");
            builder.Append("          \r\n        #region instance 构建静态实例\r\n        private static " + BLLClassName + " instance;\r\n        public static " + BLLClassName + " Instance\r\n        {\r\n            get {\r\n                if (instance == null)\r\n                    instance = new " + BLLClassName + "();\r\n                return instance;\r\n            }\r\n        }\r\n        #endregion\r\n        \r\n        ");

            #region 添加
            StringBuilder builderInsertUpdate = new StringBuilder();

            List<string> listdaldefine = new List<string>();
            List<string> liststrIfModelIsnullerror = new List<string>();
            // Each row from GetPKWaiJian is read for name, the related table, and ChildCol, the
            // column of this table whose value must exist there through that table's GetOne.
            DataTable pkdv = DBU.GetDBU.GetPKWaiJian( TableName, DefaultConn);

builderInsertUpdate.Append("public int InsertUpdate(Model." + TableName + " model,DbAction action){\n");
            builderInsertUpdate.Append("\r\n            try\r\n            { ");
            // listdaldefine makes sure each related table's DAL variable is declared only once,
            // even when several columns point to the same table.
            foreach (System.Data.DataRow dw in pkdv.Rows)
            {
                string TableName2 = dw["name"].ToString();
                string strdaldefine = null;

                if (!listdaldefine.Contains(TableName2))
                {
                    listdaldefine.Add(TableName2);
                    strdaldefine = (string.IsNullOrEmpty(NameSpace) ? "" : NameSpace + ".") + "DAL." + TableName2 + "DAL " + TableName2 + " = new " + (string.IsNullOrEmpty(NameSpace) ? "" : NameSpace + ".") + "DAL." + TableName2 + "DAL();\n";
                    builderInsertUpdate.Append(strdaldefine);
                }
                // The error code in the comment, -Count-2 before the add, equals the returned
                // code, -Count-1 after the add. The first check therefore returns -2, the second
                // -3, and so on, which leaves -1 for the exception path.
                string strIfModelIsnullerror = "/// " + (-liststrIfModelIsnullerror.Count - 2) + "   列 " + (dw["ChildCol"].ToString() + " 关联的" + TableName2 + "不存在");
                builderInsertUpdate.Append(strIfModelIsnullerror);
                liststrIfModelIsnullerror.Add(strIfModelIsnullerror);

                strdaldefine = "\nif(" + TableName2 + ".GetOne(model." + dw["ChildCol"].ToString() + ")==null)\n";
                builderInsertUpdate.Append(strdaldefine + "\n return " + (-liststrIfModelIsnullerror.Count - 1) + ";\n");
            }
            // The emitted InsertUpdate calls dal.InsertUpdate only after every related-row check
            // has passed, and its catch logs through logger and returns -1.
            builderInsertUpdate.Append(" \r\n                int flag = dal.InsertUpdate(action, model);\r\n                \r\n                return flag;\r\n            }\r\n            catch (Exception ex)\r\n            {              \r\n                logger.Error(\"" + TableName + "InsertUpdate\",ex);//写入日志\r\n                return -1;\r\n            }");
            builderInsertUpdate.Append("\n}");
           
            builder.Append("\n          #region InsertUpdate 添加修改");
            builder.Append("\n           /// <param name=\"action\">插入/更新</param>");
            builder.Append("\n           /// <param name=\"model\">Model 实体</param>");
            builder.Append("\n           /// <returns>大于等于 0 成功;否则失败</returns>\n");


            // The collected check descriptions are emitted as doc lines above the method, so
            // callers can look up what each negative code means.
            foreach (string comment in liststrIfModelIsnullerror)
            {
                builder.Append(comment + "\n");
            }
            builderInsertUpdate.Append("\n#endregion\n");
          builder.Append( builderInsertUpdate);

          // The lists are cleared so BatchUpdate declares its DAL variables again and its codes
          // start again at -2.
          builderInsertUpdate.Clear();
            listdaldefine.Clear();
            liststrIfModelIsnullerror.Clear();

            builderInsertUpdate.Append("public int BatchUpdate(List<Model." + TableName.Replace(Common.SplitStr(), "") + "> list){\n");
            builderInsertUpdate.Append("\r\n            try\r\n            { ");
            // In the emitted BatchUpdate the checks run inside a loop over the list. The first
            // model that fails returns its code before dal.BatchUpdate is called, so nothing in
            // the batch is written.
            builderInsertUpdate.Append("foreach(Model." + TableName.Replace(Common.SplitStr(), "") + " model in list){");
            foreach (System.Data.DataRow dw in pkdv.Rows)
            {
                string TableName2 = dw["name"].ToString();
                string strdaldefine = null;

                if (!listdaldefine.Contains(TableName2))
                {
                    listdaldefine.Add(TableName2);
                    strdaldefine = (string.IsNullOrEmpty(NameSpace) ? "" : NameSpace + ".") + "DAL." + TableName2 + "DAL " + TableName2 + " = new " + (string.IsNullOrEmpty(NameSpace) ? "" : NameSpace + ".") + "DAL." + TableName2 + "DAL();\n";
                    builderInsertUpdate.Append(strdaldefine);
                }
                string strIfModelIsnullerror = "/// " + (-liststrIfModelIsnullerror.Count - 2) + "   列 " + (dw["ChildCol"].ToString() + " 关联的" + TableName2 + "不存在");
                builderInsertUpdate.Append(strIfModelIsnullerror);
                liststrIfModelIsnullerror.Add(strIfModelIsnullerror);

                strdaldefine = "\nif(" + TableName2 + ".GetOne(model." + dw["ChildCol"].ToString() + ")==null)\n";
                builderInsertUpdate.Append(strdaldefine + "\n return " + (-liststrIfModelIsnullerror.Count - 1) + ";\n");
            }
            builderInsertUpdate.Append(" }\r\n                int flag = dal.BatchUpdate(list);\r\n                \r\n                return flag;\r\n            }\r\n            catch (Exception ex)\r\n            {              \r\n                logger.Error(\"" + TableName + "BatchUpdate\",ex);//写入日志\r\n                return -1;\r\n            }");
            builderInsertUpdate.Append("\n}");
           
            builder.Append("\n          #region BatchUpdate 批量添加修改");
            builder.Append("\n           /// <param name=\"model\">Model 实体</param>");
            builder.Append("\n           /// <returns>大于等于 0 成功;否则失败</returns>\n");


            foreach (string comment in liststrIfModelIsnullerror)
            {
                builder.Append(comment + "\n");
            }
            builderInsertUpdate.Append("\n#endregion");
          builder.Append( builderInsertUpdate);

            #endregion

            #region 删除
            // The emitted Delete forwards the key to dal.Delete, logs any exception and returns -1
            // in that case.
            StringBuilder builderDelete = new StringBuilder();

                   builderDelete.Append("\n\n          #region Delete 删除操作");
                    builderDelete.Append("\n           /// <param name=\"" + table.Rows[keyIndex]["name"].ToString() + "\">要删除的实例的" + table.Rows[keyIndex]["name"].ToString() + "</param>");
                    builderDelete.Append("\n           /// <returns>大于等于 0 成功;否则失败</returns>");
                    builderDelete.Append("\n           public int Delete(" + Expand.ToModel(table.Rows[keyIndex]["Type"].ToString()) + " " + table.Rows[keyIndex]["name"].ToString() + "){\n");
                    builderDelete.Append("\r\n            try\r\n            { ");
                    builderDelete.Append("\n          return dal.Delete(" + table.Rows[keyIndex]["name"].ToString() + ");}\n");
                    builderDelete.Append("\r\n            catch (Exception ex)\r\n            {           \r\n                 logger.Error(\"" + TableName + "Delete\",ex);//写入日志\r\n                return -1;\r\n            }");
                    builderDelete.Append("}\n");
                    builderDelete.Append("#endregion \n");
            #endregion

            builder.Append(builderDelete);


            #region GetOne 查一个 
            StringBuilder builderGetOne = new StringBuilder();
           
                   builderGetOne.Append("\n          #region GetOne 获取其中的一个");
                    builderGetOne.Append("\n           /// <param name=\"" + table.Rows[keyIndex]["name"].ToString() + "\">要获取的实例的" + table.Rows[keyIndex]["name"].ToString() + "</param>");
                    builderGetOne.Append("\n           /// <returns>返回 Model ，或者是 null</returns>");
                    // The BLL method is named getOne, in lower case, and returns whatever
                    // dal.GetOne returns. That is null when no row matches, or when the catch
                    // block handles an exception.
                    builderGetOne.Append("\n           public Model." + TableName + " getOne(" + Expand.ToModel(table.Rows[keyIndex]["Type"].ToString()) + " " + table.Rows[keyIndex]["name"].ToString() + "){\n");
                    builderGetOne.Append(" try\r\n            { ");
                    builderGetOne.Append("\n          return dal.GetOne(" + table.Rows[keyIndex]["name"].ToString() + ");}\n");
                    builderGetOne.Append("\r\n            catch (Exception ex)\r\n            {           \r\n                //错误异常抛出   \r\n                logger.Error(\"" + TableName + "GetOne\",ex);//写入日志\r\n                return null;\r\n            }");
                    builderGetOne.Append("\n}\n");
                    builderGetOne.Append("#endregion \n");
            #endregion

            builder.Append(builderGetOne);



            #region GetList

            // Builds two GetList overloads. The first takes typed filter arguments plus PageIndex
            // and PageSize, and forwards them. The second takes SplitPage by ref and does the
            // filtering.
            StringBuilder strWhere = new StringBuilder();
            string str = "";
            string strMain = "";

            strWhere.Append("\n           /// <returns>返回 datatable ，或者是 null</returns>");
            string list = "";
            string expressions = "";
            string paramDoc = "";
            // The loop starts at 1, so column 0 never becomes a filter parameter on either
            // overload.
            for (int i = 1; i < table.Rows.Count; i++)
            {
                paramDoc = "\n          ///<param name=\"" + table.Rows[i]["name"].ToString() + "\">[类型:" + table.Rows[i]["type"].ToString() + "] [备注：" + table.Rows[i]["description"].ToString() + "]</param>";
                // Each parameter text from Expand.ToSearch is followed by a comma, so the fixed
                // PageIndex and PageSize parameters can follow the last one.
                str = str + "\n                 " + Expand.ToSearch(table.Rows[i]["Type"].ToString() + "," + table.Rows[i]["name"].ToString());
                str = str + ",";
                // list gathers the argument text from Expand.ToSearchCanShu, each part with a
                // leading comma, so it can go straight after ref splitpage in the forwarding call.
                list = list + "," + Expand.ToSearchCanShu(table.Rows[i]["Type"].ToString() + "," + table.Rows[i]["name"].ToString());
                expressions = expressions + ToSQLExpression(table.Rows[i]["Type"].ToString(), table.Rows[i]["name"].ToString()) + "\n";
                strMain += paramDoc;
            }
            strWhere.Append("\n            public DataTable  GetList(" + str + " int PageIndex  =1,int PageSize = 100\n              ){\n");
            strWhere.Append("      try    {   List<SQLExpression> list = new List<SQLExpression>();\n");
            // The first overload builds a SplitPage from PageIndex and PageSize, which default to
            // 1 and 100. It then calls the second overload, and its catch logs and returns null.
            strWhere.Append("\r\n            SplitPage splitpage = new SplitPage()\r\n            {\r\n                PageIndex = PageIndex,\r\n                PageSize = PageSize\r\n            };\r\n            return GetList(ref splitpage" + list + ");\r\n}\r\n            catch (Exception ex)\r\n            {\r\n                logger.Error(\"" + TableName + "GetList\",ex);//写入日志\r\n                return null;\r\n            }\r\n\r\n");


            strWhere.Append("\n}\n");
            strWhere.Append("#endregion \n");

            builder.Append("\n\n          #region Getlist 获取列表");
            builder.Append(strMain);
            builder.Append(strWhere);
            strWhere.Clear();
           
            str = "";
            strMain = "";
            strWhere.Append("\n           /// <returns>返回 datatable ，或者是 null</returns>");
     
            expressions = "";
            paramDoc = "";
            for (int i = 1; i < table.Rows.Count; i++)
            {
                // Here the comma comes before each parameter, because they follow ref SplitPage
                // splitpage in the signature.
                str = str + ",";
                paramDoc = "\n          ///<param name=\"" + table.Rows[i]["name"].ToString() + "\">[类型:" + table.Rows[i]["type"].ToString() + "] [备注：" + table.Rows[i]["description"].ToString() + "]</param>";
                str = str + "\n                 " + Expand.ToSearch(table.Rows[i]["Type"].ToString() + "," + table.Rows[i]["name"].ToString());
          
                // Each column adds one filter block from ToSQLExpression, and each block appends
                // to the emitted local named list.
                expressions = expressions + ToSQLExpression(table.Rows[i]["Type"].ToString(), table.Rows[i]["name"].ToString()) + "\n";
                strMain += paramDoc;
            }
            strWhere.Append("\n            public DataTable  GetList(ref SplitPage splitpage " + str + "\n              ){\n");
            strWhere.Append("      try    {   List<SQLExpression> list = new List<SQLExpression>();\n");
            strWhere.Append(expressions);
            // The second overload returns the first table of dal.GetList. Its catch returns null
            // without writing to logger.
            strWhere.Append("\r\n            return dal.GetList(list, ref splitpage).Tables[0];\r\n}\r\n            catch (Exception ex)\r\n            {\r\n                //ErrorLog.Insert(\"BLL\", ex);\r\n                return null;\r\n            }\r\n\r\n");

            strWhere.Append("\n}\n");
            strWhere.Append("#endregion \n");
            builder.Append("\n\n          #region Getlist 获取列表");
            builder.Append(strMain);
            builder.Append(strWhere);

            #endregion




            builder.Append("\n}\n}");
            // The BLL file goes to path/BLL/NameSpace.
            Common.Write(path + "/BLL/" + NameSpace, TableName, builder.ToString());
        }

       #endregion
        private string ItemList(DataTable table, string TableName)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("          SqlParameter[] parmsDic = { \n ");
            builder.Append("             new SqlParameter(\"@Action\",SqlDbType.Int , 10),\n");
            for (int i = 0; i < table.Rows.Count; i++)
            {
                builder.Append("\n          //" + table.Rows[i]["description"].ToString() + " \n");
                // A max_length of 2^31-1 becomes size 4000. Any other max_length text is copied
                // through as the size.
                builder.Append("          new SqlParameter(\"@" + table.Rows[i]["name"].ToString() + "\",SqlDbType." + Expand.ToDBAType(table.Rows[i]["Type"].ToString()) + ", " + ((table.Rows[i]["max_length"].ToString().Trim() == "2^31-1") ? "4000" : table.Rows[i]["max_length"].ToString()) + ")");
                if (i != (table.Rows.Count - 1))
                {
                    builder.Append(",");
                }
            }
            builder.Append("};");
            // The emitted switch maps DbAction.Add to 1, Delete to -1 and Update to 0, matching
            // the @Action values the procedure script branches on.
            builder.Append("\r\n                switch (action)\r\n                {\r\n                    case DbAction.Add:\r\n                        parmsDic[0].Value = 1;\r\n                        break;\r\n                    case DbAction.Delete:\r\n                        parmsDic[0].Value = -1;\r\n                        break;\r\n                    case DbAction.Update:\r\n                        parmsDic[0].Value = 0;\r\n                        break;\r\n                }");
            for (int i = 0; i < table.Rows.Count; i++)
            {
                builder.Append("           parmsDic[" + (i + 1) + "].Value=model." + table.Rows[i]["name"].ToString() + ";\n");
            }
            return builder.ToString();
        }
        private string ItemListDic(DataTable table, string TableName, string DefaultConn)
        {

            int identityIndex = -1;
            System.Data.DataRowCollection rows = table.Rows;
            for (int i = 0; i < rows.Count; i++)
            {
                if (((int)rows[i]["is_identity1"]) == 1)
                {
                    if (DBU.GetDBU.IsIdentityAdd(DefaultConn, TableName, rows[i]["name"].ToString()))
                    {
                        identityIndex = i;
                    }
                }
            }
            StringBuilder builder = new StringBuilder();
            builder.Append("          Dictionary<string, object> parmsDic = new Dictionary<string, object>();\n ");
            // With an auto-increment key, the emitted code picks update (0) when the model's key
            // is greater than 0 and insert (1) otherwise: key 5 updates, key 0 inserts. Without
            // such a key, @Action is always 1, so a batch only inserts.
            if (identityIndex > -1)
            {
                builder.Append("              parmsDic.Add(\"@Action\", model." + table.Rows[identityIndex]["name"] + ">0?0:1);\n");
            }
            else
            {
                builder.Append("              parmsDic.Add(\"@Action\",1);\n");
            }
            // Every column is added, the key included, under @ plus its name, so the dictionary
            // covers all the procedure's parameters.
            for (int i = 0; i < table.Rows.Count; i++)
            {
                builder.Append("\n            //" + table.Rows[i]["description"].ToString() + " \n");
                builder.Append("              parmsDic.Add(\"@" + table.Rows[i]["name"].ToString() + "\",model." + table.Rows[i]["name"].ToString() + ");\n");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Emits code that maps the first row of the GetOne result into a Model, and returns null
        /// when the result has no rows.
        /// </summary>
        private string ToModel(DataTable table, string TableName)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("\r\n            if (table.Rows.Count == 0)\r\n            {\r\n                return null;\r\n            }\r\n            ");
            builder.Append("Model." + TableName.Replace(Common.SplitStr(), "") + " model = new  Model."+TableName.Replace(Common.SplitStr(), "")+"();\n");
            string str = "";
            builder.Append("DataRow row = table.Rows[0];\n");
            // The loop variable row here is a metadata row. The emitted row refers to the
            // generated local set to table.Rows[0].
            foreach (DataRow row in table.Rows)
            {
                builder.Append("\n//" + row["description"].ToString() + ";\n");
                // Values whose text is empty are skipped, so database nulls, whose ToString text
                // is empty, leave the property at its default.
                builder.Append("if (!string.IsNullOrEmpty(row[\"" + row["name"].ToString() + "\"].ToString()))\n");
                // uniqueidentifier columns are converted through Guid.Parse around the Convert
                // call named by Expand.ToConvert. Other types use that Convert method directly.
                if (row["Type"].ToString() == "uniqueidentifier")
                {
                    str = "model." + row["name"].ToString() + "=Guid.Parse(Convert." + Expand.ToConvert(row["Type"].ToString()) + "(row[\"" + row["name"].ToString() + "\"].ToString()));\n";
                }
                else
                {

                    str = "model." + row["name"].ToString() + "=Convert." + Expand.ToConvert(row["Type"].ToString()) + "(row[\"" + row["name"].ToString() + "\"].ToString());\n";
                }

                builder.Append(str);
            }
            return builder.ToString();
        }
        /// <summary>
        /// 转换为BLL  搜索表达式
        /// </summary>
        private string ToSQLExpression(string type, string name)
        {
            // Emits one filter block that adds a SQLExpression to list only when its argument
            // carries a value. Each type has its own sentinel for no filter, so the
            // filter-argument defaults must use those sentinels.
            string str = "";
            switch (type.Trim().ToLower())
            {
                case "int":
                case "decimal":
                case "float":
                    // Numeric filters treat -1 as no filter and otherwise match with Equal, so -1
                    // itself can never be searched for.
                    str = "// int/decimal/float 类型 字段名称 " + name + "\r\n                    if (" + name + "!=-1)\r\n                    {\r\n                        list.Add(new SQLExpression(\"" + name + "\", DBDataType.Number, SQLOperator.Equal, " + name + "));\r\n                    }";
                    break;

                case "bool":
                case "bit":
                    // bool and bit filters skip null and send true as 1 and false as 0 with a
                    // number comparison.
                    str = "                // bool 类型 字段名称 " + name + "\r\n                    if ( " + name + "!=null)\r\n                    {\r\n                        list.Add(new SQLExpression(\"" + name + "\", DBDataType.Number, SQLOperator.Equal, (bool)" + name + "?1:0));\r\n                    }";
                    break;

                case "date":
                case "datetime":
                    // Date filters use two arguments, the name plus Min and the name plus Max,
                    // each optional, giving an inclusive range. The parameter list must declare
                    // both names for the generated code to compile.
                    str = " // DateTime 类型 字段名称 +" + name + "  \r\n                    if (" + name + "Min!=null)\r\n                    {\r\n                        list.Add(new SQLExpression(\"" + name + "\", DBDataType.DateTime, SQLOperator.GEqual, " + name + "Min));\r\n                    }\r\n                         if (" + name + "Max!=null)\r\n                    {\r\n                        list.Add(new SQLExpression(\"" + name + "\", DBDataType.DateTime, SQLOperator.LEqual, " + name + "Max));\r\n                    }";
                    break;

                case "uniqueidentifier":
                    // Guid filters take a string, skip it when null or empty, and otherwise match
                    // with Equal.
                    str = " // Guid 类型 字段名称 +" + name + "  \r\n                    if (!string.IsNullOrEmpty(" + name + "))\r\n                    {\r\n                        list.Add(new SQLExpression(\"" + name + "\", DBDataType.String, SQLOperator.Equal, " + name + "));\r\n                    }";
                    break;

                case "varchar":
                case "char":
                case "nvarchar":
                case "nchar":
                    // Character columns match with Like rather than Equal.
                    str = " // String 类型 字段名称 +" + name + "  \r\n                    if (!string.IsNullOrEmpty(" + name + "))\r\n                    {\r\n                        list.Add(new SQLExpression(\"" + name + "\", DBDataType.String, SQLOperator.Like, " + name + "));\r\n                    }";
                    break;

                default:
                    // Any other type, such as text, falls back to the same Like string filter.
                    str = " // String 类型 字段名称 +" + name + "  \r\n                    if (!string.IsNullOrEmpty(" + name + "))\r\n                    {\r\n                        list.Add(new SQLExpression(\"" + name + "\", DBDataType.String, SQLOperator.Like, " + name + "));\r\n                    }";
                    break;
            }
            return str;
        }


    }
}
