// Stand-in for BkLogger, the maker's logging library, which can't be had here: only the Logger
// that the program calls. Each line goes on to log4net, which writes it with its time and level
// to Log\<yyyyMMdd>.log under the current directory.
using System;
using System.IO;
using System.Reflection;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace BkLogger
{
    public class Logger
    {
        public static Logger Instance { get; } = new Logger();

        private readonly ILog log;

        private Logger()
        {
            PatternLayout layout = new PatternLayout("%date %-5level %message%newline");
            layout.ActivateOptions();

            FileAppender appender = new FileAppender();
            appender.File = Path.Combine(Environment.CurrentDirectory, "Log", DateTime.Now.ToString("yyyyMMdd") + ".log");
            appender.AppendToFile = true;
            appender.Layout = layout;
            appender.ActivateOptions();

            BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetExecutingAssembly()), appender);
            log = LogManager.GetLogger(typeof(Logger));
        }

        public void Info(string msg)
        {
            log.Info(msg);
        }

        public void Warn(string msg)
        {
            log.Warn(msg);
        }

        public void Error(string msg)
        {
            log.Error(msg);
        }

        public void Debug(string msg)
        {
            log.Debug(msg);
        }
    }
}
