using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Library.CommonLibrary;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Library.BaseWorker
{
    /// <summary>
    /// Loads a host's items into its list. The parameter says whether this is the first load, which reads every
    /// item; later loads read the items changed since the newest one in the list, unless KeepAllRecord is off:
    /// then every load reads all and replaces the list.
    /// </summary>
    public abstract class LoadWorker<T> : AsyncWorker<bool, IList<T>> where T : BaseArgs
    {
        #region Protected Member Fields

        protected ItemType m_itemType;
        #endregion

        #region Public Members

        public ITreeListHost<T> Host { get; set; }

        public bool KeepAllRecord { get; set; }
        #endregion

        #region Protected Members

        protected abstract IList<T> LoadDB(DateTime fromTimestamp);

        protected override IList<T> _Run(bool param)
        {
            DateTime from = DateTime.MinValue;
            if (!param && KeepAllRecord)
                from = Host.TreeList.Args.Select(a => a.Timestamp).DefaultIfEmpty(DateTime.MinValue).Max();
            return LoadDB(from);
        }

        /// <summary>
        /// Adds the new items; a known item is replaced by its new state and keeps its file.
        /// </summary>
        protected override IList<T> _RunAfter(IList<T> param)
        {
            ctrlBaseTreeList<T> list = Host.TreeList;
            if (!KeepAllRecord)
            {
                foreach (T old in list.Args)
                    list.RemoveArgs(old);
            }
            foreach (T args in param)
            {
                T known = list.FindArgs(args.UID);
                if (known != null)
                {
                    args.BinaryFilePath = known.BinaryFilePath;
                    list.RemoveArgs(known);
                }
                list.AddArgs(args);
            }
            return param;
        }
        #endregion
    }
}
