using System;
using System.Data;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Library.BaseTreeList
{
    /// <summary>
    /// An item of a list: its key, its file and its state for the signed-in user.
    /// </summary>
    public class BaseArgs : EventArgs
    {
        public string UID { get; set; }

        public string ParentID { get; set; }

        public int ImageIndex { get; set; }

        public Guid ItemId { get; set; }

        /// <summary>
        /// The item's file on this machine, once fetched.
        /// </summary>
        public string BinaryFilePath { get; set; }

        public bool IsRead { get; set; }

        public bool IsKnown { get; set; }

        public ItemDirection ItemDirection { get; set; }

        public DateTime Timestamp { get; set; }
    }

    /// <summary>
    /// What a list asks of the control that hosts it to build and fill its table.
    /// </summary>
    public interface ITreeListHost<T> where T : BaseArgs
    {
        ctrlBaseTreeList<T> TreeList { get; }

        void InitArgs();

        void AfterInit();

        bool GetDataRow(T log, DataRow row);

        DataTable GetDataTable();

        void CustomizeColumns();

        bool IsArgsVisible(T args);

        bool IsFilteringAllowed();
    }
}
