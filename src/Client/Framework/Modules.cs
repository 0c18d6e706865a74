using System.Collections.Generic;
using System.Reflection;
using log4net;

namespace PELDEBEX.Client.Framework
{
    /// <summary>
    /// Handles a framework event raised under a key; the returned value goes back to the raiser.
    /// </summary>
    public delegate System.EventArgs EventModuleHandler(string key, object sender, System.EventArgs e);

    /// <summary>
    /// A part of the client that answers actions sent to its module.
    /// </summary>
    public interface IModule
    {
        System.EventArgs PerformAction(string key, object sender, System.EventArgs e);
    }

    /// <summary>
    /// One module: the part that answers its actions, and the handlers of the events raised on it.
    /// </summary>
    public class ModuleInfo
    {
        #region Private Member Fields

        private readonly Dictionary<string, EventModuleHandler> m_handlers = new Dictionary<string, EventModuleHandler>();
        #endregion

        #region Public Members

        public IModule PrimaryModule { get; set; }

        public void AddSupportedEvent(string key, EventModuleHandler handler)
        {
            lock (m_handlers)
            {
                m_handlers.TryGetValue(key, out EventModuleHandler current);
                m_handlers[key] = current + handler;
            }
        }

        public void RemoveSupportedEvent(string key, EventModuleHandler handler)
        {
            lock (m_handlers)
            {
                if (m_handlers.TryGetValue(key, out EventModuleHandler current))
                    m_handlers[key] = current - handler;
            }
        }

        /// <summary>
        /// Calls every handler of the key in the order they were added; returns the last one's answer.
        /// </summary>
        public System.EventArgs RaiseEvent(string key, object sender, System.EventArgs e)
        {
            EventModuleHandler handler;
            lock (m_handlers)
            {
                m_handlers.TryGetValue(key, out handler);
            }
            return handler?.Invoke(key, sender, e);
        }
        #endregion
    }

    /// <summary>
    /// The modules of the client by name; a module is made the first time it is asked for.
    /// </summary>
    public class ModuleInfoCollection
    {
        #region Private Member Fields

        private static readonly ModuleInfoCollection m_instance = new ModuleInfoCollection();
        private readonly Dictionary<string, ModuleInfo> m_modules = new Dictionary<string, ModuleInfo>();
        #endregion

        #region Public Members

        public static ModuleInfoCollection InstanceOf()
        {
            return m_instance;
        }

        /// <summary>
        /// The module that carries the client-wide events.
        /// </summary>
        public static ModuleInfo DefaultModule
        {
            get { return m_instance["Default"]; }
        }

        public ModuleInfo this[string name]
        {
            get
            {
                lock (m_modules)
                {
                    if (!m_modules.TryGetValue(name, out ModuleInfo module))
                        m_modules[name] = module = new ModuleInfo();
                    return module;
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Registers event handlers on a module by name.
    /// </summary>
    public sealed class Events
    {
        private Events()
        {
        }

        /// <summary>
        /// What BaseUserControl.Events returns: the methods are static, the instance only carries the name.
        /// </summary>
        internal static readonly Events Instance = new Events();

        public static void AddSupportedEvent(string module, string key, EventModuleHandler handler)
        {
            ModuleInfoCollection.InstanceOf()[module].AddSupportedEvent(key, handler);
        }

        public static void RemoveSupportedEvent(string module, string key, EventModuleHandler handler)
        {
            ModuleInfoCollection.InstanceOf()[module].RemoveSupportedEvent(key, handler);
        }
    }

    /// <summary>
    /// Sends an action to the part that a module names.
    /// </summary>
    public static class Actions
    {
        private static readonly ILog m_logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns the module's answer; an action for a module that nothing has registered is logged and dropped.
        /// </summary>
        public static System.EventArgs PerformAction(string module, string key, object sender, System.EventArgs e)
        {
            IModule target = ModuleInfoCollection.InstanceOf()[module].PrimaryModule;
            if (target == null)
            {
                m_logger.WarnFormat("No module '{0}' for action '{1}'.", module, key);
                return null;
            }
            return target.PerformAction(key, sender, e);
        }
    }
}
