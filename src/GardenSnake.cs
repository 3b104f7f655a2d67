/*
 * Runs snake on a 19 by 20 grid of 8-pixel cells. Start lays a four-cell body heading right and
 * places food. Tick buffers the steered direction and moves one cell each time enough time has
 * built up. Draw paints the grid at OX, OY, with the body list kept head first and tail last.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameRoom
{
    /// <summary>Snake in a garden bed. Running into the edge of the bed or into
    /// your own body ends the game.</summary>
    internal sealed class GardenSnake : ArcadeGame
    {
        public override string Title => "GARDEN SNAKE";
        public override string Controls => "Arrows or WASD to steer";

        private const int GW = 19, GH = 20, Cell = 8;
        private const int OX = 4, OY = 28;
        private readonly List<(int x, int y)> _body = new List<(int, int)>();
        /// <summary>
        /// _dir uses 0 up, 1 right, 2 down, 3 left, matching ddx and ddy. _queued is applied at the
        /// next step.
        /// </summary>
        private int _dir, _queued, _fx, _fy;
        private float _step;

        public override void Start()
        {
            _body.Clear();
            // The body starts as (9,10), (8,10), (7,10), (6,10), head first.
            for (int i = 0; i < 4; i++) _body.Add((9 - i, 10));
            _dir = 1; _queued = 1; _step = 0;
            PlaceFood();
        }

        private void PlaceFood()
        {
            // Up to 500 random tries look for a cell off the body; if all of them fail, the food
            // stays where it was.
            for (int tries = 0; tries < 500; tries++)
            {
                int x = Rng.Next(GW), y = Rng.Next(GH);
                if (_body.Contains((x, y))) continue;
                _fx = x; _fy = y;
                return;
            }
        }

        public override void Tick(float dt, Pad pad)
        {
            if (Over) return;
            int want = pad.Up ? 0 : pad.Rp ? 1 : pad.Dp ? 2 : pad.Lp ? 3 : -1;
            // Reversing the current heading, (dir + 2) % 4, is refused because it would turn the
            // head into the neck.
            if (want >= 0 && want != (_dir + 2) % 4) _queued = want;
            _step += dt;
            // The step time shrinks 3 ms per cell down to a 60 ms floor. Length 4 gives 0.138 s,
            // and length 30 reaches the floor.
            float rate = Mathf.Max(0.06f, 0.15f - _body.Count * 0.003f);
            if (_step < rate) return;
            // Leftover time is dropped rather than carried into the next step.
            _step = 0;
            _dir = _queued;
            int[] ddx = { 0, 1, 0, -1 }, ddy = { -1, 0, 1, 0 };
            var head = (_body[0].x + ddx[_dir], _body[0].y + ddy[_dir]);
            if (head.Item1 < 0 || head.Item2 < 0 || head.Item1 >= GW || head.Item2 >= GH) { Over = true; return; }
            // The tail cell is skipped because it moves away this step unless the head eats.
            for (int i = 0; i < _body.Count - 1; i++)
                if (_body[i] == head) { Over = true; return; }
            // Growth comes from inserting the new head and keeping the tail on food; otherwise the
            // tail is removed and the length stays the same.
            _body.Insert(0, head);
            if (head.Item1 == _fx && head.Item2 == _fy)
            {
                Score += 10;
                ArcadeSound.Play("pick");
                PlaceFood();
            }
            else _body.RemoveAt(_body.Count - 1);
        }

        public override void Draw()
        {
            Pix.Clear(Pix.C(14, 18, 12));
            Pix.Text(4, 6, "SCORE " + Score, Pix.C(255, 220, 120));
            Pix.Text(4, 16, "LENGTH " + _body.Count, Pix.C(180, 200, 170));
            Pix.Frame(2, OY - 2, GW * Cell + 4, GH * Cell + 4, Pix.C(140, 100, 60));
            for (int y = 0; y < GH; y++)
                for (int x = 0; x < GW; x++)
                    Pix.Rect(OX + x * Cell, OY + y * Cell, Cell, Cell, (x + y) % 2 == 0 ? Pix.C(62, 44, 30) : Pix.C(70, 50, 34));
            int fx = OX + _fx * Cell, fy = OY + _fy * Cell;
            Pix.Rect(fx + 2, fy + 2, 4, 4, Pix.C(170, 100, 210));
            Pix.Dot(fx + 3, fy + 1, Pix.C(90, 180, 80));
            Pix.Dot(fx + 4, fy + 1, Pix.C(90, 180, 80));
            // The body is drawn tail first, so the head is painted last, on top.
            for (int i = _body.Count - 1; i >= 0; i--)
            {
                var (x, y) = _body[i];
                Color32 c = i == 0 ? Pix.C(60, 170, 70) : (i % 2 == 0 ? Pix.C(100, 200, 90) : Pix.C(85, 185, 80));
                Pix.Rect(OX + x * Cell + 1, OY + y * Cell + 1, Cell - 2, Cell - 2, c);
                if (i == 0)
                {
                    Pix.Dot(OX + x * Cell + 2, OY + y * Cell + 2, Pix.C(10, 10, 10));
                    Pix.Dot(OX + x * Cell + 5, OY + y * Cell + 2, Pix.C(10, 10, 10));
                }
            }
        }
    }
}
