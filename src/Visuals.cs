using UnityEngine;

namespace KongStrong
{
    /// <summary>Materials from the embedded textures, and the procedural meshes put onto prefabs.</summary>
    internal static class Visuals
    {
        /// <summary>A material for an item, with its own metallic and smoothness.</summary>
        public static Material ItemMaterial(string texture, float metallic, float smoothness)
        {
            Material material = PieceMaterial(texture);
            material.SetFloat("_Metallic", metallic);
            material.SetFloat("_Glossiness", smoothness);
            return material;
        }

        /// <summary>A plain material showing the embedded texture of that name.</summary>
        public static Material PieceMaterial(string texture)
        {
            Texture2D image = Icons.Texture(texture);
            image.name = texture;
            return new Material(Shader.Find("Standard")) { name = "kong_" + texture, mainTexture = image };
        }

        /// <summary>
        /// Every model of the item, held and dropped, shows the mesh with the material, and its
        /// mesh colliders take the same shape. A glow colour makes the material emit that colour.
        /// </summary>
        public static void ApplyItem(GameObject prefab, Mesh mesh, Material material, Color? glow)
        {
            if (glow.HasValue)
            {
                material.EnableKeyword("_EMISSION");
                material.SetColor("_EmissionColor", glow.Value);
            }

            foreach (MeshFilter filter in prefab.GetComponentsInChildren<MeshFilter>(true))
            {
                filter.sharedMesh = mesh;
                MeshRenderer renderer = filter.GetComponent<MeshRenderer>();
                if (renderer != null)
                {
                    renderer.sharedMaterials = new[] { material };
                }
            }

            foreach (MeshCollider collider in prefab.GetComponentsInChildren<MeshCollider>(true))
            {
                collider.sharedMesh = mesh;
            }
        }

        /// <summary>A new child of parent showing the mesh, with a mesh collider when collide is set.</summary>
        public static GameObject AddPart(Transform parent, string name, Mesh mesh, Material material, Vector3 position,
            Quaternion rotation, bool collide)
        {
            GameObject part = new GameObject(name);
            part.layer = parent.gameObject.layer;
            part.transform.SetParent(parent, false);
            part.transform.localPosition = position;
            part.transform.localRotation = rotation;
            part.AddComponent<MeshFilter>().sharedMesh = mesh;
            part.AddComponent<MeshRenderer>().sharedMaterial = material;
            if (collide)
            {
                part.AddComponent<MeshCollider>().sharedMesh = mesh;
            }

            return part;
        }
    }
}
