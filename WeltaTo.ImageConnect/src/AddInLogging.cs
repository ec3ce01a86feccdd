/*
 * Sets up log4net once for the add-in and removes old dated log files. GetLogger hands out named
 * loggers, and on its first successful call in the process it runs InitLogger. InitLogger sets the
 * WELTATO_ARCGIS environment variable, loads the XML configuration that sits next to the add-in
 * assembly, and logs the add-in and assembly versions. DeleteOldLogs finds the folder of the root
 * logger's first file appender and deletes files whose names carry an eight-digit date that is at
 * least MaxLogAgeDays old.
 */
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace WeltaTo.ImageConnect
{
    public static class AddInLogging
    {
        /// <summary>
        /// A file is deleted when the date in its name is this many days or more before now, so a
        /// file dated exactly 30 days back at midnight qualifies.
        /// </summary>
        public const int MaxLogAgeDays = 30;

        /// <summary>
        /// Set only at the end of InitLogger, so if configuration throws, the next GetLogger call
        /// tries again.
        /// </summary>
        private static bool Initialized = false;

        public static ILog GetLogger(Type type)
        {
            return GetLogger(type.Name);
        }

        public static ILog GetLogger(string name)
        {
            var logger = LogManager.GetLogger(name);
            if (!Initialized)
            {
                InitLogger(logger);
            }
            return logger;
        }

        public const string LOG4NET_CONFIG_FILE = "Log4NetConfig.xml";

        private static void InitLogger(ILog logger)
        {
            // Points to ArcGIS\WeltaTo under the user's Documents folder, and is set before
            // Configure so it is already in the process environment when the XML configuration is
            // read.
            var specialWeltaToFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"ArcGIS\WeltaTo");
            Environment.SetEnvironmentVariable("WELTATO_ARCGIS", specialWeltaToFolder);

            Assembly assembly = Assembly.GetExecutingAssembly();

            var addInFolder = Path.GetDirectoryName(assembly.Location);
            // The configuration file is looked up beside the executing add-in assembly, not in the
            // working directory.
            var configXml = Path.Combine(addInFolder, LOG4NET_CONFIG_FILE);

            log4net.Config.XmlConfigurator.Configure(new FileInfo(configXml));

            logger.Info("Logging configured using " + configXml);
            logger.Info("ImageConnect add-in version " + ThisAddIn.Version);
            logger.Info("ImageConnect assembly version " + assembly.GetName().Version.ToString());

            Initialized = true;
        }

        public static void DeleteOldLogs()
        {
            var root = (Hierarchy)LogManager.GetRepository();
            // Only the first FileAppender attached directly to the root logger is used, and
            // appenders on named loggers are not considered.
            var fileAppender = root.Root.Appenders.OfType<FileAppender>().FirstOrDefault();

            if (fileAppender != null && fileAppender.File != null)
            {
                string logFolder = Path.GetDirectoryName(fileAppender.File);
                DeleteOldLogs(logFolder);
            }
        }

        public static void DeleteOldLogs(string folder)
        {
            try
            {
                var logger = GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

                // Matches exactly eight digits, read as year, month and day, with a non-digit or
                // the start or end of the name on each side. A ten-digit run does not match,
                // because any eight digits inside it touch another digit.
                Regex regex = new Regex(@"
                    (^|\D)
                    (?<year>\d{4})
                    (?<month>\d{2})
                    (?<day>\d{2})
                    ($|\D)", RegexOptions.IgnorePatternWhitespace);

                foreach (string filePath in Directory.EnumerateFiles(folder))
                {
                    var fileName = Path.GetFileName(filePath);

                    var match = regex.Match(fileName);
                    if (match.Success)
                    {
                        var year = Int32.Parse(match.Groups["year"].Value);
                        var month = Int32.Parse(match.Groups["month"].Value);
                        var day = Int32.Parse(match.Groups["day"].Value);

                        // An eight-digit run that is not a valid date, such as one with month 13,
                        // throws here, and the outer catch then ends the whole scan.
                        DateTime logDate = new DateTime(year, month, day);

                        var age = (DateTime.Now - logDate);

                        // Age is measured from midnight of the file's date to the current local
                        // time.
                        if (age.TotalDays >= MaxLogAgeDays)
                        {
                            try
                            { 
                                logger.Info("Deleting old log file " + filePath);
                                File.Delete(filePath);
                            }
                            catch (Exception)
                            {
                                // just swallow, already logged anyways, we're at process start, probably file is in use by us
                            }
                        }
                    }
                }

            }
            catch (Exception)
            {
                // just swallow
            }
        }
    }
}
