/*
 * Generates code once per test class by starting an in-process TDS server built from sample.json
 * and running Main twice into two temporary folders. The first run uses namespace Demo for Dept
 * and Users; the second uses an empty namespace with --partial for Users and "Order  Line". Each
 * test then reads the generated files and checks them with Contains or regular expressions, and
 * both folders are deleted when the fixture is disposed.
 */
using System;
using System.IO;
using Xunit;

namespace ZensaLix.SanCeng.Tests
{
    /// <summary>
    /// 在测试进程中启动 SQL Server 替身，按 README 的参数运行 Main
    /// </summary>
    public class GeneratedFixture : IDisposable
    {
        public readonly string Conn;
        /// <summary>
        /// A fresh GUID in each folder name keeps separate test runs from writing into the same
        /// place.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "sanceng-" + Guid.NewGuid().ToString("N"));
        public readonly string EmptyNamespaceDir = Path.Combine(Path.GetTempPath(), "sanceng-" + Guid.NewGuid().ToString("N"));

        public GeneratedFixture()
        {
            // Start(0) returns the port the server listens on, which is then put into the
            // connection string.
            int port = new SqlServerStandIn.TdsServer(Path.Combine(AppContext.BaseDirectory, "sample.json")).Start(0);
            Conn = "Data Source=127.0.0.1," + port + ";Initial Catalog=Demo;User ID=sa;Password=sa";
            // Asserting in the constructor means a non-zero exit fails the fixture and with it
            // every test in the class.
            Assert.Equal(0, Program.Main(new[] { Conn, Dir, "Demo", "Dept", "Users" }));
            // The table name with two spaces checks how separators are handled in file and
            // procedure names.
            Assert.Equal(0, Program.Main(new[] { Conn, EmptyNamespaceDir, "", "Users", "Order  Line", "--partial" }));
        }

        public string Read(params string[] path)
        {
            // Paths are relative to the first run's folder only; tests on the empty-namespace run
            // build their paths themselves.
            return File.ReadAllText(Path.Combine(Dir, Path.Combine(path)));
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
            Directory.Delete(EmptyNamespaceDir, true);
        }
    }

    public class GeneratorTests : IClassFixture<GeneratedFixture>
    {
        private readonly GeneratedFixture generated;

        public GeneratorTests(GeneratedFixture generated)
        {
            this.generated = generated;
        }

        [Fact]
        public void ModelLabelsKeysAndNullableValueColumns()
        {
            string users = generated.Read("Model", "Demo", "Users.cs");
            // The regex ties the summary label to the property right after it; the trailing space
            // keeps Id from matching a longer name.
            Assert.Matches(@"/// 递增主键\s*/// </summary>\s*public\s+int\s+Id ", users);
            Assert.Matches(@"DateTime\?\s+Birthday", users);
            Assert.Matches(@"Guid\?\s+DeptId", users);
            Assert.Matches(@"public\s+decimal\s+Balance", users);
            // A nullable string column keeps plain string and gets a note, while nullable value
            // types such as DateTime and Guid get "?".
            Assert.Matches(@"\[字段可以为空\]\s*/// </summary>\s*public\s+string\s+Bio", users);
            Assert.Matches(@"/// 用户名\s*/// </summary>\s*public\s+string\s+UserName", users);
            Assert.Contains("public class Users", users);

            string dept = generated.Read("Model", "Demo", "Dept.cs");
            Assert.Matches(@"/// 部门编号主键\s*/// </summary>\s*public\s+Guid\s+Id ", dept);
            // Dept's key is a Guid rather than an identity column, so the identity marker must not
            // appear anywhere.
            Assert.DoesNotContain("递增", dept);
        }

