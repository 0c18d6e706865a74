// Stand-in for DevExpress WinForms controls: bars on a ToolStrip, the popup menu on a ContextMenuStrip.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DevExpress.XtraBars
{
    public enum BarCanDockStyle { Top }
    public enum BarDockStyle { None, Top }
    public enum BarItemPaintStyle { Standard, CaptionGlyph }
    public enum BarLinkUserDefines { None, PaintStyle }
    public enum BarItemVisibility { Always, Never }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : System.EventArgs
    {
        public ItemClickEventArgs(BarItem item) { Item = item; }
        public BarItem Item { get; }
    }

    /// <summary>An item shown as a button on each bar and as an entry in each popup menu that links it.</summary>
    public class BarItem : Component
    {
        private readonly List<ToolStripItem> m_views = new List<ToolStripItem>();
        private string m_caption, m_hint;
        private int m_imageIndex = -1;
        private bool m_enabled = true;
        private BarItemVisibility m_visibility;

        internal BarManager Manager;
        public event ItemClickEventHandler ItemClick;
        public int Id { get; set; }
        public string Name { get; set; }
        public string Caption { get => m_caption; set { m_caption = value; Refresh(); } }
        public string Hint { get => m_hint; set { m_hint = value; Refresh(); } }
        public int ImageIndex { get => m_imageIndex; set { m_imageIndex = value; Refresh(); } }
        public bool Enabled { get => m_enabled; set { m_enabled = value; Refresh(); } }
        public BarItemVisibility Visibility { get => m_visibility; set { m_visibility = value; Refresh(); } }

        internal ToolStripItem CreateView(bool inMenu)
        {
            ToolStripItem view = inMenu ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripButton();
            view.Name = Name;
            view.Click += (s, e) => ItemClick?.Invoke(this, new ItemClickEventArgs(this));
            m_views.Add(view);
            Refresh();
            return view;
        }

        internal void Refresh()
        {
            ImageList images = Manager?.Images;
            foreach (ToolStripItem view in m_views)
            {
                view.Text = Caption;
                view.ToolTipText = Hint;
                view.Enabled = Enabled;
                view.Visible = Visibility != BarItemVisibility.Never;
                view.Image = images != null && ImageIndex >= 0 && ImageIndex < images.Images.Count ? images.Images[ImageIndex] : null;
            }
        }
    }

    public class BarButtonItem : BarItem { }

    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarItem item) : this(item, false) { }
        public LinkPersistInfo(BarItem item, bool beginGroup) { Item = item; BeginGroup = beginGroup; }
        /// <summary>
        /// Only item and beginGroup are kept in this stub; in DevExpress, visible false hides the
        /// link.
        /// </summary>
        public LinkPersistInfo(BarLinkUserDefines userDefines, BarItem item, string keyTip, bool beginGroup, bool visible,
            bool mostRecentlyUsed, int width, object image, BarItemPaintStyle paintStyle) : this(item, beginGroup) { }
        public BarItem Item { get; }
        public bool BeginGroup { get; }

        internal static void Fill(ToolStrip strip, IEnumerable<LinkPersistInfo> links, bool inMenu)
        {
            foreach (LinkPersistInfo link in links)
            {
                if (link.BeginGroup && strip.Items.Count > 0)
                    strip.Items.Add(new ToolStripSeparator());
                strip.Items.Add(link.Item.CreateView(inMenu));
            }
        }
    }

    public class BarOptions
    {
        public bool DisableClose { get; set; }
        public bool DisableCustomization { get; set; }
        public bool RotateWhenVertical { get; set; }
        public bool UseWholeRow { get; set; }
    }

    public class Bar
    {
        public string BarName { get; set; }
        public string Text { get; set; }
        public BarCanDockStyle CanDockStyle { get; set; }
        public int DockCol { get; set; }
        public int DockRow { get; set; }
        public BarDockStyle DockStyle { get; set; }
        public List<LinkPersistInfo> LinksPersistInfo { get; } = new List<LinkPersistInfo>();
        public BarOptions OptionsBar { get; } = new BarOptions();
    }

    /// <summary>The area a bar docks in: the first one holds the bars, the others stay empty.</summary>
    public class BarDockControl : Panel
    {
        public BarDockControl() { Size = Size.Empty; }
    }

    public class PopupMenu : Component, ISupportInitialize
    {
        public PopupMenu(IContainer container) { container?.Add(this); }
        public List<LinkPersistInfo> LinksPersistInfo { get; } = new List<LinkPersistInfo>();
        public BarManager Manager { get; set; }
        public string Name { get; set; }
        internal ContextMenuStrip Strip { get; } = new ContextMenuStrip();
        public void BeginInit() { }
        /// <summary>
        /// Links added after EndInit never show in this stub, while DevExpress updates the menu for
        /// links added later.
        /// </summary>
        public void EndInit() { LinkPersistInfo.Fill(Strip, LinksPersistInfo, true); }
    }

    public class BarManager : Component, ISupportInitialize
    {
        private ImageList m_images;

        public BarManager(IContainer container) { container?.Add(this); }
        public List<Bar> Bars { get; } = new List<Bar>();
        public List<BarDockControl> DockControls { get; } = new List<BarDockControl>();
        public List<BarItem> Items { get; } = new List<BarItem>();
        public List<XtraEditors.Repository.RepositoryItem> RepositoryItems { get; } = new List<XtraEditors.Repository.RepositoryItem>();
        public Control Form { get; set; }
        public int MaxItemId { get; set; }
        public Utils.ToolTipController ToolTipController { get; set; }
        public ImageList Images { get => m_images; set { m_images = value; Items.ForEach(i => i.Refresh()); } }

        public void SetPopupContextMenu(Control control, PopupMenu menu) { control.ContextMenuStrip = menu.Strip; }
        /// <summary>
        /// Empty in this stub; in DevExpress, BeginUpdate and EndUpdate hold back layout until the
        /// update ends.
        /// </summary>
        public void BeginUpdate() { }
        public void EndUpdate() { }
        public void BeginInit() { }

        public void EndInit()
        {
            Items.ForEach(i => i.Manager = this);
            BarDockControl dock = DockControls.FirstOrDefault();
            if (dock == null)
                return;
            dock.Dock = DockStyle.Top;
            dock.AutoSize = true;
            // Only bars docked at the top are built in this stub; DockRow, DockCol and OptionsBar
            // are ignored.
            foreach (Bar bar in Bars.Where(b => b.DockStyle == BarDockStyle.Top))
            {
                ToolStrip strip = new ToolStrip { Name = bar.BarName, Text = bar.Text, Dock = DockStyle.Top, ShowItemToolTips = true };
                LinkPersistInfo.Fill(strip, bar.LinksPersistInfo, false);
                dock.Controls.Add(strip);
            }
        }
    }
}
