/*
 * Holds the Recent Windows preferences: each property is bound by a Prefs attribute to one of the
 * key constants, and the constructor sets the starting values of ten items, no shuffling and not
 * limited to active windows.
 */
using SolbeTec.Core.Abstractions;
using SolbeTec.Core.Native;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.IDEAbstractionsLayer;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.RecentWindows
{
	internal class RecentWindowsSettings
	{
		public const string MaxNumberOfItemsPref = "cloud.General Settings.Recent Windows.MaxNumberOfItems";
		public const string ShuffleOnClickPref = "cloud.General Settings.Recent Windows.ShuffleOnClick";
		public const string ActiveWindowsOnlyPref = "cloud.General Settings.Recent Windows.ActiveWindowsOnly";
		public const string ShowByDefaultPref = "cloud.General Settings.Recent Windows.ShowByDefault";
		
		[Prefs(ShuffleOnClickPref, 10, "Shuffle items on click", "RecentWindows_ShuffleItemsOnClick")]
		public bool ShuffleOnClick { get; set; }
		[Prefs(ActiveWindowsOnlyPref, 20, "Show Active Windows only", "RecentWindows_ActiveWindowsOnly")]
		public bool ActiveWindowsOnly { get; set; }
		
		/// <summary>
		/// This preference is typed as an integer, and its last argument of 10 equals the value the
		/// constructor assigns, so both should change together.
		/// </summary>
		[Prefs(MaxNumberOfItemsPref, 30, "Maximum number of items to display", "RecentWindows_MaxNumberOfItems", ePrefType.NumberInt, 10)]
		public int MaxNumberOfItems { get; set; }
		
		public RecentWindowsSettings()
		{
			MaxNumberOfItems = 10;
			ShuffleOnClick = false;
			ActiveWindowsOnly = false;
		}
	}
}
