/*
 * Exercises the recent-windows plug-in through the host's own entry points. The constructor loads
 * it, each test opens its pane with the "open_recent_windows" command, and focus is then driven
 * through resource editors and plain windows before the pane's rows, icons and selection are read
 * back. The helpers find a row's text through its "label" gadget and its icon through its "icon"
 * gadget. WindowManager.Main, the preferences and the plug-in registry are static and shared by
 * every test, so Dispose closes the project, unloads the plug-in if it is still loaded and clears
 * the three preference keys.
 */
using System;
using System.Linq;
using CorePlugins;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Containers;
using SolbeTec.GUI.Gadgets.Documents;
using SolbeTec.Inspector;
using SolbeTec.Resources;
using SolbeTec.User.UserPrefs;
using SolbeTec.Utils;
using Xunit;

namespace SolbeTec.Plugins.RecentWindows.Tests
{
    /// <summary>
    /// Each test loads the plug-in through EntryPoint as the host does, opens the pane by its command
    /// and acts through the host stand-in.
    /// </summary>
    public class RecentWindowsTests : IDisposable
    {
        /// <summary>
        /// Keys that loading registers; the loading test expects their defaults to be 10, false and
        /// false, in this order.
        /// </summary>
        const string MaxItems = "cloud.General Settings.Recent Windows.MaxNumberOfItems";
        const string Shuffle = "cloud.General Settings.Recent Windows.ShuffleOnClick";
        const string ActiveOnly = "cloud.General Settings.Recent Windows.ActiveWindowsOnly";

        /// <summary>
        /// xUnit builds a new class instance for each test, so these are fresh every time. Only the
        /// sprite has an iconPath, which makes it the one row expected to show its own icon rather
        /// than the type icon.
        /// </summary>
        readonly IPlugin mPlugin = new EntryPoint();
        readonly WindowManager mManager = WindowManager.Main;
        readonly GMSprite mSprite = new() { name = "spr_player", iconPath = "sprites/player.png" };
        readonly GMObject mObject = new() { name = "obj_enemy" };
        readonly GMTileSet mTiles = new() { name = "ts_forest" };

        public RecentWindowsTests()
        {
            // Every test therefore starts with the plug-in's command and preferences already
            // registered.
            PluginManager.Load(mPlugin);
        }

        public void Dispose()
        {
            IDE.CloseProject();
            // The loading test unloads the plug-in itself, so unloading is done only when the
            // plug-in is still loaded.
            if (PluginManager.Loaded.Contains(mPlugin))
            {
                PluginManager.Unload(mPlugin);
            }
            foreach (string pref in new[] { MaxItems, Shuffle, ActiveOnly })
            {
                // Setting null resets each key, so a limit or flag set by one theory case does not
                // carry into the next.
                PreferencesManager.Set(pref, null);
            }
        }

        /// <summary>
        /// The pane is the only window holding a TableListBox named "list". SingleOrDefault gives
        /// null once the pane is closed and throws if two panes exist, so it also checks that only
        /// one was built.
        /// </summary>
        static Window Panel() => WindowManager.Main.Windows.SingleOrDefault(_w => _w.FindGadget<TableListBox>("list") != null);

        static TableListBox OpenPane()
        {
            Command.execute("open_recent_windows");
            return Panel().FindGadget<TableListBox>("list");
        }

        /// <summary>
        /// Single throws unless exactly one RecentWindowsModule is active.
        /// </summary>
        static RecentWindowsModule Module() => PluginManager.ResourceEditorManager.ActiveModules.OfType<RecentWindowsModule>().Single();

        static string[] Rows(TableListBox _list) =>
            _list.Items.Select(_row => _row.FindGadget<Label>("label")).Select(_l => _l.LocalisationCaption ?? _l.Caption).ToArray();

        static void OpenEditors(params ResourceBase[] _resources)
        {
            foreach (var resource in _resources)
            {
                ResourceEditor.Open(resource);
            }
        }

        static string[] Icons(TableListBox _list) => _list.Items.Select(_row => _row.FindGadget<Image>("icon").FontImagePath).ToArray();

