// Stand-in for Unity's immediate-mode GUI (UnityEngine): Event.current is set by the host, and GUI records what each frame draws.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
	public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, Repaint = 7, Layout = 8 }

	public sealed class Event
	{
		public static Event current { get; set; } = new Event();
		public EventType type { get; set; } = EventType.Repaint;
		/// <summary>GUI pixels, origin top left.</summary>
		public Vector2 mousePosition { get; set; }
		public int button { get; set; }
	}

	public sealed class GUIStyleState
	{
		public Color textColor { get; set; } = Color.white;
	}

	public sealed class GUIStyle
	{
		public GUIStyleState normal { get; } = new GUIStyleState();
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public bool wordWrap { get; set; }
	}

	public static class GUI
	{
		/// <summary>One thing drawn: a texture tinted by a colour, or a text.</summary>
		public sealed class Mark
		{
			public Rect Rect;
			public Color Color;
			public Texture Texture;
			public string Text;
			public int Size;
			public bool Bold;
		}

		public static Color color { get; set; } = Color.white;

		/// <summary>What has been drawn since the host's last Clear, in order.</summary>
		public static readonly List<Mark> Drawn = new List<Mark>();

		public static void DrawTexture(Rect r, Texture t) => Drawn.Add(new Mark { Rect = r, Color = color, Texture = t });

		public static void Label(Rect r, string text, GUIStyle style) =>
			Drawn.Add(new Mark { Rect = r, Color = style.normal.textColor * color, Text = text, Size = style.fontSize, Bold = style.fontStyle == FontStyle.Bold });

		/// <summary>Host side: starts a new frame's record.</summary>
		public static void Clear() { Drawn.Clear(); color = Color.white; }
	}
}
