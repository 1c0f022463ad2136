// Stand-in for the host IDE's GUI, which can't be had here: gadgets, windows and the window manager
// as plain objects in memory. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using SolbeTec.Core.Abstractions;
using SolbeTec.Core.Native;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.Resources;

namespace SolbeTec.GUI
{
    public enum eWindowCloseReason
    {
        Programmatic,
        User,
    }

    public enum eMouseButtons
    {
        NONE,
        LEFT,
        RIGHT,
    }

    public class GUIBase
    {
        public GUIBase Parent { get; private set; }
        public List<GUIBase> Children { get; } = new();
        public LayoutID LayoutID { get; set; }
        public object Owner { get; set; }
        public object Tag { get; set; }
        public string StyleName { get; set; }
        /// <summary>The icon that the gadget shows itself, or null.</summary>
        public virtual string Icon { get; set; }
        public ContextMenu ContextMenu { get; set; }
        public bool Destroyed { get; private set; }
        public EventHandlers<Action<GUIBase>> OnDestroyed { get; } = new();

        public T Add<T>(T _child) where T : GUIBase
        {
            _child.Parent = this;
            Children.Add(_child);
            return _child;
        }

        public T FindGadget<T>(string _name) where T : GUIBase
        {
            foreach (var child in Children)
            {
                var found = child is T gadget && child.LayoutID?.Name == _name ? gadget : child.FindGadget<T>(_name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        internal T FindParent<T>() where T : GUIBase
        {
            for (var parent = Parent; parent != null; parent = parent.Parent)
            {
                if (parent is T found)
                {
                    return found;
                }
            }
            return null;
        }

        internal void MarkDestroyed()
        {
            Destroyed = true;
            Children.ForEach(_c => _c.MarkDestroyed());
        }
    }

    public class WindowTitleBar
    {
        public EventHandlers<Action<string>> OnTitleChanged { get; } = new();
    }

    public class Window : GUIBase
    {
        string mTitle;

        public WindowTitleBar WindowTitleBar { get; } = new();
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool Closing { get; private set; }
        /// <summary>Whether the host can bookmark the window.</summary>
        public bool Bookmarkable { get; set; } = true;

        public string Title
        {
            get => mTitle;
            set
            {
                mTitle = value;
                WindowTitleBar.OnTitleChanged.Raise(_h => _h(value));
            }
        }

        public bool CanBookmark() => Bookmarkable;

        public void Close(eWindowCloseReason _reason)
        {
            Closing = true;
            OnDestroyed.Raise(_h => _h(this));
            MarkDestroyed();
            WindowManager.Main.Remove(this);
        }
    }

    public class TabItem : GUIBase
    {
        public string Label { get; set; }
    }

    public class WindowManager
    {
        public static WindowManager Main { get; } = new();
        public static EventHandlers<Action<GUIBase, GUIBase>> OnFocusChange { get; } = new();
        /// <summary>The mouse button that the user pressed last.</summary>
        public static eMouseButtons MouseButtons { get; set; }

        public List<Window> Windows { get; } = new();
        public GUIBase ActiveGadget { get; private set; }
        public Window ActiveWindow { get; private set; }

        public List<GUIBase> CreateLayout(string _name) => LayoutFile.Read(_name);

        /// <summary>
        /// The stand-in keeps no docks or stacking order, so the flags change nothing.
        /// </summary>
        public void AddWindow(Window _window, bool _docked, bool _bringToFront)
        {
            if (Windows.Contains(_window) == false)
            {
                Windows.Add(_window);
            }
        }

        /// <summary>
        /// Focuses a window, or a gadget in its window, and tells the OnFocusChange handlers.
        /// </summary>
        public void SetFocus(GUIBase _gadget, bool _bringToFront, bool _fromKeyboard, bool _fromMouse)
        {
            Window window = _gadget as Window ?? _gadget?.FindParent<Window>();
            GUIBase gadget = _gadget == window ? null : _gadget;
            ActiveWindow = window;
            ActiveGadget = gadget;
            OnFocusChange.Raise(_h => _h(gadget, window));
        }

        public TabItem FindContainingWorkspace(GUIBase _gadget) => _gadget?.FindParent<TabItem>();

        internal void Remove(Window _window)
        {
            Windows.Remove(_window);
            if (ActiveWindow == _window)
            {
                ActiveWindow = null;
                ActiveGadget = null;
            }
        }
    }
}

namespace SolbeTec.GUI.Layout
{
    public record LayoutID(string Name);

    public enum eGridLayoutMode
    {
        Fixed,
        Expanded,
    }

    public record GridLayout(int Size, eGridLayoutMode Mode);
}

namespace SolbeTec.GUI.Styles
{
    /// <summary>
    /// A size on screen. DpiPixels scales by the screen's DPI, which is 100% for the stand-in.
    /// </summary>
    public readonly record struct GUIMeasurement(float Pixels)
    {
        public static GUIMeasurement DpiPixels(float _pixels) => new(_pixels);
    }
}

namespace SolbeTec.GUI.Gadgets
{
    public class Label : GUIBase
    {
        public string Caption { get; set; }
        public string LocalisationCaption { get; set; }
        public string[] LocalisationArguments { get; set; }
    }

    public class Image : GUIBase
    {
        public string FontImagePath { get; set; }
    }

    public class TableRow : GUIBase
    {
        public GridLayout[] Layouts { get; set; }
        public Styles.GUIMeasurement ColumnSpacing { get; set; }
        public EventHandlers<Action<int, int, eMouseButtons>> OnMouseLeftDoubleClick { get; } = new();
        public EventHandlers<Action<int, int, eMouseButtons>> OnMouseDown { get; } = new();

        /// <summary>
        /// The user pressing a mouse button on the row, twice for a double click. A right press opens
        /// the row's menu.
        /// </summary>
        public void Press(eMouseButtons _button, bool _double = false)
        {
            WindowManager.MouseButtons = _button;
            OnMouseDown.Raise(_h => _h(0, 0, _button));
            if (_double && _button == eMouseButtons.LEFT)
            {
                OnMouseLeftDoubleClick.Raise(_h => _h(0, 0, _button));
            }
            if (_button == eMouseButtons.RIGHT)
            {
                ContextMenu?.ActivateMenuAtMousePos(this, false);
            }
        }
    }

    /// <summary>
    /// A list whose rows are its children, top to bottom.
    /// </summary>
    public class TableListBox : GUIBase
    {
        public bool MultiSelect { get; set; }
        public List<GUIBase> Items => Children;
        public int ItemCount => Children.Count;
        public List<GUIBase> GadgetSelections { get; } = new();

        public TableRow AddRow(GUIBase[] _gadgets, GridLayout[] _layouts)
        {
            var row = Add(new TableRow { Layouts = _layouts });
            foreach (var gadget in _gadgets)
            {
                row.Add(gadget);
            }
            return row;
        }

        /// <summary>
        /// Selects the row, alone when _only is set or the list selects one row at a time.
        /// </summary>
        public void SelectListItem(int _index, bool _only)
        {
            if (_only || MultiSelect == false)
            {
                GadgetSelections.Clear();
            }
            if (GadgetSelections.Contains(Children[_index]) == false)
            {
                GadgetSelections.Add(Children[_index]);
            }
        }

        public void MoveListItem(GUIBase _item, int _index)
        {
            Children.Remove(_item);
            Children.Insert(_index, _item);
        }

        public void RemoveListItem(GUIBase _item)
        {
            Children.Remove(_item);
            GadgetSelections.Remove(_item);
        }

        public void RemoveAllListItems(bool _destroy)
        {
            if (_destroy)
            {
                Children.ForEach(_row => _row.MarkDestroyed());
            }
            Children.Clear();
            GadgetSelections.Clear();
        }

        /// <summary>Nothing is drawn, so there is no view to scroll.</summary>
        public void ScrollToItem(GUIBase _item)
        {
        }

        /// <summary>Nothing is drawn, so rows have no colours to update.</summary>
        public void UpdateRowColouring()
        {
        }
    }

    public class ContextMenuEntry
    {
        public string LocalisationKey { get; init; }
        public bool ThrowCommandToOwner { get; set; }
        public string ClickCommand { get; set; }

        /// <summary>The user clicking the entry runs its command.</summary>
        public object Click() => Command.execute(ClickCommand);
    }

    public class ContextMenu
    {
        public List<ContextMenuEntry> Entries { get; } = new();
        /// <summary>The gadget that the menu was last opened on.</summary>
        public GUIBase OpenOn { get; private set; }

        public ContextMenuEntry AddLocalisedEntry(string _key)
        {
            var entry = new ContextMenuEntry { LocalisationKey = _key };
            Entries.Add(entry);
            return entry;
        }

        public void AttachToGadget(GUIBase _gadget) => _gadget.ContextMenu = this;

        public void ActivateMenuAtMousePos(GUIBase _gadget, bool _keyboard) => OpenOn = _gadget;
    }
}

namespace SolbeTec.GUI.Gadgets.Containers
{
    public class WorkspaceArea : GUIBase
    {
    }
}

namespace SolbeTec.GUI.Gadgets.Documents
{
    public class TabControl : GUIBase
    {
        TabItem mActiveTab;

        /// <summary>Making a tab active opens it here if it isn't yet.</summary>
        public TabItem ActiveTab
        {
            get => mActiveTab;
            set => mActiveTab = value.Parent == this ? value : Add(value);
        }
    }

    public class DocumentTabItem : TabItem
    {
        public ResourceBase SubResource { get; set; }
        public ResourceBase AssociatedResource { get; set; }
    }

    public class DocumentWindow : Window
    {
        readonly TabControl mTabs;

        public DocumentWindow()
        {
            mTabs = Add(new TabControl());
        }

        public TabControl GetActiveTabControl() => mTabs;

        /// <summary>
        /// The caption that a tab's label shows, and its arguments: the stand-in has no string table,
        /// so the caption is the tab's own label.
        /// </summary>
        public static void GetUpdatedLabelInfo(DocumentTabItem _tab, bool _resizeWindow, out string _label, out string[] _loc)
        {
            _label = _tab.Label;
            _loc = Array.Empty<string>();
        }
    }
}

namespace SolbeTec.Core.Native
{
    /// <summary>
    /// Reads a layout that a loaded plug-in ships beside its assembly, as Layouts/NAME.xml: each
    /// element is a gadget of the type it names, its name attribute the LayoutID that FindGadget finds.
    /// </summary>
    internal static class LayoutFile
    {
        internal static List<GUIBase> Read(string _name)
        {
            string path = PluginManager.Loaded
                .Select(_p => Path.Combine(Path.GetDirectoryName(_p.GetType().Assembly.Location), "Layouts", _name + ".xml"))
                .FirstOrDefault(File.Exists) ?? throw new FileNotFoundException("No loaded plug-in ships the layout", _name);
            var document = new XmlDocument();
            document.Load(path);
            return document.DocumentElement.ChildNodes.OfType<XmlElement>().Select(Build).ToList();
        }

        static GUIBase Build(XmlElement _element)
        {
            Type type = typeof(GUIBase).Assembly.GetTypes().Single(_t => _t.Name == _element.Name && typeof(GUIBase).IsAssignableFrom(_t));
            var gadget = (GUIBase)Activator.CreateInstance(type);
            if (_element.HasAttribute("name"))
            {
                gadget.LayoutID = new LayoutID(_element.GetAttribute("name"));
            }
            foreach (var child in _element.ChildNodes.OfType<XmlElement>())
            {
                gadget.Add(Build(child));
            }
            return gadget;
        }
    }
}