        [Fact]
        public void SqlCmdLeavesIdentityOutOfInsert()
        {
            string users = generated.Read("DAL", "Demo", "SqlCmd", "ProUsers.sql");
            // Users.Id is an identity column, so it is left out of the INSERT columns and values.
            Assert.Contains("INSERT INTO Users([UserName],[Bio],[Birthday],[Balance],[Active],[DeptId])", users);
            Assert.Contains("(@UserName,@Bio,@Birthday,@Balance,@Active,@DeptId)", users);
            Assert.Contains("where [Id]= @Id", users);
            Assert.Contains("delete Users where [Id]= @Id", users);
            Assert.Matches(@"@Bio\s+nvarchar\(Max\)", users);

            string dept = generated.Read("DAL", "Demo", "SqlCmd", "ProDept.sql");
            // Dept's Guid key is not an identity, so it stays in the INSERT, after Name.
            Assert.Contains("INSERT INTO Dept([Name],[Id])", dept);
            Assert.Matches(@"\[Name\]= @Name\s+where \[Id\]= @Id", dept);
            Assert.Contains("delete Dept where [Id]= @Id", dept);
            // The Guid key is passed to the procedure as varchar(36).
            Assert.Matches(@"@Id\s+varchar\(36\)", dept);

            // 递增列在最后、float 列
            string line = File.ReadAllText(Path.Combine(generated.EmptyNamespaceDir, "DAL", "SqlCmd", "ProOrder  Line.sql"));
            // In "Order  Line" the identity column comes last, yet Qty is still the only inserted
            // and updated column.
            Assert.Contains("([Qty]) ", line);
            Assert.Contains("(@Qty)", line);
            Assert.Matches(@"\[Qty\]= @Qty\s+where", line);
            // A float column is declared with width 53 in the procedure parameters.
            Assert.Matches(@"@Qty\s+float\(53\) ", line);
        }

        [Fact]
        public void DALTakesKeyByItsType()
        {
            string users = generated.Read("DAL", "Demo", "Users.cs");
            Assert.Matches(@"public int Delete\(\s*int Id\)", users);
            Assert.Matches(@"public Users GetOne\(\s*int Id\)", users);
            // The .sql file uses nvarchar(Max) for Bio, but the DAL parameter uses size 4000.
            Assert.Contains("new SqlParameter(\"@Bio\",SqlDbType.NVarChar , 4000)", users);

            string dept = generated.Read("DAL", "Demo", "Dept.cs");
            // A Guid key read back from the database is converted with Guid.Parse.
            Assert.Contains("model.Id=Guid.Parse(", dept);

            // 存储过程名去掉表名中的分隔符
            string line = File.ReadAllText(Path.Combine(generated.EmptyNamespaceDir, "DAL", "Order  Line.cs"));
            // The DAL file name keeps the spaces, but the procedure name drops them.
            Assert.Contains("\"ProOrderLine\",parmsDic", line);
            Assert.Contains("cmd.CommandText = \"ProOrderLine\";", line);
        }

        [Fact]
        public void BLLChecksForeignKeys()
        {
            // Users.DeptId refers to Dept, so the Users BLL looks the Dept up before writing; Dept
            // has no such reference.
            Assert.Contains("if(Dept.GetOne(model.DeptId)==null)", generated.Read("BLL", "Demo", "Users.cs"));
            Assert.DoesNotContain(".GetOne(model.", generated.Read("BLL", "Demo", "Dept.cs"));
        }

        [Fact]
        public void EmptyNamespacePartialAndUsage()
        {
            string dir = generated.EmptyNamespaceDir;
            string model = File.ReadAllText(Path.Combine(dir, "Model", "Users.cs"));
            // An empty namespace leaves a double space before "Model".
            Assert.Contains("namespace  Model", model);
            Assert.Contains("public partial class Users", model);
            Assert.True(File.Exists(Path.Combine(dir, "DAL", "SqlCmd", "ProUsers.sql")));
            Assert.True(File.Exists(Path.Combine(dir, "DAL", "Users.cs")));
            // The BLL refers to DeptDAL even though Dept was not generated in this second run.
            Assert.Contains("DAL.DeptDAL Dept = new DAL.DeptDAL();", File.ReadAllText(Path.Combine(dir, "BLL", "Users.cs")));

            // Console.Out is swapped to capture the usage text and restored in finally so later
            // output reaches the real console.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // Only three arguments means no table, so Main prints usage and returns 1.
                Assert.Equal(1, Program.Main(new[] { generated.Conn, dir, "Demo" }));
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.StartsWith("Usage: SanCeng <connection string> <output folder> <namespace> <table>", output.ToString());
            // An unknown table also returns 1; that message goes to Console.Error, which is not
            // captured here.
            Assert.Equal(1, Program.Main(new[] { generated.Conn, dir, "", "Missing" }));
        }
    }
}
