// Stand-in for BepInEx: the plug-in attributes, BaseUnityPlugin with its ConfigFile, and the Chainloader that
// creates a plug-in's component as BepInEx does. A config is a plain `key = value` file under BepInEx/config.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata;
        public BaseUnityPlugin Instance;
    }

    public static class Paths
    {
        public static string ConfigPath => Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg"), true);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        internal static T Load<T>() where T : BaseUnityPlugin, new()
        {
            PluginInfo info = new PluginInfo { Metadata = typeof(T).GetCustomAttribute<BepInPlugin>() };
            PluginInfos[info.Metadata.GUID] = info;
            T plugin = new GameObject(info.Metadata.Name).AddComponent<T>();
            info.Instance = plugin;
            return plugin;
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    public class ConfigFile
    {
        public string ConfigFilePath { get; }

        /// <summary>
        /// saveOnInit is ignored here; BepInEx writes the file at once when it is true.
        /// </summary>
        public ConfigFile(string configPath, bool saveOnInit) { ConfigFilePath = configPath; }

        // The value is read from the file when bound; a key the file lacks is written with its default.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string[] lines = File.Exists(ConfigFilePath) ? File.ReadAllLines(ConfigFilePath) : new string[0];
            // A line is matched on the key alone, in any section; BepInEx keeps keys per section
            // under [Section] headers and returns the existing entry when a key is bound again.
            string line = lines.FirstOrDefault(l => l.Split('=')[0].Trim() == key);
            if (line == null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
                File.AppendAllLines(ConfigFilePath, new[] { $"# [{section}] {description}", $"{key} = {Convert.ToString(defaultValue, CultureInfo.InvariantCulture)}" });
                return new ConfigEntry<T> { Value = defaultValue };
            }
            string value = line.Substring(line.IndexOf('=') + 1).Trim();
            return new ConfigEntry<T> { Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) };
        }
    }
}
