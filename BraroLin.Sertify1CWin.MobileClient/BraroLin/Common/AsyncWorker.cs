using System;
using System.Threading;

namespace BraroLin.Common
{
    /// <summary>
    /// Runs a delegate on a new thread as soon as it is constructed and raises Complete afterwards
    /// on that worker thread, not the UI thread. A handler added after the work ended is called
    /// at once, on the thread that adds it.
    /// </summary>
    class AsyncWorker
    {
        private EventHandler _complete;

        public event EventHandler Complete
        {
            add
            {
                lock (this)
                {
                    if (!_isComplete)
                    {
                        _complete += value;
                        return;
                    }
                }
                value(this, EventArgs.Empty);
            }
            remove
            {
                lock (this)
                    _complete -= value;
            }
        }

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
            if (_complete != null)
                _complete(this, EventArgs.Empty);
        }
    }
}
