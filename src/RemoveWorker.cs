/*
 * Binds the generic remove worker to scan items. The constructor stores the tree list and sets the
 * item type to Scan, and all other behaviour is inherited.
 */
using System;
using PELDEBEX.Library.BaseWorker;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework.Scan.LogPanel.EventArgs;
using PELDEBEX.Library.BaseTreeList;

namespace PELDEBEX.Client.Scan.LogPanel
{
    public class RemoveWorker : Library.BaseWorker.RemoveWorker<NewScanEventArgs>
    {
        public RemoveWorker(ctrlBaseTreeList<NewScanEventArgs> treeList)
        {
            m_treeList = treeList;
            m_itemType = ServerCluster.Common.ItemType.Scan;
        }
    }
}
