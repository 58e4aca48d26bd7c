/*
 * Static helpers that write a string to a UTF-8 file, replacing any existing file and creating the
 * folder if needed; the three writers differ only in how the file name is formed.
 */
using System.Text;
using System.IO;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace ZensaLix
{
    public class Common
    {
        public static string SplitStr()
        {
            return "  ";
        }

        /// <summary>
        /// Appends ".cs", so Write("out","A","x") writes x to out/A.cs.
        /// </summary>
        public static void Write(string Path, string filename, string data)
        {
            if (File.Exists(Path + "/" + filename + ".cs")) { File.Delete(Path + "/" + filename + ".cs"); }
            Directory.CreateDirectory(Path);
            // The handle is closed at once so the StreamWriter can open the same path.
            FileStream aFile = File.Create(Path + "/" + filename + ".cs");
            aFile.Close();
            // Encoding.UTF8 makes the writer emit a byte order mark at the start of the file.
            StreamWriter sw = new StreamWriter(Path + "/" + filename + ".cs", false, System.Text.Encoding.UTF8);
            sw.Write(data);
            sw.Close();

        }
        /// <summary>
        /// The name is used as given, so it must carry its own extension.
        /// </summary>
        public static void WriteType(string Path, string filename, string data)
        {

            if (File.Exists(Path + "/" + filename )) { File.Delete(Path + "/" + filename); }
            Directory.CreateDirectory(Path);
            FileStream aFile = File.Create(Path + "/" + filename );
            aFile.Close();
            StreamWriter sw = new StreamWriter(Path + "/" + filename , false, System.Text.Encoding.UTF8);
            sw.Write(data);
            sw.Close();
        }
        /// <summary>
        /// The type is joined after a dot, so ("out","A","txt") gives out/A.txt.
        /// </summary>
        public static void Write(string Path, string filename, string type, string data)
        {
            if (File.Exists(Path + "/" + filename + "." + type)) { File.Delete(Path + "/" + filename + "." + type); }
            Directory.CreateDirectory(Path);
            FileStream aFile = File.Create(Path + "/" + filename + "." + type);
            aFile.Close();
            StreamWriter sw = new StreamWriter(Path + "/" + filename + "." + type, false, System.Text.Encoding.UTF8);
            sw.Write(data);
            sw.Close();

        }


    }
}
