using System;
using System.IO;

namespace LiteBlog.Common.Components
{
    /// <summary>
    /// Appends errors to the log file; a log level of "Off" writes nothing
    /// </summary>
    public static class Logger
    {
        private static string _file;
        private static string _level;

        public static void Init(string file, string level)
        {
            _file = file;
            _level = level;
        }

        public static void Error(Exception exception)
        {
            if (_file == null || _level == "Off")
                return;
            lock (typeof(Logger))
                File.AppendAllText(_file, string.Format("{0:u} ERROR {1}{2}", DateTime.Now, exception, Environment.NewLine));
        }
    }
}
