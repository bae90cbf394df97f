/*
 * Builds four building pieces, each cloned from the wooden chest prefab with its model emptied out
 * and replaced by the mod's own meshes and materials. Bind calls Bind on each piece's settings and
 * copies the deposit machine's coin payout and the tap's serving count into static fields of those
 * components. Register reads each setting's Enabled flag and Ingredients string, so it should run
 * after Bind. It passes every enabled piece to the attempt callback under its localization token,
 * and parse turns that token plus the ingredient string into Jotunn requirements.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace KongStrong
{
    /// <summary>Building pieces. Each one can be switched off and re-tuned in the configuration file.</summary>
    internal static class Pieces
    {
        /// <summary>
        /// Key also names the configuration section: Bind below files CoinsPerEmpty under
        /// Automat.Key and Servings under Tap.Key. Ingredients use the comma-separated Item:Amount
        /// form that is handed to parse.
        /// </summary>
        public static readonly PieceSettings Fridge = new PieceSettings { Key = "Fridge", Ingredients = "FineWood:6,Bronze:2,FreezeGland:1" };
        public static readonly PieceSettings Pyramid = new PieceSettings { Key = "CanPyramid", Ingredients = "KongLeergut:10" };
        public static readonly PieceSettings Automat = new PieceSettings { Key = "DepositMachine", Ingredients = "FineWood:8,Bronze:3" };
        /// <summary>
        /// The tap's cost includes one XXL canister, which AddTap marks as not recovered on
        /// teardown.
        /// </summary>
        public static readonly PieceSettings Tap = new PieceSettings { Key = "Tap", Ingredients = "KongStrongXXL:1,Wood:6" };

        /// <summary>Reads the piece settings.</summary>
        public static void Bind(ConfigFile config)
        {
            Fridge.Bind(config);
            Pyramid.Bind(config);
            Automat.Bind(config);
            Tap.Bind(config);

            // The value is copied once at bind time and has no lower bound, so 0 pays nothing per
            // empty.
            KongDepositMachine.CoinsPerEmpty = config.Bind(Automat.Key, "CoinsPerEmpty", 1, "Coins paid for each empty.").Value;
            // Mathf.Max keeps at least one serving, so a configured 0 or -5 becomes 1.
            KongTap.Full = Mathf.Max(1, config.Bind(Tap.Key, "Servings", 38, "Drinks in one XXL canister on the tap.").Value);
        }

        /// <summary>
        /// Registers the enabled pieces. Each one is handed to <paramref name="attempt"/> on its own,
        /// so a failing piece does not stop the others.
        /// </summary>
        public static void Register(System.Func<string, string, Jotunn.Configs.RequirementConfig[]> parse, System.Action<string, System.Action> attempt)
        {
            // The lambda defers AddFridge until attempt invokes it, so each piece's build runs
            // inside attempt's own handling.
            if (Fridge.Enabled)
            {
                attempt("piece_kong_fridge", () => AddFridge(parse));
            }

            if (Pyramid.Enabled)
            {
                attempt("piece_kong_pyramid", () => AddPyramid(parse));
            }

            if (Automat.Enabled)
            {
                attempt("piece_kong_automat", () => AddAutomat(parse));
            }

            if (Tap.Enabled)
            {
                attempt("piece_kong_tap", () => AddTap(parse));
            }
        }

        /// <summary>Every piece starts from the wooden chest, stripped of its model.</summary>
        private static GameObject FromChest(string name, bool keepContainer, out Transform model)
        {
            // The clone keeps the chest's components, including the Piece and the Container that
            // the Add methods adjust or remove.
            GameObject prefab = PrefabManager.Instance.CreateClonedPrefab(name, "piece_chest_wood");

            // The snow floor child is removed only if the chest has one; if it is absent, the step
            // is skipped.
            Transform floor = prefab.transform.Find("floor_2x2_snow");
            if (floor != null)
            {
                Object.DestroyImmediate(floor.gameObject);
            }

            // If the chest has no child named New, model is null and the loop below throws inside
            // the attempt callback.
            model = prefab.transform.Find("New");

            // Children are collected first so that none are destroyed while the transform is still
            // being enumerated.
            List<GameObject> children = new List<GameObject>();
            foreach (Transform child in model)
            {
                children.Add(child.gameObject);
            }

            children.ForEach(Object.DestroyImmediate);
            // The LODGroup is dropped together with the child renderers it grouped.
            LODGroup lod = model.GetComponent<LODGroup>();
            if (lod != null)
            {
                Object.DestroyImmediate(lod);
            }

            // Only the fridge keeps its Container; the other pieces lose it, so they do not open
            // as storage.
            if (!keepContainer)
            {
                Object.DestroyImmediate(prefab.GetComponent<Container>());
            }

            return prefab;
        }

        private static void Add(GameObject prefab, string token, string icon, string category, string station, RequirementConfig[] requirements)
        {
            // Name and Description are localization tokens, for example $piece_kong_fridge and
            // $piece_kong_fridge_desc.
            PieceConfig config = new PieceConfig
            {
                Name = "$" + token,
                Description = "$" + token + "_desc",
                Icon = Icons.Get(icon),
                PieceTable = PieceTables.Hammer,
                Category = category,
                CraftingStation = station,
                Requirements = requirements
            };

            PieceManager.Instance.AddPiece(new CustomPiece(prefab, false, config));
        }

        private static void AddFridge(System.Func<string, string, RequirementConfig[]> parse)
        {
            GameObject prefab = FromChest("piece_kong_fridge", keepContainer: true, out Transform model);

            Material skin = Visuals.PieceMaterial("tex_fridge");

            Visuals.AddPart(model, "body", Models.FridgeBody(), skin, Vector3.zero, Quaternion.identity, collide: true);

            Mesh door = Models.FridgeDoor();
            // Both doors share this hinge point and differ only in rotation: the open door is
            // turned 100 degrees about the vertical axis.
            Vector3 hinge = new Vector3(0.45f, 0f, 0.375f);
            GameObject closed = Visuals.AddPart(model, "door_closed", door, skin, hinge, Quaternion.identity, collide: false);
            GameObject open = Visuals.AddPart(model, "door_open", door, skin, hinge, Quaternion.Euler(0f, 100f, 0f), collide: false);
            // The open door starts hidden; the Container gets both door objects through m_open and
            // m_closed below.
            open.SetActive(false);

            // FromChest kept the Container because keepContainer is true, so this lookup finds it.
            // A 4 by 4 grid gives 16 slots.
            Container container = prefab.GetComponent<Container>();
            container.m_name = "$piece_kong_fridge";
            container.m_width = 4;
            container.m_height = 4;
            container.m_open = open;
            container.m_closed = closed;

            Add(prefab, "piece_kong_fridge", "fridge", PieceCategories.Furniture, CraftingStations.Workbench, parse("piece_kong_fridge", Fridge.Ingredients));
        }

        private static void AddPyramid(System.Func<string, string, RequirementConfig[]> parse)
        {
            GameObject prefab = FromChest("piece_kong_pyramid", keepContainer: false, out Transform model);

            // The row index picks both the mesh and the material, so row 0 uses the sugar-free
            // texture and row 3 the toxic one.
            string[] kinds = { "tex_can_sugarfree", "tex_can_classic", "tex_can_frost", "tex_can_toxic" };
            for (int row = 0; row < 4; row++)
            {
                Visuals.AddPart(model, "row" + row, Models.PyramidRow(row), Visuals.PieceMaterial(kinds[row]), Vector3.zero, Quaternion.identity, collide: false);
            }

            // None of the can rows collide, so this single box is the pyramid's collider. Its
            // centre at 0.48 with a height of 0.96 puts its bottom at y = 0.
            BoxCollider wall = model.gameObject.AddComponent<BoxCollider>();
            wall.center = new Vector3(0f, 0.48f, 0f);
            wall.size = new Vector3(0.42f, 0.96f, 0.10f);

            prefab.GetComponent<Piece>().m_comfort = 1;

            // No crafting station is given for the pyramid, unlike the other three pieces.
            Add(prefab, "piece_kong_pyramid", "pyramid", PieceCategories.Furniture, null, parse("piece_kong_pyramid", Pyramid.Ingredients));
        }

        private static void AddAutomat(System.Func<string, string, RequirementConfig[]> parse)
        {
            GameObject prefab = FromChest("piece_kong_automat", keepContainer: false, out Transform model);

            // The language is checked once, when the prefab is built. If Localization.instance is
            // still null, the English texture is used.
            bool german = Localization.instance != null && Localization.instance.GetSelectedLanguage() == "German";
            Visuals.AddPart(model, "body", Models.Automat(), Visuals.PieceMaterial(german ? "tex_automat" : "tex_automat_en"), Vector3.zero, Quaternion.identity, collide: true);

            prefab.AddComponent<KongDepositMachine>();

            Add(prefab, "piece_kong_automat", "automat", PieceCategories.Misc, CraftingStations.Workbench, parse("piece_kong_automat", Automat.Ingredients));
        }

        private static void AddTap(System.Func<string, string, RequirementConfig[]> parse)
        {
            GameObject prefab = FromChest("piece_kong_tap", keepContainer: false, out Transform model);

            Visuals.AddPart(model, "stand", Models.TapStand(), Visuals.PieceMaterial("tex_wood"), Vector3.zero, Quaternion.identity, collide: true);
            Visuals.AddPart(model, "canister", Models.TapCanister(), Visuals.PieceMaterial("tex_xxl"), Vector3.zero, Quaternion.identity, collide: true);

            prefab.AddComponent<KongTap>();

            RequirementConfig[] costs = parse("piece_kong_tap", Tap.Ingredients);

            // The canister built into the tap is not given back when the tap is torn down.
            foreach (RequirementConfig requirement in costs)
            {
                // Only the requirement whose item is exactly KongStrongXXL loses recovery; the
                // wood is still refunded.
                if (requirement.Item == "KongStrongXXL")
                {
                    requirement.Recover = false;
                }
            }

            Add(prefab, "piece_kong_tap", "tap", PieceCategories.Misc, CraftingStations.Workbench, costs);
        }
    }
}
