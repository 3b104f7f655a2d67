// Stand-in for Unity's object model (UnityEngine): Object lifetime, GameObject, Component and the Transform hierarchy.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32 }

	public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

	public class Object
	{
		private static int _nextId;
		// Every object not yet destroyed, for Resources.FindObjectsOfTypeAll and the scene.
		internal static readonly List<Object> Live = new List<Object>();
		private static readonly List<(Object obj, float at)> Pending = new List<(Object, float)>();
		private int _id = --_nextId;
		internal bool Destroyed;
		public string name { get; set; } = "";
		public HideFlags hideFlags { get; set; }

		public Object() { Live.Add(this); }

		public int GetInstanceID() => _id;

		// A memberwise copy made by Instantiate becomes an object of its own.
		internal void Renew() { _id = --_nextId; Destroyed = false; Live.Add(this); }

		// Unity's null check: a destroyed object compares equal to null.
		public static bool operator ==(Object a, Object b)
		{
			bool an = a is null || a.Destroyed, bn = b is null || b.Destroyed;
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => o != null;
		public override bool Equals(object o) => o is Object u ? this == u : o is null && this == null;
		public override int GetHashCode() => _id;
		public override string ToString() => name;

		/// <summary>Destroyed at the end of the frame, or t seconds from now.</summary>
		public static void Destroy(Object obj, float t = 0f)
		{
			if (obj is null) return;
			Pending.Add((obj, Time.time + t));
		}

		public static void DestroyImmediate(Object obj)
		{
			if (obj is null || obj.Destroyed) return;
			obj.OnDestroy();
		}

		/// <summary>
		/// DontDestroyOnLoad does nothing in this stub, unlike Unity, which moves the object so
		/// that it survives scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object obj) { }

		public static T Instantiate<T>(T original) where T : Object => (T)original.CloneObject(null);

		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)original.CloneObject(parent);

		/// <summary>
		/// Only GameObject overrides this, so Instantiate of a component or any other object throws
		/// here, unlike Unity, which can clone a component together with its whole GameObject.
		/// </summary>
		internal virtual Object CloneObject(Transform parent) => throw new NotSupportedException("Instantiate of " + GetType().Name);

		internal virtual void OnDestroy()
		{
			Destroyed = true;
			Live.Remove(this);
		}

		/// <summary>Host side: destroys what Destroy queued for this moment, as Unity does after each frame.</summary>
		public static void ProcessDestroys()
		{
			for (int i = 0; i < Pending.Count; i++)
			{
				if (Pending[i].at > Time.time) continue;
				var o = Pending[i].obj;
				Pending.RemoveAt(i--);
				DestroyImmediate(o);
			}
		}

		/// <summary>Host side: every live object of a type.</summary>
		public static T[] FindAll<T>() where T : Object => Live.OfType<T>().ToArray();
	}

	public static class Resources
	{
		public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindAll<T>();
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class => gameObject.GetComponentsInChildren<T>(includeInactive);

		internal override void OnDestroy()
		{
			base.OnDestroy();
			if (gameObject != null && !(this is Transform)) gameObject.Components.Remove(this);
		}

		// A shallow copy for Instantiate: fields keep their values, references to shared assets stay shared.
		internal virtual Component CopyTo(GameObject go)
		{
			var c = (Component)MemberwiseClone();
			c.Renew();
			c.gameObject = go;
			return c;
		}
	}

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour { }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> Components = new List<Component>();
		public Transform transform { get; }
		public bool activeSelf { get; private set; } = true;
		public int layer { get; set; }

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { gameObject = this, name = name };
			Components.Add(transform);
		}

		public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		/// <summary>
		/// This stub only sets the flag, unlike Unity, where activating or deactivating runs the
		/// components' enable and disable callbacks.
		/// </summary>
		public void SetActive(bool value) => activeSelf = value;

		public T AddComponent<T>() where T : Component, new()
		{
			var c = new T { gameObject = this };
			c.name = name;
			Components.Add(c);
			return c;
		}

		public T GetComponent<T>() where T : class
		{
			foreach (var c in Components) if (c is T t && !c.Destroyed) return t;
			return null;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
		{
			var list = new List<T>();
			Collect(transform, list, includeInactive);
			return list.ToArray();
		}

		private static void Collect<T>(Transform t, List<T> list, bool includeInactive) where T : class
		{
			if (!includeInactive && !t.gameObject.activeSelf) return;
			foreach (var c in t.gameObject.Components) if (c is T x && !c.Destroyed) list.Add(x);
			foreach (var ch in t.Children) Collect(ch, list, includeInactive);
		}

		/// <summary>
		/// The mesh from Mesh.Primitive is an empty named mesh and the renderer gets no material,
		/// unlike Unity, whose primitives have real geometry and a default material; a Cylinder
		/// here also gets a MeshCollider, where Unity gives it a CapsuleCollider.
		/// </summary>
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			var go = new GameObject(type.ToString());
			go.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
			go.AddComponent<MeshRenderer>();
			switch (type)
			{
				case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
				case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
				case PrimitiveType.Capsule: go.AddComponent<CapsuleCollider>(); break;
				default: go.AddComponent<MeshCollider>().sharedMesh = go.GetComponent<MeshFilter>().sharedMesh; break;
			}
			return go;
		}

		internal override Object CloneObject(Transform parent)
		{
			// The copy keeps the source's name, unlike Unity, which appends "(Clone)" to it.
			var copy = Clone(this);
			copy.transform.SetParent(parent, false);
			return copy;
		}

		private static GameObject Clone(GameObject src)
		{
			var go = new GameObject(src.name) { activeSelf = src.activeSelf, layer = src.layer, hideFlags = src.hideFlags };
			var t = src.transform;
			go.transform.localPosition = t.localPosition;
			go.transform.localRotation = t.localRotation;
			go.transform.localScale = t.localScale;
			foreach (var c in src.Components)
				if (!(c is Transform) && !c.Destroyed) go.Components.Add(c.CopyTo(go));
			foreach (var ch in t.Children)
				Clone(ch.gameObject).transform.SetParent(go.transform, false);
			return go;
		}

		internal override void OnDestroy()
		{
			transform.SetParent(null, false);
			foreach (var ch in transform.Children.ToArray()) DestroyImmediate(ch.gameObject);
			foreach (var c in Components.ToArray()) if (!(c is Transform)) DestroyImmediate(c);
			transform.Kill();
			base.OnDestroy();
		}
	}

	public class Transform : Component
	{
		internal readonly List<Transform> Children = new List<Transform>();
		private Transform _parent;
		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent { get => _parent; set => SetParent(value, true); }
		public int childCount => Children.Count;
		public Transform GetChild(int i) => Children[i];

		public void SetParent(Transform p, bool worldPositionStays = true)
		{
			Vector3 pos = position;
			Quaternion rot = rotation;
			_parent?.Children.Remove(this);
			_parent = p;
			p?.Children.Add(this);
			// Only position and rotation are kept, unlike Unity, which also adjusts localScale to
			// keep the world scale.
			if (worldPositionStays) { position = pos; rotation = rot; }
		}

		internal void Kill() { Destroyed = true; Live.Remove(this); }

		/// <summary>A direct child by name, or a path such as "a/b".</summary>
		public Transform Find(string n)
		{
			Transform cur = this;
			foreach (var part in n.Split('/'))
			{
				cur = cur.Children.FirstOrDefault(c => c.gameObject.name == part && !c.Destroyed);
				if (cur == null) return null;
			}
			return cur;
		}

		public Matrix4x4 localToWorldMatrix => _parent == null
			? Matrix4x4.TRS(localPosition, localRotation, localScale)
			: _parent.localToWorldMatrix * Matrix4x4.TRS(localPosition, localRotation, localScale);
		public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

		public Vector3 position
		{
			get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
			set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => _parent == null ? localRotation : _parent.rotation * localRotation;
			set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
		}

		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;

		public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
		public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
		public Vector3 TransformDirection(Vector3 d) => rotation * d;
	}
}
