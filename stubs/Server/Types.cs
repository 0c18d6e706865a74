// Stand-in for the PELDEBEX server: the data types and store interfaces that the client is written against.
using System;
using System.Collections.Generic;

namespace PELDEBEX.ServerCluster.Property
{
    public enum ScanType { Image, BusinessCard }
}

namespace PELDEBEX.ServerCluster.Scan
{
    using PELDEBEX.ServerCluster.Property;

    public class Scan
    {
        public Scan() { }

        public Scan(Scan other)
        {
            Id = other.Id;
            FileName = other.FileName;
            FileSize = other.FileSize;
            TransferTime = other.TransferTime;
            ScanFileType = other.ScanFileType;
            ToId = other.ToId;
            CommentId = other.CommentId;
            Comment = other.Comment;
        }

        public Guid Id { get; set; }
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public DateTime TransferTime { get; set; }
        public ScanType ScanFileType { get; set; }
        public Guid ToId { get; set; }
        public Guid CommentId { get; set; }
        public string Comment { get; set; }
    }

    /// <summary>A scan as one user sees it.</summary>
    public class ScanUser : Scan
    {
        public ScanUser(Scan scan) : base(scan) { }
        public bool ItemNewIsRead { get; set; }
        public DateTime ItemNewTimestamp { get; set; }
    }

    public class ScanLong
    {
        public ScanLong(Scan scan) { Scan = scan; }
        public Scan Scan { get; }
    }
}

namespace PELDEBEX.ServerCluster.Common
{
    public enum ItemType { Scan, BUSINESS_CARD }

    public enum ItemDirection { Incoming }

    public class ItemNew
    {
        public Guid ItemId { get; set; }
        public ItemType ItemType { get; set; }
        public ItemDirection Direction { get; set; }
        public bool IsKnown { get; set; }
        public bool IsRead { get; set; }
        public bool IsRemoved { get; set; }
        public Guid UserId { get; set; }
        public string Comment { get; set; }
    }

    public class FileTransferEventArgs : EventArgs
    {
        public FileTransferEventArgs(long transferred, long total, string message)
        {
            BytesTransferred = transferred;
            BytesTotal = total;
            Message = message;
        }

        public long BytesTransferred { get; }
        public long BytesTotal { get; }
        public string Message { get; }
    }

    public interface IScanDB
    {
        event EventHandler<FileTransferEventArgs> OnProgress;
        IList<Scan.ScanUser> ReadAll(Guid userId, DateTime fromTimestamp);
        string ReadPath(Guid id);
        void CancelFileUpload();
        Scan.Scan Update(Scan.Scan scan, ItemNew itemNew);
    }

    public interface IItemNewDB
    {
        void Update(ItemNew itemNew);
    }
}

namespace PELDEBEX.ServerCluster.CustomException
{
    public class FileTransferException : Exception
    {
        public enum ExceptionType { NOERROR }

        public FileTransferException(ExceptionType type, string message) : base(message) { Type = type; }
        public ExceptionType Type { get; }
    }
}

namespace PELDEBEX.ServerCluster.License
{
    public enum ClientFeatureType { View }

    /// <summary>Licence stand-in: no licence server can be reached, so every feature is refused.</summary>
    public class ClientLicense
    {
        public bool IsEnabled(ClientFeatureType feature) { return false; }
    }
}
