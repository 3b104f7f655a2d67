/*
 * Builds the props of a game room and caches what they share: materials, a lit shader and a hidden
 * template root. Prop builders such as ArcadeCabinet and Dartboard parent their output under Root,
 * which is inactive and kept across scene loads, so the objects stay dormant until they are cloned
 * or reparented. Materials are created through Mat, which caches them by key and resolves the lit
 * shader once through a fallback chain. Helpers add primitives, colliders, nav obstacles, lights
 * and audio. Combine can merge a finished prop's child meshes by material.
 */
using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace ZenroLix;

internal static class Models
{
	/// <summary>
	/// Half of 0.451, the board face's width and the width of its collider in Dartboard.
	/// </summary>
	public const float DartRadius = 0.2255f;
	public const float DartScoreRadius = 0.17f;
	/// <summary>
	/// Eight LED colours indexed by DartLed; index 7 is the near-black "off" colour and is the only
	/// one built without emission.
	/// </summary>
	private static readonly Color[] LedColors = new Color[8]
	{
		new Color(1f, 0.15f, 0.2f),
		new Color(1f, 0.6f, 0.1f),
		new Color(1f, 0.95f, 0.2f),
		new Color(0.2f, 1f, 0.35f),
		new Color(0.2f, 0.75f, 1f),
		new Color(0.65f, 0.3f, 1f),
		new Color(1f, 0.3f, 0.85f),
		new Color(0.12f, 0.12f, 0.14f)
	};
	/// <summary>
	/// Material cache keyed by name; an entry whose Unity object was destroyed compares equal to
	/// null and is rebuilt by Mat.
	/// </summary>
	private static readonly Dictionary<string, Material> Mats = new Dictionary<string, Material>();
	private static Material _dartBoardMat;
	private static Material _dartSignMat;

	private static GameObject _root;

	private static Shader _litShader;

	public const float WallHeight = 2.4f;

	public const float WallThick = 0.25f;

	/// <summary>
	/// Loads the embedded model under Root and points every node whose name starts with "Screen" at
	/// the shared screen material, renaming it to exactly "Screen". The collider is 1.85 tall with
	/// its centre at 0.925, so its base sits at the model's origin.
	/// </summary>
	public static GameObject ArcadeCabinet()
	{
		GameObject cabinet = GltfLoader.LoadEmbedded("HTF_Arcade.glb", Root);
		cabinet.name = "GR_Arcade";
		foreach (Transform child in cabinet.GetComponentsInChildren<Transform>(true))
		{
			if (child.name.StartsWith("Screen"))
			{
				child.name = "Screen";
				MeshRenderer renderer = child.GetComponent<MeshRenderer>();
				if (renderer != null)
				{
					renderer.sharedMaterial = GameRoom.Arcade.ScreenMaterial;
				}
			}
		}
		AddBoxCollider(cabinet, new Vector3(0f, 0.925f, -0.01f), new Vector3(0.7f, 1.85f, 0.8f));
		AddPointLight(cabinet.transform, "GR_ArcadeGlow", new Vector3(0f, 1.35f, -0.6f), 2.2f, 0.5f, new Color(0.6f, 0.8f, 1f));
		return cabinet;
	}

	/// <summary>
	/// Same as Prim but takes the parent first and can also set the object's name.
	/// </summary>
	private static GameObject P(Transform t, PrimitiveType type, Vector3 pos, Vector3 scale, Material m, Vector3? euler = null, bool collider = false, string name = null)
	{
		GameObject go = Prim(type, t, pos, scale, m, euler, collider);
		if (name != null)
		{
			go.name = name;
		}
		return go;
	}

