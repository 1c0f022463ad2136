// Stand-in for the host IDE, which can't be had here: the plug-in loading, commands, events and
// modules that the Recent Windows plug-in calls, kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CorePlugins;
using CorePlugins.Attributes;
using SolbeTec.Core.Abstractions;
using SolbeTec.Core.Utils.IDEAbstractionsLayer;
using SolbeTec.GUI;
using SolbeTec.Utils;

namespace CorePlugins
{
    public interface IPlugin
    {
        string Name { get; }
        string FeatureFlag { get; }
        void Initialise(out List<PluginFunction> pluginCommands);
        void Unload();
    }

    public class PluginFunction
    {
        public string NameID { get; }
        public string Path { get; }
        public string DisplayName { get; }
        public string Category { get; }
        public Type Ptr { get; }

        public PluginFunction(string nameID, string path, string displayName, string category, Type ptr)
        {
            NameID = nameID;
            Path = path;
            DisplayName = displayName;
            Category = category;
            Ptr = ptr;
        }
    }
}

namespace CorePlugins.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ModuleAttribute : Attribute
    {
        public string Name { get; }
        public string Description { get; }

        public ModuleAttribute(string name, string description)
        {
            Name = name;
            Description = description;
        }
    }

    /// <summary>
    /// Marks a module's method as a command: Command.execute runs it by its name or its path.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class PluginFunctionAttribute : Attribute
    {
        public string Name { get; }
        public string Path { get; }
        public string DisplayName { get; }
        public string Category { get; }

        public PluginFunctionAttribute(string name, string path, string displayName, string category)
        {
            Name = name;
            Path = path;
            DisplayName = displayName;
            Category = category;
        }
    }
}

namespace SolbeTec.Core.Abstractions
{
    /// <summary>
    /// The handlers of one host event. Raising it calls a copy of the list, so a handler may add or
    /// remove handlers, its own among them.
    /// </summary>
    public class EventHandlers<T> where T : Delegate
    {
        readonly List<T> mHandlers = new();

        public int Count => mHandlers.Count;

        public void DoEveryTime(T _handler) => mHandlers.Add(_handler);

        public void Remove(T _handler) => mHandlers.Remove(_handler);

        public void Raise(Action<T> _call)
        {
            foreach (var handler in mHandlers.ToList())
            {
                _call(handler);
            }
        }
    }
}

namespace SolbeTec.Core.Utils
{
    public interface IProvideIDE
    {
        ModulePackage Package { get; }
        void Initialise(ModulePackage _ide);
    }

    /// <summary>
    /// What the host hands a module it starts: its window manager and the arguments of the command
    /// that started it.
    /// </summary>
    public class ModulePackage
    {
        public WindowManager WindowManager => WindowManager.Main;
        public object[] Params { get; }

        public ModulePackage(object[] _params)
        {
            Params = _params;
        }

        /// <summary>
        /// The stand-in has no docks: a window keeps the place its Left, Top, Width and Height give it.
        /// </summary>
        public void RestoreDockState(Window _window)
        {
        }
    }

    public static class Command
    {
        static readonly Dictionary<string, Func<object[], object>> mHostCommands = new()
        {
            ["store_bookmark"] = _args => BookmarkCommands.Store(_args[0] as GUIBase),
            ["restore_bookmark"] = _args => BookmarkCommands.Restore(_args[0] as Bookmark),
            ["register_bookmark_type"] = _args => Bookmark.Types[(string)_args[1]] = _args[0],
        };

        /// <summary>
        /// Runs one of the host's own commands, a loaded plug-in's function by its path, or else
        /// every [PluginFunction] method of that name or path on the active modules, answering the
        /// last result. An unknown name answers null.
        /// </summary>
        public static object execute(string _name, params object[] _args)
        {
            if (mHostCommands.TryGetValue(_name, out var hostCommand))
            {
                return hostCommand(_args);
            }

            var function = PluginManager.Functions.FirstOrDefault(_f => _f.Path == _name);
            if (function != null)
            {
                return PluginManager.Run(function, _args);
            }

            object result = null;
            foreach (var module in PluginManager.ResourceEditorManager.ActiveModules.ToList())
            {
                foreach (var method in module.GetType().GetMethods())
                {
                    var attribute = method.GetCustomAttribute<PluginFunctionAttribute>();
                    if (attribute != null && (attribute.Name == _name || attribute.Path == _name))
                    {
                        result = method.Invoke(module, null);
                    }
                }
            }
            return result;
        }
    }

    public static class PluginManager
    {
        public static List<IPlugin> Loaded { get; } = new();
        public static List<PluginFunction> Functions { get; } = new();
        public static ResourceEditorManager ResourceEditorManager { get; } = new();

        /// <summary>
        /// Loads a plug-in as the host does: it hands over the functions that it offers.
        /// </summary>
        public static void Load(IPlugin _plugin)
        {
            _plugin.Initialise(out var functions);
            Loaded.Add(_plugin);
            Functions.AddRange(functions);
        }

        public static void Unload(IPlugin _plugin)
        {
            _plugin.Unload();
            Loaded.Remove(_plugin);
            Functions.RemoveAll(_f => _f.Ptr.Assembly == _plugin.GetType().Assembly);
        }

        /// <summary>
        /// Running a function creates its module, makes it active and starts it with the command's
        /// arguments.
        /// </summary>
        public static object Run(PluginFunction _function, object[] _args)
        {
            var module = (IProvideIDE)Activator.CreateInstance(_function.Ptr);
            ResourceEditorManager.ActivateModule(module, _args);
            return module;
        }
    }

    public class ResourceEditorManager
    {
        public List<IProvideIDE> ActiveModules { get; } = new();

        public void ActivateModule(IProvideIDE _module, params object[] _params)
        {
            ActiveModules.Add(_module);
            _module.Initialise(new ModulePackage(_params));
        }

        public void DeactivateModule(Type _type, object _module)
        {
            ActiveModules.RemoveAll(_m => _m == _module && _m.GetType() == _type);
        }
    }
}

namespace SolbeTec
{
    public static class IDE
    {
        public static EventHandlers<Action> OnProjectClosed { get; } = new();

        /// <summary>
        /// The host closing the project: its listeners hear of it, then every window left is closed.
        /// </summary>
        public static void CloseProject()
        {
            OnProjectClosed.Raise(_h => _h());
            foreach (var window in WindowManager.Main.Windows.ToList())
            {
                window.Close(eWindowCloseReason.Programmatic);
            }
        }
    }
}

namespace SolbeTec.KeyboardShortcuts
{
    public interface IShortcutContext
    {
    }
}
