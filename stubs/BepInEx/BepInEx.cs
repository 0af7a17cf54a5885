// Stand-in for BepInEx: plug-in base class, attributes, logging, paths and the chainloader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Bootstrap;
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
        internal PluginInfo(BepInPlugin metadata)
        {
            Metadata = metadata;
        }

        public BepInPlugin Metadata { get; }
        public BaseUnityPlugin Instance { get; internal set; }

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
                info = new PluginInfo(metadata);
            info.Instance = this;
            Info = info;
            Logger = new ManualLogSource(metadata.Name);
        }

        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
    }

    /// <summary>BepInEx folders, under HOST_DATA_DIR or else the engine's persistent data folder; each is created on first use.</summary>
    public static class Paths
    {
        public static string GameRootPath
        {
            get
            {
                // Here the root is HOST_DATA_DIR or the engine's persistent data folder, and every
                // path getter creates its folder. In BepInEx, GameRootPath is the folder holding
                // the game's executable, set once at startup, and reading a path creates nothing.
                string root = Environment.GetEnvironmentVariable("HOST_DATA_DIR");
                return Folder(string.IsNullOrEmpty(root) ? Application.persistentDataPath : root);
            }
        }

        public static string BepInExRootPath => Folder(Path.Combine(GameRootPath, "BepInEx"));
        public static string ConfigPath => Folder(Path.Combine(BepInExRootPath, "config"));

        private static string Folder(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
namespace BepInEx.Logging
{
    /// <summary>
    /// Only four levels are defined, numbered 0 to 3. BepInEx's LogLevel is a flags enum that also
    /// has None, Fatal, Debug and All, so its numeric values differ.
    /// </summary>
    public enum LogLevel { Error, Warning, Message, Info }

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

        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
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
            // Plug-ins start in the order the assembly lists its types. The BepInEx chainloader
            // instead scans the plugins folder, orders plug-ins by their BepInDependency
            // attributes and skips those whose dependencies are missing; this stub does none of
            // that.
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
                var info = new PluginInfo(metadata);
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
