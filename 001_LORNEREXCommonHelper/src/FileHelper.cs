/*
 * Appends a line of UTF-8 text to a file, or reads a whole file as UTF-8 text. Errors are not
 * caught; append mode creates a missing file, and Writefile returns true whenever it completes.
 */
using System.IO;
using System.Text;

namespace LORNEREX.CommonHelper
{
    class FileHelper
    {
        public static bool Writefile(string filepath,string content)
        {
            using (StreamWriter sw = new StreamWriter(filepath, true, Encoding.GetEncoding("utf-8")))//using 包起来的这个东西只能在这个作用域使用 这个作用域外就不行了
            {
                sw.WriteLine(content);
                sw.Flush();
                sw.Close();
            }
            return true;
        }

        public static string Readfile(string filepath)
        {
            using (StreamReader sr = new StreamReader(filepath, Encoding.GetEncoding("utf-8")))
            {
                string liststr = sr.ReadToEnd();
                return liststr;
            }
        }
    }
}
