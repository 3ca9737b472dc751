using System;
using System.IO;

namespace ValvoRix
{
    /// <summary>
    /// Appends time-stamped lines to Log.txt in the working directory, beside the Data folder.
    /// Several pollers may log at once, so each line is written under a lock.
    /// </summary>
    public class LogWorker : IDisposable
    {
        private StreamWriter writer;
        private readonly object LogLock = new object();

        public LogWorker()
        {
            writer = new StreamWriter(Path.Combine(Directory.GetCurrentDirectory(), "Log.txt"), true);
            writer.AutoFlush = true;
        }

        public void Log(string message)
        {
            lock (LogLock)
            {
                if (writer != null)
                {
                    writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message);
                }
            }
        }

        public void Dispose()
        {
            lock (LogLock)
            {
                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }
            }
        }
    }
}
