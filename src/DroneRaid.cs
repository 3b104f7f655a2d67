/*
 * A fixed-screen shooter: a 5-by-9 grid of drones marches sideways and steps down toward a van at
 * the bottom, which fires one shot at a time from behind four shields that erode pixel by pixel.
 * Start resets lives and score state and calls NextWave, which refills the grid and rebuilds the
 * shields. Each Tick then runs, in order: effects, player input, the shot's collisions, the
 * formation's march, enemy bombs and a bonus blimp. Draw renders that same shared state. The _dead
 * timer links player death, respawn blinking and game over.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameRoom;

internal sealed class DroneRaid : ArcadeGame
{
    /// <summary>
    /// Each formation cell is 14x12 pixels but a drone sprite is only 10x7, so EX/EY give the
    /// sprite's top-left corner and the rest of the cell is gap.
    /// </summary>
    private const int Cols = 9, RowsN = 5, CellW = 14, CellH = 12;
    private const int SprW = 10, SprH = 7;
    /// <summary>
    /// PlayerY is the van's centre row; ShieldY is the top row of every 18x10 shield bitmap.
    /// </summary>
    private const int PlayerY = 180, ShieldY = 154, ShW = 18, ShH = 10;
    private readonly bool[,] _alive = new bool[RowsN, Cols];
    /// <summary>
    /// Indexed [shield, y, x]; each true cell is drawn and stops shots and bombs until erased.
    /// </summary>
    private readonly bool[,,] _shield = new bool[4, ShH, ShW];
    private readonly List<Bomb> _bombs = new();
    private readonly List<Boom> _booms = new();
    private readonly List<Popup> _pops = new();
    private Shot _shot;
    /// <summary>
    /// _fx/_fy is the top-left of the drone at row 0, column 0; _stepT builds up toward the next
    /// march step; _bombT and _fireCd count down.
    /// </summary>
    private float _fx, _fy, _stepT, _bombT, _fireCd;
    /// <summary>
    /// _dead above zero is the remaining death time; _ufoX is the blimp's left edge and _ufoV its
    /// speed in pixels per second.
    /// </summary>
    private float _px, _dead, _ufoT, _ufoX, _ufoV;
    private float _twinkle;
    /// <summary>
    /// _dir is +1 for rightward and -1 for leftward march; _frame flips between 0 and 1 on every
    /// march step to pick the animation frame.
    /// </summary>
    private int _dir, _frame, _lives, _wave;
    private bool _ufo, _extra;

    /// <summary>
    /// Two frames per drone type, chosen as type*2+_frame: type 0 is row 0, type 1 is rows 1-2,
    /// type 2 is rows 3-4.
    /// </summary>
    private static readonly string[][] Sprites =
    {
        new[] { "...#..#...", "..######..", ".##.##.##.", ".########.", "..#.##.#..", ".#..##..#.", "#........#" },
        new[] { "...#..#...", "..######..", ".##.##.##.", ".########.", "..#.##.#..", "..#....#..", ".#......#." },
        new[] { "..######..", ".#.####.#.", "##########", "#.#.##.#.#", "..##..##..", ".#......#.", "#........#" },
        new[] { "..######..", ".#.####.#.", "##########", "#.#.##.#.#", "..##..##..", "..#....#..", "..#....#.." },
        new[] { "##......##", ".#......#.", "..######..", ".##.##.##.", "..######..", ".#......#.", "##......##" },
        new[] { "..........", "##......##", "..######..", ".##.##.##.", "..######..", "##......##", ".........." },
    };

    /// <summary>
    /// The van is 11 wide and drawn at _px-5, so _px is its centre.
    /// </summary>
    private static readonly string[] Van =
    {
        ".....#.....",
        "....###....",
        ".#########.",
        "###########",
        "##.#####.##",
        ".#.......#.",
    };
    /// <summary>
    /// The 16-pixel width matches the blimp hit span tested in Tick.
    /// </summary>
    private static readonly string[] Blimp =
    {
        "....########....",
        "..############..",
        ".##.##.##.##.##.",
        "################",
        "..###......###..",
        "...#........#...",
    };

    private sealed class Shot { public float X, Y; }
    private sealed class Bomb { public float X, Y, T; }
    private sealed class Boom { public float X, Y, T; public Color32 C; }
    private sealed class Popup { public float X, Y, T; public string Text; }

    public override string Title => "DRONE RAID";
    public override string Controls =>
        "Left/Right move    Space fire (hold for auto fire)    Shoot every drone before they land";

    public override void Start()
    {
        // Clearing _extra lets the 1500-point extra life be earned once per game.
        _lives = 3; _wave = 0; _extra = false;
        _dead = 0; _fireCd = 0;
        _booms.Clear(); _pops.Clear();
        _px = 80f;
        NextWave();
    }

    /// <summary>
    /// Advances the wave counter, revives all 45 drones, rebuilds the shields, and resets the
    /// formation, bombs, shot and blimp timer, but not score or lives.
    /// </summary>
    private void NextWave()
    {
        _wave++;
        for (var r = 0; r < RowsN; r++)
            for (var c = 0; c < Cols; c++) _alive[r, c] = true;
        for (var s = 0; s < 4; s++)
            for (var y = 0; y < ShH; y++)
                for (var x = 0; x < ShW; x++)
                {
                    // Notch trims the top corners: two pixels on each side of row 0 and one on row
                    // 1. Cut carves a 6-wide arch through rows 6-9, columns 6-11.
                    var notch = (y == 0 && (x < 2 || x >= 16)) || (y == 1 && (x == 0 || x == 17));
                    var cut = y >= 6 && x >= 6 && x < 12;
                    _shield[s, y, x] = !notch && !cut;
                }
        // The start height drops 5 pixels per wave and stops after six steps: wave 1 starts at 34,
        // wave 7 and later at 64.
        _fx = 19f; _fy = 34 + Math.Min(_wave - 1, 6) * 5;
        _dir = 1; _stepT = 0f; _bombT = 1.2f;
        _shot = null; _bombs.Clear();
        _ufo = false; _ufoT = 14f + (float)Rng.NextDouble() * 10f;
    }

    private int AliveCount()
    {
        var n = 0;
        for (var r = 0; r < RowsN; r++)
            for (var c = 0; c < Cols; c++) if (_alive[r, c]) n++;
        return n;
    }

    /// <summary>
    /// For example, with _fx at 19, column 8 starts at 19+112=131, so its sprite spans up to 141.
    /// </summary>
    private float EX(int c) => _fx + c * CellW;
    private float EY(int r) => _fy + r * CellH;

    public override void Tick(float dt, Pad pad)
    {
        if (Over) return;
        _twinkle += dt;
        // Iterating backward keeps RemoveAt from skipping the next entry.
        for (var i = _booms.Count - 1; i >= 0; i--)
        {
            _booms[i].T += dt;
            if (_booms[i].T > 0.35f) _booms.RemoveAt(i);
        }
        for (var i = _pops.Count - 1; i >= 0; i--)
        {
            _pops[i].T += dt; _pops[i].Y -= 12f * dt;
            if (_pops[i].T > 0.9f) _pops.RemoveAt(i);
        }
        // While the death timer runs, input is ignored but everything else keeps moving. With no
        // lives left, Tick freezes here and sets Over when the timer expires.
        if (_dead > 0f)
        {
            _dead -= dt;
            if (_lives <= 0)
            {
                if (_dead <= 0f) Over = true;
                return;
            }
        }
        else
        {
            var dir = (pad.R ? 1 : 0) - (pad.L ? 1 : 0);
            // The van moves 78 px/s, and its centre is kept between 8 and 152.
            _px = Mathf.Clamp(_px + dir * 78f * dt, 8f, 152f);
            _fireCd -= dt;
            // Only one shot may be in flight. pad.A fires whenever the slot is free; pad.Ah also
            // waits for the 0.32 s cooldown.
            if (_shot == null && (pad.A || (pad.Ah && _fireCd <= 0f)))
            {
                _shot = new Shot { X = _px, Y = PlayerY - 7f };
                _fireCd = 0.32f;
                ArcadeSound.Play("shoot");
            }
        }
        if (_shot != null)
        {
            // The shot rises 175 px/s and is dropped above y 18.
            _shot.Y -= 175f * dt;
            if (_shot.Y < 18f) _shot = null;
            else if (HitShield(_shot.X, _shot.Y)) _shot = null;
            else if (_ufo && _shot.Y < 30f && _shot.Y > 18f && _shot.X >= _ufoX && _shot.X < _ufoX + 16f)
            {
                // The blimp band is y 18 to 30 across its 16-pixel width; it pays 50 to 300 points
                // in steps of 50.
                var pts = 50 * (1 + Rng.Next(6));
                Score += pts;
                _pops.Add(new Popup { X = _ufoX, Y = 20f, T = 0, Text = pts.ToString() });
                _booms.Add(new Boom { X = _ufoX + 8f, Y = 24f, C = Pix.C(255, 90, 80) });
                _ufo = false; _ufoT = 18f + (float)Rng.NextDouble() * 12f; _shot = null;
                ArcadeSound.Play("bonus");
            }
            else
            {
                // The row loop stops once _shot is cleared, because break only leaves the column
                // loop; a drone's hit box is 10x9, two rows taller than its sprite.
                for (var r = 0; r < RowsN && _shot != null; r++)
                    for (var c = 0; c < Cols; c++)
                    {
                        if (!_alive[r, c]) continue;
                        var x = EX(c);
                        var y = EY(r);
                        if (_shot.X >= x && _shot.X < x + SprW && _shot.Y >= y && _shot.Y < y + SprH + 2)
                        {
                            _alive[r, c] = false;
                            // Row 0 scores 30, rows 1-2 score 20, rows 3-4 score 10, the same
                            // bands used by RowColor and Draw.
                            Score += r == 0 ? 30 : r < 3 ? 20 : 10;
                            _booms.Add(new Boom { X = x + 5f, Y = y + 3f, C = RowColor(r) });
                            _shot = null;
                            ArcadeSound.Play("boom");
                            break;
                        }
                    }
                // A surviving shot can cancel at most one bomb within 2.5 px horizontally and 4 px
                // vertically.
                if (_shot != null)
                    for (var i = _bombs.Count - 1; i >= 0; i--)
                        if (Mathf.Abs(_bombs[i].X - _shot.X) < 2.5f && Mathf.Abs(_bombs[i].Y - _shot.Y) < 4f)
                        {
                            _booms.Add(new Boom { X = _shot.X, Y = _shot.Y, C = Pix.C(255, 220, 120) });
                            _bombs.RemoveAt(i);
                            _shot = null;
                            break;
                        }
            }
        }
        if (!_extra && Score >= 1500) { _extra = true; _lives++; ArcadeSound.Play("bonus"); }
        var alive = AliveCount();
        // The clear bonus is 100 per wave, e.g. 300 on wave 3; NextWave resets the board and the
        // return skips the rest of this tick.
        if (alive == 0)
        {
            Score += 100 * _wave;
            ArcadeSound.Play("clear");
            NextWave();
            return;
        }
        _stepT += dt;
        // The step interval scales with the fraction of drones alive, then shrinks each wave: 45
        // alive on wave 1 gives 0.55 s, 1 alive gives about 0.037 s, and 45 alive on wave 3 gives
        // 0.55/1.3, about 0.42 s.
        var interval = Mathf.Lerp(0.025f, 0.55f, alive / (float)(Cols * RowsN)) / (1f + (_wave - 1) * 0.15f);
        if (_stepT >= interval)
        {
            _stepT = 0f;
            _frame ^= 1;
            // At least one drone is alive here, so left, right and bottom always end up as valid
            // indices.
            var left = Cols;
            var right = -1;
            var bottom = -1;
            for (var r = 0; r < RowsN; r++)
                for (var c = 0; c < Cols; c++)
                    if (_alive[r, c])
                    {
                        left = Math.Min(left, c);
                        right = Math.Max(right, c);
                        bottom = Math.Max(bottom, r);
                    }
            var leftX = EX(left);
            var rightX = EX(right) + SprW;
            // The formation's outer edges are kept within 3..157; a step that would cross one
            // instead drops the formation 6 px and reverses it.
            if ((_dir > 0 && rightX + 2f > 157f) || (_dir < 0 && leftX - 2f < 3f))
            {
                _fy += 6f; _dir = -_dir;
            }
            else _fx += 2f * _dir;
            ArcadeSound.Play("march");
            // low is the bottom of the lowest living row. Once it reaches the shields, every
            // living drone erases exactly the shield pixels under its sprite rectangle.
            var low = EY(bottom) + SprH;
            if (low >= ShieldY)
                for (var sr = 0; sr < RowsN; sr++)
                    for (var sc = 0; sc < Cols; sc++)
                        if (_alive[sr, sc])
                            for (var y = 0; y < SprH; y++)
                                for (var x = 0; x < SprW; x++)
                                    EraseShield((int)EX(sc) + x, (int)EY(sr) + y, 0);
            // Reaching PlayerY-4 (176) ends the game: lives go to zero, and the death branch at
            // the top of Tick sets Over when Kill's timer expires.
            if (low >= PlayerY - 4 && _lives > 0)
            {
                _lives = 0;
                Kill();
                return;
            }
        }
        _bombT -= dt;
        // At most 2+wave bombs fall at once; the next delay is 0.35-1.25 s divided by 1+0.12 per
        // wave.
        if (_bombT <= 0f && _bombs.Count < 2 + _wave)
        {
            _bombT = (0.35f + (float)Rng.NextDouble() * 0.9f) / (1f + _wave * 0.12f);
            for (var tries = 0; tries < 12; tries++)
            {
                var c = Rng.Next(Cols);
                // The first three tries aim at the column nearest the van, plus or minus one;
                // later tries pick any column. The lowest living drone in the column drops the
                // bomb, and tries=99 ends the search. If all 12 tries miss, no bomb falls but the
                // timer still resets.
                if (tries < 3) c = Mathf.Clamp(Mathf.RoundToInt((_px - _fx - SprW / 2f) / CellW) + Rng.Next(-1, 2), 0, Cols - 1);
                for (var r = RowsN - 1; r >= 0; r--)
                    if (_alive[r, c])
                    {
                        _bombs.Add(new Bomb { X = EX(c) + SprW / 2f, Y = EY(r) + SprH + 1 });
                        tries = 99;
                        break;
                    }
            }
        }
        // Bombs fall 52 px/s plus 4 per wave, e.g. 60 on wave 2.
        var fall = 52f + _wave * 4f;
        for (var i = _bombs.Count - 1; i >= 0; i--)
        {
            var b = _bombs[i];
            b.Y += fall * dt; b.T += dt;
            // Bombs are dropped below y 188; the shield is tested at the bomb's tip, Y+3, which is
            // its lowest drawn dot.
            if (b.Y > PlayerY + 8) _bombs.RemoveAt(i);
            else if (HitShield(b.X, b.Y + 3f)) _bombs.RemoveAt(i);
            else if (_dead <= 0f && b.Y + 3f >= PlayerY - 5f && b.Y <= PlayerY + 1f && Mathf.Abs(b.X - _px) <= 5.5f)
            {
                // Kill clears _bombs, so the loop must break rather than index the emptied list.
                _lives--; Kill(); break;
            }
        }
        if (_ufo)
        {
            _ufoX += _ufoV * dt;
            // Leaving past -20 or 164 hides the blimp and restarts its 18-30 s timer.
            if (_ufoX < -20f || _ufoX > 164f) { _ufo = false; _ufoT = 18f + (float)Rng.NextDouble() * 12f; }
        }
        else if ((_ufoT -= dt) <= 0f && alive > 6)
        {
            // Once six or fewer drones remain, no blimp appears for the rest of the wave, since
            // the count only goes back up in NextWave.
            _ufo = true;
            // "right" means the blimp enters at the left edge and moves right.
            var right = Rng.Next(2) == 0;
            _ufoX = right ? -16f : 160f;
            _ufoV = right ? 38f : -38f;
            ArcadeSound.Play("hop");
        }
    }

    /// <summary>
    /// Plays the death effect, starts a 1.4 s death timer and clears bombs and the shot; callers
    /// adjust _lives themselves.
    /// </summary>
    private void Kill()
    {
        _booms.Add(new Boom { X = _px, Y = PlayerY - 3f, C = Pix.C(255, 200, 90) });
        _booms.Add(new Boom { X = _px - 3, Y = PlayerY - 1f, C = Pix.C(255, 120, 60) });
        _dead = 1.4f;
        _bombs.Clear();
        _shot = null;
        ArcadeSound.Play("die");
    }

    /// <summary>
    /// Shields sit at x 14, 50, 86 and 122.
    /// </summary>
    private int ShieldX(int s) => 14 + s * 36;

    /// <summary>
    /// Floors the point to a pixel and tests it against every shield. On a solid pixel it blasts a
    /// ragged hole of radius 2 and returns true so the caller discards the projectile.
    /// </summary>
    private bool HitShield(float fx, float fy)
    {
        var x = Mathf.FloorToInt(fx);
        var y = Mathf.FloorToInt(fy);
        for (var s = 0; s < 4; s++)
        {
            var lx = x - ShieldX(s);
            var ly = y - ShieldY;
            if (lx >= 0 && lx < ShW && ly >= 0 && ly < ShH && _shield[s, ly, lx])
            {
                EraseShield(x, y, 2);
                return true;
            }
        }
        return false;
    }

    private void EraseShield(int x, int y, int r)
    {
        for (var s = 0; s < 4; s++)
            for (var dy = -r; dy <= r; dy++)
                for (var dx = -r; dx <= r; dx++)
                {
                    // Cells within Manhattan distance r are always erased and cells at r+1 about
                    // half the time, giving a ragged edge. With r 0 only the exact pixel goes,
                    // with no randomness.
                    if (r > 0 && Math.Abs(dx) + Math.Abs(dy) > r + Rng.Next(2)) continue;
                    var lx = x + dx - ShieldX(s);
                    var ly = y + dy - ShieldY;
                    if (lx >= 0 && lx < ShW && ly >= 0 && ly < ShH) _shield[s, ly, lx] = false;
                }
    }

    private static Color32 RowColor(int r) => r == 0 ? Pix.C(240, 120, 230) : r < 3 ? Pix.C(110, 220, 255) : Pix.C(130, 240, 120);

    private static void Sprite(string[] rows, int x, int y, Color32 c)
    {
        for (var sy = 0; sy < rows.Length; sy++)
            for (var sx = 0; sx < rows[sy].Length; sx++)
                if (rows[sy][sx] == '#') Pix.Dot(x + sx, y + sy, c);
    }

    public override void Draw()
    {
        Pix.Clear(Pix.C(8, 8, 20));
        // The 46 stars sit at fixed positions from the modular formulas; each is dimmed on one
        // step in five as _twinkle advances.
        for (var s = 0; s < 46; s++)
        {
            var x = (s * 67 + 13) % 160;
            var y = 16 + (s * 41) % 150;
            var lit = ((int)(_twinkle * 2f + s)) % 5 != 0;
            Pix.Dot(x, y, lit ? Pix.C(70, 70, 110) : Pix.C(30, 30, 50));
        }
        Pix.Text(4, 4, "SCORE " + Score, Pix.C(255, 220, 120), 1);
        var w = "WAVE " + _wave;
        // Right-aligns the wave label so it ends at x 156.
        Pix.Text(156 - Pix.TextWidth(w, 1), 4, w, Pix.C(160, 200, 255), 1);
        Pix.Rect(0, 13, 160, 1, Pix.C(40, 40, 70));
        for (var r = 0; r < RowsN; r++)
        {
            var type = r == 0 ? 0 : r < 3 ? 1 : 2;
            var rows = Sprites[type * 2 + _frame];
            var color = RowColor(r);
            for (var c = 0; c < Cols; c++)
                if (_alive[r, c])
                {
                    var x = (int)EX(c);
                    var y = (int)EY(r);
                    Sprite(rows, x, y, color);
                    if (type == 0)
                    {
                        // Blinking eyes on the boss.
                        var bl = ((int)(_twinkle * 6f) + c) % 2 == 0;
                        Pix.Dot(x + 3, y, bl ? Pix.C(255, 60, 60) : Pix.C(80, 120, 255));
                        Pix.Dot(x + 6, y, bl ? Pix.C(80, 120, 255) : Pix.C(255, 60, 60));
                    }
                }
        }
        if (_ufo)
        {
            Sprite(Blimp, (int)_ufoX, 20, Pix.C(220, 70, 70));
            // The blimp's lights toggle every 0.125 s.
            if ((int)(_twinkle * 8f) % 2 == 0)
            {
                Pix.Dot((int)_ufoX + 3, 22, Pix.C(255, 240, 150));
                Pix.Dot((int)_ufoX + 12, 22, Pix.C(255, 240, 150));
            }
        }
        var sc = Pix.C(70, 200, 100);
        for (var s = 0; s < 4; s++)
            for (var y = 0; y < ShH; y++)
                for (var x = 0; x < ShW; x++)
                    if (_shield[s, y, x]) Pix.Dot(ShieldX(s) + x, ShieldY + y, sc);
        foreach (var b in _bombs)
        {
            // flick alternates every 1/12 s, so the bomb's upper dots zigzag.
            var flick = (int)(b.T * 12f) % 2;
            Pix.Dot((int)b.X + flick, (int)b.Y, Pix.C(255, 120, 60));
            Pix.Dot((int)b.X - flick, (int)b.Y + 1, Pix.C(255, 120, 60));
            Pix.Dot((int)b.X + flick, (int)b.Y + 2, Pix.C(255, 180, 80));
            Pix.Dot((int)b.X, (int)b.Y + 3, Pix.C(255, 230, 120));
        }
        if (_shot != null) Pix.Rect((int)_shot.X, (int)_shot.Y, 1, 4, Pix.C(255, 255, 200));
        // The van is drawn while alive; in the last 0.6 s of a death with lives remaining it
        // blinks every 0.1 s before respawning.
        if (_dead <= 0f || (_lives > 0 && _dead < 0.6f && (int)(_dead * 10f) % 2 == 0))
        {
            Sprite(Van, (int)_px - 5, PlayerY - 5, Pix.C(235, 200, 90));
            Pix.Dot((int)_px - 3, PlayerY - 3, Pix.C(40, 60, 80));
            Pix.Dot((int)_px + 3, PlayerY - 3, Pix.C(40, 60, 80));
        }
        Pix.Rect(0, PlayerY + 3, 160, 1, Pix.C(70, 200, 100));
        // Shows reserve lives (lives minus one), up to six icons.
        for (var i = 0; i < Math.Min(_lives - 1, 6); i++)
            Sprite(Van, 4 + i * CellW, PlayerY + 8, Pix.C(180, 150, 70));
        foreach (var b in _booms)
        {
            // t runs 0 to 1 over the 0.35 s lifetime: the eight-dot ring grows from radius 1 to 7,
            // fades to 40 % brightness, and shows a white core for the first 40 %.
            var t = b.T / 0.35f;
            var radius = 1 + (int)(t * 6f);
            var c = Pix.Shade(b.C, 1f - t * 0.6f);
            for (var a = 0; a < 8; a++)
            {
                var an = a * Mathf.PI / 4f;
                Pix.Dot((int)(b.X + Mathf.Cos(an) * radius), (int)(b.Y + Mathf.Sin(an) * radius), c);
            }
            if (t < 0.4f) Pix.Rect((int)b.X - 1, (int)b.Y - 1, 3, 3, Pix.C(255, 255, 220));
        }
        foreach (var p in _pops)
            Pix.Text((int)p.X, (int)p.Y, p.Text, Pix.C(255, 230, 120), 1);
    }
}
