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
                if (item.Id != currentProcess.Id && item.MainModule.FileName == currentProcess.MainModule.FileName)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
