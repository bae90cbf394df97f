// Stand-in for the game's own assembly: the vanilla prefabs that the plugin names, and no others.
using UnityEngine;

/// <summary>
/// Builds placeholder game content under one inactive holder: material and mead items with quad
/// models and blank icons, three mead status effects with their sound and visual prefabs, the
/// GP_Eikthyr effect and a wooden chest piece. Create has to run first, and only after
/// ObjectDB.instance and ZNetScene.instance exist, because Prefab parents each object to the holder
/// that Create sets, and items and effects are registered in those two lists.
/// </summary>
internal static class Vanilla
{
	private static GameObject _holder;

	private static readonly string[] Ingredients =
	{
		"Blueberries", "Thistle", "MushroomYellow", "Honey", "Raspberry", "Bloodbag", "ChickenEgg", "DeerMeat", "Vineberry",
		"MushroomSmokePuff", "FreezeGland", "Ooze", "Sap", "MushroomMagecap", "Cloudberry", "FineWood", "Bronze", "Wood"
	};

	/// <summary>Prefabs sit under an inactive holder, so they never wake up themselves.</summary>
	public static void Create()
	{
		_holder = new GameObject("_GamePrefabs");
		_holder.SetActive(false);
		foreach (var name in Ingredients)
		{
			Item(name, ItemDrop.ItemData.ItemType.Material, 50);
		}
		Item("Coins", ItemDrop.ItemData.ItemType.Material, 999).m_weight = 0f;
		Item("MeadBaseTasty", ItemDrop.ItemData.ItemType.Material, 10);
		var jam = Item("QueensJam", ItemDrop.ItemData.ItemType.Consumable, 10);
		(jam.m_food, jam.m_foodStamina, jam.m_foodBurnTime, jam.m_foodRegen) = (14f, 40f, 1200f, 2f);
		foreach (var name in new[] { "MeadStaminaMinor", "MeadStaminaMedium", "MeadTasty" })
		{
			var effect = ScriptableObject.CreateInstance<SE_Stats>();
			effect.name = "Potion_" + name;
			effect.m_name = "$se_" + name.ToLowerInvariant();
			effect.m_category = "potion";
			effect.m_ttl = 120f;
			effect.m_startEffects.m_effectPrefabs = [Effect(Prefab("sfx_drink_" + name, true)), Effect(Prefab("vfx_drink_" + name, false))];
			effect.m_stopEffects.m_effectPrefabs = [Effect(Prefab("vfx_drink_end_" + name, false))];
			ObjectDB.instance.m_StatusEffects.Add(effect);
			Item(name, ItemDrop.ItemData.ItemType.Consumable, 10).m_consumeStatusEffect = effect;
		}

		var eikthyr = ScriptableObject.CreateInstance<StatusEffect>();
		eikthyr.name = "GP_Eikthyr";
		eikthyr.m_name = "$se_eikthyr_name";
		eikthyr.m_ttl = 300f;
		var glow = Prefab("vfx_gp_eikthyr", false);
		Prefab("sfx_gp_eikthyr_inner", true).transform.parent = glow.transform;
		eikthyr.m_startEffects.m_effectPrefabs = [Effect(Prefab("sfx_gp_eikthyr", true)), Effect(glow)];
		ObjectDB.instance.m_StatusEffects.Add(eikthyr);

		Chest();
	}

	private static EffectList.EffectData Effect(GameObject prefab) => new() { m_prefab = prefab, m_attach = true };

	private static GameObject Prefab(string name, bool sound)
	{
		var prefab = new GameObject(name);
		prefab.transform.parent = _holder.transform;
		if (sound)
		{
			prefab.AddComponent<AudioSource>();
			prefab.AddComponent<ZSFX>();
		}
		return prefab;
	}

	private static ItemDrop.ItemData.SharedData Item(string name, ItemDrop.ItemData.ItemType type, int stack)
	{
		var prefab = Prefab(name, false);
		var shared = prefab.AddComponent<ItemDrop>().m_itemData.m_shared;
		shared.m_name = "$item_" + name.ToLowerInvariant();
		shared.m_description = shared.m_name + "_description";
		shared.m_icons = [Icon(name)];
		shared.m_itemType = type;
		shared.m_maxStackSize = stack;
		shared.m_weight = 0.5f;
		Model(prefab.transform, "model");
		prefab.GetComponentInChildren<MeshRenderer>().gameObject.AddComponent<MeshCollider>().sharedMesh = prefab.GetComponentInChildren<MeshFilter>().sharedMesh;
		ObjectDB.instance.m_items.Add(prefab);
		ZNetScene.instance.m_prefabs.Add(prefab);
		return shared;
	}

	/// <summary>A plain quad as the model, and a blank icon.</summary>
	private static void Model(Transform parent, string name)
	{
		var model = new GameObject(name);
		model.transform.parent = parent;
		var mesh = new Mesh { name = parent.name + "_" + name };
		mesh.SetVertices([Vector3.zero, Vector3.right, Vector3.up, new Vector3(1, 1, 0)]);
		mesh.SetNormals([Vector3.back, Vector3.back, Vector3.back, Vector3.back]);
		mesh.SetUVs(0, [new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1)]);
		mesh.SetTriangles([0, 2, 1, 2, 3, 1], 0);
		mesh.RecalculateBounds();
		model.AddComponent<MeshFilter>().sharedMesh = mesh;
		model.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = parent.name + "_mat" };
	}

	private static Sprite Icon(string name)
	{
		var texture = new Texture2D(32, 32) { name = name + "_icon" };
		return Sprite.Create(texture, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
	}

	private static void Chest()
	{
		var chest = Prefab("piece_chest_wood", false);
		chest.AddComponent<ZNetView>();
		var piece = chest.AddComponent<Piece>();
		(piece.m_name, piece.m_category, piece.m_icon) = ("$piece_chestwooden", Piece.PieceCategory.Furniture, Icon("piece_chest_wood"));
		var container = chest.AddComponent<Container>();
		(container.m_name, container.m_width, container.m_height) = ("$piece_chestwooden", 5, 2);
		chest.AddComponent<WearNTear>();
		var model = new GameObject("New");
		model.transform.parent = chest.transform;
		Model(model.transform, "chest");
		Model(model.transform, "lid");
		model.AddComponent<LODGroup>();
		new GameObject("floor_2x2_snow").transform.parent = chest.transform;
		ZNetScene.instance.m_prefabs.Add(chest);
	}
}
