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
        public string Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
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
        public BepInDependency[] Dependencies { get; internal set; } = Array.Empty<BepInDependency>();
        public BepInIncompatibility[] Incompatibilities { get; internal set; } = Array.Empty<BepInIncompatibility>();
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            // A class without BepInPlugin still builds here, with its full type name as GUID and
            // its short type name as log source. BepInEx instead throws for such a class.
            string guid = metadata != null ? metadata.GUID : GetType().FullName;
            if (Chainloader.PluginInfos.TryGetValue(guid, out PluginInfo info)) info.Instance = this;
            Logger = new ManualLogSource(metadata != null ? metadata.Name : GetType().Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", guid + ".cfg"), false);
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    /// <summary>Writes "[Level:Source] message" through the engine's report channel.</summary>
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        private void Log(string level, object data) => EngineLoop.Report("log", "[" + level + ":" + sourceName + "] " + data);
        public void LogError(object data) => Log("Error", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogMessage(object data) => Log("Message", data);
        public void LogInfo(object data) => Log("Info", data);
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value here only changes this object: no SettingChanged event is raised and
        /// nothing reaches the file, unlike BepInEx's entry.
        /// </summary>
        public T Value { get; set; }
    }

    /// <summary>
    /// Reads an INI-style file ("[Section]" lines, then "key = value"; '#' starts a comment) when it exists.
    /// A bound entry takes the file's value when it parses, else its default. Nothing is written back.
    /// </summary>
    public class ConfigFile
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            if (!File.Exists(configPath)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(configPath))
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

        /// <summary>
        /// Each call makes a new entry, so binding the same section and key twice gives two
        /// separate objects, and the description is dropped. BepInEx returns the entry already
        /// bound for that key.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) => new ConfigEntry<T>
        {
            Value = values.TryGetValue(section + "\n" + key, out string text) && TryParse(text, out T parsed) ? parsed : defaultValue
        };

        private static bool TryParse<T>(string text, out T value)
        {
            value = default;
            try
            {
                Type type = typeof(T);
                if (type == typeof(string)) value = (T)(object)text;
                else if (type.IsEnum) value = (T)Enum.Parse(type, text, true);
                else if (type == typeof(bool)) value = (T)(object)bool.Parse(text);
                else value = (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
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
        private static readonly string[] r2apiModules = { "", ".language", ".prefab", ".sound", ".dot" };

        private static readonly ManualLogSource log = new ManualLogSource("BepInEx");

        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>Stand-in entry point: loads the plug-ins found in the assemblies, dependencies first.</summary>
        public static void LoadPlugins(IEnumerable<Assembly> assemblies)
        {
            foreach (string module in r2apiModules)
                if (!PluginInfos.ContainsKey("com.bepis.r2api" + module))
                    PluginInfos["com.bepis.r2api" + module] = new PluginInfo { Metadata = new BepInPlugin("com.bepis.r2api" + module, "R2API", "5.0.0") };

            var candidates = new Dictionary<string, (Type type, PluginInfo info)>();
            foreach (Type type in assemblies.Distinct().SelectMany(a => a.GetTypes()
                .Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract).OrderBy(t => t.FullName, StringComparer.Ordinal)))
            {
                BepInPlugin metadata = type.GetCustomAttribute<BepInPlugin>();
                if (metadata == null) continue;
                // The first plug-in met, in full type-name order, keeps a GUID and later ones are
                // skipped. BepInEx keeps the copy with the highest version instead.
                if (candidates.ContainsKey(metadata.GUID) || PluginInfos.ContainsKey(metadata.GUID))
                {
                    log.LogWarning("Skipping [" + metadata.Name + " " + metadata.Version + "]: a plug-in with GUID " + metadata.GUID + " is already present");
                    continue;
                }
                candidates[metadata.GUID] = (type, new PluginInfo
                {
                    Metadata = metadata,
                    Dependencies = type.GetCustomAttributes<BepInDependency>().ToArray(),
                    Incompatibilities = type.GetCustomAttributes<BepInIncompatibility>().ToArray()
                });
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
                // The GUID is listed before the object is made so the constructor can find it and
                // set Instance. If adding the component throws, the entry stays listed and later
                // dependents still load, whereas BepInEx removes a failed plug-in from
                // PluginInfos. Each plug-in also gets its own hidden object here, not one shared
                // manager object.
                PluginInfos[guid] = info;
                try
                {
                    // The plug-in's constructor sets info.Instance.
                    new GameObject(info.Metadata.Name) { hideFlags = HideFlags.HideAndDontSave }.AddComponent(type);
                }
                catch (Exception e)
                {
                    log.LogError("Error loading " + title + ": " + (e.InnerException ?? e));
                }
            }
            log.LogMessage("Chainloader startup complete");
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
