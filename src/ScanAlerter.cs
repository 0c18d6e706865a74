/*
 * Supplies the scan-specific text, caption and icon that the base alerter shows when it asks
 * before replacing scans. When more than one scan is involved, it switches to localized plural
 * messages.
 */
using System.Windows.Forms;
using PELDEBEX.Client.Framework.Common;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Icon;
using PELDEBEX.ServerCluster.Scan;
using System.Drawing;
using PELDEBEX.Client.Drawing;

namespace PELDEBEX.Client.Scan.LogPanel
{
    /// <summary>
    /// An alerter that asks before existing scans are replaced
    /// </summary>
    public class ScanAlerter : Alerter<PELDEBEX.ServerCluster.Scan.Scan>
    {
        #region Constructor

        public ScanAlerter(Form form,  int scanCount)
            : base(form, scanCount)
        {
        }
        #endregion

        #region Protected Member Properties

        protected override string Text
        {
            get
            {
                // With two or more scans, the message is built from the ReplaceAlert string, the
                // count and the lower-cased word for scans. With one or zero scans, the base's
                // m_text is returned as it stands.
                if (m_itemCount > 1)
                    return LanguageService.GetString(LanguageKeys.ReplaceAlert,
                                                     m_itemCount, LanguageService.GetString(LanguageKeys.Scans).ToLower());
                else
                    return m_text;
            }
        }

        protected override string Caption
        {
            get
            {
                // The same count rule chooses between the ReplaceValidation string and the base's
                // m_caption.
                if (m_itemCount > 1)
                    return LanguageService.GetString(LanguageKeys.ReplaceValidation,
                                                     LanguageService.GetString(LanguageKeys.Scans).ToLower());
                else
                    return m_caption;
            }
        }

        protected override Image Image
        {
            // The icon is taken from the base's image list at the Scan index of Control32IconList.
            get { return m_imageList.Images[Control32IconList.Scan]; }
        }
        #endregion
    }
}
