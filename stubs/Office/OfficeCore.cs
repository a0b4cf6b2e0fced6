// Stand-in for Office's shared library (Microsoft.Office.Core, office.dll): the ribbon callback
// interfaces (IRibbonUI, IRibbonControl, IRibbonExtensibility) with concrete stand-ins for the host
// and tests, and the command bars of Outlook 2007's menus.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Core
{
    public interface IRibbonUI
    {
        void Invalidate();

        void InvalidateControl(string ControlID);
    }

    public interface IRibbonControl
    {
        string Id { get; }

        object Context { get; }

        string Tag { get; }
    }

    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    /// <summary>The ribbon Office hands to the add-in's onLoad; records what was invalidated.</summary>
    public partial class RibbonUI : IRibbonUI
    {
        private readonly object _lock = new object();

        public List<string> InvalidatedControls { get; } = new List<string>();

        public int InvalidateCount { get; private set; }

        /// <summary>
        /// Only counts the call, unlike Office, where Invalidate makes the ribbon query the
        /// callbacks of all the add-in's controls again; no callback runs here.
        /// </summary>
        public void Invalidate()
        {
            lock (_lock)
            {
                InvalidateCount++;
            }
        }

        /// <summary>
        /// Only records the id, even repeats or an unknown id; Office would instead query that one
        /// control's callbacks again.
        /// </summary>
        public void InvalidateControl(string ControlID)
        {
            lock (_lock)
            {
                InvalidatedControls.Add(ControlID);
            }
        }
    }

    /// <summary>The control Office passes to ribbon callbacks; Context is the Explorer or Inspector.</summary>
    public partial class RibbonControl : IRibbonControl
    {
        public RibbonControl()
        {
        }

        public RibbonControl(string id, object context = null, string tag = null)
        {
            Id = id;
            Context = context;
            Tag = tag;
        }

        public string Id { get; set; }

        public object Context { get; set; }

        public string Tag { get; set; }
    }

    public enum MsoControlType
    {
        msoControlCustom = 0, msoControlButton = 1, msoControlEdit = 2, msoControlDropdown = 3, msoControlComboBox = 4,
        msoControlButtonDropdown = 5, msoControlSplitDropdown = 6, msoControlOCXDropdown = 7, msoControlGenericDropdown = 8,
        msoControlGraphicDropdown = 9, msoControlPopup = 10
    }

    public enum MsoButtonStyle
    {
        msoButtonAutomatic = 0, msoButtonIcon = 1, msoButtonCaption = 2, msoButtonIconAndCaption = 3,
        msoButtonIconAndWrapCaption = 7, msoButtonIconAndCaptionBelow = 11, msoButtonWrapCaption = 14,
        msoButtonIconAndWrapCaptionBelow = 15
    }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    /// <summary>A window's command bars: the menu bar ("Menu Bar", the active one) and "Standard".</summary>
    public partial class CommandBars : IEnumerable<CommandBar>
    {
        /// <summary>
        /// Only these two bars exist here, whereas an Outlook window has more command bars, so
        /// looking up any other name or an index past 2 throws.
        /// </summary>
        private readonly List<CommandBar> _bars = new List<CommandBar> { new CommandBar("Menu Bar"), new CommandBar("Standard") };

        internal CommandBars()
        {
        }

        public CommandBar ActiveMenuBar => _bars[0];

        public int Count => _bars.Count;

        /// <summary>By name or 1-based index; an unknown bar throws, as in Office.</summary>
        public CommandBar this[object Index]
        {
            get
            {
                var name = Index as string;
                var bar = name != null ? _bars.FirstOrDefault(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase))
                    : _bars.ElementAtOrDefault(Convert.ToInt32(Index) - 1);
                if (bar == null)
                {
                    throw new ArgumentException("No command bar " + Index + ".", "Index");
                }
                return bar;
            }
        }

        public IEnumerator<CommandBar> GetEnumerator()
        {
            return _bars.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public partial class CommandBar
    {
        internal CommandBar(string name)
        {
            Name = name;
            Controls = new CommandBarControls();
        }

        public string Name { get; private set; }

        public CommandBarControls Controls { get; private set; }

        /// <summary>The first control matching every given criterion (Recursive: also in popups).</summary>
        public CommandBarControl FindControl(object Type = null, object Id = null, object Tag = null, object Visible = null, object Recursive = null)
        {
            return Controls.Find(Type, Id, Tag, Visible, Given(Recursive) && Convert.ToBoolean(Recursive));
        }

        internal static bool Given(object value)
        {
            return value != null && !(value is System.Reflection.Missing);
        }
    }

    public partial class CommandBarControls : IEnumerable<CommandBarControl>
    {
        private readonly List<CommandBarControl> _controls = new List<CommandBarControl>();

        internal CommandBarControls()
        {
        }

        public int Count => _controls.Count;

        /// <summary>By 1-based index or caption.</summary>
        public CommandBarControl this[object Index]
        {
            get
            {
                var caption = Index as string;
                return caption != null ? _controls.FirstOrDefault(c => c.Caption == caption) : _controls[Convert.ToInt32(Index) - 1];
            }
        }

        /// <summary>
        /// Adds a control of Type (a button when not given; a popup for msoControlPopup) before the
        /// 1-based position Before, or at the end.
        /// </summary>
        public CommandBarControl Add(object Type = null, object Id = null, object Parameter = null, object Before = null, object Temporary = null)
        {
            // Parameter and Temporary are ignored here; in Office, Parameter becomes the control's
            // Parameter property and Temporary decides whether the control is deleted when the
            // application closes.
            var type = CommandBar.Given(Type) ? (MsoControlType)Convert.ToInt32(Type) : MsoControlType.msoControlButton;
            CommandBarControl control;
            if (type == MsoControlType.msoControlButton)
            {
                control = new CommandBarButton();
            }
            else if (type == MsoControlType.msoControlPopup)
            {
                control = new CommandBarPopup();
            }
            else
            {
                control = new CommandBarControl();
            }
            control.Type = type;
            control.Id = CommandBar.Given(Id) ? Convert.ToInt32(Id) : 1;
            control.Owner = this;
            var before = CommandBar.Given(Before) ? Convert.ToInt32(Before) - 1 : _controls.Count;
            _controls.Insert(Math.Max(0, Math.Min(before, _controls.Count)), control);
            return control;
        }

        internal void Remove(CommandBarControl control)
        {
            _controls.Remove(control);
        }

        internal int IndexOf(CommandBarControl control)
        {
            return _controls.IndexOf(control) + 1;
        }

        internal CommandBarControl Find(object type, object id, object tag, object visible, bool recursive)
        {
            foreach (var control in _controls)
            {
                if ((!CommandBar.Given(type) || (int)control.Type == Convert.ToInt32(type))
                    && (!CommandBar.Given(id) || control.Id == Convert.ToInt32(id))
                    && (!CommandBar.Given(tag) || control.Tag == tag.ToString())
                    && (!CommandBar.Given(visible) || !Convert.ToBoolean(visible) || control.Visible))
                {
                    return control;
                }
                var popup = control as CommandBarPopup;
                var found = recursive && popup != null ? popup.Controls.Find(type, id, tag, visible, true) : null;
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public IEnumerator<CommandBarControl> GetEnumerator()
        {
            return _controls.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public partial class CommandBarControl
    {
        internal CommandBarControl()
        {
        }

        internal CommandBarControls Owner { get; set; }

        public MsoControlType Type { get; internal set; }

        public int Id { get; internal set; }

        public string Caption { get; set; } = string.Empty;

        public string Tag { get; set; } = string.Empty;

        public string TooltipText { get; set; } = string.Empty;

        public bool Visible { get; set; } = true;

        public bool Enabled { get; set; } = true;

        /// <summary>1-based position in its bar or popup; 0 once deleted.</summary>
        public int Index => Owner == null ? 0 : Owner.IndexOf(this);

        public void Delete(object Temporary = null)
        {
            if (Owner != null)
            {
                Owner.Remove(this);
                Owner = null;
            }
        }

        /// <summary>Runs the control as a click would; a disabled or deleted control does nothing.</summary>
        public virtual void Execute()
        {
        }
    }

    public partial class CommandBarButton : CommandBarControl
    {
        public MsoButtonStyle Style { get; set; }

        public event _CommandBarButtonEvents_ClickEventHandler Click;

        public override void Execute()
        {
            var click = Click;
            if (click != null && Enabled && Owner != null)
            {
                var cancelDefault = false;
                // The value the handlers leave in CancelDefault is discarded, so setting it to
                // true changes nothing here; in Office it would stop the control's built-in
                // action.
                click(this, ref cancelDefault);
            }
        }
    }

    public partial class CommandBarPopup : CommandBarControl
    {
        public CommandBarControls Controls { get; } = new CommandBarControls();
    }
}
