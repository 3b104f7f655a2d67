// Stand-in for Il2CppInterop's Il2CppStructArray<T>: an array handed to Unity, here over a managed array.
using System;

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
	public sealed class Il2CppStructArray<T> where T : struct
	{
		private readonly T[] _items;
		public Il2CppStructArray(long size) { _items = new T[size]; }
		public Il2CppStructArray(T[] items) { _items = items ?? throw new ArgumentNullException(nameof(items)); }
		public int Length => _items.Length;
		public T this[int i] { get => _items[i]; set => _items[i] = value; }
		public static implicit operator T[](Il2CppStructArray<T> a) => a._items;
		public static implicit operator Il2CppStructArray<T>(T[] a) => new Il2CppStructArray<T>(a);
	}
}
