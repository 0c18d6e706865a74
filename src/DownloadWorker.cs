/*
 * Reads the server-side path of a scan item through the scan database. It can pass file-transfer
 * progress on to the base worker while the read runs. A running transfer can be cancelled through
 * the same database object.
 */
using System;
using PELDEBEX.Library.BaseWorker;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework.Scan.LogPanel.EventArgs;

namespace PELDEBEX.Client.Scan.LogPanel
{
    public class DownloadWorker : Library.BaseWorker.DownloadWorker<NewScanEventArgs>
    {
        /// <summary>
        /// Set on each Download call and reused by CancelDownload, so a cancel reaches the database
        /// object of the latest download.
        /// </summary>
        IScanDB itemDB;

        public DownloadWorker(ctrlBaseTreeList<NewScanEventArgs> treeList)
        {

            m_treeList = treeList;
            m_itemType = ServerCluster.Common.ItemType.Scan;
        }

        protected override string Download(NewScanEventArgs args, bool ifRaiseProgress)
        {
            itemDB = ServerProvider.Server.ScanDB;

            if (ifRaiseProgress)
            {
                itemDB.OnProgress += ItemDB_OnProgress;
            }

            try
            {
                return itemDB.ReadPath(args.ItemId);
            }
            finally
            {
                // Unsubscribing in finally keeps handlers from piling up on the database object
                // across downloads, even when ReadPath throws.
                if (ifRaiseProgress)
                {
                    itemDB.OnProgress -= ItemDB_OnProgress;
                }
            }
        }

        void ItemDB_OnProgress(object o, FileTransferEventArgs s)
        {
            OnWorkerProgress(s.BytesTransferred, s.BytesTotal, s.Message);
        }

        protected override void CancelDownload()
        {
            itemDB.CancelFileUpload();
        }
    }
}
