/*
 * Tracks the windows and workspace tabs the user focuses and lists them in one tool window, so the
 * user can jump back to any of them. Focus-change events from the window manager feed FocusWindow,
 * which resolves the focused gadget to a resource and a bookmark, reuses or creates a
 * RecentWindowInfo row, selects it and trims the list to the configured maximum. Each
 * RecentWindowInfo ties a list row to its window and resource, subscribes to their destroy, title,
 * icon and delete events, and reports closure back through WindowClosed. The tool window and
 * settings are static and shared by every module instance. PluginInitialised must run before focus
 * events arrive because FocusWindow reads mSettings, and Shutdown unhooks the global handlers that
 * CreateUI registered.
 */
using CorePlugins.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Documents;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using SolbeTec.Inspector;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Resources;
using SolbeTec.User.UserPrefs;
using SolbeTec.Utils;

namespace SolbeTec.Plugins.RecentWindows
{


    [Module("Recent Windows", "Displays recently active windows for quickly jumping back to")]
    public partial class RecentWindowsModule: IProvideIDE, IDisposable, IShortcutContext
    {
        /// <summary>
        /// Static, so every instance of the module shares one tool window; Initialise checks it to
        /// decide whether to build the UI or only focus the existing window.
        /// </summary>
        static Window mWindow;
        TableListBox mList;
        /// <summary>
        /// Cached by PluginInitialised and refreshed by OnPrefsChange; FocusWindow reads
        /// ShuffleOnClick and MaxNumberOfItems from it, and WindowClosed reads ActiveWindowsOnly.
        /// </summary>
        static RecentWindowsSettings mSettings;
        /// <summary>
        /// Built once in CreateUI and attached to every row by CreateWindowInfo, so all rows share
        /// the same entries.
        /// </summary>
        ContextMenu mItemMenu;

        /// <summary>
        /// These names are both the click commands of the context menu entries and the
        /// PluginFunction names of OnRemoveItem, OnClearAll and OnMovetoTop.
        /// </summary>
        public const string CMD_REMOVE_ITEM = "recentwindows_remove_item";
        public const string CMD_CLEAR_ALL = "recentwindows_clear_all";
        public const string CMD_MOVE_TO_TOP = "recentwindows_move_to_top";


        private bool disposed;
        ModulePackage mIde;

        public ModulePackage Package { get { return mIde; } }

        /// <summary>
        /// The change handler is registered with DoEveryTime, so it stays attached until Unload
        /// removes it.
        /// </summary>
        public static void PluginInitialised()
        {
            PreferencesManager.Register(typeof(RecentWindowsSettings));
            mSettings = PreferencesManager.Get<RecentWindowsSettings>();
            PreferencesManager.OnChange.DoEveryTime(OnPrefsChange);
        }

        public static void Unload()
        {
            PreferencesManager.Unregister(typeof(RecentWindowsSettings));
            PreferencesManager.OnChange.Remove(OnPrefsChange);
        }

        /// <summary>
        /// Reloads the cached settings only when a changed preference name contains "Recent
        /// Windows"; any other change leaves mSettings as it was.
        /// </summary>
        static void OnPrefsChange(List<string> _changes)
        {
            if (_changes.Any(_pref => _pref.Contains("Recent Windows")))
            {
                mSettings = PreferencesManager.Get<RecentWindowsSettings>();
            }
        }

        /// <summary>
        /// When the shared window already exists, this instance only brings that window to the
        /// front and deactivates itself, so a single list is kept.
        /// </summary>
        public void Initialise(ModulePackage _ide)
        {
            mIde = _ide;

            if (mWindow == null)
            {
                CreateUI(mIde);
            }
            else
            {
                _ide.WindowManager.SetFocus(mWindow, true, false, false);
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
            }
        }

