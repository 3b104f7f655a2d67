/*
 * Runs an arcade cabinet as a three-mode state machine (menu, playing, game over) driven by a
 * per-frame Update, with every screen drawn into the shared 160x200 Pix framebuffer. Present
 * copies that buffer, flipped, into one texture used by both the full-screen overlay (DrawGui) and
 * the in-world screen material. A game is driven by Arcade calling Start once, then Tick and Draw
 * every frame until it sets Over; BrickDrop is a falling-block game built on that contract.
 * ArcadeSound synthesises square-wave beeps on demand and caches them by name. High scores live in
 * a dictionary keyed by game title and pass through GameSave via Save and Restore.
 */
using System.Collections.Generic;
using UnityEngine;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;
using ZenroLix;

namespace GameRoom
{
	/// <summary>
	/// Arcade cabinet: interacting opens this menu over a 160x200 pixel screen, centred on black.
	/// Games draw into the shared framebuffer; this class presents it as a texture, which the
	/// cabinet's in-world screen shows as well.
	///
	/// Arrow keys or WASD move, Space is the button, and E or Esc leaves. High scores are saved
	/// per game.
	/// </summary>
	internal static class Arcade
	{
		/// <summary>
		/// Menu lists games; Play ticks the chosen game; Over keeps its last frame under a banner
		/// until Space or back.
		/// </summary>
		private enum Mode { Menu, Play, Over }

		private static Texture2D _tex;
		/// <summary>
		/// Staging array reused by every Present call, allocated together with the texture in the
		/// Tex getter.
		/// </summary>
		private static Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<Color32> _dst;
		private static Material _mat;

		private static ArcadeGame[] _games;
		private static ArcadeGame[] Games
		{
			get
			{
				// Built once on first access; this order is the menu order that _sel indexes, and
				// each Title is also the High key.
				return _games ?? (_games = new ArcadeGame[]
				{
					new BrickDrop(),
					new StashRun(),
					new Crosstown(),
					new GardenSnake(),
					new DroneRaid(),
					new TurfFight()
				});
			}
		}

		/// <summary>
		/// True between Open and Close; it decides whether Update handles input and whether DrawGui
		/// draws anything.
		/// </summary>
		public static bool IsOpen { get; private set; }
		private static ArcadeGame _game;
		private static Mode _mode;
		/// <summary>
		/// Kept between opens so the menu returns to the last pick; the wraparound arithmetic keeps
		/// it in [0, Games.Length).
		/// </summary>
		private static int _sel;
		/// <summary>
		/// A title with no entry reads as 0 through TryGetValue, both on the menu and when judging
		/// a new high score.
		/// </summary>
		private static readonly Dictionary<string, int> High = new Dictionary<string, int>();
		private static bool _newHigh;
		private static string _uiName = "GameRoom_Arcade";
		/// <summary>
		/// Set on Open and again on entering Over mode; both times it starts an input grace period.
		/// </summary>
		private static float _openedAt;

		/// <summary>The screen texture, lazily built and kept in sync with the framebuffer.</summary>
		private static Texture2D Tex
		{
			get
			{
				if (_tex != null)
				{
					return _tex;
				}
				// _tex is assigned before Present runs below, since Present returns early while it
				// is null; point filtering keeps pixels sharp when scaled up.
				_tex = new Texture2D(160, 200, TextureFormat.RGBA32, false);
				_tex.name = "GR_ArcadeScreen";
				_tex.filterMode = FilterMode.Point;
				_tex.wrapMode = TextureWrapMode.Clamp;
				_tex.hideFlags = HideFlags.DontUnloadUnusedAsset;
				// Must exist before Present, which writes every pixel into it.
				_dst = new Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<Color32>(160 * 200);
				DrawMenu(false);
				Present();
				return _tex;
			}
		}

		/// <summary>Material for the in-world screen quad.</summary>
		public static Material ScreenMaterial
		{
			get
			{
				if (_mat != null)
				{
					return _mat;
				}
				// Tries the URP unlit shader first and falls back to the built-in unlit texture
				// shader.
				_mat = new Material(Shader.Find("Universal Render Pipeline/Unlit") ?? Shader.Find("Unlit/Texture"));
				_mat.name = "GR_ArcadeScreen";
				_mat.hideFlags = HideFlags.DontUnloadUnusedAsset;
				_mat.mainTexture = Tex;
				// URP shaders sample _BaseMap rather than mainTexture, and a white base colour
				// leaves the texture untinted.
				if (_mat.HasProperty("_BaseMap"))
				{
					_mat.SetTexture("_BaseMap", Tex);
				}
				if (_mat.HasProperty("_BaseColor"))
				{
					_mat.SetColor("_BaseColor", Color.white);
				}
				return _mat;
			}
		}

