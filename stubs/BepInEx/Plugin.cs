// Stand-in for BepInEx (not served by any registry here): the plug-in attributes, base class, paths
// and the loader part that hands a plug-in its Config and Log, written from the plug-in's callers.
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin(string guid, string name, string version) : Attribute
    {
        public string GUID { get; } = guid;
        public string Name { get; } = name;
        public string Version { get; } = version;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency(string dependencyGuid, BepInDependency.DependencyFlags flags) : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2
        }

        public string DependencyGUID { get; } = dependencyGuid;
        public DependencyFlags Flags { get; } = flags;
    }

    public static class Paths
    {
        /// <summary>Plug-ins folder, which holds each plug-in's assembly and data folder; set by the loader.</summary>
        public static string PluginPath { get; internal set; } = "";
    }

    /// <summary>
    /// Loads a plug-in the way the loader does: its config file is named after its GUID in the
    /// config folder, PluginPath is the folder the plug-in's assembly lies in, then Load() runs.
    /// </summary>
    public static class PluginLoader
    {
        public static NET.Common.BasePlugin Load(Type pluginType, string configPath)
        {
            var info = pluginType.GetCustomAttribute<BepInPlugin>()
                ?? throw new InvalidOperationException($"{pluginType} has no BepInPlugin attribute");
            Paths.PluginPath = Path.GetDirectoryName(pluginType.Assembly.Location);
            var plugin = (NET.Common.BasePlugin)Activator.CreateInstance(pluginType);
            plugin.Config = new ConfigFile(Path.Combine(configPath, info.GUID + ".cfg"));
            plugin.Log = new ManualLogSource(info.Name);
            plugin.Load();
            return plugin;
        }
    }
}

namespace BepInEx.NET.Common
{
    public abstract class BasePlugin
    {
        public ConfigFile Config { get; internal set; }
        public ManualLogSource Log { get; internal set; }

        public abstract void Load();
    }
}
