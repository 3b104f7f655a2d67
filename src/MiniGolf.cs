using System.Collections.Generic;
using MelonLoader;
using UnityEngine;
using UnityEngine.InputSystem;
using ZenroLix;
using Core = ZenroLix.Core;
using Placement = ZenroLix.Placement;

namespace GameRoom;

// A mini golf course on a board. There are three holes with walls and
// posts. Each placed course remembers which hole it is on for the
// session, and the best score for each hole is kept.
internal static class MiniGolf
{
    public static GameObject Model()
    {
        GolfSound.Prewarm();
        var root = new GameObject("GR_MiniGolf");
        root.transform.SetParent(Models.Root, false);
        var t = root.transform;

        var green = Models.Mat("golf_turf", new Color(0.12f, 0.50f, 0.20f), 0f, 0.10f);
        var rail = Models.Mat("golf_rail", new Color(0.55f, 0.38f, 0.22f), 0f, 0.30f);
        var white = Models.Mat("golf_white", new Color(0.95f, 0.95f, 0.95f), 0f, 0.60f);
        var black = Models.Mat("golf_black", new Color(0.02f, 0.02f, 0.02f), 0f, 0.10f);
        var red = Models.Mat("golf_red", new Color(0.85f, 0.10f, 0.10f), 0f, 0.40f);
        var stone = Models.Mat("golf_stone", new Color(0.50f, 0.50f, 0.52f), 0f, 0.20f);

        Fun.Part(t, PrimitiveType.Cube, new Vector3(0, 0.05f, 3f), new Vector3(HalfW * 2 + 0.2f, 0.1f, Len + 0.2f), stone, null, true, "Base");
        Fun.Part(t, PrimitiveType.Cube, new Vector3(0, 0.105f, 3f), new Vector3(HalfW * 2, 0.01f, Len), green);
        // Raised rails.
        foreach (int s in new[] { -1, 1 })
            Fun.Part(t, PrimitiveType.Cube, new Vector3(s * (HalfW + 0.05f), 0.15f, 3f), new Vector3(0.1f, 0.1f, Len + 0.2f), rail);
        Fun.Part(t, PrimitiveType.Cube, new Vector3(0, 0.15f, -0.05f), new Vector3(HalfW * 2 + 0.2f, 0.1f, 0.1f), rail);
        Fun.Part(t, PrimitiveType.Cube, new Vector3(0, 0.15f, Len + 0.05f), new Vector3(HalfW * 2 + 0.2f, 0.1f, 0.1f), rail);

        // The tee patch, the cup, its flag pole and the flag.
        Fun.Part(t, PrimitiveType.Cube, new Vector3(Tee.x, 0.112f, Tee.y), new Vector3(0.3f, 0.005f, 0.3f),
            Models.Mat("golf_tee", new Color(0.05f, 0.30f, 0.10f), 0f, 0.10f));

        Fun.Part(t, PrimitiveType.Cylinder, new Vector3(Cup.x, 0.111f, Cup.y), new Vector3(0.13f, 0.003f, 0.13f), black);
        Fun.Part(t, PrimitiveType.Cylinder, new Vector3(Cup.x, 0.6f, Cup.y), new Vector3(0.015f, 0.5f, 0.015f), white);
        Fun.Part(t, PrimitiveType.Cube, new Vector3(Cup.x + 0.14f, 1.0f, Cup.y), new Vector3(0.26f, 0.17f, 0.005f), red);

        // The obstacles, one group per hole. Only the hole in play is shown.
        for (int i = 0; i < Layouts.Length; i++)
        {
            var group = new GameObject("Layout" + i).transform;
            group.SetParent(t, false);
            foreach (var b in Layouts[i].Boxes)
                Fun.Part(group, PrimitiveType.Cube, new Vector3((b.X0 + b.X1) / 2, 0.17f, (b.Z0 + b.Z1) / 2),
                    new Vector3(b.X1 - b.X0, 0.12f, b.Z1 - b.Z0), rail);
            foreach (var p in Layouts[i].Posts)
                Fun.Part(group, PrimitiveType.Cylinder, new Vector3(p.C.x, 0.18f, p.C.y), new Vector3(p.R * 2, 0.08f, p.R * 2), red);
            // Only the first group starts visible. ShowLayout switches to the right one when the
            // course is used.
            group.gameObject.SetActive(i == 0);
        }

        // The ball and its aim. Hidden until a game starts.
        var ball = Fun.Part(t, PrimitiveType.Sphere, new Vector3(Tee.x, 0.135f, Tee.y), Vector3.one * BallR * 2, white, name: "Ball");
        ball.SetActive(false);
        var aim = Fun.Part(t, PrimitiveType.Cube, new Vector3(0, 0.115f, Tee.y + 0.5f), new Vector3(0.012f, 0.004f, 1f),
            Fun.Glow("golf_aim", new Color(1f, 1f, 1f)), name: "Aim");
        aim.SetActive(false);
        return root;
    }