		/// <summary>Copies the 160x200 framebuffer into the 160x200 screen texture. Pix rows are top
		/// down; Texture2D is bottom-up, so flip. No upscale -- the display material scales up.</summary>
		private static void Present()
		{
			if (_tex == null)
			{
				return;
			}
			// Framebuffer row 0 is the top, texture row 0 the bottom: framebuffer row 0 lands at
			// offset 199*160 = 31840.
			for (int y = 0; y < 200; y++)
			{
				int srcRow = y * 160;
				int dstRow = (199 - y) * 160;
				for (int x = 0; x < 160; x++)
				{
					_dst[dstRow + x] = Pix.Buf[srcRow + x];
				}
			}
			_tex.SetPixels32(_dst);
			_tex.Apply(false);
		}

		public static void Open(Placement.Placed cabinet)
		{
			// A second Open while open is ignored, so the UI element is not registered twice and
			// the grace timer is not restarted.
			if (IsOpen)
			{
				return;
			}
			// Forces the texture into existence; DrawGui draws nothing while _tex is null.
			_ = Tex; // make sure the screen exists
			IsOpen = true;
			_openedAt = Time.unscaledTime;
			_mode = Mode.Menu;
			// Any exception from the camera or movement calls is discarded, so the cabinet still
			// opens.
			try
			{
				// Look and movement are locked here and unlocked in Close.
				PlayerCamera cam = PlayerSingleton<PlayerCamera>.Instance;
				if (cam != null)
				{
					cam.AddActiveUIElement(_uiName);
					cam.SetCanLook(false);
				}
				PlayerMovement mv = PlayerSingleton<PlayerMovement>.Instance;
				if (mv != null)
				{
					mv.CanMove = false;
				}
			}
			catch
			{
			}
			ArcadeSound.Play("start");
		}

