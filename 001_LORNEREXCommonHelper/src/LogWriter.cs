/*
 * Gives each name its own log4net logger, which writes to rolling files under Log\<name>\. The
 * logger is set up in code the first time a name is used. Later instances with the same name find
 * it already registered and reuse it, so the setup and the start-up line run once per name per
 * process.
 */
using log4net;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using System.Reflection;

namespace LORNEREX.CommonHelper
{
    public class LogWriter
    {
        private ILog log;
        public LogWriter(string name)
        {


            // GetLogger below registers the name, so only the first LogWriter for a name reaches
            // this setup.
            if (LogManager.Exists(name) == null)
            {
                PatternLayout patternLayout = new PatternLayout();
                patternLayout.ConversionPattern = "%date [Thread]:%thread - %message%newline";

                patternLayout.ActivateOptions();


                var appender = new log4net.Appender.RollingFileAppender() { Name = name };
                appender.AppendToFile = true;
                appender.File = "Log\\" + name + "\\";
                // With StaticLogFileName false and date rolling, this pattern puts each day's
                // files in a folder named for the day and starts a new file each hour.
                appender.DatePattern = "yyyyMMdd/yyyyMMdd_HH'.log'";//备份文件的名称设置
                appender.StaticLogFileName = false;//true表示写入文件始终向appender.file文件写入， false表示写到当前日期的文件里即 动态创建
                appender.PreserveLogFileNameExtension = true;//是否在文件名后面保留扩展名， true文件名是static/yyyyMMdd_HH.log   false：文件名是static/yyyyMMdd_HH
                // MinimalLock opens the file only while writing, so other writers can open it
                // between entries.
                appender.LockingModel = new log4net.Appender.FileAppender.MinimalLock();
                appender.Layout = patternLayout;
                appender.MaxSizeRollBackups = 512;
                appender.MaximumFileSize = "150MB";
                appender.RollingStyle = log4net.Appender.RollingFileAppender.RollingMode.Date; //按照日期

                appender.ActivateOptions();

                log4net.Repository.Hierarchy.Hierarchy hierarchy = (log4net.Repository.Hierarchy.Hierarchy)LogManager.GetRepository();
                log4net.Repository.Hierarchy.Logger logger = hierarchy.GetLogger(name, hierarchy.LoggerFactory) as log4net.Repository.Hierarchy.Logger;

                logger.Hierarchy = hierarchy;
                logger.AddAppender(appender);
                logger.Level = Level.All;


                // BasicConfigurator adds a console appender to the root logger, so messages also
                // reach the console; it runs only once, so each message is printed once.
                if (!LogManager.GetRepository().Configured)
                {
                    BasicConfigurator.Configure();
                }
                var assName = Assembly.GetEntryAssembly().GetName().Name;
                var assVersion = Assembly.GetEntryAssembly().GetName().Version;
                logger.Log(Level.Info, $"Log name {name} created for Application: {assName} Version: {assVersion}", null);

            }

            log = LogManager.GetLogger(name);
        }


        /// <summary>
        /// 创建日志记录
        /// </summary>
        /// <param name="content"></param>
        public void RecordLog(string content)
        {
            try
            {
                // The added line break plus the layout's %newline leaves a blank line after each
                // entry. Errors from logging are swallowed.
                log.Info(content + "\r\n");
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// 创建错误记录
        /// </summary>
        /// <param name="ex"></param>
        public void RecordError(Exception ex)
        {
            // Unlike RecordLog, this does not catch exceptions from logging.
            log.Error(ex);
        }

    }
}
