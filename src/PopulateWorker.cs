/*
 * Runs, as a background worker, the flow that takes one scanned business card into the address
 * book. _Run stores the given arguments and calls Associate, which reads the card's XML path from
 * the scan store, moves it to a local business-card location, queues an export request with the
 * background manager and then opens frmPopulate on the moved file. Only when that dialog returns
 * OK does it mark the item removed on the server, delete the scan's local binary file and drop its
 * row from the tree list. Each stage catches its own errors and logs them; most stages also show a
 * warning and end the flow there.
 */
namespace PELDEBEX.Client.Scan.LogPanel
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Windows.Forms;

    using log4net;

    using PELDEBEX.Client.Access.Proxy;
    using PELDEBEX.Client.BusinessCard.OCR;
    using PELDEBEX.Client.Framework;
    using PELDEBEX.Client.Framework.Background.EventArgs;
    using PELDEBEX.Client.Framework.Background.Types;
    using PELDEBEX.Client.Framework.Business;
    using PELDEBEX.Client.Framework.Scan.LogPanel.EventArgs;
    using PELDEBEX.Client.Global;
    using PELDEBEX.Client.Language;
    using PELDEBEX.Library.BaseTreeList;
    using PELDEBEX.Library.CommonLibrary;
    using PELDEBEX.Library.FormLibrary;
    using PELDEBEX.ServerCluster.CustomException;
    using PELDEBEX.ServerCluster.Common;
    using PELDEBEX.ServerCluster.Property;
    using PELDEBEX.ServerCluster.Scan;

    /// <summary>
    /// Takes AssociateEventArgs as input; the declared result list is only ever an empty list or
    /// null, never a filled list.
    /// </summary>
    public class PopulateWorker : AsyncWorker<AssociateEventArgs, IList<NewScanEventArgs>>
    {
        /// <summary>
        /// Tree list that holds the scan rows; it is passed into each export request and a row is
        /// removed from it after a successful populate.
        /// </summary>
        private readonly ctrlBaseTreeList<NewScanEventArgs> m_treeList;

        /// <summary>
        /// Store read for the server path of a business card scan's XML file.
        /// </summary>
        private readonly IScanDB    m_itemDB;
        /// <summary>
        /// Store updated to mark the item as removed once the card has been saved.
        /// </summary>
        private readonly IItemNewDB m_itemNewDB;
        /// <summary>
        /// Holds the arguments of the most recent run; it is overwritten on every non-null call to
        /// _Run.
        /// </summary>
        private AssociateEventArgs  m_associateArgs;
        private static readonly ILog m_logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Uses the server's scan and item stores; the other constructor lets callers supply their
        /// own.
        /// </summary>
        public PopulateWorker(ctrlBaseTreeList<NewScanEventArgs> treeList) :
            this(treeList, ServerProvider.Server.ScanDB, ServerProvider.Server.ItemNewDB)
        {
        }

        public PopulateWorker(ctrlBaseTreeList<NewScanEventArgs> treeList, IScanDB itemDB, IItemNewDB itemNewDB)
        {
            m_treeList = treeList;
            m_itemDB = itemDB;
            m_itemNewDB = itemNewDB;
        }

        protected override IList<NewScanEventArgs> _Run(AssociateEventArgs param)
        {
            // A null argument opens no dialog and returns an empty list, while a normal run
            // returns null, so callers must handle both results.
            if (param == null)
            {
                return new List<NewScanEventArgs>();
            }

            m_associateArgs = param;

            Associate(m_associateArgs.NewScanEventArgs);
            return null;
        }

        private void Associate(NewScanEventArgs args)
        {
            string caption;
            string filepath;
            string binaryFilePath;
            try
            {
                #region Download the business card xml file first
                try
                {
                    // Only business card scans (the XML file) produce a server path; other scan
                    // types yield an empty string here.
                    filepath = GetBusinessCardFileFromServer(args);
                    // The moved path, not the server path, is what frmPopulate later opens.
                    binaryFilePath = PELDEBEX.Library.ClientLibrary.Disk.MovePath(ServerCluster.Common.ItemType.BUSINESS_CARD, filepath);
                }
                catch (FileTransferException ftEx)
                {
                    m_logger.Error("Failed to get business card file from server!", ftEx);
                    // A transfer exception of type NOERROR is logged but shows no message box; the
                    // flow still stops here.
                    if (ftEx.Type == FileTransferException.ExceptionType.NOERROR) return;
                    caption = LanguageService.GetString("Common.Message.PopulateFailed.Caption");
                    PELDEBEXMessageBox.Show(ftEx.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                catch (Exception readEx)
                {
                    m_logger.Error("Failed to populate scan item!", readEx);
                    caption = LanguageService.GetString("Dialog.Scan.1");
                    PELDEBEXMessageBox.Show(readEx.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                #endregion

                #region Update download manager
                try
                {
                    IList<RequestInfo> requestInfos = new List<RequestInfo>();
                    // This item uses args.ItemId and copies IsRead, while the item built after a
                    // successful populate uses args.Scan.Id and leaves IsRead at its default.
                    ItemNew item = new ItemNew
                    {
                        ItemId = args.ItemId,
                        ItemType = ServerCluster.Common.ItemType.BUSINESS_CARD,
                        Direction = args.ItemDirection,
                        IsKnown = args.IsKnown,
                        IsRead = args.IsRead,
                        IsRemoved = true,
                        UserId = Global.LoginUserId
                    };

                    // A single EXPORT request keyed by the scan id is sent to the background
                    // manager via Actions, using string module and key names, with "ScanLoader" as
                    // the third argument.
                    requestInfos.Add(new RequestInfo(m_treeList, RequestType.EXPORT, ServerCluster.Common.ItemType.BUSINESS_CARD, args.Scan.Id, item, args));
                    Actions.PerformAction("Background.Modules.BackgroundManager", "Background.SupportedKeys.AddRequests", "ScanLoader", new RequestEventArgs(requestInfos));
                }
                catch (Exception uploadEx)
                {
                    m_logger.Error("Failed to update download manager!", uploadEx);
                    caption = LanguageService.GetString("Dialog.Scan.1");
                    PELDEBEXMessageBox.Show(uploadEx.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                #endregion

                // The dialog is modal and this call waits for it; disposing it also unhooks its
                // language-change handler.
                using(frmPopulate frmPopup = new frmPopulate(binaryFilePath))
                {
                    // frmPopulate sets OK only after the card was saved to the address book, so
                    // Cancel or closing the window leaves the item and its row untouched.
                    if (frmPopup.ShowDialog() == DialogResult.OK)
                    {
                        #region Delete from download manager
                        try
                        {
                            ItemNew item = new ItemNew
                            {
                                ItemId = args.Scan.Id,
                                ItemType = ServerCluster.Common.ItemType.BUSINESS_CARD,
                                Direction = args.ItemDirection,
                                IsKnown = args.IsKnown,
                                IsRemoved = true,
                                UserId = Global.LoginUserId
                            };

                            m_itemNewDB.Update(item);

                            // The binary file is deleted only if it is a valid file, and the path
                            // is cleared afterwards so nothing later refers to the deleted file.
                            if (Disk.IsValidFile(args.BinaryFilePath))
                            {
                                Disk.SafeDelete(args.BinaryFilePath);
                                args.BinaryFilePath = null;
                            }
                        }
                        catch (Exception itemExp)
                        {
                            m_logger.Error("Failed to remove scan item from server!", itemExp);
                            caption = LanguageService.GetString("Common.Dialog.5");
                            PELDEBEXMessageBox.Show(itemExp.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            // Returning here keeps the row in the list whenever the server update
                            // failed.
                            return;
                        }
                        #endregion

                        #region Remove from list
                        try
                        {
                            // A failure here is logged and shown but needs no return, as this is
                            // the last step.
                            m_treeList.RemoveArgs(args);
                        }
                        catch (Exception customExp)
                        {
                            m_logger.Error("Failed to remove scan from list!", customExp);
                            caption = LanguageService.GetString("Common.Dialog.5");
                            PELDEBEXMessageBox.Show(customExp.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        #endregion
                    }
                }
            }
            catch (Exception exception)
            {
                // Catches errors from outside the inner blocks, such as building the dialog, which
                // reads the card file in its constructor.
                m_logger.Error(exception);
                caption = LanguageService.GetString("Common.Message.PopulateFailed.Caption");
                PELDEBEXMessageBox.Show(exception.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Returns an empty string unless the scan is a business card scan.
        /// </summary>
        private string GetBusinessCardFileFromServer(NewScanEventArgs args)
        {
            string filePath = string.Empty;
            if (args.Scan.ScanFileType == ScanType.BusinessCard)
            {
                // Only load xml file
                filePath = m_itemDB.ReadPath(args.Scan.Id);
            }

            return filePath;
        }
    }
}
