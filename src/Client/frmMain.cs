/*
 * Builds the main window, with the scan log and the scan preview placed side by side in a split
 * container. The title starts with a count of 0. It is reformatted whenever the default module
 * raises the item-count event, and that handler is removed again on dispose. The form registers
 * itself globally. Once the log control reports it has fully painted, the form marks loading as
 * finished. It then tells the preview panel module to show the scan preview tab.
 */
using System.Drawing;
using System.Windows.Forms;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Main.PreviewPanel.EventArgs;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Scan.LogPanel;
using PELDEBEX.Client.Scan.Preview;
using TabPage = PELDEBEX.Client.Framework.Main.NewItemPanel.TabPage;

namespace PELDEBEX.Client
{
    /// <summary>
    /// The main window: the scan log beside the scan preview, with the unread count in the title.
    /// </summary>
    public class frmMain : Form
    {
        #region Private Member Fields

        private readonly ctrlScanFileLog m_ctrlScanFileLog;
        private readonly ctrlScanPreview m_ctrlScanPreview;
        #endregion

        #region Constructor

        public frmMain()
        {
            SplitContainer split = new SplitContainer { Dock = DockStyle.Fill, Name = "m_splMain" };
            m_ctrlScanFileLog = new ctrlScanFileLog { Dock = DockStyle.Fill };
            m_ctrlScanPreview = new ctrlScanPreview { Dock = DockStyle.Fill };
            split.Panel1.Controls.Add(m_ctrlScanFileLog);
            split.Panel2.Controls.Add(m_ctrlScanPreview);
            Controls.Add(split);
            ClientSize = new Size(900, 500);
            // This is set after ClientSize so the distance fits the container's new width; at 900
            // wide, the log gets 500 pixels and the preview gets the rest.
            split.SplitterDistance = 500;
            Text = LanguageService.GetString("Form.Main.Title", 0);
            Name = "frmMain";

            // Other code reaches the form through this global; for example, the comment worker
            // uses it as the owner of its dialog.
            Global.Global.FrmMain = this;
            // Dispose removes this handler; without that, the default module would keep a
            // reference to the form and call it after disposal.
            ModuleInfoCollection.DefaultModule.AddSupportedEvent("Default.EventKeys.ItemCount", OnItemCount);
            // Subscribed after the list's own handler, so this runs once the list has loaded.
            m_ctrlScanFileLog.FullyPainted += delegate
            {
                // The flag is set before the event is raised, so anything that reads it during
                // that event already sees loading as finished.
                Global.Global.IsFinishedLoading = true;
                ModuleInfoCollection.InstanceOf()["Main.PreviewPanel.Modules.ctrlPreview"].RaiseEvent(
                    "Main.PreviewPanel.EventKeys.PreviewPanelCreated", this, new ShowTabPageEventArgs(TabPage.ScanPreview));
            };
        }
        #endregion

        private System.EventArgs OnItemCount(string key, object sender, System.EventArgs e)
        {
            // The same title resource is used as in the constructor, so a count of 3 simply
            // replaces the initial 0 with 3.
            Text = LanguageService.GetString("Form.Main.Title", ((ItemCountEventArgs)e).Count);
            return null;
        }

        protected override void Dispose(bool disposing)
        {
            // The handler is only removed when disposing managed state, which undoes the
            // registration made in the constructor.
            if (disposing)
                ModuleInfoCollection.DefaultModule.RemoveSupportedEvent("Default.EventKeys.ItemCount", OnItemCount);
            base.Dispose(disposing);
        }
    }
}
