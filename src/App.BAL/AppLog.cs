/*
 * Appends one timestamped line per call to AppLog.txt, in App_Data when hosted and in the
 * application base directory otherwise, and swallows any failure so logging never throws to its
 * caller.
 */
using System;
using System.IO;
using System.Web.Hosting;

namespace App.BAL
{
    public static class AppLog
    {
        public enum LogMessageType { Error, Information }

        /// <summary>
        /// Static, so every call in this application domain shares it and appends from concurrent
        /// requests do not interleave.
        /// </summary>
        private static readonly object fileLock = new object();

        public static void Write(string message, LogMessageType type, Exception ex, Type source)
        {
            try
            {
                string folder = HostingEnvironment.MapPath("~/App_Data/") ?? AppDomain.CurrentDomain.BaseDirectory;
                // The exception text follows the message directly, with no separator between them.
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + type + " " + (source != null ? source.FullName : "") + " " + message + (ex != null ? ex.ToString() : "") + Environment.NewLine;
                lock (fileLock)
                {
                    File.AppendAllText(Path.Combine(folder, "AppLog.txt"), line);
                }
            }
            catch (Exception)
            {
                // a log that cannot be written must not break the request
            }
        }
    }
}
