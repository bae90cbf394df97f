/*
 * Loads embedded PNG resources named "KongStrong.<name>.png" into textures and wraps each in a
 * sprite pivoted at its centre. Sprites are cached by name, so later lookups reuse one instance.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Jotunn.Utils;
using UnityEngine;

namespace KongStrong;

// The drink art is shipped as embedded PNGs.
internal static class Icons
{
	/// <summary>
	/// Keyed by the bare name passed to Get; nothing here removes entries.
	/// </summary>
	private static readonly Dictionary<string, Sprite> Cache = new();

	public static Sprite Get(string name)
	{
		if (Cache.TryGetValue(name, out var cached))
		{
			return cached;
		}

		var texture = Texture(name);
		var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
		Cache[name] = sprite;

		return sprite;
	}

	public static Texture2D Texture(string name)
	{
		var resource = "KongStrong." + name + ".png";

		using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource);
		if (stream == null)
		{
			// A missing resource throws instead of returning null, so Get never caches a failed
			// lookup.
			throw new FileNotFoundException("Embedded resource missing: " + resource);
		}

		using var memory = new MemoryStream();
		stream.CopyTo(memory);

		return AssetUtils.LoadImage(memory.ToArray());
	}
}