	/// <summary>
	/// Assembles the dartboard from primitives under a new template root. The "Board" child holds a
	/// thin collider over the face only, separate from the cabinet-sized collider on the root.
	/// </summary>
	public static GameObject Dartboard()
	{
		GameObject board = NewRoot("GR_Dartboard");
		Transform transform = board.transform;
		Material cabinet = Mat("dart_cab", new Color(0.04f, 0.04f, 0.05f), 0.3f, 0.5f);
		Material m = Mat("dart_trim", new Color(0.55f, 0.1f, 0.75f), 0f, 0.5f, new Color(1.2f, 0.2f, 1.8f));
		P(transform, PrimitiveType.Cube, new Vector3(0f, 0.04f, 0.03f), new Vector3(0.78f, 0.86f, 0.06f), cabinet, null, false, "Cabinet");
		foreach (int side in new[] { -1, 1 })
		{
			P(transform, PrimitiveType.Cube, new Vector3(side * 0.39f, 0.04f, 0.065f), new Vector3(0.012f, 0.86f, 0.012f), m, null, false, "Trim");
		}
		P(transform, PrimitiveType.Cube, new Vector3(0f, 0.36f, 0.08f), new Vector3(0.6f, 0.11f, 0.03f), cabinet, null, false, "SignBox");
		// Quads are turned 180° about Y so their visible side faces the opposite way from an
		// unrotated quad.
		P(transform, PrimitiveType.Quad, new Vector3(0f, 0.36f, 0.096f), new Vector3(0.56f, 0.09f, 1f), DartSignMaterial, new Vector3(0f, 180f, 0f), false, "Sign");
		// A scale of 0.451 matches the Board collider's width and twice DartRadius.
		P(transform, PrimitiveType.Quad, new Vector3(0f, -0.03f, 0.075f), new Vector3(0.451f, 0.451f, 1f), DartBoardMaterial, new Vector3(0f, 180f, 0f), false, "BoardFace").transform.localPosition = new Vector3(0f, 0f, 0.075f);
		// The cylinder primitive is 1 wide and 2 tall. A scale of 0.471 by 0.008 gives a disc
		// 0.471 across and 0.016 thick, and the 90° X rotation lays it flat against the face.
		P(transform, PrimitiveType.Cylinder, new Vector3(0f, 0f, 0.066f), new Vector3(0.47100002f, 0.008f, 0.47100002f), Mat("dart_rim", new Color(0.1f, 0.1f, 0.1f), 0.6f, 0.5f), new Vector3(90f, 0f, 0f), false, "Rim");
		// 24 LEDs at 15° steps on a circle of radius 0.29. With x = sin and y = cos, Led0 sits at
		// the top (0, 0.29), and Led6 sits at (0.29, 0). All start with colour 0.
		for (int j = 0; j < 24; j++)
		{
			float angle = j * 15f * Mathf.Deg2Rad;
			P(transform, PrimitiveType.Sphere, new Vector3(Mathf.Sin(angle) * 0.29f, Mathf.Cos(angle) * 0.29f, 0.07f), Vector3.one * 0.026f, DartLed(0), null, false, "Led" + j);
		}
		GameObject face = new GameObject("Board");
		face.transform.SetParent(transform, false);
		AddBoxCollider(face, new Vector3(0f, 0f, 0.07f), new Vector3(0.451f, 0.451f, 0.02f));
		AddBoxCollider(board, new Vector3(0f, 0.04f, 0.03f), new Vector3(0.78f, 0.86f, 0.06f));
		AddPointLight(transform, "GR_DartGlow", new Vector3(0f, 0f, 0.35f), 2.5f, 0.7f, new Color(0.8f, 0.4f, 1f));
		return board;
	}

	/// <summary>
	/// Wraps any integer, including negatives, into 0..7. For example, -1 gives (-1 + 8) % 8 = 7,
	/// and 10 gives 2. Each index gets one cached material with emission at three times its colour.
	/// </summary>
	public static Material DartLed(int i)
	{
		i = (i % LedColors.Length + LedColors.Length) % LedColors.Length;
		Color color = LedColors[i];
		Color? emission;
		if (i != 7)
		{
			emission = color * 3f;
		}
		else
		{
			emission = null;
		}
		return Mat("dart_led_" + i, color, 0f, 0.5f, emission);
	}

	/// <summary>
	/// Built lazily on first access, so the board texture is generated once. Later reads return the
	/// same material until it is destroyed.
	/// </summary>
	private static Material DartBoardMaterial
	{
		get
		{
			if (_dartBoardMat != null)
			{
				return _dartBoardMat;
			}
			_dartBoardMat = TextureMaterial("dart_board", GameRoom.DartTexture.Board());
			return _dartBoardMat;
		}
	}

	private static Material DartSignMaterial
	{
		get
		{
			if (_dartSignMat != null)
			{
				return _dartSignMat;
			}
			_dartSignMat = TextureMaterial("dart_sign", GameRoom.DartTexture.Sign(), unlit: true);
			return _dartSignMat;
		}
	}