        static void ClickMenu(TableListBox _list, int _row, string _entry)
        {
            // A right press opens the row's context menu, and the entry is picked by its
            // localisation key; Single fails if the key is missing or repeated.
            var row = (TableRow)_list.Items[_row];
            row.Press(eMouseButtons.RIGHT);
            row.ContextMenu.Entries.Single(_e => _e.LocalisationKey == _entry).Click();
        }

        [Fact]
        public void Loading_hands_the_open_function_and_registers_the_preferences_and_unloading_forgets_them()
        {
            Assert.Equal("open_recent_windows", Assert.Single(PluginManager.Functions).Path);
            // Select passes each key to Get in the order the keys are listed.
            Assert.Equal(new object[] { 10, false, false }, new[] { MaxItems, Shuffle, ActiveOnly }.Select(PreferencesManager.Get));
            int listeners = PreferencesManager.OnChange.Count;

            PluginManager.Unload(mPlugin);

            Assert.Null(PreferencesManager.Get(MaxItems));
            // Unloading is expected to remove exactly one OnChange listener.
            Assert.Equal(listeners - 1, PreferencesManager.OnChange.Count);
        }

        [Fact]
        public void Opening_builds_one_panel_and_opening_again_only_focuses_it()
        {
            var list = OpenPane();
            Window panel = Panel();
            var module = Module();
            Assert.True(list.MultiSelect);
            Assert.Same(module, Bookmark.Types["open_recent_windows"]);
            // The saved layout's window element must carry the command, so that restoring the
            // layout can reopen the pane.
            Assert.Equal("open_recent_windows", ProjectLayout.Save().DocumentElement["window"].GetAttribute("command"));

            ResourceEditor.Open(mSprite);
            // Running the command again must neither build a second panel nor replace the module;
            // it only brings the panel back into focus.
            var second = Command.execute("open_recent_windows");

            Assert.Same(panel, Panel());
            Assert.Same(panel, mManager.ActiveWindow);
            Assert.Same(module, Module());
            Assert.NotSame(module, second);
        }

        [Fact]
        public void Focused_editors_and_code_windows_are_listed_once_each_in_order()
        {
            var list = OpenPane();
            ResourceEditor.Open(mSprite);
            ResourceEditor.Open(mObject);
            var code = new DocumentWindow { Title = "scripts" };
            // The row is expected to come from the active tab's resource and label, not from the
            // window title "scripts".
            code.GetActiveTabControl().ActiveTab = new DocumentTabItem { AssociatedResource = new ResourceBase { name = "scr_move" }, Label = "scr_move" };
            mManager.AddWindow(code, false, true);
            mManager.SetFocus(code, true, false, false);

            Assert.Equal(new[] { "spr_player", "obj_enemy", "scr_move" }, Rows(list));
            // The sprite has an iconPath, so its row uses it; the object has none and gets
            // "icons/GMObject" from ResourcesHelper; the script's plain ResourceBase gets
            // "icons/ResourceBase".
            Assert.Equal(new[] { "sprites/player.png", "icons/GMObject", "icons/ResourceBase" }, Icons(list));

            // Focusing windows that are already listed must add no rows. Shuffling is off by
            // default, so the sprite stays at index 0, and only that row ends up selected.
            mManager.SetFocus(code, true, false, false);
            ResourceEditor.Open(mSprite);

            Assert.Equal(3, list.ItemCount);
            Assert.Equal(new[] { list.Items[0] }, list.GadgetSelections);
        }

        [Fact]
        public void Windows_with_no_resource_or_bookmark_the_panel_and_the_workspace_area_are_not_listed_and_a_sub_resource_is_its_parent()
        {
            var unbookmarkable = ResourceEditor.Open(mTiles);
            unbookmarkable.Bookmarkable = false;
            var workspace = new TabItem { Owner = unbookmarkable.Owner, Label = "ts_forest" };
            var area = workspace.Add(new WorkspaceArea());
            var plain = new Window { Title = "Output" };
            mManager.AddWindow(plain, false, true);
            var list = OpenPane();

            // None of these four should add a row: an editor that is not bookmarkable, a workspace
            // area, a window with no resource, and the pane itself.
            foreach (var gadget in new GUIBase[] { unbookmarkable, area, plain, Panel() })
            {
                mManager.SetFocus(gadget, true, false, false);
            }
            Assert.Equal(0, list.ItemCount);

            // frame_0 has no directory of its own, so it is expected to be listed as its parent,
            // which shows the object's type icon.
            ResourceEditor.Open(new ResourceBase { name = "frame_0", parent = mObject, OwnDirectory = false });
            Assert.Equal(new[] { "icons/GMObject" }, Icons(list));
        }

