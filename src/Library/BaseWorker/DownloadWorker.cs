using System.Collections.Generic;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Default.Types;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Library.CommonLibrary;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Library.BaseWorker
{
    /// <summary>
    /// Fetches the file of each item, then shows the items with their files and tells the other lists.
    /// </summary>
    public abstract class DownloadWorker<T> : AsyncWorker<IList<T>, IList<T>> where T : BaseArgs
    {
        #region Protected Member Fields

        protected ctrlBaseTreeList<T> m_treeList;
        protected ItemType m_itemType;
        #endregion

        #region Public Members

        /// <summary>
        /// Stops the running download.
        /// </summary>
        public override void Cancel()
        {
            base.Cancel();
            CancelDownload();
        }
        #endregion

        #region Protected Members

        /// <summary>
        /// Fetches the item's file and returns its path here.
        /// </summary>
        protected abstract string Download(T args, bool ifRaiseProgress);

        protected abstract void CancelDownload();

        protected override IList<T> _Run(IList<T> param)
        {
            List<T> list = new List<T>();
            foreach (T args in param)
            {
                // Progress always goes to the worker: the window shows it only when the run asked for one,
                // and WorkerProgress listeners (the preview) need it either way.
                args.BinaryFilePath = Download(args, true);
                list.Add(args);
            }
            return list;
        }

        protected override IList<T> _RunAfter(IList<T> param)
        {
            foreach (T args in param)
                m_treeList.UpdateArgs(args, false, false);
            ModuleInfoCollection.DefaultModule.RaiseEvent("Default.EventKeys.ItemUpdated", m_treeList,
                new ItemUpdatedEventArgs<T>(ItemUpdatedType.BinaryFilePath, param));
            return param;
        }
        #endregion
    }

    /// <summary>
    /// Fetches the items' files, then puts them on the clipboard.
    /// </summary>
    public abstract class CopyWorker<T> : DownloadWorker<T> where T : BaseArgs
    {
        protected abstract System.Windows.Forms.DataObject GetDragObj(IList<T> args);

        protected override IList<T> _RunAfter(IList<T> param)
        {
            param = base._RunAfter(param);
            GetDragObj(param);
            return param;
        }
    }
}
