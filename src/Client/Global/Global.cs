using System;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.ServerCluster.License;

namespace PELDEBEX.Client.Global
{
    /// <summary>
    /// What the whole client shares: who is signed in, the main window and the temp folder.
    /// </summary>
    public static class Global
    {
        public static Guid LoginUserId { get; set; }

        public static Guid LoginContactId { get; set; }

        public static Form FrmMain { get; set; }

        public static string TempPath { get; set; }

        public static bool IsFinishedLoading { get; set; }

        /// <summary>
        /// Whether the server's licence allows the feature.
        /// </summary>
        public static bool IsEnabled(ClientFeatureType feature)
        {
            return ServerProvider.Server.License.IsEnabled(feature);
        }
    }
}
