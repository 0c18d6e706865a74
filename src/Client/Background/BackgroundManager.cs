/*
 * Fetches item files from the server's scan database on background threads, one thread per queue
 * name, and reports each result on the UI thread as an ItemUpdated event. PerformAction adds
 * requests under the lock of m_queues and starts a worker only when the name has no queue yet. The
 * worker removes its queue under the same lock when it finds the queue empty, so a later request
 * starts a new thread. Requests under one name run in order, while different names run at the same
 * time. Done builds an ItemUpdatedEventArgs of each request's own args type by reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using log4net;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Background.Types;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Default.Types;
using PELDEBEX.Library.ClientLibrary;

namespace PELDEBEX.Client.Background
{
    using RequestEventArgs = PELDEBEX.Client.Framework.Background.EventArgs.RequestEventArgs;

    /// <summary>
    /// Fetches items' files in the background, one queue after another per queue name, and tells the lists
    /// on the UI thread when a file is there.
    /// </summary>
    public class BackgroundManager : IModule
    {
        #region Private Member Fields

        private static readonly ILog m_logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Falls back to a plain SynchronizationContext when none is installed; its Post runs
        /// callbacks on the thread pool rather than on the UI thread.
        /// </summary>
        private readonly SynchronizationContext m_context;
        /// <summary>
        /// A name present here means a worker thread is running for it; the lock on this dictionary
        /// also guards every queue in it.
        /// </summary>
        private readonly Dictionary<string, Queue<RequestInfo>> m_queues = new Dictionary<string, Queue<RequestInfo>>();
        #endregion

        #region Constructor

        /// <summary>
        /// Registers the manager as the Background.Modules.BackgroundManager module; make it on the UI thread.
        /// </summary>
        public BackgroundManager()
        {
            m_context = SynchronizationContext.Current ?? new SynchronizationContext();
            ModuleInfoCollection.InstanceOf()["Background.Modules.BackgroundManager"].PrimaryModule = this;
        }
        #endregion

        #region IModule

        /// <summary>
        /// AddRequests: the sender names the queue, the RequestEventArgs carry the requests.
        /// </summary>
        public System.EventArgs PerformAction(string key, object sender, System.EventArgs e)
        {
            if (key != "Background.SupportedKeys.AddRequests")
                return null;

            // The queue name is the sender's ToString, so two senders with the same string share
            // one queue and one thread.
            string name = sender.ToString();
            lock (m_queues)
            {
                bool running = m_queues.TryGetValue(name, out Queue<RequestInfo> queue);
                if (!running)
                    m_queues[name] = queue = new Queue<RequestInfo>();
                foreach (RequestInfo request in ((RequestEventArgs)e).Requests)
                    queue.Enqueue(request);
                // The thread starts inside the lock, so its first lock waits until PerformAction
                // returns and it then sees every request just added.
                if (!running)
                    new Thread(() => Work(name, queue)) { IsBackground = true }.Start();
            }
            return null;
        }
        #endregion

        #region Private Members

        private void Work(string name, Queue<RequestInfo> queue)
        {
            while (true)
            {
                RequestInfo request;
                lock (m_queues)
                {
                    // The emptiness check and the removal happen in one lock, so PerformAction
                    // cannot add to a queue whose worker has just decided to stop.
                    if (queue.Count == 0)
                    {
                        m_queues.Remove(name);
                        return;
                    }
                    request = queue.Dequeue();
                }

                try
                {
                    // A failed fetch is logged and skipped; the loop moves on, and no event is
                    // raised for that item.
                    string path = Disk.MovePath(request.ItemType, ServerProvider.Server.ScanDB.ReadPath(request.ItemId));
                    // Request and path are new variables on each pass, so each posted callback
                    // keeps its own pair.
                    m_context.Post(state => Done(request, path), null);
                }
                catch (Exception ex)
                {
                    m_logger.Error(String.Format("Failed to fetch item '{0}'!", request.ItemId), ex);
                }
            }
        }

        private void Done(RequestInfo request, string path)
        {
            request.Args.BinaryFilePath = path;
            Type type = request.Args.GetType();
            // If Args is a NewScanEventArgs, the list is a List<NewScanEventArgs> and the event is
            // an ItemUpdatedEventArgs<NewScanEventArgs>, which matches the type its listeners
            // expect.
            IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
            list.Add(request.Args);
            System.EventArgs e = (System.EventArgs)Activator.CreateInstance(typeof(ItemUpdatedEventArgs<>).MakeGenericType(type), ItemUpdatedType.BinaryFilePath, list);
            ModuleInfoCollection.DefaultModule.RaiseEvent("Default.EventKeys.ItemUpdated", this, e);
        }
        #endregion
    }
}