        /// <summary>
        /// Handlers are removed before Close so the window's OnDestroyed event cannot run Shutdown
        /// a second time. The Closing and Destroyed check skips Close when the window is already
        /// going away, as when Shutdown is reached from Destroyed. Setting mWindow to null lets a
        /// later Initialise build the UI again.
        /// </summary>
        void Shutdown()
        {
            if (mWindow != null)
            {
                // Clearing first makes each RecentWindowInfo drop its window and resource
                // subscriptions before the list goes away.
                OnClearAll();
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                mWindow.OnDestroyed.Remove(Destroyed);
                WindowManager.OnFocusChange.Remove(FocusWindow);
                IDE.OnProjectClosed.Remove(OnProjectClosed);
                if(mWindow.Closing == false && mWindow.Destroyed == false)
                {
                    mWindow.Close(eWindowCloseReason.Programmatic);
                }
                mWindow = null;
            }
        }

        void Destroyed(GUIBase _g)
        {
            Shutdown();
        }

        /// <summary>
        /// Empties the list and closes the tool window when a project closes; once the window is
        /// destroyed, the Destroyed handler runs Shutdown.
        /// </summary>
        void OnProjectClosed()
        {
            OnClearAll();
            mWindow.Close(eWindowCloseReason.Programmatic);
        }

        /// <summary>
        /// If the first element of the "RecentWindows" layout is not a Window, none of the rest is
        /// set up and mWindow stays null.
        /// </summary>
        void CreateUI(ModulePackage _ide)
        {
            mWindow = _ide.WindowManager.CreateLayout( "RecentWindows")[0] as Window;

            if (mWindow != null)
            {
                mIde.WindowManager.AddWindow(mWindow, false, false);

                mWindow.OnDestroyed.DoEveryTime(Destroyed);

                // MultiSelect lets the remove and move-to-top commands act on several rows at
                // once.
                mList = mWindow.FindGadget<TableListBox>("list");
                mList.MultiSelect = true;

                // Save the tabs for next time
                ProjectLayout.RegisterForSave(mWindow, this, SaveProjectLayout, "open_recent_windows");
                // Registers this module as a bookmark type under the same name it uses for saving
                // the project layout.
                Command.execute("register_bookmark_type", this, "open_recent_windows");

                // Restore tabs
                if (_ide.Params.Length > 0)
                {
                    // The first parameter, when present, is read as the saved layout XML written
                    // by SaveProjectLayout.
                    LoadProjectLayout(_ide.Params[0] as XmlNode);
                }

                // Hook into the focus change event
                WindowManager.OnFocusChange.DoEveryTime(FocusWindow);
                SolbeTec.IDE.OnProjectClosed.DoEveryTime(OnProjectClosed);

                // Every entry throws its command to the owner, so a click runs the matching
                // PluginFunction of this module.
                mItemMenu = new GUI.Gadgets.ContextMenu();
                var remove = mItemMenu.AddLocalisedEntry("RecentWindows_RemoveItem");
                remove.ThrowCommandToOwner = true;
                remove.ClickCommand = CMD_REMOVE_ITEM;
                var clear = mItemMenu.AddLocalisedEntry("RecentWindows_ClearAll");
                clear.ThrowCommandToOwner = true;
                clear.ClickCommand = CMD_CLEAR_ALL;
                var totop = mItemMenu.AddLocalisedEntry("RecentWindows_MoveToTop");
                totop.ThrowCommandToOwner = true;
                totop.ClickCommand = CMD_MOVE_TO_TOP;

            }
        }

