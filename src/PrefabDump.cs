/*
 * Diagnostic helpers that report what the game holds for named prefabs. ExportIcons finds each
 * prefab's item or piece icon and writes it as a PNG into a KongStrongDump folder in the BepInEx
 * cache. It copies the icon through a render texture, so the source texture need not be readable.
 * Dump walks each prefab's transform tree recursively, indenting two spaces per level, and logs
 * one line per object plus one line per component. Describe adds the fields of the component types
 * it knows. Each name is handled on its own, and in ExportIcons an exception for one name is
 * logged without stopping the rest.
 */
using System.IO;
using System.Linq;
using System.Text;
using Jotunn.Managers;
using UnityEngine;

namespace KongStrong
{
    /// <summary>
    /// Writes what JotunnLib sees of a prefab to the log: model, pieces, components, the
    /// materials the renderers use and what those shaders are.
    /// </summary>
    internal static class PrefabDump
    {
        /// <summary>Writes the icons of the named prefabs as PNG files into a folder in the BepInEx cache.</summary>
        public static void ExportIcons(BepInEx.Logging.ManualLogSource log, params string[] names)
        {
            string folder = System.IO.Path.Combine(BepInEx.Paths.CachePath, "KongStrongDump");
            // CreateDirectory does nothing if the folder already exists, so repeated exports reuse
            // it.
            System.IO.Directory.CreateDirectory(folder);

            foreach (string name in names)
            {
                try
                {
                    GameObject prefab = PrefabManager.Instance.GetPrefab(name);
                    // The first item icon is preferred. The piece icon is the fallback when there
                    // is no ItemDrop, no icon array or an empty one; a missing prefab gives null,
                    // which is logged as none.
                    Sprite icon = (prefab != null ? prefab.GetComponent<ItemDrop>()?.m_itemData.m_shared.m_icons?.FirstOrDefault() : null)
                        ?? prefab?.GetComponent<Piece>()?.m_icon;
                    if (icon == null)
                    {
                        log.LogInfo($"=== ICON {name}: none");
                        continue;
                    }

                    Texture2D readable = Readable(icon);
                    // Files are named after the prefab, so exporting again overwrites the earlier
                    // PNG.
                    System.IO.File.WriteAllBytes(System.IO.Path.Combine(folder, name + ".png"), readable.EncodeToPNG());
                    log.LogInfo($"=== ICON {name}: {readable.width}x{readable.height} -> {folder}");
                    // The copy is a native texture of its own; it is freed once written.
                    Object.DestroyImmediate(readable);
                }
                catch (System.Exception e)
                {
                    log.LogWarning($"=== ICON {name}: {e.Message}");
                }
            }
        }

        /// <summary>The sprite's texture need not be readable, so its rect is copied through a render texture.</summary>
        private static Texture2D Readable(Sprite sprite)
        {
            Texture2D source = sprite.texture;
            Rect rect = sprite.textureRect;

            // The render texture matches the whole source texture because the sprite may occupy
            // only part of it, as in an atlas.
            RenderTexture target = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
            // The active render texture is saved so the finally block can restore it even if
            // copying throws.
            RenderTexture previous = RenderTexture.active;
            try
            {
                Graphics.Blit(source, target);
                // ReadPixels reads from the active render texture, so the blitted target has to be
                // made active first.
                RenderTexture.active = target;

                // Only the sprite's rect is copied. A 32x32 sprite at (64,0) in a 128x128 texture
                // gives a 32x32 copy that starts reading at x = 64.
                Texture2D copy = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGBA32, mipChain: false);
                copy.ReadPixels(rect, 0, 0);
                // Apply uploads the read pixels so the copy holds them before EncodeToPNG.
                copy.Apply();
                return copy;
            }
            finally
            {
                RenderTexture.active = previous;
                RenderTexture.ReleaseTemporary(target);
            }
        }

