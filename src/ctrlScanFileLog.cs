/*
 * Shows the scan files addressed to the logged-in contact in a multi-select tree list and runs the
 * actions on them. The shared tree list loads only after the control has fully painted, and it
 * calls back through the host members. InitArgs starts a load worker, GetDataTable and GetDataRow
 * shape each row, and AfterInit sets captions and menu states and creates a count worker. Module
 * events add rows for new scans and queue their downloads, drop removed scans, reload after a
 * fresh login, and apply updates raised elsewhere. Focus changes feed the preview panel,
 * downloading the file first when it is not valid on disk. The toolbar and context-menu items all
 * go to worker objects through one click handler.
 */
using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using System.Collections.Generic;
using System.Diagnostics;
using log4net;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraBars;
using DevExpress.Utils.Drawing;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Property;
using PELDEBEX.ServerCluster.License;
using PELDEBEX.ServerCluster.Scan;
using IOPath = System.IO.Path;
using TabPage = PELDEBEX.Client.Framework.Main.NewItemPanel.TabPage;
using PELDEBEX.Client.Global;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Default.Types;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Attributes;
using PELDEBEX.Client.Framework.BaseWorker;
using PELDEBEX.Client.Framework.Background.EventArgs;
using PELDEBEX.Client.Framework.Background.Types;
using PELDEBEX.Client.Framework.Main.PreviewPanel.EventArgs;
using PELDEBEX.Client.Framework.Main.NewItemPanel;
using PELDEBEX.Client.Framework.Scan.LogPanel.EventArgs;
using PELDEBEX.Client.Framework.Scan.Preview.EventArgs;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Library.CommonLibrary;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Library.BaseWorker;
using PELDEBEX.Client.Icon;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Config;

namespace PELDEBEX.Client.Scan.LogPanel
{
    /// <summary>
    /// The control is the host that the generic tree list calls back into, and NewScanEventArgs is
    /// the item type for every row, lookup, selection and worker in it.
    /// </summary>
    [Module("Scan.LogPanel.Modules.ctrlScanFileLog")]
    public sealed class ctrlScanFileLog: BaseUserControl, ITreeListHost<NewScanEventArgs> {
        /// <summary>
        /// Resolves the declaring type at run time, so the logger is named after this class.
        /// </summary>
        private static readonly ILog m_logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Returned by the LogFile property to the tree list; it is a bare file name with no
        /// directory part.
        /// </summary>
        private const string LogFileName = "scan_list.dat";
        
        private BarManager m_barManager;
        private Bar m_barMain;
        private BarButtonItem m_mnuOpen;
        private BarButtonItem m_mnuCopy;
        private BarButtonItem m_mnuRemove;
        private BarButtonItem m_mnuPopulate;
        private BarDockControl barDockControlTop;
        private BarDockControl barDockControlBottom;
        private BarDockControl barDockControlLeft;
        private BarDockControl barDockControlRight;
        private BarButtonItem m_mnuMarkRead;
        private BarButtonItem m_mnuMarkUnread;
        private DevExpress.XtraEditors.Repository.RepositoryItemProgressBar m_progressBar;
        private DevExpress.Utils.ToolTipController m_toolTipController;
        /// <summary>
        /// The one list control that every handler, worker and host method here works on.
        /// </summary>
        private ctrlBaseTreeList<NewScanEventArgs> m_lvwList;
        private DevExpress.XtraBars.PopupMenu m_ppuMain;
        private BarButtonItem m_mnuComment;
        /// <summary>
        /// Created only in AfterInit, and reset in RefreshData after each reload.
        /// </summary>
        private CountWorker<NewScanEventArgs> m_countWorker;

        /// <summary>
        /// Positions in the shared icon list, filled in InitControls. GetDataRow picks one of the
        /// four file indices for each row, and the column-header handler draws the header index.
        /// </summary>
        private int m_indexBusinessCardFile;
        private int m_indexScanFile;
        private int m_indexBusinessCardFileWithComment;
        private int m_indexScanFileWithComment;
        private int m_indexScanHeader;

        /// <summary>
        /// Created and run in InitArgs, then reused by RefreshData for each reload without making a
        /// new instance.
        /// </summary>
        private LoadWorker m_loadWorker;

        /// <summary>
        /// Owns the bar manager, the tooltip controller and the popup menu, so Dispose releases
        /// them together.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        
        public ctrlScanFileLog()
        {
            // Designer setup must come first, because the later steps set images, captions and
            // handlers on the controls it creates.
            InitializeComponent();

            InitControls();
            InitEvents();

            // Subscribes to module events; DisposeModule removes the same preview-panel
            // subscription and the same four default-module subscriptions.
            RegisterHandlers();
        }