        [Theory]
        [InlineData(true, new[] { "ts_forest", "spr_player" }, new[] { "obj_enemy", "ts_forest" })]
        [InlineData(false, new[] { "obj_enemy", "ts_forest" }, new[] { "ts_forest", "spr_player" })]
        public void Shuffling_moves_the_focused_row_to_the_top_and_the_limit_drops_the_oldest(bool _shuffle, string[] _trimmed, string[] _droppedAgain)
        {
            PreferencesManager.Set(Shuffle, _shuffle);
            PreferencesManager.Set(MaxItems, 2);
            var list = OpenPane();
            // Trace with a limit of 2. With shuffling, each focus goes to the top: [spr], then
            // [obj, spr], then [spr, obj], then [ts, spr, obj], which is cut to [ts, spr]. Without
            // shuffling, new rows are added at the end and repeats stay in place: [spr, obj, ts]
            // loses its oldest row and becomes [obj, ts].
            OpenEditors(mSprite, mObject, mSprite, mTiles);
            Assert.Equal(_trimmed, Rows(list));

            // The row that went comes back when its window is focused again.
            ResourceEditor.Open(_shuffle ? mObject : mSprite);
            // With shuffling the object goes to the top: [obj, ts, spr] becomes [obj, ts]. Without
            // shuffling the sprite is added at the end: [obj, ts, spr] becomes [ts, spr].
            Assert.Equal(_droppedAgain, Rows(list));
        }

        [Fact]
        public void Double_click_restores_a_row_and_reopens_its_closed_window_and_a_left_press_inspects_it()
        {
            var list = OpenPane();
            var sprite = ResourceEditor.Open(mSprite);
            ResourceEditor.Open(mObject);
            var row = (TableRow)list.Items[0];

            // The second argument makes this a double press, which should focus the sprite's
            // existing editor.
            row.Press(eMouseButtons.LEFT, true);
            Assert.Same(sprite, mManager.ActiveWindow);

            sprite.Close(eWindowCloseReason.User);
            // Once the editor is closed, a double press is expected to open a new editor for the
            // same resource while leaving the row count unchanged.
            row.Press(eMouseButtons.LEFT, true);
            Assert.NotSame(sprite, mManager.ActiveWindow);
            Assert.Equal("spr_player", mManager.ActiveWindow.Title);
            Assert.Equal(2, list.ItemCount);

            ((TableRow)list.Items[1]).Press(eMouseButtons.LEFT);
            Assert.Same(mObject, InspectorManager.Inspected);
        }

