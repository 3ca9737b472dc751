/*
 * Runs an assigned task over and over on a background thread, with a one-second pause after each
 * run. The thread starts paused when StartThrd is called. ResumeThrd lets the task run,
 * SuspendThrd holds it after the current run, and StopThrd ends the loop and waits for it.
 * assignMonitorFunction and StartThrd must come before the other calls, because StartThrd creates
 * the events they use.
 */
using System.Threading;


namespace ASDA_Safe
{
    public class ItemMonitor
    {
        public delegate void ThreadTask();

        private Thread thrd;

        private ManualResetEvent _shutdownEvent;

        private ManualResetEvent _pauseEvent;

        private ThreadTask delegateTask;

        public ItemMonitor()
        {
            thrd = new Thread(ThreadLoop);
            thrd.IsBackground = true;
        }

        private void ThreadLoop()
        {
            while (true)
            {
                _pauseEvent.WaitOne(Timeout.Infinite);

                // Shutdown is checked after the pause gate opens; StopThrd opens the gate, so a
                // paused loop also sees it.
                if (_shutdownEvent.WaitOne(0))
                {
                    break;
                }

                delegateTask();
                // One cycle lasts the task's run time plus one second.
                Thread.Sleep(1000);
            }
        }

        public void assignMonitorFunction(ThreadTask fn)
        {
            delegateTask = fn;
        }

        public void StartThrd()
        {
            _shutdownEvent = new ManualResetEvent(false);

            // The pause event starts unset, so the loop blocks until ResumeThrd is called.
            _pauseEvent = new ManualResetEvent(false);

            thrd = new Thread(ThreadLoop);

            thrd.IsBackground = true;

            thrd.Start();
        }

        public void ResumeThrd()
        {
            _pauseEvent.Set();
        }

        public void SuspendThrd()
        {
            _pauseEvent.Reset();
        }

        public void StopThrd()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();

            // Join waits for any task and sleep already in progress, so stopping can take the
            // task's time plus about one second.
            thrd.Join();

            thrd = null;
        }
    }
}
