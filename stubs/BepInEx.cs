// Stand-in for the BepInEx mod loader: the plug-in attribute, base class and config file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
namespace BepInEx {
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute {
        public string GUID { get; }
        /// <summary>
        /// Name and Version are ignored in this stub, while BepInEx keeps them on the attribute.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;
    }
    public class BaseUnityPlugin : MonoBehaviour {
        protected Configuration.ConfigFile Config { get; }
        protected BaseUnityPlugin() {
            string guid = GetType().GetCustomAttribute<BepInPlugin>().GUID;
            Config = new(Path.Combine("BepInEx", "config", guid + ".cfg"));
        }
    }
}
namespace BepInEx.Configuration {
    public class ConfigEntry<T> {
        /// <summary>
        /// Setting Value here only stores it, while in BepInEx the setter also raises
        /// SettingChanged and, by default, saves the config file.
        /// </summary>
        public T Value { get; set; }
        internal ConfigEntry(T value) => Value = value;
    }
    // Keeps "[Section]" headers and "Key = value" lines, read and written in invariant culture.
    public class ConfigFile {
        private readonly string path;
        private readonly Dictionary<(string, string), string> stored = new();
        private readonly List<(string Section, string Key, string Description, Func<object?> Value)> bound = new();
        public ConfigFile(string path) {
            this.path = path;
            if(!File.Exists(path)) return;
            string section = "";
            foreach(string line in File.ReadAllLines(path).Select(l => l.Trim())) {
                int eq = line.IndexOf('=');
                if(line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2);
                else if(!line.StartsWith("#") && eq > 0)
                    stored[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }
        // Takes the stored value when the key is in the file, else the default, and saves the file.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) {
            ConfigEntry<T> entry = new(stored.TryGetValue((section, key), out string? text)
                ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue);
            bound.Add((section, key, description, () => entry.Value));
            StringBuilder file = new();
            foreach(var group in bound.GroupBy(e => e.Section)) {
                file.AppendLine($"[{group.Key}]").AppendLine();
                foreach(var e in group)
                    file.AppendLine($"# {e.Description}").AppendLine(FormattableString.Invariant($"{e.Key} = {e.Value()}")).AppendLine();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, file.ToString());
            return entry;
        }
    }
}
