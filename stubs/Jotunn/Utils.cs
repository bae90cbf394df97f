// Replaces the Jotunn library: its main class, network attribute, asset loading and the
// extensions namespace.
using System;
using UnityEngine;

namespace Jotunn
{
	public static class Main
	{
		public const string ModGuid = "com.jotunn.jotunn";
	}
}

namespace Jotunn.Utils
{
	public enum CompatibilityLevel
	{
		NotEnforced,
		VersionCheckOnly,
		EveryoneMustHaveMod
	}

	public enum VersionStrictness
	{
		None,
		Major,
		Minor,
		Patch
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion) : Attribute
	{
		public CompatibilityLevel EnforceModOnClients { get; } = enforceModOnClients;
		public VersionStrictness EnforceSameVersion { get; } = enforceSameVersion;
	}

	public static class AssetUtils
	{
		/// <summary>The PNG decoded into a texture, or null when it is none.</summary>
		public static Texture2D LoadImage(byte[] data)
		{
			var texture = new Texture2D(2, 2);
			return texture.LoadImage(data) ? texture : null;
		}
	}
}

namespace Jotunn.Extensions
{
	/// <summary>The plugin imports this namespace and calls none of its members.</summary>
	public static class GameObjectExtensions
	{
	}
}
