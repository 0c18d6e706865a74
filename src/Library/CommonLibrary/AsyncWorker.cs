/*
 * Runs a two-step job either on the calling thread or with its first step on a new background
 * thread. m_context records the mode: it is null for Run and holds the caller's synchronization
 * context for BeginRun. OnWorkerProgress uses it either to post progress back or to raise progress
 * directly and drive the progress window. Cancel, or the window's Cancel button, sets a flag that
 * is checked after _Run. A set flag skips _RunAfter and reports a default result.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using log4net;
using PELDEBEX.Library.FormLibrary;

namespace PELDEBEX.Library.CommonLibrary
{
    /// <summary>
    /// A job in two steps: _Run does the work, _RunAfter finishes it on the caller's thread. Run does both on the
    /// caller's thread; BeginRun does _Run on a background thread and hands everything else back to the caller's.
    /// </summary>
    public abstract class AsyncWorker<TParam, TResult>
    {
        #region Delegates and Events

        public delegate void WorkerCompletedDelegate(object sender, bool ifSuccessful, TResult ret);
        public delegate void WorkerExceptionDelegate(object sender, Exception ex);
        public delegate void WorkerProgressDelegate(object sender, long current, long total, string message);

        public event WorkerCompletedDelegate WorkerCompleted;
        public event WorkerExceptionDelegate WorkerException;
        public event WorkerProgressDelegate WorkerProgress;
        #endregion

        #region Private Member Fields

        protected static readonly ILog m_logger = LogManager.GetLogger(typeof(AsyncWorker<TParam, TResult>));

        private SynchronizationContext m_context;
        private IWin32Window m_owner;
        private bool m_showProgress;
        private bool m_canCancel;
        private frmProgress m_frmProgress;
        /// <summary>
        /// This is volatile because Cancel can be called from a different thread than the one that
        /// later reads the flag.
        /// </summary>
        private volatile bool m_cancelled;
        #endregion

        #region Public Members

        public bool InProgress { get; private set; }

        public TResult Run(TParam param)
        {
            return Run(param, false, false, null);
        }

        /// <summary>
        /// Runs the job on this thread. With showProgress a progress window opens once the job reports progress
        /// (with a Cancel button when canCancel) and closes before _RunAfter. A cancelled job returns the default.
        /// </summary>
        public TResult Run(TParam param, bool showProgress, bool canCancel, IWin32Window owner)
        {
            // A null context marks a synchronous run, so OnWorkerProgress raises progress directly
            // and may open the progress window.
            m_context = null;
            m_showProgress = showProgress;
            m_canCancel = canCancel;
            m_owner = owner;
            m_cancelled = false;
            InProgress = true;
            try
            {
                TResult result = _Run(param);
                CloseProgress();
                // A job cancelled while _Run was working never reaches _RunAfter.
                return m_cancelled ? default(TResult) : _RunAfter(result);
            }
            catch (Exception) when (m_cancelled)
            {
                // This is reached only for an exception thrown after cancelling, such as one from
                // a stopped download. Any other exception propagates to the caller once the
                // finally block has run.
                return default(TResult);
            }
            finally
            {
                // This second call covers an exception from _Run; after a normal run the field is
                // already null and nothing happens.
                CloseProgress();
                InProgress = false;
            }
        }

        /// <summary>
        /// Runs _Run on a background thread; _RunAfter, WorkerCompleted, WorkerException and WorkerProgress come on
        /// the thread that called BeginRun.
        /// </summary>
        public void BeginRun(TParam param, bool showProgress, bool canCancel, IWin32Window owner)
        {
            // When there is no current context, the base SynchronizationContext posts to the
            // thread pool, so callbacks then arrive on a pool thread rather than the caller's.
            SynchronizationContext context = SynchronizationContext.Current ?? new SynchronizationContext();
            m_context = context;
            m_cancelled = false;
            InProgress = true;
            // Because m_context is set, progress only reaches WorkerProgress handlers posted to
            // the context; the progress window is opened only on the Run path.
            Thread thread = new Thread(() =>
            {
                try
                {
                    TResult result = _Run(param);
                    // Posting hands the result to Complete on the caller's thread, where _RunAfter
                    // can touch controls.
                    context.Post(state => Complete(result), null);
                }
                catch (Exception ex)
                {
                    // Exceptions are posted as well, so WorkerException fires on the caller's
                    // thread and not on the worker thread.
                    context.Post(state => Fail(ex), null);
                }
            });
            // A background thread does not keep the process alive if the job is still running when
            // the foreground threads end.
            thread.IsBackground = true;
            thread.Start();
        }

        public virtual void Cancel()
        {
            // This only sets the flag and does not interrupt _Run; DownloadWorker's override adds
            // its own call to stop the download.
            m_cancelled = true;
        }
        #endregion

        #region Protected Members

        protected abstract TResult _Run(TParam param);

        protected virtual TResult _RunAfter(TResult param)
        {
            return param;
        }

        protected void OnWorkerProgress(long current, long total, string message)
        {
            SynchronizationContext context = m_context;
            if (context != null)
            {
                // The closure captures the values, so each posted callback reports the progress as
                // it was at the moment of this call.
                context.Post(state => WorkerProgress?.Invoke(this, current, total, message), null);
                return;
            }

            // WorkerProgress is raised even when no window was asked for.
            WorkerProgress?.Invoke(this, current, total, message);
            if (!m_showProgress)
                return;

            // The window is created on the first report, so a job that never reports progress
            // never shows it.
            if (m_frmProgress == null)
            {
                m_frmProgress = new frmProgress(m_canCancel);
                m_frmProgress.CancelClick += delegate { Cancel(); };
                m_frmProgress.Show(m_owner);
            }
            m_frmProgress.SetProgress(current, total, message);
            // Run blocks this thread for the whole of _Run, so DoEvents lets the window repaint
            // and its Cancel button respond.
            Application.DoEvents();
        }
        #endregion

        #region Private Members

        private void Complete(TResult result)
        {
            // A job cancelled during _Run completes as unsuccessful with the default result, and
            // WorkerException is not raised.
            if (m_cancelled)
            {
                InProgress = false;
                WorkerCompleted?.Invoke(this, false, default(TResult));
                return;
            }

            try
            {
                result = _RunAfter(result);
            }
            catch (Exception ex)
            {
                // An exception from _RunAfter goes through the same path as one from _Run.
                Fail(ex);
                return;
            }
            InProgress = false;
            WorkerCompleted?.Invoke(this, true, result);
        }

        private void Fail(Exception ex)
        {
            InProgress = false;
            m_logger.Error(ex);
            if (!m_cancelled)
                WorkerException?.Invoke(this, ex);
            // Every BeginRun ends in exactly one WorkerCompleted, whether it succeeds, fails or is
            // cancelled.
            WorkerCompleted?.Invoke(this, false, default(TResult));
        }

        private void CloseProgress()
        {
            // Returns early when no window is open, so calling it twice, as Run does, is harmless.
            if (m_frmProgress == null)
                return;
            m_frmProgress.Close();
            m_frmProgress.Dispose();
            m_frmProgress = null;
        }
        #endregion
    }
}
