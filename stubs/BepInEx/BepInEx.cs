// Stand-in for BepInEx: plug-in base class, attributes, logging, paths and the chainloader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.TryParse(Version, out System.Version v) ? v : null;
        }

        public string GUID { get; }
        public string Name { get; }
        public System.Version Version { get; }
    }

    public class PluginInfo
    {
        internal PluginInfo(BepInPlugin metadata, string location)
        {
            Metadata = metadata;
            Location = location;
        }

        public BepInPlugin Metadata { get; }
        public BaseUnityPlugin Instance { get; internal set; }
        public string Location { get; }

        public override string ToString() => Metadata.Name + " " + Metadata.Version;
    }

    /// <summary>A plug-in component: its metadata comes from its [BepInPlugin] attribute.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            if (metadata == null) throw new InvalidOperationException(GetType().FullName + " has no [BepInPlugin] attribute.");
            if (!Chainloader.PluginInfos.TryGetValue(metadata.GUID, out PluginInfo info))
                info = new PluginInfo(metadata, GetType().Assembly.Location);
            info.Instance = this;
            Info = info;
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false, metadata);
        }

        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }

    /// <summary>BepInEx folders, under HOST_DATA_DIR or else the engine's persistent data folder; each is created on first use.</summary>
    public static class Paths
    {
        public static string GameRootPath
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("HOST_DATA_DIR");
                return Folder(string.IsNullOrEmpty(root) ? Application.persistentDataPath : root);
            }
        }

        public static string BepInExRootPath => Folder(Path.Combine(GameRootPath, "BepInEx"));
        public static string ConfigPath => Folder(Path.Combine(BepInExRootPath, "config"));
        public static string PluginPath => Folder(Path.Combine(BepInExRootPath, "plugins"));

        private static string Folder(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
namespace BepInEx.Logging
{
    public enum LogLevel { Fatal, Error, Warning, Message, Info, Debug }

    public class LogEventArgs : EventArgs
    {
        public LogEventArgs(object data, LogLevel level, ManualLogSource source)
        {
            Data = data;
            Level = level;
            Source = source;
        }

        public object Data { get; }
        public LogLevel Level { get; }
        public ManualLogSource Source { get; }

        public override string ToString() => "[" + Level + ":" + Source.SourceName + "] " + Data;
    }

    public interface ILogListener
    {
        void LogEvent(object sender, LogEventArgs eventArgs);
    }

    /// <summary>Prints each log line to standard output.</summary>
    public class ConsoleLogListener : ILogListener
    {
        public void LogEvent(object sender, LogEventArgs eventArgs) => Console.WriteLine(eventArgs.ToString());
    }

    public static class Logger
    {
        /// <summary>Where every log source's lines go; a console listener by default.</summary>
        public static ICollection<ILogListener> Listeners { get; } = new List<ILogListener> { new ConsoleLogListener() };
    }

    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void Log(LogLevel level, object data)
        {
            var args = new LogEventArgs(data, level, this);
            ILogListener[] listeners;
            lock (Logger.Listeners)
            {
                listeners = new ILogListener[Logger.Listeners.Count];
                Logger.Listeners.CopyTo(listeners, 0);
            }
            foreach (ILogListener listener in listeners) listener.LogEvent(this, args);
        }

        public void LogFatal(object data) => Log(LogLevel.Fatal, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
    }
}
namespace BepInEx.Configuration
{
    public class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public ConfigDefinition(string section, string key)
        {
            Section = section ?? throw new ArgumentNullException(nameof(section));
            Key = key ?? throw new ArgumentNullException(nameof(key));
        }

        public string Section { get; }
        public string Key { get; }

        public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => HashCode.Combine(Section, Key);
        public override string ToString() => Section + "." + Key;
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description)
        {
            Description = description ?? "";
        }

        public string Description { get; }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description ?? new ConfigDescription("");
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() => ConfigFile.ToText(BoxedValue);
        public void SetSerializedValue(string value) => BoxedValue = ConfigFile.FromText(value, SettingType);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(configFile, definition, typeof(T), defaultValue, description)
        {
            value = defaultValue;
        }

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                this.value = value;
                ConfigFile.OnSettingChanged();
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    /// <summary>A .cfg file of [Section] headers and "Key = value" lines; bound entries are saved to it when set.</summary>
    public class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly Dictionary<ConfigDefinition, string> unbound = new Dictionary<ConfigDefinition, string>();
        private readonly BepInPlugin owner;
        private bool loading;

        public ConfigFile(string configPath, bool saveOnInit) : this(configPath, saveOnInit, null) { }

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            owner = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null) =>
            Bind(new ConfigDefinition(section, key), defaultValue, configDescription);

        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            if (!IsSupported(typeof(T))) throw new ArgumentException("Type " + typeof(T) + " is not supported by the config system.");
            if (entries.TryGetValue(configDefinition, out ConfigEntryBase existing))
            {
                if (existing is ConfigEntry<T> same) return same;
                throw new InvalidOperationException(configDefinition + " is already bound with type " + existing.SettingType + ".");
            }
            var entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
            entries[configDefinition] = entry;
            if (unbound.TryGetValue(configDefinition, out string text))
            {
                unbound.Remove(configDefinition);
                loading = true;
                try
                {
                    entry.SetSerializedValue(text);
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is InvalidCastException)
                {
                    Debug.LogWarning("Config value " + configDefinition + " = \"" + text + "\" is not a " + typeof(T).Name + "; the default is used.");
                }
                finally
                {
                    loading = false;
                }
            }
            if (SaveOnConfigSet) Save();
            return entry;
        }

        /// <summary>Reads the file again: bound entries take its values, the others are kept for a later Bind.</summary>
        public void Reload()
        {
            unbound.Clear();
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq <= 0) continue;
                unbound[new ConfigDefinition(section, line.Substring(0, eq).Trim())] = Unescape(line.Substring(eq + 1).Trim());
            }
            loading = true;
            try
            {
                foreach (KeyValuePair<ConfigDefinition, ConfigEntryBase> pair in entries)
                {
                    if (!unbound.TryGetValue(pair.Key, out string text)) continue;
                    unbound.Remove(pair.Key);
                    try
                    {
                        pair.Value.SetSerializedValue(text);
                    }
                    catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is InvalidCastException)
                    {
                        Debug.LogWarning("Config value " + pair.Key + " = \"" + text + "\" is not a " + pair.Value.SettingType.Name + ".");
                    }
                }
            }
            finally
            {
                loading = false;
            }
        }

        public void Save()
        {
            var sections = new SortedDictionary<string, List<string>>(StringComparer.Ordinal);
            foreach (ConfigEntryBase entry in entries.Values)
            {
                var lines = new List<string>();
                if (entry.Description.Description.Length > 0)
                {
                    foreach (string d in entry.Description.Description.Split('\n')) lines.Add("## " + d.TrimEnd('\r'));
                }
                lines.Add("# Setting type: " + entry.SettingType.Name);
                lines.Add("# Default value: " + Escape(ToText(entry.DefaultValue)));
                lines.Add(entry.Definition.Key + " = " + Escape(entry.GetSerializedValue()));
                Section(sections, entry.Definition.Section).Add(string.Join(Environment.NewLine, lines));
            }
            foreach (KeyValuePair<ConfigDefinition, string> pair in unbound)
                Section(sections, pair.Key.Section).Add(pair.Key.Key + " = " + Escape(pair.Value));
            using var w = new StreamWriter(ConfigFilePath, false);
            if (owner != null)
            {
                w.WriteLine("## Settings file was created by plugin " + owner.Name + " v" + owner.Version);
                w.WriteLine("## Plugin GUID: " + owner.GUID);
                w.WriteLine();
            }
            foreach (KeyValuePair<string, List<string>> section in sections)
            {
                w.WriteLine("[" + section.Key + "]");
                w.WriteLine();
                foreach (string block in section.Value)
                {
                    w.WriteLine(block);
                    w.WriteLine();
                }
            }
        }

        internal void OnSettingChanged()
        {
            if (!loading && SaveOnConfigSet) Save();
        }

        private static List<string> Section(SortedDictionary<string, List<string>> sections, string name)
        {
            if (!sections.TryGetValue(name, out List<string> list)) sections[name] = list = new List<string>();
            return list;
        }

        private static bool IsSupported(Type t) =>
            t == typeof(string) || t.IsEnum || t.IsPrimitive || t == typeof(decimal);

        internal static string ToText(object value) =>
            value is IFormattable f ? f.ToString(null, System.Globalization.CultureInfo.InvariantCulture) : value?.ToString() ?? "";

        internal static object FromText(string text, Type type)
        {
            if (type == typeof(string)) return text;
            if (type.IsEnum) return Enum.Parse(type, text, true);
            return Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r");

        private static string Unescape(string s)
        {
            var sb = new System.Text.StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    sb.Append(c == 'n' ? '\n' : c == 'r' ? '\r' : c);
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }
    }
}
namespace BepInEx.Bootstrap
{
    /// <summary>Loads plug-ins: each public [BepInPlugin] class becomes a component of the "BepInEx_Manager" GameObject.</summary>
    public static class Chainloader
    {
        private static readonly ManualLogSource log = new ManualLogSource("BepInEx");

