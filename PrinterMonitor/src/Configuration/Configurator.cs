/*
 * Builds the log4net file appender used for this program's logging: a size-rolled log file in the
 * given directory with a fixed text layout, activated and ready to hand to log4net configuration.
 */
using log4net.Appender;
using log4net.Layout;
using System.IO;

namespace PrinterMonitor.Configuration
{
    internal class Configurator
    {

        public static IAppender Log4NetConfig(string dataSourceDirectory)
        {            
            RollingFileAppender fileAppender = new RollingFileAppender();
            fileAppender.File = Path.Combine(dataSourceDirectory, "printerMonitor.log");
            // 1024 * 1024 * 1 = 1,048,576 bytes; with one backup, the current file and one rolled
            // file are kept.
            fileAppender.MaxFileSize = 1024 * 1024 * 1;
            fileAppender.MaxSizeRollBackups = 1;
            fileAppender.Name = "SuperRoller";
            fileAppender.RollingStyle = log4net.Appender.RollingFileAppender.RollingMode.Size;

            PatternLayout pattern = new PatternLayout();
            pattern.ConversionPattern = "%date [%thread] %-5level %logger [%property{NDC}] - %message%newline";
            pattern.Header = "Time;Level;Description;\n";
            pattern.ActivateOptions();
            fileAppender.Layout = pattern;
            fileAppender.ActivateOptions();
            return fileAppender;
        }
    }
}
