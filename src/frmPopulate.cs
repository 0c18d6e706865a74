/*
 * Modal dialog that loads a business card from an XML file, shows its fields in a ctrlCardFields
 * control and lets the user save it to the address book. The constructor loads the card, applies
 * localized texts and subscribes to language changes, which Dispose then removes. OK is set only
 * when Core.SaveToAddressBook returns true, so a failed save keeps the dialog open.
 */
namespace PELDEBEX.Client.Scan.LogPanel
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using DevExpress.XtraEditors;

    using Client.BusinessCard.OCR;
    using Client.Framework.Business;
    using Library.ClientLibrary;
    using Language;

    public class frmPopulate : Form
    {
        private SimpleButton m_btnCancel;
        private SimpleButton m_btnPopulate;
        private ctrlCardFields m_ctrlCardFields;
        /// <summary>
        /// Card built in showCardInfo and passed to the address-book save.
        /// </summary>
        private CardInfo m_cardInfo;

        private Container components = null;

        public frmPopulate(string filepath)
        {
            // Must run first, because showCardInfo and changeUILanguage use the controls created
            // here.
            InitializeComponent();
            
            #region Initialize

            showCardInfo(filepath);
            changeUILanguage();
            // Paired with the removal in Dispose, so the event holds no reference to a disposed
            // form.
            LanguageService.OnLanguageChanged += LanguageService_OnLanguageChanged;

            #endregion Initialize
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                #region Event.

                LanguageService.OnLanguageChanged -= LanguageService_OnLanguageChanged;

                #endregion Event.

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof (frmPopulate));
            m_btnPopulate = new SimpleButton();
            m_btnCancel = new SimpleButton();
            m_ctrlCardFields = new ctrlCardFields();
            SuspendLayout();
            //
            // m_btnPopulate
            //
            m_btnPopulate.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            m_btnPopulate.Location = new Point(218, 327);
            m_btnPopulate.Name = "m_btnPopulate";
            m_btnPopulate.Size = new Size(75, 23);
            m_btnPopulate.TabIndex = 1;
            m_btnPopulate.Text = "&OK";
            m_btnPopulate.Click += new EventHandler(m_btnPopulate_Click);
            //
            // m_btnCancel
            //
            m_btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            m_btnCancel.DialogResult = DialogResult.Cancel;
            m_btnCancel.Location = new Point(299, 327);
            m_btnCancel.Name = "m_btnCancel";
            m_btnCancel.Size = new Size(75, 23);
            m_btnCancel.TabIndex = 2;
            m_btnCancel.Text = "&Cancel";
            m_btnCancel.Click += new EventHandler(m_btnCancel_Click);
            //
            // m_ctrlCardFields
            //
            m_ctrlCardFields.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom)
                                       | AnchorStyles.Left)
                                      | AnchorStyles.Right;
            m_ctrlCardFields.Appearance.Font = new Font("Tahoma", 8F);
            m_ctrlCardFields.Appearance.Options.UseFont = true;
            m_ctrlCardFields.AutoScroll = true;
            m_ctrlCardFields.Location = new Point(12, 12);
            m_ctrlCardFields.Name = "m_ctrlCardFields";
            m_ctrlCardFields.Size = new Size(570, 300);
            m_ctrlCardFields.TabIndex = 0;
            //
            // frmPopulate
            //
            AcceptButton = m_btnPopulate;
            AutoScaleBaseSize = new Size(5, 13);
            CancelButton = m_btnCancel;
            ClientSize = new Size(593, 361);
            Controls.Add(m_btnCancel);
            Controls.Add(m_btnPopulate);
            Controls.Add(m_ctrlCardFields);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Icon = ((Icon) (resources.GetObject("$this.Icon")));
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmPopulate";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Populate";
            ResumeLayout(false);
        }

        #region Private Method

        /// <summary>
        /// Open an existing xml file, for populating a business card entry into the address book.
        /// </summary>
        /// <param name="filePath">Xml file path.</param>
        public void showCardInfo(string filePath)
        {
            showCardInfo(filePath, null);
        }

        /// <summary>
        /// Open an existing xml file, for populating a business card entry into the address book with specify category.
        /// </summary>
        /// <param name="filePath">Xml file path.</param>
        /// <param name="category">Specified category for new contact.</param>
        public void showCardInfo(string filePath, CategoryItem category)
        {
            var cardDetail = PELDEBEX.Library.ClientLibrary.BusinessCard.getCardFromXml(filePath);
            // The temp location is taken from the first card in the file only.
            string tempDir = cardDetail.BusinessCards[0].TempLoc;
            m_cardInfo = new CardInfo(tempDir);
            m_cardInfo.CardDetail = cardDetail;
            m_ctrlCardFields.showCard(m_cardInfo);
        }

        private void m_btnPopulate_Click(object sender, EventArgs e)
        {
            // The OK button has no DialogResult of its own, so the form stays open when the save
            // returns false.
            if (Core.SaveToAddressBook(this, m_cardInfo))
                DialogResult = DialogResult.OK;
        }

        private void m_btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        #endregion Private Method

        #region Multiple Language Support

        #region Dispaly new language

        private delegate void changeUILanguageDlg();

        private void LanguageService_OnLanguageChanged(object sender, string newLanguage)
        {
            // The event may be raised on another thread; BeginInvoke moves the update to the UI
            // thread without blocking the caller.
            if (InvokeRequired)
                BeginInvoke(new changeUILanguageDlg(changeUILanguage));
            else
                changeUILanguage();
        }

        private void changeUILanguage()
        {
            // When the service is disabled, the designer texts "Populate", "&OK" and "&Cancel"
            // remain.
            if (!LanguageService.Enabled)
                return;

            Text = LanguageService.GetString("Form.Scan.LogPanel.frmPopulate.Title");

            m_btnPopulate.Text = LanguageService.GetString("Common.Button.Populate");
            m_btnCancel.Text = LanguageService.GetString("Common.Button.Cancel");
        }

        #endregion

        #endregion
    }
}
