// Stand-in for DevExpress WinForms controls: the tree list as a flat DataGridView bound to a DataView of its DataTable.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList.Nodes
{
    /// <summary>One row of the list, known by its DataRow.</summary>
    public class TreeListNode
    {
        private readonly TreeList m_list;
        internal readonly DataRow Row;

        internal TreeListNode(TreeList list, DataRow row) { m_list = list; Row = row; }

        /// <summary>
        /// GetValue looks the column up by column.ToString(), so only a field-name string works in
        /// this stub; DevExpress also accepts a TreeListColumn or a column index.
        /// </summary>
        public object GetValue(object column) { return Row[column.ToString()]; }

        public bool Visible
        {
            get { return m_list.GridRow(this)?.Visible ?? false; }
            set { DataGridViewRow row = m_list.GridRow(this); if (row != null) row.Visible = value; }
        }

        public override bool Equals(object obj) { return obj is TreeListNode n && n.Row == Row; }
        public override int GetHashCode() { return Row.GetHashCode(); }
    }
}

namespace DevExpress.XtraTreeList.Columns
{
    /// <summary>
    /// These options are only stored in this stub and change nothing on the grid, unlike
    /// DevExpress, which acts on them.
    /// </summary>
    public class OptionsColumn
    {
        public bool AllowEdit { get; set; }
        public bool AllowFocus { get; set; }
        public bool AllowMove { get; set; }
        public bool AllowMoveToCustomizationForm { get; set; }
        public bool AllowSize { get; set; }
        public bool AllowSort { get; set; }
        public bool FixedWidth { get; set; }
        public bool ReadOnly { get; set; }
        public bool ShowInCustomizationForm { get; set; }
    }

    public class FormatInfo
    {
        private readonly DataGridViewColumn m_column;
        internal FormatInfo(DataGridViewColumn column) { m_column = column; }
        public FormatType FormatType { get; set; }
        public string FormatString { get => m_column.DefaultCellStyle.Format; set => m_column.DefaultCellStyle.Format = value; }
    }

    public class TreeListColumn
    {
        private readonly TreeList m_list;
        private SortOrder m_sortOrder;
        internal readonly DataGridViewColumn Column;

        internal TreeListColumn(TreeList list, DataGridViewColumn column)
        {
            m_list = list;
            Column = column;
            Format = new FormatInfo(column);
        }

        public string FieldName => Column.DataPropertyName;
        public string Caption { get => Column.HeaderText; set => Column.HeaderText = value; }
        public int Width { get => Column.Width; set => Column.Width = value; }
        public XtraEditors.Repository.RepositoryItem ColumnEdit { get; set; }
        public OptionsColumn OptionsColumn { get; } = new OptionsColumn();
        public FormatInfo Format { get; }

        public SortOrder SortOrder
        {
            get { return m_sortOrder; }
            set
            {
                m_sortOrder = value;
                // This replaces the whole view's sort, so setting a second column's order drops
                // the first; DevExpress can sort on several columns at once.
                m_list.View.Sort = value == SortOrder.None ? "" : FieldName + (value == SortOrder.Descending ? " DESC" : " ASC");
                Column.HeaderCell.SortGlyphDirection = value;
            }
        }
    }

    public class TreeListColumnCollection
    {
        private readonly TreeList m_list;
        private readonly Dictionary<string, TreeListColumn> m_columns = new Dictionary<string, TreeListColumn>();

        internal TreeListColumnCollection(TreeList list) { m_list = list; }

        public TreeListColumn this[string fieldName]
        {
            get
            {
                if (!m_columns.TryGetValue(fieldName, out TreeListColumn column))
                {
                    DataGridViewColumn grid = m_list.GridColumns.Cast<DataGridViewColumn>().FirstOrDefault(c => c.DataPropertyName == fieldName);
                    if (grid == null)
                        return null;
                    m_columns[fieldName] = column = new TreeListColumn(m_list, grid);
                }
                return column;
            }
        }
    }
}

namespace DevExpress.XtraTreeList
{
    public enum ShowButtonModeEnum { Default, ShowForFocusedCell }

    public class TreeListAppearanceCollection
    {
        public AppearanceObject Empty { get; } = new AppearanceObject();
        public AppearanceObject EvenRow { get; } = new AppearanceObject();
        public AppearanceObject FocusedCell { get; } = new AppearanceObject();
        public AppearanceObject FocusedRow { get; } = new AppearanceObject();
        public AppearanceObject FooterPanel { get; } = new AppearanceObject();
        public AppearanceObject GroupButton { get; } = new AppearanceObject();
        public AppearanceObject GroupFooter { get; } = new AppearanceObject();
        public AppearanceObject HideSelectionRow { get; } = new AppearanceObject();
        public AppearanceObject HorzLine { get; } = new AppearanceObject();
        public AppearanceObject OddRow { get; } = new AppearanceObject();
        public AppearanceObject Preview { get; } = new AppearanceObject();
        public AppearanceObject Row { get; } = new AppearanceObject();
        public AppearanceObject SelectedRow { get; } = new AppearanceObject();
        public AppearanceObject TreeLine { get; } = new AppearanceObject();
        public AppearanceObject VertLine { get; } = new AppearanceObject();
    }

