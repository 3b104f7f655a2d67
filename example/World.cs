// The part MelonLoader and the game play for the mod: a floor and a wall, the player and its
// camera, the two hardware shops, loading the mod, and frames at 60 per second driven by commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using FybCommon;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI.Shop;
using MelonLoader;
using UnityEngine;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;

namespace GameRoom.Example
{
	/// <summary>
	/// Owns a tiny scene and the loaded mod, and moves both forward one fixed frame at a time. Run
	/// turns text commands into inputs, and most commands end with Frame so the mod sees the change
	/// before the command returns.
	/// </summary>
	public sealed class World
	{
		/// <summary>
		/// Each Frame adds 1/60 s to every clock, so Wait(0.5) runs 30 frames and Time.unscaledTime
		/// then reads 0.50.
		/// </summary>
		public const float Fps = 60f;
		public readonly MelonMod Mod;
		public readonly Player Player;
		public readonly PlayerCamera Camera;
		public readonly PlayerMovement Movement;
		public readonly PlayerInventory Inventory;
		/// <summary>
		/// Relative to the working directory; load joins it with NAME.json, so "load slot2" reads
		/// slot2.json in this folder.
		/// </summary>
		public string SaveFolder = Path.Combine("UserData", "Saves");
		/// <summary>
		/// Look angles in degrees, kept here because Frame adds mouse deltas to them and Look
		/// overwrites them; yaw turns the player and pitch the camera.
		/// </summary>
		private float _yaw, _pitch;
		/// <summary>
		/// Where GUI events say the mouse is; it starts at the middle of a 1920x1080 screen, and
		/// only point and click with coordinates move it.
		/// </summary>
		private Vector2 _mouse = new Vector2(960f, 540f);
		/// <summary>
		/// How many log lines and notifications Screenshot has already printed, so each print shows
		/// only what came after.
		/// </summary>
		private int _logShown, _notesShown;

		/// <summary>Builds the scene and loads the mod from the assembly's MelonInfo.</summary>
		public World(string modAssembly = "GameRoom")
		{
			// The floor's top is y 0; the wall's face is at z 4, facing -z.
			AddBox("Floor", new Vector3(0f, -0.05f, 0f), new Vector3(40f, 0.1f, 40f));
			// Centred at z 4.1 with depth 0.2, so it spans z 4.0 to 4.2 and y 0 to 3.
			AddBox("Wall", new Vector3(0f, 1.5f, 4.1f), new Vector3(40f, 3f, 0.2f));
			var go = new GameObject("Player");
			Player = go.AddComponent<Player>();
			Movement = go.AddComponent<PlayerMovement>();
			Inventory = go.AddComponent<PlayerInventory>();
			var cam = new GameObject("Camera");
			// SetParent with false keeps the local values, so the camera sits 1.62 above the
			// player's origin.
			cam.transform.SetParent(go.transform, false);
			cam.transform.localPosition = new Vector3(0f, 1.62f, 0f);
			Camera = cam.AddComponent<PlayerCamera>();
			// The statics are filled before the mod loads, so the mod's code finds this player,
			// camera, movement and inventory from its first call.
			Player.Local = Player;
			PlayerSingleton<PlayerMovement>.Instance = Movement;
			PlayerSingleton<PlayerCamera>.Instance = Camera;
			PlayerSingleton<PlayerInventory>.Instance = Inventory;
			// AllShops is static and outlives a World, so each shop is added only if absent; a
			// second World reuses the first one's shops, listings included.
			foreach (var name in new[] { "Dan's Hardware", "Handy Hank's Hardware" })
				if (ShopInterface.Find(name) == null) ShopInterface.AllShops.Add(new ShopInterface { ShopName = name });
			Mod = MelonMod.Load(Assembly.Load(modAssembly));
		}

