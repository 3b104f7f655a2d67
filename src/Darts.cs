/*
 * Runs a darts game of three rounds of three darts at a placed dartboard, keeping all state in
 * statics, so only one board is played at a time. TryUse shows the prompt and calls Open, which
 * freezes the player, teleports them in front of the board and starts a camera rig. From then on
 * the host must call Update each frame and DrawGui while GUI is drawn. Update steers the aim from
 * mouse movement and launches throws. It animates each dart's flight and, on landing, adds the
 * points Score worked out at throw time and advances the rounds. Lights animates the LEDs of every
 * nearby board, whether or not a game is running.
 */
using System.Collections.Generic;
using S1 = Il2CppScheduleOne;
using UnityEngine;

namespace GameRoom;

internal static class Darts
{
    private const string UiName = "GR_Darts";
    /// <summary>
    /// Distance in front of the board, along its local +z, where the player stands.
    /// </summary>
    private const float Back = 1.55f;

    /// <summary>
    /// _b is the board being played; a non-null value means a session is open.
    /// </summary>
    public static bool Active => _b != null;
    /// <summary>
    /// Highest finished-game total; it is static, so every board shares it.
    /// </summary>
    public static int Best;

    private static ZenroLix.Placement.Placed? _b;
    /// <summary>
    /// Aim offsets in degrees from the base view, plus the eye height relative to the board centre.
    /// </summary>
    private static float _yaw, _pitch, _openedAt, _eyeY;
    /// <summary>
    /// A _roundShownUntil above zero marks the pause between rounds.
    /// </summary>
    private static float _flashUntil, _roundShownUntil, _overAt;
    private static float _nextLights;
    private static int _round, _thrown, _score, _roundScore;
    private static string _last = "";
    private static int _flashColor;
    private static bool _over, _newBest;
    private static readonly CamRig Cam = new();

    /// <summary>
    /// Darts that landed this round; they are destroyed when a round or the session ends.
    /// </summary>
    private static readonly List<GameObject> Stuck = [];

    /// <summary>
    /// One dart in the air, moving from From to To; Shout and Points were fixed by Score when it
    /// was thrown.
    /// </summary>
    private sealed class Flight
    {
        public GameObject Go = null!;
        public Vector3 From, To;
        public Quaternion Rot;
        public float Start;
        public string Shout = "";
        public int Points;
    }

    private static readonly List<Flight> Flying = [];

    private static readonly int[] Numbers =
        [20, 1, 18, 4, 13, 6, 10, 15, 2, 17, 3, 19, 7, 16, 8, 11, 14, 9, 12, 5];
    /// <summary>
    /// LED renderers cached per board instance ID, so the child lookups happen once per board.
    /// </summary>
    private static readonly Dictionary<int, Renderer[]> Leds = [];

    /// <summary>
    /// Always claims the interaction; the Best part of the prompt appears only once a game has
    /// scored.
    /// </summary>
    public static bool TryUse(ZenroLix.Placement.Placed p, out string hint)
    {
        hint = $"[{ZenroLix.Core.ViewKey}] Play darts (3 rounds of 3)" +
               (Best > 0 ? $"    Best {Best}" : "") +
               "    [Hold Right Click] Pick up";
        if (ZenroLix.InputUtil.Down(ZenroLix.Core.ViewKey)) Open(p);
        return true;
    }

    private static Transform B => _b!.Go.transform;

    private static Vector3 Eye() => B.TransformPoint(new(0f, 0f, Back)) + Vector3.up * _eyeY;

    private static Quaternion Look()
    {
        var t = Time.unscaledTime;
        // Slow Perlin wobble of up to about 0.45 degrees on each axis; Throw uses Look too, so the
        // wobble also moves the throw direction.
        var dx = (Mathf.PerlinNoise(t * 0.7f, 0.3f) - 0.5f) * 0.9f;
        var dy = (Mathf.PerlinNoise(0.7f, t * 0.6f) - 0.5f) * 0.9f;
        // The base orientation faces the board from the front, and yaw and pitch are applied in
        // that frame.
        return Quaternion.LookRotation(-B.forward, Vector3.up) *
               Quaternion.Euler(_pitch + dy, _yaw + dx, 0f);
    }

