using System;
using System.Threading;

namespace BraroLin.Common
{
    /// <summary>
    /// Runs a delegate on a new thread as soon as it is constructed and raises Complete afterwards
    /// on that worker thread, not the UI thread.
    /// </summary>
    class AsyncWorker
    {
        public event EventHandler Complete;

        private Thread _thread;
        private bool _isComplete;
        private AsyncWorkerDelegate _worker;

        public AsyncWorker(AsyncWorkerDelegate worker)
        {
            _worker = worker;
            _thread = new Thread(ThreadProc);
            _thread.Start();
        }

        public bool IsComplete
        {
            get
            {
                lock (this)
                {
                    return _isComplete;
                }
            }
        }

        /// <summary>
        /// Returns at once if the work is done, and otherwise blocks until the thread ends.
        /// </summary>
        public void Wait()
        {
            lock (this)
            {
                if (_isComplete)
                    return;
            }
            _thread.Join();
        }

        private void ThreadProc()
        {
            // An exception thrown here leaves IsComplete false and Complete is never raised.
            _worker();
            lock (this)
                _isComplete = true;
            if (Complete != null)
                Complete(this, EventArgs.Empty);
        }
    }
}
