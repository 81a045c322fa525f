// Stand-in for BepInEx 5: the plug-in base class, its attribute, the log and the chainloader that starts plug-ins.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx {
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute {
        public BepInPlugin(string GUID, string Name, string Version) {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour {
        /// <summary>Made before Awake, from the class's BepInPlugin, as BepInEx does.</summary>
        protected BaseUnityPlugin() {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"), true);
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging {
    public class ManualLogSource {
        private readonly string _source;

        public ManualLogSource(string sourceName) {
            _source = sourceName;
        }

        public void LogInfo(object data) {
            Log("Info", data);
        }

        public void LogWarning(object data) {
            Log("Warning", data);
        }

        public void LogError(object data) {
            Log("Error", data);
        }

        private void Log(string level, object data) {
            Console.WriteLine($"[{level}:{_source}] {data}");
        }
    }
}

namespace BepInEx.Bootstrap {
    public static class Chainloader {
        /// <summary>Starts every [BepInPlugin] class of the assembly on a GameObject of its own.</summary>
        public static List<BaseUnityPlugin> Start(Assembly assembly) {
            var plugins = new List<BaseUnityPlugin>();
            foreach (Type type in assembly.GetTypes()) {
                if (typeof(BaseUnityPlugin).IsAssignableFrom(type) && type.GetCustomAttribute<BepInPlugin>() != null)
                    plugins.Add((BaseUnityPlugin)new GameObject(type.FullName).AddComponent(type));
            }
            return plugins;
        }
    }
}
