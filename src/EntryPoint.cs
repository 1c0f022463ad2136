/*
 * Registers the plugin with the host: Initialise returns a single command that points at
 * RecentWindowsModule and then signals that module, and Unload is forwarded to that module's own
 * Unload.
 */
using System.Collections.Generic;
using CorePlugins;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.RecentWindows
{
	public sealed class EntryPoint : IPlugin
	{
		public string Name => "RecentWindows";
		
		public string FeatureFlag => "";
		
		public void Initialise(out List<PluginFunction> pluginCommands)
		{
			pluginCommands = new();
			
			pluginCommands.Add(new PluginFunction(
					nameID: "open_recent_window",
					path: "open_recent_windows",
					displayName: "Open the recent windows pane",
					category: "create",
					ptr: typeof(RecentWindowsModule)
					));
			
			RecentWindowsModule.PluginInitialised();
		}
		
		public void Unload() => RecentWindowsModule.Unload();
	}
}