        /// <summary>
        /// Runs on every focus change. Focus on the list window itself and on bare workspace areas
        /// is ignored. A gadget that is not a tab is mapped to its containing workspace tab. A
        /// Window target takes precedence over a tab, and windows that cannot be bookmarked or are
        /// closing are skipped. When there is no resource or no bookmark, nothing is recorded.
        /// </summary>
        public void FocusWindow(GUIBase _gadget, GUIBase _window)
        {
            if (_window == mWindow)
            {
                return;
            }

            if (_gadget is GUI.Gadgets.Containers.WorkspaceArea)
            {
                return;
            }

            TabItem tab = _gadget as TabItem;

            if (_gadget != null && tab == null)
            {
                tab = mIde.WindowManager.FindContainingWorkspace(_gadget);
            }

            Window win = _window as Window;

            if (win != null)
            {
                if (win.CanBookmark() == false || win.Closing)
                {
                    return;
                }
            }

            // Example: focusing a gadget inside a docked tab with _window null gives target = its
            // workspace tab; focusing a Window gives target = that window even when tab is also
            // set.
            GUIBase target = win;

            if (target == null && tab != null)
            {
                target = tab;
            }

            if(target == null)
            {
                return;
            }

            Resources.ResourceBase resource = GetResource(target);
            // The module is null when the owner does not implement IProvideIDE;
            // GetMatchingResources handles that case with its own rule.
            IProvideIDE module = target.Owner as IProvideIDE;

            if (resource == null)
            {
                return;
            }

            bool created = false;
            RecentWindowInfo info = FindOrCreateWindowInfo(win, tab, target, module, resource, ref created);

            if (info == null)
            {
                return;
            }

            if (info != null)
            {
                // With ShuffleOnClick the focused row moves to index 0, so the list runs
                // most-recent-first; without it rows keep their position.
                if (mSettings.ShuffleOnClick)
                {
                    mList.MoveListItem(info.row, 0);
                }

                mList.ScrollToItem(info.row);

                // fake the selection since we didn't
                if(mList.GadgetSelections.Count != 1 || mList.GadgetSelections.Contains(info.row) == false)
                {
                    for (int i = 0; i < mList.ItemCount; i++)
                    {
                        if (mList.Items[i] == info.row)
                        {
                            mList.SelectListItem(i,true);
                            break;
                        }
                    }
                }
            }

            // Falls back to the tab so the stored gadget is the one whose destruction should close
            // the entry; the setter moves the destroy and title subscriptions when the value
            // changes.
            info.window = win;
            if(info.window == null)
            {
                info.window = tab;
            }
            // The indexer overwrites any earlier entry for the same gadget instead of throwing on
            // a duplicate key.
            mWindows[info.window] = info;
            info.UpdateIcon();
            info.UpdateLabel(true);

            // Trims rows one at a time until the count fits. With shuffling the last row is
            // removed, since the most recent rows are moved to the top; otherwise the first row is
            // removed. Example: a maximum of 10 and 11 rows removes exactly one row.
            while (mList.ItemCount > mSettings.MaxNumberOfItems)
            {
                TableRow row=null;
                if (mSettings.ShuffleOnClick)
                {
                    row = mList.Items.Last() as TableRow;
                }
                else
                {
                    row = mList.Items.First() as TableRow;
                }
                GUIBase toRemove = null;
                // The map is keyed by gadget, not by row, so the key is found by scanning the
                // values; a row whose window already closed may have no key left.
                for(int i = 0; i < mWindows.Count; i++)
                {
                    if (row == mWindows.ElementAt(i).Value.row)
                    {
                        toRemove = mWindows.ElementAt(i).Key;
                        break;
                    }
                }

                if (toRemove != null)
                {
                    if (mWindows.ContainsKey(toRemove))
                    {
                        mWindows.Remove(toRemove);                        
                    }
                }

                // Handlers are released before the row is removed so the dropped entry stops
                // reacting to its window and resource.
                RecentWindowInfo existingInfo = row.Tag as RecentWindowInfo;
                if (existingInfo != null)
                {
                    existingInfo.RemoveHandlers();
                }

                mList.RemoveListItem(row);
            }

            // Recolouring runs after the moves and removals above so the alternating colours match
            // the final order.
            mList.UpdateRowColouring();
        }