		/// <summary>
		/// A collider with no renderer: raycasts hit it, and its position is the box centre.
		/// </summary>
		private static void AddBox(string name, Vector3 at, Vector3 size)
		{
			var go = new GameObject(name);
			go.transform.position = at;
			var box = go.AddComponent<BoxCollider>();
			box.size = size;
		}

		/// <summary>One frame: the clock, the mod's update, its GUI, then end-of-frame destroys.</summary>
		public void Frame(bool click = false)
		{
			float dt = 1f / Fps;
			Time.frameCount++;
			Time.deltaTime = Time.unscaledDeltaTime = dt;
			Time.time += dt;
			Time.unscaledTime += dt;
			// Mouse look runs only while the camera may look and isn't posed by an override. Each
			// delta unit is 0.1 degree: a delta of (100, 50) adds 10 to yaw and takes 5 from
			// pitch, which is held within -89..89 so the view can't flip over.
			if (Camera.canLook && !Camera.transformOverridden)
			{
				var d = Mouse.current.delta.ReadValue();
				_yaw += d.x * 0.1f;
				_pitch = Mathf.Clamp(_pitch - d.y * 0.1f, -89f, 89f);
				Camera.transform.localRotation = Quaternion.Euler(_pitch, 0f, 0f);
				Player.transform.rotation = Quaternion.Euler(0f, _yaw, 0f);
			}
			Mod.OnUpdate();
			// Drawn is emptied first, so after the frame it holds only this frame's draws, which
			// Screenshot reads.
			GUI.Clear();
			// A click frame sends MouseDown at _mouse; every other frame sends Repaint.
			Event.current = new Event { type = click ? EventType.MouseDown : EventType.Repaint, mousePosition = _mouse, button = 0 };
			Mod.OnGUI();
			// Objects destroyed during the frame are removed only now, after update and GUI have
			// run.
			Object.ProcessDestroys();
			// Copies held keys into last frame's set, so GetKeyDown is true on the first frame a
			// key is held and false on the next.
			Input.EndFrame();
			// Mouse movement lasts a single frame.
			Mouse.current.SetDelta(Vector2.zero);
		}

		public void Wait(float seconds)
		{
			// The frame count is seconds times 60, rounded, and at least one: 2 s is 120 frames,
			// and 0.005 s rounds to 0 but still runs 1.
			for (int i = 0, n = Math.Max(1, (int)Math.Round(seconds * Fps)); i < n; i++) Frame();
		}