	/// <summary>
	/// For a lit material, it copies the cached white "_base" material from Mat. For an unlit one,
	/// it tries the URP shader and then the built-in one, and falls back to the lit copy if neither
	/// is found. The result is not cached here, so each call makes a new material.
	/// </summary>
	public static Material TextureMaterial(string name, Texture tex, bool unlit = false)
	{
		Shader shader;
		if (!unlit)
		{
			shader = null;
		}
		else
		{
			shader = Shader.Find("Universal Render Pipeline/Unlit") ?? Shader.Find("Unlit/Texture");
		}
		Material material = shader != null ? new Material(shader) : new Material(Mat(name + "_base", Color.white, 0f, 0.35f));
		material.name = "GR_" + name;
		material.hideFlags = HideFlags.DontUnloadUnusedAsset;
		// Colour and texture are set both through the standard accessors and through the URP
		// property names, so either shader family shows the texture untinted.
		material.color = Color.white;
		if (material.HasProperty("_BaseColor"))
		{
			material.SetColor("_BaseColor", Color.white);
		}
		material.mainTexture = tex;
		if (material.HasProperty("_BaseMap"))
		{
			material.SetTexture("_BaseMap", tex);
		}
		return material;
	}

	/// <summary>
	/// Draws a 64x64 square icon. Pixels 7..56 on each axis are filled, and the rest stay
	/// transparent. A 4-pixel band (7..10 and 53..56) is drawn at 55% brightness as a border. Every
	/// call makes a new texture and sprite.
	/// </summary>
	public static Sprite FallbackIcon(Color color)
	{
		Texture2D tex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
		for (int i = 0; i < 64; i++)
		{
			for (int j = 0; j < 64; j++)
			{
				bool inside = i > 6 && i < 57 && j > 6 && j < 57;
				bool border = inside && (i < 11 || i > 52 || j < 11 || j > 52);
				tex.SetPixel(i, j, inside ? (border ? (color * 0.55f) : color) : Color.clear);
			}
		}
		tex.Apply();
		tex.hideFlags = HideFlags.DontUnloadUnusedAsset;
		Sprite icon = Sprite.Create(tex, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
		icon.hideFlags = HideFlags.DontUnloadUnusedAsset;
		return icon;
	}

	/// <summary>
	/// Created on first use, or again if it was destroyed. It stays inactive so that children
	/// placed under it neither render nor run.
	/// </summary>
	public static Transform Root
	{
		get
		{
			if (_root == null)
			{
				_root = new GameObject(Kit.Prefix + "Templates");
				_root.SetActive(false);
				Object.DontDestroyOnLoad(_root);
			}
			return _root.transform;
		}
	}

	/// <summary>
	/// The shader is looked up in order: URP Lit, URP Simple Lit, the first loaded material whose
	/// shader name contains "Lit", then Standard. A null result is not cached, so the next call
	/// searches again.
	/// </summary>
	private static Shader LitShader()
	{
		if (_litShader != null)
		{
			return _litShader;
		}
		_litShader = Shader.Find("Universal Render Pipeline/Lit");
		if (_litShader == null)
		{
			_litShader = Shader.Find("Universal Render Pipeline/Simple Lit");
		}
		if (_litShader == null)
		{
			foreach (Material material in Resources.FindObjectsOfTypeAll<Material>())
			{
				if (material != null && material.shader != null && material.shader.name.Contains("Lit"))
				{
					_litShader = material.shader;
					break;
				}
			}
		}
		if (_litShader == null)
		{
			_litShader = Shader.Find("Standard");
		}
		return _litShader;
	}

	/// <summary>
	/// A cached key returns its material as it is, so the colour and parameters of the first call
	/// win for that key. Smoothness is written to both _Smoothness and _Glossiness to cover URP and
	/// built-in shaders.
	/// </summary>
	public static Material Mat(string key, Color color, float metallic = 0f, float smoothness = 0.3f, Color? emission = null)
	{
		if (Mats.TryGetValue(key, out var cached) && cached != null)
		{
			return cached;
		}
		Material material = new Material(LitShader());
		material.name = Kit.Prefix + key;
		material.color = color;
		if (material.HasProperty("_BaseColor"))
		{
			material.SetColor("_BaseColor", color);
		}
		if (material.HasProperty("_Metallic"))
		{
			material.SetFloat("_Metallic", metallic);
		}
		if (material.HasProperty("_Smoothness"))
		{
			material.SetFloat("_Smoothness", smoothness);
		}
		if (material.HasProperty("_Glossiness"))
		{
			material.SetFloat("_Glossiness", smoothness);
		}
		if (emission.HasValue)
		{
			// Emissive materials need both the keyword and realtime GI flags, or the emission
			// colour is not rendered.
			material.EnableKeyword("_EMISSION");
			if (material.HasProperty("_EmissionColor"))
			{
				material.SetColor("_EmissionColor", emission.Value);
			}
			material.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
		}
		// Keeps the cached material from being freed by an unload of unused assets while nothing
		// references it.
		material.hideFlags = HideFlags.DontUnloadUnusedAsset;
		Mats[key] = material;
		return material;
	}

	/// <summary>
	/// Each property calls Mat with a fixed key, so every access returns the same cached instance.
	/// </summary>
	internal static Material Concrete => Mat("concrete", new Color(0.58f, 0.58f, 0.56f), 0f, 0.12f);

	internal static Material Mortar => Mat("mortar", new Color(0.42f, 0.42f, 0.41f), 0f, 0.05f);

	internal static Material SteelDark => Mat("steel_dark", new Color(0.2f, 0.21f, 0.23f), 0.8f, 0.45f);

	internal static Material SteelLight => Mat("steel_light", new Color(0.55f, 0.57f, 0.6f), 0.85f, 0.55f);

	internal static Material Housing => Mat("housing", new Color(0.86f, 0.86f, 0.84f), 0.1f, 0.5f);

	internal static Material BlackPlastic => Mat("black", new Color(0.05f, 0.05f, 0.06f), 0.2f, 0.6f);

	internal static Material LedRed => Mat("led_red", new Color(1f, 0.1f, 0.1f), 0f, 0.8f, new Color(4f, 0.2f, 0.2f));

	internal static Material LensWarm => Mat("lens_warm", new Color(1f, 0.96f, 0.85f), 0f, 0.9f, new Color(3f, 2.8f, 2.3f));

	internal static Material Chain => Mat("chain", new Color(0.52f, 0.54f, 0.57f), 0.7f, 0.4f);

	internal static Material Burlap => Mat("burlap", new Color(0.62f, 0.55f, 0.4f), 0f, 0.05f);

	internal static Material Hazard => Mat("hazard", new Color(0.95f, 0.75f, 0.1f), 0f, 0.3f);

	internal static GameObject NewRoot(string name)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(Root, false);
		return go;
	}

