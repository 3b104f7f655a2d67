/*
 * Turns a .glb resource built into the assembly into a GameObject tree under a given parent.
 * LoadEmbedded checks the header, walks the chunks to get the JSON text and the offset where the
 * binary chunk's data begins, then builds each root node of the chosen scene. BuildNode recurses
 * through children, and MeshParts builds and caches the meshes and materials for each glTF mesh.
 * BuildMesh reads vertex data through ReadFloats and ReadIndices, which use Locate to turn an
 * accessor into a byte position in the loaded bytes. One Glb object carries the parsed JSON, the
 * raw bytes, the binary offset and the mesh cache through a single load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using UnityEngine;
using UnityEngine.Rendering;

namespace ZenroLix;

/// <summary>
/// Reads a glTF 2.0 binary (.glb) embedded in this assembly into GameObjects: node names and
/// transforms (a node matrix is not read), triangle meshes (positions, normals, first UV set,
/// indices) and base colours. glTF is right-handed and Unity left-handed, so X is mirrored.
/// </summary>
internal static class GltfLoader
{
	private const uint Magic = 0x46546C67u;

	private const uint JsonChunk = 0x4E4F534Au;

	private const uint BinChunk = 0x004E4942u;

	/// <summary>
	/// State for one load, handed to every helper. Json points into a JsonDocument that
	/// LoadEmbedded disposes when it returns, so none of this may be kept past that call.
	/// </summary>
	private sealed class Glb
	{
		/// <summary>
		/// The file name without extension: it names the root object and goes into default mesh
		/// names and material keys.
		/// </summary>
		public string Key;

		public JsonElement Json;

		public byte[] Data;

		/// <summary>
		/// Absolute offset of the BIN chunk's first data byte within Data; buffer view and accessor
		/// offsets are added to it.
		/// </summary>
		public int BinStart;

		/// <summary>
		/// Maps a glTF mesh index to the mesh and material of each of its triangle primitives,
		/// filled by MeshParts.
		/// </summary>
		public readonly Dictionary<int, List<KeyValuePair<Mesh, Material>>> Meshes = new Dictionary<int, List<KeyValuePair<Mesh, Material>>>();
	}

	public static GameObject LoadEmbedded(string name, Transform parent)
	{
		byte[] data = ReadResource(name);
		// Twenty bytes is the 12-byte header plus one 8-byte chunk header; bytes 0 and 4 hold the
		// magic value and the version.
		if (data.Length < 20 || BitConverter.ToUInt32(data, 0) != Magic || BitConverter.ToUInt32(data, 4) != 2)
		{
			throw new InvalidDataException("Embedded model " + name + " is not a glTF 2.0 binary.");
		}
		Glb glb = new Glb
		{
			Key = Path.GetFileNameWithoutExtension(name),
			Data = data
		};
		// Stays null unless a JSON chunk is found; with several JSON chunks, the last one read
		// wins.
		string json = null;
		// Chunks follow the 12-byte header, each an 8-byte length and type and then its data.
		int offset = 12;
		// Stops once fewer than 8 bytes remain for another chunk header.
		while (offset + 8 <= data.Length)
		{
			int length = BitConverter.ToInt32(data, offset);
			uint type = BitConverter.ToUInt32(data, offset + 4);
			if (type == JsonChunk)
			{
				json = Encoding.UTF8.GetString(data, offset + 8, length);
			}
			else if (type == BinChunk)
			{
				glb.BinStart = offset + 8;
			}
			// Steps past this chunk's header and data: a chunk at offset 12 with length 100 puts
			// the next one at 120.
			offset += 8 + length;
		}
		if (json == null)
		{
			throw new InvalidDataException("Embedded model " + name + " has no JSON chunk.");
		}
		using JsonDocument jsonDocument = JsonDocument.Parse(json);
		glb.Json = jsonDocument.RootElement;
		GameObject val = new GameObject(glb.Key);
		val.transform.SetParent(parent, false);
		if (glb.Json.TryGetProperty("scenes", out JsonElement scenes))
		{
			// Uses the scene named by "scene", else the first one; a file without "scenes" returns
			// an empty root object.
			JsonElement scene = scenes[glb.Json.TryGetProperty("scene", out JsonElement index) ? index.GetInt32() : 0];
			if (scene.TryGetProperty("nodes", out JsonElement nodes))
			{
				foreach (JsonElement node in nodes.EnumerateArray())
				{
					BuildNode(glb, node.GetInt32(), val.transform);
				}
			}
		}
		return val;
	}

	private static byte[] ReadResource(string name)
	{
		Assembly executingAssembly = Assembly.GetExecutingAssembly();
		// Takes the first resource whose manifest name ends with name, compared case-sensitively,
		// so name need not be the full manifest name.
		foreach (string resource in executingAssembly.GetManifestResourceNames())
		{
			if (resource.EndsWith(name, StringComparison.Ordinal))
			{
				using Stream stream = executingAssembly.GetManifestResourceStream(resource);
				using MemoryStream memoryStream = new MemoryStream();
				stream.CopyTo(memoryStream);
				return memoryStream.ToArray();
			}
		}
		throw new FileNotFoundException("Embedded model " + name + " not found in " + executingAssembly.GetName().Name + ".");
	}

	private static void BuildNode(Glb glb, int index, Transform parent)
	{
		// The node is looked up by index on each visit, so a node listed under two parents is
		// built twice.
		JsonElement node = glb.Json.GetProperty("nodes")[index];
		// An unnamed node gets "Node" plus its index, for example Node3.
		GameObject val = new GameObject(node.TryGetProperty("name", out JsonElement name) ? name.GetString() : ("Node" + index));
		val.transform.SetParent(parent, false);
		// glTF is right-handed and Unity left-handed: X is mirrored, so a rotation keeps its X
		// axis part and flips Y and Z.
		if (node.TryGetProperty("translation", out JsonElement t))
		{
			// A translation of (1, 2, 3) becomes (-1, 2, 3).
			val.transform.localPosition = new Vector3(-t[0].GetSingle(), t[1].GetSingle(), t[2].GetSingle());
		}
		if (node.TryGetProperty("rotation", out JsonElement r))
		{
			// A rotation (x, y, z, w) becomes (x, -y, -z, w).
			val.transform.localRotation = new Quaternion(r[0].GetSingle(), -r[1].GetSingle(), -r[2].GetSingle(), r[3].GetSingle());
		}
		if (node.TryGetProperty("scale", out JsonElement s))
		{
			// Scale is not negated, because the mirror is already applied to positions.
			val.transform.localScale = new Vector3(s[0].GetSingle(), s[1].GetSingle(), s[2].GetSingle());
		}
		if (node.TryGetProperty("mesh", out JsonElement mesh))
		{
			// The list is empty when every primitive is skipped as non-triangle, and then the node
			// gets no renderer.
			List<KeyValuePair<Mesh, Material>> parts = MeshParts(glb, mesh.GetInt32());
			for (int i = 0; i < parts.Count; i++)
			{
				// A single primitive sits on the node itself; several get one child each.
				GameObject target = val;
				if (parts.Count > 1)
				{
					// Children are named after the node with the part index, such as Wheel_0 and
					// Wheel_1.
					target = new GameObject(val.name + "_" + i);
					target.transform.SetParent(val.transform, false);
				}
				target.AddComponent<MeshFilter>().sharedMesh = parts[i].Key;
				((Renderer)target.AddComponent<MeshRenderer>()).sharedMaterial = parts[i].Value;
			}
		}
		if (node.TryGetProperty("children", out JsonElement children))
		{
			foreach (JsonElement child in children.EnumerateArray())
			{
				BuildNode(glb, child.GetInt32(), val.transform);
			}
		}
	}

	private static List<KeyValuePair<Mesh, Material>> MeshParts(Glb glb, int index)
	{
		// Nodes sharing a glTF mesh share the Unity meshes too.
		if (glb.Meshes.TryGetValue(index, out var value))
		{
			return value;
		}
		value = new List<KeyValuePair<Mesh, Material>>();
		JsonElement mesh = glb.Json.GetProperty("meshes")[index];
		// The default name is built from the key and the index: key "car" and index 2 give
		// "car_mesh2". Every primitive of the mesh shares this name.
		string meshName = mesh.TryGetProperty("name", out JsonElement name) ? name.GetString() : (glb.Key + "_mesh" + index);
		foreach (JsonElement primitive in mesh.GetProperty("primitives").EnumerateArray())
		{
			// Only triangle lists (mode 4, the default) are read.
			if (primitive.TryGetProperty("mode", out JsonElement mode) && mode.GetInt32() != 4)
			{
				continue;
			}
			value.Add(new KeyValuePair<Mesh, Material>(BuildMesh(glb, primitive, meshName), PrimitiveMaterial(glb, primitive)));
		}
		glb.Meshes[index] = value;
		return value;
	}

	private static Mesh BuildMesh(Glb glb, JsonElement primitive, string name)
	{
		JsonElement attributes = primitive.GetProperty("attributes");
		// Three floats per vertex, so the vertex count is the accessor's count.
		float[] positions = ReadFloats(glb, attributes.GetProperty("POSITION").GetInt32(), 3);
		int count = positions.Length / 3;
		Vector3[] vertices = new Vector3[count];
		for (int i = 0; i < count; i++)
		{
			vertices[i] = new Vector3(-positions[i * 3], positions[i * 3 + 1], positions[i * 3 + 2]);
		}
		Mesh val = new Mesh
		{
			name = name
		};
		// 16-bit indices cannot address more than 65535 vertices, so larger meshes switch to
		// 32-bit indices.
		if (count > 65535)
		{
			val.indexFormat = IndexFormat.UInt32;
		}
		// Vertices go in before triangles, because Unity checks each index against the vertex
		// count.
		val.vertices = vertices;
		bool hasNormals = attributes.TryGetProperty("NORMAL", out JsonElement normal);
		if (hasNormals)
		{
			float[] values = ReadFloats(glb, normal.GetInt32(), 3);
			Vector3[] normals = new Vector3[count];
			for (int i = 0; i < count; i++)
			{
				// Normals are mirrored the same way as positions.
				normals[i] = new Vector3(-values[i * 3], values[i * 3 + 1], values[i * 3 + 2]);
			}
			val.normals = normals;
		}
		if (attributes.TryGetProperty("TEXCOORD_0", out JsonElement uv))
		{
			// glTF puts v = 0 at the top of the image, Unity at the bottom.
			float[] values = ReadFloats(glb, uv.GetInt32(), 2);
			Vector2[] uvs = new Vector2[count];
			for (int i = 0; i < count; i++)
			{
				// A glTF v of 0.25 becomes 0.75.
				uvs[i] = new Vector2(values[i * 2], 1f - values[i * 2 + 1]);
			}
			val.uv = uvs;
		}
		int[] triangles;
		if (primitive.TryGetProperty("indices", out JsonElement indices))
		{
			triangles = ReadIndices(glb, indices.GetInt32());
		}
		else
		{
			// Without indices, the vertices are taken in order, three to a triangle.
			triangles = new int[count];
			for (int i = 0; i < count; i++)
			{
				triangles[i] = i;
			}
		}
		// The X mirror turns glTF's counter-clockwise front faces clockwise, as Unity wants them,
		// only once each triangle's winding is reversed.
		for (int i = 0; i + 2 < triangles.Length; i += 3)
		{
			// The triangle (0, 1, 2) becomes (0, 2, 1).
			int swap = triangles[i + 1];
			triangles[i + 1] = triangles[i + 2];
			triangles[i + 2] = swap;
		}
		val.triangles = triangles;
		if (!hasNormals)
		{
			// Runs only when the file had no normals, and only after the triangles are set, since
			// it needs them.
			val.RecalculateNormals();
		}
		val.RecalculateBounds();
		// Keeps Unity's unload of unused assets from freeing the mesh while it is still shared
		// through the cache.
		val.hideFlags = HideFlags.DontUnloadUnusedAsset;
		return val;
	}

	private static Material PrimitiveMaterial(Glb glb, JsonElement primitive)
	{
		// glTF's default material is plain white.
		int index = primitive.TryGetProperty("material", out JsonElement material) ? material.GetInt32() : (-1);
		Color color = Color.white;
		// Takes the material's RGBA base colour factor, with each channel from 0 to 1.
		if (index >= 0 && glb.Json.GetProperty("materials")[index].TryGetProperty("pbrMetallicRoughness", out JsonElement pbr) && pbr.TryGetProperty("baseColorFactor", out JsonElement c))
		{
			color = new Color(c[0].GetSingle(), c[1].GetSingle(), c[2].GetSingle(), c[3].GetSingle());
		}
		// The material key is built from the file key and the material index, for example
		// gltf_car_3, or gltf_car_default when the primitive has no material.
		return Models.Mat("gltf_" + glb.Key + "_" + ((index >= 0) ? index.ToString() : "default"), color);
	}

	/// <summary>
	/// Finds where an accessor's elements start in the BIN chunk and how far apart they are. An
	/// accessor without a buffer view reads as zeros, so it gets a null start.
	/// </summary>
	private static int? Locate(Glb glb, JsonElement accessor, int elementSize, out int stride)
	{
		// Defaults to tightly packed elements: 12 bytes for three floats, 8 for two, or the index
		// size.
		stride = elementSize;
		if (!accessor.TryGetProperty("bufferView", out JsonElement view))
		{
			return null;
		}
		JsonElement bufferView = glb.Json.GetProperty("bufferViews")[view.GetInt32()];
		if (bufferView.TryGetProperty("byteStride", out JsonElement byteStride) && byteStride.GetInt32() > 0)
		{
			stride = byteStride.GetInt32();
		}
		// A missing byte offset counts as 0: BinStart 1000, view offset 64 and accessor offset 12
		// give 1076.
		return glb.BinStart + Int(bufferView, "byteOffset") + Int(accessor, "byteOffset");
	}

	private static float[] ReadFloats(Glb glb, int index, int width)
	{
		JsonElement accessor = glb.Json.GetProperty("accessors")[index];
		int count = accessor.GetProperty("count").GetInt32();
		// These values stay zero when the accessor has no buffer view.
		float[] values = new float[count * width];
		int? start = Locate(glb, accessor, width * 4, out int stride);
		if (!start.HasValue)
		{
			return values;
		}
		for (int i = 0; i < count; i++)
		{
			for (int j = 0; j < width; j++)
			{
				// Component j of element i sits at start + i * stride + j * 4; with stride 12,
				// vertex 2's z is at start + 32.
				values[i * width + j] = BitConverter.ToSingle(glb.Data, start.Value + i * stride + j * 4);
			}
		}
		return values;
	}

	private static int[] ReadIndices(Glb glb, int index)
	{
		JsonElement accessor = glb.Json.GetProperty("accessors")[index];
		int count = accessor.GetProperty("count").GetInt32();
		int componentType = accessor.GetProperty("componentType").GetInt32();
		// 5121 unsigned byte, 5123 unsigned short, 5125 unsigned int.
		int size = componentType == 5121 ? 1 : (componentType == 5123 ? 2 : 4);
		int[] indices = new int[count];
		int? start = Locate(glb, accessor, size, out int stride);
		if (!start.HasValue)
		{
			return indices;
		}
		for (int i = 0; i < count; i++)
		{
			int at = start.Value + i * stride;
			indices[i] = size == 1 ? glb.Data[at] : (size == 2 ? BitConverter.ToUInt16(glb.Data, at) : (int)BitConverter.ToUInt32(glb.Data, at));
		}
		return indices;
	}

	private static int Int(JsonElement element, string name)
	{
		// A missing property reads as 0.
		return element.TryGetProperty(name, out JsonElement value) ? value.GetInt32() : 0;
	}
}
