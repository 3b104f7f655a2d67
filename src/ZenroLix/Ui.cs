using UnityEngine;

namespace ZenroLix;

/// <summary>
/// Drawing for the game screens over Unity's immediate-mode GUI. Call Capture once at the start
/// of each OnGUI, so Hover and Click read this event's mouse.
/// </summary>
internal static class Ui
{
	private static Vector2 _mouse;
	private static bool _click;
	private static readonly GUIStyle Style = new GUIStyle();

	public static void Capture()
	{
		Event e = Event.current;
		if (e == null)
		{
			_click = false;
			return;
		}
		_mouse = e.mousePosition;
		_click = e.type == EventType.MouseDown && e.button == 0;
	}

	public static bool Hover(Rect r) => r.Contains(_mouse);

	/// <summary>
	/// A left click inside the rect in this event.
	/// </summary>
	public static bool Click(Rect r) => _click && r.Contains(_mouse);

	public static void Fill(Rect r, Color c)
	{
		Color old = GUI.color;
		GUI.color = c;
		GUI.DrawTexture(r, Texture2D.whiteTexture);
		GUI.color = old;
	}

	public static void Image(Rect r, Texture tex)
	{
		if ((Object)(object)tex != (Object)null)
		{
			GUI.DrawTexture(r, tex);
		}
	}

	public static void Text(Rect r, string text, int size, Color color, TextAnchor anchor, bool bold, bool wrap)
	{
		Style.fontSize = size;
		Style.normal.textColor = color;
		Style.alignment = anchor;
		Style.fontStyle = bold ? FontStyle.Bold : FontStyle.Normal;
		Style.wordWrap = wrap;
		GUI.Label(r, text, Style);
	}

	/// <summary>
	/// A filled button, lighter under the mouse; primary ones are green. True when clicked.
	/// </summary>
	public static bool Button(Rect r, string text, bool bold, bool primary, int size)
	{
		Color c = primary ? new Color(0.16f, 0.5f, 0.24f, 0.95f) : new Color(0.22f, 0.2f, 0.26f, 0.95f);
		Fill(r, Hover(r) ? Color.Lerp(c, Color.white, 0.15f) : c);
		Text(r, text, size, Color.white, TextAnchor.MiddleCenter, bold, false);
		return Click(r);
	}
}
