/*
 * Adapts the generic comment worker to scan rows in the log panel's tree list. The constructors
 * store the tree list, the scan database and the scan item type. The Update override writes an
 * edited item back through that database.
 */
using PELDEBEX.Library.ClientLibrary;
using PELDEBEX.Library.BaseWorker;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework.DragDrop;
using PELDEBEX.Client.Framework.Scan.LogPanel.EventArgs;
using PELDEBEX.Client.Icon;

using PELDEBEX.Client.Language;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Scan;


namespace PELDEBEX.Client.Scan.LogPanel
{
    public class CommentWorker : CommentWorker<NewScanEventArgs>
    {
        #region Private Member Fields

        readonly IScanDB itemDB;
        #endregion

        #region Constructor

        /// <summary>
        /// Without an explicit database, the one exposed by ServerProvider.Server is used.
        /// </summary>
        public CommentWorker(Library.BaseTreeList.ctrlBaseTreeList<NewScanEventArgs> treeList) :
            this(treeList, ServerProvider.Server.ScanDB)
        {
        }

        public CommentWorker(Library.BaseTreeList.ctrlBaseTreeList<NewScanEventArgs> treeList, IScanDB itemDB)
        {
            m_treeList = treeList;
			
            this.itemDB = itemDB;			
			
            m_itemType = ItemType.Scan;		
			}
        #endregion



        protected override NewScanEventArgs Update(NewScanEventArgs args, ItemNew itemNew)
        {
            // The scan returned by the database replaces the old one, so the caller gets back the
            // same args object carrying the updated scan.
            args.Scan = itemDB.Update(args.Scan, itemNew);
            return args;     
        }
    }
}
