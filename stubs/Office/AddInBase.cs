/*
 * Stands in for the VSTO runtime's Microsoft.Office.Tools.AddInBase, the base of every ThisAddIn.
 * The host side is reduced to three public calls: Start loads the add-in into a host application
 * and raises Startup, RequestRibbon asks it for its ribbon object (as Office does through the VSTO
 * runtime), and Stop raises Shutdown.
 */
using System;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools
{
    public abstract class AddInBase
    {
        public event EventHandler Startup;
        public event EventHandler Shutdown;

        /// <summary>
        /// The host's application object, handed to the add-in by Start.
        /// </summary>
        protected object HostApplication { get; private set; }

        protected virtual void Initialize()
        {
        }

        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return null;
        }

        public void Start(object application)
        {
            HostApplication = application;
            Initialize();
            Startup?.Invoke(this, EventArgs.Empty);
        }

        public IRibbonExtensibility RequestRibbon()
        {
            return CreateRibbonExtensibilityObject();
        }

        public void Stop()
        {
            Shutdown?.Invoke(this, EventArgs.Empty);
        }
    }
}
