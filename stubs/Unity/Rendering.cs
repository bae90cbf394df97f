// Stand-in for the Unity engine: meshes, materials, textures, sprites and sound clips hold their
// data; nothing is drawn or played.
using System;
using System.Collections.Generic;
using System.Linq;
using BigGustave;

namespace UnityEngine;

/// <summary>
/// Holds mesh, material, texture and audio data in plain arrays and a dictionary, so that building
/// models, round trips of PNG files through BigGustave, copies between textures and edits of
/// samples all run without a graphics device.
/// </summary>
public struct CombineInstance
{
	public Mesh mesh { get; set; }
	public Matrix4x4 transform { get; set; }
}

public sealed class Mesh : Object
{
	public Vector3[] vertices { get; set; } = [];
	public Vector3[] normals { get; set; } = [];
	public Vector2[] uv { get; set; } = [];
	public int[] triangles { get; set; } = [];
	public Bounds bounds { get; set; }
	public int vertexCount => vertices.Length;

	public void SetVertices(List<Vector3> values) => vertices = values.ToArray();
	public void SetNormals(List<Vector3> values) => normals = values.ToArray();
	/// <summary>
	/// The channel is ignored and every call overwrites uv, unlike Unity, which writes the UV
	/// channel it is given.
	/// </summary>
	public void SetUVs(int channel, List<Vector2> values) => uv = values.ToArray();
	public void SetTriangles(List<int> values, int submesh) => triangles = values.ToArray();

	public void RecalculateBounds()
	{
		if (vertices.Length == 0)
		{
			bounds = default;
			return;
		}
		Vector3 Edge(Func<IEnumerable<float>, float> pick) => new(pick(vertices.Select(v => v.x)), pick(vertices.Select(v => v.y)), pick(vertices.Select(v => v.z)));
		Vector3 min = Edge(Enumerable.Min), max = Edge(Enumerable.Max);
		bounds = new Bounds((min + max) * 0.5f, max - min);
	}

	/// <summary>Moves every part by its matrix and merges them all into this mesh's one submesh.</summary>
	public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
	{
		var v = new List<Vector3>();
		var n = new List<Vector3>();
		var u = new List<Vector2>();
		var t = new List<int>();
		foreach (var part in combine)
		{
			var at = useMatrices ? part.transform : Matrix4x4.identity;
			t.AddRange(part.mesh.triangles.Select(i => i + v.Count));
			v.AddRange(part.mesh.vertices.Select(at.MultiplyPoint3x4));
			n.AddRange(part.mesh.normals.Select(d => at.MultiplyVector(d).normalized));
			u.AddRange(part.mesh.uv);
		}
		(vertices, normals, uv, triangles) = (v.ToArray(), n.ToArray(), u.ToArray(), t.ToArray());
	}
}

public sealed class Shader : Object
{
	/// <summary>
	/// Any name gives a new shader in this stub, unlike Unity, which returns null for a shader it
	/// cannot find.
	/// </summary>
	public static Shader Find(string name) => new() { name = name };
}

/// <summary>Keeps the properties that are set; a property counts as present once it has a value.</summary>
public class Material(Shader shader) : Object
{
	private readonly Dictionary<string, object> _properties = new();

	public Shader shader { get; set; } = shader;
	public int renderQueue { get; set; } = 2000;

	public Texture mainTexture
	{
		get => _properties.GetValueOrDefault("_MainTex") as Texture;
		set => _properties["_MainTex"] = value;
	}

	public Color color
	{
		get => GetColor("_Color");
		set => SetColor("_Color", value);
	}

	public bool HasProperty(string property) => _properties.ContainsKey(property);
	public string[] GetTexturePropertyNames() => _properties.Where(p => p.Value is Texture).Select(p => p.Key).ToArray();
	public void SetFloat(string property, float value) => _properties[property] = value;
	public void SetColor(string property, Color value) => _properties[property] = value;
	public Color GetColor(string property) => _properties.GetValueOrDefault(property) is Color c ? c : default;

	/// <summary>Keywords pick shader variants; nothing is drawn here.</summary>
	public void EnableKeyword(string keyword)
	{
	}
}

public sealed class MeshFilter : Component
{
	public Mesh sharedMesh { get; set; }
}

public class Renderer : Component
{
	public Material[] sharedMaterials { get; set; } = [];

	public Material sharedMaterial
	{
		get => sharedMaterials.FirstOrDefault();
		set => sharedMaterials = [value];
	}
}

public sealed class MeshRenderer : Renderer
{
}

public class Collider : Component
{
	public bool isTrigger { get; set; }
}

public sealed class BoxCollider : Collider
{
	public Vector3 center { get; set; }
	public Vector3 size { get; set; } = Vector3.one;
}

public sealed class CapsuleCollider : Collider
{
	public Vector3 center { get; set; }
	public float radius { get; set; } = 0.5f;
	public float height { get; set; } = 2f;
	public int direction { get; set; } = 1;
}

