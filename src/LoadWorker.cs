/*
 * Loads the logged-in user's scan items from a given timestamp on and wraps each record as event
 * arguments for a tree list host.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using PELDEBEX.Client.Framework.Scan.LogPanel.EventArgs;
using PELDEBEX.Library.BaseWorker;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Global;
using PELDEBEX.ServerCluster.Scan;

namespace PELDEBEX.Client.Scan.LogPanel
{
    public class LoadWorker : Library.BaseWorker.LoadWorker<NewScanEventArgs>
    {
        private readonly IScanDB _itemDB;

        /// <summary>
        /// Uses the server's scan database; the second constructor lets any other IScanDB be
        /// supplied instead.
        /// </summary>
        public LoadWorker(ITreeListHost<NewScanEventArgs> host) :
            this(host, ServerProvider.Server.ScanDB)
        {
        }

        public LoadWorker(ITreeListHost<NewScanEventArgs> host, IScanDB itemDB)
        {
            Host = host;
            _itemDB = itemDB;
            m_itemType = ServerCluster.Common.ItemType.Scan ;
            KeepAllRecord = true;
        }

        protected override IList<NewScanEventArgs> LoadDB(DateTime fromTimestamp)
        {
            // Each ScanUser record becomes one NewScanEventArgs through GetArgs, in the order
            // ReadAll returns them.
            return _itemDB.ReadAll(Global.Global.LoginUserId, fromTimestamp)
           .Select(GetArgs).ToList();
        }

        /// <summary>
        /// Pairs a Scan built from the record with the record's own read flag and timestamp.
        /// </summary>
        public NewScanEventArgs GetArgs(ScanUser item)
        {
            return new NewScanEventArgs(new PELDEBEX.ServerCluster.Scan.Scan(item), item.ItemNewIsRead,
                item.ItemNewTimestamp);
        }
    }
}
