using System.Diagnostics;

namespace LORNEREX.CommonHelper
{
    public class ProgramHelper
    {
        /// <summary>
        /// 判断程序是否只运行单个实例。
        /// </summary>
        public static bool JudgeOnly()
        {
            var currentProcess = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(currentProcess.ProcessName);

            foreach (Process item in processes)
            {
                try
                {
                    if (item.Id != currentProcess.Id && item.MainModule.FileName == currentProcess.MainModule.FileName)
                    {
                        return false;
                    }
                }
                catch (Exception)
                {
                    // A process whose module cannot be read, such as another user's, is passed over.
                }
            }

            return true;
        }
    }
}
