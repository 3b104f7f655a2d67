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
	/// Half of the 0.451 board face, so it matches the face quad's edge.
	/// </summary>
	public const float DartRadius = 0.2255f;
	public const float DartScoreRadius = 0.17f;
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
	private static readonly Dictionary<string, Material> Mats = new Dictionary<string, Material>();
	private static Material _dartBoardMat;
	private static Material _dartSignMat;

	private static GameObject _root;

	private static Shader _litShader;

	public const float WallHeight = 2.4f;

	public const float WallThick = 0.25f;

	public static GameObject ArcadeCabinet()
	{
		GameObject val = GltfLoader.LoadEmbedded("HTF_Arcade.glb", Root);
		((Object)val).name = "GR_Arcade";
		Transform[] componentsInChildren = val.GetComponentsInChildren<Transform>(true);
		foreach (Transform val2 in componentsInChildren)
		{
			// Every child whose name starts with "Screen" is renamed to exactly "Screen" and given
			// the shared arcade screen material.
			if (((Object)val2).name.StartsWith("Screen"))
			{
				((Object)val2).name = "Screen";
				MeshRenderer component = ((Component)val2).GetComponent<MeshRenderer>();
				if ((Object)(object)component != (Object)null)
				{
					((Renderer)component).sharedMaterial = GameRoom.Arcade.ScreenMaterial;
				}
			}
		}
		// A centre y of 0.925 is half the 1.85 height, so the box rests on the model's pivot.
		AddBoxCollider(val, new Vector3(0f, 0.925f, -0.01f), new Vector3(0.7f, 1.85f, 0.8f));
		AddPointLight(val.transform, "GR_ArcadeGlow", new Vector3(0f, 1.35f, -0.6f), 2.2f, 0.5f, new Color(0.6f, 0.8f, 1f));
		return val;
	}

	private static GameObject P(Transform t, PrimitiveType type, Vector3 pos, Vector3 scale, Material m, Vector3? euler = null, bool collider = false, string name = null)
	{
		GameObject val = Prim(type, t, pos, scale, m, euler, collider);
		if (name != null)
		{
			((Object)val).name = name;
		}
		return val;
	}

	public static GameObject Dartboard()
	{
		GameObject val = NewRoot("GR_Dartboard");
		Transform transform = val.transform;
		Material val2 = Mat("dart_cab", new Color(0.04f, 0.04f, 0.05f), 0.3f, 0.5f);
		Material m = Mat("dart_trim", new Color(0.55f, 0.1f, 0.75f), 0f, 0.5f, new Color(1.2f, 0.2f, 1.8f));
		P(transform, PrimitiveType.Cube, new Vector3(0f, 0.04f, 0.03f), new Vector3(0.78f, 0.86f, 0.06f), val2, null, false, "Cabinet");
		int[] array = new int[2] { -1, 1 };
		foreach (int num in array)
		{
			P(transform, PrimitiveType.Cube, new Vector3((float)num * 0.39f, 0.04f, 0.065f), new Vector3(0.012f, 0.86f, 0.012f), m, null, false, "Trim");
		}
		P(transform, PrimitiveType.Cube, new Vector3(0f, 0.36f, 0.08f), new Vector3(0.6f, 0.11f, 0.03f), val2, null, false, "SignBox");
		// The 180° Y turn makes the quad's visible side face +Z, outward from the cabinet.
		P(transform, PrimitiveType.Quad, new Vector3(0f, 0.36f, 0.096f), new Vector3(0.56f, 0.09f, 1f), DartSignMaterial, new Vector3(0f, 180f, 0f), false, "Sign");
		// localPosition is reassigned after creation, so the face ends centred at y 0, not at the
		// -0.03 passed in.
		P(transform, PrimitiveType.Quad, new Vector3(0f, -0.03f, 0.075f), new Vector3(0.451f, 0.451f, 1f), DartBoardMaterial, new Vector3(0f, 180f, 0f), false, "BoardFace").transform.localPosition = new Vector3(0f, 0f, 0.075f);
		// Turned 90° on X to lie flat. Unity's cylinder is 2 units tall, so 0.008 gives a 0.016
		// rim, slightly wider than the 0.451 face.
		P(transform, PrimitiveType.Cylinder, new Vector3(0f, 0f, 0.066f), new Vector3(0.47100002f, 0.008f, 0.47100002f), Mat("dart_rim", new Color(0.1f, 0.1f, 0.1f), 0.6f, 0.5f), new Vector3(90f, 0f, 0f), false, "Rim");
		for (int j = 0; j < 24; j++)
		{
			// 24 LEDs every 15° on a 0.29 circle, starting at the top (sin 0, cos 1).
			float num2 = (float)j * 15f * ((float)Math.PI / 180f);
			P(transform, PrimitiveType.Sphere, new Vector3(Mathf.Sin(num2) * 0.29f, Mathf.Cos(num2) * 0.29f, 0.07f), Vector3.one * 0.026f, DartLed(0), null, false, "Led" + j);
		}
		GameObject val3 = new GameObject("Board");
		val3.transform.SetParent(transform, false);
		// Put on its own child so a hit on the board face reports a different collider than the
		// cabinet box on the root.
		AddBoxCollider(val3, new Vector3(0f, 0f, 0.07f), new Vector3(0.451f, 0.451f, 0.02f));
		AddBoxCollider(val, new Vector3(0f, 0.04f, 0.03f), new Vector3(0.78f, 0.86f, 0.06f));
		AddPointLight(transform, "GR_DartGlow", new Vector3(0f, 0f, 0.35f), 2.5f, 0.7f, new Color(0.8f, 0.4f, 1f));
		return val;
	}

	public static Material DartLed(int i)
	{
		// Wraps any index into 0..7, so negative or large inputs are accepted, e.g. -1 gives 7 and
		// 9 gives 1.
		i = (i % LedColors.Length + LedColors.Length) % LedColors.Length;
		Color val = LedColors[i];
		string key = "dart_led_" + i;
		Color color = val;
		float metallic = 0f;
		float smoothness = 0.5f;
		Color? emission;
		// Slot 7 is the dark "off" colour and gets no emission. Every other slot glows at three
		// times its base colour.
		if (i != 7)
		{
			Color? val2 = val * 3f;
			emission = val2;
		}
		else
		{
			Color? val2 = default(Color?);
			emission = val2;
		}
		return Mat(key, color, metallic, smoothness, emission);
	}

	private static Material DartBoardMaterial
	{
		get
		{
			if ((Object)(object)_dartBoardMat != (Object)null)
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
			if ((Object)(object)_dartSignMat != (Object)null)
			{
				return _dartSignMat;
			}
			_dartSignMat = TextureMaterial("dart_sign", GameRoom.DartTexture.Sign(), unlit: true);
			return _dartSignMat;
		}
	}

	public static Material TextureMaterial(string name, Texture tex, bool unlit = false)
	{
		Shader val;
		if (!unlit)
		{
			val = null;
		}
		else
		{
			Shader val2 = Shader.Find("Universal Render Pipeline/Unlit");
			val = (((object)val2 != null) ? val2 : Shader.Find("Unlit/Texture"));
		}
		Shader val3 = val;
		// Without an unlit shader, this copies the cached lit base, so setting the texture never
		// alters that shared base.
		Material val4 = (((Object)(object)val3 != (Object)null) ? new Material(val3) : new Material(Mat(name + "_base", Color.white, 0f, 0.35f)));
		((Object)val4).name = "GR_" + name;
		((Object)val4).hideFlags = HideFlags.DontUnloadUnusedAsset;
		val4.color = Color.white;
		if (val4.HasProperty("_BaseColor"))
		{
			val4.SetColor("_BaseColor", Color.white);
		}
		val4.mainTexture = tex;
		if (val4.HasProperty("_BaseMap"))
		{
			val4.SetTexture("_BaseMap", tex);
		}
		return val4;
	}

	public static Sprite FallbackIcon(Color color)
	{
		Texture2D val = new Texture2D(64, 64, TextureFormat.RGBA32, false);
		Color val2 = new Color(0f, 0f, 0f, 0f);
		for (int i = 0; i < 64; i++)
		{
			for (int j = 0; j < 64; j++)
			{
				// A 50px square from pixels 7 to 56 is filled. Its outer 4px (7–10 and 53–56) is
				// drawn at 55% brightness, and the 7px margin stays transparent.
				bool flag = i > 6 && i < 57 && j > 6 && j < 57;
				bool flag2 = flag && (i < 11 || i > 52 || j < 11 || j > 52);
				val.SetPixel(i, j, flag ? (flag2 ? (color * 0.55f) : color) : val2);
			}
		}
		val.Apply();
		((Object)val).hideFlags = HideFlags.DontUnloadUnusedAsset;
		Sprite val3 = Sprite.Create(val, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
		((Object)val3).hideFlags = HideFlags.DontUnloadUnusedAsset;
		return val3;
	}

	public static Transform Root
	{
		get
		{
			if ((Object)(object)_root == (Object)null)
			{
				_root = new GameObject(Kit.Prefix + "Templates");
				// Templates live under an inactive root, so they neither render nor run, and they
				// survive scene loads.
				_root.SetActive(false);
				Object.DontDestroyOnLoad((Object)(object)_root);
			}
			return _root.transform;
		}
	}

	private static Shader LitShader()
	{
		if ((Object)(object)_litShader != (Object)null)
		{
			return _litShader;
		}
		_litShader = Shader.Find("Universal Render Pipeline/Lit");
		if ((Object)(object)_litShader == (Object)null)
		{
			_litShader = Shader.Find("Universal Render Pipeline/Simple Lit");
		}
		// Final fallbacks: the first loaded shader whose name contains "Lit", then "Standard". The
		// result is cached after the first call.
		if ((Object)(object)_litShader == (Object)null)
		{
			Material[] array = Resources.FindObjectsOfTypeAll<Material>();
			foreach (Material val in array)
			{
				if (!((Object)(object)val == (Object)null) && !((Object)(object)val.shader == (Object)null) && ((Object)val.shader).name.Contains("Lit"))
				{
					_litShader = val.shader;
					break;
				}
			}
		}
		if ((Object)(object)_litShader == (Object)null)
		{
			_litShader = Shader.Find("Standard");
		}
		return _litShader;
	}

	public static Material Mat(string key, Color color, float metallic = 0f, float smoothness = 0.3f, Color? emission = null)
	{
		// Unity's null check also catches a cached material that has been destroyed, so it is
		// rebuilt under the same key.
		if (Mats.TryGetValue(key, out var value) && (Object)(object)value != (Object)null)
		{
			return value;
		}
		Material val = new Material(LitShader());
		((Object)val).name = Kit.Prefix + key;
		val.color = color;
		if (val.HasProperty("_BaseColor"))
		{
			val.SetColor("_BaseColor", color);
		}
		if (val.HasProperty("_Metallic"))
		{
			val.SetFloat("_Metallic", metallic);
		}
		if (val.HasProperty("_Smoothness"))
		{
			val.SetFloat("_Smoothness", smoothness);
		}
		if (val.HasProperty("_Glossiness"))
		{
			val.SetFloat("_Glossiness", smoothness);
		}
		if (emission.HasValue)
		{
			val.EnableKeyword("_EMISSION");
			if (val.HasProperty("_EmissionColor"))
			{
				val.SetColor("_EmissionColor", emission.Value);
			}
			// Lets emissive materials feed realtime global illumination.
			val.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
		}
		((Object)val).hideFlags = HideFlags.DontUnloadUnusedAsset;
		Mats[key] = val;
		return val;
	}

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
		GameObject val = new GameObject(name);
		val.transform.SetParent(Root, false);
		return val;
	}

	internal static GameObject Prim(PrimitiveType type, Transform parent, Vector3 pos, Vector3 scale, Material mat, Vector3? euler = null, bool keepCollider = false)
	{
		GameObject val = GameObject.CreatePrimitive(type);
		val.transform.SetParent(parent, false);
		val.transform.localPosition = pos;
		val.transform.localRotation = ((!euler.HasValue) ? Quaternion.identity : Quaternion.Euler(euler.Value));
		val.transform.localScale = scale;
		MeshRenderer component = val.GetComponent<MeshRenderer>();
		if ((Object)(object)component != (Object)null)
		{
			((Renderer)component).sharedMaterial = mat;
		}
		// Primitives lose their built-in collider unless asked, and the removal is immediate so
		// none survive into the same frame.
		if (!keepCollider)
		{
			Collider component2 = val.GetComponent<Collider>();
			if ((Object)(object)component2 != (Object)null)
			{
				Object.DestroyImmediate((Object)(object)component2);
			}
		}
		return val;
	}

	internal static GameObject Box(Transform p, Vector3 pos, Vector3 size, Material m, Vector3? euler = null)
	{
		return Prim(PrimitiveType.Cube, p, pos, size, m, euler);
	}

	internal static GameObject Rod(Transform p, Vector3 pos, float radius, float height, Material m, Vector3? euler = null)
	{
		// Unity's cylinder is 1 wide and 2 tall, so the diameter is radius×2 and the height scale
		// is height×0.5.
		return Prim(PrimitiveType.Cylinder, p, pos, new Vector3(radius * 2f, height * 0.5f, radius * 2f), m, euler);
	}

	internal static void AddBoxCollider(GameObject go, Vector3 center, Vector3 size)
	{
		BoxCollider val = go.AddComponent<BoxCollider>();
		val.center = center;
		val.size = size;
	}

	internal static void NavBlock(GameObject go, Vector3 center, Vector3 size)
	{
		AddNavObstacle(go, center, size);
	}

	private static void AddNavObstacle(GameObject go, Vector3 center, Vector3 size)
	{
		try
		{
			// Any failure here is swallowed, so NavBlock never throws, but the object may end up
			// with no obstacle.
			NavMeshObstacle val = go.AddComponent<NavMeshObstacle>();
			val.shape = NavMeshObstacleShape.Box;
			val.center = center;
			val.size = size;
			// Carving cuts the box out of the navmesh so agents path around it.
			val.carving = true;
		}
		catch
		{
		}
	}

	public static void Combine(Transform root)
	{
		Dictionary<int, List<MeshFilter>> dictionary = new Dictionary<int, List<MeshFilter>>();
		Dictionary<int, Material> dictionary2 = new Dictionary<int, Material>();
		MeshFilter[] componentsInChildren = ((Component)root).GetComponentsInChildren<MeshFilter>(true);
		foreach (MeshFilter val in componentsInChildren)
		{
			// Skips the root's own filter, because every grouped filter is destroyed later and the
			// root keeps its own mesh.
			if (((Component)val).transform == (Object)(object)root || (Object)(object)val.sharedMesh == (Object)null)
			{
				continue;
			}
			if (!val.sharedMesh.isReadable)
			{
				// One unreadable mesh aborts the whole merge before anything is built, so the
				// hierarchy is left untouched rather than half combined.
				return;
			}
			MeshRenderer component = ((Component)val).GetComponent<MeshRenderer>();
			if (!((Object)(object)component == (Object)null) && !((Object)(object)((Renderer)component).sharedMaterial == (Object)null))
			{
				int instanceID = ((Object)((Renderer)component).sharedMaterial).GetInstanceID();
				if (!dictionary.TryGetValue(instanceID, out var value))
				{
					value = new List<MeshFilter>();
					dictionary[instanceID] = value;
					dictionary2[instanceID] = ((Renderer)component).sharedMaterial;
				}
				value.Add(val);
			}
		}
		Matrix4x4 worldToLocalMatrix = root.worldToLocalMatrix;
		foreach (KeyValuePair<int, List<MeshFilter>> item in dictionary)
		{
			// A material used by only one mesh gains nothing from merging, so that mesh is left as
			// it is.
			if (item.Value.Count < 2)
			{
				continue;
			}
			Il2CppStructArray<CombineInstance> val2 = new Il2CppStructArray<CombineInstance>((long)item.Value.Count);
			for (int j = 0; j < item.Value.Count; j++)
			{
				CombineInstance val3 = default(CombineInstance);
				val3.mesh = item.Value[j].sharedMesh;
				// Bakes each part relative to root, so the combined mesh sits under root with an
				// identity local transform.
				val3.transform = worldToLocalMatrix * ((Component)item.Value[j]).transform.localToWorldMatrix;
				val2[j] = val3;
			}
			Mesh val4 = new Mesh
			{
				name = "HTF_Combined",
				indexFormat = IndexFormat.UInt32
			};
			val4.CombineMeshes(val2, true, true);
			val4.RecalculateBounds();
			((Object)val4).hideFlags = HideFlags.DontUnloadUnusedAsset;
			GameObject val5 = new GameObject("Combined_" + ((Object)dictionary2[item.Key]).name);
			val5.transform.SetParent(root, false);
			val5.AddComponent<MeshFilter>().sharedMesh = val4;
			((Renderer)val5.AddComponent<MeshRenderer>()).sharedMaterial = dictionary2[item.Key];
			foreach (MeshFilter item2 in item.Value)
			{
				// Destroys only each source's renderer and filter, so its colliders, lights and
				// children, which may carry meshes of their own, stay.
				Object.DestroyImmediate((Object)(object)((Component)item2).GetComponent<MeshRenderer>());
				Object.DestroyImmediate((Object)(object)item2);
			}
		}
	}

	internal static void MeshColliders(GameObject root, params string[] prefixes)
	{
		MeshFilter[] componentsInChildren = root.GetComponentsInChildren<MeshFilter>(true);
		foreach (MeshFilter val in componentsInChildren)
		{
			foreach (string value in prefixes)
			{
				// Ordinal matching. The first matching prefix wins, so each filter gets at most
				// one MeshCollider.
				if (((Object)val).name.StartsWith(value, StringComparison.Ordinal))
				{
					((Component)val).gameObject.AddComponent<MeshCollider>().sharedMesh = val.sharedMesh;
					break;
				}
			}
		}
	}

	internal static Light AddPointLight(Transform parent, string name, Vector3 local, float range, float intensity, Color color)
	{
		GameObject val = new GameObject(name);
		val.transform.SetParent(parent, false);
		val.transform.localPosition = local;
		Light val2 = val.AddComponent<Light>();
		val2.type = LightType.Point;
		val2.range = range;
		val2.intensity = intensity;
		val2.color = color;
		val2.shadows = LightShadows.None;
		return val2;
	}

	internal static AudioSource AddAudio(Transform parent, string name, Vector3 local, AudioClip clip, bool loop, bool playOnAwake, float volume, float maxDistance)
	{
		GameObject val = new GameObject(name);
		val.transform.SetParent(parent, false);
		val.transform.localPosition = local;
		AudioSource val2 = val.AddComponent<AudioSource>();
		val2.clip = clip;
		val2.loop = loop;
		val2.playOnAwake = playOnAwake;
		// Fully 3D sound, fading linearly from 1.5 to maxDistance.
		val2.spatialBlend = 1f;
		val2.rolloffMode = AudioRolloffMode.Linear;
		val2.minDistance = 1.5f;
		val2.maxDistance = maxDistance;
		// Volume is halved: a requested 1.0 plays at 0.5.
		val2.volume = volume * 0.5f;
		return val2;
	}
}
