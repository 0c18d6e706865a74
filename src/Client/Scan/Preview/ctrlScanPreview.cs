/*
 * Shows one scan image and a download readout, driven by string keys passed to PerformAction. Load
 * clears the previous state, then shows the image read from a file path. Loading fills in the
 * label and progress bar and makes them visible. Reset hides both and disposes the shown image.
 * The three child controls are created once in the constructor and reused for every call.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Attributes;
using PELDEBEX.Client.Framework.Scan.Preview.EventArgs;
using PELDEBEX.Client.Language;

namespace PELDEBEX.Client.Scan.Preview
{
    /// <summary>
    /// Shows the focused scan: Load shows an image, Loading how far its download has come, Reset clears.
    /// </summary>
    [Module("Scan.Preview.Modules.ctrlScanPreview")]
    public class ctrlScanPreview : BaseUserControl
    {
        #region Private Member Fields

        private readonly PictureBox m_picScan;
        private readonly Label m_lblLoading;
        private readonly ProgressBar m_prgLoading;
        #endregion

        #region Constructor

        public ctrlScanPreview()
        {
            m_picScan = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom, Name = "m_picScan" };
            m_lblLoading = new Label { Dock = DockStyle.Top, Name = "m_lblLoading", Visible = false };
            m_prgLoading = new ProgressBar { Dock = DockStyle.Top, Name = "m_prgLoading", Visible = false };
            // WinForms docks the last-added control first, so the label sits topmost, the progress
            // bar docks just below it, and the picture fills the space that is left.
            Controls.AddRange(new Control[] { m_picScan, m_prgLoading, m_lblLoading });
            RegisterHandlers();
        }
        #endregion

        #region IModule

        public override System.EventArgs PerformAction(string key, object sender, System.EventArgs e)
        {
            switch (key)
            {
                case "Scan.Preview.SupportedKeys.Load":
                    // Clearing first disposes the previous image and hides any progress readout
                    // before the new image takes its place.
                    Reset();
                    // Read into memory so that the file stays free to be moved or deleted.
                    m_picScan.Image = Image.FromStream(new MemoryStream(File.ReadAllBytes(((LoadScanEventArgs)e).Path)));
                    break;

                case "Scan.Preview.SupportedKeys.Loading":
                    LoadingScanEventArgs loading = (LoadingScanEventArgs)e;
                    m_lblLoading.Text = LanguageService.GetString("Preview.Loading", loading.FileName, loading.TransferTime.ToLocalTime());
                    // This turns the counts into a percent for the bar's default 0 to 100 range;
                    // for example, Current 300 of Total 1200 gives 300 * 100 / 1200 = 25.
                    m_prgLoading.Value = (int)(loading.Current * 100 / loading.Total);
                    m_lblLoading.Visible = m_prgLoading.Visible = true;
                    break;

                case "Scan.Preview.SupportedKeys.Reset":
                    Reset();
                    break;
            }
            // Every key returns null, and keys not matched by the switch are ignored.
            return null;
        }
        #endregion

        /// <summary>
        /// Puts the control back to its empty state; Load calls it too, so each new image starts
        /// from a cleared view.
        /// </summary>
        private void Reset()
        {
            m_lblLoading.Visible = m_prgLoading.Visible = false;
            // The old image is disposed explicitly and then detached, so the picture box never
            // keeps a disposed image to draw.
            m_picScan.Image?.Dispose();
            m_picScan.Image = null;
        }
    }
}