    public class TreeListOptionsBehavior
    {
        public bool AutoMoveRowFocus { get; set; }
        public bool Editable { get; set; }
        public bool MoveOnEdit { get; set; }
        public bool ResizeNodes { get; set; }
        public bool DragNodes { get; set; }
    }

    public class TreeListOptionsMenu
    {
        public bool EnableColumnMenu { get; set; }
        public bool EnableFooterMenu { get; set; }
    }

    public class TreeListOptionsSelection
    {
        private readonly DataGridView m_grid;
        internal TreeListOptionsSelection(DataGridView grid) { m_grid = grid; }
        public bool EnableAppearanceFocusedCell { get; set; }
        public bool MultiSelect { get => m_grid.MultiSelect; set => m_grid.MultiSelect = value; }
    }

    public class TreeListOptionsView
    {
        private readonly DataGridView m_grid;
        internal TreeListOptionsView(DataGridView grid) { m_grid = grid; }
        public bool AutoCalcPreviewLineCount { get; set; }
        public bool EnableAppearanceEvenRow { get; set; }
        public bool EnableAppearanceOddRow { get; set; }
        public bool ShowButtons { get; set; }
        public bool ShowFocusedFrame { get; set; }
        public bool ShowIndicator { get => m_grid.RowHeadersVisible; set => m_grid.RowHeadersVisible = value; }
        public bool ShowPreview { get; set; }
        public bool ShowRoot { get; set; }
        public bool ShowVertLines { get; set; }
    }

    public class FocusedNodeChangedEventArgs : System.EventArgs
    {
        public FocusedNodeChangedEventArgs(TreeListNode oldNode, TreeListNode node) { OldNode = oldNode; Node = node; }
        public TreeListNode Node { get; }
        public TreeListNode OldNode { get; }
    }

    public delegate void FocusedNodeChangedEventHandler(object sender, FocusedNodeChangedEventArgs e);

    public class GetCustomNodeCellStyleEventArgs : System.EventArgs
    {
        internal GetCustomNodeCellStyleEventArgs(TreeListNode node, TreeListColumn column) { Node = node; Column = column; }
        public TreeListNode Node { get; }
        public TreeListColumn Column { get; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
    }

    public delegate void GetCustomNodeCellStyleEventHandler(object sender, GetCustomNodeCellStyleEventArgs e);

    public class CustomDrawColumnHeaderEventArgs : System.EventArgs
    {
        public TreeListColumn Column { get; internal set; }
        public ObjectPainter Painter { get; } = new ObjectPainter();
        public ObjectInfoArgs ObjectArgs { get; } = new ObjectInfoArgs();
        public Graphics Graphics { get; internal set; }
        public Rectangle CaptionRect { get; internal set; }
        public bool Handled { get; set; }
    }

    public delegate void CustomDrawColumnHeaderEventHandler(object sender, CustomDrawColumnHeaderEventArgs e);

    public class TreeListMultiSelection
    {
        private readonly TreeList m_list;
        internal TreeListMultiSelection(TreeList list) { m_list = list; }
        private List<TreeListNode> Nodes => m_list.GridRows.Cast<DataGridViewRow>().Where(r => r.Selected).Select(m_list.NodeOf).Where(n => n != null).ToList();
        public int Count => Nodes.Count;
        public TreeListNode this[int index] => Nodes[index];
    }

    /// <summary>
    /// A flat list: a read-only, full-row-select DataGridView over a DataView of the DataTable in DataSource.
    /// </summary>
    public class TreeList : DataGridView
    {
        private DataTable m_table;
        private TreeListNode m_focused;

        public TreeList()
        {
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            ReadOnly = true;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            AllowUserToResizeRows = false;
            BackgroundColor = SystemColors.Window;
            Columns = new TreeListColumnCollection(this);
            OptionsSelection = new TreeListOptionsSelection(this);
            OptionsView = new TreeListOptionsView(this);
            CurrentCellChanged += (s, e) => RaiseFocusedNodeChanged();
            CellFormatting += OnCellFormatting;
            CellPainting += OnCellPainting;
            DataBindingComplete += OnDataBindingComplete;
        }

        public event FocusedNodeChangedEventHandler FocusedNodeChanged;
        public event GetCustomNodeCellStyleEventHandler NodeCellStyle;
        public event CustomDrawColumnHeaderEventHandler CustomDrawColumnHeader;

