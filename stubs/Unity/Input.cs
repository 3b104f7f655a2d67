// Stand-in for Unity's frame clock, screen, cursor and input (UnityEngine, UnityEngine.InputSystem); the host sets them each frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CursorLockMode { None, Locked, Confined }

	/// <summary>
	/// Only part of Unity's KeyCode list exists here, so names such as F1 fail to parse in
	/// World.Key, though Unity has them.
	/// </summary>
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
		A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
		N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
		Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
		KeypadEnter = 271,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
	}

	/// <summary>
	/// These are settable and stay still unless the host advances them; Unity's are read-only and
	/// advance by themselves.
	/// </summary>
	public static class Time
	{
		public static float time { get; set; }
		public static float deltaTime { get; set; }
		public static float unscaledTime { get; set; }
		public static float unscaledDeltaTime { get; set; }
		public static int frameCount { get; set; }
	}

	/// <summary>
	/// Unity's Screen size is read-only; here it is settable and starts at 1920x1080.
	/// </summary>
	public static class Screen
	{
		public static int width { get; set; } = 1920;
		public static int height { get; set; } = 1080;
	}

	public static class Cursor
	{
		public static CursorLockMode lockState { get; set; }
		public static bool visible { get; set; } = true;
	}

	public static class Input
	{
		private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>(), Before = new HashSet<KeyCode>();
		/// <summary>Screen pixels, origin bottom left.</summary>
		public static Vector3 mousePosition { get; set; }

		public static bool GetKey(KeyCode k) => Held.Contains(k);
		public static bool GetKeyDown(KeyCode k) => Held.Contains(k) && !Before.Contains(k);
		public static bool GetMouseButton(int b) => GetKey(KeyCode.Mouse0 + b);
		public static bool GetMouseButtonDown(int b) => GetKeyDown(KeyCode.Mouse0 + b);

		/// <summary>Host side: press or release a key (mouse buttons are Mouse0..2).</summary>
		public static void SetKey(KeyCode k, bool down) { if (down) Held.Add(k); else Held.Remove(k); }

		/// <summary>Host side: what is held now becomes last frame's state.</summary>
		public static void EndFrame() { Before.Clear(); Before.UnionWith(Held); }

		public static void ReleaseAll() { Held.Clear(); Before.Clear(); }
	}
}

namespace UnityEngine.InputSystem
{
	public sealed class Vector2Control
	{
		internal Vector2 Value;
		public Vector2 ReadValue() => Value;
	}

	public sealed class ButtonControl
	{
		private readonly int _button;
		internal ButtonControl(int button) { _button = button; }
		public bool isPressed => Input.GetMouseButton(_button);
	}

	public sealed class Mouse
	{
		public static Mouse current { get; set; } = new Mouse();
		public Vector2Control delta { get; } = new Vector2Control();
		public ButtonControl leftButton { get; } = new ButtonControl(0);

		/// <summary>Host side: how far the mouse moved this frame.</summary>
		public void SetDelta(Vector2 d) => delta.Value = d;
	}
}
