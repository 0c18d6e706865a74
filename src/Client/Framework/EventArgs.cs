/*
 * Argument types that modules pass through RaiseEvent and PerformAction, grouped by namespace per
 * event area. Most are immutable holders filled by their constructor. NewScanEventArgs is a
 * scan-log row: it wraps a Scan, derives its list key from the scan id, and reads and writes
 * CommentId through to the Scan. ItemUpdatedEventArgs is generic so that BackgroundManager can
 * build one that matches an item's own args type.
 */
using System;
using System.Collections.Generic;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Scan;

namespace PELDEBEX.Client.Framework.Scan.LogPanel.EventArgs
{
    using Scan = PELDEBEX.ServerCluster.Scan.Scan;

    /// <summary>
    /// A scan as a row of the scan log list.
    /// </summary>
    public class NewScanEventArgs : BaseArgs
    {
        /// <summary>
        /// A new scan row starts unread and takes the scan's transfer time as its timestamp.
        /// </summary>
        public NewScanEventArgs(Scan scan) : this(scan, false, scan.TransferTime)
        {
        }

        public NewScanEventArgs(Scan scan, bool isRead, DateTime timestamp)
        {
            Scan = scan;
            // UID holds the prefixed list key from GetId, while ItemId keeps the raw Guid used to
            // fetch the scan's file.
            UID = GetId(scan.Id);
            ItemId = scan.Id;
            IsRead = isRead;
            Timestamp = timestamp;
        }

        public Scan Scan { get; set; }

        public Guid CommentId
        {
            // No storage of its own: reads and writes go to the wrapped Scan, so Scan must be set
            // first.
            get { return Scan.CommentId; }
            set { Scan.CommentId = value; }
        }

        /// <summary>
        /// The list key of the scan with this id.
        /// </summary>
        public static string GetId(Guid id)
        {
            // The key is "Scan_" followed by the Guid's default string form, so a row's key can be
            // built from the scan id alone.
            return "Scan_" + id;
        }
    }

    /// <summary>
    /// A business card scan to populate into the address book.
    /// </summary>
    public class AssociateEventArgs : System.EventArgs
    {
        public AssociateEventArgs(object owner, NewScanEventArgs newScanEventArgs)
        {
            NewScanEventArgs = newScanEventArgs;
        }

        public NewScanEventArgs NewScanEventArgs { get; }
    }

    public class ScanEventArgs : System.EventArgs
    {
        public ScanEventArgs(IList<ScanLong> scan)
        {
            Scan = scan;
        }

        public IList<ScanLong> Scan { get; }
    }

    public class RemoveScanArgs : System.EventArgs
    {
        public RemoveScanArgs(Guid scanItemId)
        {
            // Raised by ServerProvider under RemoveFileScan with the id of the removed scan.
            ScanItemId = scanItemId;
        }

        public Guid ScanItemId { get; }
    }
}

namespace PELDEBEX.Client.Framework.Default.EventArgs
{
    using PELDEBEX.Client.Framework.Default.Types;

    public class ConnectionStatusEventArgs : System.EventArgs
    {
        public ConnectionStatusEventArgs(ConnectionStatus connected, frmProgress frmProgress)
        {
            Connected = connected;
            // Null for Disconnected; during a reconnect this is the open progress window, so
            // listeners must check it before use.
            FrmProgress = frmProgress;
        }

        public ConnectionStatus Connected { get; }
        public frmProgress FrmProgress { get; }
    }

    public class ItemUpdatedEventArgs<T> : System.EventArgs
    {
        /// <summary>
        /// BackgroundManager passes a one-element List of the item's runtime args type here.
        /// </summary>
        public ItemUpdatedEventArgs(ItemUpdatedType type, IList<T> args)
        {
            Type = type;
            Args = args;
        }

        public ItemUpdatedType Type { get; }
        public IList<T> Args { get; }
    }

    public class ItemCountEventArgs : System.EventArgs
    {
        /// <summary>
        /// CountWorker raises this with the unread count of its list.
        /// </summary>
        public ItemCountEventArgs(ItemType itemType, int count)
        {
            ItemType = itemType;
            Count = count;
        }

        public ItemType ItemType { get; }
        public int Count { get; }
    }
}

namespace PELDEBEX.Client.Framework.Background.EventArgs
{
    using PELDEBEX.Client.Framework.Background.Types;

    public class RequestEventArgs : System.EventArgs
    {
        public RequestEventArgs(IList<RequestInfo> requests)
        {
            // BackgroundManager's PerformAction enqueues these in list order under one queue name.
            Requests = requests;
        }

        public IList<RequestInfo> Requests { get; }
    }
}

namespace PELDEBEX.Client.Framework.Main.PreviewPanel.EventArgs
{
    using PELDEBEX.Client.Framework.Main.NewItemPanel;

    public class ShowTabPageEventArgs : System.EventArgs
    {
        public ShowTabPageEventArgs(TabPage type)
        {
            Type = type;
        }

        public TabPage Type { get; }
    }
}

namespace PELDEBEX.Client.Framework.Scan.Preview.EventArgs
{
    public class LoadScanEventArgs : System.EventArgs
    {
        public LoadScanEventArgs(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    public class LoadingScanEventArgs : System.EventArgs
    {
        public LoadingScanEventArgs(string fileName, DateTime transferTime, long total, long current)
        {
            FileName = fileName;
            TransferTime = transferTime;
            Total = total;
            Current = current;
        }

        public string FileName { get; }
        public DateTime TransferTime { get; }
        public long Total { get; }
        public long Current { get; }
    }
}
