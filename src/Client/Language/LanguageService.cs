using System.Globalization;
using System.Resources;

namespace PELDEBEX.Client.Language
{
    public delegate void LanguageChangedDlg(object sender, string newLanguage);

    /// <summary>
    /// The client's texts in the chosen language, from the embedded Strings resources.
    /// </summary>
    public static class LanguageService
    {
        #region Private Member Fields

        private static readonly ResourceManager m_resources = new ResourceManager("PELDEBEX.Client.Language.Strings", typeof(LanguageService).Assembly);
        private static string m_language = "en";
        #endregion

        #region Public Members

        public static event LanguageChangedDlg OnLanguageChanged;

        /// <summary>
        /// Whether forms replace their designer texts with these.
        /// </summary>
        public static bool Enabled { get; set; } = true;

        /// <summary>
        /// The culture name of the texts; setting it tells every listener.
        /// </summary>
        public static string Language
        {
            get { return m_language; }
            set
            {
                m_language = value;
                OnLanguageChanged?.Invoke(null, value);
            }
        }

        /// <summary>
        /// The text of the key, or the key itself when there is none.
        /// </summary>
        public static string GetString(string key)
        {
            return m_resources.GetString(key, CultureInfo.GetCultureInfo(m_language)) ?? key;
        }

        public static string GetString(string key, params object[] args)
        {
            return string.Format(GetString(key), args);
        }
        #endregion
    }
}
