// Stand-in for the BepInEx mod loader: plug-in attributes, settings read from and written to the
// plug-in's config file, and a console log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public readonly string GUID = GUID, Name = Name;
    }

    /// <summary>The game process that the plug-in is meant for; this stand-in doesn't check it.</summary>
    public class BepInProcess(string ProcessName) : Attribute;

    public class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            // The path is relative to the working directory, whereas BepInEx places it under its
            // own config folder.
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>(T value)
    {
        public T Value { get; set; } = value;
    }

    /// <summary>`[Section]` headers, `Key = value` lines and `#` comments; missing keys are appended.</summary>
    public class ConfigFile
    {
        readonly string path;
        readonly Dictionary<string, string> values = new();
        string lastSection;

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path))
                return;
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.StartsWith('[') && line.EndsWith(']'))
                    lastSection = line[1..^1];
                else if (!line.StartsWith('#') && line.Split('=', 2) is [var key, var value])
                    values[lastSection + "." + key.Trim()] = value.Trim();
            }
        }

        /// <summary>
        /// Each call makes a new entry and appends only a missing key. BepInEx instead returns the
        /// entry already bound for that key and saves the whole file.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (values.TryGetValue(section + "." + key, out var text))
                return new ConfigEntry<T>((T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.AppendAllText(path, (section == lastSection ? "" : $"[{section}]\n") +
                $"# {description}\n{key} = {Convert.ToString(defaultValue, CultureInfo.InvariantCulture)}\n");
            lastSection = section;
            return new ConfigEntry<T>(defaultValue);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string sourceName)
    {
        public void LogInfo(object data) => Console.WriteLine($"[Info: {sourceName}] {data}");
        public void LogError(object data) => Console.WriteLine($"[Error: {sourceName}] {data}");
    }
}
