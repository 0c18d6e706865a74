using System;
using System.Drawing;
using System.Windows.Forms;
using PELDEBEX.Client.Language;

namespace PELDEBEX.Library.FormLibrary
{
    /// <summary>
    /// A small window that shows how far a job has come, with an optional Cancel button.
    /// </summary>
    public class frmProgress : Form
    {
        #region Private Member Fields

        private readonly Label m_lblMessage;
        private readonly ProgressBar m_prgProgress;
        private readonly Button m_btnCancel;
        #endregion

        #region Constructor

        public frmProgress(bool canCancel)
        {
            m_lblMessage = new Label { Location = new Point(12, 12), Size = new Size(300, 20), Name = "m_lblMessage" };
            m_prgProgress = new ProgressBar { Location = new Point(12, 36), Size = new Size(300, 18), Name = "m_prgProgress" };
            m_btnCancel = new Button { Location = new Point(237, 62), Size = new Size(75, 23), Name = "m_btnCancel", Visible = canCancel };
            m_btnCancel.Text = LanguageService.GetString("Common.Button.Cancel");
            // Only forwards the click; the window does not close itself, the caller decides.
            m_btnCancel.Click += delegate { CancelClick?.Invoke(this, EventArgs.Empty); };

            Text = LanguageService.GetString("Form.Progress.Title");
            ClientSize = new Size(324, 94);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            Controls.AddRange(new Control[] { m_lblMessage, m_prgProgress, m_btnCancel });
        }
        #endregion

        #region Public Members

        public event EventHandler CancelClick;

        /// <summary>
        /// Shows the next step of the job.
        /// </summary>
        public void step(string text)
        {
            m_lblMessage.Text = text;
            // Each step adds 10 of the default maximum of 100, so the bar is full after ten steps
            // and stays full.
            m_prgProgress.Value = Math.Min(m_prgProgress.Value + 10, m_prgProgress.Maximum);
            // Paints at once, because step is called while the UI thread is busy and not pumping
            // messages.
            Refresh();
        }

        public void SetProgress(long current, long total, string message)
        {
            m_lblMessage.Text = message;
            // E.g. 30 of 120 gives 25; current above total is capped at 100, and a total of 0 or
            // less gives 0.
            m_prgProgress.Value = total <= 0 ? 0 : (int)Math.Min(100, current * 100 / total);
        }
        #endregion
    }
}
