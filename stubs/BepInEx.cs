// Stand-in for BepInEx: the plug-in base class, its attributes, the log source and the
// chainloader's table of loaded plug-ins. The start does the loading itself.
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }

        public string Name { get; }

        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2
        }

        /// <summary>
        /// Only read by a loader that orders plug-ins; the start loads one.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags)
        {
        }
    }

    public sealed class PluginInfo
    {
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>
        /// The log source takes the name from the plug-in's BepInPlugin attribute.
        /// </summary>
        protected BaseUnityPlugin()
        {
            var metadata = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(metadata.Name);
        }

        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>
        /// Loaded plug-ins by GUID.
        /// </summary>
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// Writes each line to the console with its level and source.
    /// </summary>
    public sealed class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data)
        {
            Log("Info", data);
        }

        public void LogWarning(object data)
        {
            Log("Warning", data);
        }

        public void LogError(object data)
        {
            Log("Error", data);
        }

        private void Log(string level, object data)
        {
            Console.WriteLine("[{0,-7}:{1}] {2}", level, SourceName, data);
        }
    }
}