    public const float HalfW = 0.8f;
    public const float Len = 6f;
    public const float BallR = 0.025f;
    public const float CupR = 0.065f;
    private static readonly Vector2 Tee = new Vector2(0.0f, 0.5f);
    private static readonly Vector2 Cup = new Vector2(0.0f, 5.4f);

    // Walls, as boxes in course space, and posts which are round,
    // as x, z and radius.
    private struct Box { public float X0, X1, Z0, Z1; public Box(float x0, float x1, float z0, float z1) { X0 = x0; X1 = x1; Z0 = z0; Z1 = z1; } }
    private struct Post { public Vector2 C; public float R; public Post(float x, float z, float r) { C = new Vector2(x, z); R = r; } }
    // A hole: its name, par and obstacles.
    sealed class Layout { public string Name; public int Par; public Box[] Boxes; public Post[] Posts; }
    /// <summary>
    /// Keyed by hole name and shared by every placed course, so hole names must stay unique.
    /// </summary>
    public static readonly Dictionary<string, int> Best = new Dictionary<string, int>();
    /// <summary>
    /// The index into this array is what Chosen stores, and it must match the "Layout" + index
    /// children built in Model and listed in LayoutNames.
    /// </summary>
    static readonly Layout[] Layouts =
    {
        new Layout { Name = "The Straightaway", Par = 2, Boxes = new Box[0],
            Posts = new[] { new Post(0, 3.0f, 0.16f) } },

        new Layout { Name = "The Zigzag", Par = 3,
            Boxes = new[] { new Box(-HalfW, 0.2f, 1.9f, 2.15f), new Box(-0.2f, HalfW, 3.55f, 3.8f) },
            Posts = new Post[0] },

        // You hit it through a slot, not over a wall, so judging the
        // line is the whole shot.
        new Layout { Name = "The Gate", Par = 3,
            Boxes = new[] { new Box(-HalfW, -0.13f, 2.8f, 3.05f), new Box(0.13f, HalfW, 2.8f, 3.05f) },
            Posts = new[] { new Post(0.32f, 4.5f, 0.12f) } },
    };

    // Which hole each placed course has, remembered for the session.
    static readonly Dictionary<string, int> Chosen = new Dictionary<string, int>();
    // Child names of the obstacle groups, one per hole.
    private static readonly string[] LayoutNames = { "Layout0", "Layout1", "Layout2" };

    /// <summary>
    /// One game at a time: this state belongs to whichever course _p is.
    /// </summary>
    static Placement.Placed _p;
    static Layout _lay;
    static Vector2 _ball, _vel;
    static float _aim, _power, _charge, _doneAt, _openedAt;
    static bool _charging, _rolling, _holed, _needRelease;
    const string UiName = "GR_Golf";

    // Strokes on the board. Eight and you pick it up, see below.
    static int _strokes;
    static string _msg;

    public static bool Playing => _p != null;

    // One key per placed course, from where it stands.
    static string Key(Placement.Placed p)
    {
        // Rounded to whole units, so courses whose positions round to the same x and z share a
        // hole choice, and moving a course can give it a new one. At (3.4, -7.6) the key is
        // "3,-8".
        return $"{p.Go.transform.position.x:0},{p.Go.transform.position.z:0}";
    }

    static int LayoutOf(Placement.Placed p)
    {
        int i;
        // A chosen hole wins. Otherwise the rounded position is hashed, and & int.MaxValue clears
        // the sign bit so the modulo is never negative. At (1, 0) the hash is 73856093, which is 2
        // mod 3, so The Gate.
        if (Chosen.TryGetValue(Key(p), out i)) return i;
        // Until one is chosen, the hole follows from the spot, so it is
        // stable and not a run to run hash.
        return (unchecked((int)Mathf.Round(p.Go.transform.position.x) * 73856093 ^ (int)Mathf.Round(p.Go.transform.position.z) * 19349663) & int.MaxValue) % Layouts.Length;
    }