    private static void Open(ZenroLix.Placement.Placed p)
    {
        var plr = S1.DevUtilities.PlayerSingleton<S1.PlayerScripts.PlayerMovement>.Instance;
        // With no player nothing opens, and _b stays null.
        if (plr == null) return;

        _b = p;
        _yaw = _pitch = 0f;
        NewGame();
        _openedAt = Time.unscaledTime;

        var from = B.TransformPoint(new(0f, 0f, Back));
        _eyeY = 0f;
        // Finds the floor under the standing spot, ignoring layer 2 (Unity's Ignore Raycast layer)
        // and triggers.
        if (Physics.Raycast(from + Vector3.up * 0.5f, Vector3.down, out var rh, 4f, ~4, QueryTriggerInteraction.Ignore))
        {
            // Puts the eye 1.62 above the floor, stored relative to the board centre's height and
            // clamped to ±0.5; a board centred 1.73 above the floor gives -0.11.
            _eyeY = Mathf.Clamp(rh.point.y + 1.62f - from.y, -0.5f, 0.5f);
            from = rh.point;
        }

        plr.CanMove = false;
        Fun.LockUi(UiName);
        // Turns the player toward the board on the horizontal plane only.
        plr.Teleport(from + Vector3.up * 0.05f,
            Quaternion.LookRotation(-new Vector3(B.forward.x, 0f, B.forward.z), Vector3.up), true);

        var toBoard = B.position - Eye();
        // Expresses the direction to the board centre in the base look frame, so the starting yaw
        // and pitch put the crosshair on the centre; pitch is negated because a positive Euler x
        // tilts downward. This must come after _eyeY is set, since Eye uses it.
        var toBoardLocal = Quaternion.Inverse(Quaternion.LookRotation(-B.forward, Vector3.up)) * toBoard;
        _pitch = -Mathf.Atan2(toBoardLocal.y, toBoardLocal.z) * Mathf.Rad2Deg;
        _yaw = Mathf.Atan2(toBoardLocal.x, toBoardLocal.z) * Mathf.Rad2Deg;

        Cam.Begin(Eye(), Look(), 0.4f);

        ArcadeSound.Play("start");
    }

    /// <summary>
    /// Resets only the game itself; Best and the flash timer are kept.
    /// </summary>
    private static void NewGame()
    {
        ClearDarts();
        _round = 1;
        _thrown = 0;
        _score = 0;
        _roundScore = 0;
        _over = false;
        _last = "";
        _roundShownUntil = 0f;
    }

    private static void ClearDarts()
    {
        foreach (var d in Stuck) if (d != null) UnityEngine.Object.Destroy(d);
        Stuck.Clear();
        foreach (var f in Flying) if (f.Go != null) UnityEngine.Object.Destroy(f.Go);
        Flying.Clear();
    }

    private static void Close()
    {
        // Cleared first so Active reports false; the player lookup is wrapped so that a failure
        // there still lets the darts be cleared.
        _b = null;
        Cam.End();
        Fun.UnlockUi(UiName);
        try
        {
            var plr = S1.DevUtilities.PlayerSingleton<S1.PlayerScripts.PlayerMovement>.Instance;
            if (plr != null) plr.CanMove = true;
        }
        catch { }
        ClearDarts();
    }

    public static void Update()
    {
        // Runs even with no session, so other boards keep animating.
        Lights();
        if (_b == null) return;

        if (_b.Go == null || Fun.PlayerOut()) { Close(); return; }

        // The 0.3 s delay keeps the same ViewKey press that opened the game from closing it.
        if (Time.unscaledTime - _openedAt > 0.3f &&
            (ZenroLix.InputUtil.Down(KeyCode.Escape) || ZenroLix.InputUtil.Down(ZenroLix.Core.ViewKey)))
        {
            Close();
            return;
        }

        var m = default(Vector2);
        try { if (UnityEngine.InputSystem.Mouse.current is { } mo) m = mo.delta.ReadValue(); }
        catch { }

        // 0.05 degrees per unit of mouse delta, limited to 16 degrees either way from the base
        // view.
        _yaw = Mathf.Clamp(_yaw + m.x * 0.05f, -16f, 16f);
        _pitch = Mathf.Clamp(_pitch - m.y * 0.05f, -16f, 16f);
        Cam.Set(Eye(), Look());

        UpdateFlights();

        if (_over)
        {
            // Clicks are ignored for 1.2 s after game over, so a stray click right after the last
            // dart does not restart at once.
            if (Time.unscaledTime - _overAt > 1.2f && ZenroLix.InputUtil.MouseDown(0)) NewGame();
            return;
        }

        // Nothing happens until the pause ends; then the board is cleared and the next round
        // starts.
        if (_roundShownUntil > 0f)
        {
            if (Time.unscaledTime < _roundShownUntil) return;
            _roundShownUntil = 0f;
            ClearDarts();
            _round++;
            _thrown = 0;
            _roundScore = 0;
        }

        // Only one dart flies at a time, which keeps _thrown and the landing checks in step.
        if (Flying.Count == 0 && Time.unscaledTime - _openedAt > 0.4f && ZenroLix.InputUtil.MouseDown(0))
            Throw();
    }