        /// <summary>
        /// Adds a row with a fixed 20-wide icon column and an expanding label column, and links row
        /// and info both ways through Tag. The double-click and mouse-down lambdas capture info and
        /// read info.bookmark only when the event fires, so they see the bookmark
        /// FindOrCreateWindowInfo assigns after this returns.
        /// </summary>
        RecentWindowInfo CreateWindowInfo()
        {
            RecentWindowInfo info = new RecentWindowInfo();

            Image icon = new Image { LayoutID = new LayoutID("icon") };
            Label label = new Label {LayoutID=new LayoutID("label") };

            GUIBase[] gadgets = { icon, label};
            GridLayout[] layouts ={ new GridLayout(20, eGridLayoutMode.Fixed), new GridLayout(100, eGridLayoutMode.Expanded)};

            info.row = mList.AddRow(gadgets, layouts);
            // Column spacing is given in DPI-scaled pixels so the gap between icon and label keeps
            // its size on high-DPI displays.
            info.row.ColumnSpacing = GUIMeasurement.DpiPixels(6);
            info.row.Tag = info;

            info.row.OnMouseLeftDoubleClick.DoEveryTime((x, y, mod) => {

                Command.execute("restore_bookmark", info.bookmark);

            });

            info.row.OnMouseDown.DoEveryTime((x, y, mod) => OnRowMouseDown(info.bookmark, mod));

            mItemMenu.AttachToGadget(info.row);

            // Points back to this module's handler so destroy and delete events on the tracked
            // window or resource can remove the entry.
            info.WindowClosed = WindowClosed;
          
            info.label = label;
            info.icon = icon;
            return info;
        }

        /// <summary>
        /// Only a left press inspects; a null bookmark or a bookmark with no inspectable resource
        /// does nothing.
        /// </summary>
        void OnRowMouseDown(Bookmark _bookmark, eMouseButtons _mouseButtons)
        {
            if (_mouseButtons == eMouseButtons.LEFT)
            {
                var res = _bookmark?.InspectableResource;
                if (res != null)
                {
                    InspectorManager.InspectSingle(res);
                }
            }
        }

        /// <summary>
        /// Stores a bookmark for the window, or for the workspace tab when the window gives none,
        /// and returns null when neither does. The entry keyed by the active gadget is tried first,
        /// then every row with a matching resource and module. If neither matches, a new row is
        /// created. _isNewWindow reports which path was taken.
        /// </summary>
        RecentWindowInfo FindOrCreateWindowInfo(Window _window, TabItem _workspace, GUIBase _active, IProvideIDE _module, Resources.ResourceBase _resourceId, ref bool _isNewWindow)
        {
            RecentWindowInfo info = null;

            // Both a window and tab versions, we'll start with the window as a 'unique' identifier
            Bookmark bookmark = Command.execute("store_bookmark", _window) as Bookmark;

            if (bookmark == null && _workspace != null)
            {
                bookmark = Command.execute("store_bookmark", _workspace) as Bookmark;
            }

            if (bookmark == null)
            {
                return info;
            }

            if (mWindows.TryGetValue(_active, out info))
            {
                bool isSame = false;

                // Document windows compare by isSameWindow, Document2 bookmarks by isSameDocument,
                // and anything else by Equals.
                if (_window is DocumentWindow && info.window is DocumentWindow && info.bookmark is DocumentBookmark)
                {
                    isSame = ((info.bookmark as DocumentBookmark).isSameWindow(bookmark as DocumentBookmark));
                }
                else if (info.bookmark is Document2Bookmark)
                {
                    isSame = (info.bookmark as Document2Bookmark).isSameDocument(bookmark as Document2Bookmark);
                }
                else
                {
                    isSame = info.bookmark.Equals(bookmark);
                }

                if (isSame)
                {
                    _isNewWindow = false;
                    return info;
                }
                else
                {
                    // The gadget is already tracked but now yields a different bookmark, so the
                    // search continues through the rows with a matching resource.
                    info = null;
                }
            }

            if (info == null)
            {
                // Catches an existing row for the same resource that is stored under another
                // gadget, so the same window does not get a second row.
                foreach (RecentWindowInfo rec in GetMatchingResources(_active, _module, _resourceId))
                {
                    bool isSame = false;

                    if (rec.window is DocumentWindow && rec.bookmark is DocumentBookmark)
                    {
                        isSame = (rec.bookmark as DocumentBookmark).isSameWindow(bookmark as DocumentBookmark);
                    }
                    else if (rec.bookmark is Document2Bookmark)
                    {
                        isSame = (rec.bookmark as Document2Bookmark).isSameDocument(bookmark as Document2Bookmark);
                    }
                    else
                    {
                        isSame = rec.bookmark.Equals(bookmark);
                    }

                    if (isSame)
                    {
                        _isNewWindow = false;
                        return rec;
                    }
                }
            }

            _isNewWindow = true;

            info = CreateWindowInfo();
            info.bookmark = bookmark;
            info.resourceId = _resourceId;
            info.module = _module;
            // The window setter hooks destroy and title events on _active; FocusWindow later
            // reassigns the window to the Window or the tab.
            info.window = _active;

            // Restoring from the recent window doesn't need the column & line bits
            var docBook = info.bookmark.GetDocumentBookmark();

            // GetDocumentBookmark gives null for bookmarks that are not document bookmarks, in
            // which case nothing is cleared.
            if (docBook != null)
            {
                docBook._column = -1;
                docBook._line = -1;
            }

            return info;
        }

