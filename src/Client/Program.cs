using System;
using System.Configuration;
using System.IO;
using System.Windows.Forms;
using log4net.Config;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Background;
using PELDEBEX.Client.Language;

namespace PELDEBEX.Client
{
    public static class Program
    {
        /// <summary>
        /// Starts the client: PELDEBEX.exe [server folder [user name]], by default stubs/sample and alice.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            XmlConfigurator.Configure();
            Application.EnableVisualStyles();
            frmMain main = Start(args.Length > 0 ? args[0] : "stubs/sample", args.Length > 1 ? args[1] : "alice");
            Application.Run(main);
            ServerProvider.Server.Dispose();
        }

        /// <summary>
        /// Connects and signs in, starts the background manager, and builds the main window; once it is shown and
        /// its list has loaded, the language of the program's .config file is set.
        /// </summary>
        public static frmMain Start(string folder, string userName)
        {
            Global.Global.TempPath = Path.Combine(Path.GetTempPath(), "PELDEBEX");
            Global.Global.IsFinishedLoading = false;
            ServerProvider.Start(folder, userName);
            new BackgroundManager();
            frmMain main = new frmMain();
            // The list loads on a message posted when it first shows; this message comes after it.
            main.Shown += delegate
            {
                main.BeginInvoke((MethodInvoker)delegate { LanguageService.Language = ConfigurationManager.AppSettings["Language"] ?? "en"; });
            };
            return main;
        }
    }
}
