// Stand-in for the host IDE's preferences, which can't be had here: registered preferences and the
// values set for them, kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SolbeTec.Core.Abstractions;

namespace SolbeTec.Core.Utils.Preferences
{
    public enum ePrefType
    {
        Auto,
        NumberInt,
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PrefsAttribute : Attribute
    {
        public string Name { get; }
        public int Order { get; }
        public string Caption { get; }
        public string LocalisationKey { get; }
        public ePrefType Type { get; }
        public object Default { get; }

        public PrefsAttribute(string name, int order, string caption, string localisationKey, ePrefType type = ePrefType.Auto, object defaultValue = null)
        {
            Name = name;
            Order = order;
            Caption = caption;
            LocalisationKey = localisationKey;
            Type = type;
            Default = defaultValue;
        }
    }

    public static class PreferencesManager
    {
        static readonly Dictionary<string, object> mDefaults = new();
        static readonly Dictionary<string, object> mValues = new();

        public static EventHandlers<Action<List<string>>> OnChange { get; } = new();

        static IEnumerable<(PropertyInfo property, PrefsAttribute pref)> Prefs(Type _type) =>
            from property in _type.GetProperties()
            let pref = property.GetCustomAttribute<PrefsAttribute>()
            where pref != null
            select (property, pref);

        /// <summary>
        /// Registers each [Prefs] property of the type; one whose attribute gives no default takes
        /// the value that a new instance holds.
        /// </summary>
        public static void Register(Type _type)
        {
            object fresh = Activator.CreateInstance(_type);
            foreach (var (property, pref) in Prefs(_type))
            {
                mDefaults[pref.Name] = pref.Default ?? property.GetValue(fresh);
            }
        }

        public static void Unregister(Type _type)
        {
            foreach (var (_, pref) in Prefs(_type))
            {
                mDefaults.Remove(pref.Name);
            }
        }

        /// <summary>
        /// A registered preference's value: the one set, else its default. Null when not registered.
        /// </summary>
        public static object Get(string _name)
        {
            if (mDefaults.TryGetValue(_name, out var value) == false)
            {
                return null;
            }
            return mValues.TryGetValue(_name, out var set) ? set : value;
        }

        public static T Get<T>() where T : new()
        {
            T settings = new T();
            foreach (var (property, pref) in Prefs(typeof(T)))
            {
                if (mDefaults.ContainsKey(pref.Name))
                {
                    property.SetValue(settings, Get(pref.Name));
                }
            }
            return settings;
        }

        /// <summary>
        /// The user setting a preference (null puts its default back); listeners hear its name.
        /// </summary>
        public static void Set(string _name, object _value)
        {
            if (_value == null)
            {
                mValues.Remove(_name);
            }
            else
            {
                mValues[_name] = _value;
            }
            OnChange.Raise(_h => _h(new List<string> { _name }));
        }
    }
}