        /// <summary>Loaded plug-ins by GUID.</summary>
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
        public static GameObject ManagerObject { get; private set; }

        public static void Initialize()
        {
            if (ManagerObject != null) return;
            ManagerObject = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
        }

        public static List<PluginInfo> LoadPlugins(string assemblyPath) => LoadPlugins(Assembly.LoadFrom(assemblyPath));

        public static List<PluginInfo> LoadPlugins(Assembly assembly)
        {
            Initialize();
            var loaded = new List<PluginInfo>();
            foreach (Type type in assembly.GetExportedTypes())
            {
                if (type.IsAbstract || !typeof(BaseUnityPlugin).IsAssignableFrom(type)) continue;
                BepInPlugin metadata = type.GetCustomAttribute<BepInPlugin>();
                if (metadata == null) continue;
                if (PluginInfos.ContainsKey(metadata.GUID))
                {
                    log.LogWarning("Skipping " + type.FullName + ": a plug-in with GUID " + metadata.GUID + " is already loaded.");
                    continue;
                }
                var info = new PluginInfo(metadata, assembly.Location);
                PluginInfos[metadata.GUID] = info;
                log.LogInfo("Loading [" + info + "]");
                try
                {
                    ManagerObject.AddComponent(type);
                }
                catch (TargetInvocationException e)
                {
                    PluginInfos.Remove(metadata.GUID);
                    log.LogError("Error loading [" + info + "]: " + (e.InnerException ?? e));
                    continue;
                }
                loaded.Add(info);
            }
            log.LogMessage("Chainloader startup complete");
            return loaded;
        }
    }
}
