/*
 * Checks, creates and deletes directories, and checks whether files exist. CreateDic has two
 * modes: a full drive path built up one folder at a time, or a folder name resolved against the
 * current working directory. It reports success whether or not anything was created, and turns
 * exceptions into false.
 */
using System.IO;

namespace LORNEREX.CommonHelper
{
    public static class DicHelper
    {
        /// <summary>
        /// 创建文件夹,如果文件夹路径存在则不创建，否则创建新的文件夹
        /// </summary>
        /// <param name="Dic">文件夹名称</param>
        /// <returns></returns>
        public static bool CreateDic(string Dic, bool IsProgrammaDic = false)
        {
            try
            {
                if (IsProgrammaDic)
                {
                    // A full path must use backslashes and start with a drive known to the system;
                    // otherwise the call returns false without creating anything.
                    if (Dic.Contains("\\"))
                    {
                        var diccount = Dic.Split("\\").Count();
                        var dicArr = Dic.Split("\\").ToList();
                        var Drives = Directory.GetLogicalDrives().ToList();
                        // GetLogicalDrives returns entries like "C:\", while the split gives "C:",
                        // so the drive is matched without its trailing separator.
                        var drive = Drives.FirstOrDefault(d => d.TrimEnd('\\') == dicArr[0]);
                        if (drive != null)
                        {
                            string dic = drive;
                            // Segment 0 is the drive, so the loop starts at 1: for D:\Data\Logs it
                            // creates D:\Data and then D:\Data\Logs. An empty segment from a
                            // trailing backslash leaves the path as it was.
                            for (int i = 1; i < diccount; i++)
                            {
                                // Each segment is combined with the path built so far, so nested
                                // paths are created one inside the other.
                                dic = Path.Combine(dic, dicArr[i]);
                                if (!Directory.Exists(dic))
                                {
                                    Directory.CreateDirectory(dic);
                                }
                            }
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    //获取当前工作目录
                    string curPath = Environment.CurrentDirectory;
                    //组合文件夹路径
                    string dicPath = Path.Combine(curPath, Dic);
                    //判断文件夹是否存在,不存在则创建
                    if (!Directory.Exists(dicPath))
                    {
                        // Path.Combine returns Dic unchanged when it is already rooted, so an
                        // absolute path also works in this branch.
                        Directory.CreateDirectory(dicPath);
                        return true;
                    }
                    return true;
                }

            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// 检查是否有文件夹
        /// </summary>
        /// <param name="path">文件夹路径</param>
        /// <returns></returns>
        public static bool CheckDic(string path)
        {
            return Directory.Exists(path);
        }


        public static bool CheckFile(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// 删除文件夹
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool DeleteDic(string path)
        {
            // Directory.Delete without the recursive flag removes only an empty folder and throws
            // if the folder holds anything; exceptions are not caught here. A missing folder also
            // returns true.
            if (CheckDic(path))
            {
                Directory.Delete(path);
                return true;
            }
            else
            {
                return true;
            }
        }
    }
}