public sealed class SphereCollider : Collider
{
	public Vector3 center { get; set; }
	public float radius { get; set; } = 0.5f;
}

public sealed class MeshCollider : Collider
{
	public Mesh sharedMesh { get; set; }
	public bool convex { get; set; }
}

public sealed class LODGroup : Component
{
}

public static class LayerMask
{
	private static readonly string[] Builtin = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

	/// <summary>
	/// Only the six built-in layers have names here; Unity also returns the names a project gives
	/// to its own layers.
	/// </summary>
	public static string LayerToName(int layer) => layer >= 0 && layer < Builtin.Length ? Builtin[layer] : "";
}

public enum TextureFormat
{
	RGBA32 = 4
}

public enum RenderTextureFormat
{
	ARGB32
}

public enum RenderTextureReadWrite
{
	Default,
	Linear,
	sRGB
}

/// <summary>Pixels row by row from the bottom, as the engine counts them.</summary>
public class Texture : Object
{
	internal Color[] pixels = [];
	public int width { get; protected set; }
	public int height { get; protected set; }

	protected void Resize(int w, int h)
	{
		(width, height, pixels) = (w, h, new Color[w * h]);
	}
}

public sealed class Texture2D : Texture
{
	public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = true) => Resize(width, height);

	/// <summary>Decodes a PNG into this texture; false when the data is no PNG.</summary>
	public bool LoadImage(byte[] data)
	{
		Png png;
		try
		{
			png = Png.Open(data);
		}
		catch (Exception)
		{
			return false;
		}
		Resize(png.Width, png.Height);
		for (var y = 0; y < height; y++)
		{
			for (var x = 0; x < width; x++)
			{
				var p = png.GetPixel(x, height - 1 - y);
				pixels[y * width + x] = new Color(p.R / 255f, p.G / 255f, p.B / 255f, p.A / 255f);
			}
		}
		return true;
	}

	public byte[] EncodeToPNG()
	{
		var builder = PngBuilder.Create(width, height, true);
		static byte B(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255);
		for (var y = 0; y < height; y++)
		{
			for (var x = 0; x < width; x++)
			{
				var c = pixels[y * width + x];
				builder.SetPixel(new Pixel(B(c.r), B(c.g), B(c.b), B(c.a), false), x, height - 1 - y);
			}
		}
		return builder.Save();
	}

	/// <summary>Copies the rectangle of the active render texture to x, y of this texture.</summary>
	public void ReadPixels(Rect source, int destX, int destY)
	{
		var from = RenderTexture.active;
		for (var y = 0; y < (int)source.height; y++)
		{
			for (var x = 0; x < (int)source.width; x++)
			{
				pixels[(destY + y) * width + destX + x] = from.pixels[((int)source.y + y) * from.width + (int)source.x + x];
			}
		}
	}

	/// <summary>Would upload the pixels to the graphics card; there is none here.</summary>
	public void Apply()
	{
	}
}

public sealed class RenderTexture : Texture
{
	private RenderTexture(int width, int height) => Resize(width, height);

	public static RenderTexture active { get; set; }

	/// <summary>
	/// Each call makes a new texture and ignores depth, format and color space, unlike Unity, which
	/// can hand back a pooled texture of that description.
	/// </summary>
	public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) =>
		new(width, height);

	public static void ReleaseTemporary(RenderTexture texture) => DestroyImmediate(texture);
}

public static class Graphics
{
	/// <summary>Copies the source's pixels into the target, scaled to its size.</summary>
	public static void Blit(Texture source, RenderTexture dest)
	{
		for (var y = 0; y < dest.height; y++)
		{
			for (var x = 0; x < dest.width; x++)
			{
				dest.pixels[y * dest.width + x] = source.pixels[y * source.height / dest.height * source.width + x * source.width / dest.width];
			}
		}
	}
}

public sealed class Sprite : Object
{
	public Texture2D texture { get; private set; }
	public Rect textureRect { get; private set; }

	/// <summary>
	/// The pivot is ignored here, unlike Unity, which stores it on the sprite.
	/// </summary>
	public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture, textureRect = rect };
}

public sealed class AudioClip : Object
{
	private float[] _data;

	public int samples { get; private set; }
	public int channels { get; private set; }
	public int frequency { get; private set; }

	public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
		new() { name = name, samples = lengthSamples, channels = channels, frequency = frequency, _data = new float[lengthSamples * channels] };

	public bool GetData(float[] data, int offsetSamples)
	{
		Array.Copy(_data, offsetSamples * channels, data, 0, Math.Min(data.Length, _data.Length - offsetSamples * channels));
		return true;
	}

	public bool SetData(float[] data, int offsetSamples)
	{
		Array.Copy(data, 0, _data, offsetSamples * channels, Math.Min(data.Length, _data.Length - offsetSamples * channels));
		return true;
	}
}

public sealed class AudioSource : Behaviour
{
}