    // Show only the one in play.
    static void ShowLayout(Placement.Placed p)
    {
        int i = LayoutOf(p);
        for (int k = 0; k < Layouts.Length; k++)
        {
            var tr = p.Go.transform.Find(LayoutNames[k]);
            // Only touches objects whose state differs, since TryUse runs this each time it is
            // polled.
            if (tr != null && tr.gameObject.activeSelf != (k == i)) tr.gameObject.SetActive(k == i);
        }
    }

    public static bool TryUse(Placement.Placed p, out string hint)
    {
        ShowLayout(p);
        var lay = Layouts[LayoutOf(p)];
        int b; string best = null;
        if (Best.TryGetValue(lay.Name, out b)) best = $"{b}";
        hint = $"[{Core.ViewKey}] Play mini golf: {lay.Name} (par {lay.Par}{(best != null ? $", your best {best}" : "")})    [T] Change hole    [Hold Right Click] Pick up";
        if (InputUtil.Down(Core.ViewKey)) Start(p);
        else if (InputUtil.Down(KeyCode.T))
        {
            // The next hole at this course. It stays for the session.
            Chosen[Key(p)] = (LayoutOf(p) + 1) % Layouts.Length;
            ShowLayout(p);
        }
        return true;
    }
    /// <summary>
    /// Maps course x and z to world space. 0.135 is the turf top at 0.11 plus BallR, so the ball
    /// rests on the green.
    /// </summary>
    static Vector3 World(Vector2 v, float y = 0f) => _p.Go.transform.TransformPoint(new Vector3(v.x, 0.135f + y, v.y));

    static void Start(Placement.Placed p)
    {
        var pm = Il2CppScheduleOne.DevUtilities.PlayerSingleton<Il2CppScheduleOne.PlayerScripts.PlayerMovement>.Instance;
        // Without the player's movement component no game starts, and no state is changed.
        if (pm == null) return;
        _p = p;
        _lay = Layouts[LayoutOf(p)];
        _ball = Tee;
        _vel = Vector2.zero;
        _aim = 0f;
        _strokes = 0;
        _holed = false;
        _rolling = false;
        _charging = false;
        _msg = null;
        _openedAt = Time.unscaledTime;
        _needRelease = true;
        // Atan2(x, z) measures from +z toward +x, matching AimDir. From the tee to the cup this is
        // 0.
        _aim = Mathf.Atan2(Cup.x - Tee.x, Cup.y - Tee.y) * Mathf.Rad2Deg;

        pm.CanMove = false;
        Fun.LockUi(UiName);
        var b = p.Go.transform.Find("Ball");
        if (b != null) b.gameObject.SetActive(true);
        PlaceBall();
        // Set outright so the easing in Update starts at the target, not at a stale position.
        _camPos = CamWant();
        Cam.Begin(_camPos, Quaternion.LookRotation(CamFocus() - _camPos, Vector3.up), 0.5f);
    }

    public static void Stop()
    {
        if (_p == null) return;
        var p = _p;
        // Cleared first so Playing reads false and a second Stop returns at once.
        _p = null;
        Cam.End();
        Fun.UnlockUi(UiName);
        try { var pm = Il2CppScheduleOne.DevUtilities.PlayerSingleton<Il2CppScheduleOne.PlayerScripts.PlayerMovement>.Instance; if (pm != null) pm.CanMove = true; }
        catch { }
        if (p.Go != null)
        {
            var b = p.Go.transform.Find("Ball"); if (b != null) b.gameObject.SetActive(false);
            var a = p.Go.transform.Find("Aim"); if (a != null) a.gameObject.SetActive(false);
        }
    }

    static void PlaceBall()
    {
        var b = _p?.Go != null ? _p.Go.transform.Find("Ball") : null;
        if (b != null) b.position = World(_ball);
    }

    /// <summary>
    /// 0 degrees points along +z toward the cup, and 90 along +x. Quaternion.Euler(0, _aim, 0)
    /// turns the aim line the same way.
    /// </summary>
    static Vector2 AimDir => new Vector2(Mathf.Sin(_aim * Mathf.Deg2Rad), Mathf.Cos(_aim * Mathf.Deg2Rad));