        /// <summary>
        /// Collects rows whose resource equals _resourceId. When both modules are known, their
        /// types must also match. Otherwise a row is accepted only if the active gadget is a
        /// DocumentWindow or its owner has the "fullscreen_editor_window2" style. Example: two
        /// editors of the same sprite from the same module type both match.
        /// </summary>
        List<RecentWindowInfo> GetMatchingResources(GUIBase _active, IProvideIDE _module, Resources.ResourceBase _resourceId)
        {
            List<RecentWindowInfo> infos = new List<RecentWindowInfo>();

            foreach (TableRow row in mList.Items)
            {
                // Every row is created by CreateWindowInfo with its info in Tag, which is what
                // this lookup reads.
                RecentWindowInfo info = row.Tag as RecentWindowInfo;

                if (info.resourceId == _resourceId)
                {
                    if (_module != null && info.module != null)
                    {
                        if (_module.GetType() == info.module.GetType())
                        {
                            infos.Add(info);
                        }
                    }
                    else
                    {
                        if (_active is DocumentWindow)
                        {
                            infos.Add(info);
                        }
                        else
                        {
                            GUIBase win = _active.Owner as GUIBase;

                            if (win != null && win.StyleName == "fullscreen_editor_window2")
                            {
                                infos.Add(info);
                            }
                        }
                    }
                }
            }

            return infos;
        }

        /// <summary>
        /// _forced set to true removes the row even when the settings keep closed windows in the
        /// list.
        /// </summary>
        delegate void RecentWindowInfoClosed(RecentWindowInfo _info, bool _forced = false);

        partial class RecentWindowInfo
        {
            /// <summary>
            /// The resource and window sit behind setters that move event subscriptions; writing
            /// the fields directly would leave handlers attached to the old objects.
            /// </summary>
            private ResourceBase m_resourceId;
            public IProvideIDE module;
            /// <summary>
            /// The tab whose caption the label shows for a document window, captured from the
            /// active tab when UpdateLabel gets true.
            /// </summary>
            public TabItem tabItem;
            private GUIBase m_window;
            public TableRow row;
            public Bookmark bookmark;
            public Label label;
            public Image icon;

            public RecentWindowInfoClosed WindowClosed;

