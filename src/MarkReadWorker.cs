/*
 * Binds the generic mark-as-read worker to scan items. The constructor stores the tree list and
 * sets the item type to Scan, and all else is inherited.
 */
using System;
using PELDEBEX.Library.BaseWorker;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Client.Framework.Scan.LogPanel.EventArgs;

namespace PELDEBEX.Client.Scan.LogPanel
{
    public class MarkReadWorker : Library.BaseWorker.MarkReadWorker<NewScanEventArgs>
    {
        public MarkReadWorker(ctrlBaseTreeList<NewScanEventArgs> treeList)
        {
            m_treeList = treeList;
            m_itemType = ServerCluster.Common.ItemType.Scan;
        }
    }
}