    // The camera sits behind the ball on the aim line, and while it
    // rolls, behind it along the way it is going.
    static readonly CamRig Cam = new CamRig();
    static Vector3 _camPos;
    static float _lastClack;

    static Vector3 CamWant()
    {
        // Below a speed of 0.1 the heading wobbles, so the camera follows the aim instead.
        Vector2 dir = _rolling ? (_vel.sqrMagnitude > 0.01f ? _vel.normalized : AimDir) : AimDir;
        Vector2 src = _ball - dir * 1.5f;
        return _p.Go.transform.TransformPoint(new Vector3(src.x, 1.35f, src.y));
    }

    static Vector3 CamFocus()
    {
        Vector2 dir = AimDir;
        Vector2 at = _ball + dir * 1.0f;
        return World(at);
    }

    public static void Update()
    {
        if (_p == null) return;
        if (_p.Go == null || Fun.PlayerOut()) { Stop(); return; }
        // The cap keeps a frame hitch from flinging the ball through walls.
        float dt = Mathf.Min(Time.deltaTime, 0.05f);
        // Escape only counts after 0.3 s, so a press landing as the game opens does not close it.
        if (Time.unscaledTime - _openedAt > 0.3f && InputUtil.Down(KeyCode.Escape)) { Stop(); return; }

        if (_holed)
        {
            // For one second after the finish, no key replays or quits, so the result can be read.
            // Replaying keeps the same hole.
            if (Time.unscaledTime - _doneAt > 1f && (InputUtil.Down(KeyCode.Space) || InputUtil.MouseDown(0))) Start(_p);
            else if (Time.unscaledTime - _doneAt > 1f && InputUtil.Down(Core.ViewKey)) { Stop(); return; }
        }
        else if (_rolling)
        {
            Roll(dt);
        }
        else
        {
            float dx = 0f;
            try { var m = Mouse.current; if (m != null) dx = m.delta.ReadValue().x; } catch { }
            // About 0.12 degrees per mouse count. The keys turn 50 degrees a second.
            _aim += dx * 0.12f;
            if (InputUtil.Held(KeyCode.A) || InputUtil.Held(KeyCode.LeftArrow)) _aim -= 50f * dt;
            if (InputUtil.Held(KeyCode.D) || InputUtil.Held(KeyCode.RightArrow)) _aim += 50f * dt;

            // Space and the left button both, so it is the same either way you
            // reach for it.
            bool holding = InputUtil.Held(KeyCode.Space) || MouseHeld();
            if (_needRelease) { if (!holding) _needRelease = false; }
            else if (holding)
            {
                if (!_charging) { _charging = true; _charge = 0f; }
                // _charge has no limit. With MaxCharge 0.9, power is full at 0.9 s and back to
                // zero at 1.8 s.
                _charge += dt;
                // Out and back, so holding too long brings the power down again.
                _power = Mathf.PingPong(_charge / MaxCharge, 1f);
            }
            else if (_charging)
            {
                _charging = false;
                // Speed runs from 0.4 to 4.2, so power 0.5 gives 2.3. Even zero power is above the
                // 0.04 stop speed, so every release moves the ball and counts.
                _vel = AimDir * Mathf.Lerp(0.4f, MaxPower, _power);
                _rolling = true;
                _strokes++;
                GolfSound.Putt(World(_ball), _power);
            }
        }

        var b = _p.Go.transform.Find("Ball"); if (b != null) b.position = World(_ball);
        var a = _p.Go.transform.Find("Aim");
        if (a != null)
        {
            bool was = a.gameObject.activeSelf, now = !_rolling && !_holed;
            if (was != now) a.gameObject.SetActive(now);
            if (now)
            {
                // The aim line grows as the power goes in.
                float reach = 0.35f + (_charging ? _power : 0.15f) * 1.2f;
                // reach is 0.53 idle and 0.35 to 1.55 while charging. The centre sits half of
                // reach plus 0.05 ahead, so the line starts just past the ball.
                var c = _ball + AimDir * (reach * 0.5f + 0.05f);
                a.localPosition = new Vector3(c.x, 0.113f, c.y);
                a.localRotation = Quaternion.Euler(0f, _aim, 0f);
                // A unit cube, so the z scale is the line's length.
                a.localScale = new Vector3(0.012f, 0.004f, reach);
            }
        }

        // The camera eases towards where it wants to be.
        Vector3 want = CamWant();
        // Framerate-independent easing: at 60 fps about 6.4% of the gap closes each frame.
        _camPos = Vector3.Lerp(_camPos, want, 1f - Mathf.Exp(-4f * dt));
        Vector3 at = _rolling ? World(_ball) : CamFocus();
        Cam.Set(_camPos, Quaternion.LookRotation(at - _camPos, Vector3.up));
    }

