/*
 * Runs a one-on-one fighting game inside the arcade frame: a four-fighter select screen, then a
 * ladder of the other three in shuffled order, each match played as rounds until one side has two
 * wins. Tick drives a phase state machine. During Fight it reads player input and AI decisions,
 * then advances both fighters through Physics, moves projectiles and pushes overlapping bodies
 * apart, in that order. Physics calls TryHit while an attack's timer is inside its active window,
 * and TryHit and the projectile code both go through Land, which applies block chip, damage, stun,
 * knockback, meter gain and score. Draw reads the same fighter state and mirrors each sprite by
 * facing through B, sharing the scale S and the per-frame shake offset _ox. After the last ladder
 * opponent, a champion screen restarts the ladder at a higher stage.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameRoom
{
    // Two streetfighters trade blows in a backyard ring. Each strike has a real hit
    // window, blocked hits chip, landing one fills a special bar, and you
    // win by dropping them twice or taking it to a judged decision.
    internal sealed class TurfFight : ArcadeGame
    {
        public override string Title { get { return "TURF FIGHT"; } }

        public override string Controls
        {
            get { return "Left/Right move    Up jump    Down block\nSpace punch    F kick\nDown + Space: special (half a power bar)"; }
        }

        /// <summary>
        /// Fixed per-character data. Speed is walk speed in world units per second, Power
        /// multiplies every landed hit's damage in Land, and Hp is both starting health and the
        /// denominator for health ratios. Special selects the branch in DoSpecial, Physics and
        /// DrawFighter. Spd, Pwr and Tough are only read by the select screen's five-pip stat rows.
        /// </summary>
        private sealed class Def
        {
            public string Name, Move;
            public Color32 Skin, Hair, Top, Legs, Trim;
            public float Speed, Power;
            public int Hp;
            public int Special; // 0 pill, 1 rush, 2 flurry, 3 aerial
            public int Spd, Pwr, Tough;
        }

        /// <summary>
        /// Runtime state for one fighter in one match. StartMatch builds a fresh instance, so Wins
        /// and Meter start at zero each match. Y is height above the ground (up is positive), Face
        /// is +1 or -1, and T is the time spent in the current Act, reset on almost every Act
        /// change. Connected lets an attack land only once, Hits counts flurry jabs, and Air marks
        /// an attack that began in the air. Think, BlockFor, AiMove and Reacted are used only by
        /// the AI, and Spin times the tumble frames while launched.
        /// </summary>
        private sealed class Fighter
        {
            public Def D;
            public float X, Y, Vx, Vy;
            public int Face = 1;
            public float Hp, Meter, T, Stun, Think, BlockFor, Spin;
            public int Wins, AiMove;
            public int Hits;
            public Act A;
            public bool Connected, Cpu, Reacted, Air;
            /// <summary>
            /// The 0.01 threshold matches the landing snap in Physics. Jumps start at Y = 0.5, so a
            /// fighter counts as airborne from the first frame.
            /// </summary>
            public bool Grounded { get { return Y <= 0.01f; } }
        }

        /// <summary>
        /// Only Idle, Walk and Block count as free to take new input. The other acts finish on
        /// their own timers or on landing.
        /// </summary>
        private enum Act { Idle, Walk, Jump, Punch, Kick, Special, Block, Hurt, Down, Win, Fly, Daze }
        /// <summary>
        /// Flow: Select, Intro, Fight, KO, then either back to Intro for another round, to Finish
        /// when the player has two wins, or to Result. Result leads to the next match, to Champion,
        /// or ends the game.
        /// </summary>
        private enum Phase { Select, Intro, Fight, KO, Finish, Result, Champion }

        /// <summary>
        /// Screen row of the ground line. World height Y is subtracted from it to get a draw row.
        /// </summary>
        private const float Ground = 178f;
        /// <summary>
        /// Applies to ordinary airborne motion only. The launched Fly state uses a weaker 282.
        /// </summary>
        private const float Gravity = 470f;
        /// <summary>
        /// Screen pixels per body unit in DrawFighter. It is not const because DrawSelect sets it
        /// to 2 for the portraits and then restores 3.
        /// </summary>
        private float S = 3f;
        /// <summary>
        /// Half body width, used to place the hit spark just in front of the attacker.
        /// </summary>
        private const float Half = 10f;

        /// <summary>
        /// A projectile that flies at a constant height. Owner decides which fighter it can hit and
        /// whose Power and facing Land uses.
        /// </summary>
        private sealed class Pill
        {
            public float X, Y, Vx, T;
            public Fighter Owner;
        }

        /// <summary>
        /// T starts slightly negative so sparks in a burst appear in a staggered way. Each spark is
        /// removed once T passes 0.25.
        /// </summary>
        private sealed class Spark
        {
            public float X, Y, T;
            public Color32 C;
        }

        /// <summary>
        /// Index order matters. The select screen lays these out as a 2x2 grid (column i % 2, row i
        /// / 2), and the XOR toggles on _pick move through it.
        /// </summary>
        private static readonly Def[] Roster = {
            new Def { Name = "BRICK", Move = "BULL RUSH", Skin = Pix.C(196,140,100),
                Hair = Pix.C(40,30,25), Top = Pix.C(200,70,50), Legs = Pix.C(60,60,85),
                Trim = Pix.C(240,200,80), Speed = 52, Power = 1.30f, Hp = 125, Special = 1,
                Spd = 2, Pwr = 5, Tough = 5 },
            new Def { Name = "VIPER", Move = "FANG FLURRY", Skin = Pix.C(225,180,140),
                Hair = Pix.C(30,170,90), Top = Pix.C(35,35,40), Legs = Pix.C(40,110,70),
                Trim = Pix.C(120,255,140), Speed = 82, Power = 0.85f, Hp = 90, Special = 2,
                Spd = 5, Pwr = 2, Tough = 2 },
            new Def { Name = "DOC", Move = "PILL TOSS", Skin = Pix.C(150,100,70),
                Hair = Pix.C(230,230,230), Top = Pix.C(235,235,240), Legs = Pix.C(70,80,125),
                Trim = Pix.C(120,200,255), Speed = 65, Power = 1.00f, Hp = 100, Special = 0,
                Spd = 3, Pwr = 3, Tough = 3 },
            new Def { Name = "JUNE", Move = "SKY KICK", Skin = Pix.C(240,200,170),
                Hair = Pix.C(200,60,40), Top = Pix.C(150,60,200), Legs = Pix.C(50,40,70),
                Trim = Pix.C(255,150,220), Speed = 74, Power = 0.95f, Hp = 95, Special = 3,
                Spd = 4, Pwr = 3, Tough = 2 },
        };

        private Phase _phase;
        /// <summary>
        /// Seconds since the current phase or sub-step began. Every transition resets it, and each
        /// phase reads it for its timeouts.
        /// </summary>
        private float _pt;
        private int _pick;
        private int _round;
        /// <summary>
        /// Matches cleared in this run. It keeps growing past the ladder length, so the opponent
        /// index wraps while Difficulty keeps climbing.
        /// </summary>
        private int _stage;
        /// <summary>
        /// Matches won in a row. It is reset on a loss, and together with the banner it decides in
        /// Result whether the run continues.
        /// </summary>
        private int _won;
        /// <summary>
        /// Roster indices of the opponents, excluding the player's pick, in shuffled order.
        /// </summary>
        private readonly List<int> _ladder = new List<int>();
        private Fighter _you, _cpu;
        private readonly List<Pill> _pills = new List<Pill>();
        private readonly List<Spark> _sparks = new List<Spark>();
        /// <summary>
        /// Round clock in seconds. It starts at 60 and counts down only during Fight.
        /// </summary>
        private float _timer;
        /// <summary>
        /// Seconds of screen shake remaining. Draw jitters _ox by up to one pixel while this is
        /// positive.
        /// </summary>
        private float _shake;
        /// <summary>
        /// Global clock for idle bobbing, walk steps, sway, blinking text and star orbits. It is
        /// never reset.
        /// </summary>
        private float _anim;
        /// <summary>
        /// Set by EndRound. _youWonRound picks the winner whose Win pose plays in KO.
        /// </summary>
        private bool _youWonRound, _timeOut;
        /// <summary>
        /// Whether the Finish window has been resolved, either by the finishing blow or by running
        /// out the time.
        /// </summary>
        private bool _finished;
        private bool _scored;
        private string _banner, _banner2;

        /// <summary>
        /// _pick is not reset, so the cursor keeps its last position. The fighters are not created
        /// until StartLadder, and Draw returns before touching them while in Select.
        /// </summary>
        public override void Start()
        {
            _phase = Phase.Select;
            _stage = 0;
            _won = 0;
            _pt = 0;
        }

        private void StartLadder()
        {
            // Collects every roster index except the player's, giving three opponents.
            _ladder.Clear();
            for (int i = 0; i < Roster.Length; i++)
                if (i != _pick) _ladder.Add(i);
            // Shuffle the order.
            for (int i = _ladder.Count - 1; i > 0; i--)
            {
                // Walks from the last slot down to slot 1 and swaps each slot with one chosen by
                // Rng.Next(i + 1), a Fisher–Yates style shuffle.
                int j = Rng.Next(i + 1);
                int tmp = _ladder[i];
                _ladder[i] = _ladder[j];
                _ladder[j] = tmp;
            }
            StartMatch();
        }

        private void StartMatch()
        {
            _you = new Fighter { D = Roster[_pick] };
            // With three opponents, stage 3 wraps to _ladder[0]. The same order repeats, but
            // Difficulty is then 4.
            _cpu = new Fighter { D = Roster[_ladder[_stage % _ladder.Count]], Cpu = true };
            _round = 1;
            StartRound();
        }

        private void StartRound()
        {
            // Wins are left alone here, so they accumulate across the rounds of one match.
            foreach (Fighter f in new[] { _you, _cpu })
            {
                f.Hp = f.D.Hp;
                f.Y = 0; f.Vx = f.Vy = 0;
                f.A = Act.Idle;
                f.T = 0; f.Stun = 0; f.BlockFor = 0; f.Spin = 0;
                // Carries meter into the next round but caps it at one special: 80 becomes 50,
                // while 30 stays 30.
                f.Meter = Mathf.Min(f.Meter, 50);
            }
            // Fixed start positions inside the 12–148 ring, facing each other.
            _you.X = 40; _you.Face = 1;
            _cpu.X = 120; _cpu.Face = -1;
            _pills.Clear();
            _timer = 60;
            _phase = Phase.Intro;
            _pt = 0;
            _scored = false;
            ArcadeSound.Play("start");
        }

        // Opponents get meaner as you climb. Stage 0 is a sparring partner.
        private int Difficulty { get { return 1 + _stage; } }

        /// <summary>
        /// Sparks age in every phase, including Select and Result, so bursts always finish fading.
        /// </summary>
        public override void Tick(float dt, Pad pad)
        {
            if (Over) return;
            _pt += dt;
            _anim += dt;
            if (_shake > 0) _shake -= dt;
            for (int i = _sparks.Count - 1; i >= 0; i--)
            {
                _sparks[i].T += dt;
                if (_sparks[i].T > 0.25f) _sparks.RemoveAt(i);
            }

            switch (_phase)
            {
                case Phase.Select:
                    // The roster is a 2x2 grid. XOR with 1 flips the column, and XOR with 2 in the
                    // next line flips the row.
                    if (pad.Lp || pad.Rp) { _pick ^= 1; ArcadeSound.Play("move"); }
                    if (pad.Up || pad.Dp) { _pick ^= 2; ArcadeSound.Play("move"); }
                    // Confirming is ignored for the first 0.3 s of the select screen.
                    if (pad.A && _pt > 0.3f) StartLadder();
                    break;

                case Phase.Intro:
                    // Only physics runs here, so a fighter still sliding or landing settles while
                    // "ROUND n" and then "FIGHT!" are shown. Fight starts after 1.7 s.
                    Physics(_you, _cpu, dt);
                    Physics(_cpu, _you, dt);
                    if (_pt > 1.7f) { _phase = Phase.Fight; _pt = 0; }
                    break;

                case Phase.Fight:
                    _timer -= dt;
                    // Input and AI set acts and velocities first, then Physics moves and resolves
                    // attacks. Because the player's Physics runs first, a same-frame trade lands
                    // the player's hit, and Land switches the CPU to Hurt before its own attack
                    // window is checked.
                    Control(_you, _cpu, pad, dt);
                    Ai(_cpu, _you, dt);
                    Physics(_you, _cpu, dt);
                    Physics(_cpu, _you, dt);
                    Pills(dt);
                    // Separation runs after movement, so bodies never finish a frame overlapping.
                    Separate();
                    // Checked after all hits of the frame. This is why two knockouts on the same
                    // frame can both be seen by EndRound.
                    if (_you.Hp <= 0 || _cpu.Hp <= 0 || _timer <= 0) EndRound();
                    break;

                case Phase.KO:
                    // Let the action land, then the winner celebrates, then resolve.
                    Physics(_you, _cpu, dt);
                    Physics(_cpu, _you, dt);
                    Fighter winner = _youWonRound ? _you : _cpu;
                    // The winner strikes the Win pose only after 0.8 s and only once grounded, so
                    // a mid-air finisher completes its arc first. AfterRound runs at 2.3 s.
                    if (_pt > 0.8f && winner.A != Act.Win && winner.Grounded) { winner.A = Act.Win; winner.T = 0; winner.Vx = 0; }
                    if (_pt > 2.3f) AfterRound();
                    break;

                case Phase.Finish:
                    // The dazed foe waits; walk up and land the blow
                    // before the window closes.
                    Physics(_you, _cpu, dt);
                    Physics(_cpu, _you, dt);
                    if (!_finished)
                    {
                        // Right gives +1 and left gives -1. Both held cancel to 0.
                        float inx = (pad.R ? 1f : 0f) - (pad.L ? 1f : 0f);
                        if (_you.A == Act.Idle || _you.A == Act.Walk)
                        {
                            _you.Vx = inx * _you.D.Speed;
                            _you.A = inx == 0 ? Act.Idle : Act.Walk;
                            // Facing is set by hand because Physics skips its automatic facing for
                            // idle fighters during Finish.
                            _you.Face = _cpu.X > _you.X ? 1 : -1;
                        }
                        // The blow only needs horizontal distance under 50 and does not go through
                        // TryHit. The punch that follows cannot hit again because TryHit ignores a
                        // fighter in Fly.
                        if (pad.A && Mathf.Abs(_cpu.X - _you.X) < 50)
                        {
                            _finished = true;
                            // Air marks this punch so DrawFighter shows the raised uppercut arm.
                            _you.A = Act.Punch; _you.T = 0; _you.Vx = 0; _you.Air = true;
                            _cpu.A = Act.Fly; _cpu.T = 0; _cpu.Vy = 330;
                            // Y = 1 takes the foe off the ground. Under Fly's 282 gravity, an
                            // upward speed of 330 gives an apex near 193 units and about 2.3 s of
                            // flight, while it drifts 110 units per second unclamped, off the
                            // screen.
                            _cpu.Y = 1; _cpu.Vx = _you.Face * 110;
                            Score += 1500;
                            _banner = "LIGHTS OUT!";
                            _banner2 = "+1500";
                            _shake = 0.5f;
                            Burst(_cpu.X, Ground - 50, Pix.C(255, 230, 120), 10);
                            ArcadeSound.Play("ko");
                            _pt = 0;
                        }
                        else if (_pt > 3.5f)
                        {
                            _finished = true;
                            _cpu.A = Act.Down; _cpu.T = 0;
                            _banner = "TOO SLOW";
                            _banner2 = "";
                            ArcadeSound.Play("drop");
                            // Setting _pt to 1 instead of 0 means the "_pt > 2" check below fires
                            // one second later rather than two. After the blow it waits the full
                            // two seconds.
                            _pt = 1f;
                        }
                    }
                    else
                    {
                        // Both outcomes of Finish win the match. Only the 1500 bonus depends on
                        // landing the blow.
                        if (_pt > 2) { _you.A = Act.Win; _you.T = 0; Result(true); }
                    }
                    break;

                case Phase.Result:
                    Physics(_you, _cpu, dt);
                    Physics(_cpu, _you, dt);
                    if (_pt > 2.6f)
                    {
                        // Result(false) sets the banner to "YOU LOSE" and zeroes _won, so only a
                        // won match continues. Otherwise the game is over.
                        if (_won > 0 && _banner == "YOU WIN")
                        {
                            _stage++;
                            // With three opponents, clearing stages 3, 6, 9 and so on triggers
                            // Champion and its 5000 bonus.
                            if (_stage % _ladder.Count == 0)
                            {
                                _phase = Phase.Champion;
                                _pt = 0;
                                Score += 5000;
                                ArcadeSound.Play("clear");
                            }
                            else StartMatch();
                        }
                        else Over = true;
                    }
                    break;

                case Phase.Champion:
                    // Can be skipped with the button after 1 s and continues on its own at 3.5 s.
                    // _stage has already advanced, so the ladder wraps to a tougher first
                    // opponent.
                    if (_pt > 3.5f || (_pt > 1f && pad.A)) StartMatch();
                    break;
            }
        }

        // Decide who won the round and put the loser down. K.O. means the other
        // fighter is really down; anything else is just the clock.
        private void EndRound()
        {
            // A time-out only when both fighters are still standing. If either reached 0, this is
            // a K.O.
            _timeOut = _you.Hp > 0 && _cpu.Hp > 0;
            // A time-out compares health fractions, and a tie goes to the player: 50/100 against
            // 45/90 is 0.5 each, so the player wins. On a K.O. the player wins whenever the CPU is
            // at 0, including a double K.O.
            _youWonRound = _timeOut
                ? _you.Hp / _you.D.Hp >= _cpu.Hp / _cpu.D.Hp
                : _cpu.Hp <= 0;
            // Wins persist across rounds because StartRound never clears them, and a new Fighter per
            // match resets them.
            Fighter loser = _youWonRound ? _cpu : _you;
            Fighter winner = _youWonRound ? _you : _cpu;
            winner.Wins++;
            if (!_timeOut)
            {
                // The loser is knocked in the winner's facing direction and given a hop of 90. Y
                // is raised to at least 1 so Physics treats the loser as airborne, and the slide
                // stops on landing.
                loser.A = Act.Down; loser.T = 0; loser.Vx = winner.Face * 60; loser.Vy = 90; loser.Y = Mathf.Max(loser.Y, 1);
            }
            else if (loser.Grounded)
            {
                // An airborne loser on time-out keeps its current act and lands normally.
                loser.A = Act.Daze; loser.T = 0;
            }
            _banner = _timeOut ? "TIME" : "K.O.";
            _banner2 = "";
            if (_youWonRound)
            {
                // Health and time are truncated. Winning with 60 HP and 25.7 s left gives 300 +
                // 300 + 250 = 850.
                int bonus = 300 + (int)_you.Hp * 5 + (int)_timer * 10;
                Score += bonus;
                _banner2 = "+" + bonus;
            }
            _phase = Phase.KO;
            _pt = 0;
            _shake = _timeOut ? 0f : 0.3f;
            ArcadeSound.Play(_timeOut ? "drop" : "ko");
        }

        private void AfterRound()
        {
            // The player's two wins are checked first. Instead of a result screen, the dazed CPU
            // is set up for the finishing blow.
            if (_you.Wins >= 2)
            {
                // The foe is finished, not dead. One last rush ends it.
                _phase = Phase.Finish;
                _pt = 0;
                _finished = false;
                // Resets the CPU fully to the ground, since the K.O. may have left it mid-hop.
                _cpu.A = Act.Daze; _cpu.T = 0; _cpu.Y = 0; _cpu.Vx = 0; _cpu.Vy = 0;
                _you.A = Act.Idle; _you.T = 0;
                _banner = "FINISH IT!";
                _banner2 = "WALK UP  SPACE";
                ArcadeSound.Play("bonus");
                return;
            }
            // Neither side has two wins yet, so another round starts with the round counter raised
            // for the intro text.
            if (_cpu.Wins >= 2) { Result(false); return; }
            _round++;
            StartRound();
        }

        private void Result(bool win)
        {
            _phase = Phase.Result;
            _pt = 0;
            if (win)
            {
                _won++;
                // Uses the stage before Tick increments it: the first opponent pays 1000, the
                // second 2000.
                int bonus = 1000 * (_stage + 1);
                Score += bonus;
                _banner = "YOU WIN";
                _banner2 = "+" + bonus;
                ArcadeSound.Play("clear");
            }
            else
            {
                _banner = "YOU LOSE";
                _banner2 = _cpu.D.Name + " WINS";
                _won = 0;
                ArcadeSound.Play("die");
            }
        }

        /// <summary>
        /// Block counts as free, so Control can leave a block as soon as down is released and the
        /// CPU AI can replace a block with a new decision.
        /// </summary>
        private static bool Free(Fighter f)
        {
            return f.A == Act.Idle || f.A == Act.Walk || f.A == Act.Block;
        }

        /// <summary>
        /// Acts only when grounded and free, in priority order: special, punch, kick, jump, block,
        /// walk. Down with the punch button but under 50 meter falls through to a plain punch.
        /// </summary>
        private void Control(Fighter f, Fighter o, Pad pad, float dt)
        {
            if (f.Grounded && Free(f))
            {
                if (pad.D && pad.A && f.Meter >= 50) { DoSpecial(f); return; }
                if (pad.A) { Attack(f, Act.Punch); return; }
                if (pad.B) { Attack(f, Act.Kick); return; }
                if (pad.Up)
                {
                    float inx = (pad.R ? 1f : 0f) - (pad.L ? 1f : 0f);
                    // Y = 0.5 leaves the ground at once so Physics applies gravity. Vy 205 against
                    // gravity 470 peaks near 45 units and lands after about 0.87 s. Air speed is
                    // 10% above walk speed.
                    f.A = Act.Jump; f.T = 0; f.Vy = 205; f.Y = 0.5f; f.Vx = inx * f.D.Speed * 1.1f;
                    ArcadeSound.Play("hop");
                    return;
                }
                if (pad.D) { f.A = Act.Block; f.Vx = 0; return; }
                float x = (pad.R ? 1f : 0f) - (pad.L ? 1f : 0f);
                // x * Face < 0 means moving away from the foe, which goes at 80% speed.
                f.Vx = x * f.D.Speed * (x * f.Face < 0 ? 0.8f : 1f);
                f.A = x == 0 ? Act.Idle : Act.Walk;
            }
            else if (!f.Grounded && f.A == Act.Jump)
            {
                // Either attack button in a jump turns it into an air kick. That kick stays active
                // until landing, where Physics returns the fighter to Idle.
                if (pad.A || pad.B) { f.A = Act.Kick; f.T = 0; f.Connected = false; f.Air = true; }
            }
        }

        private void Attack(Fighter f, Act a)
        {
            // Connected = false arms the swing for one hit, and Hits = 0 restarts the flurry
            // count.
            f.A = a; f.T = 0; f.Connected = false; f.Air = !f.Grounded; f.Hits = 0;
            // Grounded attacks root the fighter in place. Airborne ones keep their momentum.
            if (f.Grounded) f.Vx = 0;
            ArcadeSound.Play("move");
        }

        private void DoSpecial(Fighter f)
        {
            // Callers check Meter >= 50 first. The meter cannot go negative here.
            f.Meter -= 50;
            f.A = Act.Special; f.T = 0; f.Connected = false; f.Hits = 0; f.Air = false;
            if (f.D.Special == 3)
            {
                // Only the sky kick moves the fighter: Vy 185 peaks near 36 units while it travels
                // 115 units per second forward, and it ends when Physics detects the landing.
                f.Vy = 185; f.Y = 0.5f; f.Vx = f.Face * 115;
            }
            else f.Vx = 0;
            Burst(f.X, Ground - f.Y - 30, f.D.Trim, 6);
            ArcadeSound.Play("bonus");
        }

        /// <summary>
        /// Advances one fighter. It runs movement and landing, clamping and friction, facing, and
        /// then the act's timed attack windows, with o as the target.
        /// </summary>
        private void Physics(Fighter f, Fighter o, float dt)
        {
            f.T += dt;
            // The launched loser is a cartoon: a clean parabola over the ring.
            if (f.A == Act.Fly)
            {
                // The launched fighter skips gravity, the ring clamp and attack logic, so it can
                // leave the screen.
                f.Vy -= 282 * dt;
                f.Y += f.Vy * dt;
                f.X += f.Vx * dt;
                f.Spin += dt;
                return;
            }
            // Integrates when the fighter is off the ground or has upward speed, then snaps to the
            // ground at the same 0.01 threshold Grounded uses.
            if (!f.Grounded || f.Vy > 0)
            {
                f.Vy -= Gravity * dt;
                f.Y += f.Vy * dt;
                if (f.Y <= 0.01f)
                {
                    f.Y = 0; f.Vy = 0;
                    // Landing ends jumps, air kicks and the sky kick special. Grounded kicks and
                    // other acts keep their own timers.
                    if (f.A == Act.Jump || (f.A == Act.Kick && f.Air) || (f.A == Act.Special && f.D.Special == 3))
                    { f.A = Act.Idle; f.T = 0; f.Vx = 0; }
                    if (f.A == Act.Down) f.Vx = 0;
                }
            }
            // 12–148 keeps the body inside the 160-pixel-wide screen. Separate uses the same
            // limits.
            f.X = Mathf.Clamp(f.X + f.Vx * dt, 12, 148);
            if (f.Grounded && (f.A == Act.Hurt || f.A == Act.Block || f.A == Act.Down || f.A == Act.Daze || f.A == Act.Win))
                f.Vx = Mathf.MoveTowards(f.Vx, 0, 320 * dt);
            // Idle and blocking fighters turn to face the foe, except during Finish, where Tick
            // sets the player's facing itself.
            if (f.Grounded && Free(f) && f.A != Act.Walk && _phase != Phase.Finish) f.Face = o.X > f.X ? 1 : -1;
            if (f.Grounded && f.A == Act.Walk) f.Face = o.X > f.X ? 1 : -1;

            switch (f.A)
            {
                case Act.Punch:
                    // The punch is active from 0.06 to 0.15 s with reach 13, 6 damage, 0.24 s stun
                    // and 44 push, and it recovers at 0.30 s. TryHit runs every frame of the
                    // window, but Connected limits it to one hit.
                    if (f.T > 0.06f && f.T < 0.15f) TryHit(f, o, 13, 6f, 0.24f, 44);
                    if (f.T > 0.30f) f.A = Act.Idle;
                    break;
                case Act.Kick:
                    // A grounded kick is active from 0.12 to 0.22 s and ends at 0.45 s. An air
                    // kick stays active until 0.50 s and ends only on landing.
                    if (f.T > 0.12f && f.T < (f.Air ? 0.50f : 0.22f)) TryHit(f, o, 20, 9f, 0.34f, 70);
                    if (!f.Air && f.T > 0.45f) f.A = Act.Idle;
                    break;
                case Act.Special:
                    switch (f.D.Special)
                    {
                        case 0: // pill toss: a thrown shot
                            // Connected is reused as a "thrown" flag, so exactly one pill leaves
                            // at 0.15 s: 14 units ahead, at height 32, moving 130 units per
                            // second.
                            if (!f.Connected && f.T > 0.15f)
                            {
                                f.Connected = true;
                                _pills.Add(new Pill { X = f.X + f.Face * 14f, Y = 32f, Vx = f.Face * 130f, Owner = f });
                                ArcadeSound.Play("shoot");
                            }
                            if (f.T > 0.45f) f.A = Act.Idle;
                            break;
                        case 1: // bull rush: heavy charge
                            // Charges at 180 units per second between 0.1 and 0.55 s, about 81
                            // units of travel, with a single hit. Physics has already moved X with
                            // the old velocity this frame, so the new speed applies from the next
                            // frame.
                            if (f.T > 0.1f && f.T < 0.55f) { f.Vx = f.Face * 180; TryHit(f, o, 8, 14f, 0.45f, 110); }
                            else f.Vx = 0;
                            if (f.T > 0.7f) f.A = Act.Idle;
                            break;
                        case 2: // flurry: three rapid light jabs
                            // Splits the move into three jab windows starting at 0, 0.16 and 0.30
                            // s. Index 3 means the flurry is past its last jab.
                            int hit = f.T < 0.16f ? 0 : f.T < 0.30f ? 1 : f.T < 0.44f ? 2 : 3;
                            // When the index reaches Hits, the jab re-arms. At T = 0.2 the index
                            // is 1 and Hits is 1 after the first jab, so Connected clears and Hits
                            // becomes 2, letting each of the three jabs land once.
                            if (hit < 3 && hit >= f.Hits) { f.Connected = false; f.Hits = hit + 1; }
                            if (hit < 3) TryHit(f, o, 16, 5.5f, 0.20f, 22);
                            if (f.T > 0.60f) f.A = Act.Idle;
                            break;
                        case 3: // sky kick: quick air strike
                            // Live from 0.08 s until landing, but still a single hit.
                            if (f.T > 0.08f) TryHit(f, o, 17, 13, 0.45f, 100);
                            break;
                    }
                    break;
                case Act.Hurt:
                    // Hurt lasts for the stun time given by Land and never ends in the air.
                    if (f.T > f.Stun && f.Grounded) f.A = Act.Idle;
                    break;
                case Act.Block:
                    // The CPU leaves a block when its timer expires. The player leaves through
                    // Control by releasing down.
                    if (f.Cpu && f.BlockFor <= 0) f.A = Act.Idle;
                    break;
            }
            // Meter is added in Land and spent in DoSpecial, and this clamp keeps it within 0–100.
            f.Meter = Mathf.Clamp(f.Meter, 0, 100);
        }

        private void TryHit(Fighter a, Fighter b, float reach, float dmg, float stun, float push)
        {
            // Knocked-down or launched fighters cannot be hit.
            if (a.Connected || b.A == Act.Down || b.A == Act.Fly) return;
            // Distance measured in the attacker's facing direction. A punch with reach 13 hits
            // from 2 units behind up to 33 ahead.
            float ahead = (b.X - a.X) * a.Face;
            // Behind counts a touch so extreme close quarters still connect.
            if (ahead < -2f || ahead > 20 + reach) return;
            // The vertical limit lets jumps clear ground strikes and keeps air kicks from hitting
            // a target far below.
            if (Mathf.Abs(a.Y - b.Y) > 32) return;
            a.Connected = true;
            // The spark is placed half a reach beyond the body's edge, at chest height.
            Land(a, b, dmg, stun, push, a.X + a.Face * (Half + reach * 0.5f), Ground - a.Y - 30);
        }

        private void Land(Fighter a, Fighter b, float dmg, float stun, float push, float hx, float hy)
        {
            // Blocking only works if you're actually facing them, and grounded.
            bool squared = (a.X > b.X ? 1 : -1) == b.Face;
            if (b.A == Act.Block && squared && b.Grounded)
            {
                // A block always chips exactly 1 HP, ignoring damage and Power, pushes back at 70%
                // strength and gives the blocker 5 meter.
                b.Hp -= 1;
                b.Vx = a.Face * push * 0.7f;
                b.Meter += 5;
                Burst(hx, hy, Pix.C(170, 180, 200), 4);
                ArcadeSound.Play("drop");
                if (b.Hp <= 0) b.Hp = 1; // a block can never be the KO
                return;
            }
            // Power scales the base damage: BRICK's kick does 9 × 1.3 = 11.7.
            dmg *= a.D.Power;
            b.Hp = Mathf.Max(0, b.Hp - dmg);
            b.A = Act.Hurt; b.T = 0; b.Stun = stun;
            b.Vx = a.Face * push;
            // An airborne victim is popped upward at 90 or more.
            if (!b.Grounded) b.Vy = Mathf.Max(b.Vy, 90);
            // The attacker gains 1.3× and the victim 0.6× the damage dealt. An 11.7 hit gives
            // 15.21 and 7.02 meter.
            a.Meter += dmg * 1.3f;
            b.Meter += dmg * 0.6f;
            // Only the player's hits score: 10 points per damage, truncated, so 11.7 scores 117.
            if (!a.Cpu) Score += (int)(dmg * 10);
            Burst(hx, hy, Pix.C(255, 230, 120), 7);
            _shake = 0.12f;
            ArcadeSound.Play("hit");
        }

        private void Pills(float dt)
        {
            // Iterates backwards so removing a pill does not skip the next one.
            for (int i = _pills.Count - 1; i >= 0; i--)
            {
                Pill p = _pills[i];
                p.X += p.Vx * dt;
                p.T += dt;
                // Removed once fully past either screen edge.
                if (p.X < -6 || p.X > 166) { _pills.RemoveAt(i); continue; }
                Fighter o = p.Owner == _you ? _cpu : _you;
                // Hits when within 13 units horizontally and when the pill's fixed height of 32 is
                // inside the body's span from Y to Y + 45. A fighter jumping above 32 lets it pass
                // underneath.
                if (o.A != Act.Down && o.A != Act.Fly && Mathf.Abs(p.X - o.X) < 13 && p.Y >= o.Y && p.Y <= o.Y + 45)
                {
                    // Goes through Land with the owner as attacker, so the hit can be blocked and
                    // gets the owner's Power and meter.
                    Land(p.Owner, o, 12, 0.4f, 60, p.X, Ground - p.Y);
                    _pills.RemoveAt(i);
                }
            }
        }

        private void Separate()
        {
            float gap = _cpu.X - _you.X;
            // Only acts when bodies are closer than 20 units and roughly level. A jump over the
            // foe is not pushed.
            if (Mathf.Abs(gap) >= 20 || Mathf.Abs(_you.Y - _cpu.Y) > 34) return;
            // Each fighter moves half the overlap: at a gap of 14 each moves 3. At a gap of 0 the
            // CPU goes right and the player left.
            float push = (20f - Mathf.Abs(gap)) * 0.5f * (gap >= 0 ? 1 : -1);
            _you.X = Mathf.Clamp(_you.X - push, 12, 148);
            _cpu.X = Mathf.Clamp(_cpu.X + push, 12, 148);
        }

        private void Ai(Fighter c, Fighter p, float dt)
        {
            // While a reaction block is held, nothing else is decided. The AI re-enters Block if
            // something knocked it out of a free state.
            if (c.BlockFor > 0)
            {
                c.BlockFor -= dt;
                if (Free(c) && c.Grounded) { c.A = Act.Block; c.Vx = 0; }
                return;
            }
            if (!c.Grounded || !Free(c)) return;

            int d = Difficulty;
            float dist = Mathf.Abs(p.X - c.X);
            // A threat is an attack the player started under 0.12 s ago and within 56 units, or a
            // pill toss from any distance.
            bool threat = (p.A == Act.Punch || p.A == Act.Kick || p.A == Act.Special)
                          && p.T < 0.12f
                          && (dist < 56 || (p.A == Act.Special && p.D.Special == 0));
            bool pill = false;
            foreach (Pill pl in _pills)
                if (pl.Owner == p && Mathf.Abs(pl.X - c.X) < 55) pill = true;

            // Reacted latches so each threat gets one block roll, not one per frame, and clears
            // once no threat remains.
            if ((threat || pill) && !c.Reacted)
            {
                c.Reacted = true;
                // Block chance is 0.18 + 0.09 × Difficulty, capped at 0.80: 0.27 on the first
                // stage and 0.80 from Difficulty 7 on.
                if (Rng.NextDouble() < Mathf.Min(0.80f, 0.18f + 0.09f * d))
                {
                    c.BlockFor = 0.38f;
                    c.A = Act.Block;
                    c.Vx = 0;
                    return;
                }
            }
            if (!threat && !pill) c.Reacted = false;
            // Drops a block left over from an expired hold before choosing a new move.
            if (c.A == Act.Block) c.A = Act.Idle;

            c.Think -= dt;
            if (c.Think <= 0)
            {
                // Base think time is 0.42 − 0.04 × Difficulty, at least 0.10, scaled randomly by
                // 0.6–1.4. At Difficulty 1 it waits 0.228–0.532 s.
                c.Think = Mathf.Max(0.10f, 0.42f - 0.04f * d) * (0.6f + (float)Rng.NextDouble() * 0.8f);
                double r = Rng.NextDouble();
                // The same roll r drives every choice below. A melee special is only tried within
                // 65 units, and a pill toss at any range.
                if (c.Meter >= 50 && r < 0.22f + 0.03f * d && (c.D.Special == 0 || dist < 65))
                {
                    DoSpecial(c);
                    return;
                }
                // Close in: 50% punch, 30% kick and 20% back off. A failed special roll can still
                // fall into these.
                if (dist < 33)
                {
                    if (r < 0.5) { Attack(c, Act.Punch); return; }
                    if (r < 0.8f) { Attack(c, Act.Kick); return; }
                    c.AiMove = -1;
                }
                else if (dist < 58)
                {
                    if (r < 0.3f) { Attack(c, Act.Kick); return; }
                    // Hops forward at walk speed, with the same launch as the player's jump.
                    if (r < 0.4f) { c.A = Act.Jump; c.T = 0; c.Vy = 205; c.Y = 0.5f; c.Vx = c.Face * c.D.Speed; return; }
                    // Middle range: 30% kick, 10% jump, 45% advance and 15% hold still.
                    c.AiMove = r < 0.85f ? 1 : 0;
                }
                else
                {
                    c.AiMove = r < 0.85f ? 1 : 0;
                }
            }
            // The stored move is reapplied every frame between decisions. Face is refreshed in
            // Physics, so advance and retreat follow the player, and retreat is at 80% speed.
            c.Vx = c.AiMove * c.Face * c.D.Speed * (c.AiMove < 0 ? 0.8f : 1f);
            c.A = c.AiMove == 0 ? Act.Idle : Act.Walk;
        }

        /// <summary>
        /// Jitters each spark a few pixels. A negative start time of up to 0.05 s delays its
        /// appearance, since Draw skips sparks with T &lt; 0.
        /// </summary>
        private void Burst(float x, float y, Color32 c, int n)
        {
            for (int i = 0; i < n; i++)
                _sparks.Add(new Spark { X = x + Rng.Next(-3, 4), Y = y + Rng.Next(-3, 4), C = c,
                                        T = -(float)Rng.NextDouble() * 0.05f });
        }

        // ---- drawing ------------------------------------------------------

        private void B(Fighter f, float fx, float fy, float ux, float uy, float w, float h, Color32 c)
        {
            // Boxes are given in body units from the feet, with ux forward and uy up. Facing left
            // mirrors the box around fx: with S = 3, ux = 2 and w = 6 it spans fx − 24 to fx − 6.
            float x = f.Face > 0 ? fx + ux * S : fx - (ux + w) * S;
            float y = fy - (uy + h) * S;
            Pix.Rect(Mathf.RoundToInt(x + _ox), Mathf.RoundToInt(y), Mathf.RoundToInt(w * S), Mathf.RoundToInt(h * S), c);
        }

        /// <summary>
        /// Horizontal shake offset chosen once per Draw frame and applied to every fighter box,
        /// shadow, pill and star.
        /// </summary>
        private float _ox;

        private void DrawFighter(Fighter f, float fx, float fy)
        {
            Def d = f.D;
            Color32 skin = d.Skin;
            // Darker tint of the skin color, used for the back strip.
            Color32 shade = Pix.Shade(d.Skin, 0.8f);
            Color32 eye = Pix.C(25, 25, 30);
            // Idle and blocking fighters bob half a unit, switching with the sign of a sine.
            float up = f.A == Act.Idle || f.A == Act.Block ? (Mathf.Sin(_anim * 6) > 0 ? 0.5f : 0f) : 0;
            // The top flashes white for the first 0.08 s of each hit.
            Color32 top = f.A == Act.Hurt && f.T < 0.08f ? Pix.C(255, 255, 255) : d.Top;

            // Down and out, sprawled on the grass.
            if (f.A == Act.Down)
            {
                // Lies flat, drawn back-to-front from the feet at −8 to the hair at 7, all at
                // ground level.
                B(f, fx, fy, -8, 0, 6, 2, d.Legs);
                B(f, fx, fy, -9, 0, 1, 2, eye);
                B(f, fx, fy, -2, 0, 6, 3, top);
                B(f, fx, fy, 4, 0, 4, 3, skin);
                B(f, fx, fy, 7, 0, 1, 3, d.Hair);
                return;
            }
            // Launched: tumbling between a flat and an upright frame.
            if (f.A == Act.Fly)
            {
                // Switches between the flat and upright frame every 1/14 s of Spin.
                if ((int)(f.Spin * 14) % 2 == 0)
                {
                    B(f, fx, fy, -8, 4, 6, 2, d.Legs);
                    B(f, fx, fy, -2, 4, 6, 3, top);
                    B(f, fx, fy, 4, 4, 4, 3, skin);
                }
                else
                {
                    B(f, fx, fy, -2, 0, 2, 6, d.Legs);
                    B(f, fx, fy, -2, 6, 3, 6, top);
                    B(f, fx, fy, -2, 12, 3, 3, skin);
                }
                return;
            }

            // Leans back when hurt or dazed, and forward 1.5 units during the bull-rush charge.
            float torso = f.A == Act.Hurt || f.A == Act.Daze ? -1f : f.A == Act.Special && d.Special == 1 && f.T > 0.1f ? 1.5f : 0;
            // A daze overrides the lean with a side-to-side sway.
            if (f.A == Act.Daze) torso = Mathf.Sin(_anim * 5) * 1.2f;

            // Legs
            if (f.A == Act.Jump || (!f.Grounded && f.A != Act.Kick && f.A != Act.Special))
            {
                // Airborne legs are drawn tucked, unless the fighter is kicking or in a special.
                B(f, fx, fy, -2, 2, 2, 4, d.Legs);
                B(f, fx, fy, 1, 3, 2, 3, d.Legs);
                B(f, fx, fy, -2, 2, 2, 1, eye);
                B(f, fx, fy, 1, 3, 2, 1, eye);
            }
            else if (f.A == Act.Kick || (f.A == Act.Special && d.Special == 3))
            {
                // The sky kick always shows the leg out. A normal kick shows it between 0.1 s and
                // 0.30 s on the ground, or until 0.50 s in the air.
                bool ext = f.A == Act.Special || (f.T > 0.1f && f.T < (f.Air ? 0.50f : 0.30f));
                B(f, fx, fy, -3, 0, 2, 6, d.Legs);
                B(f, fx, fy, -3, 0, 2, 1, eye);
                if (ext)
                {
                    B(f, fx, fy, 0, 5, 9, 2, d.Legs);
                    B(f, fx, fy, 9, 4, 2, 3, eye);
                }
                else
                {
                    B(f, fx, fy, 1, 3, 2, 3, d.Legs);
                    B(f, fx, fy, 2, 5, 3, 1, d.Legs);
                }
            }
            else
            {
                // Walking swaps the legs one unit forward and back.
                float step = f.A == Act.Walk ? (Mathf.Sin(_anim * 14) > 0 ? 1f : -1f) : 0f;
                B(f, fx, fy, -3 + step, 0, 2, 6, d.Legs);
                B(f, fx, fy, 1 - step, 0, 2, 6, d.Legs);
                B(f, fx, fy, -3 + step, 0, 2, 1, eye);
                B(f, fx, fy, 1 - step, 0, 3, 1, eye);
            }

            B(f, fx, fy, -2 + torso, 6 + up, 5, 5, top);
            B(f, fx, fy, -2 + torso, 6 + up, 5, 1, d.Trim);
            // The head shifts 1.3 times the torso lean so a lean reads as a tilt.
            B(f, fx, fy, -1 + torso * 1.3f, 11 + up, 4, 4, skin);
            B(f, fx, fy, -1 + torso * 1.3f, 14 + up, 4, 1, d.Hair);
            B(f, fx, fy, -2 + torso * 1.3f, 12 + up, 1, 3, d.Hair);
            // Eyes show white when dazed or down.
            if (f.A == Act.Daze || f.A == Act.Down) B(f, fx, fy, 2 + torso * 1.3f, 13 + up, 1, 1, Pix.C(255, 255, 255));
            else B(f, fx, fy, 2 + torso * 1.3f, 13 + up, 1, 1, Pix.C(15, 15, 20));
            // Shaded back.
            B(f, fx, fy, -3 + torso, 7 + up, 1, 4, shade);

            // Arms
            switch (f.A)
            {
                case Act.Punch:
                    // The fist shows extended from 0.05 to 0.20 s.
                    bool ext = f.T > 0.05f && f.T < 0.20f;
                    // The Air flag, set by the finishing blow, draws a raised fist.
                    if (f.Air)
                    {
                        B(f, fx, fy, 2 + torso, 10, 2, 6, skin);
                        B(f, fx, fy, 2 + torso, 16, 2, 2, d.Trim);
                    }
                    else if (ext)
                    {
                        B(f, fx, fy, 2 + torso, 9 + up, 6, 1, skin);
                        B(f, fx, fy, 8 + torso, 8 + up, 2, 2, d.Trim);
                    }
                    else
                    {
                        B(f, fx, fy, 2 + torso, 9 + up, 2, 1, skin);
                        B(f, fx, fy, 3 + torso, 9 + up, 2, 2, d.Trim);
                    }
                    break;
                case Act.Special:
                    if (d.Special == 2) // flurry: rapid alternating jabs
                    {
                        bool a1 = (int)(f.T * 14) % 2 == 0;
                        B(f, fx, fy, 2 + torso, (a1 ? 10 : 8) + up, 6, 1, skin);
                        B(f, fx, fy, 8 + torso, (a1 ? 9 : 7) + up, 2, 2, d.Trim);
                    }
                    else if (d.Special == 0) // pill toss: arms cradle the throw
                    {
                        B(f, fx, fy, 2 + torso, 10 + up, 4, 1, skin);
                        B(f, fx, fy, 6 + torso, 10 + up, 1, 1, skin);
                    }
                    else if (d.Special == 1) // bull rush: heads down, charging
                    {
                        B(f, fx, fy, 2 + torso, 8 + up, 3, 2, top);
                        // Speed lines trail behind during the same 0.1–0.55 s charge window
                        // Physics uses.
                        if (f.T > 0.1f && f.T < 0.55f)
                            for (int i = 0; i < 3; i++) B(f, fx, fy, -6 - i * 3, 5 + i * 3, 2, 0.5f, Pix.C(200, 200, 220));
                    }
                    else
                    {
                        B(f, fx, fy, 2 + torso, 9 + up, 2, 1, skin);
                        B(f, fx, fy, 3 + torso, 9 + up, 2, 2, d.Trim);
                    }
                    break;
                case Act.Block:
                    // Two upright trim strips in front of the body as the guard.
                    B(f, fx, fy, 2 + torso, 8 + up, 1, 6, d.Trim);
                    B(f, fx, fy, 3 + torso, 9 + up, 1, 5, d.Trim);
                    break;
                case Act.Win:
                    B(f, fx, fy, 2 + torso, 11 + up, 1, 5, skin);
                    B(f, fx, fy, 2 + torso, 16 + up, 2, 2, d.Trim);
                    break;
                case Act.Hurt:
                case Act.Daze:
                    B(f, fx, fy, 1 + torso, 10 + up, 2, 1, skin);
                    B(f, fx, fy, 3 + torso, 11 + up, 1, 2, skin);
                    break;
                default:
                    B(f, fx, fy, 2 + torso, 9 + up, 2, 1, skin);
                    B(f, fx, fy, 3 + torso, 9 + up, 2, 2, d.Trim);
                    break;
            }

            // Dizzy stars.
            if (f.A == Act.Daze)
                for (int i = 0; i < 3; i++)
                {
                    // Three stars spaced 2.1 radians apart orbit the head four radians per second.
                    float a = _anim * 4 + i * 2.1f;
                    Pix.Dot(Mathf.RoundToInt(fx + _ox + Mathf.Cos(a) * 4 * S),
                            Mathf.RoundToInt(fy - 16.5f * S + Mathf.Sin(a) * S), Pix.C(255, 230, 120));
                }
        }

        private void DrawStage()
        {
            // Moonlit sky.
            for (int y = 0; y < 200; y++)
            {
                // Vertical gradient over the 200-row screen, brightening toward the bottom.
                float t = y / 200f;
                Pix.Rect(0, y, 160, 1, Pix.C((int)(18 + 30 * t), (int)(16 + 18 * t), (int)(40 + 22 * t)));
            }
            // Moon.
            for (int dy = -7; dy <= 7; dy++)
                for (int dx = -7; dx <= 7; dx++)
                    if (dx * dx + dy * dy <= 49) Pix.Dot(128 + dx, 44 + dy, Pix.C(235, 230, 200));

            // Skyline.
            int[] buildingX = { 0, 22, 36, 60, 84, 104, 126, 148 };
            for (int i = 0; i < buildingX.Length; i++)
            {
                // Heights range 22–39: building 1 is 22 + 37 % 18 = 23, and building 2 is 22 + 74
                // % 18 = 24.
                int h = 22 + (i * 37) % 18;
                int x0 = buildingX[i];
                // Each building is 20 wide with its base at row 130, behind the fence.
                Pix.Rect(x0, 130 - h, 20, h, Pix.C(26, 22, 40));
                // A lit window here and there.
                if ((i * 7) % 3 == 0) Pix.Rect(x0 + 6, 136 - h, 3, 3, Pix.C(240, 200, 110));
            }
            // Wooden fence behind the ring.
            for (int x = 0; x < 160; x += 7) Pix.Rect(x, 128, 6, 50, Pix.C(92, 64, 44));
            Pix.Rect(0, 136, 160, 2, Pix.C(70, 48, 32));
            Pix.Rect(0, 160, 160, 2, Pix.C(70, 48, 32));
            // Fairy lights strung along the front.
            for (int x = 2; x < 160; x += 6)
            {
                // The string sags up to 8 pixels in the middle following a half sine. Bulb colors
                // cycle through three colors by index.
                int y = 116 + (int)(Mathf.Sin(x / 160f * 3.1415927f) * 8f);
                Pix.Dot(x, y, x / 6 % 3 == 0 ? Pix.C(255, 200, 90) : x / 6 % 3 == 1 ? Pix.C(255, 110, 120) : Pix.C(120, 220, 255));
                Pix.Dot(x + 3, y + 1, Pix.C(60, 50, 50));
            }
            // Ground.
            Pix.Rect(0, 178, 160, 22, Pix.C(46, 62, 38));
            // Scattered grass specks on three rows, offset so they do not line up.
            for (int x = 0; x < 160; x += 5) Pix.Dot(x + (x / 5 % 3), 182 + (x % 3) * 4, Pix.C(60, 82, 48));
            Pix.Rect(0, 178, 160, 1, Pix.C(70, 96, 56));
        }

        private void DrawBars()
        {
            Bar(4, _you, false);
            Bar(92, _cpu, true);
            // Rounded up, so 12.3 s shows as 13, and clamped so it never shows a negative time.
            string t = Mathf.CeilToInt(Mathf.Max(0, _timer)).ToString();
            Pix.TextC(4, t, Pix.C(255, 255, 255), 2);
            Pix.TextC(192, "SCORE " + Score, Pix.C(255, 220, 120));
        }

        private void Bar(int x, Fighter f, bool right)
        {
            Pix.Rect(x, 4, 64, 6, Pix.C(60, 20, 20));
            // Fill width is the health fraction of 62 pixels: 45 of 90 HP gives 31.
            int w = Mathf.RoundToInt(62 * Mathf.Clamp01(f.Hp / f.D.Hp));
            // The bar turns red at 30% health or below.
            Color32 c = f.Hp / f.D.Hp > 0.3f ? Pix.C(250, 210, 70) : Pix.C(250, 90, 60);
            // The right-hand bar is anchored at its right edge so it empties toward the middle.
            Pix.Rect(right ? x + 63 - w : x + 1, 5, w, 4, c);
            Pix.Frame(x, 4, 64, 6, Pix.C(200, 200, 210));
            // Special meter.
            int ww = Mathf.RoundToInt(62 * Mathf.Clamp01(f.Meter / 100));
            Pix.Rect(x, 12, 64, 3, Pix.C(20, 20, 50));
            // The meter turns bright once it reaches 50, the cost of one special.
            Pix.Rect(right ? x + 63 - ww : x + 1, 13, ww, 1, f.Meter >= 50 ? Pix.C(120, 220, 255) : Pix.C(70, 110, 180));
            Pix.Text(right ? x + 64 - Pix.TextWidth(f.D.Name) : x, 17, f.D.Name, Pix.C(230, 230, 240));
            // Round pips.
            for (int i = 0; i < 2; i++)
                Pix.Rect(right ? x + 2 + i * 6 : x + 58 - i * 6, 18, 4, 4,
                         i < f.Wins ? Pix.C(255, 200, 80) : Pix.C(50, 50, 70));
        }

        public override void Draw()
        {
            if (_phase == Phase.Select) { DrawSelect(); return; }
            // The offset is picked once per frame so the stage, fighters, pills and sparks shake
            // together.
            _ox = _shake > 0 ? Rng.Next(-1, 2) : 0f;
            DrawStage();

            // The player is drawn in front while attacking, and otherwise the CPU is drawn in
            // front.
            bool youFront = _you.A == Act.Punch || _you.A == Act.Kick || _you.A == Act.Special;
            Fighter back = youFront ? _cpu : _you;
            Fighter front = youFront ? _you : _cpu;

            // Shadows, then the pair, back first.
            foreach (Fighter f in new[] { back, front })
            {
                // The shadow shrinks with height, 24 minus Y / 5 with a minimum of 8: at Y = 40 it
                // is 16 wide.
                int sw = Mathf.Max(8, 24 - (int)(f.Y / 5f));
                Pix.Rect(Mathf.RoundToInt(f.X - sw / 2f + _ox), 178, sw, 2, Pix.C(30, 40, 26));
                DrawFighter(f, f.X, Ground - f.Y);
            }

            foreach (Pill p in _pills)
            {
                int px = Mathf.RoundToInt(p.X + _ox), py = Mathf.RoundToInt(Ground - p.Y);
                // Simple spinning pill.
                if ((int)(p.T * 16) % 2 == 0)
                {
                    Pix.Rect(px - 3, py - 1, 3, 3, p.Owner.D.Trim);
                    Pix.Rect(px, py - 1, 3, 3, Pix.C(255, 255, 255));
                }
                else
                {
                    Pix.Rect(px - 1, py - 3, 3, 3, p.Owner.D.Trim);
                    Pix.Rect(px - 1, py, 3, 3, Pix.C(255, 255, 255));
                }
            }
            foreach (Spark s in _sparks)
            {
                // Sparks still in their delay window are not drawn yet.
                if (s.T < 0) continue;
                // Four dots spread one pixel further every 1/16 s while the color fades as 1 − 3T.
                int r = 1 + (int)(s.T * 16);
                Color32 c = Pix.Shade(s.C, 1f - s.T * 3);
                Pix.Dot((int)s.X - r, (int)s.Y, c); Pix.Dot((int)s.X + r, (int)s.Y, c);
                Pix.Dot((int)s.X, (int)s.Y - r, c); Pix.Dot((int)s.X, (int)s.Y + r, c);
            }

            DrawBars();

            switch (_phase)
            {
                case Phase.Intro:
                    Pix.TextC(70, _pt < 1f ? "ROUND " + _round : "FIGHT!", _pt < 1f ? Pix.C(255, 255, 255) : Pix.C(255, 90, 80), 3);
                    if (_pt < 1f)
                        Pix.TextC(94, _you.D.Name + "  VS  " + _cpu.D.Name, Pix.C(200, 200, 220));
                    break;
                case Phase.KO:
                case Phase.Finish:
                case Phase.Result:
                    // During Finish, "FINISH IT!" blinks until the window is resolved.
                    if (_phase != Phase.Finish || (int)(_anim * 4) % 2 == 0 || _finished)
                        Pix.TextC(64, _banner, _banner == "YOU LOSE" || _banner == "K.O." ? Pix.C(255, 90, 80) : Pix.C(255, 220, 90), 3);
                    if (!string.IsNullOrEmpty(_banner2)) Pix.TextC(88, _banner2, Pix.C(230, 230, 240));
                    break;
                case Phase.Champion:
                    Pix.Banner(60, Pix.C(255, 200, 80),
                        ("CHAMPION!", Pix.C(255, 220, 90)),
                        ("+5000", Pix.C(255, 255, 255)),
                        ("THEY WANT A REMATCH", Pix.C(200, 200, 220)),
                        ("TOUGHER NOW", Pix.C(255, 120, 100)));
                    break;
            }
        }

        private void DrawSelect()
        {
            Pix.Clear(Pix.C(16, 12, 26));
            Pix.TextC(6, "TURF FIGHT", Pix.C(255, 90, 80), 3);
            Pix.TextC(28, "PICK YOUR FIGHTER", Pix.C(220, 220, 235));

            for (int i = 0; i < Roster.Length; i++)
            {
                Def d = Roster[i];
                // Two 72-pixel cards per row, 76 pixels apart.
                int cx = 6 + (i % 2) * 76;
                int cy = 38 + (i / 2) * 76;
                bool sel = i == _pick;
                Pix.Rect(cx, cy, 72, 72, sel ? Pix.C(46, 34, 66) : Pix.C(28, 24, 40));
                Pix.Frame(cx, cy, 72, 72, sel ? Pix.C(255, 200, 80) : Pix.C(70, 70, 90));

                // The fighter, drawn smaller and in a stance.
                Fighter pose = new Fighter { D = d, Face = 1, A = sel ? Act.Win : Act.Idle };
                // Clears any shake left from the last fight, since DrawFighter adds _ox.
                _ox = 0;
                // DrawFighter and B read S, so the portrait scale is set just for this call and
                // the fight scale of 3 is restored afterward.
                S = 2f;
                DrawFighter(pose, cx + 22, cy + 44);
                S = 3f;

                Pix.Text(cx + 40, cy + 8, d.Name, sel ? Pix.C(255, 255, 255) : Pix.C(190, 190, 205));
                StatRow(cx + 40, cy + 18, "SPD", d.Spd, d.Trim);
                StatRow(cx + 40, cy + 26, "PWR", d.Pwr, d.Trim);
                // The "HP" row shows the Tough rating, not the Hp value.
                StatRow(cx + 40, cy + 34, "HP", d.Tough, d.Trim);
                Pix.Text(cx + 4, cy + 50, d.Move, Pix.C(160, 200, 255));
                Pix.Text(cx + 4, cy + 60, "DOWN+SPACE", Pix.C(110, 110, 140));
            }

            // The prompt is visible for the first 0.65 s of each second.
            if (_anim % 1f < 0.65f) Pix.TextC(192, "ARROWS PICK  SPACE FIGHT", Pix.C(255, 220, 120));
        }

        /// <summary>
        /// Five pips, with the first n filled in the fighter's trim color.
        /// </summary>
        private static void StatRow(int x, int y, string label, int n, Color32 c)
        {
            Pix.Text(x, y, label, Pix.C(150, 150, 170));
            for (int i = 0; i < 5; i++)
                Pix.Rect(x + 13 + i * 3, y + 1, 2, 3, i < n ? c : Pix.C(55, 55, 70));
        }
    }
}
