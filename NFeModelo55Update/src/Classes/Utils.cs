/*
 * Appends timestamped lines to update.log in a LogErro folder beside the entry assembly, with one
 * subfolder per day, created when missing.
 */
using System;
using System.IO;
using System.Reflection;

namespace NFeModelo55Update.Classes
{
    public class Utils
    {
        public static void Log(string msg)
        {
            var pasta = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "LogErro", DateTime.Today.ToString("yyyy-MM-dd"));
            if (!Directory.Exists(pasta))
            {
                Directory.CreateDirectory(pasta);
            }
            File.AppendAllText(Path.Combine(pasta, "update.log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} - {msg}{Environment.NewLine}");
        }
        /// <summary>
        /// Writes the message and the stack trace as two separate timestamped lines.
        /// </summary>
        public static void Log(Exception e)
        {
            Log(e.Message);
            Log(e.StackTrace);
        }
    }
}
