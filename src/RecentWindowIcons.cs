using SolbeTec.GUI;

namespace SolbeTec.Plugins.RecentWindows
{
    public partial class RecentWindowsModule
    {
        partial class RecentWindowInfo
        {
            /// <summary>
            /// The icon that the window or tab shows itself, or null when it shows none.
            /// </summary>
            static string GetIconForWindow(GUIBase _window)
            {
                return _window?.Icon;
            }
        }
    }
}
