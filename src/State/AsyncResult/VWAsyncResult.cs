using System;
using System.Threading;
using System.Web;
using Norvano.VW.RT.State;

namespace Norvano.VW.RT.AsyncResult
{
    /// <summary>
    /// The IAsyncResult of the runtime's Begin/End calls. AsyncState is the request state; the
    /// result carries the response state or the exception, and the HttpContext of the request
    /// so that a callback on another thread can restore it.
    /// </summary>
    [Serializable]
    public class VWAsyncResult : IAsyncResult
    {
        [NonSerialized] private readonly AsyncCallback _callback;
        [NonSerialized] private ManualResetEvent _waitHandle;
        [NonSerialized] private readonly HttpContext _context;
        private readonly object _state;
        private readonly int _creatorThreadId;
        private volatile bool _completed;
        private bool _completedSynchronously;

        public VWAsyncResult(AsyncCallback cb, object state)
        {
            _callback = cb;
            _state = state;
            _context = HttpContext.Current;
            _creatorThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>The response of the finished operation (may be null after a failure).</summary>
        public VWResponseState ResponseState { get; private set; }

        /// <summary>The exception the operation ended with, or null.</summary>
        public Exception Exception { get; private set; }

        /// <summary>HttpContext.Current at the time this result was created.</summary>
        public HttpContext CurrentContext
        {
            get { return _context; }
        }

        public object AsyncState
        {
            get { return _state; }
        }

        public bool IsCompleted
        {
            get { return _completed; }
        }

        public bool CompletedSynchronously
        {
            get { return _completedSynchronously; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                lock (this)
                {
                    if (_waitHandle == null)
                    {
                        _waitHandle = new ManualResetEvent(_completed);
                    }
                    return _waitHandle;
                }
            }
        }

        /// <summary>Completes with the response: marks completed, signals waiters, then calls the callback.</summary>
        public void Complete(VWResponseState resState)
        {
            lock (this)
            {
                ResponseState = resState;
                _completedSynchronously = Thread.CurrentThread.ManagedThreadId == _creatorThreadId;
                _completed = true;
                if (_waitHandle != null)
                {
                    _waitHandle.Set();
                }
            }
            if (_callback != null)
            {
                _callback(this);
            }
        }

        /// <summary>Completes with a failure; End methods rethrow it.</summary>
        public void HandleException(Exception e)
        {
            HandleException(e, null);
        }

        /// <summary>Completes with a failure and whatever response there is.</summary>
        public void HandleException(Exception e, VWResponseState resState)
        {
            Exception = e;
            Complete(resState);
        }
    }
}
