// Stand-in for the BepInEx mod loader: finds the plugins of an assembly and starts them.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx.Bootstrap;

public static class Chainloader
{
	public static List<BaseUnityPlugin> LoadPlugins(Assembly assembly) =>
		assembly.GetTypes()
			.Where(t => !t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t))
			.Select(t => (Type: t, Meta: t.GetCustomAttribute<BepInPlugin>(false)))
			.Where(p => p.Meta != null)
			.Select(p => (BaseUnityPlugin)new GameObject(p.Meta.GUID).AddComponent(p.Type))
			.ToList();
}
