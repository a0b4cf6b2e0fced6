// Stands in for the VSTO runtime (Microsoft.Office.Tools, Microsoft.Office.Tools.Outlook,
// Microsoft.Office.Tools.Ribbon): custom task panes and their collection, the Outlook add-in base
// class with its Startup and Shutdown events and ribbon request, and the factory VSTO hands the
// add-in. The members the host calls (InitializeAddIn, RequestRibbon, RaiseStartup, RaiseShutdown)
// are what the VSTO runtime does as Outlook loads, asks for the ribbon and unloads the add-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.Office.Core
{
    public enum MsoCTPDockPosition
    {
        msoCTPDockPositionLeft = 0,
        msoCTPDockPositionTop = 1,
        msoCTPDockPositionRight = 2,
        msoCTPDockPositionBottom = 3,
        msoCTPDockPositionFloating = 4
    }
}

namespace Microsoft.Office.Tools
{
    public partial class CustomTaskPane : IDisposable
    {
        private bool _visible;

        internal CustomTaskPane(UserControl control, string title, object window)
        {
            Control = control;
            Title = title;
            Window = window;
            Width = control.Width;
            Height = control.Height;
        }

        public event EventHandler VisibleChanged;

        public UserControl Control { get; private set; }
        public string Title { get; private set; }
        public object Window { get; private set; }
        public int Height { get; set; }
        public int Width { get; set; }
        public Microsoft.Office.Core.MsoCTPDockPosition DockPosition { get; set; }
        public bool IsDisposed { get; private set; }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException("CustomTaskPane");
                }
                if (_visible != value)
                {
                    _visible = value;
                    VisibleChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public void Dispose()
        {
            if (!IsDisposed)
            {
                IsDisposed = true;
                Control.Dispose();
            }
        }
    }

    public partial class CustomTaskPaneCollection : IEnumerable<CustomTaskPane>, IDisposable
    {
        private readonly List<CustomTaskPane> _panes = new List<CustomTaskPane>();

        internal CustomTaskPaneCollection()
        {
        }

        public int Count
        {
            get { return _panes.Count; }
        }

        public CustomTaskPane Add(UserControl control, string title, object window)
        {
            var pane = new CustomTaskPane(control, title, window);
            _panes.Add(pane);
            return pane;
        }

        public bool Remove(CustomTaskPane customTaskPane)
        {
            return _panes.Remove(customTaskPane);
        }

        public IEnumerator<CustomTaskPane> GetEnumerator()
        {
            return _panes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            foreach (var pane in _panes.ToArray())
            {
                pane.Dispose();
            }
            _panes.Clear();
        }
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    /// <summary>
    /// Creates the host objects of an add-in: its custom task pane collection.
    /// </summary>
    public partial class Factory
    {
        public Microsoft.Office.Tools.CustomTaskPaneCollection CreateCustomTaskPaneCollection(IServiceProvider serviceProvider)
        {
            return new Microsoft.Office.Tools.CustomTaskPaneCollection();
        }
    }

    public abstract partial class OutlookAddInBase
    {
        private readonly IServiceProvider _serviceProvider;
        private Microsoft.Office.Core.IRibbonExtensibility _ribbonExtensibility;
        private bool _ribbonRequested;

        protected OutlookAddInBase(Factory factory, IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        /// <summary>
        /// The host items the add-in asks for come from the host's service provider.
        /// </summary>
        protected T GetHostItem<T>(Type type, string cookie)
        {
            return (T)_serviceProvider.GetService(type);
        }

        protected virtual void Initialize()
        {
        }

        protected virtual void FinishInitialization()
        {
            OnStartup();
        }

        protected virtual void OnStartup()
        {
            Startup?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnShutdown()
        {
            Shutdown?.Invoke(this, EventArgs.Empty);
        }

        protected virtual Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return null;
        }

        /// <summary>
        /// The runtime loads the add-in: its generated part sets up its host items.
        /// </summary>
        public void InitializeAddIn()
        {
            Initialize();
        }

        /// <summary>
        /// Office asks once for the ribbon; later requests get the same object.
        /// </summary>
        public Microsoft.Office.Core.IRibbonExtensibility RequestRibbon()
        {
            if (!_ribbonRequested)
            {
                _ribbonRequested = true;
                _ribbonExtensibility = CreateRibbonExtensibilityObject();
            }
            return _ribbonExtensibility;
        }

        public void RaiseStartup()
        {
            FinishInitialization();
        }

        public void RaiseShutdown()
        {
            OnShutdown();
        }
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// The designer ribbon's click arguments. Nothing in the add-in builds a designer ribbon; the
    /// class keeps the namespace that ObdaDorToolbar.cs names in a using.
    /// </summary>
    public partial class RibbonControlEventArgs : EventArgs
    {
    }
}