            /// <summary>
            /// Assigning the same value does nothing. Otherwise handlers on the previous gadget are
            /// removed before new ones are added, so a gadget holds at most one subscription from
            /// this info. The title handler is added only for a Window that has a title bar.
            /// </summary>
            public GUIBase window
            {
                get
                {
                    return m_window;
                }
                set
                {
                    if (value == m_window) return;

                    // clear old handlers
                    if (m_window != null)
                    {
                        m_window.OnDestroyed.Remove(OnWindowDestroyed);
                        var t = (m_window as Window)?.WindowTitleBar;
                        if (t != null)
                        {
                            t.OnTitleChanged.Remove(WindowTitleChanged);
                        }
                    }

                    m_window = value;

                    // New handlers?
                    if (m_window != null)
                    {
                        m_window.OnDestroyed.DoEveryTime(OnWindowDestroyed);
                        var t = (m_window as Window)?.WindowTitleBar;
                        if (t != null)
                        {
                            t.OnTitleChanged.DoEveryTime(WindowTitleChanged);
                        }
                    }
                }
            }

            /// <summary>
            /// Icon changes are watched only for sprites, objects and tile sets, but the delete
            /// handler is added for any resource; the old resource's icon watch is stopped whatever
            /// its type.
            /// </summary>
            public ResourceBase resourceId
            {
                get { return m_resourceId; }
                set
                {
                    if (m_resourceId == value) return;

                    // clear old handlers
                    var old = m_resourceId;
                    if (old != null)
                    {
                        old.StopWatchingForChange(ResourceIconChanged, "iconPath");
                        old.OnDeleted -= OnResourceDeleted;
                    }
                    
                    m_resourceId = value;

                    // New handlers?
                    if (m_resourceId != null)
                    {
                        if (m_resourceId is GMSprite || m_resourceId is GMObject || m_resourceId is GMTileSet) { // others don't have icons or get complicated sub resources
                            m_resourceId.StartWatchingForChange(ResourceIconChanged, "iconPath"); 
                        }
                        m_resourceId.OnDeleted += OnResourceDeleted;
                    }
                }
            }

            /// <summary>
            /// Setting both values to null through the setters drops every subscription, and
            /// clearing WindowClosed stops any late event from reaching the module.
            /// </summary>
            public void RemoveHandlers()
            {
                resourceId = null;
                window = null;
                WindowClosed = null;
            }

            /// <summary>
            /// A destroyed window reports an unforced closure, so the row stays unless
            /// ActiveWindowsOnly is on; a deleted resource below reports a forced one.
            /// </summary>
            void OnWindowDestroyed(GUIBase _window)
            {
                WindowClosed?.Invoke(this);
            }

            void OnResourceDeleted(object _sender)
            {
                WindowClosed?.Invoke(this, true);
            }

            void WindowTitleChanged(string _title)
            {
                UpdateLabel(false);
            }

            void ResourceIconChanged(object _sender, string _property)
            {
                UpdateIcon();
            }

            /// <summary>
            /// The icon comes from the first non-null source: the window's own icon, then the
            /// bookmark's display icon, then the resource's icon.
            /// </summary>
            public void UpdateIcon()
            {
                icon.StyleName = "resource_icon";
                string icn = GetIconForWindow(m_window);

                if (icn == null)
                {
                    icn = bookmark?.DisplayIcon;
                }

                if (icn == null)
                {
                    icn = ResourcesHelper.GetResourceIcon(resourceId);
                }

                icon.FontImagePath = icn;
            }

