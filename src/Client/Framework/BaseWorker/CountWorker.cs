/*
 * Keeps the unread count of one tree list current. The constructor hooks the list's ArgsChanged
 * and counts once right away. Each count raises Default's ItemCount event with the item type given
 * at construction.
 */
using System.Linq;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Client.Framework.BaseWorker
{
    using PELDEBEX.Client.Framework.Default.EventArgs;

    /// <summary>
    /// Counts the unread items of a list whenever they change, and raises the count as ItemCount.
    /// </summary>
    public class CountWorker<T> where T : BaseArgs
    {
        #region Private Member Fields

        private readonly ItemType m_itemType;
        private readonly ctrlBaseTreeList<T> m_treeList;
        #endregion

        #region Constructor

        public CountWorker(ItemType itemType, ctrlBaseTreeList<T> treeList)
        {
            m_itemType = itemType;
            m_treeList = treeList;
            m_treeList.ArgsChanged += delegate { ResetCount(); };
            ResetCount();
        }
        #endregion

        public void ResetCount()
        {
            // Counts every arg again on each change; an empty list raises 0.
            int count = m_treeList.Args.Count(a => !a.IsRead);
            ModuleInfoCollection.DefaultModule.RaiseEvent("Default.EventKeys.ItemCount", this, new ItemCountEventArgs(m_itemType, count));
        }
    }
}
