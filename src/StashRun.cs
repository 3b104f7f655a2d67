/*
 * Runs a maze chase on a 19 by 21 grid read from Map. LoadLevel copies the map into _cells, counts
 * cash, records the start and den cells and resets the actors. Each Tick moves the runner and
 * collects, releases and moves the cops, then resolves contacts and the level clear. Every actor
 * sits on a cell with a heading and a fraction T of the way to the next cell. Step advances actors
 * and asks a chooser for a heading at each cell centre, and cops choose by a breadth-first flood
 * from their target.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameRoom
{
    /// <summary>Pac-Man with a runner, cops and cash. Smoke bombs daze the cops so
    /// they can be busted, each bust in a row worth more than the last. Every level
    /// brings more and faster cops, and one of them aims ahead of the runner.</summary>
    internal sealed class StashRun : ArcadeGame
    {
        public override string Title => "STASH RUN";
        public override string Controls => "Arrows or WASD to run    Smoke bombs daze the cops: run into them to bust them";

        private const int MW = 19, MH = 21, Cell = 8;
        private const int OX = 4, OY = 28;
        /// <summary>
        /// '#' is wall, '.' is cash worth 10 and 'o' is a smoke bomb; 'S' and 'P' become open floor
        /// once read. Each row must have at least MW characters.
        /// </summary>
        private static readonly string[] Map =
        {
            "###################",
            "#.......#S#.......#",
            "#.##.##.#.#.##.##.#",
            "#o##.##.....##.##o#",
            "#.................#",
            "#.##.#.#####.#.##.#",
            "#....#...#...#....#",
            "####.###.#.###.####",
            "#......#.....#....#",
            "#.####.#.###.#.##.#",
            "#.#....#..P..#....#",
            "#.#.##.#.###.#.##.#",
            "#...##.........##.#",
            "###.##.#######.##.#",
            "#.......#...#.....#",
            "#.#####.#.#.#.###.#",
            "#...#.....#...#...#",
            "#.#.#.###.#.#.#.#.#",
            "#o#...#.....#...#o#",
            "#.....#.###.#.....#",
            "###################",
        };
        /// <summary>'S' is the den the cops climb out of, 'P' the runner's start.</summary>
        private static readonly int[] DX = { 0, 1, 0, -1 };
        /// <summary>
        /// Directions are 0 up, 1 right, 2 down, 3 left; a heading of -1 means standing still.
        /// </summary>
        private static readonly int[] DY = { -1, 0, 1, 0 };

        private readonly char[,] _cells = new char[MH, MW];
        private readonly Actor _me = new Actor();
        private readonly List<Actor> _cops = new List<Actor>();
        /// <summary>
        /// _want is the runner's buffered direction, with -1 meaning none.
        /// </summary>
        private int _want = -1;
        private int _lives, _level, _cash;
        /// <summary>
        /// These are the runner's start cell (_sx, _sy) and the den cell (_cx, _cy).
        /// </summary>
        private int _sx, _sy, _cx, _cy;
        /// <summary>
        /// _smoke holds the seconds of smoke left; cops that are not Fresh are dazed while it is
        /// positive.
        /// </summary>
        private float _smoke;
        /// <summary>
        /// While _pause is positive play is frozen and _msg is shown as a banner.
        /// </summary>
        private float _pause;
        private string _msg;
        /// <summary>
        /// _chain counts busts since the last smoke bomb and sets the next bust's pay.
        /// </summary>
        private int _chain;
        private float _popAt;
        private int _popX, _popY, _popPts;

        public override void Start()
        {
            _lives = 3;
            _level = 1;
            LoadLevel();
        }

        private void LoadLevel()
        {
            // Cash is recounted from the map on each load, and only '.' counts toward the clear,
            // so smoke bombs can be left behind.
            _cash = 0;
            for (int y = 0; y < MH; y++)
                for (int x = 0; x < MW; x++)
                {
                    char c = Map[y][x];
                    if (c == 'P') { _sx = x; _sy = y; c = ' '; }
                    if (c == 'S') { _cx = x; _cy = y; c = ' '; }
                    if (c == '.') _cash++;
                    _cells[y, x] = c;
                }
            ResetActors();
            _msg = "LEVEL " + _level;
            _pause = 1.2f;
        }

        private void ResetActors()
        {
            _me.X = _sx; _me.Y = _sy; _me.Dir = -1; _me.T = 0; _want = -1;
            _cops.Clear();
            // There are 2 cops at level 1, 3 at level 2 and 4 from level 3. They leave the den
            // 1.5, 5, 8.5 and 12 seconds after a reset.
            int n = Mathf.Min(4, 1 + _level);
            for (int i = 0; i < n; i++) _cops.Add(new Actor { X = _cx, Y = _cy, Delay = 1.5f + i * 3.5f });
            _smoke = 0;
        }

        private bool Open(int x, int y)
        {
            if (x < 0 || y < 0 || x >= MW || y >= MH) return false;
            return _cells[y, x] != '#';
        }
        private float PlayerSpeed => 6.0f;
        /// <summary>
        /// Cops run 4.3 cells a second at level 1, gaining 0.35 per level up to 5.7 at level 5. The
        /// runner always runs 6.
        /// </summary>
        private float CopSpeed => Mathf.Min(5.7f, 4.3f + 0.35f * (_level - 1));

        public override void Tick(float dt, Pad pad)
        {
            if (Over) return;
            // Input is read before the pause check, so a direction pressed during a banner is
            // already queued when play resumes. Later lines overwrite earlier ones, so left beats
            // down, down beats right, and right beats up.
            if (pad.Up || pad.U) _want = 0; if (pad.Rp || pad.R) _want = 1;
            if (pad.Dp || pad.D) _want = 2; if (pad.Lp || pad.L) _want = 3;

            // The pause returns before anything moves or collides.
            if (_pause > 0) { _pause -= dt; if (_pause <= 0) _msg = null; return; }
            if (_smoke > 0) _smoke -= dt;

            // turn back at once, even in the middle of a cell
            if (_me.Dir >= 0 && _want == (_me.Dir + 2) % 4 && _me.T > 0)
            { _me.X += DX[_me.Dir]; _me.Y += DY[_me.Dir]; _me.Dir = _want; _me.T = 1 - _me.T; }
            // The turn-back above moves the cell index one step ahead and flips T to 1 - T, which
            // keeps the pixel position. At x 5 heading right with T 0.3, the runner becomes x 6
            // heading left with T 0.7. At each centre the runner takes the wanted direction if it
            // is open, else keeps going, else stops.
            Step(_me, PlayerSpeed * dt, a =>
            {
                if (_want >= 0 && Open(a.X + DX[_want], a.Y + DY[_want])) return _want;
                if (a.Dir >= 0 && Open(a.X + DX[a.Dir], a.Y + DY[a.Dir])) return a.Dir;
                return -1;
            });
            // Calling Collect again is harmless because every pickup blanks its cell.
            Collect();

            for (int k = 0; k < _cops.Count; k++)
            {
                var a = _cops[k];
                // A cop in the den counts its delay down, then appears on the den cell with no
                // heading.
                if (!a.Out)
                {
                    a.Delay -= dt;
                    if (a.Delay > 0) continue;
                    a.Out = true;
                    a.X = _cx; a.Y = _cy; a.Dir = -1; a.T = 0;
                }
                // Fresh is set only on cops busted since the last bomb. Those cops ignore the
                // smoke, keep chasing, and cost a life on contact.
                if (_smoke > 0 && !a.Fresh) continue;       // dazed cops stand still
                // CopChoice uses the index: cop 1 aims ahead, and cops 2 and up sometimes wander.
                int idx = k;
                Step(a, CopSpeed * dt, x => CopChoice(x, idx));
            }

            // Contact is tested in pixels; a cop closer than 5 pixels on both axes touches the
            // runner.
            Pos(_me, out float x1, out float y1);
            foreach (var a in _cops)
            {
                if (!a.Out) continue;
                Pos(a, out float x2, out float y2);
                if (Mathf.Abs(x1 - x2) >= 5f || Mathf.Abs(y1 - y2) >= 5f) continue;
                if (_smoke > 0 && !a.Fresh)
                {
                    // busted: each one in a row pays more
                    int pts = (200 << Mathf.Min(_chain, 3));
                    // Bust pay starts at 200 and doubles per bust in a row, capped at 1600: 200,
                    // 400, 800, 1600, 1600. The chain resets only when a bomb is picked up.
                    _chain++;
                    Score += pts;
                    _popAt = Time.unscaledTime; _popX = (int)x2; _popY = (int)y2; _popPts = pts;
                    ArcadeSound.Play("bonus");
                    // A busted cop goes back to the den for 3 seconds with Fresh set, so it
                    // returns immune to the current smoke.
                    a.Out = false; a.Delay = 3.0f; a.Fresh = true;
                    a.X = _cx; a.Y = _cy; a.Dir = -1; a.T = 0;
                    continue;
                }
                // Any other contact costs a life. With lives left, the cash stays as it is and
                // only the actors and smoke reset, behind a 1.5-second banner.
                _lives--;
                ArcadeSound.Play("die");
                if (_lives <= 0) { Over = true; return; }
                _msg = "BUSTED!";
                _pause = 1.5f;
                ResetActors();
                return;
            }

            // Clearing the cash reloads Map, so cash and bombs return; lives carry over.
            if (_cash <= 0)
            {
                Score += 500;
                _level++;
                ArcadeSound.Play("clear");
                LoadLevel();
            }
        }

        /// <summary>Cops reverse only at a dead end and otherwise take the shortest
        /// way to their target; the second cop aims ahead of the runner.</summary>
        private int CopChoice(Actor a, int index)
        {
            // The target is the runner's cell. Cop 1 aims three cells ahead along the runner's
            // heading when that cell is open, without checking the cells in between.
            int tx = _me.X, ty = _me.Y;
            if (index == 1 && _me.Dir >= 0)
            {
                int ax = _me.X + DX[_me.Dir] * 3, ay = _me.Y + DY[_me.Dir] * 3;
                if (Open(ax, ay)) { tx = ax; ty = ay; }
            }
            var opts = new List<int>();
            for (int d = 0; d < 4; d++)
            {
                // Excluding the reverse heading means a cop turns back only when nothing else is
                // open.
                if (a.Dir >= 0 && d == (a.Dir + 2) % 4) continue;
                if (Open(a.X + DX[d], a.Y + DY[d])) opts.Add(d);
            }
            // A cop with no heading and no open neighbour stays where it is.
            if (opts.Count == 0)
            {
                // a real dead end: go back the way he came
                if (a.Dir < 0) return -1;
                return (a.Dir + 2) % 4;
            }
            // the later cops wander now and then, so not every chase looks the same
            if (index >= 2 && Rng.NextDouble() < 0.35)
                return opts[Rng.Next(opts.Count)];
            // flood the maze from the target; head for the lowest
            var dist = Distances(tx, ty);
            // Ties go to the first option in up, right, down, left order. A neighbour the flood
            // never reached keeps int.MaxValue and loses to any reachable one.
            int best = opts[0], bv = int.MaxValue;
            foreach (int d in opts)
            {
                int v = dist[a.Y + DY[d], a.X + DX[d]];
                if (v < bv) { bv = v; best = d; }
            }
            return best;
        }

        private int[,] Distances(int tx, int ty)
        {
            // The breadth-first flood gives every open cell reachable from the target its step
            // count; walls and unreachable cells stay at int.MaxValue. It is rebuilt on every
            // non-random cop decision.
            var d = new int[MH, MW];
            for (int y = 0; y < MH; y++) for (int x = 0; x < MW; x++) d[y, x] = int.MaxValue;
            var q = new Queue<(int, int)>();
            d[ty, tx] = 0;
            q.Enqueue((tx, ty));
            while (q.Count > 0)
            {
                var (x, y) = q.Dequeue();
                for (int i = 0; i < 4; i++)
                {
                    int nx = x + DX[i], ny = y + DY[i];
                    if (!Open(nx, ny) || d[ny, nx] != int.MaxValue) continue;
                    d[ny, nx] = d[y, x] + 1;
                    q.Enqueue((nx, ny));
                }
            }
            return d;
        }

        /// <summary>Move along the heading; at each cell centre ask the mind what next.</summary>
        private void Step(Actor a, float move, System.Func<Actor, int> choose)
        {
            // A stopped actor asks for a heading first and stays still if the chooser returns -1.
            if (a.Dir < 0)
            {
                a.Dir = choose(a);
                if (a.Dir < 0) return;
            }
            // T counts progress toward the next cell. Each whole cell crossed updates X and Y and
            // asks the chooser again, so a large move can pass several centres in one tick.
            a.T += move;
            while (a.T >= 1)
            {
                a.X += DX[a.Dir]; a.Y += DY[a.Dir]; a.T -= 1;
                if (a == _me) Collect();
                int nd = choose(a);
                // Returning -1 at a centre parks the actor exactly on that cell.
                if (nd < 0) { a.T = 0; a.Dir = -1; return; }
                a.Dir = nd;
            }
        }

        private void Collect()
        {
            char c = _cells[_me.Y, _me.X];
            if (c == '.')
            {
                _cells[_me.Y, _me.X] = ' '; _cash--; Score += 10;
                ArcadeSound.Play("pick");
            }
            else if (c == 'o')
            {
                _cells[_me.Y, _me.X] = ' ';
                Score += 50;
                // A bomb gives 6 seconds of smoke, restarts the bust chain and clears Fresh on
                // every cop, including those still in the den.
                _smoke = 6f; _chain = 0;
                foreach (var a in _cops) a.Fresh = false;
                ArcadeSound.Play("bonus");
            }
        }

        private void Pos(Actor a, out float x, out float y)
        {
            // Pixel position is cell times 8 plus T cells along the heading. X 5 heading right
            // with T 0.25 gives x 42.
            x = a.X * Cell; y = a.Y * Cell;
            if (a.Dir >= 0) { x += DX[a.Dir] * a.T * Cell; y += DY[a.Dir] * a.T * Cell; }
        }

        // =================================================================
        //                               DRAW
        // =================================================================

        public override void Draw()
        {
            Color32 floor = Pix.C(38, 38, 44);
            Pix.Clear(Pix.C(12, 12, 16));
            Pix.Text(4, 6, "SCORE " + Score, Pix.C(255, 220, 120));
            Pix.Text(4, 16, "LEVEL " + _level, Pix.C(180, 180, 200));
            Pix.Text(156 - Pix.TextWidth("LIVES"), 6, "LIVES", Pix.C(180, 180, 200));
            // Lives icons run right to left, 9 pixels apart.
            for (int i = 0; i < _lives; i++) Runner(150 - i * 9, 15, 1, false);

            bool blink = Time.unscaledTime % 0.5f < 0.25f;
            for (int y = 0; y < MH; y++)
                for (int x = 0; x < MW; x++)
                {
                    int px = OX + x * Cell, py = OY + y * Cell;
                    char c = _cells[y, x];
                    if (c == '#')
                    {
                        Pix.Rect(px, py, Cell, Cell, Pix.C(92, 72, 58));
                        // Walls get a light edge on the sides that face open floor above or to the
                        // left.
                        if (Open(x, y - 1)) Pix.Rect(px, py, Cell, 1, Pix.C(150, 120, 92));
                        if (Open(x - 1, y)) Pix.Rect(px, py, 1, Cell, Pix.C(130, 102, 80));
                        // A fixed pattern of wall cells, chosen from their coordinates, gets a
                        // small light square.
                        if ((x * 7 + y * 3) % 5 == 0) Pix.Rect(px + 3, py + 3, 2, 2, Pix.C(220, 200, 120));
                        continue;
                    }
                    Pix.Rect(px, py, Cell, Cell, floor);
                    if (c == '.')
                    {
                        Pix.Rect(px + 2, py + 3, 4, 2, Pix.C(110, 200, 110));
                        Pix.Dot(px + 3, py + 3, Pix.C(60, 130, 60));
                    }
                    else if (c == 'o')
                    {
                        Pix.Rect(px + 2, py + 2, 4, 4, Pix.C(160, 160, 170));
                        if (blink) Pix.Dot(px + 5, py + 1, Pix.C(255, 150, 40));   // ring of smoke
                    }
                }

            // the den
            Pix.Rect(OX + _cx * Cell + 1, OY + _cy * Cell, 6, 2, Pix.C(60, 90, 220));

            // runner
            Pos(_me, out float rx, out float ry);
            // A stopped runner is drawn facing down.
            Runner(OX + (int)rx + 1, OY + (int)ry + 1, _me.Dir < 0 ? 2 : _me.Dir, true);
            // cops
            foreach (var a in _cops)
            {
                if (!a.Out) continue;
                Pos(a, out float cx, out float cy);
                int px = OX + (int)cx + 1, py = OY + (int)cy + 1;
                bool dazed = _smoke > 0 && !a.Fresh;
                // Dazed cops flash white during the last 1.8 seconds of smoke.
                bool flash = dazed && _smoke < 1.8f && blink;
                Pix.Rect(px, py + 1, Cell - 2, Cell - 3, dazed ? (flash ? Pix.C(235, 235, 245) : Pix.C(70, 120, 255)) : Pix.C(40, 60, 170));
                Pix.Rect(px + 1, py + 2, 4, 1, Pix.C(200, 200, 220));              // silver star
                // The two siren dots swap colours on each blink.
                Pix.Dot(px + 1, py, blink ? Pix.C(255, 50, 50) : Pix.C(50, 80, 255));
                Pix.Dot(px + 4, py, blink ? Pix.C(50, 80, 255) : Pix.C(255, 50, 50));
            }

            // smoke
            if (_smoke > 0)
                Pix.TextC(194, "SMOKE " + Mathf.CeilToInt(_smoke) + "  BUST THE BLUE COPS", Pix.C(140, 180, 255));
            // bust popup
            if (Time.unscaledTime - _popAt < 0.8f)
                Pix.Text(OX + _popX - 4, OY + _popY - 6 - (int)((Time.unscaledTime - _popAt) * 10f), _popPts.ToString(), Pix.C(255, 230, 120));

            // The banner shows whenever a message is set; Tick clears it when the pause ends.
            if (_msg != null)
                Pix.Banner(100, Pix.C(110, 200, 110), (_msg, Pix.C(255, 255, 255)));
        }

        /// <summary>The runner: a green hood with hair tufts, the face turned the way he runs.</summary>
        private static void Runner(int x, int y, int dir, bool big)
        {
            // dir: 0 up, 1 right, 2 down, 3 left
            Color32 head = Pix.C(50, 160, 80);
            Pix.Rect(x, y, 6, 6, head);
            Pix.Dot(x, y, Pix.C(12, 12, 16));                              // hair tuft
            Pix.Dot(x + 5, y, Pix.C(12, 12, 16));
            Color32 face = Pix.C(230, 190, 150);
            // Heading 0 shows only the back of the hood, 2 shows both eyes, and 1 and 3 show a
            // profile; any other value draws as left.
            switch (dir)
            {
                case 0: Pix.Rect(x + 1, y + 4, 4, 2, Pix.C(110, 80, 50)); break;   // hood from behind
                case 1: Pix.Rect(x + 3, y + 2, 3, 2, face); Pix.Dot(x + 4, y + 2, Pix.C(20, 20, 20)); break;
                case 2: Pix.Rect(x + 1, y + 2, 4, 2, face); Pix.Dot(x + 2, y + 2, Pix.C(20, 20, 20)); Pix.Dot(x + 4, y + 2, Pix.C(20, 20, 20)); break;
                default: Pix.Rect(x, y + 2, 3, 2, face); Pix.Dot(x + 1, y + 2, Pix.C(20, 20, 20)); break;
            }
        }

        /// <summary>
        /// X and Y are the cell an actor last centred on, Dir is its heading or -1, and T is its
        /// progress toward the next cell. Delay, Out and Fresh are used only by cops.
        /// </summary>
        private sealed class Actor
        {
            public int X;
            public int Y;
            public float T;
            public float Delay;
            public bool Out;
            public bool Fresh;
            public int Dir = -1;
        }
    }
}