            /// <summary>
            /// Document windows take a localised caption from the recorded tab. Other windows use
            /// their title, replaced by the bookmark's display title when it gives one. Tabs use
            /// the bookmark title or the tab label. Title changes pass false, so a document window
            /// keeps the tab it first recorded.
            /// </summary>
            public void UpdateLabel(bool _newWindow)
            {
                if (m_window is Window)
                {
                    var document = m_window as DocumentWindow;
                    
                    if (document != null)
                    {
                        if (_newWindow)
                        {
                            tabItem = document.GetActiveTabControl().ActiveTab;
                        }

                        // A destroyed or missing tab leaves the previous caption in place.
                        if (tabItem != null && tabItem.Destroyed == false)
                        {
                            string caption;
                            string[] captionArguments;

                            DocumentWindow.GetUpdatedLabelInfo(tabItem as DocumentTabItem, _resizeWindow: true, out caption, out captionArguments);
                            label.LocalisationArguments = captionArguments;
                            label.LocalisationCaption = caption;
                        }
                    }
                    else
                    {
                        label.Caption = ((Window)m_window).Title;

                        // any other prefix?
                        string ttl = bookmark?.GetDisplayTitle(((Window)m_window).Title);

                        if (ttl != null)
                        {
                            label.Caption = ttl;
                        }
                    }
                }
                else
                {
                    var tab = m_window as TabItem;
                    if (tab != null)
                    {
                        // any other prefix?
                        string ttl = bookmark?.GetDisplayTitle(tab.Label);

                        if (ttl != null)
                        {
                            label.Caption = ttl;
                        }
                        else
                        {
                            label.Caption = tab.Label;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps each tracked window or tab gadget to its entry. Rows for closed windows can stay in
        /// mList after their key is removed, so the list and the map can differ.
        /// </summary>
        Dictionary<GUIBase, RecentWindowInfo> mWindows = new Dictionary<GUIBase, RecentWindowInfo>();

        /// <summary>
        /// Drops the map entry while the tool window is alive. The row is removed and unhooked only
        /// when ActiveWindowsOnly is set or the closure is forced; otherwise it remains in the
        /// list, still holding its bookmark.
        /// </summary>
        void WindowClosed(RecentWindowInfo _info, bool _forced = false)
        {
            if (mWindow != null && mWindow.Destroyed == false)
            {
                if (mWindows.Keys.Contains(_info.window))
                {
                    mWindows.Remove(_info.window);
                }
            }

            if (mSettings.ActiveWindowsOnly || _forced == true)
            {
                if (mList != null && mList.Destroyed == false)
                {
                    mList.RemoveListItem(_info.row);
                    _info.RemoveHandlers();
                }
            }
        }

        /// <summary>
        /// For a resource editor, the first resource id is used, or its parent when that resource
        /// has no own directory and a parent exists. For a document window, the active tab's sub
        /// resource is preferred over its associated resource. Anything else gives null.
        /// </summary>
        ResourceBase GetResource(GUIBase _window)
        {
            if (_window == null)
            {
                return null;
            }

            IResourceEditor resEditor = _window.Owner as IResourceEditor;

            if (resEditor != null)
            {
                ResourceBase resource = resEditor.GetResourceIds()?.FirstOrDefault();

                ResourceBase parentResource = resource;
                if (parentResource != null && !parentResource.HasOwnDirectory())
                {
                    parentResource = parentResource.parent;
                    if (parentResource != null)
                    {
                        resource = parentResource;
                    }
                }

                return resource;
            }
            else
            {
                var window = _window as DocumentWindow;

                if (window != null)
                {
                    var doc = window.GetActiveTabControl().ActiveTab as DocumentTabItem;

                    if (doc == null)
                    {
                        return null;
                    }
                    return doc.SubResource ?? doc.AssociatedResource;
                }
            }

            return null;
        }

        /// <summary>
        /// Each row's info is unhooked before the rows are removed; the map is cleared even when
        /// the list is already destroyed.
        /// </summary>
        [PluginFunction("recentwindows_clear_all", "", "Clear the list out", "command")]
        public void OnClearAll()
        {
            if (mList.Destroyed == false)
            {
                foreach (var item in mList.Items)
                {
                    RecentWindowInfo info = item.Tag as RecentWindowInfo;

                    if (info != null)
                    {
                        info.RemoveHandlers();
                    }
                }
                mList.RemoveAllListItems(true);
            }
            mWindows.Clear();
        }

        /// <summary>
        /// The selection is copied first because WindowClosed removes rows, which changes the
        /// selection during the loop; removal is forced regardless of ActiveWindowsOnly.
        /// </summary>
        [PluginFunction("recentwindows_remove_item", "", "Remove the selected item", "command")]
        public void OnRemoveItem()
        {
            foreach (var item in mList.GadgetSelections.ToList())
            {
                WindowClosed(item.Tag as RecentWindowInfo, true);
            }
        }

        [PluginFunction("recentwindows_move_to_top", "", "Move the selected item to the top of the list", "command")]
        public void OnMovetoTop()
        {
            // Moving items to index 0 in reverse order keeps their order: for a selection [A, B],
            // B moves to 0 and then A, giving A above B.
            var selection = mList.GadgetSelections.ToList();
            selection.Reverse();
            foreach (var item in selection)
            {
                mList.MoveListItem(item, 0);
            }
        }

        /// <summary>
        /// A left-button selection restores the row's bookmark and a right-button one opens the
        /// row's context menu; an index of -1 or a row without info is ignored.
        /// </summary>
        void OnSelectionChange(GUIBase _gadget, int _listIndex)
        {
            if (eMouseButtons.LEFT == WindowManager.MouseButtons)
            {
                RecentWindowInfo info = _gadget.Tag as RecentWindowInfo;

                if (info == null || _listIndex == -1)
                {
                    return;
                }

                if (info.bookmark != null)
                {
                    Command.execute("restore_bookmark", info.bookmark);
                }
            }
            else if (eMouseButtons.RIGHT == WindowManager.MouseButtons)
            {
                _gadget.ContextMenu.ActivateMenuAtMousePos(_gadget, false);
            }


        }

        /// <summary>
        /// Only the tool window's layout is written, under "RecentWindowsWindow"; the list contents
        /// are not saved.
        /// </summary>
        void SaveProjectLayout(XmlDocument _xmlDoc, XmlElement _layoutNode)
        {
            WindowInfo info = new WindowInfo(mWindow, "RecentWindowsWindow", false, -1);
            info.SaveLayout(_xmlDoc, _layoutNode);
        }

        /// <summary>
        /// Bounds are applied only when a matching node is found, but the dock state is restored
        /// either way.
        /// </summary>
        void LoadProjectLayout(XmlNode xmlNode)
        {
            WindowInfo info = new WindowInfo("RecentWindowsWindow");
            XmlNode windowNode = info.LoadLayout(xmlNode);

            if (windowNode != null)
            {
                mWindow.Left = info.left;
                mWindow.Top = info.top;
                mWindow.Width = info.width;
                mWindow.Height = info.height;
            }

            // Restore ourselves into our dockstate
            mIde.RestoreDockState(mWindow);
        }

        [PluginFunction("close_recent_windows", "close_project_layout", "Close recent windows window", "function")]
        public void close_recent_windows()
        {
            // Runs the same teardown as destroying the window, including clearing the list and
            // unhooking the global handlers.
            Shutdown();
        }

        /// <summary>
        /// Captures the active gadget, falling back to the active window, with this module recorded
        /// as the owner.
        /// </summary>
        [PluginFunction("set_bookmark", "", "Set a bookmark", "function")]
        public Bookmark SetBookmark()
        {
            Bookmark myBook = new Bookmark();

            myBook._gadget = mIde.WindowManager.ActiveGadget ?? mIde.WindowManager.ActiveWindow;
            myBook._owner = this;
            return myBook;
        }

        /// <summary>
        /// Standard dispose pattern; the finalizer is suppressed after explicit disposal.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag is set on the first call, and later calls do nothing further.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
            }
        }



        /// <summary>
        /// Runs the dispose path with disposing false when the object is finalized without Dispose
        /// having been called.
        /// </summary>
        ~RecentWindowsModule()
        {
            Dispose(disposing: false);
        }
    }
}
