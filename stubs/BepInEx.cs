// Stand-in for BepInEx, the mod loader: plugin attributes, the plugin base class with its
// settings file and log. Loading a plugin is the host's part: it adds the plugin's type to a
// GameObject, and Awake runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The version argument is dropped here, whereas the BepInEx attribute keeps it in a
        /// Version property.
        /// </summary>
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        /// <summary>
        /// The GUID is discarded in this stub, unlike the BepInEx attribute, which keeps it as
        /// DependencyGUID.
        /// </summary>
        public BepInDependency(string dependencyGuid) { }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        /// <summary>
        /// Value is a plain property here: setting it neither raises SettingChanged nor saves the
        /// file, as a BepInEx entry does.
        /// </summary>
        public T Value { get; set; }
    }

    /// <summary>
    /// "[Section]" and "Key = value" lines. A bound value comes from the file, else its default;
    /// a key the file lacks is written to it with its default.
    /// </summary>
    public class ConfigFile
    {
        private readonly string path;
        private readonly List<KeyValuePair<string, string>> keys = new List<KeyValuePair<string, string>>();
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private readonly Dictionary<string, string> descriptions = new Dictionary<string, string>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && equals > 0)
                    Add(section, line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim());
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntry<T> entry = new ConfigEntry<T> { Value = defaultValue };
            string id = section + "\n" + key, text;
            descriptions[id] = description;
            if (values.TryGetValue(id, out text))
            {
                try { entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
                catch (FormatException) { }
                return entry;
            }
            Add(section, key, defaultValue is bool ? defaultValue.ToString().ToLowerInvariant() : Convert.ToString(defaultValue, CultureInfo.InvariantCulture));
            Save();
            return entry;
        }

        private void Add(string section, string key, string value)
        {
            string id = section + "\n" + key;
            if (!values.ContainsKey(id)) keys.Add(new KeyValuePair<string, string>(section, key));
            values[id] = value;
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            List<string> lines = new List<string>();
            foreach (IGrouping<string, KeyValuePair<string, string>> section in keys.GroupBy(k => k.Key))
            {
                lines.Add("[" + section.Key + "]");
                lines.Add("");
                foreach (KeyValuePair<string, string> key in section)
                {
                    string id = section.Key + "\n" + key.Value, description;
                    if (descriptions.TryGetValue(id, out description)) lines.Add("## " + description);
                    lines.Add(key.Value + " = " + values[id]);
                    lines.Add("");
                }
            }
            File.WriteAllLines(path, lines);
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>Writes "[Level  :Source] text" lines to the console.</summary>
    public class ManualLogSource
    {
        private readonly string source;

        public ManualLogSource(string sourceName) { source = sourceName; }

        public void LogInfo(object data) { Console.WriteLine("[Info   :" + source + "] " + data); }
        public void LogWarning(object data) { Console.WriteLine("[Warning:" + source + "] " + data); }
        public void LogError(object data) { Console.WriteLine("[Error  :" + source + "] " + data); }
    }
}
