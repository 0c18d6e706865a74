using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;

namespace PELDEBEX.Library.BaseTreeList
{
    /// <summary>
    /// A list of items, one row each, built and filled by its host. Keeps the items by UID, can show unread
    /// items bold, turns Enter and Delete into events, and reports focus and selection changes posted to the UI
    /// thread.
    /// </summary>
    public class ctrlBaseTreeList<T> : TreeList where T : BaseArgs
    {
        #region Delegates and Events

        public delegate void FocusedNodeChangedDlg(object sender, FocusedNodeChangedEventArgs e);
        public delegate void SelectionChangedDlg(object sender, EventArgs e);
        public delegate void NodeEventDlg(object sender, IList<T> objects, KeyEventArgs e);

        public event FocusedNodeChangedDlg AsyncFocusedNodeChanged;
        public event SelectionChangedDlg AsyncSelectionChanged;
        public event NodeEventDlg KeyOpen;
        public event NodeEventDlg KeyDelete;
        public event NodeEventDlg NodesHighlighted;

        /// <summary>
        /// Raised when items are added, removed or changed.
        /// </summary>
        public event EventHandler ArgsChanged;
        #endregion

        #region Private Member Fields

        private readonly Dictionary<string, T> m_args = new Dictionary<string, T>();
        private ITreeListHost<T> m_host;
        private DataTable m_table;
        private Font m_boldFont;
        #endregion

        #region Constructor

        public ctrlBaseTreeList()
        {
            FocusedNodeChanged += OnFocusedNodeChanged;
            SelectionChanged += OnSelectionChanged;
            NodeCellStyle += OnNodeCellStyle;
        }
        #endregion

        #region Public Members

        /// <summary>
        /// While set, the list raises no focus or selection events.
        /// </summary>
        public bool IfLoading { get; set; }

        /// <summary>
        /// Shows unread items bold.
        /// </summary>
        public bool EnableHighlight { get; set; }

        /// <summary>
        /// Raises KeyOpen for Enter and KeyDelete for Delete.
        /// </summary>
        public bool EnableKeyEvents { get; set; }

        public IList<T> Args
        {
            get { return m_args.Values.ToList(); }
        }

        public T FocusedArgs
        {
            get { return FindArgs(FocusedNode); }
        }

        /// <summary>
        /// The selected items in the order they are shown.
        /// </summary>
        public IList<T> SelectionArgs
        {
            get
            {
                List<T> list = new List<T>();
                for (int i = 0; i < Selection.Count; i++)
                    list.Add(FindArgs(Selection[i]));
                return list;
            }
        }

        /// <summary>
        /// Builds the table from the host, then lets the host load the items.
        /// </summary>
        public void LoadData(ITreeListHost<T> host)
        {
            m_host = host;
            m_table = host.GetDataTable();
            KeyFieldName = "UID";
            ParentFieldName = "ParentID";
            DataSource = m_table;
            host.CustomizeColumns();
            host.InitArgs();
            host.AfterInit();
        }

        public void AddArgs(T args)
        {
            DataRow row = m_table.NewRow();
            m_host.GetDataRow(args, row);
            m_args[args.UID] = args;
            m_table.Rows.Add(row);
            ArgsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Takes the item out of the list; an item that is not there is let be.
        /// </summary>
        public void RemoveArgs(T args)
        {
            if (args == null)
                return;
            DataRow row = m_table.Rows.Find(args.UID);
            if (row != null)
                m_table.Rows.Remove(row);
            m_args.Remove(args.UID);
            ArgsChanged?.Invoke(this, EventArgs.Empty);
        }

        public T FindArgs(string uid)
        {
            return uid != null && m_args.TryGetValue(uid, out T args) ? args : null;
        }

        public T FindArgs(TreeListNode node)
        {
            return node == null ? null : FindArgs(node.GetValue("UID") as string);
        }

        /// <summary>
        /// Shows the item's new state: refilters the list when asked, and rebuilds its row when asked.
        /// </summary>
        public void UpdateArgs(T args, bool refilter, bool rebuildRow)
        {
            DataRow row = m_table.Rows.Find(args.UID);
            if (row != null && rebuildRow)
                m_host.GetDataRow(args, row);
            if (refilter)
                RefreshFilter();
            Invalidate();
            ArgsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Marks the item unread (highlight) or read, and raises NodesHighlighted with it.
        /// </summary>
        public void HighlightArgs(T args, bool highlight)
        {
            HighlightArgsRange(new List<T> { args }, highlight);
        }

        public void HighlightArgsRange(IList<T> args, bool highlight)
        {
            foreach (T item in args)
                item.IsRead = !highlight;
            Invalidate();
            ArgsChanged?.Invoke(this, EventArgs.Empty);
            NodesHighlighted?.Invoke(this, args, null);
        }

        public void MoveFocusToTop()
        {
            FocusedNode = Nodes.FirstOrDefault();
        }

        /// <summary>
        /// Shows only the items that the host finds visible, when the host allows filtering.
        /// </summary>
        public void RefreshFilter()
        {
            if (m_host == null || !m_host.IsFilteringAllowed())
                return;
            foreach (TreeListNode node in Nodes)
                node.Visible = m_host.IsArgsVisible(FindArgs(node));
        }
        #endregion

        #region Protected Members

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (EnableKeyEvents && (keyData == Keys.Enter || keyData == Keys.Delete))
            {
                NodeEventDlg handler = keyData == Keys.Enter ? KeyOpen : KeyDelete;
                handler?.Invoke(this, SelectionArgs, new KeyEventArgs(keyData));
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_boldFont?.Dispose();
            base.Dispose(disposing);
        }
        #endregion

        #region Private Members

        private void OnFocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e)
        {
            if (!IfLoading && IsHandleCreated)
                BeginInvoke((MethodInvoker)delegate { AsyncFocusedNodeChanged?.Invoke(this, e); });
        }

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            if (!IfLoading && IsHandleCreated)
                BeginInvoke((MethodInvoker)delegate { AsyncSelectionChanged?.Invoke(this, e); });
        }

        private void OnNodeCellStyle(object sender, GetCustomNodeCellStyleEventArgs e)
        {
            T args = FindArgs(e.Node);
            if (!EnableHighlight || args == null || args.IsRead)
                return;
            if (m_boldFont == null)
                m_boldFont = new Font(Font, FontStyle.Bold);
            e.Appearance.Font = m_boldFont;
        }
        #endregion
    }
}
