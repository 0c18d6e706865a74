using System;
using System.IO;
using System.Reflection;
using log4net;

namespace PELDEBEX.Library.CommonLibrary
{
    /// <summary>
    /// File checks that never throw.
    /// </summary>
    public static class Disk
    {
        private static readonly ILog m_logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static bool IsValidFile(string path)
        {
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }

        /// <summary>
        /// Deletes the file; a failure is only logged.
        /// </summary>
        public static void SafeDelete(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception ex)
            {
                m_logger.Error(ex);
            }
        }
    }
}
