/*
 * Downloads a scan file and moves it into the client temp folder under its formatted file name,
 * then returns the new path. Afterwards, _RunAfter opens each item's BinaryFilePath with the
 * program the shell associates with it. It stops at the first launch that fails, logging the error
 * and showing a warning box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using PELDEBEX.Library.BaseWorker;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework.Scan.LogPanel.EventArgs;
using PELDEBEX.Client.Global;

namespace PELDEBEX.Client.Scan.LogPanel
{
    public class OpenWorker : DownloadWorker<NewScanEventArgs>
    {
        IScanDB itemDB;

        public OpenWorker(ctrlBaseTreeList<NewScanEventArgs> treeList)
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
                // ReadPath yields a local file path; the file is moved rather than copied, so it
                // no longer exists at that first location afterwards.
                string file = itemDB.ReadPath(args.Scan.Id);

                // The target is the temp folder, a directory separator, then the scan's file name
                // passed through FormatFilename.
                string targetPath = string.Format("{0}{1}{2}", PELDEBEX.Library.ClientLibrary.Disk.GetTempFolder(Global.Global.TempPath), Path.DirectorySeparatorChar,
                    PELDEBEX.Library.CommonLibrary.Format.FormatFilename(args.Scan.FileName));

                // File.Move throws if targetPath already exists, so the file of an earlier open of
                // the same name is deleted first.
                File.Delete(targetPath);
                File.Move(file, targetPath);

                return targetPath;
            }
            finally
            {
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
            // Cancels through the database object saved by the most recent Download.
            itemDB.CancelFileUpload();
        }

        protected override IList<NewScanEventArgs> _RunAfter(IList<NewScanEventArgs> param)
        {
            foreach (NewScanEventArgs item in param)
            {
                try
                {
                    var process = new Process();
                    process.StartInfo = new ProcessStartInfo() { FileName = item.BinaryFilePath };
                    // UseShellExecute lets the shell open a document path with its associated
                    // application instead of requiring an executable.
                    process.StartInfo.UseShellExecute = true;
                    process.Start();
                }
                catch (Exception e)
                {
                    m_logger.Error(e);
                    PELDEBEX.Library.FormLibrary.PELDEBEXMessageBox.Show(e.Message, LanguageService.GetString("SCAN_MESSAGE_BOX_TITLE"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    // After the first failure the remaining items are not opened, and an empty
                    // list is returned instead of the base result.
                    return new List<NewScanEventArgs>();
                }
            }

            return base._RunAfter(param);
        }

    }
}
