// Stand-in for the host IDE's resources, its resource editors and its inspector, which can't be had
// here: kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.Resources;

namespace SolbeTec.Resources
{
    public class ResourceBase
    {
        string mIconPath;
        readonly List<(Action<object, string> handler, string property)> mWatchers = new();

        public string name { get; set; }
        public ResourceBase parent { get; set; }
        public bool OwnDirectory { get; set; } = true;

        public event Action<object> OnDeleted;

        /// <summary>The icon that the resource shows, or null; setting it tells its watchers.</summary>
        public string iconPath
        {
            get => mIconPath;
            set
            {
                mIconPath = value;
                foreach (var (handler, _) in mWatchers.Where(_w => _w.property == nameof(iconPath)).ToList())
                {
                    handler(this, nameof(iconPath));
                }
            }
        }

        public bool HasOwnDirectory() => OwnDirectory;

        public void StartWatchingForChange(Action<object, string> _handler, string _property) => mWatchers.Add((_handler, _property));

        public void StopWatchingForChange(Action<object, string> _handler, string _property) => mWatchers.Remove((_handler, _property));

        /// <summary>The user deleting the resource.</summary>
        public void Delete() => OnDeleted?.Invoke(this);
    }

    public class GMSprite : ResourceBase
    {
    }

    public class GMObject : ResourceBase
    {
    }

    public class GMTileSet : ResourceBase
    {
    }

    public static class ResourcesHelper
    {
        /// <summary>The icon of the resource's type.</summary>
        public static string GetResourceIcon(ResourceBase _resource) => _resource == null ? null : "icons/" + _resource.GetType().Name;
    }

    public interface IResourceEditor
    {
        IEnumerable<ResourceBase> GetResourceIds();
    }

    /// <summary>
    /// The host's resource editor, reduced to a window that shows one resource, with its icon.
    /// </summary>
    public class ResourceEditor : IProvideIDE, IResourceEditor
    {
        ResourceBase mResource;

        public ModulePackage Package { get; private set; }
        public Window Window { get; private set; }

        public IEnumerable<ResourceBase> GetResourceIds() => new[] { mResource };

        public void Initialise(ModulePackage _ide)
        {
            Package = _ide;
            mResource = (ResourceBase)_ide.Params[0];
            Window = new EditorWindow(mResource) { Owner = this, Title = mResource.name };
            Window.OnDestroyed.DoEveryTime(_w => PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this));
            _ide.WindowManager.AddWindow(Window, false, true);
            _ide.WindowManager.SetFocus(Window, true, false, false);
        }

        /// <summary>
        /// The user opening a resource: focuses the editor already open for it, or opens one.
        /// </summary>
        public static Window Open(ResourceBase _resource)
        {
            var editor = PluginManager.ResourceEditorManager.ActiveModules.OfType<ResourceEditor>().FirstOrDefault(_e => _e.mResource == _resource);
            if (editor == null)
            {
                PluginManager.ResourceEditorManager.ActivateModule(editor = new ResourceEditor(), _resource);
            }
            else
            {
                editor.Package.WindowManager.SetFocus(editor.Window, true, false, false);
            }
            return editor.Window;
        }

        sealed class EditorWindow : Window
        {
            readonly ResourceBase mResource;

            public EditorWindow(ResourceBase _resource)
            {
                mResource = _resource;
            }

            public override string Icon => mResource.iconPath;
        }
    }
}

namespace SolbeTec.Inspector
{
    public static class InspectorManager
    {
        public static ResourceBase Inspected { get; private set; }

        public static void InspectSingle(ResourceBase _resource) => Inspected = _resource;
    }
}