    private static void Throw()
    {
        var origin = Eye();

        var jitter = Quaternion.Euler(UnityEngine.Random.Range(-0.35f, 0.35f),
                                      UnityEngine.Random.Range(-0.35f, 0.35f), 0f);
        var dir = Look() * jitter * Vector3.forward;

        // Intersects the aim ray with the board face, a plane at local z 0.076 facing along the
        // board's forward axis.
        var plane = B.forward;
        var point = B.TransformPoint(new(0f, 0f, 0.076f));
        var denom = Vector3.Dot(dir, -plane);
        // Rays nearly parallel to the face, or pointing away from it, are dropped without counting
        // a dart.
        if (denom < 0.05f) return;
        var t = Vector3.Dot(origin - point, plane) / denom;
        var hit = origin + dir * t;
        var local = B.InverseTransformPoint(hit);

        // Scored now in board-local coordinates with x negated; the points are only added when the
        // dart lands.
        var pts = Score(-local.x, local.y, out var shout);
        _thrown++;

        var go = MakeDart();
        // The dart appears a little right of, below and ahead of the eye.
        var start = origin + Look() * new Vector3(0.12f, -0.12f, 0.25f);
        Flying.Add(new()
        {
            Go = go, From = start, To = hit,
            Rot = Quaternion.LookRotation(dir, Vector3.up),
            Start = Time.unscaledTime, Shout = shout, Points = pts,
        });
        go.transform.position = start;
        go.transform.rotation = Quaternion.LookRotation(dir, Vector3.up);
    }

    private static void UpdateFlights()
    {
        // Iterates backward because landed flights are removed inside the loop.
        for (var i = Flying.Count - 1; i >= 0; i--)
        {
            var f = Flying[i];
            // The flight lasts 0.2 s, with k running from 0 to 1.
            var k = Mathf.Clamp01((Time.unscaledTime - f.Start) / 0.2f);
            if (f.Go != null)
            {
                // A straight line plus a sine arc that peaks 0.06 above it mid-flight, while the
                // dart spins 540 degrees about its axis.
                var pos = Vector3.Lerp(f.From, f.To, k) + Vector3.up * Mathf.Sin(k * Mathf.PI) * 0.06f;
                f.Go.transform.position = pos;
                f.Go.transform.rotation = f.Rot * Quaternion.Euler(0f, 0f, k * 540f);
            }
            if (k < 1f) continue;

            Flying.RemoveAt(i);
            if (f.Go != null)
            {
                // Backed off 0.01 along the flight direction so the dart sits against the face.
                f.Go.transform.position = f.To - f.Rot * Vector3.forward * 0.01f;
                Stuck.Add(f.Go);
            }

            _score += f.Points;
            _roundScore += f.Points;
            _last = f.Shout;

            if (f.Points > 0)
            {
                _flashUntil = Time.unscaledTime + (f.Points == 50 ? 1.2f : 0.45f);
                // Flash colour index: 0 for a bullseye, 3 for trebles, 4 for doubles, and 2 for
                // other scoring hits, including the outer bull.
                _flashColor = f.Points == 50 ? 0 : f.Shout.StartsWith("Treble") ? 3 : f.Shout.StartsWith("Double") ? 4 : 2;
                ArcadeSound.Play(f.Points == 50 ? "clear" : f.Points >= 40 ? "bonus" : "hit");
            }
            else ArcadeSound.Play("drop");

            // _thrown was counted at throw time, so the round ends when the third dart lands.
            if (_thrown < 3) continue;

            if (_round >= 3)
            {
                _over = true;
                _overAt = Time.unscaledTime;
                // Strictly greater, so tying Best does not count as a new best.
                _newBest = _score > Best;
                if (_newBest)
                {
                    Best = _score;
                    ArcadeSound.Play("start");
                }
            }
            else _roundShownUntil = Time.unscaledTime + 1.6f;
        }
    }