	/// <summary>
	/// Colliders are removed by default with DestroyImmediate, so they are already gone when the
	/// caller adds its own.
	/// </summary>
	internal static GameObject Prim(PrimitiveType type, Transform parent, Vector3 pos, Vector3 scale, Material mat, Vector3? euler = null, bool keepCollider = false)
	{
		GameObject go = GameObject.CreatePrimitive(type);
		go.transform.SetParent(parent, false);
		go.transform.localPosition = pos;
		go.transform.localRotation = ((!euler.HasValue) ? Quaternion.identity : Quaternion.Euler(euler.Value));
		go.transform.localScale = scale;
		MeshRenderer renderer = go.GetComponent<MeshRenderer>();
		if (renderer != null)
		{
			renderer.sharedMaterial = mat;
		}
		if (!keepCollider)
		{
			Collider collider = go.GetComponent<Collider>();
			if (collider != null)
			{
				Object.DestroyImmediate(collider);
			}
		}
		return go;
	}

	internal static GameObject Box(Transform p, Vector3 pos, Vector3 size, Material m, Vector3? euler = null)
	{
		return Prim(PrimitiveType.Cube, p, pos, size, m, euler);
	}

	/// <summary>
	/// The cylinder primitive is 2 units tall with radius 0.5, so radius 0.1 and height 1 give a
	/// scale of (0.2, 0.5, 0.2).
	/// </summary>
	internal static GameObject Rod(Transform p, Vector3 pos, float radius, float height, Material m, Vector3? euler = null)
	{
		return Prim(PrimitiveType.Cylinder, p, pos, new Vector3(radius * 2f, height * 0.5f, radius * 2f), m, euler);
	}

	internal static void AddBoxCollider(GameObject go, Vector3 center, Vector3 size)
	{
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.center = center;
		box.size = size;
	}

	/// <summary>
	/// Adds a box obstacle that carves the nav mesh. Any exception while adding it is swallowed, so
	/// the object is simply left without one.
	/// </summary>
	internal static void NavBlock(GameObject go, Vector3 center, Vector3 size)
	{
		AddNavObstacle(go, center, size);
	}

	private static void AddNavObstacle(GameObject go, Vector3 center, Vector3 size)
	{
		try
		{
			NavMeshObstacle obstacle = go.AddComponent<NavMeshObstacle>();
			obstacle.shape = NavMeshObstacleShape.Box;
			obstacle.center = center;
			obstacle.size = size;
			obstacle.carving = true;
		}
		catch
		{
		}
	}

