/*
 * Command-line generator that checks each named table exists in the database and then writes its
 * Model, SqlCmd, DAL and BLL output into the output folder. Arguments are positional: connection
 * string, output folder, namespace, then one or more table names, with "--partial" allowed among
 * them.
 */
using System;
using DBUtility;

namespace ZensaLix.SanCeng
{
    /// <summary>
    /// 控制台入口：为每个表生成 Model、存储过程、DAL、BLL
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// SanCeng 连接字符串 输出目录 命名空间 表 [表 ...] [--partial]
        /// </summary>
        public static int Main(string[] args)
        {
            // With fewer than four arguments no table is named, so the usage line is printed and
            // exit code 1 is returned.
            if (args.Length < 4)
            {
                Console.WriteLine("Usage: SanCeng <connection string> <output folder> <namespace> <table> [<table> ...] [--partial]");
                return 1;
            }
            // The flag is read once up front and only changes Model generation.
            bool isPartial = Array.IndexOf(args, "--partial") >= 0;
            SanCeng sanCeng = new SanCeng();
            // Table names start at index 3, after connection, folder and namespace.
            for (int i = 3; i < args.Length; i++)
            {
                if (args[i] == "--partial")
                {
                    continue;
                }
                // The run stops at the first unknown table with exit code 1, so tables listed
                // before it have already been written.
                if (DBU.GetDBU.GetTableInfo(args[i], args[0]).Rows.Count == 0)
                {
                    Console.Error.WriteLine(args[i] + ": table not found");
                    return 1;
                }
                sanCeng.Model(args[1], args[i], args[2], args[0], isPartial);
                sanCeng.SqlCmd(args[1], args[i], args[2], args[0]);
                sanCeng.DAL(args[1], args[i], args[2], args[0]);
                sanCeng.BLL(args[1], args[i], args[2], args[0]);
                Console.WriteLine(args[i] + ": wrote Model, SqlCmd, DAL and BLL to " + args[1]);
            }
            return 0;
        }
    }
}
