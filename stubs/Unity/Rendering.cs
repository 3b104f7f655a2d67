// Stand-in for Unity's rendering types (UnityEngine, .Rendering, .AI): textures hold their pixels; materials, shaders, meshes, lights and sprites are plain holders.
using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine.Rendering
{
	public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine.AI
{
	public enum NavMeshObstacleShape { Capsule, Box }

	public sealed class NavMeshObstacle : Behaviour
	{
		public NavMeshObstacleShape shape { get; set; }
		public Vector3 center { get; set; }
		public Vector3 size { get; set; }
		public bool carving { get; set; }
	}
}

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
	public enum LightType { Spot, Directional, Point, Area }
	public enum LightShadows { None, Hard, Soft }
	[Flags] public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4 }

	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
		public int anisoLevel { get; set; } = 1;
	}

	public sealed class Texture2D : Texture
	{
		// Mip level 0 only, rows bottom-up as in Unity.
		private readonly Color32[] _px;
		private static Texture2D _white;

		public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = true)
		{
			this.width = width;
			this.height = height;
			// The format and mipChain arguments are ignored, and every texture stores one Color32
			// per pixel, unlike Unity, where they set the storage format and the mip levels.
			_px = new Color32[width * height];
		}

		public static Texture2D whiteTexture
		{
			get
			{
				if (_white != null) return _white;
				_white = new Texture2D(4, 4) { name = "white" };
				for (int i = 0; i < 16; i++) _white._px[i] = new Color32(255, 255, 255, 255);
				return _white;
			}
		}

		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) _px[y * width + x] = c; }
		/// <summary>
		/// Out-of-range coordinates are always clamped here, unlike Unity, which clamps or repeats
		/// them according to wrapMode.
		/// </summary>
		public Color GetPixel(int x, int y) => _px[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
		public void SetPixels32(Il2CppStructArray<Color32> colors) => Array.Copy((Color32[])colors, _px, Math.Min(_px.Length, colors.Length));
		public Color32[] GetPixels32() => (Color32[])_px.Clone();

		// RGBA32 bytes; mip levels after the first are ignored.
		public void LoadRawTextureData(Il2CppStructArray<byte> data)
		{
			for (int i = 0; i < _px.Length && i * 4 + 3 < data.Length; i++)
				_px[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]);
		}

		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
	}

	public sealed class Shader : Object
	{
		// Every shader the game ships answers by name.
		public static Shader Find(string name) => new Shader { name = name };
	}

	public class Material : Object
	{
		private readonly Dictionary<string, object> _props = new Dictionary<string, object>();
		private readonly HashSet<string> _keywords = new HashSet<string>();
		public Shader shader { get; set; }
		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get; set; }
		public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; }

		public Material(Shader shader) { this.shader = shader; }

		public Material(Material source)
		{
			shader = source.shader;
			color = source.color;
			mainTexture = source.mainTexture;
			foreach (var kv in source._props) _props[kv.Key] = kv.Value;
		}

		/// <summary>
		/// This is always true, unlike Unity, where the answer depends on the material's shader.
		/// </summary>
		public bool HasProperty(string name) => true;
		public void SetColor(string name, Color c) => _props[name] = c;
		public void SetFloat(string name, float f) => _props[name] = f;
		public void SetTexture(string name, Texture t) => _props[name] = t;
		public void EnableKeyword(string k) => _keywords.Add(k);
	}

	public sealed class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = Array.Empty<Vector3>();
		public Vector3[] normals { get; set; } = Array.Empty<Vector3>();
		public Vector2[] uv { get; set; } = Array.Empty<Vector2>();
		public int[] triangles { get; set; } = Array.Empty<int>();
		public Rendering.IndexFormat indexFormat { get; set; }
		public bool isReadable => true;

		private static readonly Dictionary<PrimitiveType, Mesh> Prims = new Dictionary<PrimitiveType, Mesh>();
		internal static Mesh Primitive(PrimitiveType t) => Prims.TryGetValue(t, out var m) ? m : Prims[t] = new Mesh { name = t.ToString() };

		public void RecalculateBounds() { }

		public void RecalculateNormals()
		{
			var n = new Vector3[vertices.Length];
			for (int i = 0; i + 2 < triangles.Length; i += 3)
			{
				int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
				var f = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
				n[a] += f; n[b] += f; n[c] += f;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			normals = n;
		}

		/// <summary>
		/// Only vertices and triangles are merged, and normals and uv are left as they were, unlike
		/// Unity; mergeSubMeshes is ignored.
		/// </summary>
		public void CombineMeshes(Il2CppStructArray<CombineInstance> parts, bool mergeSubMeshes, bool useMatrices)
		{
			var v = new List<Vector3>();
			var t = new List<int>();
			for (int i = 0; i < parts.Length; i++)
			{
				var p = parts[i];
				int at = v.Count;
				foreach (var x in p.mesh.vertices) v.Add(useMatrices ? p.transform.MultiplyPoint3x4(x) : x);
				foreach (int k in p.mesh.triangles) t.Add(k + at);
			}
			vertices = v.ToArray();
			triangles = t.ToArray();
		}
	}

	public struct CombineInstance
	{
		public Mesh mesh { get; set; }
		public Matrix4x4 transform { get; set; }
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get; set; }
		// In Unity reading .material makes a copy for this renderer; here it is the shared one.
		public Material material { get => sharedMaterial; set => sharedMaterial = value; }
	}

	public sealed class MeshRenderer : Renderer { }

	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
		public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
	}

	public sealed class Light : Behaviour
	{
		public LightType type { get; set; }
		public float range { get; set; } = 10f;
		public float intensity { get; set; } = 1f;
		public Color color { get; set; } = Color.white;
		public LightShadows shadows { get; set; }
	}
}
