using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Default.Types;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Library.CommonLibrary;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Library.BaseWorker
{
    /// <summary>
    /// What a comment worker did for one item.
    /// </summary>
    public class CommentReturnArgs
    {
        public CommentReturnArgs(string comment)
        {
            Comment = comment;
        }

        public string Comment { get; }
    }

    internal static class ItemNewExtensions
    {
        /// <summary>
        /// The item's state for the signed-in user, as the server takes it.
        /// </summary>
        public static ItemNew ToItemNew(this BaseArgs args, ItemType itemType)
        {
            return new ItemNew
            {
                ItemId = args.ItemId,
                ItemType = itemType,
                Direction = args.ItemDirection,
                IsKnown = args.IsKnown,
                IsRead = args.IsRead,
                UserId = Client.Global.Global.LoginUserId
            };
        }
    }

    /// <summary>
    /// Asks for a comment on each item and stores it on the server.
    /// </summary>
    public abstract class CommentWorker<T> : AsyncWorker<IList<T>, IList<CommentReturnArgs>> where T : BaseArgs
    {
        protected ctrlBaseTreeList<T> m_treeList;
        protected ItemType m_itemType;

        /// <summary>
        /// Stores the comment that itemNew carries and returns the item as it now is.
        /// </summary>
        protected abstract T Update(T args, ItemNew itemNew);

        protected override IList<CommentReturnArgs> _Run(IList<T> param)
        {
            List<CommentReturnArgs> ret = new List<CommentReturnArgs>();
            List<T> updated = new List<T>();
            foreach (T args in param)
            {
                using (frmComment frm = new frmComment())
                {
                    if (frm.ShowDialog(Client.Global.Global.FrmMain) != DialogResult.OK)
                        continue;

                    ItemNew itemNew = args.ToItemNew(m_itemType);
                    itemNew.Comment = frm.CommentText;
                    T result = Update(args, itemNew);
                    m_treeList.UpdateArgs(result, false, true);
                    updated.Add(result);
                    ret.Add(new CommentReturnArgs(frm.CommentText));
                }
            }
            if (updated.Count > 0)
                ModuleInfoCollection.DefaultModule.RaiseEvent("Default.EventKeys.ItemUpdated", m_treeList,
                    new ItemUpdatedEventArgs<T>(ItemUpdatedType.Comment, updated));
            return ret;
        }
    }

    /// <summary>
    /// Stores the read state of each item on the server and tells the other lists.
    /// </summary>
    public abstract class MarkReadWorker<T> : AsyncWorker<IList<T>, IList<T>> where T : BaseArgs
    {
        protected ctrlBaseTreeList<T> m_treeList;
        protected ItemType m_itemType;

        protected override IList<T> _Run(IList<T> param)
        {
            foreach (T args in param)
                ServerProvider.Server.ItemNewDB.Update(args.ToItemNew(m_itemType));
            return new List<T>(param);
        }

        protected override IList<T> _RunAfter(IList<T> param)
        {
            ModuleInfoCollection.DefaultModule.RaiseEvent("Default.EventKeys.ItemUpdated", m_treeList,
                new ItemUpdatedEventArgs<T>(ItemUpdatedType.Read, param));
            return param;
        }
    }

    /// <summary>
    /// Removes each item on the server, deletes its file and takes it out of the list.
    /// </summary>
    public abstract class RemoveWorker<T> : AsyncWorker<IList<T>, IList<T>> where T : BaseArgs
    {
        protected ctrlBaseTreeList<T> m_treeList;
        protected ItemType m_itemType;

        protected override IList<T> _Run(IList<T> param)
        {
            foreach (T args in param)
            {
                ItemNew itemNew = args.ToItemNew(m_itemType);
                itemNew.IsRemoved = true;
                ServerProvider.Server.ItemNewDB.Update(itemNew);
                if (Disk.IsValidFile(args.BinaryFilePath))
                    Disk.SafeDelete(args.BinaryFilePath);
            }
            return new List<T>(param);
        }

        protected override IList<T> _RunAfter(IList<T> param)
        {
            foreach (T args in param)
                m_treeList.RemoveArgs(args);
            return param;
        }
    }
}