    /// <summary>
    /// Maps a board-local point to points, using diameters halved into radii that match the
    /// texture. The sector comes from the angle from +y toward +x. For example, x = 0 and y = 0.1
    /// give angle 0, sector 20, and fall in the treble band, scoring 60. Likewise x = 0.05 and y =
    /// 0 give angle 90, so 99 / 18 = 5 and Numbers[5] = 6, a single 6.
    /// </summary>
    public static int Score(float x, float y, out string shout)
    {
        var r = Mathf.Sqrt(x * x + y * y);
        if (r <= 0.0127f / 2f) { shout = "BULLSEYE! 50"; return 50; }
        if (r <= 0.0318f / 2f) { shout = "Bull 25"; return 25; }
        // Beyond 0.170 scores 0; up to 0.2255 the dart still struck the number band.
        if (r > 0.340f / 2f) { shout = r > 0.451f / 2f ? "Missed the board" : "Outside the doubles"; return 0; }

        var ang = Mathf.Atan2(x, y) * Mathf.Rad2Deg;
        if (ang < 0f) ang += 360f;
        var num = Numbers[((int)((ang + 9f) % 360f / 18f) % 20)];
        // The double is tested before the treble; since r is at most 0.170 here, it covers 0.162
        // to 0.170.
        if (r >= 0.162f) { shout = $"Double {num}  ({num * 2})"; return num * 2; }
        if (r is >= 0.099f and <= 0.107f) { shout = $"Treble {num}  ({num * 3})"; return num * 3; }
        shout = num.ToString();
        return num;
    }

    /// <summary>
    /// Builds a dart that points along local +z: steel tip in front, barrel and shaft behind, and
    /// two crossed flat cubes as flights at the back. Cylinders are passed a 90 degree x rotation
    /// because Unity's cylinder primitive runs along its y axis.
    /// </summary>
    private static GameObject MakeDart()
    {
        var g = new GameObject("GR_Dart");
        var steel = ZenroLix.Models.Mat("dart_steel", new(0.75f, 0.76f, 0.78f), 0.9f, 0.7f);
        var barrel = ZenroLix.Models.Mat("dart_barrel", new(0.12f, 0.12f, 0.13f), 0.7f, 0.5f);
        var flight = ZenroLix.Models.Mat("dart_flight", new(1f, 0.2f, 0.6f), 0f, 0.5f, new(0.6f, 0.1f, 0.35f));

        Fun.Part(g.transform, PrimitiveType.Cylinder, new(0f, 0f, 0.012f), new(0.003f, 0.012f, 0.003f), steel, new(90f, 0f, 0f));
        Fun.Part(g.transform, PrimitiveType.Cylinder, new(0f, 0f, -0.020f), new(0.008f, 0.022f, 0.008f), barrel, new(90f, 0f, 0f));
        Fun.Part(g.transform, PrimitiveType.Cylinder, new(0f, 0f, -0.060f), new(0.004f, 0.020f, 0.004f), barrel, new(90f, 0f, 0f));
        Fun.Part(g.transform, PrimitiveType.Cube, new(0f, 0f, -0.085f), new(0.030f, 0.001f, 0.030f), flight, Vector3.zero);
        Fun.Part(g.transform, PrimitiveType.Cube, new(0f, 0f, -0.085f), new(0.001f, 0.030f, 0.030f), flight, Vector3.zero);
        return g;
    }