        #region Component Designer generated code
        /// <summary>
        /// Designer-generated layout. InitControls and SetMenuCaption later replace the icons,
        /// captions and hints set here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_barManager = new DevExpress.XtraBars.BarManager(this.components);
            this.m_barMain = new DevExpress.XtraBars.Bar();
            this.m_mnuOpen = new DevExpress.XtraBars.BarButtonItem();
            this.m_mnuCopy = new DevExpress.XtraBars.BarButtonItem();
            this.m_mnuRemove = new DevExpress.XtraBars.BarButtonItem();
            this.m_mnuPopulate = new DevExpress.XtraBars.BarButtonItem();
            this.m_mnuComment = new DevExpress.XtraBars.BarButtonItem();
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.m_mnuMarkRead = new DevExpress.XtraBars.BarButtonItem();
            this.m_mnuMarkUnread = new DevExpress.XtraBars.BarButtonItem();
            this.m_progressBar = new DevExpress.XtraEditors.Repository.RepositoryItemProgressBar();
            this.m_toolTipController = new DevExpress.Utils.ToolTipController(this.components);
            this.m_lvwList = new PELDEBEX.Library.BaseTreeList.ctrlBaseTreeList<NewScanEventArgs>();
            this.m_ppuMain = new DevExpress.XtraBars.PopupMenu(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.m_barManager)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_progressBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_lvwList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_ppuMain)).BeginInit();
            this.SuspendLayout();
            // 
            // m_barManager
            // 
            this.m_barManager.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
            this.m_barMain});
            this.m_barManager.DockControls.Add(this.barDockControlTop);
            this.m_barManager.DockControls.Add(this.barDockControlBottom);
            this.m_barManager.DockControls.Add(this.barDockControlLeft);
            this.m_barManager.DockControls.Add(this.barDockControlRight);
            this.m_barManager.Form = this;
            this.m_barManager.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.m_mnuOpen,
            this.m_mnuRemove,
            this.m_mnuMarkRead,
            this.m_mnuMarkUnread,
            this.m_mnuCopy,
            this.m_mnuPopulate,
            this.m_mnuComment});
            this.m_barManager.MaxItemId = 10;
            this.m_barManager.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.m_progressBar});
            this.m_barManager.ToolTipController = this.m_toolTipController;
            // 
            // m_barMain
            // 
            this.m_barMain.BarName = "Main";
            this.m_barMain.CanDockStyle = DevExpress.XtraBars.BarCanDockStyle.Top;
            this.m_barMain.DockCol = 0;
            this.m_barMain.DockRow = 0;
            this.m_barMain.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.m_barMain.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(DevExpress.XtraBars.BarLinkUserDefines.PaintStyle, this.m_mnuOpen, "", true, true, true, 0, null, DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph),
            new DevExpress.XtraBars.LinkPersistInfo(DevExpress.XtraBars.BarLinkUserDefines.PaintStyle, this.m_mnuCopy, "", true, true, true, 0, null, DevExpress.XtraBars.BarItemPaintStyle.Standard),
            new DevExpress.XtraBars.LinkPersistInfo(DevExpress.XtraBars.BarLinkUserDefines.PaintStyle, this.m_mnuRemove, "", true, true, true, 0, null, DevExpress.XtraBars.BarItemPaintStyle.Standard),
            new DevExpress.XtraBars.LinkPersistInfo(DevExpress.XtraBars.BarLinkUserDefines.PaintStyle, this.m_mnuPopulate, "", true, true, true, 0, null, DevExpress.XtraBars.BarItemPaintStyle.Standard),
            new DevExpress.XtraBars.LinkPersistInfo(DevExpress.XtraBars.BarLinkUserDefines.PaintStyle, this.m_mnuComment, "", true, true, true, 0, null, DevExpress.XtraBars.BarItemPaintStyle.Standard)});
            this.m_barMain.OptionsBar.DisableClose = true;
            this.m_barMain.OptionsBar.DisableCustomization = true;
            this.m_barMain.OptionsBar.RotateWhenVertical = false;
            this.m_barMain.OptionsBar.UseWholeRow = true;
            this.m_barMain.Text = "Main";
            // 
            // m_mnuOpen
            // 
            this.m_mnuOpen.Caption = "&Open";
            this.m_mnuOpen.Hint = "Open";
            this.m_mnuOpen.Id = 2;
            this.m_mnuOpen.Name = "m_mnuOpen";
            // 
            // m_mnuCopy
            // 
            this.m_mnuCopy.Caption = "&Copy";
            this.m_mnuCopy.Id = 6;
            this.m_mnuCopy.Name = "m_mnuCopy";
            // 
            // m_mnuRemove
            // 
            this.m_mnuRemove.Caption = "&Delete";
            this.m_mnuRemove.Hint = "Delete";
            this.m_mnuRemove.Id = 3;
            this.m_mnuRemove.Name = "m_mnuRemove";
            // 
            // m_mnuPopulate
            // 
            this.m_mnuPopulate.Caption = "&Populate";
            this.m_mnuPopulate.Hint = "Populate a new entity";
            this.m_mnuPopulate.Id = 8;
            this.m_mnuPopulate.Name = "m_mnuPopulate";
            // 
            // m_mnuComment
            // 
            this.m_mnuComment.Caption = "Co&mment";
            this.m_mnuComment.Id = 9;
            this.m_mnuComment.Name = "m_mnuComment";
            // 
            // m_mnuMarkRead
            // 
            this.m_mnuMarkRead.Caption = "Mark as &Read";
            this.m_mnuMarkRead.Id = 5;
            this.m_mnuMarkRead.Name = "m_mnuMarkRead";
            // 
            // m_mnuMarkUnread
            // 
            this.m_mnuMarkUnread.Caption = "Mark as &Unread";
            this.m_mnuMarkUnread.Id = 6;
            this.m_mnuMarkUnread.Name = "m_mnuMarkUnread";
            // 
            // m_progressBar
            // 
            this.m_progressBar.Name = "m_progressBar";
            // 
            // m_lvwList
            // 
            this.m_lvwList.Appearance.Empty.BackColor = System.Drawing.Color.FromArgb(236, 246, 255);
            this.m_lvwList.Appearance.Empty.Options.UseBackColor = true;
            this.m_lvwList.Appearance.EvenRow.BackColor = System.Drawing.Color.FromArgb(236, 246, 255);
            this.m_lvwList.Appearance.EvenRow.BorderColor = System.Drawing.Color.FromArgb(236, 246, 255);
            this.m_lvwList.Appearance.EvenRow.ForeColor = System.Drawing.Color.Black;
            this.m_lvwList.Appearance.EvenRow.Options.UseBackColor = true;
            this.m_lvwList.Appearance.EvenRow.Options.UseBorderColor = true;
            this.m_lvwList.Appearance.EvenRow.Options.UseForeColor = true;
            this.m_lvwList.Appearance.FocusedCell.BackColor = System.Drawing.Color.White;
            this.m_lvwList.Appearance.FocusedCell.ForeColor = System.Drawing.Color.Black;
            this.m_lvwList.Appearance.FocusedCell.Options.UseBackColor = true;
            this.m_lvwList.Appearance.FocusedCell.Options.UseForeColor = true;
            this.m_lvwList.Appearance.FocusedRow.BackColor = System.Drawing.Color.FromArgb(38, 109, 189);
            this.m_lvwList.Appearance.FocusedRow.BorderColor = System.Drawing.Color.FromArgb(59, 139, 206);
            this.m_lvwList.Appearance.FocusedRow.ForeColor = System.Drawing.Color.White;
            this.m_lvwList.Appearance.FocusedRow.Options.UseBackColor = true;
            this.m_lvwList.Appearance.FocusedRow.Options.UseBorderColor = true;
            this.m_lvwList.Appearance.FocusedRow.Options.UseForeColor = true;
            this.m_lvwList.Appearance.FooterPanel.BackColor = System.Drawing.Color.FromArgb(104, 184, 251);
            this.m_lvwList.Appearance.FooterPanel.BorderColor = System.Drawing.Color.FromArgb(104, 184, 251);
            this.m_lvwList.Appearance.FooterPanel.ForeColor = System.Drawing.Color.Black;
            this.m_lvwList.Appearance.FooterPanel.Options.UseBackColor = true;
            this.m_lvwList.Appearance.FooterPanel.Options.UseBorderColor = true;
            this.m_lvwList.Appearance.FooterPanel.Options.UseForeColor = true;
            this.m_lvwList.Appearance.GroupButton.BackColor = System.Drawing.Color.FromArgb(104, 184, 251);
            this.m_lvwList.Appearance.GroupButton.BorderColor = System.Drawing.Color.FromArgb(104, 184, 251);
            this.m_lvwList.Appearance.GroupButton.Options.UseBackColor = true;
            this.m_lvwList.Appearance.GroupButton.Options.UseBorderColor = true;
            this.m_lvwList.Appearance.GroupFooter.BackColor = System.Drawing.Color.FromArgb(170, 216, 254);
            this.m_lvwList.Appearance.GroupFooter.BorderColor = System.Drawing.Color.FromArgb(170, 216, 254);
            this.m_lvwList.Appearance.GroupFooter.ForeColor = System.Drawing.Color.Black;
            this.m_lvwList.Appearance.GroupFooter.Options.UseBackColor = true;
            this.m_lvwList.Appearance.GroupFooter.Options.UseBorderColor = true;
            this.m_lvwList.Appearance.GroupFooter.Options.UseForeColor = true;
            this.m_lvwList.Appearance.HideSelectionRow.BackColor = System.Drawing.Color.FromArgb(105, 170, 225);
            this.m_lvwList.Appearance.HideSelectionRow.BorderColor = System.Drawing.Color.FromArgb(83, 155, 215);
            this.m_lvwList.Appearance.HideSelectionRow.ForeColor = System.Drawing.Color.FromArgb(236, 246, 255);
            this.m_lvwList.Appearance.HideSelectionRow.Options.UseBackColor = true;
            this.m_lvwList.Appearance.HideSelectionRow.Options.UseBorderColor = true;
            this.m_lvwList.Appearance.HideSelectionRow.Options.UseForeColor = true;
            this.m_lvwList.Appearance.HorzLine.BackColor = System.Drawing.Color.FromArgb(104, 184, 251);
            this.m_lvwList.Appearance.HorzLine.Options.UseBackColor = true;
            this.m_lvwList.Appearance.OddRow.BackColor = System.Drawing.Color.FromArgb(247, 251, 255);
            this.m_lvwList.Appearance.OddRow.BorderColor = System.Drawing.Color.FromArgb(247, 251, 255);
            this.m_lvwList.Appearance.OddRow.ForeColor = System.Drawing.Color.Black;
            this.m_lvwList.Appearance.OddRow.Options.UseBackColor = true;
            this.m_lvwList.Appearance.OddRow.Options.UseBorderColor = true;
            this.m_lvwList.Appearance.OddRow.Options.UseForeColor = true;
            this.m_lvwList.Appearance.Preview.ForeColor = System.Drawing.Color.FromArgb(83, 155, 215);
            this.m_lvwList.Appearance.Preview.Options.UseForeColor = true;
            this.m_lvwList.Appearance.Row.BackColor = System.Drawing.Color.FromArgb(247, 251, 255);
            this.m_lvwList.Appearance.Row.ForeColor = System.Drawing.Color.Black;
            this.m_lvwList.Appearance.Row.Options.UseBackColor = true;
            this.m_lvwList.Appearance.Row.Options.UseForeColor = true;
            this.m_lvwList.Appearance.SelectedRow.BackColor = System.Drawing.Color.FromArgb(83, 155, 215);
            this.m_lvwList.Appearance.SelectedRow.ForeColor = System.Drawing.Color.White;
            this.m_lvwList.Appearance.SelectedRow.Options.UseBackColor = true;
            this.m_lvwList.Appearance.SelectedRow.Options.UseForeColor = true;
            this.m_lvwList.Appearance.TreeLine.BackColor = System.Drawing.Color.FromArgb(59, 133, 195);
            this.m_lvwList.Appearance.TreeLine.Options.UseBackColor = true;
            this.m_lvwList.Appearance.VertLine.BackColor = System.Drawing.Color.FromArgb(104, 184, 251);
            this.m_lvwList.Appearance.VertLine.Options.UseBackColor = true;
            this.m_lvwList.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.m_lvwList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_lvwList.EnableKeyEvents = false;
            this.m_lvwList.EnableHighlight = false;
            this.m_lvwList.IfLoading = false;
            this.m_lvwList.Location = new System.Drawing.Point(0, 0);
            this.m_lvwList.Name = "m_lvwList";
            this.m_lvwList.OptionsBehavior.AutoMoveRowFocus = true;
            this.m_lvwList.OptionsBehavior.Editable = false;
            this.m_lvwList.OptionsBehavior.MoveOnEdit = false;
            this.m_lvwList.OptionsBehavior.ResizeNodes = false;
            this.m_lvwList.OptionsMenu.EnableColumnMenu = false;
            this.m_lvwList.OptionsMenu.EnableFooterMenu = false;
            this.m_lvwList.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.m_lvwList.OptionsSelection.MultiSelect = true;
            this.m_lvwList.OptionsView.AutoCalcPreviewLineCount = true;
            this.m_lvwList.OptionsView.EnableAppearanceEvenRow = true;
            this.m_lvwList.OptionsView.EnableAppearanceOddRow = true;
            this.m_lvwList.OptionsView.ShowButtons = false;
            this.m_lvwList.OptionsView.ShowFocusedFrame = false;
            this.m_lvwList.OptionsView.ShowIndicator = false;
            this.m_lvwList.OptionsView.ShowPreview = true;
            this.m_lvwList.OptionsView.ShowRoot = false;
            this.m_lvwList.OptionsView.ShowVertLines = false;
            this.m_lvwList.ShowButtonMode = DevExpress.XtraTreeList.ShowButtonModeEnum.ShowForFocusedCell;
            this.m_lvwList.Size = new System.Drawing.Size(488, 256);
            this.m_lvwList.TabIndex = 9;
            // 
            // m_ppuMain
            // 
            this.m_ppuMain.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.m_mnuOpen),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_mnuCopy),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_mnuRemove),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_mnuPopulate, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_mnuMarkRead, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_mnuMarkUnread),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_mnuComment, true)});
            this.m_ppuMain.Manager = this.m_barManager;
            this.m_ppuMain.Name = "m_ppuMain";
            // 
            // ctrlScanFileLog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_lvwList);
            this.Controls.Add(this.barDockControlTop);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Name = "ctrlScanFileLog";
            this.Size = new System.Drawing.Size(488, 256);
            ((System.ComponentModel.ISupportInitialize)(this.m_barManager)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_progressBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_lvwList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_ppuMain)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        private void InitControls()
        {
            // Layout is suspended while icons and options change, then resumed without forcing a
            // layout pass.
            SuspendLayout();

            // Bar item image indices point into this shared list, so they are only valid against
            // ControlIconList.ImageList.
            m_barManager.Images = ControlIconList.ImageList;
            m_mnuOpen.ImageIndex = ControlIconList.Open;
            m_mnuRemove.ImageIndex = ControlIconList.Remove;
            m_mnuPopulate.ImageIndex = ControlIconList.Star;
            // Row icons are stored as indices rather than images, so GetDataRow can choose one for
            // each row by file type and comment state.
            m_indexScanFile = ControlIconList.Scan;
            m_indexBusinessCardFile = ControlIconList.BusinessCard;
            m_indexScanFileWithComment = ControlIconList.ScanComment;
            m_indexBusinessCardFileWithComment = ControlIconList.BusinessCardComment;
            m_indexScanHeader = ControlIconList.File;
            m_mnuCopy.ImageIndex = ControlIconList.Copy;
            m_mnuComment.ImageIndex = ControlIconList.Comment;

            // Turns back on the highlight and key handling that the designer left off; the
            // handlers for the list's key and highlight events are wired in InitEvents.
            m_lvwList.EnableHighlight = true;
            m_lvwList.EnableKeyEvents = true;

            // Right-clicking the list shows the popup menu. It links to the same bar items as the
            // toolbar, so both routes reach menu_ItemClick.
            m_barManager.SetPopupContextMenu(m_lvwList, m_ppuMain);

            // Nodes can be dragged out of the list, but nothing can be dropped onto it.
            m_lvwList.OptionsBehavior.DragNodes = true;            
            m_lvwList.AllowDrop = false;

            // Captions and hints come from the language service and override the designer text;
            // ChangeUILanguage runs the same two calls again.
            SetMenuCaption();
            SetMenuHint();

            ResumeLayout(false);
        }

        private void InitEvents()
        {
            // The list loads its data only after the control is fully painted, not in the
            // constructor.
            this.FullyPainted += new EventHandler(ctrlScanFileLog_FullyPainted);

            // Focus changes drive the preview, and selection changes drive which menu items are
            // enabled.
            m_lvwList.AsyncFocusedNodeChanged += new ctrlBaseTreeList<NewScanEventArgs>.FocusedNodeChangedDlg(m_lvwList_AsyncFocusedArgsChanged);
            m_lvwList.AsyncSelectionChanged += new ctrlBaseTreeList<NewScanEventArgs>.SelectionChangedDlg(m_lvwList_SelectionChanged);
            m_lvwList.CustomDrawColumnHeader += new CustomDrawColumnHeaderEventHandler(m_lvwList_CustomDrawColumnHeader);

            m_lvwList.KeyOpen += new ctrlBaseTreeList<NewScanEventArgs>.NodeEventDlg(m_lvwList_KeyOpen);
            m_lvwList.KeyDelete += new ctrlBaseTreeList<NewScanEventArgs>.NodeEventDlg(m_lvwList_KeyDelete);
            m_lvwList.NodesHighlighted += new ctrlBaseTreeList<NewScanEventArgs>.NodeEventDlg(m_lvwList_NodesHighlighted);

            // Every menu item shares one click handler, which branches on the clicked item.
            m_mnuOpen.ItemClick += new ItemClickEventHandler(menu_ItemClick);
            m_mnuRemove.ItemClick += new ItemClickEventHandler(menu_ItemClick);
            m_mnuMarkRead.ItemClick += new ItemClickEventHandler(menu_ItemClick);
            m_mnuMarkUnread.ItemClick += new ItemClickEventHandler(menu_ItemClick);
            m_mnuPopulate.ItemClick += new ItemClickEventHandler(menu_ItemClick);
            m_mnuCopy.ItemClick += new ItemClickEventHandler(menu_ItemClick);
            m_mnuComment.ItemClick += new ItemClickEventHandler(menu_ItemClick);

            // Dispose removes this handler again, since the static service would otherwise still
            // hold a reference to the control.
            LanguageService.OnLanguageChanged += new LanguageChangedDlg(LanguageService_OnLanguageChanged);
        }

        #region Overrides
        private void ctrlScanFileLog_FullyPainted(object sender, EventArgs e)
        {
            // Passes this control as the ITreeListHost that the list calls back into.
            m_lvwList.LoadData(this);
        }

        public override void RegisterHandlers()
        {
            // The base registration runs first, then this module adds its own handlers.
            base.RegisterHandlers();

            //add supported events
            Events.AddSupportedEvent("Main.PreviewPanel.Modules.ctrlPreview", "Main.PreviewPanel.EventKeys.PreviewPanelCreated", new EventModuleHandler(OnPanelCreated));

            // Handlers registered on the default module receive application-wide event keys, and
            // each of them returns null as its result.
            ModuleInfoCollection.DefaultModule.AddSupportedEvent("Scan.LogPanel.EventKeys.NewFileScan", new EventModuleHandler(OnNewFile));
            ModuleInfoCollection.DefaultModule.AddSupportedEvent("Scan.LogPanel.EventKeys.RemoveFileScan", new EventModuleHandler(OnRemoveFile));
            ModuleInfoCollection.DefaultModule.AddSupportedEvent("Default.EventKeys.ConnectionStatus", new EventModuleHandler(OnConnectionStatus));
            ModuleInfoCollection.DefaultModule.AddSupportedEvent("Default.EventKeys.ItemUpdated", new EventModuleHandler(OnItemUpdated));
        }
        #endregion

        #region ITreeListHost<NewScanEventArgs>
        /// <summary>
        /// Gives the list to code that holds only the host interface.
        /// </summary>
        public ctrlBaseTreeList<NewScanEventArgs> TreeList
        {
            get { return m_lvwList; }
        }

        /// <summary>
        /// The file name the list uses for its stored entries.
        /// </summary>
        public string LogFile
        {
            get { return LogFileName; }
        }

        /// <summary>
        /// Creates the load worker that later reloads reuse, and runs it. A failure is logged and
        /// shown with the full exception text, not thrown to the list.
        /// </summary>
        public void InitArgs()
        {
            try
            {
                m_loadWorker = new LoadWorker(this);
                // The first flag is true only on this initial load; RefreshData passes false in
                // that place.
                m_loadWorker.Run(true, true, false, Global.Global.FrmMain);
            }
            catch (Exception ex)
            {
                m_logger.Error(String.Format("Failed to load '{0}' list!", ItemType.Scan.ToString().ToLower()), ex);
                PELDEBEXMessageBox.Show(String.Format("Failed to load '{0}' list!\r\n{1}", ItemType.Scan.ToString().ToLower(), ex.ToString()));
            }
        }

        /// <summary>
        /// Runs after loading. It refreshes the filter, sets localized column captions and menu
        /// states, creates the count worker and focuses the top row, reporting any failure the same
        /// way InitArgs does.
        /// </summary>
        public void AfterInit()
        {
            try
            {
                SetDataFilter();

                SetColName();
                SetButtons();

                // The count worker is bound to the scan item type and to this list.
                m_countWorker = new CountWorker<NewScanEventArgs>(ItemType.Scan, m_lvwList);

                m_lvwList.MoveFocusToTop();
            }
            catch (System.Exception ex)
            {
                m_logger.Error(String.Format("Failed to load '{0}' list!", ItemType.Scan.ToString().ToLower()), ex);
                PELDEBEXMessageBox.Show(String.Format("Failed to load '{0}' list!\r\n{1}", ItemType.Scan.ToString().ToLower(), ex.ToString()));
            }
        }

        /// <summary>
        /// Fills one row for a log item, using the column names created by GetDataTable. It always
        /// returns true, so no item is ever rejected here.
        /// </summary>
        public bool GetDataRow(NewScanEventArgs log, DataRow row)
        {
            row["UID"] = log.UID;
            row["ParentID"] = log.ParentID;
            row["ImageIndex"] = log.ImageIndex;

            // Example: a business card with a non-empty CommentId gets the
            // business-card-with-comment icon, and a plain scan with an empty CommentId gets the
            // plain scan icon.
            int index;
            if (log.Scan.ScanFileType == ScanType.BusinessCard)
                index = (log.CommentId != Guid.Empty) ? m_indexBusinessCardFileWithComment : m_indexBusinessCardFile;
            else
                index = (log.CommentId != Guid.Empty) ? m_indexScanFileWithComment : m_indexScanFile;
            
            // The cell holds the Image object itself, taken from the shared list by index, and the
            // Scan column's picture editor shows it.
            row["Scan"] = ControlIconList.ImageList.Images[index];
            row["Subject"] = log.Scan.FileName;
            // Size is stored as formatted text from Format.FormatSize, not as a number.
            row["Size"] = Format.FormatSize(log.Scan.FileSize);
            // Transfer time is converted to local time before display; CustomizeColumns sets this
            // column to sort descending.
            row["TransferTime"] = log.Scan.TransferTime.ToLocalTime();

            return true;
        }

        public DataTable GetDataTable()
        {
            DataTable table = new DataTable("ScanLog");
            // UID is the primary key, so two items with the same UID cannot both be rows in the
            // table.
            table.PrimaryKey = new DataColumn[] { table.Columns.Add("UID", typeof(string)) };//Common.Entity.UID
            table.Columns.Add("ParentID", typeof(string));
            table.Columns.Add("ImageIndex", typeof(int));
            table.Columns.Add("Scan", typeof(Image));
            table.Columns.Add("Subject", typeof(String)); //Common.Entity.Subject
            table.Columns.Add("Size", typeof(String)); //Common.Entity.Size
            table.Columns.Add("TransferTime", typeof(DateTime)); //Common.Entity.TransferTime
            
            return table;
        }

        public void CustomizeColumns()
        {
            // The Scan column shows the row icon, clipped, in a fixed 20-pixel column that cannot
            // be edited, focused, moved, resized or sorted. Its blank caption leaves room for the
            // header icon drawn in m_lvwList_CustomDrawColumnHeader.
            DevExpress.XtraEditors.Repository.RepositoryItemPictureEdit picScan = new DevExpress.XtraEditors.Repository.RepositoryItemPictureEdit();
            picScan.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            picScan.SizeMode = DevExpress.XtraEditors.Controls.PictureSizeMode.Clip;
            picScan.Name = "picScan";

            m_lvwList.Columns["Scan"].ColumnEdit = picScan;
            m_lvwList.Columns["Scan"].Caption = " ";
            m_lvwList.Columns["Scan"].Width = 20;
            m_lvwList.Columns["Scan"].OptionsColumn.AllowEdit = false;
            m_lvwList.Columns["Scan"].OptionsColumn.AllowFocus = false;
            m_lvwList.Columns["Scan"].OptionsColumn.AllowMove = false;
            m_lvwList.Columns["Scan"].OptionsColumn.AllowMoveToCustomizationForm = false;
            m_lvwList.Columns["Scan"].OptionsColumn.AllowSize = false;
            m_lvwList.Columns["Scan"].OptionsColumn.AllowSort = false;
            m_lvwList.Columns["Scan"].OptionsColumn.FixedWidth = true;            
            m_lvwList.Columns["Scan"].OptionsColumn.ReadOnly = true;
            m_lvwList.Columns["Scan"].OptionsColumn.ShowInCustomizationForm = false;
            
            m_lvwList.Columns["Subject"].Width = 200;
            m_lvwList.Columns["Size"].Width = 20;
            m_lvwList.Columns["TransferTime"].Format.FormatType = DevExpress.Utils.FormatType.DateTime;
            // The "g" format gives the current culture's short date followed by its short time.
            m_lvwList.Columns["TransferTime"].Format.FormatString = "g";
            // The newest transfers sort first.
            m_lvwList.Columns["TransferTime"].SortOrder = SortOrder.Descending;
        }

        /// <summary>
        /// Every item is shown; this host hides none.
        /// </summary>
        public bool IsArgsVisible(NewScanEventArgs args)
        {
            return true;
        }

        /// <summary>
        /// Filtering is turned off for this list.
        /// </summary>
        public bool IsFilteringAllowed()
        {
            return false;
        }
        #endregion

        #region Data methodss
        /// <summary>
        /// Handles a batch of new scans. Each scan whose ToId matches the logged-in contact gets a
        /// row and its own download request to the background manager's ScanLoader; scans for other
        /// contacts are skipped.
        /// </summary>
        private EventArgs OnNewFile(string key, object sender, EventArgs e)
        {
            int count = 0;
            // The cast throws on any other argument type, so this event key must be raised with
            // ScanEventArgs.
            ScanEventArgs args = (ScanEventArgs)e;
            foreach (ScanLong item in args.Scan)
            {
                if (item.Scan.ToId == Global.Global.LoginContactId)
                {
                    count++;

                    NewScanEventArgs log = new NewScanEventArgs(item.Scan);
                    // The row is added at once; the file itself is fetched by the queued request,
                    // which carries the list and this log object.
                    m_lvwList.AddArgs(log);

                    List<RequestInfo> requests = new List<RequestInfo>();
                    requests.Add(new RequestInfo(m_lvwList, RequestType.ItemDownload, ItemType.Scan, log.Scan.Id, null, log));

                    // Each matching scan is queued in its own call, with a one-item request list.
                    Actions.PerformAction("Background.Modules.BackgroundManager", "Background.SupportedKeys.AddRequests", "ScanLoader", new RequestEventArgs(requests));
                }
            }
            return null;
        }
        /// <summary>
        /// Removes the row for a deleted scan and then deletes its local file. An error while
        /// deleting the file is only logged, and the row stays removed.
        /// </summary>
        private EventArgs OnRemoveFile(string key, object sender, EventArgs e)
        {
            RemoveScanArgs args = (RemoveScanArgs)e;
            Guid id = args.ScanItemId;

            try
            {
                Cursor.Current = Cursors.WaitCursor;

                // The scan id is converted to the list's key with NewScanEventArgs.GetId before
                // the lookup.
                NewScanEventArgs scanNode = m_lvwList.FindArgs(NewScanEventArgs.GetId(id));

                m_lvwList.RemoveArgs(scanNode);
                try
                {
                    System.IO.File.Delete(scanNode.BinaryFilePath);
                }
                catch (Exception ex)
                {
                    m_logger.Error(ex);
                }                
            }
            finally
            {
                // Restores the default cursor even if the lookup or the removal throws.
                Cursor.Current = Cursors.Default;
            }

            return null;
        }

        private EventArgs OnConnectionStatus(string key, object sender, EventArgs e)
        {
            ConnectionStatusEventArgs args = (ConnectionStatusEventArgs)e;


            // Only the LoggedIn2 status triggers a reload; every other status returns at once.
            if (args.Connected != ConnectionStatus.LoggedIn2)
                return null;

            m_logger.DebugFormat("Reloading {0} list...", "scan");

            // The progress form is optional; when it is present, it gets one localized step naming
            // the scan list.
            if (args.FrmProgress != null)
                args.FrmProgress.step(String.Format(LanguageService.GetString("Progress.Relogin.4"), "scan"));

            // The reload is posted to the control's UI thread with BeginInvoke, so this handler
            // returns without waiting for it.
            this.BeginInvoke((MethodInvoker)delegate
            {
                RefreshData();                
            });

            return null;
        }

        private EventArgs OnItemUpdated(string key, object sender, EventArgs e)
        {
            // Updates that this list raised itself are ignored, so an update is not applied back
            // to its own source.
            if (sender == m_lvwList)
                return null;

            // The exact-type test rejects update arguments for other item types, and it also
            // rejects subclasses.
            if (e.GetType() != typeof(ItemUpdatedEventArgs<NewScanEventArgs>))
                return null;

            ItemUpdatedEventArgs<NewScanEventArgs> args = (ItemUpdatedEventArgs<NewScanEventArgs>)e;
            for (int i = 0; i < args.Args.Count; i++)
            {
                NewScanEventArgs pass = args.Args[i];
                // Updates for items that are not in this list are skipped.
                NewScanEventArgs log = m_lvwList.FindArgs(pass.UID);
                if (log == null)
                    continue;

                // Only Known passes true as UpdateArgs' first flag, and only Comment passes true
                // as the second. CommentId is also what GetDataRow uses to pick the comment icon.
                switch (args.Type)
                {
                    case ItemUpdatedType.Comment:
                        log.CommentId = pass.CommentId;
                        m_lvwList.UpdateArgs(log, false, true);
                        break;

                    // A new local file path marks the item as read; the row is updated the same
                    // way whether or not it was already read.
                    case ItemUpdatedType.BinaryFilePath:
                        log.BinaryFilePath = pass.BinaryFilePath;
                        if (!log.IsRead) {
                            log.IsRead = true;
                            m_lvwList.UpdateArgs(log, false, false);
                        } else
                            m_lvwList.UpdateArgs(log, false, false);
                        break;

                    case ItemUpdatedType.Known:
                        log.IsKnown = pass.IsKnown;
                        m_lvwList.UpdateArgs(log, true, false);
                        break;

                    case ItemUpdatedType.Read:
                        log.IsRead = pass.IsRead;
                        m_lvwList.UpdateArgs(log, false, false);
                        break;
                }
            }

            return null;
        }

        /// <summary>
        /// When the scan preview tab page is created, replays focus and selection handling so the
        /// new panel shows the focused item and the menu state is current; other tab pages are
        /// ignored.
        /// </summary>
        private EventArgs OnPanelCreated(string key, object sender, EventArgs e)
        {
            ShowTabPageEventArgs args = (ShowTabPageEventArgs)e;
            if (args.Type != TabPage.ScanPreview)
                return null;

            // Both handlers are called directly with null event arguments, which neither of them
            // reads.
            m_lvwList_AsyncFocusedArgsChanged(this, null);
            m_lvwList_SelectionChanged(this, null);

            return null;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Reloads the list with the existing load worker while IfLoading is set, then resets the
        /// count and focuses the top row. IfLoading is cleared in finally, even when the reload
        /// fails.
        /// </summary>
        private void RefreshData()
        {            
            m_lvwList.IfLoading = true;

            try
            {
                m_loadWorker.Run(false, true, false, Global.Global.FrmMain);
                
                m_countWorker.ResetCount();                
                m_lvwList.MoveFocusToTop();
            }
            catch (Exception ex)
            {
                m_logger.Error(String.Format("Failed to reload '{0}' list!", ItemType.Scan.ToString().ToLower()), ex);
                PELDEBEXMessageBox.Show(String.Format("Failed to reload '{0}' list!\r\n{1}", ItemType.Scan.ToString().ToLower(), ex.ToString()));
            }
            finally
            {
                m_lvwList.IfLoading = false;
            }
        }

        private void SetDataFilter()
        {
            // Reapplies the list's current filter.
            m_lvwList.RefreshFilter();
        }

        /// <summary>
        /// Worked example: with two items selected, one read and one unread, Open, Copy, Delete,
        /// Mark as Read and Mark as Unread are enabled, while Comment and Populate are disabled.
        /// Populate needs exactly one selected business card.
        /// </summary>
        private void SetButtons()
        {
            // BeginUpdate and EndUpdate bracket the changes, and the finally keeps them paired
            // even if a lookup throws.
            m_barManager.BeginUpdate();
            try
            {
                m_mnuComment.Enabled = (m_lvwList.Selection.Count == 1);

                if (m_lvwList.Selection.Count == 0)
                {                    
                    m_mnuRemove.Enabled = m_mnuOpen.Enabled = m_mnuCopy.Enabled = false;                                                                               
                    m_mnuPopulate.Enabled = m_mnuMarkUnread.Enabled = m_mnuMarkRead.Enabled = false;
                }
                else
                {                    
                    m_mnuPopulate.Enabled = false;
                    if (m_lvwList.Selection.Count == 1)
                    {
                        NewScanEventArgs node = m_lvwList.FindArgs(m_lvwList.Selection[0]);
                        if (node.Scan.ScanFileType == ScanType.BusinessCard)
                            m_mnuPopulate.Enabled = true;
                    }
                    
                    m_mnuRemove.Enabled = m_mnuCopy.Enabled = m_mnuOpen.Enabled = true;
                    
                    // Both flags start true, and each selected item clears one of them. Mark as
                    // Read stays enabled while any selected item is unread, and Mark as Unread
                    // while any is read.
                    bool all_read = true;
                    bool all_unread = true;
                    for (int i = 0; i < m_lvwList.Selection.Count; i++)
                    {
                        NewScanEventArgs node = m_lvwList.FindArgs(m_lvwList.Selection[i]);
                        if (node.IsRead)
                            all_unread = false;
                        else
                            all_read = false;
                    }
                    m_mnuMarkRead.Enabled = !all_read;
                    m_mnuMarkUnread.Enabled = !all_unread;
                }

                // Without the View feature the Comment item is hidden; nothing here makes it
                // visible again.
                if (!Global.Global.IsEnabled(ClientFeatureType.View))                
                    m_mnuComment.Visibility = BarItemVisibility.Never;                
            }
            finally
            {
                m_barManager.EndUpdate();
            }
        }        

        /// <summary>
        /// Runs an open worker on the current selection, with the main form. A failure is logged
        /// and shown in an error box with a localized caption.
        /// </summary>
        private void Open()
        {            
            IList<NewScanEventArgs> select_nodes = m_lvwList.SelectionArgs;
            try
            {
                OpenWorker worker = new OpenWorker(m_lvwList);
                worker.Run(select_nodes, true, true, Global.Global.FrmMain);
            }
            catch (Exception ex)
            {
                m_logger.Error("Failed to open items!", ex);
                string caption = LanguageService.GetString("Common.Message.OpenFailed.Caption");
                PELDEBEXMessageBox.Show(this, ex.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }            
        }
        private void Populate()
        {            
            // Uses the first selected item. SetButtons enables Populate only for exactly one
            // business card, so the menu path always has one item here.
            AssociateEventArgs args = new AssociateEventArgs(null, m_lvwList.SelectionArgs[0]);
            Populate(args);
        }

        private void Populate(AssociateEventArgs args)
        {
            try
            {
                // A new worker is created for each run.
                PopulateWorker worker = new PopulateWorker(m_lvwList);
                worker.Run(args, true, true, Global.Global.FrmMain);
            }
            catch (Exception ex)
            {
                m_logger.Error("Failed to poputlate items!", ex);
                string caption = LanguageService.GetString("Common.Message.PopulateFailed.Caption");
                PELDEBEXMessageBox.Show(this, ex.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Same pattern as Open, using a copy worker on the current selection.
        /// </summary>
        private void Copy()
        {
            IList<NewScanEventArgs> select_nodes = m_lvwList.SelectionArgs;
            try
            {
                CopyWorker worker = new CopyWorker(m_lvwList);
                worker.Run(select_nodes, true, true, Global.Global.FrmMain);
            }
            catch (Exception ex)
            {
                m_logger.Error("Failed to copy items!", ex);
                string caption = LanguageService.GetString("Common.Message.CopyFailed.Caption");
                PELDEBEXMessageBox.Show(this, ex.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Asks for confirmation only when the selection size reaches the configured threshold. For
        /// example, with a threshold of 5, deleting four items skips the prompt and deleting five
        /// asks first; any answer other than Yes cancels.
        /// </summary>
        private void Remove()
        {            
            IList<NewScanEventArgs> select_nodes = m_lvwList.SelectionArgs;
            if (select_nodes.Count >= ClientPrompt.Prompt.LogItemsConfirmDelete)
            {
                if (PELDEBEXMessageBox.Show(this, String.Format(LanguageService.GetString("Message.Scan.1"), select_nodes.Count), LanguageService.GetString("Message.Scan.2"),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    return;
            }

            try
            {
                RemoveWorker worker = new RemoveWorker(m_lvwList);
                // Unlike Open and Copy, this worker is run with only the items, not the main form
                // and flags.
                worker.Run(select_nodes);
            }
            catch (Exception ex)
            {
                m_logger.Error("Failed to remove items!", ex);
                string caption = LanguageService.GetString("Common.Message.RemoveFailed.Caption");
                PELDEBEXMessageBox.Show(this, ex.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        
        /// <summary>
        /// Mark as Read removes the highlight (ifRead true passes false) and Mark as Unread adds
        /// it. A single item and a range use different list calls.
        /// </summary>
        private void MarkReadUnread(bool ifRead)
        {            
            IList<NewScanEventArgs> select_nodes = m_lvwList.SelectionArgs;
            if (select_nodes.Count == 1)
                m_lvwList.HighlightArgs(select_nodes[0], !ifRead);
            else
                m_lvwList.HighlightArgsRange(select_nodes, !ifRead);
        }

        /// <summary>
        /// Runs the mark-read worker on the items passed in from the NodesHighlighted event.
        /// </summary>
        private void MarkReadUnread(IList<NewScanEventArgs> args)
        {
            try
            {
                MarkReadWorker worker = new MarkReadWorker(m_lvwList);
                worker.Run(args);
            }
            catch (Exception ex)
            {
                m_logger.Error("Failed to mark read items!", ex);
                string caption = LanguageService.GetString("Common.Message.MarkReadUnreadFailed.Caption");
                PELDEBEXMessageBox.Show(this, ex.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #region Preview
        public enum PostDownloadAction
        {
            Preview,
            Open,
            Copy
        }

        /// <summary>
        /// The item that Preview was last asked to show; the progress handler and the completion
        /// log read it.
        /// </summary>
        private NewScanEventArgs m_previewArgs;
        /// <summary>
        /// Created on demand in Preview and cleared when a download completes.
        /// </summary>
        private DownloadWorker m_previewWorker;

        /// <summary>
        /// Shows the focused item at once when it is null or its file is already valid on disk,
        /// cancelling a running download first. Otherwise it starts an asynchronous download of
        /// that one item and shows it on completion.
        /// </summary>
        private void Preview()
        {
            NewScanEventArgs args = m_lvwList.FocusedArgs;

            m_previewArgs = args;
            if (args == null || Disk.IsValidFile(args.BinaryFilePath))
            {
                if (m_previewWorker != null && m_previewWorker.InProgress)
                    m_previewWorker.Cancel();

                _Preview(args);
            }
            else
            {
                // The worker and its three handlers are set up only when none exists; if one
                // exists, BeginRun is called on it for the new item.
                if (m_previewWorker == null)
                {
                    m_previewWorker = new DownloadWorker(m_lvwList);
                    m_previewWorker.WorkerCompleted += new AsyncWorker<IList<NewScanEventArgs>, IList<NewScanEventArgs>>.WorkerCompletedDelegate(m_previewWorker_WorkerCompleted);
                    m_previewWorker.WorkerException += new AsyncWorker<IList<NewScanEventArgs>, IList<NewScanEventArgs>>.WorkerExceptionDelegate(m_previewWorker_WorkerException);
                    m_previewWorker.WorkerProgress += new AsyncWorker<IList<NewScanEventArgs>, IList<NewScanEventArgs>>.WorkerProgressDelegate(m_previewWorker_WorkerProgress);
                }
                
                try
                {
                    // BeginRun returns without waiting, and the results arrive through the
                    // handlers attached above.
                    m_previewWorker.BeginRun(new List<NewScanEventArgs>() { args }, false, false, null);
                }
                catch (Exception ex)
                {
                    string caption = LanguageService.GetString("Common.Message.PreviewFailed.Caption");
                    PELDEBEXMessageBox.Show(ex.Message, caption);
                }
            }
        }

        void m_previewWorker_WorkerProgress(object sender, long current, long total, string message)
        {
            // Progress goes to the preview panel only for files of at least 50 KB (51,200 bytes);
            // for example, a 20,000-byte file shows no loading progress.
            if (total < 50 * 1024)
                return;

            Actions.PerformAction("Scan.Preview.Modules.ctrlScanPreview", "Scan.Preview.SupportedKeys.Loading", this, new LoadingScanEventArgs(m_previewArgs.Scan.FileName, m_previewArgs.Scan.TransferTime, total, current));
        }

        void m_previewWorker_WorkerException(object sender, Exception ex)
        {
            string caption = LanguageService.GetString("Common.Message.PreviewFailed.Caption");
            PELDEBEXMessageBox.Show(this, ex.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        void m_previewWorker_WorkerCompleted(object sender, bool ifSuccessful, IList<NewScanEventArgs> ret)
        {
            // Clears the worker so the next download creates a fresh one, then runs OnComplete on
            // the UI thread, using BeginInvoke when called from another thread.
            m_previewWorker = null;

            if (this.InvokeRequired)
            {
                // The marshalling delegate is built once and reused for later completions.
                if (m_completeDlg == null)
                    m_completeDlg = new CompleteDelegate(OnComplete);
                this.BeginInvoke(m_completeDlg, ifSuccessful, ret);
            }
            else
                OnComplete(ifSuccessful, ret);
        }

        private delegate void CompleteDelegate(bool ifSuccessful, List<NewScanEventArgs> ret);

        private CompleteDelegate m_completeDlg;
        private void OnComplete(bool ifSuccessful, IList<NewScanEventArgs> ret)
        {
            // A failed download changes nothing. An empty result resets the preview; otherwise the
            // first item is shown.
            if (!ifSuccessful)
                return;

            _Preview(ret.Count == 0 ? null : ret[0]);
        }

        private void _Preview(NewScanEventArgs args)
        {
            // For a business card, the file is XML and the preview gets the TempLoc path of its
            // first card; any other scan previews its own file path. A null item resets the
            // preview panel instead.
            if (args != null)
            {
                m_logger.DebugFormat("onComplete: loading scan '{0}'...", m_previewArgs.BinaryFilePath);

                string scan;
                if (args.Scan.ScanFileType == ScanType.BusinessCard)
                {
                    CardDetail card = PELDEBEX.Library.ClientLibrary.BusinessCard.getCardFromXml(args.BinaryFilePath);
                    scan = card.BusinessCards[0].TempLoc;
                }
                else
                    scan = args.BinaryFilePath;
                
                LoadScanEventArgs le = new LoadScanEventArgs(scan);
                // Load goes straight to the preview module's primary module, found by key, while
                // Reset goes through Actions.
                ModuleInfoCollection.InstanceOf()["Scan.Preview.Modules.ctrlScanPreview"].PrimaryModule.PerformAction("Scan.Preview.SupportedKeys.Load", this, le);
            }
            else
            {
                m_logger.Debug("onComplete: reset calendar...");

                Actions.PerformAction("Scan.Preview.Modules.ctrlScanPreview", "Scan.Preview.SupportedKeys.Reset", this, null);
            }
        }
        #endregion

        private void menu_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Shows a wait cursor around the dispatched action, and in finally restores the cursor
            // that was current before, not the default one.
            Cursor cursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                if (e.Item == m_mnuOpen)
                    Open();
                else if (e.Item == m_mnuRemove)
                    Remove();
                else if (e.Item == m_mnuCopy)
                    Copy();
                else if (e.Item == m_mnuPopulate)
                    Populate();
                else if (e.Item == m_mnuMarkRead)
                    MarkReadUnread(true);
                else if (e.Item == m_mnuMarkUnread)
                    MarkReadUnread(false);
                else if (e.Item == m_mnuComment)
                    ShowComment();
            }
            finally
            {
                Cursor.Current = cursor;
            }
        }

        private void ShowComment()
        {
            // Passes the whole selection, although the Comment item is enabled only when exactly
            // one item is selected.
            IList<NewScanEventArgs> select_nodes = m_lvwList.SelectionArgs;
            try
            {
                CommentWorker worker = new CommentWorker(m_lvwList);
                worker.Run(select_nodes, true, true, Global.Global.FrmMain);
            }
            catch (Exception ex)
            {
                m_logger.Error("Failed to show comment!", ex);
                string caption = LanguageService.GetString("Common.Message.ShowCommentFailed.Caption");
                PELDEBEXMessageBox.Show(this, ex.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }        
        #endregion

        #region Event handlers
        private void m_lvwList_AsyncFocusedArgsChanged(object sender, FocusedNodeChangedEventArgs e)
        {
            // Ignored until the application has finished loading. After that, each focus change
            // logs the focused file path and refreshes the preview.
            if (!Global.Global.IsFinishedLoading)
                return;
                        
            NewScanEventArgs target = m_lvwList.FocusedArgs;
            if(target == null)
                m_logger.Debug("FocusedNodeChanged: null");
            else
                m_logger.DebugFormat("FocusedNodeChanged: '{0}'", target.BinaryFilePath);

            Preview();
        }

        private void m_lvwList_SelectionChanged(object sender, EventArgs e)
        {
            // Every selection change recomputes which menu items are enabled.
            SetButtons();
        }

        private void m_lvwList_KeyOpen(object sender, IList<NewScanEventArgs> objects, KeyEventArgs e)
        {
            Cursor cursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // The keyboard open follows the Open item's enabled state set by SetButtons.
                if (m_mnuOpen.Enabled)
                    Open();
            }
            finally
            {
                Cursor.Current = cursor;
            }
        }

        private void m_lvwList_KeyDelete(object sender, IList<NewScanEventArgs> objects, KeyEventArgs e)
        {
            Cursor cursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // The keyboard delete follows the Delete item's enabled state, and it goes through
                // Remove's confirmation prompt.
                if (m_mnuRemove.Enabled)
                    Remove();
            }
            finally
            {
                Cursor.Current = cursor;
            }
        }

        private void m_lvwList_NodesHighlighted(object sender, IList<NewScanEventArgs> objects, KeyEventArgs e)
        {
            // Copies the event's items into a new list before handing them to the mark-read
            // worker.
            IList<NewScanEventArgs> args = new List<NewScanEventArgs>();
            for (int i = 0; i < objects.Count; i++)
                args.Add(objects[i]);
            MarkReadUnread(args);
        }

        private void m_lvwList_CustomDrawColumnHeader(object sender, CustomDrawColumnHeaderEventArgs e)
        {
            // Only an unsorted Scan column header is custom drawn. The standard header is painted
            // first, then the file icon at the caption's top-left corner, and the event is marked
            // handled; every other header keeps the default drawing.
            if (e.Column == null)
                return;

            if (e.Column.FieldName != "Scan")
                return;

            //if scan column is sorted
            if (e.Column.SortOrder != SortOrder.None)
                return;
            
            e.Painter.DrawObject(e.ObjectArgs);
            e.Graphics.DrawImageUnscaled(ControlIconList.ImageList.Images[m_indexScanHeader], e.CaptionRect.Location);
            e.Handled = true;
        }

        private void LanguageService_OnLanguageChanged(object sender, string newLanguage)
        {            
            // Language changes may arrive on another thread, so when needed the update is posted
            // to the UI thread.
            if (this.InvokeRequired)
                this.BeginInvoke(new ChangeUILanguageDlg(ChangeUILanguage));
            else
                ChangeUILanguage();
        }

        private delegate void ChangeUILanguageDlg();
        /// <summary>
        /// Reapplies all the localized text. Copy and the two mark items get captions but no hint.
        /// </summary>
        private void ChangeUILanguage()
        {
            SetMenuCaption();
            SetMenuHint();
            SetColName();
        }

        private void SetMenuCaption()
        {
            m_mnuRemove.Caption = LanguageService.GetString("Common.Menu.Delete");
            m_mnuCopy.Caption = LanguageService.GetString("Common.Menu.Copy");
            m_mnuOpen.Caption = LanguageService.GetString("Common.Menu.View");
            m_mnuMarkRead.Caption = LanguageService.GetString("Common.Menu.MarkAsRead");
            m_mnuMarkUnread.Caption = LanguageService.GetString("Common.Menu.MarkAsUnread");
            m_mnuPopulate.Caption = LanguageService.GetString("Common.Menu.Populate");
            m_mnuComment.Caption = LanguageService.GetString("Common.Menu.Comment");
        }

        private void SetMenuHint()
        {
            m_mnuOpen.Hint = LanguageService.GetString("Common.Menu.View.Hint");
            m_mnuRemove.Hint = LanguageService.GetString("Common.Menu.Delete.Hint");
            m_mnuPopulate.Hint = LanguageService.GetString("Common.Menu.Populate.Hint");
            m_mnuComment.Hint = LanguageService.GetString("Common.Menu.Comment.Hint");            
        }

        private void SetColName()
        {            
            // The indexer expects the Subject, Size and TransferTime columns built from
            // GetDataTable's columns.
            m_lvwList.Columns["Subject"].Caption = LanguageService.GetString("Common.Entity.Subject");
            m_lvwList.Columns["Size"].Caption = LanguageService.GetString("Common.Entity.Size");
            m_lvwList.Columns["TransferTime"].Caption = LanguageService.GetString("Common.Entity.TransferTime");
        }
        #endregion

        #region IDisposable
        protected override void Dispose(bool disposing)
        {
            // Unhooks the static language handler before disposing the designer components.
            if (disposing)
            {
                // A new delegate over the same method and instance still removes the earlier
                // subscription, because delegate equality compares the target and the method.
                LanguageService.OnLanguageChanged -= new LanguageChangedDlg(LanguageService_OnLanguageChanged);

                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Mirrors RegisterHandlers, removing each subscription with a new delegate built from the
        /// same handler.
        /// </summary>
        protected override void DisposeModule()
        {
            Events.RemoveSupportedEvent("Main.PreviewPanel.Modules.ctrlPreview", "Main.PreviewPanel.EventKeys.PreviewPanelCreated", new EventModuleHandler(OnPanelCreated));

            ModuleInfoCollection.DefaultModule.RemoveSupportedEvent("Scan.LogPanel.EventKeys.NewFileScan", new EventModuleHandler(OnNewFile));
            ModuleInfoCollection.DefaultModule.RemoveSupportedEvent("Scan.LogPanel.EventKeys.RemoveFileScan", new EventModuleHandler(OnRemoveFile));
            ModuleInfoCollection.DefaultModule.RemoveSupportedEvent("Default.EventKeys.ConnectionStatus", new EventModuleHandler(OnConnectionStatus));
            ModuleInfoCollection.DefaultModule.RemoveSupportedEvent("Default.EventKeys.ItemUpdated", new EventModuleHandler(OnItemUpdated));
        }
    }
}
