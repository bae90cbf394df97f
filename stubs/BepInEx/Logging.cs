// Stand-in for the BepInEx mod loader: log sources writing to the console.
using System;

namespace BepInEx.Logging;

public class ManualLogSource(string sourceName)
{
	public static event Action<string, string> LogWritten;

	public string SourceName { get; } = sourceName;

	public void LogInfo(object data) => Log("Info", data);
	public void LogWarning(object data) => Log("Warning", data);
	public void LogError(object data) => Log("Error", data);

	private void Log(string level, object data)
	{
		var message = data?.ToString();
		Console.Out.WriteLine($"[{level}: {SourceName}] {message}");
		LogWritten?.Invoke(level, message);
	}
}
