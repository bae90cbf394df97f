// Stand-in for the BepInEx mod loader: config files in the plain .cfg form.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration;

public class ConfigFile
{
	private readonly string path;
	private readonly Dictionary<(string, string), string> stored = new();
	private readonly Dictionary<(string, string), object> entries = new();
	private readonly List<(string Section, Func<string> Text)> blocks = new();

	public ConfigFile(string configPath, bool saveOnInit)
	{
		path = configPath;
		if (File.Exists(path))
		{
			var section = "";
			foreach (var raw in File.ReadAllLines(path))
			{
				var line = raw.Trim();
				if (line.StartsWith('[') && line.EndsWith(']'))
					section = line[1..^1].Trim();
				else if (!line.StartsWith('#') && line.IndexOf('=') is var i and > 0)
					stored[(section, line[..i].Trim())] = line[(i + 1)..].Trim();
			}
		}
		if (saveOnInit)
			Save();
	}

	public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
		Bind(section, key, defaultValue, new ConfigDescription(description));

	public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
	{
		if (entries.TryGetValue((section, key), out var existing))
			return (ConfigEntry<T>)existing;
		var entry = new ConfigEntry<T>(this, defaultValue, configDescription ?? new ConfigDescription(""),
			stored.TryGetValue((section, key), out var text) ? text : null);
		entries[(section, key)] = entry;
		blocks.Add((section, () => Block(key, entry)));
		Save();
		return entry;
	}

	/// <summary>
	/// BepInEx also writes a "# Setting type" line and any acceptable values above each key; this
	/// stub writes only description, default and key.
	/// </summary>
	private static string Block<T>(string key, ConfigEntry<T> entry)
	{
		var text = new StringBuilder();
		if (!string.IsNullOrEmpty(entry.Description.Description))
			text.AppendLine("## " + entry.Description.Description.ReplaceLineEndings(Environment.NewLine + "## "));
		text.AppendLine("# Default value: " + Format(entry.DefaultValue));
		return text.AppendLine($"{key} = {Format(entry.Value)}").ToString();
	}

	internal void Save()
	{
		var text = new StringBuilder();
		// Only bound entries are written, so keys read from the file but not bound are dropped;
		// BepInEx keeps such orphaned entries.
		foreach (var section in blocks.GroupBy(b => b.Section))
		{
			text.AppendLine($"[{section.Key}]").AppendLine();
			foreach (var block in section)
				text.Append(block.Text()).AppendLine();
		}
		Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
		File.WriteAllText(path, text.ToString());
	}

	private static string Format(object value) =>
		value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

	internal static T Parse<T>(string text, T fallback)
	{
		try
		{
			var type = typeof(T);
			return (T)(type == typeof(string) ? text
				: type.IsEnum ? Enum.Parse(type, text, true)
				: type == typeof(float) ? float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture)
				: Convert.ChangeType(text, type, CultureInfo.InvariantCulture));
		}
		catch
		{
			return fallback;
		}
	}
}

public class ConfigEntry<T>
{
	private readonly ConfigFile file;
	private T value;

	internal ConfigEntry(ConfigFile file, T defaultValue, ConfigDescription description, string storedText)
	{
		this.file = file;
		DefaultValue = defaultValue;
		Description = description;
		value = Clamp(storedText == null ? defaultValue : ConfigFile.Parse(storedText, defaultValue));
	}

	public T DefaultValue { get; }
	public ConfigDescription Description { get; }

	public T Value
	{
		get => value;
		set
		{
			this.value = Clamp(value);
			file.Save();
		}
	}

	private T Clamp(T candidate) =>
		Description.AcceptableValues == null ? candidate
			: Description.AcceptableValues.Clamp(candidate) is T clamped ? clamped : DefaultValue;
}

public class ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
{
	public string Description { get; } = description;
	public AcceptableValueBase AcceptableValues { get; } = acceptableValues;
}

/// <summary>Clamp returns the value to use, or null when the entry should take its default.</summary>
public abstract class AcceptableValueBase
{
	public abstract object Clamp(object value);
}

public class AcceptableValueRange<T>(T min, T max) : AcceptableValueBase where T : IComparable
{
	public override object Clamp(object value) =>
		min.CompareTo(value) > 0 ? min : max.CompareTo(value) < 0 ? max : value;
}

public class AcceptableValueList<T>(params T[] values) : AcceptableValueBase where T : IEquatable<T>
{
	/// <summary>
	/// A value outside the list gives null and so the entry's default here, where BepInEx gives the
	/// list's first value.
	/// </summary>
	public override object Clamp(object value) =>
		value is T v && values.Any(x => x.Equals(v)) ? value : null;
}
