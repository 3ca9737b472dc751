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

        public LogWorker()
        {
            writer = new StreamWriter(Path.Combine(Directory.GetCurrentDirectory(), "Log.txt"), true);
            writer.AutoFlush = true;
        }

        public void Log(string message)
        {
            lock (this)
            {
                if (writer != null)
                {
                    writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message);
                }
            }
        }

        public void Dispose()
        {
            lock (this)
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
