using System.Configuration;

namespace PELDEBEX.Client.Config
{
    /// <summary>
    /// When the client asks before it acts, from the program's .config file.
    /// </summary>
    public class ClientPrompt
    {
        public static ClientPrompt Prompt { get; } = new ClientPrompt();

        /// <summary>
        /// Deleting this many log items or more asks first (appSettings "LogItemsConfirmDelete", default 2).
        /// </summary>
        public int LogItemsConfirmDelete
        {
            get { return int.TryParse(ConfigurationManager.AppSettings["LogItemsConfirmDelete"], out int count) ? count : 2; }
        }
    }
}