        public static void Dump(BepInEx.Logging.ManualLogSource log, params string[] names)
        {
            foreach (string name in names)
            {
                GameObject prefab = PrefabManager.Instance.GetPrefab(name);
                StringBuilder text = new StringBuilder();
                // A missing prefab still gets a header line ending in NOT FOUND, so every
                // requested name appears in the log.
                text.AppendLine("=== DUMP " + name + (prefab == null ? " NOT FOUND" : ""));
                if (prefab != null)
                {
                    Walk(prefab.transform, "", text);
                }

                log.LogInfo(text.ToString());
            }
        }

        private static void Walk(Transform t, string indent, StringBuilder text)
        {
            text.AppendLine(indent + "[" + t.name + "] active=" + t.gameObject.activeSelf + " layer=" + LayerMask.LayerToName(t.gameObject.layer)
                + " pos=" + t.localPosition.ToString("F3") + " rot=" + t.localEulerAngles.ToString("F1") + " scale=" + t.localScale.ToString("F3"));

            foreach (Component c in t.GetComponents<Component>())
            {
                // Null component entries and the Transform, already described on the header line,
                // are skipped.
                if (c == null || c is Transform)
                {
                    continue;
                }

                text.AppendLine(indent + "  - " + c.GetType().Name + Describe(c));
            }

            foreach (Transform child in t)
            {
                Walk(child, indent + "  ", text);
            }
        }

        private static string Describe(Component c)
        {
            // Types without a case, including other collider types, add nothing after the type
            // name.
            switch (c)
            {
                case BoxCollider box:
                    return " center=" + box.center.ToString("F3") + " size=" + box.size.ToString("F3") + " trigger=" + box.isTrigger;
                case CapsuleCollider capsule:
                    return " center=" + capsule.center.ToString("F3") + " r=" + capsule.radius.ToString("F3") + " h=" + capsule.height.ToString("F3") + " dir=" + capsule.direction;
                case SphereCollider sphere:
                    return " center=" + sphere.center.ToString("F3") + " r=" + sphere.radius.ToString("F3");
                case MeshCollider mesh:
                    // Unity's object-to-bool test stands in for a null check, printing - when no
                    // mesh is assigned.
                    return " mesh=" + (mesh.sharedMesh ? mesh.sharedMesh.name : "-") + " convex=" + mesh.convex;
                case MeshFilter filter:
                    return filter.sharedMesh
                        ? " mesh=" + filter.sharedMesh.name + " verts=" + filter.sharedMesh.vertexCount + " bounds=" + filter.sharedMesh.bounds
                        : " mesh=-";
                case Renderer renderer:
                    // The HasProperty checks keep shaders without _MainTex or _Color from being
                    // queried for those properties.
                    return " materials=[" + string.Join("; ", renderer.sharedMaterials.Select(m => m == null
                        ? "null"
                        : m.name + " shader=" + m.shader.name
                        + " tex=" + (m.HasProperty("_MainTex") && m.mainTexture ? m.mainTexture.name : "-")
                        + " color=" + (m.HasProperty("_Color") ? m.color.ToString() : "-")
                        + " queue=" + m.renderQueue
                        + " props=" + string.Join(",", m.GetTexturePropertyNames()))) + "]";
                case Container container:
                    return " name=" + container.m_name + " size=" + container.m_width + "x" + container.m_height
                        + " open=" + (container.m_open ? container.m_open.name : "-")
                        + " closed=" + (container.m_closed ? container.m_closed.name : "-");
                case WearNTear wear:
                    return " new=" + (wear.m_new ? wear.m_new.name : "-") + " worn=" + (wear.m_worn ? wear.m_worn.name : "-")
                        + " broken=" + (wear.m_broken ? wear.m_broken.name : "-") + " hp=" + wear.m_health + " fragments=" + wear.m_fragmentRoots?.Length;
                case Piece piece:
                    return " name=" + piece.m_name + " comfort=" + piece.m_comfort + " category=" + piece.m_category;
                case ItemDrop drop:
                    return " type=" + drop.m_itemData.m_shared.m_itemType + " food=" + drop.m_itemData.m_shared.m_food + " weight=" + drop.m_itemData.m_shared.m_weight;
                case CraftingStation station:
                    return " name=" + station.m_name;
                default:
                    return "";
            }
        }
    }
}
