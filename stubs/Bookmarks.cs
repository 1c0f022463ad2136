// Stand-in for the host IDE's bookmarks and project layout, which can't be had here: kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets.Documents;
using SolbeTec.Resources;
using SolbeTec.Utils;

namespace SolbeTec.Utils
{
    /// <summary>
    /// Where a window or tab was, to go back to it.
    /// </summary>
    public class Bookmark
    {
        /// <summary>The modules registered through "register_bookmark_type", by name.</summary>
        public static Dictionary<string, object> Types { get; } = new();

        public GUIBase _gadget;
        public object _owner;

        public ResourceBase InspectableResource { get; set; }
        public string DisplayIcon { get; set; }

        /// <summary>
        /// The title to show for the bookmarked window, or null to show its own: the host's plain
        /// bookmarks add no prefix.
        /// </summary>
        public virtual string GetDisplayTitle(string _title) => null;

        public virtual DocumentBookmark GetDocumentBookmark() => null;

        /// <summary>
        /// Two bookmarks are equal when they are of one kind with owners of one type, and show the same
        /// resource or, with no resource, the same gadget.
        /// </summary>
        public override bool Equals(object _other)
        {
            return _other is Bookmark other && other.GetType() == GetType() && other._owner?.GetType() == _owner?.GetType()
                && (InspectableResource != null ? other.InspectableResource == InspectableResource : other._gadget == _gadget);
        }

        public override int GetHashCode() => HashCode.Combine(GetType(), _owner?.GetType(), (object)InspectableResource ?? _gadget);
    }

    public class DocumentBookmark : Bookmark
    {
        public int _line;
        public int _column;

        public override DocumentBookmark GetDocumentBookmark() => this;

        public bool isSameWindow(DocumentBookmark _other)
        {
            return _other != null && _other._gadget == _gadget && _other.InspectableResource == InspectableResource;
        }
    }

    public class Document2Bookmark : Bookmark
    {
        public bool isSameDocument(Document2Bookmark _other)
        {
            return _other != null && _other.InspectableResource == InspectableResource;
        }
    }
}

namespace SolbeTec.Core.Utils.IDEAbstractionsLayer
{
    /// <summary>
    /// The host's own "store_bookmark" and "restore_bookmark" commands.
    /// </summary>
    internal static class BookmarkCommands
    {
        /// <summary>
        /// A bookmark of a window or tab, a DocumentBookmark of a code window's active document; null
        /// for anything else and for a window that can't be bookmarked.
        /// </summary>
        internal static Bookmark Store(GUIBase _gadget)
        {
            if (_gadget is not (Window or TabItem) || (_gadget as Window)?.CanBookmark() == false)
            {
                return null;
            }
            if (_gadget is DocumentWindow document)
            {
                var tab = document.GetActiveTabControl().ActiveTab as DocumentTabItem;
                return new DocumentBookmark { _gadget = document, _owner = document.Owner, InspectableResource = tab?.SubResource ?? tab?.AssociatedResource };
            }
            var resource = (_gadget.Owner as IResourceEditor)?.GetResourceIds()?.FirstOrDefault();
            return new Bookmark { _gadget = _gadget, _owner = _gadget.Owner, InspectableResource = resource };
        }

        /// <summary>
        /// Focuses the bookmarked window or tab again; one that was closed is opened again for its
        /// resource, in the stand-in's resource editor.
        /// </summary>
        internal static object Restore(Bookmark _bookmark)
        {
            if (_bookmark?._gadget is { Destroyed: false } gadget)
            {
                WindowManager.Main.SetFocus(gadget, true, false, false);
                return gadget;
            }
            return _bookmark?.InspectableResource == null ? null : ResourceEditor.Open(_bookmark.InspectableResource);
        }
    }
}

namespace SolbeTec.User.UserPrefs
{
    /// <summary>
    /// The windows that save themselves into the project's layout.
    /// </summary>
    public static class ProjectLayout
    {
        static readonly List<(Window window, Action<XmlDocument, XmlElement> save, string command)> mRegistered = new();

        public static void RegisterForSave(Window _window, IProvideIDE _module, Action<XmlDocument, XmlElement> _save, string _command)
        {
            mRegistered.Add((_window, _save, _command));
        }

        /// <summary>
        /// The host saving the layout: each open window registered writes itself into an element
        /// that carries its command.
        /// </summary>
        public static XmlDocument Save()
        {
            var document = new XmlDocument();
            var root = document.AppendChild(document.CreateElement("layout"));
            mRegistered.RemoveAll(_r => _r.window.Destroyed);
            foreach (var (_, save, command) in mRegistered)
            {
                var node = document.CreateElement("window");
                node.SetAttribute("command", command);
                save(document, node);
                root.AppendChild(node);
            }
            return document;
        }

        /// <summary>
        /// The host restoring a saved layout: runs each element's command with the element.
        /// </summary>
        public static void Restore(XmlDocument _layout)
        {
            foreach (var node in _layout.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                Command.execute(node.GetAttribute("command"), node);
            }
        }
    }

    /// <summary>
    /// A window's place, saved under its name.
    /// </summary>
    public class WindowInfo
    {
        readonly string mName;

        public int left;
        public int top;
        public int width;
        public int height;

        public WindowInfo(Window _window, string _name, bool _docked, int _dockIndex) : this(_name)
        {
            left = _window.Left;
            top = _window.Top;
            width = _window.Width;
            height = _window.Height;
        }

        public WindowInfo(string _name)
        {
            mName = _name;
        }

        public void SaveLayout(XmlDocument _document, XmlElement _node)
        {
            var element = _document.CreateElement(mName);
            element.SetAttribute("left", left.ToString());
            element.SetAttribute("top", top.ToString());
            element.SetAttribute("width", width.ToString());
            element.SetAttribute("height", height.ToString());
            _node.AppendChild(element);
        }

        /// <summary>
        /// Finds the element saved under the name and reads the place from it; null when absent.
        /// </summary>
        public XmlNode LoadLayout(XmlNode _node)
        {
            if (_node?[mName] is not XmlElement element)
            {
                return null;
            }
            left = int.Parse(element.GetAttribute("left"));
            top = int.Parse(element.GetAttribute("top"));
            width = int.Parse(element.GetAttribute("width"));
            height = int.Parse(element.GetAttribute("height"));
            return element;
        }
    }
}