    /// <summary>
    /// Raising MaxPower raises the distance a ball travels per substep, which must stay well under
    /// a wall's thickness.
    /// </summary>
    const float MaxCharge = 0.9f, MaxPower = 4.2f;

    static bool MouseHeld()
    {
        try { var m = Mouse.current; return m != null && m.leftButton.isPressed; } catch { return false; }
    }

    static void Roll(float dt)
    {
        // Several small steps, because a fast ball crossing a wall's
        // thickness in one frame tunnels straight through it.
        const int steps = 6;
        // At the capped dt and MaxPower, a substep moves at most 4.2 * 0.05 / 6 = 0.035, far less
        // than the 0.25-deep walls.
        float h = dt / steps;
        for (int i = 0; i < steps; i++)
        {
        float v = _vel.magnitude;
        if (v < 0.04f) { _vel = Vector2.zero; break; }
        // A slow ball gets extra friction so it settles instead of creeping.
        float friction = 0.85f + (v < 0.4f ? 0.6f : 0f);
        // Speed drops by friction * h and the direction is kept. v is at least 0.04 here, so the
        // division is safe.
        _vel *= Mathf.Max(0f, v - friction * h) / v;
        _ball += _vel * h;

        // The edges have rails, so a ball reaching one bounces.
        const float lim = HalfW - BallR;
        if (_ball.x < -lim) { _ball.x = -lim; _vel.x = -_vel.x * 0.75f; Clack(); }
        if (_ball.x > lim) { _ball.x = lim; _vel.x = -_vel.x * 0.75f; Clack(); }
        if (_ball.y < BallR) { _ball.y = BallR; _vel.y = -_vel.y * 0.75f; Clack(); }
        if (_ball.y > Len - BallR) { _ball.y = Len - BallR; _vel.y = -_vel.y * 0.75f; Clack(); }

        // Walls push it out along the shortest way and bounce it.
        foreach (var b in _lay.Boxes)
        {
            // The box is grown by the ball radius so the ball can be tested as a point.
            float lx = b.X0 - BallR, hx = b.X1 + BallR, lz = b.Z0 - BallR, hz = b.Z1 + BallR;
            if (_ball.x <= lx || _ball.x >= hx || _ball.y <= lz || _ball.y >= hz) continue;
            float dl = _ball.x - lx, dr = hx - _ball.x, dn = _ball.y - lz, df = hz - _ball.y;
            // The side with the least overlap wins. Ties go left, right, near, then far.
            float m = Mathf.Min(Mathf.Min(dl, dr), Mathf.Min(dn, df));
            // Abs makes the velocity point outward whatever its sign, keeping 70%.
            if (m == dl) { _ball.x = lx; _vel.x = -Mathf.Abs(_vel.x) * 0.7f; }
            else if (m == dr) { _ball.x = hx; _vel.x = Mathf.Abs(_vel.x) * 0.7f; }
            else if (m == dn) { _ball.y = lz; _vel.y = -Mathf.Abs(_vel.y) * 0.7f; }
            else { _ball.y = hz; _vel.y = Mathf.Abs(_vel.y) * 0.7f; }
            Clack();
        }

        foreach (var p in _lay.Posts)
        {
            Vector2 d = _ball - p.C;
            float r = p.R + BallR;
            // At the exact centre the push-out direction is undefined, so that case is skipped.
            if (d.sqrMagnitude >= r * r || d.sqrMagnitude < 1e-6f) continue;
            Vector2 n = d.normalized;
            _ball = p.C + n * r;
            float into = Vector2.Dot(_vel, n);
            // Only when moving into the post. 1.75 reflects the normal part at 75%, so an inward
            // -2 becomes +1.5.
            if (into < 0f) _vel -= 1.75f * into * n;
            Clack();
        }

        Vector2 to = Cup - _ball;
        // The ball drops only below a speed of 1.5. A faster one is bent 15% per substep toward
        // the cup centre and keeps its speed.
        if (to.magnitude < CupR)
        {
            // It has to be slow enough to drop, not just roll across it.
            if (_vel.magnitude < 1.5f) { Holed(); return; }
            _vel = Vector2.Lerp(_vel, to.normalized * _vel.magnitude, 0.15f);
        }
        } // steps

        if (_vel == Vector2.zero)
        {
            _rolling = false;
            // Checked only once the ball stops, so holing on the eighth stroke still scores.
            if (_strokes >= 8)
            {
                // After eight strokes the ball is picked up and the hole ends.
                _msg = "Picked up after 8";
                Finish();
            }
            else _aim = Mathf.Atan2(Cup.x - _ball.x, Cup.y - _ball.y) * Mathf.Rad2Deg;
        }
    }

