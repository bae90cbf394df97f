// Stand-in for the BepInEx mod loader: plugin attributes, paths and the plugin base class.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin(string guid, string name, string version) : Attribute
{
	public string GUID { get; } = guid;
	public string Name { get; } = name;
	public string Version { get; } = version;
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class BepInDependency(string guid) : Attribute
{
	public string GUID { get; } = guid;
}

public class PluginInfo
{
	public BepInPlugin Metadata { get; internal set; }
}

public static class Paths
{
	/// <summary>
	/// Settable by anyone here; in BepInEx the setter is private and the loader fills it in at
	/// startup.
	/// </summary>
	public static string GameRootPath { get; set; }
	public static string ConfigPath => Path.Combine(GameRootPath, "BepInEx", "config");
	public static string CachePath => Path.Combine(GameRootPath, "BepInEx", "cache");
}

public abstract class BaseUnityPlugin : MonoBehaviour
{
	protected BaseUnityPlugin()
	{
		var meta = GetType().GetCustomAttribute<BepInPlugin>(false)
			?? throw new InvalidOperationException($"{GetType()} has no [BepInPlugin] attribute.");
		Info = new PluginInfo { Metadata = meta };
		Logger = new ManualLogSource(meta.Name);
		Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), true);
	}

	public PluginInfo Info { get; }
	protected ManualLogSource Logger { get; }
	protected ConfigFile Config { get; }
}