        [Fact]
        public void The_row_menu_moves_the_selection_to_the_top_removes_it_and_clears_all()
        {
            var list = OpenPane();
            OpenEditors(mSprite, mObject, mTiles);
            list.SelectListItem(1, true);
            list.SelectListItem(2, false);

            // Rows 1 and 2 are selected, so [spr, obj, ts] becomes [obj, ts, spr].
            ClickMenu(list, 1, "RecentWindows_MoveToTop");
            Assert.Equal(new[] { "obj_enemy", "ts_forest", "spr_player" }, Rows(list));

            // Removing from row 0 is expected to drop both selected rows, leaving only the sprite.
            ClickMenu(list, 0, "RecentWindows_RemoveItem");
            Assert.Equal(new[] { "spr_player" }, Rows(list));

            // The object's row was removed, so focusing it again adds it at the end.
            ResourceEditor.Open(mObject);
            Assert.Equal(new[] { "spr_player", "obj_enemy" }, Rows(list));

            ClickMenu(list, 0, "RecentWindows_ClearAll");
            Assert.Equal(0, list.ItemCount);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Closing_keeps_the_row_unless_active_windows_only_and_deleting_the_resource_removes_it(bool _activeOnly)
        {
            PreferencesManager.Set(ActiveOnly, _activeOnly);
            var list = OpenPane();

            // With the active-windows-only setting, closing the editor also removes its row.
            ResourceEditor.Open(mSprite).Close(eWindowCloseReason.User);
            Assert.Equal(_activeOnly ? 0 : 1, list.ItemCount);

            ResourceEditor.Open(mSprite);
            Assert.Equal(1, list.ItemCount);

            // Delete raises OnDeleted, which must remove the row whether or not the setting is on.
            mSprite.Delete();
            Assert.Equal(0, list.ItemCount);
        }

        [Fact]
        public void Rows_follow_their_window_title_and_resource_icon()
        {
            var list = OpenPane();
            ResourceEditor.Open(mSprite).Title = "spr_hero";
            // The iconPath setter notifies the handlers registered for "iconPath", so the row's
            // image is expected to update without any new focus.
            mSprite.iconPath = "sprites/hero.png";

            Assert.Equal(new[] { "spr_hero" }, Rows(list));
            Assert.Equal(new[] { "sprites/hero.png" }, Icons(list));
        }

        [Fact]
        public void A_changed_preference_takes_effect_from_the_next_focus()
        {
            var list = OpenPane();
            OpenEditors(mSprite, mObject, mTiles);

            // A new limit does not trim the list straight away; the next focus applies it.
            PreferencesManager.Set(MaxItems, 1);
            Assert.Equal(3, list.ItemCount);

            // The object is already listed and shuffling is off, so nothing moves; trimming [spr,
            // obj, ts] to a limit of 1 keeps only the newest row, ts.
            ResourceEditor.Open(mObject);
            Assert.Equal(new[] { "ts_forest" }, Rows(list));
        }

        [Fact]
        public void The_panel_saves_its_place_in_the_project_layout_and_is_restored_from_it()
        {
            OpenPane();
            Window panel = Panel();
            (panel.Left, panel.Top, panel.Width, panel.Height) = (10, 20, 300, 400);

            var layout = ProjectLayout.Save();
            // The saved layout should contain the pane's own element under its window node.
            Assert.NotNull(layout.SelectSingleNode("layout/window/RecentWindowsWindow"));

            panel.Close(eWindowCloseReason.User);
            ProjectLayout.Restore(layout);

            panel = Panel();
            Assert.Equal((10, 20, 300, 400), (panel.Left, panel.Top, panel.Width, panel.Height));
        }

        [Fact]
        public void Closing_the_project_or_the_layout_or_the_panel_shuts_it_down_and_it_opens_again()
        {
            var list = OpenPane();
            ResourceEditor.Open(mSprite);
            // Closing the project should both empty the list and close the pane.
            IDE.CloseProject();
            Assert.Equal(0, list.ItemCount);
            Assert.Null(Panel());

            OpenPane();
            Command.execute("close_project_layout");
            Assert.Null(Panel());

            OpenPane();
            var sprite = ResourceEditor.Open(mSprite);
            int destroyHandlers = sprite.OnDestroyed.Count;
            // Closing the pane should unhook it from the editor: no title handlers left, and one
            // destroy handler fewer.
            Panel().Close(eWindowCloseReason.User);
            Assert.Equal(0, sprite.WindowTitleBar.OnTitleChanged.Count);
            Assert.Equal(destroyHandlers - 1, sprite.OnDestroyed.Count);

            list = OpenPane();
            mManager.SetFocus(sprite, true, false, false);
            // A reopened pane starts working again, listing the editor as soon as it is focused.
            Assert.Equal(1, list.ItemCount);
        }

        [Fact]
        public void Set_bookmark_answers_the_active_gadget_or_else_window_owned_by_the_module()
        {
            var list = OpenPane();
            var sprite = ResourceEditor.Open(mSprite);

            // set_bookmark is expected to return a Bookmark whose gadget is the focused editor and
            // whose owner is the plug-in's module.
            var bookmark = (Bookmark)Command.execute("set_bookmark");
            Assert.Same(sprite, bookmark._gadget);
            Assert.Same(Module(), bookmark._owner);

            mManager.SetFocus(list, true, false, false);
            // With the list focused, the bookmark's gadget becomes the list itself.
            Assert.Same(list, ((Bookmark)Command.execute("set_bookmark"))._gadget);
        }
    }
}
