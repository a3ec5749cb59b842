using System;
using System.IO;

namespace IxvoVia.Class
{
    /// <summary>
    /// Appends the program's log lines to IxvoVia.log in the temp folder.
    /// </summary>
    public static class LogBL
    {
        public static void WriteLog(String line)
        {
            File.AppendAllText(Path.Combine(Path.GetTempPath(), "IxvoVia.log"), DateTime.Now + " " + line + Environment.NewLine);
        }
    }
}
