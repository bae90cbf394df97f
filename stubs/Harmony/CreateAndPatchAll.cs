// Stand-in for the one call of the mod loader's Harmony build that the served Lib.Harmony lacks;
// the patching itself is Lib.Harmony's.
using System;

namespace HarmonyLib;

public static class HarmonyLoaderExtensions
{
	extension(Harmony)
	{
		/// <summary>Creates a Harmony with that id and applies the [HarmonyPatch] methods of the class.</summary>
		public static Harmony CreateAndPatchAll(Type type, string harmonyInstanceId)
		{
			var harmony = new Harmony(harmonyInstanceId);
			harmony.CreateClassProcessor(type).Patch();
			return harmony;
		}
	}
}