		/// <summary>Runs one command line; returns what it prints.</summary>
		public string Run(string line)
		{
			line = line.Trim();
			// Blank lines and lines starting with # are skipped without a frame.
			if (line.Length == 0 || line.StartsWith("#")) return "";
			int sp = line.IndexOf(' ');
			// The first word, lowercased, picks the command; the rest, trimmed, is arg, and a
			// holds its space-separated words.
			string cmd = (sp < 0 ? line : line.Substring(0, sp)).ToLowerInvariant(), arg = sp < 0 ? "" : line.Substring(sp + 1).Trim();
			string[] a = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			// Numbers always use a dot for decimals, whatever the machine's culture. A missing
			// word throws IndexOutOfRangeException and a non-number throws FormatException, out of
			// Run.
			float F(int i) => float.Parse(a[i], CultureInfo.InvariantCulture);
			switch (cmd)
			{
				// With no name the file is save.json.
				case "load": FortifyApi.LoadSave(Path.Combine(SaveFolder, (arg.Length > 0 ? arg : "save") + ".json")); Frame(); return "loaded " + arg;
				case "save": FortifyApi.Save(); Frame(); return "saved";
				case "quit": FortifyApi.QuitSave(); Frame(); return "back at the menu";
				// Sets the balance outright rather than adding to it; the echo is in whole units
				// with group separators, e.g. $2,500.
				case "cash": MoneyManager.Instance.cashBalance = F(0); Frame(); return $"cash ${MoneyManager.Instance.cashBalance:N0}";
				case "buy":
				{
					// Splits at the first colon, "SHOP: ITEM", with both sides trimmed; no colon
					// or an unknown shop returns the usage text with no frame.
					int c = arg.IndexOf(':');
					var shop = c < 0 ? null : ShopInterface.Find(arg.Substring(0, c).Trim());
					if (shop == null) return "usage: buy SHOP: ITEM (shops: " + string.Join(", ", ShopInterface.AllShops.Select(s => s.ShopName)) + ")";
					// Buy gets the trimmed item text and reports failure for an unlisted item or
					// too little cash; a frame runs either way.
					bool ok = shop.Buy(arg.Substring(c + 1).Trim());
					Frame();
					return ok ? "bought " + arg.Substring(c + 1).Trim() : "couldn't buy that (not listed, or not enough cash)";
				}
				case "hold":
				{
					// An item name in any case, or an exact ID, picks its slot; failing that, a
					// number is used as the slot as-is. Anything else leaves -1, and an
					// out-of-range number also gives empty hands.
					int slot = Inventory.Items.FindIndex(i => string.Equals(i.Definition.Name, arg, StringComparison.OrdinalIgnoreCase) || i.Definition.ID == arg);
					if (slot < 0 && int.TryParse(arg, out int n)) slot = n;
					Inventory.EquippedSlot = slot;
					Frame();
					return Inventory.EquippedItem != null ? "holding " + Inventory.EquippedItem.Definition.Name : "empty hands";
				}
				case "stand":
					// Refused while movement is blocked. y is always 0, the floor's top, and a
					// third and fourth number set yaw and pitch.
					if (!Movement.CanMove) return "the player can't move now";
					Player.transform.position = new Vector3(F(0), 0f, F(1));
					if (a.Length > 2) Look(F(2), a.Length > 3 ? F(3) : 0f);
					Frame();
					return "standing at " + Player.transform.position;
				case "look": Look(F(0), a.Length > 1 ? F(1) : 0f); Frame(); return "";
				// A tap is down for one frame and up for the next, so taps in a row each count.
				case "press": Key(arg, true); Frame(); Key(arg, false); Frame(); return "";
				case "down": Key(arg, true); Frame(); return "";
				case "up": Key(arg, false); Frame(); return "";
				// The button is down through one frame that also carries the MouseDown event, then
				// up the next, so GetMouseButtonDown is true exactly once.
				case "click":
					if (a.Length >= 2) _mouse = new Vector2(F(0), F(1));
					Input.SetKey(KeyCode.Mouse0, true);
					Frame(true);
					Input.SetKey(KeyCode.Mouse0, false);
					Frame();
					return "";
				// Moves the GUI mouse without a press.
				case "point": _mouse = new Vector2(F(0), F(1)); Frame(); return "";
				// A one-frame look delta, applied in Frame at 0.1 degree per unit.
				case "move": Mouse.current.SetDelta(new Vector2(F(0), F(1))); Frame(); return "";
				case "wait": Wait(a.Length > 0 ? F(0) : 1f); return "";
				// Reads the screen without running a frame.
				case "print": return Screenshot();
				default: return "unknown command: " + cmd;
			}
		}

		/// <summary>
		/// Sets absolute angles and resets the accumulators, so later mouse moves continue from
		/// here; an override pose on the camera is left alone.
		/// </summary>
		private void Look(float yaw, float pitch)
		{
			_yaw = yaw;
			_pitch = pitch;
			Player.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
			if (!Camera.transformOverridden) Camera.transform.localRotation = Quaternion.Euler(pitch, 0f, 0f);
		}