        public TreeListAppearanceCollection Appearance { get; } = new TreeListAppearanceCollection();
        public new XtraEditors.Controls.BorderStyles BorderStyle { get; set; }
        public TreeListOptionsBehavior OptionsBehavior { get; } = new TreeListOptionsBehavior();
        public TreeListOptionsMenu OptionsMenu { get; } = new TreeListOptionsMenu();
        public TreeListOptionsSelection OptionsSelection { get; }
        public TreeListOptionsView OptionsView { get; }
        public ShowButtonModeEnum ShowButtonMode { get; set; }
        public string KeyFieldName { get; set; } = "KeyID";
        public string ParentFieldName { get; set; } = "ParentID";
        public string ImageIndexFieldName { get; set; } = "ImageIndex";
        public new TreeListColumnCollection Columns { get; }
        public TreeListMultiSelection Selection => new TreeListMultiSelection(this);

        internal DataView View { get; private set; }
        internal DataGridViewColumnCollection GridColumns => base.Columns;
        internal DataGridViewRowCollection GridRows => Rows;

        public new object DataSource
        {
            get { return m_table; }
            set
            {
                // Only a DataTable is accepted in this stub; any other source throws
                // InvalidCastException, while DevExpress also binds lists and other data sources.
                m_table = (DataTable)value;
                View = new DataView(m_table);
                base.DataSource = View;
                foreach (DataColumn imageField in m_table.Columns.Cast<DataColumn>().Where(c => typeof(Image).IsAssignableFrom(c.DataType)))
                {
                    DataGridViewColumn text = GridColumns.Cast<DataGridViewColumn>().First(c => c.DataPropertyName == imageField.ColumnName);
                    GridColumns.Insert(text.Index, new DataGridViewImageColumn { DataPropertyName = imageField.ColumnName, Name = imageField.ColumnName, HeaderText = imageField.ColumnName });
                    GridColumns.Remove(text);
                }
            }
        }

        /// <summary>The rows in the order they are shown.</summary>
        public IList<TreeListNode> Nodes => Rows.Cast<DataGridViewRow>().Select(NodeOf).Where(n => n != null).ToList();

        public TreeListNode FocusedNode
        {
            get { return CurrentRow == null ? null : NodeOf(CurrentRow); }
            set
            {
                DataGridViewRow row = value == null ? null : GridRow(value);
                ClearSelection();
                if (row == null)
                {
                    CurrentCell = null;
                    return;
                }
                CurrentCell = row.Cells.Cast<DataGridViewCell>().First(c => c.Visible);
                row.Selected = true;
            }
        }

        internal TreeListNode NodeOf(DataGridViewRow row)
        {
            return row.DataBoundItem is DataRowView view ? new TreeListNode(this, view.Row) : null;
        }

        internal DataGridViewRow GridRow(TreeListNode node)
        {
            int index = View == null ? -1 : View.Cast<DataRowView>().ToList().FindIndex(v => v.Row == node.Row);
            return index < 0 || index >= Rows.Count ? null : Rows[index];
        }

        private void RaiseFocusedNodeChanged()
        {
            TreeListNode node = FocusedNode;
            if (Equals(node, m_focused))
                return;
            TreeListNode old = m_focused;
            m_focused = node;
            FocusedNodeChanged?.Invoke(this, new FocusedNodeChangedEventArgs(old, node));
        }

        private void OnDataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            foreach (DataGridViewColumn column in base.Columns)
                column.Visible = column.DataPropertyName != KeyFieldName && column.DataPropertyName != ParentFieldName
                    && column.DataPropertyName != ImageIndexFieldName;
        }

        private void OnCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (NodeCellStyle == null || e.RowIndex < 0 || e.RowIndex >= Rows.Count)
                return;
            TreeListNode node = NodeOf(Rows[e.RowIndex]);
            if (node == null)
                return;
            GetCustomNodeCellStyleEventArgs args = new GetCustomNodeCellStyleEventArgs(node, Columns[base.Columns[e.ColumnIndex].DataPropertyName]);
            NodeCellStyle(this, args);
            // Only the font is carried over in this stub; DevExpress also applies the colours set
            // on the event's appearance.
            if (args.Appearance.Font != null)
                e.CellStyle.Font = args.Appearance.Font;
        }

        private void OnCellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex != -1 || e.ColumnIndex < 0 || CustomDrawColumnHeader == null)
                return;
            CustomDrawColumnHeaderEventArgs args = new CustomDrawColumnHeaderEventArgs
            {
                Column = Columns[base.Columns[e.ColumnIndex].DataPropertyName],
                Graphics = e.Graphics,
                CaptionRect = e.CellBounds
            };
            args.ObjectArgs.Paint = () => e.PaintBackground(e.ClipBounds, false);
            CustomDrawColumnHeader(this, args);
            e.Handled = args.Handled;
        }
    }
}
