// Stand-in for BepInEx: the plug-in base class with its logger and config file, the plug-in attributes,
// and the chainloader that loads plug-ins in dependency order, skips those with a missing hard dependency
// or an incompatibility, and creates each plug-in's object (whose Awake runs at once).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.TryParse(Version, out Version parsed) ? parsed : new Version(0, 0);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInIncompatibility : Attribute
    {
        public string IncompatibilityGUID { get; }

        public BepInIncompatibility(string IncompatibilityGUID)
        {
            this.IncompatibilityGUID = IncompatibilityGUID;
        }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public IEnumerable<BepInDependency> Dependencies { get; internal set; } = Array.Empty<BepInDependency>();
        public IEnumerable<BepInIncompatibility> Incompatibilities { get; internal set; } = Array.Empty<BepInIncompatibility>();
        public string Location { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }

        public override string ToString() => Metadata.Name + " " + Metadata.Version;
    }

    public static class Paths
    {
        /// <summary>BepInEx/config under the current directory.</summary>
        public static string ConfigPath => Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            string guid = metadata != null ? metadata.GUID : GetType().FullName;
            if (Chainloader.PluginInfos.TryGetValue(guid, out PluginInfo info))
            {
                Info = info;
                info.Instance = this;
            }
            else
            {
                Info = new PluginInfo { Metadata = metadata, Instance = this, Location = GetType().Assembly.Location };
            }
            Logger = new ManualLogSource(metadata != null ? metadata.Name : GetType().Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, guid + ".cfg"), false);
        }

        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public enum LogLevel
    {
        None = 0,
        Fatal = 1,
        Error = 2,
        Warning = 4,
        Message = 8,
        Info = 16,
        Debug = 32,
        All = 63
    }

    /// <summary>Writes "[Level:Source] message" through the engine's report channel.</summary>
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void Log(LogLevel level, object data) => EngineLoop.Report("log", "[" + level + ":" + SourceName + "] " + data);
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
    public sealed class ConfigEntry<T>
    {
        public string Section { get; internal set; }
        public string Key { get; internal set; }
        public string Description { get; internal set; }
        public T DefaultValue { get; internal set; }
        public T Value { get; set; }
    }

    /// <summary>
    /// Reads an INI-style file ("[Section]" lines, then "key = value"; '#' starts a comment) when it exists.
    /// A bound entry takes the file's value when it parses, else its default. Nothing is written back.
    /// </summary>
    public class ConfigFile
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private readonly Dictionary<string, object> entries = new Dictionary<string, object>();

        public string ConfigFilePath { get; }

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(ConfigFilePath)) return;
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
                values[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string id = section + "\n" + key;
            if (entries.TryGetValue(id, out object existing) && existing is ConfigEntry<T> same) return same;
            var entry = new ConfigEntry<T>
            {
                Section = section,
                Key = key,
                Description = description,
                DefaultValue = defaultValue,
                Value = values.TryGetValue(id, out string text) && TryParse(text, out T parsed) ? parsed : defaultValue
            };
            entries[id] = entry;
            return entry;
        }

        private static bool TryParse<T>(string text, out T value)
        {
            value = default;
            try
            {
                Type type = typeof(T);
                object result;
                if (type == typeof(string)) result = text;
                else if (type.IsEnum) result = Enum.Parse(type, text, true);
                else if (type == typeof(bool)) result = bool.Parse(text);
                else result = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                value = (T)result;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>The R2API modules the plug-ins depend on; they count as loaded (they have no instance here).</summary>
        private static readonly (string guid, string name)[] r2apiModules =
        {
            ("com.bepis.r2api", "R2API"),
            ("com.bepis.r2api.language", "R2API.Language"),
            ("com.bepis.r2api.prefab", "R2API.Prefab"),
            ("com.bepis.r2api.sound", "R2API.Sound"),
            ("com.bepis.r2api.dot", "R2API.Dot")
        };

        private static readonly ManualLogSource log = new ManualLogSource("BepInEx");
        private static readonly List<GameObject> pluginObjects = new List<GameObject>();

        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>Stand-in entry point: loads the plug-ins found in the assemblies, dependencies first.</summary>
        public static void LoadPlugins(IEnumerable<Assembly> assemblies)
        {
            foreach (var module in r2apiModules)
                if (!PluginInfos.ContainsKey(module.guid))
                    PluginInfos[module.guid] = new PluginInfo { Metadata = new BepInPlugin(module.guid, module.name, "5.0.0") };

            var candidates = new Dictionary<string, (Type type, PluginInfo info)>();
            foreach (Assembly assembly in assemblies.Distinct())
            {
                foreach (Type type in assembly.GetTypes()
                    .Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract)
                    .OrderBy(t => t.FullName, StringComparer.Ordinal))
                {
                    BepInPlugin metadata = type.GetCustomAttribute<BepInPlugin>();
                    if (metadata == null) continue;
                    if (candidates.ContainsKey(metadata.GUID) || PluginInfos.ContainsKey(metadata.GUID))
                    {
                        log.LogWarning("Skipping [" + metadata.Name + " " + metadata.Version + "]: a plug-in with GUID " + metadata.GUID + " is already present");
                        continue;
                    }
                    var info = new PluginInfo
                    {
                        Metadata = metadata,
                        Dependencies = type.GetCustomAttributes<BepInDependency>().ToArray(),
                        Incompatibilities = type.GetCustomAttributes<BepInIncompatibility>().ToArray(),
                        Location = assembly.Location
                    };
                    candidates[metadata.GUID] = (type, info);
                }
            }

            foreach (string guid in SortByDependencies(candidates))
            {
                (Type type, PluginInfo info) = candidates[guid];
                string title = "[" + info.Metadata.Name + " " + info.Metadata.Version + "]";

                string[] missing = info.Dependencies
                    .Where(d => (d.Flags & BepInDependency.DependencyFlags.HardDependency) != 0 && !PluginInfos.ContainsKey(d.DependencyGUID))
                    .Select(d => d.DependencyGUID).ToArray();
                if (missing.Length > 0)
                {
                    log.LogError("Could not load " + title + " because it has missing dependencies: " + string.Join(", ", missing));
                    continue;
                }

                string[] clashes = PluginInfos.Values
                    .Where(loaded => info.Incompatibilities.Any(i => i.IncompatibilityGUID == loaded.Metadata.GUID)
                        || loaded.Incompatibilities.Any(i => i.IncompatibilityGUID == guid))
                    .Select(loaded => loaded.Metadata.GUID).ToArray();
                if (clashes.Length > 0)
                {
                    log.LogError("Could not load " + title + " because it is incompatible with: " + string.Join(", ", clashes));
                    continue;
                }

                log.LogInfo("Loading " + title);
                PluginInfos[guid] = info;
                var holder = new GameObject(info.Metadata.Name) { hideFlags = HideFlags.HideAndDontSave };
                pluginObjects.Add(holder);
                try
                {
                    info.Instance = (BaseUnityPlugin)holder.AddComponent(type);
                }
                catch (Exception e)
                {
                    log.LogError("Error loading " + title + ": " + (e.InnerException ?? e));
                }
            }
            log.LogMessage("Chainloader startup complete");
        }

        /// <summary>Stand-in for tests: destroys the plug-in objects and forgets every loaded plug-in.</summary>
        public static void Reset()
        {
            foreach (GameObject holder in pluginObjects)
                if (holder) UnityEngine.Object.DestroyImmediate(holder);
            pluginObjects.Clear();
            PluginInfos.Clear();
        }

        /// <summary>Each plug-in comes after the candidates it depends on (hard or soft); otherwise in GUID order.</summary>
        private static List<string> SortByDependencies(Dictionary<string, (Type type, PluginInfo info)> candidates)
        {
            var order = new List<string>();
            var visiting = new HashSet<string>();
            void Visit(string guid)
            {
                if (order.Contains(guid) || !visiting.Add(guid)) return;
                foreach (BepInDependency dependency in candidates[guid].info.Dependencies)
                    if (candidates.ContainsKey(dependency.DependencyGUID)) Visit(dependency.DependencyGUID);
                order.Add(guid);
            }
            foreach (string guid in candidates.Keys.OrderBy(g => g, StringComparer.Ordinal)) Visit(guid);
            return order;
        }
    }
}