	/// <summary>
	/// Groups child filters by the instance id of their renderer's shared material. It stops before
	/// changing anything if any mesh is not readable. Filters without a renderer or material are
	/// left alone.
	/// </summary>
	public static void Combine(Transform root)
	{
		Dictionary<int, List<MeshFilter>> byMaterial = new Dictionary<int, List<MeshFilter>>();
		Dictionary<int, Material> materials = new Dictionary<int, Material>();
		foreach (MeshFilter filter in root.GetComponentsInChildren<MeshFilter>(true))
		{
			// Skips the root's own filter, because every grouped filter is destroyed later and the
			// root keeps its own mesh.
			if (filter.transform == root || filter.sharedMesh == null)
			{
				continue;
			}
			if (!filter.sharedMesh.isReadable)
			{
				return;
			}
			MeshRenderer renderer = filter.GetComponent<MeshRenderer>();
			if (renderer != null && renderer.sharedMaterial != null)
			{
				int id = renderer.sharedMaterial.GetInstanceID();
				if (!byMaterial.TryGetValue(id, out var group))
				{
					group = new List<MeshFilter>();
					byMaterial[id] = group;
					materials[id] = renderer.sharedMaterial;
				}
				group.Add(filter);
			}
		}
		Matrix4x4 worldToLocalMatrix = root.worldToLocalMatrix;
		foreach (KeyValuePair<int, List<MeshFilter>> item in byMaterial)
		{
			// A single mesh gains nothing from merging, so it stays as it was.
			if (item.Value.Count < 2)
			{
				continue;
			}
			Il2CppStructArray<CombineInstance> parts = new Il2CppStructArray<CombineInstance>(item.Value.Count);
			for (int j = 0; j < item.Value.Count; j++)
			{
				CombineInstance part = default(CombineInstance);
				part.mesh = item.Value[j].sharedMesh;
				// Maps each part from its own space into the root's local space. The merged object
				// is placed at the root's identity transform, so the world positions are
				// unchanged.
				part.transform = worldToLocalMatrix * item.Value[j].transform.localToWorldMatrix;
				parts[j] = part;
			}
			// 32-bit indices let a merged group exceed 65,535 vertices.
			Mesh mesh = new Mesh
			{
				name = "HTF_Combined",
				indexFormat = IndexFormat.UInt32
			};
			// Merges every part into one submesh, applying each part's matrix.
			mesh.CombineMeshes(parts, true, true);
			mesh.RecalculateBounds();
			mesh.hideFlags = HideFlags.DontUnloadUnusedAsset;
			GameObject merged = new GameObject("Combined_" + materials[item.Key].name);
			merged.transform.SetParent(root, false);
			merged.AddComponent<MeshFilter>().sharedMesh = mesh;
			merged.AddComponent<MeshRenderer>().sharedMaterial = materials[item.Key];
			foreach (MeshFilter source in item.Value)
			{
				// Destroys only each source's renderer and filter, so its colliders, lights and
				// children, which may carry meshes of their own, stay.
				Object.DestroyImmediate(source.GetComponent<MeshRenderer>());
				Object.DestroyImmediate(source);
			}
		}
	}

	/// <summary>
	/// Adds a mesh collider to each filter whose object name starts with any prefix, compared
	/// ordinally. The break stops a second collider when several prefixes match. Filters that
	/// Combine has already destroyed are not found.
	/// </summary>
	internal static void MeshColliders(GameObject root, params string[] prefixes)
	{
		foreach (MeshFilter filter in root.GetComponentsInChildren<MeshFilter>(true))
		{
			foreach (string prefix in prefixes)
			{
				if (filter.name.StartsWith(prefix, StringComparison.Ordinal))
				{
					filter.gameObject.AddComponent<MeshCollider>().sharedMesh = filter.sharedMesh;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Point light without shadows, parented at a local offset.
	/// </summary>
	internal static Light AddPointLight(Transform parent, string name, Vector3 local, float range, float intensity, Color color)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent, false);
		go.transform.localPosition = local;
		Light light = go.AddComponent<Light>();
		light.type = LightType.Point;
		light.range = range;
		light.intensity = intensity;
		light.color = color;
		light.shadows = LightShadows.None;
		return light;
	}

	/// <summary>
	/// A fully 3D source with linear rolloff from 1.5 to maxDistance. The given volume is halved,
	/// so 0.8 plays at 0.4.
	/// </summary>
	internal static AudioSource AddAudio(Transform parent, string name, Vector3 local, AudioClip clip, bool loop, bool playOnAwake, float volume, float maxDistance)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent, false);
		go.transform.localPosition = local;
		AudioSource source = go.AddComponent<AudioSource>();
		source.clip = clip;
		source.loop = loop;
		source.playOnAwake = playOnAwake;
		source.spatialBlend = 1f;
		source.rolloffMode = AudioRolloffMode.Linear;
		source.minDistance = 1.5f;
		source.maxDistance = maxDistance;
		source.volume = volume * 0.5f;
		return source;
	}
}