		public static void Close()
		{
			if (!IsOpen)
			{
				return;
			}
			IsOpen = false;
			// The next Open starts on the menu; _game stays assigned.
			_mode = Mode.Menu;
			try
			{
				PlayerCamera cam = PlayerSingleton<PlayerCamera>.Instance;
				if (cam != null)
				{
					cam.RemoveActiveUIElement(_uiName);
					cam.SetCanLook(true);
				}
				PlayerMovement mv = PlayerSingleton<PlayerMovement>.Instance;
				if (mv != null)
				{
					mv.CanMove = true;
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Closes through Close when open, so look and movement are handed back.
		/// </summary>
		public static void Reset()
		{
			if (IsOpen)
			{
				Close();
			}
			IsOpen = false;
		}

		public static void Update()
		{
			if (IsOpen)
			{
				try
				{
					// An exception from a game is logged and the cabinet closed, which restores
					// player look and movement.
					UpdateOpen();
				}
				catch (System.Exception e)
				{
					Core.Log.Warning("Arcade: " + e.Message);
					Close();
				}
				return;
			}
			// Idle: keep refreshing the attract screen occasionally so the cabinet looks alive.
			// Cheap -- only a few frames per second of menu drawing, and only when near a cabinet.
			if (Time.unscaledTime < _nextAttract)
			{
				return;
			}
			_nextAttract = Time.unscaledTime + 0.25f;
			Player local = Player.Local;
			if (local == null)
			{
				return;
			}
			// The texture is one shared object, so the first arcade cabinet within 30 units
			// (squared distance against 900) triggers a single redraw.
			foreach (Placement.Placed pl in Placement.All)
			{
				if (pl.Spec.Id != "gr_arcade" || pl.Go == null)
				{
					continue;
				}
				if ((pl.Go.transform.position - local.transform.position).sqrMagnitude > 30f * 30f)
				{
					continue;
				}
				_ = Tex;
				DrawMenu(false);
				Present();
				return;
			}
		}

		/// <summary>
		/// Starts at 0, so the first idle Update redraws straight away.
		/// </summary>
		private static float _nextAttract;

		private static void UpdateOpen()
		{
			Player local = Player.Local;
			// Being arrested or asleep closes the cabinet so controls are restored.
			if (local == null || local.IsArrested || local.IsSleeping)
			{
				Close();
				return;
			}
			// A fresh E press is still "held" for a frame or two after opening, so ignore input
			// briefly or the cabinet opens and immediately closes.
			bool idle = Time.unscaledTime - _openedAt > 0.35f;
			// Back is Core.ViewKey or Escape, fresh presses only, and only after the 0.35 s grace.
			bool back = idle && (InputUtil.Down(Core.ViewKey) || InputUtil.Down(KeyCode.Escape));
			// Fresh presses for menus, held state for smooth movement.
			Pad pad = ReadPad();
			// Clamped so a hitch of, say, 0.3 s advances the game by only 0.05 s.
			float dt = Mathf.Min(Time.unscaledDeltaTime, 0.05f);
			switch (_mode)
			{
				case Mode.Menu:
					if (back)
					{
						Close();
						return;
					}
					if (pad.Up)
					{
						// Adding Length avoids a negative modulo: with six games, up from 0 gives
						// (0+6-1)%6 = 5.
						_sel = (_sel + Games.Length - 1) % Games.Length;
						ArcadeSound.Play("move");
					}
					// Dp is the fresh press of down; D would be the held state.
					if (pad.Dp)
					{
						_sel = (_sel + 1) % Games.Length;
						ArcadeSound.Play("move");
					}
					// Score and Over are cleared here before Start, so a game's Start need not
					// reset them.
					if (idle && (pad.A || InputUtil.Down(KeyCode.Return) || InputUtil.Down(KeyCode.KeypadEnter)))
					{
						_game = Games[_sel];
						_game.Score = 0;
						_game.Over = false;
						_game.Start();
						_mode = Mode.Play;
						ArcadeSound.Play("start");
					}
					DrawMenu(true);
					break;
				case Mode.Play:
					if (back)
					{
						// Leaving mid-game records no score.
						_mode = Mode.Menu; // back button leaves the game, not the cabinet
					}
					else
					{
						// Draw runs before Over is checked, so the fatal frame is already in the
						// framebuffer when Over mode begins.
						_game.Tick(dt, pad);
						_game.Draw();
						if (_game.Over)
						{
							int prev;
							// With no entry prev is 0, so a score of 0 is never a new high, and a
							// tie with the old best does not count.
							High.TryGetValue(_game.Title, out prev);
							_newHigh = _game.Score > prev;
							if (_newHigh)
							{
								High[_game.Title] = _game.Score;
							}
							_mode = Mode.Over;
							// Restarts the grace timer so a Space press from play cannot dismiss
							// the banner within 0.8 s.
							_openedAt = Time.unscaledTime;
							ArcadeSound.Play("die");
						}
					}
					break;
				case Mode.Over:
					// Keep the final frame on screen under the banner so the player sees what killed
					// them, not a card over the menu.
					_game.Draw();
					// Visible for 0.5 s of every 0.8 s cycle.
					bool blink = Time.unscaledTime % 0.8f < 0.5f;
					List<(string, Color32)> lines = new List<(string, Color32)>
					{
						("GAME OVER", Pix.C(255, 90, 80)),
						("SCORE " + _game.Score, Pix.C(255, 255, 255))
					};
					if (_newHigh)
					{
						// An empty string keeps the same number of lines in both blink phases.
						lines.Add((blink ? "NEW HIGH SCORE!" : "", Pix.C(255, 210, 80)));
					}
					lines.Add(("SPACE: MENU", Pix.C(160, 200, 255)));
					Pix.Banner(70, Pix.C(255, 90, 80), lines.ToArray());
					// Back leaves at once; Space only counts after 0.8 s.
					if (back || (Time.unscaledTime - _openedAt > 0.8f && pad.A))
					{
						_mode = Mode.Menu;
					}
					break;
			}
			Present();
		}

		private static Pad ReadPad()
		{
			// H means either key is held; P means either key was pressed this frame. L/R/U/D hold
			// held state, Lp/Rp/Up/Dp fresh presses, A and Ah Space pressed and held, B any of F,
			// LeftShift or K pressed.
			bool H(KeyCode a, KeyCode b) { return InputUtil.Held(a) || InputUtil.Held(b); }
			bool P(KeyCode a, KeyCode b) { return InputUtil.Down(a) || InputUtil.Down(b); }
			Pad p = new Pad();
			p.L = H(KeyCode.LeftArrow, KeyCode.A); p.R = H(KeyCode.RightArrow, KeyCode.D);
			p.U = H(KeyCode.UpArrow, KeyCode.W); p.D = H(KeyCode.DownArrow, KeyCode.S);
			p.Lp = P(KeyCode.LeftArrow, KeyCode.A); p.Rp = P(KeyCode.RightArrow, KeyCode.D);
			p.Up = P(KeyCode.UpArrow, KeyCode.W); p.Dp = P(KeyCode.DownArrow, KeyCode.S);
			p.A = InputUtil.Down(KeyCode.Space); p.Ah = InputUtil.Held(KeyCode.Space);
			p.B = InputUtil.Down(KeyCode.F) || InputUtil.Down(KeyCode.LeftShift) || InputUtil.Down(KeyCode.K);
			return p;
		}

		private static void DrawMenu(bool playing)
		{
			Pix.Clear(Pix.C(12, 10, 18));
			// A few twinkling starfield pixels behind the menu.
			int t = (int)(Time.unscaledTime * 8f);
			for (int i = 0; i < 40; i++)
			{
				int x = (i * 53 + t * (1 + i % 3)) % 160;
				int y = (i * 37) % 200;
				Pix.Dot(x, y, Pix.C(60, 60, 90));
			}
			Color32 gold = Pix.C(255, 200, 80);
			Pix.TextC(10, "WOOD", Pix.C(200, 130, 60), 4);
			Pix.TextC(34, "ARCADE", gold, 3);
			Pix.Rect(20, 55, 120, 1, Pix.C(70, 200, 110));
			for (int i = 0; i < Games.Length; i++)
			{
				// Rows are 16 px apart from y=62; with six games the last sits at 142, above the
				// hint lines at 168.
				int y = 62 + i * 16;
				bool sel = i == _sel;
				if (sel)
				{
					Pix.Rect(12, y - 3, 136, 11, Pix.C(40, 30, 60));
				}
				Pix.Text(16, y, (sel ? "> " : "  ") + Games[i].Title, sel ? Pix.C(255, 255, 255) : Pix.C(170, 170, 190), 1);
				int hi;
				High.TryGetValue(Games[i].Title, out hi);
				string score = "HI " + hi;
				// Right-aligns the score so its text ends at x=144.
				Pix.Text(144 - Pix.TextWidth(score, 1), y, score, Pix.C(110, 200, 130), 1);
			}
			bool blink = Time.unscaledTime % 1f < 0.6f;
			if (playing)
			{
				Pix.TextC(168, "UP/DOWN PICK  SPACE PLAY", Pix.C(160, 200, 255), 1);
				Pix.TextC(180, "E OR ESC TO LEAVE", Pix.C(120, 120, 150), 1);
			}
			else if (blink)
			{
				Pix.TextC(174, "PRESS E TO PLAY", gold, 1);
			}
		}

		/// <summary>Full-screen overlay while the cabinet is open: the screen scaled to fit on black,
		/// with a title and control hints beside it, or along the bottom when there is no room.</summary>
		public static void DrawGui()
		{
			if (!IsOpen || _tex == null)
			{
				return;
			}
			Ui.Fill(new Rect(0, 0, Screen.width, Screen.height), Color.black);

			// Centre the screen, scaled to fit.
			float scale = Mathf.Min(Screen.height / 200f, Screen.width / 160f);
			float w = 160 * scale;
			float h = 200 * scale;
			float x = (Screen.width - w) * 0.5f;
			float y = (Screen.height - h) * 0.5f;
			Ui.Image(new Rect(x, y, w, h), _tex);

			string controls = _mode == Mode.Play && _game != null
				? _game.Controls + "\n\n[E] Menu"
				: "Arrow keys or WASD\nSpace: select\n[E] or Esc: leave";
			// The side text boxes span 20 to x-20 on the left and x+w+20 to the screen edge minus
			// 20 on the right; margins narrower than 200 px move the controls to one bottom line
			// instead.
			float side = x - 40f;
			if (side > 160f)
			{
				Ui.Text(new Rect(20, Screen.height * 0.5f - 120, side, 240), "WOOD ARCADE", 28,
					new Color(1f, 0.85f, 0.45f), TextAnchor.MiddleCenter, true, true);
				Ui.Text(new Rect(x + w + 20, Screen.height * 0.5f - 160, side, 320), controls, 18,
					new Color(1f, 1f, 1f, 0.85f), TextAnchor.MiddleCenter, false, true);
			}
			else
			{
				Ui.Text(new Rect(0, Screen.height - 34, Screen.width, 30),
					controls.Replace("\n", "    "), 16, new Color(1f, 1f, 1f, 0.85f),
					TextAnchor.MiddleCenter, false, false);
			}
		}

		public static void Save(GameSave data)
		{
			// A copy, so later changes to High do not alter the saved object.
			data.ArcadeHigh = new Dictionary<string, int>(High);
		}

		public static void Restore(GameSave data)
		{
			// Cleared first so a save without arcade data leaves every score at 0 rather than
			// keeping the last session's.
			High.Clear();
			if (data.ArcadeHigh != null)
			{
				foreach (KeyValuePair<string, int> pair in data.ArcadeHigh)
				{
					High[pair.Key] = pair.Value;
				}
			}
		}
	}

	/// <summary>
	/// Cabinet sound effects: short square-wave beeps synthesised on first use and cached by name.
	/// </summary>
	internal static class ArcadeSound
	{
		/// <summary>
		/// Sample rate in Hz: a 0.03 s segment becomes (int)(0.03*22050) = 661 samples.
		/// </summary>
		private const int Rate = 22050;

		private static AudioSource _src;
		private static readonly Dictionary<string, AudioClip> Clips = new Dictionary<string, AudioClip>();

		public static void Play(string name)
		{
			try
			{
				// One non-spatial source, created on first use and kept across scene loads.
				if (_src == null)
				{
					GameObject go = new GameObject("GR_ArcadeAudio");
					UnityEngine.Object.DontDestroyOnLoad(go);
					_src = go.AddComponent<AudioSource>();
					_src.spatialBlend = 0f;
					_src.volume = 0.15f;
					_src.playOnAwake = false;
				}
				AudioClip clip;
				// Make returns null for an unknown name, so such a name is retried on every call
				// and plays nothing.
				if (!Clips.TryGetValue(name, out clip) || clip == null)
				{
					Clips[name] = clip = Make(name);
				}
				if (clip != null)
				{
					_src.PlayOneShot(clip);
				}
			}
			catch
			{
			}
		}

		/// <summary>Builds a clip from segments of (start Hz, end Hz, seconds).</summary>
		private static AudioClip Make(string name)
		{
			List<(float, float, float)> segs = new List<(float, float, float)>();
			switch (name)
			{
				case "move":
					segs.Add((520f, 520f, 0.03f));
					break;
				case "turn":
					segs.Add((760f, 760f, 0.04f));
					break;
				case "drop":
					segs.Add((160f, 90f, 0.08f));
					break;
				case "pick":
					segs.Add((1100f, 1300f, 0.04f));
					break;
				case "hop":
					segs.Add((400f, 700f, 0.05f));
					break;
				case "bonus":
					segs.Add((880f, 1320f, 0.15f));
					break;
				case "die":
					segs.Add((440f, 80f, 0.6f));
					break;
				case "clear":
					foreach (float hz in new[] { 523f, 659f, 784f, 1046f })
					{
						segs.Add((hz, hz, 0.06f));
					}
					break;
				case "start":
					foreach (float hz in new[] { 392f, 523f, 659f, 784f })
					{
						segs.Add((hz, hz, 0.07f));
					}
					break;
				case "shoot":
					segs.Add((1500f, 500f, 0.07f));
					break;
				case "boom":
					segs.Add((260f, 50f, 0.22f));
					break;
				case "march":
					segs.Add((95f, 85f, 0.05f));
					break;
				case "hit":
					segs.Add((330f, 110f, 0.07f));
					break;
				case "ko":
					segs.Add((700f, 60f, 0.9f));
					break;
				default:
					return null;
			}
			int total = 0;
			foreach ((float, float, float) seg in segs)
			{
				total += (int)(seg.Item3 * Rate);
			}
			float[] data = new float[total];
			int at = 0;
			// Phase carries across segments so the square wave runs on without a jump between
			// notes.
			float phase = 0f;
			foreach ((float, float, float) seg in segs)
			{
				int n = (int)(seg.Item3 * Rate);
				for (int i = 0; i < n; i++)
				{
					float t = (float)i / n;
					float hz = Mathf.Lerp(seg.Item1, seg.Item2, t);
					// Phase counts cycles; the wave is high for the first half of each. At 520 Hz
					// it steps about 0.0236 per sample, a period of about 42 samples.
					phase += hz / Rate;
					float wave = phase % 1f < 0.5f ? 1f : -1f;
					// An 80-sample attack ramp avoids a click, then a linear fade to 30% by the
					// segment's end; output peaks at 0.25.
					float env = Mathf.Min(1f, i / 80f) * (1f - t * 0.7f);
					data[at + i] = wave * env * 0.25f;
				}
				at += n;
			}
			// Mono and not streamed; length is the sum of all segment sample counts.
			AudioClip clip = AudioClip.Create("GR_Arcade_" + name, total, 1, Rate, false);
			clip.SetData(new Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<float>(data), 0);
			clip.hideFlags = HideFlags.DontUnloadUnusedAsset;
			return clip;
		}
	}

	/// <summary>
	/// BRICK DROP -- the cabinet's flagship game. The playfield is inside the 160x200 screen the
	/// cabinet already shows, with a side column for next piece, score, level and lines.
	/// </summary>
	internal sealed class BrickDrop : ArcadeGame
	{
		/// <summary>
		/// A 10x18 board of 9 px cells at (4,28) spans x 4..94 and y 28..190, leaving x 100 onward
		/// for the side column.
		/// </summary>
		private const int Cols = 10;
		private const int Rows = 18;
		private const int Cell = 9;
		private const int BX = 4, BY = 28;

		// Pieces as 4 cell offsets; Box holds each one's bounding box size.
		private static readonly int[][] Shapes = new[]
		{
			new[]{0,1,1,1,2,1,3,1}, // I
			new[]{0,0,1,0,0,1,1,1}, // O
			new[]{1,0,0,1,1,1,2,1}, // T
			new[]{1,0,2,0,0,1,1,1}, // J
			new[]{0,0,1,0,1,1,2,1}, // L
			new[]{0,0,0,1,1,1,2,1}, // S
			new[]{2,0,0,1,1,1,2,1}  // Z
		};
		/// <summary>
		/// Each shape is four (x, y) pairs inside a square of side Box[type]; the board stores
		/// type+1 so 0 means empty, and Tone is indexed by that stored value.
		/// </summary>
		private static readonly int[] Box = { 4, 2, 3, 3, 3, 3, 3 };
		private static readonly Color32[] Tone =
		{
			Pix.C(0, 0, 0),
			Pix.C(214, 186, 132), // I tape
			Pix.C(150, 60, 45),   // O red brick
			Pix.C(110, 140, 70),  // T moss
			Pix.C(90, 110, 140),  // J slate
			Pix.C(200, 100, 60),  // L copper
			Pix.C(120, 80, 50),   // S
			Pix.C(180, 130, 90)   // Z
		};

		/// <summary>
		/// Indexed [row, column] with row 0 at the top.
		/// </summary>
		private readonly int[,] _board = new int[Rows, Cols];
		private readonly List<int> _bag = new List<int>();
		/// <summary>
		/// _px and _py place the top-left of the piece's box in cells; _py may be -1.
		/// </summary>
		private int _type, _rot, _px, _py, _next;
		private int _lines;
		private int _level;
		/// <summary>
		/// _fall times the next gravity step, _lock how long the piece has rested, _repeat the
		/// auto-shift countdown.
		/// </summary>
		private float _fall, _lock, _repeat;

		public override string Title { get { return "BRICK DROP"; } }
		public override string Controls { get { return "Left/Right move    Up rotate    Down drop faster    Space slam"; } }

		public override void Start()
		{
			System.Array.Clear(_board, 0, _board.Length);
			_bag.Clear();
			_lines = 0;
			_level = 1;
			_next = Draw7();
			Spawn();
		}

		/// <summary>
		/// Each refill of seven deals every piece exactly once before the bag refills.
		/// </summary>
		private int Draw7()
		{
			if (_bag.Count == 0)
			{
				for (int i = 0; i < 7; i++)
				{
					_bag.Add(i);
				}
			}
			int pick = Rng.Next(_bag.Count);
			int t = _bag[pick];
			_bag.RemoveAt(pick);
			return t;
		}

		private void Spawn()
		{
			_type = _next;
			_next = Draw7();
			_rot = 0;
			// Centres the box: box 4 or 3 gives column 3, the 2-wide square column 4.
			_px = (Cols - Box[_type]) / 2;
			_py = _type == 0 ? -1 : 0; // one row of headroom for the long piece
			_fall = 0;
			_lock = 0;
			// A spawn that overlaps settled bricks ends the game.
			if (!Fits(_px, _py, _rot))
			{
				Over = true;
			}
		}

		/// <summary>
		/// Each quarter turn maps (x, y) to (box-1-y, x), clockwise on screen: the T's cell (1,0)
		/// in a box of 3 becomes (2,1).
		/// </summary>
		private void CellOf(int type, int rot, int i, out int x, out int y)
		{
			x = Shapes[type][i * 2];
			y = Shapes[type][i * 2 + 1];
			int box = Box[type];
			for (int r = 0; r < rot % 4; r++)
			{
				int nx = box - 1 - y;
				y = x;
				x = nx;
			}
		}

		private bool Fits(int px, int py, int rot)
		{
			for (int i = 0; i < 4; i++)
			{
				int x, y;
				CellOf(_type, rot, i, out x, out y);
				x += px;
				y += py;
				// Cells above the top (y<0) are allowed; walls and floor are not.
				if (x < 0 || x >= Cols || y >= Rows)
				{
					return false;
				}
				if (y >= 0 && _board[y, x] != 0)
				{
					return false;
				}
			}
			return true;
		}

		private bool Move(int dx, int dy)
		{
			if (!Fits(_px + dx, _py + dy, _rot))
			{
				return false;
			}
			_px += dx;
			_py += dy;
			return true;
		}

		private void Rotate()
		{
			if (_type == 1)
			{
				return; // the square never rotates
			}
			int r = (_rot + 1) % 4;
			// Kicks are tried in order: none, left 1, right 1, left 2, right 2, up 1; if none
			// fits, the piece stays and no sound plays.
			foreach (var kick in new[] { new[] { 0, 0 }, new[] { -1, 0 }, new[] { 1, 0 }, new[] { -2, 0 }, new[] { 2, 0 }, new[] { 0, -1 } })
			{
				if (Fits(_px + kick[0], _py + kick[1], r))
				{
					_px += kick[0];
					_py += kick[1];
					_rot = r;
					ArcadeSound.Play("turn");
					return;
				}
			}
		}

		private void Lock()
		{
			for (int i = 0; i < 4; i++)
			{
				int x, y;
				CellOf(_type, _rot, i, out x, out y);
				x += _px;
				y += _py;
				// A piece locking with any cell above row 0 ends the game.
				if (y < 0)
				{
					Over = true;
					return;
				}
				_board[y, x] = _type + 1;
			}
			int cleared = 0;
			// Scans bottom-up; after a clear, y++ rechecks the same index because the rows above
			// have shifted down into it.
			for (int y = Rows - 1; y >= 0; y--)
			{
				bool full = true;
				for (int x = 0; x < Cols; x++)
				{
					if (_board[y, x] == 0)
					{
						full = false;
						break;
					}
				}
				if (full)
				{
					cleared++;
					for (int yy = y; yy > 0; yy--)
					{
						for (int x = 0; x < Cols; x++)
						{
							_board[yy, x] = _board[yy - 1, x];
						}
					}
					for (int x = 0; x < Cols; x++)
					{
						_board[0, x] = 0;
					}
					y++; // same row again, it has shifted
				}
			}
			if (cleared > 0)
			{
				// Points by rows cleared times level: two rows at level 3 give 300*3 = 900. Level
				// is 1 + lines/10, so 25 lines is level 3.
				int[] pts = { 0, 100, 300, 500, 800 };
				Score += pts[cleared] * _level;
				_lines += cleared;
				_level = 1 + _lines / 10;
				ArcadeSound.Play("clear");
			}
			else
			{
				ArcadeSound.Play("drop");
			}
			Spawn();
		}

		public override void Tick(float dt, Pad pad)
		{
			if (Over)
			{
				return;
			}
			// A fresh press moves once and arms a 0.17 s delay, after which holding repeats every
			// 0.05 s; left wins if both are pressed in one frame.
			if (pad.Lp)
			{
				if (Move(-1, 0))
				{
					ArcadeSound.Play("move");
				}
				_repeat = 0.17f;
			}
			else if (pad.Rp)
			{
				if (Move(1, 0))
				{
					ArcadeSound.Play("move");
				}
				_repeat = 0.17f;
			}
			else if (pad.L || pad.R)
			{
				_repeat -= dt;
				if (_repeat <= 0)
				{
					Move(pad.L ? -1 : 1, 0);
					_repeat = 0.05f;
				}
			}
			if (pad.Up)
			{
				Rotate();
			}
			// Slam scores 2 per row fallen, locks at once and returns, skipping gravity this
			// frame.
			if (pad.A)
			{
				int dropped = 0;
				while (Move(0, 1))
				{
					dropped++;
				}
				Score += dropped * 2;
				Lock();
				return;
			}
			// Level 1 falls in 0.8s, each level faster, a floor at 0.07s. Down speeds it to 0.04s.
			float interval = Mathf.Max(0.07f, 0.8f - (_level - 1) * 0.07f);
			if (pad.D)
			{
				interval = Mathf.Min(interval, 0.04f);
			}
			_fall += dt;
			if (_fall >= interval)
			{
				_fall = 0;
				if (Move(0, 1))
				{
					if (pad.D)
					{
						Score += 1;
					}
					_lock = 0;
				}
			}
			// Resting 0.4 s on something locks the piece; sliding off into open space or falling
			// resets that timer.
			if (!Fits(_px, _py + 1, _rot))
			{
				_lock += dt;
				if (_lock >= 0.4f)
				{
					Lock();
				}
			}
			else
			{
				_lock = 0;
			}
		}

		/// <summary>A brick with the bevels that sell the wooden-block look up close.</summary>
		private static void Brick(int x, int y, int size, Color32 c)
		{
			// Lighter top and left edges, darker bottom and right, and a middle line only at size
			// 8 or more (board cells are 9, preview cells 8).
			Pix.Rect(x, y, size, size, c);
			Pix.Rect(x, y, size, 1, Pix.Shade(c, 1.25f));
			Pix.Rect(x, y, 1, size, Pix.Shade(c, 1.15f));
			Pix.Rect(x, y + size - 1, size, 1, Pix.Shade(c, 0.6f));
			Pix.Rect(x + size - 1, y, 1, size, Pix.Shade(c, 0.7f));
			if (size >= 8)
			{
				Pix.Rect(x + 1, y + size / 2, size - 2, 1, Pix.Shade(c, 0.82f));
			}
		}

		public override void Draw()
		{
			Pix.Clear(Pix.C(18, 14, 12));
			Pix.TextC(6, "BRICK DROP", Pix.C(214, 186, 132), 2);
			Pix.Frame(BX - 2, BY - 2, Cols * Cell + 4, Rows * Cell + 4, Pix.C(120, 90, 60));
			Pix.Rect(BX, BY, Cols * Cell, Rows * Cell, Pix.C(28, 24, 22));
			for (int y = 0; y < Rows; y++)
			{
				for (int x = 0; x < Cols; x++)
				{
					if (_board[y, x] != 0)
					{
						Brick(BX + x * Cell, BY + y * Cell, Cell, Tone[_board[y, x]]);
					}
				}
			}
			if (!Over)
			{
				// Ghost, where the piece would land, then the piece itself.
				int gy = _py;
				// The ghost row is the lowest row the piece fits at when dropped straight down.
				while (Fits(_px, gy + 1, _rot))
				{
					gy++;
				}
				for (int i = 0; i < 4; i++)
				{
					int gx, gly;
					CellOf(_type, _rot, i, out gx, out gly);
					if (gly + gy >= 0)
					{
						Pix.Frame(BX + (gx + _px) * Cell, BY + (gly + gy) * Cell, Cell, Cell, Pix.Shade(Tone[_type + 1], 0.5f));
					}
				}
				for (int i = 0; i < 4; i++)
				{
					int x, y;
					CellOf(_type, _rot, i, out x, out y);
					if (y + _py >= 0)
					{
						Brick(BX + (x + _px) * Cell, BY + (y + _py) * Cell, Cell, Tone[_type + 1]);
					}
				}
			}
			// Side column: next piece, score, level, rows.
			int rx = BX + Cols * Cell + 6;
			Pix.Text(rx, 30, "NEXT", Pix.C(200, 200, 200), 1);
			Pix.Frame(rx - 2, 38, 44, 30, Pix.C(90, 70, 50));
			// The preview draws the unrotated shape at 8 px cells; the 4-wide long piece takes 32
			// px of the 44 px frame.
			for (int i = 0; i < 4; i++)
			{
				int x = Shapes[_next][i * 2];
				int y = Shapes[_next][i * 2 + 1];
				Brick(rx + 4 + x * 8, 44 + y * 8, 8, Tone[_next + 1]);
			}
			Pix.Text(rx, 80, "SCORE", Pix.C(200, 200, 200), 1);
			Pix.Text(rx, 88, Score.ToString(), Pix.C(255, 220, 120), 1);
			Pix.Text(rx, 104, "ROWS", Pix.C(200, 200, 200), 1);
			Pix.Text(rx, 112, _lines.ToString(), Pix.C(255, 255, 255), 1);
			Pix.Text(rx, 128, "LEVEL", Pix.C(200, 200, 200), 1);
			Pix.Text(rx, 136, _level.ToString(), Pix.C(255, 255, 255), 1);
		}
	}
}
