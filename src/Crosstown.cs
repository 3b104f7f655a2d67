/*
 * Runs a road-and-river crossing game on a board 160 pixels wide with 13 rows. Start sets lives
 * and level, BuildLanes fills the moving rows, and NewLife puts the raccoon on the bottom curb
 * with a 30-second clock. Each Tick scrolls every lane, runs the death pause, takes at most one
 * hop, then tests the raccoon against the lane under it and, on the top row, against the cans.
 * Draw only reads this state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameRoom
{
    /// <summary>Frogger on the block you grew up on. A raccoon crosses the road
    /// against the cars, then the river on logs and barrels, and across the top are
    /// the five trash cans someone keeps leaving lids off.</summary>
    internal sealed class Crosstown : ArcadeGame
    {
        public override string Title => "CROSSTOWN";
        public override string Controls => "Arrows or WASD to hop    Fill all five trash cans";

        /// <summary>
        /// Row r is drawn at screen y Top + r * RowH. Hop is the sideways step in pixels, and the
        /// raccoon's centre is taken as _x + 5 everywhere.
        /// </summary>
        private const int RowH = 13, Top = 26, Rows = 13, Hop = 10;
        /// <summary>
        /// The cans' centres are 32 pixels apart. A landing counts within 7 pixels of a centre, so
        /// the landing windows of two cans never overlap.
        /// </summary>
        private static readonly int[] CanX = { 16, 48, 80, 112, 144 };

        /// <summary>
        /// Kind 0 is a car that kills on contact; 1 (log) and 2 (barrel) carry the raccoon. Xs
        /// holds each object's left edge in pixels and Len its width.
        /// </summary>
        private sealed class Lane { public int Row; public float Speed; public int Len; public int Kind; public float[] Xs; public Color32 Color; }
        private readonly List<Lane> _lanes = new List<Lane>();
        /// <summary>
        /// Holds one flag per can, in the same order as CanX.
        /// </summary>
        private readonly bool[] _filled = new bool[5];

        private float _x, _time, _hopCool, _dead;
        private int _row, _best, _lives, _level;
        /// <summary>
        /// Lane objects wrap inside the band -70..160, which is 230 pixels wide, so an object
        /// leaving the screen travels off-screen for a while before it shows again.
        /// </summary>
        private const float Period = 230;

        public override void Start()
        {
            _lives = 3; _level = 1;
            Array.Clear(_filled, 0, 5);
            BuildLanes();
            NewLife();
        }

        private void BuildLanes()
        {
            _lanes.Clear();
            // Speeds grow 12% per level. Level 3 gives f = 1.24, so the taxis move at 49.6 pixels
            // a second.
            float f = 1f + 0.12f * (_level - 1);
            // row 12 is the curb, rows 7..11 the road, 6 the median, 1..5 the river, 0 the cans
            AddLane(11, -28 * f, 14, 0, 3, Pix.C(220, 80, 70));    // sedans, one way
            AddLane(10, 40 * f, 14, 0, 3, Pix.C(240, 200, 80));    // taxis, the other
            AddLane(9, -34 * f, 22, 0, 2, Pix.C(235, 235, 240));   // a moving van
            AddLane(8, 70 * f, 12, 0, 2, Pix.C(80, 200, 230));     // something fast
            AddLane(7, -26 * f, 30, 0, 2, Pix.C(160, 110, 70));    // a truck
            AddLane(5, 22 * f, 40, 1, 2, Pix.C(120, 80, 45));      // log
            AddLane(4, -30 * f, 26, 2, 3, Pix.C(235, 120, 40));    // rusty barrels
            AddLane(3, 36 * f, 60, 1, 2, Pix.C(120, 80, 45));      // log
            AddLane(2, -26 * f, 26, 2, 3, Pix.C(235, 120, 40));    // barrels again
            AddLane(1, 30 * f, 34, 1, 3, Pix.C(120, 80, 45));      // log
        }

        private void AddLane(int row, float speed, int len, int kind, int count, Color32 color)
        {
            var xs = new float[count];
            float start = (float)Rng.NextDouble() * Period;
            // Objects are spread evenly over the band from a random phase. With count 2 and start
            // 100 they sit at 100 - 70 = 30 and (100 + 115) % 230 - 70 = 145.
            for (int i = 0; i < count; i++) xs[i] = (start + i * Period / count) % Period - 70;
            _lanes.Add(new Lane { Row = row, Speed = speed, Len = len, Kind = kind, Xs = xs, Color = color });
        }

        private void NewLife()
        {
            // _best is the furthest row reached in this life; hops score only on new ground.
            _row = 12; _best = 12; _x = 75; _time = 30; _dead = 0;
        }

        public override void Tick(float dt, Pad pad)
        {
            if (Over) return;
            // Lanes keep moving during the death pause; only game over freezes them.
            foreach (var l in _lanes)
                for (int i = 0; i < l.Xs.Length; i++)
                {
                    float x = l.Xs[i] + l.Speed * dt;
                    // Shifting by one Period keeps the object in the band without changing its
                    // spacing to the others in the lane.
                    if (x > 160) x -= Period;
                    if (x < -70) x += Period;
                    l.Xs[i] = x;
                }
            // Nothing else runs during the 1.2-second death pause. When it expires the game ends
            // if no lives remain, so the third death ends the game.
            if (_dead > 0) { _dead -= dt; if (_dead <= 0) { if (_lives <= 0) Over = true; else NewLife(); } return; }
            _time -= dt;
            if (_time <= 0) { Die(); return; }
            _hopCool -= dt;
            if (_hopCool <= 0)
            {
                // When both keys of a pair are held, left wins over right and up over down. Up is
                // -1 because row 0 is the top row.
                int dx = pad.Lp ? -1 : pad.Rp ? 1 : 0, dy = pad.Up ? -1 : pad.Dp ? 1 : 0;
                if (dx != 0 || dy != 0)
                {
                    // Hops are clamped to the board, keeping _x in 0..150 and the row in 0..12.
                    // The 0.11-second cooldown limits how fast held keys repeat.
                    _x = Mathf.Clamp(_x + dx * Hop, 0, 160 - Hop);
                    _row = Mathf.Clamp(_row + dy, 0, Rows - 1);
                    _hopCool = 0.11f;
                    ArcadeSound.Play("hop");
                    // Only a new best row pays 10, so hopping back and forth earns nothing.
                    if (_row < _best) { _best = _row; Score += 10; }
                }
            }
            // what is under the raccoon right now
            var lane = LaneAt(_row);
            // On a river lane the raccoon dies unless its centre is on an object, which then
            // carries it at the lane speed. Drifting past -4 or 154, beyond what a hop clamp
            // allows, also kills.
            if (lane != null && lane.Kind != 0)
            {
                if (OnObject(lane, _x + 5)) _x += lane.Speed * dt;
                else { Die(); return; }
                if (_x < -4 || _x > 154) { Die(); return; }
            }
            else if (lane != null)
            {
                // On a road lane the body spans _x+1 to _x+9, and any overlap with a car's span
                // ox..ox+Len is a hit. The curb, median and can rows have no lane, so both tests
                // are skipped there.
                foreach (float ox in lane.Xs)
                    if (_x + 9 > ox && _x + 1 < ox + lane.Len) { Die(); return; }
            }
            if (_row == 0)
            {
                // Reaching row 0 always ends the life. Near an empty can it fills that can and
                // pays 50 plus 2 per whole second left (17.6 s gives 84). A filled can breaks out
                // to Die, as does a landing between cans.
                float cx = _x + 5;
                for (int i = 0; i < 5; i++)
                    if (Mathf.Abs(cx - CanX[i]) <= 7)
                    {
                        if (_filled[i]) break;
                        _filled[i] = true;
                        Score += 50 + Mathf.FloorToInt(_time) * 2;
                        ArcadeSound.Play("bonus");
                        // Filling the fifth can pays 500, raises the level and rebuilds every lane
                        // faster before the next life starts.
                        if (Array.TrueForAll(_filled, f => f))
                        {
                            Score += 500; _level++;
                            Array.Clear(_filled, 0, 5);
                            BuildLanes();
                            ArcadeSound.Play("clear");
                        }
                        NewLife();
                        return;
                    }
                Die();
            }
        }

        private Lane LaneAt(int row)
        {
            foreach (var l in _lanes) if (l.Row == row) return l;
            return null;
        }
        private static bool OnObject(Lane l, float cx)
        {
            // The centre must lie at least one pixel inside either end of an object.
            foreach (float x in l.Xs) if (cx >= x + 1 && cx <= x + l.Len - 1) return true;
            return false;
        }
        /// <summary>
        /// Die only takes a life and starts the pause; Tick decides on game over when the pause
        /// ends.
        /// </summary>
        private void Die() { _lives--; _dead = 1.2f; ArcadeSound.Play("die"); }

        public override void Draw()
        {
            Pix.Clear(Pix.C(10, 10, 14));
            Pix.Text(4, 6, "SCORE " + Score, Pix.C(255, 220, 120));
            Pix.Text(4, 15, "LEVEL " + _level, Pix.C(180, 180, 200));
            // The lives count is clamped at zero for display and right-aligned to x 156.
            Pix.Text(156 - Pix.TextWidth("LIVES " + Mathf.Max(0, _lives)), 6, "LIVES " + Mathf.Max(0, _lives), Pix.C(180, 180, 200));
            float now = Time.unscaledTime;
            for (int row = 0; row < Rows; row++)
            {
                int y = Top + row * RowH;
                if (row == 0)
                {
                    Pix.Rect(0, y, 160, RowH, Pix.C(40, 90, 45));      // the far side of the street
                    for (int i = 0; i < 5; i++)
                    {
                        int cx = CanX[i] - 7;
                        Pix.Rect(cx, y + 1, 14, 12, Pix.C(60, 55, 52));
                        Pix.Rect(cx + 2, y + 3, 10, 9, Pix.C(150, 155, 160));    // the can
                        Pix.Rect(cx + 1, y + 2, 12, 2, Pix.C(185, 190, 195));    // the lid it never quite has
                        if (_filled[i]) Raccoon(cx + 2, y + 1, true);
                    }
                    continue;
                }
                if (row <= 5)      // river
                {
                    Pix.Rect(0, y, 160, RowH, Pix.C(35, 85, 150));     // the water
                    // Ripples drift right on even rows and left on odd ones. The double modulo
                    // keeps x in 0..159 because C# % can return a negative value.
                    for (int i = 0; i < 6; i++) Pix.Rect(((int)(i * 31 + now * 12 * (row % 2 == 0 ? 1 : -1)) % 160 + 160) % 160, y + 4 + (i % 3) * 3, 5, 1, Pix.C(70, 130, 200));
                    continue;
                }
                if (row == 6 || row == 12)     // median and curb
                {
                    Pix.Rect(0, y, 160, RowH, Pix.C(70, 125, 60));
                    for (int i = 0; i < 12; i++) Pix.Dot((i * 13 + row * 5) % 160, y + 3 + (i % 4) * 2, Pix.C(50, 100, 45));
                    continue;
                }
                // the road, with lane markings
                Pix.Rect(0, y, 160, RowH, Pix.C(48, 48, 54));
                // Dashes on the bottom edge of rows 7 to 10 split the road lanes; row 11 borders
                // the curb and gets none.
                if (row < 11) for (int x = 2; x < 160; x += 14) Pix.Rect(x, y + RowH - 1, 7, 1, Pix.C(180, 180, 170));
            }
            foreach (var l in _lanes)
            {
                int y = Top + l.Row * RowH;
                foreach (float ox0 in l.Xs)
                {
                    int ox = (int)ox0;
                    if (l.Kind == 1)    // log: grain and both ends dark
                    {
                        Pix.Rect(ox, y + 2, l.Len, RowH - 4, l.Color);
                        Pix.Rect(ox, y + 2, l.Len, 1, Pix.Shade(l.Color, 1.3f));
                        Pix.Rect(ox, y + 2, 2, RowH - 4, Pix.Shade(l.Color, 0.7f));
                        Pix.Rect(ox + l.Len - 2, y + 2, 2, RowH - 4, Pix.Shade(l.Color, 0.7f));
                    }
                    else if (l.Kind == 2)   // barrel: rusty with a band
                    {
                        Pix.Rect(ox, y + 2, l.Len, RowH - 4, l.Color);
                        Pix.Frame(ox, y + 2, l.Len, RowH - 4, Pix.Shade(l.Color, 0.6f));
                        Pix.Rect(ox + 3, y + 5, l.Len - 6, 3, Pix.Shade(l.Color, 0.8f));
                    }
                    else    // car
                    {
                        // The windscreen and headlight go on the leading end, taken from the sign
                        // of the lane speed.
                        bool right = l.Speed > 0;
                        Pix.Rect(ox, y + 2, l.Len, RowH - 5, l.Color);
                        Pix.Rect(right ? ox + l.Len - 6 : ox + 2, y + 4, 4, 4, Pix.C(140, 190, 220));
                        Pix.Rect(ox + 2, y + RowH - 3, 3, 2, Pix.C(15, 15, 15));
                        Pix.Rect(ox + l.Len - 5, y + RowH - 3, 3, 2, Pix.C(15, 15, 15));
                        Pix.Dot(right ? ox + l.Len - 1 : ox, y + 4, Pix.C(255, 240, 160));
                    }
                }
            }
            if (_dead > 0)
            {
                // The marker alternates white and red every 0.1 seconds of unscaled time.
                bool blink = Time.unscaledTime % 0.2f < 0.1f;
                Pix.Rect((int)_x + 1, Top + _row * RowH + 2, 8, 8, blink ? Pix.C(255, 255, 255) : Pix.C(255, 80, 60));
            }
            else if (!Over) Raccoon((int)_x, Top + _row * RowH + 1, false);
            // the clock
            int bw = (int)(Mathf.Clamp01(_time / 30f) * (160 - 8));
            // The bar is 152 pixels wide at 30 seconds and shrinks to nothing; it turns red under
            // 8 seconds.
            Pix.Rect(4, 196, bw, 2, _time < 8 ? Pix.C(255, 90, 60) : Pix.C(110, 200, 110));
        }

        /// <summary>The raccoon: grey fur, the dark mask with white eyes, a ringed tail.</summary>
        private static void Raccoon(int x, int y, bool peeking)
        {
            // With peeking set, only the head is drawn, as it shows in a filled can; otherwise the
            // body and tail rows below it are added.
            Color32 fur = Pix.C(150, 150, 155), dark = Pix.C(30, 30, 34);
            Pix.Dot(x + 1, y, fur); Pix.Dot(x + 8, y, fur);            // ears
            Pix.Rect(x + 1, y + 1, 8, 4, fur);
            Pix.Rect(x + 1, y + 2, 8, 2, dark);                        // the mask, carried low
            Pix.Dot(x + 3, y + 2, Pix.C(255, 255, 255));
            Pix.Dot(x + 6, y + 2, Pix.C(255, 255, 255));
            Pix.Dot(x + 4, y + 4, dark); Pix.Dot(x + 5, y + 4, dark);
            if (!peeking)
            {
                Pix.Rect(x + 2, y + 5, 6, 4, fur);
                Pix.Rect(x + 4, y + 9, 2, 1, fur); Pix.Rect(x + 4, y + 10, 2, 1, dark);
            }
        }
    }
}
