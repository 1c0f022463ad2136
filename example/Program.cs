// Does the host's part: loads the Recent Windows plug-in through EntryPoint, opens its pane, opens an
// editor in the stand-in host for each resource named on the command line (spr_ a sprite, ts_ a tile
// set, anything else an object), and prints the pane's list top to bottom.
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Plugins.RecentWindows;
using SolbeTec.Resources;

PluginManager.Load(new EntryPoint());
Command.execute("open_recent_windows");

var resources = new Dictionary<string, ResourceBase>();
foreach (string name in args.Length > 0 ? args : new[] { "spr_player", "obj_enemy", "ts_forest", "spr_player" })
{
    if (resources.TryGetValue(name, out var resource) == false)
    {
        resource = name.Split('_')[0] switch { "spr" => new GMSprite(), "ts" => new GMTileSet(), _ => new GMObject() };
        resource.name = name;
        resources[name] = resource;
    }
    ResourceEditor.Open(resource);
}

var list = WindowManager.Main.Windows.Select(_w => _w.FindGadget<TableListBox>("list")).First(_l => _l != null);
foreach (var row in list.Items)
{
    Console.WriteLine($"{row.FindGadget<Label>("label").Caption}  [{row.FindGadget<Image>("icon").FontImagePath}]");
}
