// Stand-in for the BepInEx 5 mod loader: plug-in attributes, logger, config file and installed plug-ins.
using System.Globalization;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        public readonly string GUID, Name;

        /// <summary>
        /// Version is ignored here; BepInEx parses it and keeps it on the attribute.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { SoftDependency }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags) { }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static readonly Dictionary<string, object> PluginInfos = new();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName) => this.sourceName = sourceName;

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        /// <summary>
        /// The setter is internal here and nothing is saved after binding; in BepInEx the plug-in
        /// can set Value, and by default that is written to the file.
        /// </summary>
        public T Value { get; internal set; }
    }

    // "[Section]" lines, then "## description" and "Key = value" for each setting; what the user wrote
    // for a setting not bound yet is written back as it was.
    public class ConfigFile
    {
        private readonly string path;
        private readonly List<(string section, string key, string value, string description)> settings = new();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                if (line.StartsWith("[")) section = line.Trim('[', ']');
                else if (!line.StartsWith("#") && line.Contains('='))
                {
                    var pair = line.Split('=', 2);
                    settings.Add((section, pair[0].Trim(), pair[1].Trim(), null));
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var value = settings.Find(s => s.section == section && s.key == key).value
                        ?? Convert.ToString(defaultValue, CultureInfo.InvariantCulture);
            settings.RemoveAll(s => s.section == section && s.key == key);
            settings.Add((section, key, value, description));

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Only description and value are written; BepInEx also writes each setting's type and
            // default value as comments.
            File.WriteAllLines(path, settings.GroupBy(s => s.section).SelectMany(g =>
                g.Select(s => $"## {s.description}\n{s.key} = {s.value}\n").Prepend($"[{g.Key}]\n")));
            return new ConfigEntry<T> { Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) };
        }
    }
}
