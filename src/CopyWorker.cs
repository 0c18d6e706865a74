/*
 * Adapts the generic copy worker to scans. Download reads a scan's path from the scan database and
 * can relay the transfer progress to the worker's own progress reporting. GetDragObj builds one
 * data object that holds the dragged scans and temp copies of their binary files, puts it on the
 * clipboard and returns it for the drag.
 */
using PELDEBEX.Library.ClientLibrary;
using System.Collections.Generic;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework.DragDrop;
using PELDEBEX.Library.BaseWorker;
using PELDEBEX.Client.Framework.Scan.LogPanel.EventArgs;
using PELDEBEX.Client.Global;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Scan;



namespace PELDEBEX.Client.Scan.LogPanel
{
    public class CopyWorker:CopyWorker<NewScanEventArgs>
    {
        #region Private Member Fields

        readonly IScanDB itemDB;
        #endregion

        #region Constructor

        public CopyWorker(Library.BaseTreeList.ctrlBaseTreeList<NewScanEventArgs> treeList) :
            this(treeList, ServerProvider.Server.ScanDB)
        {
        }

        public CopyWorker(Library.BaseTreeList.ctrlBaseTreeList<NewScanEventArgs> treeList,IScanDB itemDB)
        {
            m_treeList = treeList;
			
            this.itemDB = itemDB;			
			
            m_itemType = ItemType.Scan;
        }

        #endregion

        #region Protected Member Methods
        protected override string Download(NewScanEventArgs args, bool ifRaiseProgress)
		{
			// The progress handler is attached only for this call and detached in the finally
			// block. That way it is not left subscribed after a return or an exception.
			if(ifRaiseProgress)
			{
                itemDB.OnProgress += OnTransferData;
			}

			try
			{
                return itemDB.ReadPath(args.ItemId);
			}
			finally
			{
				if (ifRaiseProgress)
				{
                    itemDB.OnProgress -= OnTransferData;
				}
			}
		}

        /// <summary>
        /// Passes the bytes transferred, the total bytes and the message unchanged to the base
        /// worker's progress reporting.
        /// </summary>
        private void OnTransferData(object o, FileTransferEventArgs s)
        {
            this.OnWorkerProgress(s.BytesTransferred, s.BytesTotal, s.Message);
        }

        protected override void CancelDownload()
        {            
            itemDB.CancelFileUpload();
        }

        //拖出 binary文件
        protected override DataObject GetDragObj(IList<NewScanEventArgs> args)
		{
            List<string> clipboards = new List<string>();
		    // Each scan whose binary file exists adds one temp file path and the others are
		    // skipped. For example, three scans with one missing binary give a two-entry list.
		    foreach (NewScanEventArgs item in args)
		    {
                string clipboard = GetTempClipboardFile(item);
                if (clipboard != null)
                    clipboards.Add(clipboard);
		    }
			
		    NewScanEventArgs[] array = new NewScanEventArgs[args.Count];
		    for (int i = 0; i < args.Count; i++)
		    {
                array[i] = args[i];
		    }
            DragItem<NewScanEventArgs> dragItem = new DragItem<NewScanEventArgs>(array, null, DragDropAction.Copy, ItemType.Scan);
			
			DataObject dataObject = new DataObject();
            dataObject.SetData(typeof(DragItem<NewScanEventArgs>), dragItem);

			// Scans whose binary file is missing have no entry in the file drop list.
			dataObject.SetData(DataFormats.FileDrop, true, clipboards.ToArray());

			// Passing true keeps the data on the clipboard even after the application exits.
			Clipboard.SetDataObject(dataObject, true);
			
			return dataObject;
		}

        public static string GetTempClipboardFile(NewScanEventArgs obj)
        {
            // The temp file takes the scan's own file name, so a second copy of the same name
            // replaces the first file.
            string clipboard = System.IO.Path.Combine(Disk.GetTempFolder(Global.Global.TempPath), obj.Scan.FileName);
            // When the binary file does not exist, nothing is written and null is returned.
            if(System.IO.File.Exists(obj.BinaryFilePath))
                System.IO.File.Copy(obj.BinaryFilePath, clipboard, true);
            else
            {
                clipboard = null;
            }
            return clipboard;
        }
        #endregion


    }
}