    static void Clack()
    {
        // Contact can repeat every substep. This limit allows one clack per 0.08 s.
        if (Time.unscaledTime - _lastClack > 0.08f) { _lastClack = Time.unscaledTime; GolfSound.Clack(World(_ball)); }
    }

    static void Holed()
    {
        _ball = Cup;
        _vel = Vector2.zero;
        _rolling = false;
        GolfSound.Cup(World(_ball));
        int over = _strokes - _lay.Par;
        // Hole in one is checked first, so it wins even where it is also an eagle. Two or more
        // over shows the count.
        _msg = _strokes == 1 ? "HOLE IN ONE!" : over <= -2 ? "Eagle!" : over == -1 ? "Birdie!" : over == 0 ? "Par" : over == 1 ? "Bogey" : $"{_strokes} strokes";
        Finish();
    }

    static void Finish()
    {
        _holed = true;
        _doneAt = Time.unscaledTime;
        if (_msg == "Picked up after 8") return;
        int old;
        // Only a strictly lower score replaces the best.
        if (!Best.TryGetValue(_lay.Name, out old) || _strokes < old) { Best[_lay.Name] = _strokes; _msg += "  New best!"; }
    }

    public static void DrawGui()
    {
        if (_p == null) return;
        float w = Screen.width;

        // Always there, so you can see how you are doing.
        Ui.Fill(new Rect(20, 20, 330, 132), new Color(0.03f, 0.12f, 0.05f, 0.85f));
        Ui.Text(new Rect(34, 26, 300, 28), _lay.Name, 20, new Color(1f, 0.85f, 0.45f), TextAnchor.MiddleLeft, true, false);
        int best; string bs = Best.TryGetValue(_lay.Name, out best) ? $"    Best {best}" : "";
        Ui.Text(new Rect(34, 56, 300, 24), $"Par {_lay.Par}    Strokes {_strokes}{bs}", 16, Color.white, TextAnchor.MiddleLeft, false, false);
        Ui.Text(new Rect(34, 82, 300, 60), _holed ? "Space: play again    E: done" : "Aim: mouse or A/D\nHold left click or Space, let go to putt    Esc: quit", 13, new Color(0.8f, 0.9f, 0.8f), TextAnchor.UpperLeft, false, true);

        if (_charging)
        {
            var box = new Rect(w * 0.5f - 160, Screen.height - 110, 320, 22);
            Ui.Fill(box, new Color(0, 0, 0, 0.6f));
            Ui.Fill(new Rect(box.x + 3, box.y + 3, (box.width - 6) * _power, box.height - 6), Color.Lerp(new Color(0.3f, 0.9f, 0.3f), new Color(1f, 0.3f, 0.2f), _power));
            Ui.Text(new Rect(box.x, box.y - 26, box.width, 24), "POWER", 15, Color.white, TextAnchor.MiddleCenter, true, true);
        }
        if (_holed && _msg != null)
            Ui.Text(new Rect(0, Screen.height * 0.3f, w, 60), _msg, 40, new Color(1f, 0.9f, 0.4f), TextAnchor.MiddleCenter, true, true);
    }

    // Picking up the course ends a game being played on it.
    public static void OnPickedUp(Placement.Placed p) { if (_p == p) Stop(); }
    /// <summary>
    /// Best scores survive a reset. Only the chosen holes are cleared.
    /// </summary>
    public static void Reset() { Stop(); Chosen.Clear(); }
}
