/*
 * Appends one line of text plus the platform newline to Log.txt, or to ErrorLog.txt, in the
 * application's base directory, and creates the file when it is absent.
 */
using System;
using System.IO;

namespace QuaveLix
{
    static class Log
    {
        public static void WriteLog(string line)
        {
            File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "Log.txt"), line + Environment.NewLine);
        }

        public static void WriteErrorLog(string line)
        {
            File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "ErrorLog.txt"), line + Environment.NewLine);
        }
    }
}
