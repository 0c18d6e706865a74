using System.Drawing;
using System.Windows.Forms;
using PELDEBEX.Client.Language;

namespace PELDEBEX.Library.FormLibrary
{
    /// <summary>
    /// Asks for the comment of an item.
    /// </summary>
    public class frmComment : Form
    {
        #region Private Member Fields

        private readonly TextBox m_txtComment;
        #endregion

        #region Constructor

        public frmComment()
        {
            m_txtComment = new TextBox { Multiline = true, Location = new Point(12, 12), Size = new Size(300, 100), Name = "m_txtComment" };
            Button btnOK = new Button { Location = new Point(156, 120), Size = new Size(75, 23), Name = "m_btnOK", DialogResult = DialogResult.OK };
            Button btnCancel = new Button { Location = new Point(237, 120), Size = new Size(75, 23), Name = "m_btnCancel", DialogResult = DialogResult.Cancel };
            btnOK.Text = LanguageService.GetString("Common.Button.OK");
            btnCancel.Text = LanguageService.GetString("Common.Button.Cancel");

            Text = LanguageService.GetString("Form.Comment.Title");
            ClientSize = new Size(324, 152);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            // The text box does not accept Return, so Enter in it closes with OK and Ctrl+Enter
            // makes a line break; Escape closes with Cancel.
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            Controls.AddRange(new Control[] { m_txtComment, btnOK, btnCancel });
        }
        #endregion

        public string CommentText
        {
            // Readable after ShowDialog returns, until the form is disposed.
            get { return m_txtComment.Text; }
            set { m_txtComment.Text = value; }
        }
    }
}
