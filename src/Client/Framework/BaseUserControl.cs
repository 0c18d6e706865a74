using System;
using System.Reflection;
using System.Windows.Forms;
using PELDEBEX.Client.Framework.Attributes;

namespace PELDEBEX.Client.Framework
{
    /// <summary>
    /// A control that is a module: it registers under the name of its [Module] attribute, answers actions sent
    /// there, and says once when it has first been shown.
    /// </summary>
    public class BaseUserControl : UserControl, IModule
    {
        #region Private Member Fields

        private bool m_fullyPainted;
        #endregion

        #region Events

        /// <summary>
        /// Raised once, after the control is first shown.
        /// </summary>
        public event EventHandler FullyPainted;
        #endregion

        #region Public Members

        /// <summary>
        /// Hides Component.Events, so that in a module control the name Events means the framework's.
        /// </summary>
        protected new Events Events
        {
            get { return Events.Instance; }
        }

        private string ModuleName
        {
            get { return GetType().GetCustomAttribute<ModuleAttribute>()?.Name; }
        }

        /// <summary>
        /// Makes this control the part that answers its module's actions.
        /// </summary>
        public virtual void RegisterHandlers()
        {
            ModuleInfoCollection.InstanceOf()[ModuleName].PrimaryModule = this;
        }

        public virtual System.EventArgs PerformAction(string key, object sender, System.EventArgs e)
        {
            return null;
        }
        #endregion

        #region Protected Members

        /// <summary>
        /// Undoes RegisterHandlers; called when the control is disposed.
        /// </summary>
        protected virtual void DisposeModule()
        {
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (m_fullyPainted || !Visible || !IsHandleCreated)
                return;

            m_fullyPainted = true;
            BeginInvoke((MethodInvoker)delegate { FullyPainted?.Invoke(this, EventArgs.Empty); });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeModule();
                ModuleInfo module = ModuleInfoCollection.InstanceOf()[ModuleName];
                if (module.PrimaryModule == this)
                    module.PrimaryModule = null;
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