		/// <summary>Key names are Unity's KeyCode names; LeftClick and RightClick are the mouse buttons.</summary>
		private static void Key(string name, bool down)
		{
			// Enum.TryParse ignores case and also accepts a number, so "space" and "32" both give
			// Space; an unknown name throws out of Run.
			name = name.Equals("leftclick", StringComparison.OrdinalIgnoreCase) ? "Mouse0" : name.Equals("rightclick", StringComparison.OrdinalIgnoreCase) ? "Mouse1" : name;
			if (!Enum.TryParse(name, true, out KeyCode k)) throw new ArgumentException("no such key: " + name);
			Input.SetKey(k, down);
		}

		/// <summary>What the last frame drew (texts and images), then the log, notifications and the player's state.</summary>
		public string Screenshot()
		{
			var sb = new StringBuilder();
			sb.AppendLine($"== screen, {Time.unscaledTime:F2}s ==");
			foreach (var m in GUI.Drawn)
			{
				// Newlines in drawn text become " / ", so each draw stays on one line.
				if (m.Text != null) sb.AppendLine($"text  {R(m.Rect)}  {m.Text.Replace("\n", " / ")}");
				else if (m.Texture != null && m.Texture != Texture2D.whiteTexture)
				{
					// Draws of Texture2D.whiteTexture are skipped. Textures at least 100 pixels
					// wide are also drawn as text art below their line.
					sb.AppendLine($"image {R(m.Rect)}  {m.Texture.name} {m.Texture.width}x{m.Texture.height}");
					if (m.Texture is Texture2D t && t.width >= 100) sb.Append(Art(t));
				}
			}
			// New entries are taken before the counters move, so the next print starts after them.
			var log = MelonLogger.Lines.Skip(_logShown).ToList();
			var notes = FortifyApi.Notifications.Skip(_notesShown).ToList();
			_logShown = MelonLogger.Lines.Count;
			_notesShown = FortifyApi.Notifications.Count;
			foreach (var l in log) sb.AppendLine("log   " + l);
			foreach (var n in notes) sb.AppendLine("note  " + n);
			sb.AppendLine($"player at {Player.transform.position}, cash ${MoneyManager.Instance.cashBalance:N0}, holding {Inventory.EquippedItem?.Definition.Name ?? "nothing"}");
			sb.AppendLine("inventory: " + string.Join(", ", Inventory.Items.Select(i => $"{i.Definition.Name} x{i.Quantity}")));
			foreach (var shop in ShopInterface.AllShops)
				sb.AppendLine(shop.ShopName + ": " + string.Join(", ", shop.Listings.Select(l => $"{l.Item.Name} ${l.Price:N0}")));
			return sb.ToString();
		}

		/// <summary>
		/// A rect as [x,y wxh] in whole pixels, e.g. [540,960 840x36].
		/// </summary>
		private static string R(Rect r) => $"[{r.x:F0},{r.y:F0} {r.width:F0}x{r.height:F0}]";

		/// <summary>A texture in text, two pixel rows a line, top row first.</summary>
		public static string Art(Texture2D t)
		{
			var px = t.GetPixels32();
			// Rows are counted from the top, while GetPixels32 lists the bottom row first, hence
			// the flip. A pixel is on when 0.3 r + 0.59 g + 0.11 b exceeds 100 on the 0..255
			// scale: pure green gives 150.45 and is on, pure red gives 76.5 and is off.
			bool On(int x, int y) { var c = px[(t.height - 1 - y) * t.width + x]; return c.r * 0.3f + c.g * 0.59f + c.b * 0.11f > 100f; }
			var sb = new StringBuilder();
			for (int y = 0; y < t.height; y += 2)
			{
				for (int x = 0; x < t.width; x++)
				{
					// Each character covers two rows: both on gives a full block, top only an
					// upper half, bottom only a lower half. With an odd height, the last line's
					// bottom half counts as off.
					bool top = On(x, y), bottom = y + 1 < t.height && On(x, y + 1);
					sb.Append(top ? bottom ? '█' : '▀' : bottom ? '▄' : ' ');
				}
				sb.AppendLine();
			}
			return sb.ToString();
		}
	}
}