    private static void Lights()
    {
        // Throttled to one pass every 0.08 s.
        if (Time.unscaledTime < _nextLights) return;
        _nextLights = Time.unscaledTime + 0.08f;

        if (ZenroLix.Placement.Count("gr_dartboard") == 0) return;
        var player = S1.PlayerScripts.Player.Local;
        if (player == null) return;

        var pos = player.transform.position;
        var t = Time.unscaledTime;

        foreach (var p in ZenroLix.Placement.All)
        {
            if (p.Spec.Id != "gr_dartboard" || p.Go == null) continue;
            // Only boards within 25 units of the player are animated; comparing squared distances
            // avoids a square root.
            if ((p.Go.transform.position - pos).sqrMagnitude > 25f * 25f) continue;

            var id = p.Go.GetInstanceID();
            // Rebuilds the cache when it is missing or its first renderer was destroyed; children
            // named Led0 to Led23 are looked up, and missing ones stay null.
            if (!Leds.TryGetValue(id, out var leds) || leds == null || leds.Length == 0 || leds[0] == null)
            {
                leds = new Renderer[24];
                for (var i = 0; i < 24; i++)
                {
                    var led = p.Go.transform.Find("Led" + i);
                    leds[i] = led != null ? led.GetComponent<Renderer>() : null;
                }
                Leds[id] = leds;
            }

            var flash = p == _b && t < _flashUntil;

            for (var i = 0; i < 24; i++)
            {
                if (leds[i] == null) continue;

                // While flashing, the played board alternates _flashColor with 7 every 1/14 s.
                // Otherwise it runs a chase in which 3 of every 8 LEDs take a colour that changes
                // every 2 s, and the rest take 7. Other boards cycle through 0..6 in groups of
                // three LEDs, stepping four times a second.
                var c =
                    flash ? (int)(t * 14f) % 2 == 0   ? _flashColor : 7 :
                    p == _b        ? (i + (int)(t * 10f)) % 8 < 3   ? (int)(t * 0.5f) % 7 : 7 :
                                     (i / 3 + (int)(t * 4f)) % 7;

                var m = ZenroLix.Models.DartLed(c);
                // Assigns the material only when it changes, avoiding needless renderer writes.
                if (leds[i].sharedMaterial != m) leds[i].sharedMaterial = m;
            }
        }
    }

    public static void DrawGui()
    {
        if (_b == null) return;
        var w = Screen.width;
        var h = Screen.height;

        var cx = w / 2f;
        var cy = h / 2f;
        var mag = new Color(1f, 0.35f, 0.85f, 0.95f);
        // A crosshair of four 7-pixel bars, leaving a 6-pixel gap around the screen centre.
        ZenroLix.Ui.Fill(new(cx - 10, cy - 1f, 7, 2), mag);
        ZenroLix.Ui.Fill(new(cx + 3, cy - 1f, 7, 2), mag);
        ZenroLix.Ui.Fill(new(cx - 1f, cy - 10f, 2, 7), mag);
        ZenroLix.Ui.Fill(new(cx - 1f, cy + 3f, 2, 7), mag);

        ZenroLix.Ui.Fill(new(20, 20, 330, 132), new(0.05f, 0f, 0.08f, 0.75f));
        ZenroLix.Ui.Fill(new(20, 20, 330, 3), new(0.75f, 0.20f, 1f, 0.9f));

        var tl = new Color(1f, 0.85f, 1f);
        var body = Color.white;

        // The dart number is clamped because _thrown is already 3 once the third dart has been
        // thrown.
        ZenroLix.Ui.Text(new(32, 28, 310, 28), $"DARTS    Round {Mathf.Min(_round, 3)}/3    Dart {Mathf.Min(_thrown + 1, 3)}/3", 18, tl, TextAnchor.MiddleLeft, true, false);
        ZenroLix.Ui.Text(new(32, 56, 310, 30), $"Score {_score}    This round {_roundScore}", 22, body, TextAnchor.MiddleLeft, true, false);
        ZenroLix.Ui.Text(new(32, 86, 310, 60), $"Best {Best}\nAim with the mouse, click to throw.    E or Esc: leave", 13, new(0.8f, 0.75f, 0.85f), TextAnchor.UpperLeft, false, true);

        if (!string.IsNullOrEmpty(_last))
            ZenroLix.Ui.Text(new(0f, h * 0.22f, w, 50f), _last, 34, new(1f, 0.9f, 0.35f), TextAnchor.MiddleCenter, true, true);

        // Shown during the pause, before _round advances, so it reports the round just finished.
        if (_roundShownUntil > 0f)
            ZenroLix.Ui.Text(new(0f, h * 0.62f, w, 50f), $"Round {_round}: {_roundScore} points", 30, new(0.6f, 1f, 0.7f), TextAnchor.MiddleCenter, true, true);

        if (_over)
            ZenroLix.Ui.Text(new(0f, h * 0.60f, w, 90f),
                $"Game over: {_score} points{(_newBest ? "   NEW BEST!" : "")}\nClick to play again, E or Esc to leave",
                30, new(1f, 0.85f, 0.4f), TextAnchor.MiddleCenter, true, true);
    }

    /// <summary>
    /// Ends the session only if the picked-up board is the one being played.
    /// </summary>
    public static void OnPickedUp(ZenroLix.Placement.Placed p) { if (ReferenceEquals(_b, p)) Close(); }

    public static void Reset()
    {
        if (_b != null) Close();
        // Also empties the LED cache, so it is rebuilt from whatever boards exist afterward.
        Leds.Clear();
    }
}
