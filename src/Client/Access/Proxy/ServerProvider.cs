/*
 * Holds the client's single Server connection and relays its notifications into Default module
 * events on the thread captured by Start. Start disposes any earlier server, captures or installs
 * a Windows Forms synchronization context, signs in, then wires the server's events. Each handler
 * posts through that context, so listeners run on the UI thread. Login writes the user and contact
 * ids into Global, both at start and again when the server reconnects. Start must run before Raise
 * or Reconnect, since both use the stored context and Server.
 */
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using log4net;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Default.Types;
using PELDEBEX.Client.Framework.Scan.LogPanel.EventArgs;
using PELDEBEX.Client.Language;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster;

namespace PELDEBEX.Client.Access.Proxy
{
    /// <summary>
    /// The connection to the server: signs in, and turns the server's notifications into framework events on the
    /// UI thread.
    /// </summary>
    public static class ServerProvider
    {
        #region Private Member Fields

        private static readonly ILog m_logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Captured by Start; every relayed server event is posted through it, so handlers run on
        /// the thread that called Start.
        /// </summary>
        private static SynchronizationContext m_context;
        private static string m_userName;
        #endregion

        #region Public Members

        public static Server Server { get; private set; }

        /// <summary>
        /// Connects to the server in the folder and signs in; call it on the UI thread.
        /// </summary>
        public static void Start(string folder, string userName)
        {
            // A second call drops the earlier connection before the new one is made.
            Server?.Dispose();
            // With no context on this thread, one is installed so that posts still reach this
            // thread's message loop.
            if (SynchronizationContext.Current == null)
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            m_context = SynchronizationContext.Current;
            m_userName = userName;

            Server = new Server(folder);
            // Sign-in happens before the handlers are wired, so Global's ids are set by the time
            // any relayed event reaches a listener.
            Login();
            Server.ScanReceived += scans => Raise("Scan.LogPanel.EventKeys.NewFileScan", new ScanEventArgs(scans));
            Server.ScanRemoved += id => Raise("Scan.LogPanel.EventKeys.RemoveFileScan", new RemoveScanArgs(id));
            Server.Disconnected += () => Raise("Default.EventKeys.ConnectionStatus", new ConnectionStatusEventArgs(ConnectionStatus.Disconnected, null));
            // Reconnected posts all of Reconnect to the UI thread rather than going through Raise,
            // since Reconnect shows a window and signs in there.
            Server.Reconnected += () => m_context.Post(state => Reconnect(), null);
        }
        #endregion

        #region Private Members

        private static void Login()
        {
            // Nothing is caught here: a failed sign-in leaves the earlier ids in Global and the
            // exception goes on to Start or Reconnect.
            LoginResult login = Server.Login(m_userName);
            Global.Global.LoginUserId = login.UserId;
            Global.Global.LoginContactId = login.ContactId;
        }

        private static void Raise(string key, System.EventArgs e)
        {
            // The args are built on the server's thread, but the event is raised later on the
            // context's thread, with Server as the sender.
            m_context.Post(state => ModuleInfoCollection.DefaultModule.RaiseEvent(key, Server, e), null);
        }

        /// <summary>
        /// Signs in again and tells the client, with a progress window that the listeners may step.
        /// </summary>
        private static void Reconnect()
        {
            m_logger.Info("Reconnected to the server.");
            using (frmProgress progress = new frmProgress(false))
            {
                progress.Show(Global.Global.FrmMain);
                progress.step(LanguageService.GetString("Progress.Relogin.1"));
                Login();
                // Listeners may step the progress window while it is shown; it is closed as soon
                // as RaiseEvent returns, so they must not keep it.
                ModuleInfoCollection.DefaultModule.RaiseEvent("Default.EventKeys.ConnectionStatus", Server,
                    new ConnectionStatusEventArgs(ConnectionStatus.LoggedIn2, progress));
                progress.Close();
            }
        }
        #endregion
    }
}
