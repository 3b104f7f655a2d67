/*
 * Builds and runs two sit-down table games: chess against Jim, and four-seat poker against Jim,
 * Marcus and Tony. The model builders make each table from collider-less primitives under a single
 * box collider. TryUseChess or TryUsePoker seats the player through Open, which freezes movement
 * and seats the non-player characters. From then on, Update and DrawGui drive ChessTick or
 * PokerTick and the screen drawing until Close stands everyone up. All state is held in static
 * fields, so only one table is in use at a time, and the chess position, Jim's level and the
 * record outlast leaving the table. Save and Restore carry only the level and the record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;
using S1API.Money;
using UnityEngine;
using ZenroLix;
namespace GameRoom
{
    /// <summary>
    /// Chess with Jim and poker night. Interact with the table, you sit at it and the game is drawn
    /// on screen: chess fills the screen, poker runs in a panel along the bottom with Jim, Marcus and
    /// Tony seated around the table.
    /// </summary>
    internal static class TableGames
    {
        /// <summary>
        /// Name registered with the player camera as an active UI element while chess is open, and
        /// removed again by that name in Close.
        /// </summary>
        private const string UiName = "GameRoom_TableGame";
        private enum Kind { None, Chess, Poker }
        /// <summary>
        /// Which game is open; None means nobody is seated, and IsOpen is derived from it.
        /// </summary>
        private static Kind _kind = Kind.None;
        /// <summary>
        /// The placed table the player sat at. Update closes the game when its object is gone, and
        /// OnPickedUp compares against it.
        /// </summary>
        private static Placement.Placed _table;
        /// <summary>
        /// Unscaled time of sitting down, used for the 0.3 s window in which Escape is ignored by
        /// both ticks.
        /// </summary>
        private static float _openedAt;
        private static ChessGame _chess = new ChessGame();
        /// <summary>
        /// Jim's search level, kept between 1 and 6 by FinishChess and Restore and passed to
        /// BestMove.
        /// </summary>
        private static int _jimLevel = 1;
        private static readonly int[] _record = new int[3];   // won, lost, drawn
        /// <summary>
        /// Board index of the player's selected piece, or -1 when nothing is selected.
        /// </summary>
        private static int _sel = -1;
        /// <summary>
        /// From and to squares of the most recent move, highlighted on the board; -1 when no move
        /// has been played yet.
        /// </summary>
        private static int _lastFrom = -1, _lastTo = -1;
        /// <summary>
        /// Legal moves for the side to move, refreshed after every move so the drawing and click
        /// handling don't regenerate them each frame.
        /// </summary>
        private static List<ChessGame.Move> _legal = new List<ChessGame.Move>();
        /// <summary>
        /// Jim's background search. Null means no search is running; ChessTick starts one when it
        /// is Jim's turn and consumes it when it finishes.
        /// </summary>
        private static Task<ChessGame.Move> _think;
        private static float _thinkStarted;
        /// <summary>
        /// Result text from ChessGame.Result, or "resigned"; null while the game is still in
        /// progress.
        /// </summary>
        private static string _result;
        private static string _jimSays = "";
        /// <summary>
        /// Shared random source for Jim's remarks and for seeding each search. It is only touched
        /// on the main thread.
        /// </summary>
        private static readonly System.Random Rng = new System.Random();
        /// <summary>
        /// Cache of generated piece textures keyed by the signed piece code, so white and black
        /// versions of a piece are stored separately.
        /// </summary>
        private static readonly Dictionary<int, Texture2D> PieceTex = new Dictionary<int, Texture2D>();
        private static readonly string[] JimLines =
        {
            "Your move.", "Interesting.", "I've seen that one before.", "Bold.", "Let's see where this goes.",
            "Careful now.", "Hm.", "You're thinking too hard.", "Not bad.", "I'll allow it."
        };

        // Poker
        private enum PokerMode { Stakes, Playing, Busted }
        /// <summary>
        /// Stakes shows the buy-in panel, Playing runs hands, and Busted shows the panel again
        /// after the player's chips reach zero.
        /// </summary>
        private static PokerMode _pokerMode;
        private static PokerGame _poker;
        /// <summary>
        /// The stake the player bought in with, reused as the amount an AI seat is topped up to
        /// when it runs dry.
        /// </summary>
        private static int _buyIn;
        /// <summary>
        /// Earliest unscaled time the next AI seat may act, which spaces their actions out for the
        /// player to follow.
        /// </summary>
        private static float _nextAi;
        /// <summary>
        /// Unscaled time the current hand was first seen as over; 0 means it hasn't been stamped
        /// yet.
        /// </summary>
        private static float _handEnded;
        private static string _pokerMsg = "";
        /// <summary>
        /// Buy-in amounts chosen with keys 1 to 3 in PokerTick.
        /// </summary>
        private static readonly int[] Stakes = { 100, 500, 2000 };

        // ---------------------------------------------------------- the model

        public static bool IsOpen => _kind != Kind.None;

        /// <summary>
        /// Creates one primitive as a child of parent at a local position, scale and optional
        /// rotation, using the shared material. Its own collider is removed so only the model's
        /// root box collider catches interaction.
        /// </summary>
        private static GameObject P(Transform parent, PrimitiveType type, Vector3 pos, Vector3 scale, Material mat, Vector3? euler = null)
        {
            var g = GameObject.CreatePrimitive(type);
            UnityEngine.Object.DestroyImmediate(g.GetComponent<Collider>());  // the model's own collider is the activator
            g.transform.SetParent(parent, false);
            g.transform.localPosition = pos;
            g.transform.localScale = scale;
            if (euler.HasValue) g.transform.localRotation = Quaternion.Euler(euler.Value);
            // Uses sharedMaterial so every part drawing with the same Models.Mat entry shares one
            // material instance.
            g.GetComponent<MeshRenderer>().sharedMaterial = mat;
            return g;
        }

        private static Material Wood => Models.Mat("table_wood", new Color(0.36f, 0.22f, 0.12f), 0f, 0.55f);
        private static Material DarkWood => Models.Mat("table_darkwood", new Color(0.18f, 0.11f, 0.06f), 0f, 0.5f);

        private static void Stool(Transform parent, Vector3 at)
        {
            // Seat disc at 0.46 high on a 0.22 half-height post, with a flat foot at the floor.
            P(parent, PrimitiveType.Cylinder, at + new Vector3(0f, 0.46f, 0f), new Vector3(0.38f, 0.03f, 0.38f),
                Models.Mat("stool_seat", new Color(0.30f, 0.06f, 0.07f), 0f, 0.3f));
            P(parent, PrimitiveType.Cylinder, at + new Vector3(0f, 0.22f, 0f), new Vector3(0.05f, 0.22f, 0.05f), DarkWood);
            P(parent, PrimitiveType.Cylinder, at + new Vector3(0f, 0.02f, 0f), new Vector3(0.3f, 0.02f, 0.3f), DarkWood);
        }

        /// <summary>
        /// The chess table: a top with the board inlaid in it, a pedestal and a stool at each end.
        /// </summary>
        public static GameObject ChessTableModel()
        {
            // Top at 0.72 with 0.04 thickness, so its surface is at 0.74, just below the inlaid
            // squares and the pieces placed by Square.
            var go = new GameObject("GR_ChessTable");
            go.transform.SetParent(Models.Root, false);
            var t = go.transform;

            P(t, PrimitiveType.Cube, new Vector3(0f, 0.72f, 0f), new Vector3(0.72f, 0.04f, 0.72f), Wood);
            // Pedestal and a foot.
            P(t, PrimitiveType.Cylinder, new Vector3(0f, 0.36f, 0f), new Vector3(0.10f, 0.34f, 0.10f), DarkWood);
            P(t, PrimitiveType.Cube, new Vector3(0f, 0.02f, 0f), new Vector3(0.50f, 0.04f, 0.50f), DarkWood);

            var light = Models.Mat("chess_light", new Color(0.86f, 0.76f, 0.58f), 0f, 0.5f);
            var dark = Models.Mat("chess_dark", new Color(0.32f, 0.20f, 0.11f), 0f, 0.5f);
            for (int r = 0; r < 8; r++)
            {
                for (int f = 0; f < 8; f++)
                {
                    // Each square is 0.06 wide, so the board covers 0.48 of the 0.72 top. (f + r)
                    // even is dark, which makes file 0, rank 0 dark, the same colouring ChessGui
                    // uses.
                    P(t, PrimitiveType.Cube, Square(f, r) - new Vector3(0f, 0.005f, 0f),
                        new Vector3(0.06f, 0.006f, 0.06f), (f + r) % 2 == 0 ? dark : light);
                }
            }

            // One stool at each end. Jim's is +Z.
            Stool(t, new Vector3(0f, 0f, -0.62f));
            // The player is placed at -Z in Open, so this -0.62 stool is theirs and the +0.62 one
            // is Jim's.
            Stool(t, new Vector3(0f, 0f, 0.62f));

            // Real pieces sit on the squares (see SyncPieces).
            new GameObject("Pieces").transform.SetParent(t, false);

            // One collider covering the whole model, since P strips every part's own collider.
            var col = go.AddComponent<BoxCollider>();
            // Centre the collider on the model rather than at its feet.
            col.center = new Vector3(0f, 0.38f, 0f);
            col.size = new Vector3(0.74f, 0.76f, 0.74f);
            return go;
        }

        /// <summary>Square centre, the board lying flat in the XZ plane on the table top.</summary>
        private static Vector3 Square(int file, int rank)
           => new Vector3((file - 3.5f) * 0.06f, 0.748f, (rank - 3.5f) * 0.06f);

        /// <summary>
        /// The poker table: a dark rim with green felt on a single pedestal, stacks of chips and four stools.
        /// </summary>
        public static GameObject PokerTableModel()
        {
            var go = new GameObject("GR_PokerTable");
            go.transform.SetParent(Models.Root, false);
            var t = go.transform;

            // Rim, then felt slightly above it so the rim shows as a border, then pedestal and
            // foot.
            P(t, PrimitiveType.Cylinder, new Vector3(0f, 0.74f, 0f), new Vector3(1.7f, 0.025f, 1.7f), Models.Mat("poker_rim", new Color(0.12f, 0.07f, 0.04f), 0f, 0.6f));
            P(t, PrimitiveType.Cylinder, new Vector3(0f, 0.765f, 0f), new Vector3(1.52f, 0.006f, 1.52f), Models.Mat("poker_felt", new Color(0.05f, 0.35f, 0.16f), 0f, 0.05f));
            P(t, PrimitiveType.Cylinder, new Vector3(0f, 0.37f, 0f), new Vector3(0.16f, 0.35f, 0.16f), DarkWood);
            P(t, PrimitiveType.Cylinder, new Vector3(0f, 0.025f, 0f), new Vector3(0.70f, 0.025f, 0.70f), DarkWood);

            // A chip stack in front of each seat.
            var chipColours = new[] { new Color(0.8f, 0.1f, 0.1f), new Color(0.1f, 0.2f, 0.7f), new Color(0.1f, 0.1f, 0.1f), new Color(0.9f, 0.9f, 0.9f) };
            for (int s = 0; s < 4; s++)
            {
                // Seat s sits at s * 90 degrees round the table. Sin gives X and -Cos gives Z, so
                // s = 0 is at -Z on the player's side, s = 1 at +X, s = 2 at +Z and s = 3 at -X.
                float ang = s * Mathf.PI / 2f;
                var stackAt = new Vector3(Mathf.Sin(ang) * 0.55f, 0.775f, -Mathf.Cos(ang) * 0.55f);
                for (int c = 0; c < 4; c++)
                {
                    // Four chips per stack: each rises 0.008, and every other one shifts 0.05
                    // sideways, giving two short columns.
                    P(t, PrimitiveType.Cylinder, stackAt + new Vector3(0.05f * (c % 2), 0.008f * c, 0f), new Vector3(0.04f, 0.004f, 0.04f), Models.Mat("chip" + c, chipColours[c], 0f, 0.4f));
                }
            }

            // Four stools round it.
            for (int i = 0; i < 4; i++)
            {
                float ang = i * Mathf.PI / 2f;
                // Same angle scheme as the chips, at radius 1.15. These match the seat positions
                // Open uses for Jim (+Z), Tony (+X) and Marcus (-X), with the player's stool at
                // -Z.
                Stool(t, new Vector3(Mathf.Sin(ang) * 1.15f, 0f, -Mathf.Cos(ang) * 1.15f));
            }

            var col = go.AddComponent<BoxCollider>();
            // Centre the collider on the model rather than at its feet.
            col.center = new Vector3(0f, 0.39f, 0f);
            col.size = new Vector3(1.6f, 0.78f, 1.6f);
            return go;
        }

        // ---------------------------------------------------------- sitting down

        public static bool TryUseChess(Placement.Placed p, out string hint)
        {
            // The hint line shows Jim's current level and the record in won-lost-drawn order.
            hint = $"[{Core.ViewKey}] Play chess with Jim (Jim is level {_jimLevel})    "
                  + $"Record {_record[0]}-{_record[1]}-{_record[2]}    [Hold Right Click] Pick up";
            // Returns true whether or not the key was pressed, so the hint shows while the table
            // is targeted.
            if (InputUtil.Down(Core.ViewKey)) Open(p, Kind.Chess);
            return true;
        }

        public static bool TryUsePoker(Placement.Placed p, out string hint)
        {
            hint = $"[{Core.ViewKey}] Sit down for poker with Jim, Marcus and Tony    [Hold Right Click] Pick up";
            if (InputUtil.Down(Core.ViewKey)) Open(p, Kind.Poker);
            return true;
        }

        /// <summary>Sit down to the table's game.</summary>
        private static void Open(Placement.Placed table, Kind kind)
        {
            // Refuses a second sitting while a game is open, and a table with no object.
            if (IsOpen || table?.Go == null) return;
            _kind = kind;
            _table = table;
            _openedAt = Time.unscaledTime;

            var td = table.Go.transform;

            // Put the player in front of their chair rather than leaving them where they stood.
            try
            {
                var pm = PlayerSingleton<PlayerMovement>.Instance;
                if (pm != null)
                {
                    // Distance back along the table's local -Z: 0.95 for chess (stool at 0.62) and
                    // 1.55 for poker (stool at 1.15). The player is turned to face along the
                    // table's forward axis, toward the centre.
                    float back = kind == Kind.Chess ? 0.95f : 1.55f;
                    pm.Teleport(td.TransformPoint(new Vector3(0f, 0.05f, -back)), Quaternion.LookRotation(td.forward, Vector3.up), true);
                    pm.CanMove = false;   // frozen at that spot, as if you were at a desk
                }
                var cam = PlayerSingleton<PlayerCamera>.Instance;
                // Only chess takes over the camera and stops looking around; poker leaves looking
                // free, because its panel covers just the bottom of the screen.
                if (cam != null && kind == Kind.Chess)
                {
                    cam.AddActiveUIElement(UiName);
                    cam.SetCanLook(false);
                }
            }
            catch { }

            // Point on the table top that the seated characters face.
            var look = new Vector3(0f, 0.75f, 0f);
            if (kind == Kind.Chess)
            {
                var jimSeat = Seating.SeatAt(td, "GR_JimSeat", new Vector3(0, 0.47f, 0.62f), look, new Vector3(0, 0, 0.95f));
                // Jim stands 0.95 behind his stool at +Z and faces the table centre; the same
                // pattern, at 1.55, is used for the three poker seats.
                JimBonds.Hold(td.TransformPoint(new Vector3(0f, 0f, 0.95f)), td.TransformPoint(look), jimSeat);
            }
            else
            {
                var jimSeat = Seating.SeatAt(td, "GR_Seat_Jim", new Vector3(0, 0.47f, 1.15f), look, new Vector3(0, 0, 1.55f));
                var marcusSeat = Seating.SeatAt(td, "GR_Seat_Marcus", new Vector3(-1.15f, 0.47f, 0f), look, new Vector3(-1.55f, 0f, 0f));
                var tonySeat = Seating.SeatAt(td, "GR_Seat_Tony",     new Vector3(1.15f, 0.47f, 0f), look, new Vector3(1.55f, 0f, 0f));
                JimBonds.Hold(td.TransformPoint(new Vector3(0f, 0f, 1.55f)), td.TransformPoint(look), jimSeat);
                // Crew indices 0 and 1 are seated as Marcus and Tony, at -X and +X.
                CrewManager.SitAt(0, marcusSeat);
                CrewManager.SitAt(1, tonySeat);
            }

            if (kind == Kind.Chess)
            {
                // Resumes a kept position unless the last game ended; see ChessStart.
                ChessStart(false);
                return;
            }
            _pokerMode = PokerMode.Stakes;
            _pokerMsg = "";
            // Poker starts in Stakes mode, and AutoBuyIn tries to move straight to a hand at $500
            // or $100.
            AutoBuyIn();
        }

        /// <summary>
        /// Stand up. The chess game is kept if you walk away and come back; poker cashes you out.
        /// </summary>
        public static void Close()
        {
            if (!IsOpen) return;
            // Cash-out runs before _kind is cleared, while the poker game still exists.
            if (_kind == Kind.Poker) PokerCashOut();
            _kind = Kind.None;
            JimBonds.Release();
            CrewManager.StandAll();
            try
            {
                var cam = PlayerSingleton<PlayerCamera>.Instance;
                if (cam != null)
                {
                    try { cam.RemoveActiveUIElement(UiName); } catch { }
                    cam.SetCanLook(true);
                }
                var pm = PlayerSingleton<PlayerMovement>.Instance;
                if (pm != null) pm.CanMove = true;
                // Relocks and hides the cursor that chess unlocked every frame.
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
            catch { }
        }

        /// <summary>The object was picked up while you were sitting at it.</summary>
        public static void OnPickedUp(Placement.Placed p)
        {
            if (_table == p && IsOpen) Close();
        }

        public static void Reset()
        {
            if (IsOpen) Close();
            // Clears the kind again in case Close returned early or failed partway.
            _kind = Kind.None;
        }

        public static void Update()
        {
            if (!IsOpen) return;
            // The table object vanished under the player, so stand up rather than keep running a
            // game with nothing in the world.
            if (_table?.Go == null) { Close(); return; }
            try
            {
                if (_kind == Kind.Chess)
                {
                    // Chess unlocks the cursor every frame, so anything else relocking it is
                    // overridden while the board is up.
                    Cursor.lockState = CursorLockMode.None;
                    Cursor.visible = true;
                    ChessTick();
                }
                else PokerTick();
            }
            catch (Exception e)
            {
                // Any exception in a tick is logged and closes the game, so one bad frame can't
                // leave the player frozen at the table.
                Core.Log.Warning("Table game: " + e.Message);
                Close();
            }
        }

        public static void DrawGui()
        {
            if (!IsOpen) return;
            // Chess repeats the cursor unlock here as well as in Update, so the cursor stays free
            // on every drawn frame.
            if (_kind == Kind.Chess)
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
                ChessGui();
                return;
            }
            PokerGui();
        }

        // ---------------------------------------------------------- chess

        private static void ChessStart(bool fresh)
        {
            // A fresh board is made on request, after a finished game, or if none exists.
            // Otherwise the position in progress is kept and only the selection and legal moves
            // are refreshed. Clearing _think drops any pending search, whose copied position would
            // no longer apply.
            if (fresh || _result != null || _chess == null) { _chess = new ChessGame(); _result = null; _think = null; _lastFrom = _lastTo = -1; }
            _sel = -1;
            _legal = _chess.Legal();
            _jimSays = _jimLevel == 1 ? "Jim: \"Go easy on me.\"" : $"Jim: \"Level {_jimLevel}. I've been practicing.\"";
            SyncPieces();
        }

        private static void ChessTick()
        {
            // Escape is ignored for the first 0.3 s after sitting down.
            if (Time.unscaledTime - _openedAt > 0.3f && InputUtil.Down(KeyCode.Escape)) { Close(); return; }

            // Jim's move. He thinks on a background thread so the painting does not stop, and a short beat so
            // a reply does not land the instant you let go.
            if (_result != null || _chess.Side > 0) return;
            if (_think == null)
            {
                // The search runs on a clone with the level captured now, so the background thread
                // never reads _chess while the main thread redraws it. It also gets its own Random
                // seeded from Rng, because Rng is not used off the main thread.
                var copy = _chess.Clone(); int lvl = _jimLevel;
                var seed = new System.Random(Rng.Next());
                _think = Task.Run(() => copy.BestMove(lvl, seed));
                _thinkStarted = Time.unscaledTime;
            }
            else if (_think.IsCompleted && Time.unscaledTime - _thinkStarted > 0.7f)
            {
                // Jim's move is applied only after the task completes and at least 0.7 s have
                // passed since it started, even if the search was faster.
                var mv = _think.Result; _think = null;
                ApplyMove(mv, true);
            }
        }

        private static void ApplyMove(ChessGame.Move m, bool jim)
        {
            // Captures are detected before Play changes the board: a piece on the target square,
            // or en passant, where the target is empty.
            bool capture = _chess.B[m.To] != 0 || m.EnPassant;
            _chess.Play(m);
            _lastFrom = m.From; _lastTo = m.To;
            _sel = -1;
            // Legal moves are regenerated for the side now to move, and the selection cleared,
            // before the result is checked.
            _legal = _chess.Legal();
            ArcadeSound.Play(capture ? "drop" : "move");

            _result = _chess.Result();
            if (jim)
            {
                // InCheck(1) tests the player's side, so after Jim's move this reports check on
                // the player. Otherwise, 35% of Jim's moves get a random remark.
                if (_chess.InCheck(1)) _jimSays = "Jim: \"Check.\"";
                else if (Rng.NextDouble() < 0.35) _jimSays = "Jim: \"" + JimLines[Rng.Next(JimLines.Length)] + "\"";
            }
            // FinishChess runs once, on the move that produced a result, and later moves can't
            // happen because both the tick and the clicks stop once _result is set.
            if (_result != null) FinishChess();
            SyncPieces();
        }

        /// <summary>
        /// Updates the record and Jim's line for the finished game. "white mates" is a player win,
        /// "black mates" a loss, and any other result string counts as a draw.
        /// </summary>
        private static void FinishChess()
        {
            if (_result == "white mates")
            {
                // A win makes Jim one level sharper, up to 6.
                _record[0]++;
                int before = _jimLevel;
                // Capped at 6: a win at level 3 makes Jim level 4, but a win at 6 leaves him at 6
                // and gives the other line.
                _jimLevel = Math.Min(6, _jimLevel + 1);
                _jimSays = _jimLevel > before
                    ? $"Jim: \"Well played. I'll be sharper next time.\" (Jim is now level {_jimLevel})"
                    : "Jim: \"Again? You're good.\"";
                ArcadeSound.Play("clear");
                return;
            }
            // Losses don't lower Jim's level.
            if (_result == "black mates") { _record[1]++; _jimSays = "Jim: \"Checkmate. Same time tomorrow?\""; ArcadeSound.Play("die"); return; }
            _record[2]++;
            _jimSays = "Jim: \"A draw (" + _result + "). Fair enough.\"";
        }

        private static void ChessGui()
        {
            float W = Screen.width, H = Screen.height;
            Ui.Fill(new Rect(0, 0, W, H), new Color(0.04f, 0.035f, 0.03f, 1f));

            // Layout example at 1920x1080: panel = clamp(460.8, 280, 380) = 380; side =
            // floor(min(1020, 1440) / 8) * 8 = 1016; cell = 127; bx = max(40, (1920 - 1016 - 380 -
            // 40) / 2) = 242; by = 32.
            float panel = Mathf.Clamp(W * 0.24f, 280f, 380f);
            // Rounding side down to a multiple of 8 keeps every cell a whole number of pixels.
            float side = Mathf.Floor(Mathf.Min(H - 60f, W - panel - 100f) / 8f) * 8f;
            float cell = side / 8f;
            float bx = Mathf.Max(40f, (W - side - panel - 40f) * 0.5f), by = (H - side) * 0.5f;
            Ui.Fill(new Rect(bx - 12, by - 12, side + 24, side + 24), new Color(0.22f, 0.13f, 0.06f));

            // The player may click only while the game is running and it is white's turn; this
            // also drives the hover tint and the status colour.
            bool human = _result == null && _chess.Side > 0;
            for (int rank = 0; rank < 8; rank++)
                for (int file = 0; file < 8; file++)
                {
                    int sq = rank * 8 + file;
                    // Rank 0 is drawn at the bottom row, (7 - rank) rows down, so the player's
                    // side is nearest them. The index is rank * 8 + file, the same order
                    // SyncPieces reads.
                    var r = new Rect(bx + file * cell, by + (7 - rank) * cell, cell, cell);
                    var c = (file + rank) % 2 == 0 ? new Color(0.45f, 0.29f, 0.16f) : new Color(0.88f, 0.78f, 0.60f);
                    if (sq == _lastFrom || sq == _lastTo) c = Color.Lerp(c, new Color(0.9f, 0.85f, 0.3f), 0.45f);
                    if (sq == _sel) c = Color.Lerp(c, new Color(0.3f, 0.80f, 0.40f), 0.6f);
                    else if (human && Ui.Hover(r) && _chess.B[sq] > 0) c = Color.Lerp(c, Color.white, 0.18f);
                    Ui.Fill(r, c);

                    int piece = _chess.B[sq];
                    if (piece != 0) Ui.Image(new Rect(r.x + cell * 0.06f, r.y + cell * 0.06f, cell * 0.88f, cell * 0.88f), Tex(piece));

                    if (_sel >= 0)
                        foreach (var mv in _legal)
                            if (mv.From == _sel && mv.To == sq)
                            {
                                // A bigger dot marks a target holding a piece, a smaller one an
                                // empty square.
                                float s = _chess.B[sq] != 0 ? 0.34f : 0.22f;
                                Ui.Fill(new Rect(r.center.x - cell * s / 2, r.center.y - cell * s / 2, cell * s, cell * s), new Color(0.10f, 0.65f, 0.25f, 0.9f));
                                break;
                            }

                    // File labels under the board
                    if (rank == 0)
                        Ui.Text(new Rect(r.x, by + side + 12f, cell, 22f), ((char)('a' + file)).ToString(), 16, new Color(0.9f, 0.85f, 0.7f), TextAnchor.MiddleCenter, true, true);

                    // The board is drawn and clicked in the same pass, so a move applied here also
                    // changes _legal and the squares drawn after it.
                    if (human && Ui.Click(r))
                    {
                        bool moved = false;
                        if (_sel >= 0)
                            foreach (var mv in _legal)
                                if (mv.From == _sel && mv.To == sq)
                                {
                                    // Of the promotion choices for the same from and to squares,
                                    // only the queen (5), or a non-promoting move, is played.
                                    // Clicking a promotion square therefore always promotes to a
                                    // queen.
                                    if (mv.Promo == 0 || mv.Promo == 5) { ApplyMove(mv, false); moved = true; break; }
                                }
                        // A click that isn't a move selects the player's own piece, or clears the
                        // selection when it lands on the selected square, an empty square or an
                        // enemy piece.
                        if (!moved) _sel = (_chess.B[sq] > 0 && _sel != sq) ? sq : -1;
                    }
                }

            // Rank numbers
            for (int rank = 0; rank < 8; rank++)
                Ui.Text(new Rect(bx - 34, by + (7 - rank) * cell, 20, cell), (rank + 1).ToString(), 16, new Color(0.9f, 0.85f, 0.7f), TextAnchor.MiddleCenter, true, true);

            // Side panel
            float px = bx + side + 40, pw = Mathf.Min(panel, W - px - 20), py = by;
            // The panel matches the board's height and is narrowed to fit when the screen is
            // tight.
            Ui.Fill(new Rect(px, py, pw, side), new Color(0.08f, 0.07f, 0.09f, 0.97f));
            Ui.Text(new Rect(px, py + 14, pw, 34), "CHESS WITH JIM", 20, new Color(1f, 0.85f, 0.45f), TextAnchor.MiddleCenter, true, true);
            Ui.Text(new Rect(px + 16, py + 56, pw - 32, 26), $"Jim's level: {_jimLevel} of 6", 17, Color.white, TextAnchor.MiddleLeft, true, true);
            Ui.Text(new Rect(px + 16, py + 84, pw - 32, 26), $"Won {_record[0]}   Lost {_record[1]}   Drawn {_record[2]}", 15, new Color(0.8f, 0.8f, 0.85f), TextAnchor.MiddleLeft, false, true);
            // Status reads the result text once the game is over, the player's turn (mentioning
            // check) while Side > 0, and otherwise says Jim is thinking.
            string status = _result != null ? ResultText() : _chess.Side > 0 ? (_chess.InCheck(1) ? "You're in check. Your move." : "Your move (white).") : "Jim is thinking...";
            Ui.Fill(new Rect(px + 12, py + 122, pw - 24, 60), human ? new Color(0.15f, 0.40f, 0.20f, 0.9f) : new Color(0.30f, 0.22f, 0.08f, 0.9f));
            Ui.Text(new Rect(px + 20, py + 122, pw - 40, 60), status, 19, Color.white, TextAnchor.MiddleLeft, true, true);
            Ui.Text(new Rect(px + 16, py + 194, pw - 32, 90), _jimSays, 16, new Color(0.9f, 0.9f, 0.9f), TextAnchor.UpperLeft, false, true);
            Ui.Text(new Rect(px + 16, py + 290, pw - 32, 64), "Click one of your pieces, then a green dot to move it. Jim answers, then it's your move again.", 14, new Color(0.65f, 0.65f, 0.7f), TextAnchor.UpperLeft, false, true);

            // Buttons are anchored 130 below the panel's bottom edge so they stay at the foot
            // whatever the board size.
            float pyAct = py + side - 130f;
            if (_result == null)
            {
                // Resigning briefly sets "black mates" so FinishChess books a loss and Jim's
                // reply, then swaps the text to "resigned" for ResultText.
                if (Ui.Button(new Rect(px + 16, pyAct, pw - 32, 44f), "Resign", true, false, 17))
                { _result = "black mates"; FinishChess(); _result = "resigned"; }
            }
            else if (Ui.Button(new Rect(px + 16, pyAct, pw - 32, 44f), "New game", true, true, 17)) ChessStart(true);
            if (Ui.Button(new Rect(px + 16, pyAct + 54, pw - 32, 44f), "Leave the table  [Esc]", true, false, 17)) Close();
            Ui.Text(new Rect(px, pyAct + 104, pw, 22), "The game is kept if you leave.", 13, new Color(0.6f, 0.6f, 0.7f), TextAnchor.MiddleCenter, false, true);
        }

        /// <summary>
        /// Maps the result strings to display text; any string not listed is shown as a draw with
        /// its reason.
        /// </summary>
        private static string ResultText() => _result switch
        {
            "white mates" => "Checkmate. You win!",
            "black mates" => "Checkmate. Jim wins.",
            "resigned" => "You resigned. Jim wins.",
            _ => "Draw: " + _result + "."
        };

        /// <summary>A chess piece drawn in code: pixel silhouettes of the six shapes, one colour each side.</summary>
        private static Texture2D Tex(int piece)
        {
            // Returns the cached texture unless the cached one was destroyed, in which case it is
            // rebuilt.
            if (PieceTex.TryGetValue(piece, out var existing) && existing != null) return existing;
            const int N = 14;
            string[] m;
            switch (Math.Abs(piece))
            {
                case 1:   // pawn
                    m = new[] { "............", ".....##.....", "....####....", "....####....", ".....##.....", "....####....", ".....##.....", ".....##.....", "....####....", "...######...", "..########..", "............" };
                    break;
                case 2:   // knight
                    m = new[] { "............", ".....##.....", "....####....", "...######...", "..###.####..", "..#######...", "......###...", ".....####...", "....#####...", "...######...", "..########..", "............" };
                    break;
                case 3:   // bishop
                    m = new[] { "............", ".....##.....", "....###.....", "...##.##....", "...###.##...", "...######...", "....####....", ".....##.....", "....####....", "...######...", "..########..", "............" };
                    break;
                case 4:   // rook
                    m = new[] { "............", "..##.##.##..", "..########..", "...######...", "...######...", "...######...", "...######...", "...######...", "..########..", "..########..", ".##########.", "............" };
                    break;
                case 5:   // queen
                    m = new[] { "............", ".#..#..#..#.", ".##.##.##.##", ".##########.", "..########..", "...######...", "...######...", "....####....", "...######...", "..########..", ".##########.", "............" };
                    break;
                default:  // king
                    m = new[] { ".....##.....", "....####....", ".....##.....", "...######...", "..########..", "..########..", "...######...", "....####....", "...######...", "..########..", ".##########.", "............" };
                    break;
            }
            bool white = piece > 0;
            Color32 body = white ? new Color32(242, 232, 212, 255) : new Color32(32, 30, 36, 255);
            Color32 outline = white ? new Color32(40, 30, 24, 255) : new Color32(220, 210, 190, 255);

            // The 12x12 mask is read with a one-pixel offset inside the 14x14 texture, so On is
            // false on the border ring. That leaves room for the outline pixels added round the
            // shape.
            bool On(int x, int y) => x >= 1 && y >= 1 && x <= 12 && y <= 12 && m[y - 1][x - 1] == '#';
            var tex = PieceTex[piece] = new Texture2D(N, N, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp };
            var px = new Color32[N * N];
            for (int y = 0; y < N; y++)
                for (int x = 0; x < N; x++)
                {
                    Color32 col = new Color32(0, 0, 0, 0);
                    if (On(x, y)) col = body;
                    else if (On(x - 1, y) || On(x + 1, y) || On(x, y - 1) || On(x, y + 1)) col = outline;
                    // Mask row 0 is the top of the picture, while texture rows count from the
                    // bottom, so y is flipped when storing.
                    px[(N - 1 - y) * N + x] = col;   // texture rows run bottom-up
                }
            tex.SetPixels32(new Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<Color32>(px));
            tex.Apply();
            // Keeps cached textures from being unloaded as unused between games.
            tex.hideFlags = HideFlags.DontUnloadUnusedAsset;
            return tex;
        }

        /// <summary>Put the pieces on the board. They are rebuilt whenever a move is played.</summary>
        private static void SyncPieces()
        {
            if (_table?.Go == null) return;
            var holder = _table.Go.transform.Find("Pieces");
            if (holder == null) return;
            // Every existing piece object is removed before rebuilding from the current board.
            for (int i = holder.childCount - 1; i >= 0; i--) UnityEngine.Object.Destroy(holder.GetChild(i).gameObject);
            var white = Models.Mat("piece_white", new Color(0.92f, 0.88f, 0.78f), 0f, 0.6f);
            var black = Models.Mat("piece_black", new Color(0.06f, 0.06f, 0.07f), 0f, 0.7f);
            for (int sq = 0; sq < 64; sq++)
            {
                int piece = _chess.B[sq];
                if (piece == 0) continue;
                var g = new GameObject("Piece");
                g.transform.SetParent(holder, false);
                // sq % 8 is the file and sq / 8 the rank, the same indexing ChessGui uses.
                g.transform.localPosition = Square(sq % 8, sq / 8);
                // Black pieces are turned 180 degrees so shapes with a facing, such as the
                // knight's head, face the player.
                if (piece < 0) g.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
                BuildPiece(g.transform, Math.Abs(piece), piece > 0 ? white : black);
            }
        }

        /// <summary>One chess piece built from primitives around a small base.</summary>
        private static void BuildPiece(Transform t, int type, Material m)
        {
            // Every piece shares the same flat base disc; type 6 and any other value fall to the
            // king shape.
            P(t, PrimitiveType.Cylinder, new Vector3(0, 0.004f, 0), new Vector3(0.036f, 0.004f, 0.036f), m);
            switch (type)
            {
                case 1:   // pawn
                    P(t, PrimitiveType.Cylinder, new Vector3(0, 0.016f, 0), new Vector3(0.016f, 0.012f, 0.016f), m);
                    P(t, PrimitiveType.Sphere, new Vector3(0, 0.034f, 0), Vector3.one * 0.018f, m);
                    break;
                case 2:   // knight
                    P(t, PrimitiveType.Cylinder, new Vector3(0, 0.018f, 0), new Vector3(0.022f, 0.014f, 0.022f), m);
                    P(t, PrimitiveType.Cube, new Vector3(0, 0.040f, 0.004f), new Vector3(0.014f, 0.030f, 0.020f), m, new Vector3(-20f, 0, 0));
                    P(t, PrimitiveType.Cube, new Vector3(0, 0.050f, 0.012f), new Vector3(0.012f, 0.012f, 0.024f), m, new Vector3(25f, 0, 0));
                    break;
                case 3:   // bishop
                    P(t, PrimitiveType.Cylinder, new Vector3(0, 0.022f, 0), new Vector3(0.018f, 0.018f, 0.018f), m);
                    P(t, PrimitiveType.Capsule, new Vector3(0, 0.050f, 0), new Vector3(0.018f, 0.014f, 0.018f), m);
                    P(t, PrimitiveType.Sphere, new Vector3(0, 0.068f, 0), Vector3.one * 0.007f, m);
                    break;
                case 4:   // rook
                    P(t, PrimitiveType.Cylinder, new Vector3(0, 0.024f, 0), new Vector3(0.024f, 0.02f, 0.024f), m);
                    P(t, PrimitiveType.Cylinder, new Vector3(0, 0.048f, 0), new Vector3(0.028f, 0.006f, 0.028f), m);
                    break;
                case 5:   // queen
                    P(t, PrimitiveType.Cylinder, new Vector3(0, 0.028f, 0), new Vector3(0.020f, 0.024f, 0.020f), m);
                    P(t, PrimitiveType.Sphere, new Vector3(0, 0.060f, 0), Vector3.one * 0.024f, m);
                    P(t, PrimitiveType.Sphere, new Vector3(0, 0.076f, 0), Vector3.one * 0.008f, m);
                    break;
                default:   // King
                    P(t, PrimitiveType.Cylinder, new Vector3(0, 0.030f, 0), new Vector3(0.022f, 0.026f, 0.022f), m);
                    P(t, PrimitiveType.Cylinder, new Vector3(0, 0.062f, 0), new Vector3(0.026f, 0.006f, 0.026f), m);
                    P(t, PrimitiveType.Cube, new Vector3(0, 0.078f, 0), new Vector3(0.005f, 0.022f, 0.005f), m);
                    P(t, PrimitiveType.Cube, new Vector3(0, 0.080f, 0), new Vector3(0.016f, 0.005f, 0.005f), m);
                    break;
            }
        }

        // ---------------------------------------------------------- poker

        /// <summary>Take the buy-in from the player's cash and deal the first hand.</summary>
        private static void PokerSit(int buyIn)
        {
            float cash = 0f;
            try { cash = Money.GetCashBalance(); } catch { }
            // Cash is read first. A failed read counts as zero, so the player can't sit without a
            // readable balance.
            if (cash < buyIn)
            {
                _pokerMsg = $"You need ${buyIn:N0} in cash to sit down.";
                return;
            }
            // If taking the buy-in fails, no game is created and the mode is left as it was.
            try { Money.ChangeCashBalance(-buyIn, true, true); }
            catch
            {
                _pokerMsg = "Couldn't take your buy-in.";
                return;
            }

            _buyIn = buyIn;
            // Seat 0 is always the player; seats 1 to 3 are the AI players, given their Loose,
            // Aggro and Bluff settings right after.
            _poker = new PokerGame(new[] { "You", "Jim", "Marcus", "Tony" }, buyIn, new System.Random());
            // Each of the three plays his own way.
            _poker.Seats[1].Loose = 0.35; _poker.Seats[1].Aggro = 0.7; _poker.Seats[1].Bluff = 0.08;
            _poker.Seats[2].Loose = 0.70; _poker.Seats[2].Aggro = 0.30; _poker.Seats[2].Bluff = 0.04;
            _poker.Seats[3].Loose = 0.55; _poker.Seats[3].Aggro = 0.90; _poker.Seats[3].Bluff = 0.15;
            _pokerMode = PokerMode.Playing;
            _pokerMsg = "";
            _poker.StartHand();
            // One second before the first AI action of the hand.
            _nextAi = Time.unscaledTime + 1f;
            _handEnded = 0f;
        }

        /// <summary>Whatever chips the player still has in front of them go back into their cash.</summary>
        private static void PokerCashOut()
        {
            // Pays out only from Playing, so the buy-in panel and a busted player (no chips) pay
            // nothing.
            if (_poker == null || _pokerMode != PokerMode.Playing) return;
            int chips = _poker.Seats[0].Chips;
            if (chips > 0)
            {
                try { Money.ChangeCashBalance(chips, true, true); } catch { }
                FybCommon.FortifyApi.Notify("Poker night", $"Cashed out ${chips:N0}");
            }
            _poker = null;
            _pokerMode = PokerMode.Stakes;
        }

        /// <summary>Buy in at the biggest of $500 / $100 the player can afford.</summary>
        private static void AutoBuyIn()
        {
            float cash = 0f;
            try { cash = Money.GetCashBalance(); } catch { }
            // Picks $500 when cash is at least 500, otherwise $100 when at least 100; $2,000 is
            // only reached through key 3. With $350, the stake is 100.
            int stake = cash >= 500f ? 500 : cash >= 100f ? 100 : 0;
            if (stake == 0)
            {
                _pokerMsg = "You need at least $100 cash on you to play. [Esc] Leave";
                return;
            }
            PokerSit(stake);
            _pokerMsg = $"Bought in for ${stake:N0}. Dealing...";
        }

        private static void PokerTick()
        {
            // Escape is ignored for 0.3 s after sitting, and nothing else runs until then either.
            bool ready = Time.unscaledTime - _openedAt > 0.3f;
            if (ready && InputUtil.Down(KeyCode.Escape)) { Close(); return; }
            if (!ready) return;

            if (_pokerMode == PokerMode.Stakes || _pokerMode == PokerMode.Busted)
            {
                // Keys 1 to 3, on the top row or the keypad, buy in at Stakes[0..2]; PokerSit
                // itself rejects a stake the player can't cover.
                for (int k = 0; k < 3; k++)
                    if (InputUtil.Down(KeyCode.Alpha1 + k) || InputUtil.Down(KeyCode.Keypad1 + k))
                        PokerSit(Stakes[k]);
                return;
            }
            if (_poker == null) return;

            if (_poker.HandOver)
            {
                // The end of a hand is stamped once; the table then waits 3.5 s so the result can
                // be read before the next deal.
                if (_handEnded <= 0f) _handEnded = Time.unscaledTime;
                if (Time.unscaledTime - _handEnded < 3.5f) return;
                _handEnded = 0f;
                // An AI seat with no chips is topped up to the player's buy-in, so the player
                // never runs out of opponents.
                for (int i = 1; i < 4; i++)
                {
                    if (_poker.Seats[i].Chips <= 0)
                    {
                        _poker.Seats[i].Chips = _buyIn;
                        _pokerMsg = _poker.Seats[i].Name + " buys back in.";
                    }
                }
                // Checked after the AI top-ups: the player at zero chips goes to Busted and must
                // buy in again with 1 to 3.
                if (_poker.Seats[0].Chips <= 0) { _pokerMode = PokerMode.Busted; _pokerMsg = ""; return; }
                _poker.StartHand();
                _nextAi = Time.unscaledTime + 1f;
                return;
            }

            // ToAct above 0 is an AI seat, 0 is the player, and any other value means nobody is
            // due, so the tick waits.
            int toAct = _poker.ToAct;
            if (toAct > 0)
            {
                if (Time.unscaledTime >= _nextAi)
                {
                    // One AI action per 0.9 s, so each move shows before the next.
                    _poker.AiAct(toAct);
                    _nextAi = Time.unscaledTime + 0.9f;
                    ArcadeSound.Play("move");
                }
                return;
            }
            if (toAct != 0) return;

            var g = _poker;
            int toCall = g.ToCall(0);
            int minRaise = g.MinRaiseTo(0);
            int maxRaise = g.MaxRaiseTo(0);
            bool canRaise = maxRaise > g.CurrentBet;
            // Fold is offered only when there is something to call. Each player action pushes the
            // next AI action 0.6 s out, and only one key is handled per frame.
            if (InputUtil.Down(KeyCode.F) && toCall > 0) { g.Fold(0); _nextAi = Time.unscaledTime + 0.6f; return; }
            if (InputUtil.Down(KeyCode.Space)) { g.CheckCall(0); _nextAi = Time.unscaledTime + 0.6f; return; }
            if (canRaise && InputUtil.Down(KeyCode.R)) { g.RaiseTo(0, minRaise); _nextAi = Time.unscaledTime + 0.6f; return; }
            // Half pot raises to CurrentBet + Pot / 2 within the legal range. For example, bet 40,
            // pot 150, min 80 and max 900 gives 40 + 75 = 115; Y gives 190 and X goes all in at
            // 900.
            if (canRaise && InputUtil.Down(KeyCode.T)) { g.RaiseTo(0, Math.Clamp(g.CurrentBet + g.Pot / 2, minRaise, maxRaise)); _nextAi = Time.unscaledTime + 0.6f; return; }
            if (canRaise && InputUtil.Down(KeyCode.Y)) { g.RaiseTo(0, Math.Clamp(g.CurrentBet + g.Pot, minRaise, maxRaise)); _nextAi = Time.unscaledTime + 0.6f; return; }
            if (canRaise && InputUtil.Down(KeyCode.X)) { g.RaiseTo(0, maxRaise); _nextAi = Time.unscaledTime + 0.6f; }
        }

        private static void PokerGui()
        {
            float W = Screen.width, H = Screen.height;
            float cash = 0f;
            try { cash = Money.GetCashBalance(); } catch { }
            var gold = new Color(1f, 0.85f, 0.45f);

            // The buy-in panel also shows if the game is missing while in Playing, so the hand
            // view never reads a null game.
            if (_pokerMode == PokerMode.Stakes || _pokerMode == PokerMode.Busted || _poker == null)
            {
                float bw = Mathf.Min(620f, W - 40f), bx = (W - bw) / 2f, by = H - 190f;
                Ui.Fill(new Rect(bx, by, bw, 160f), new Color(0.05f, 0.18f, 0.09f, 0.92f));
                Ui.Text(new Rect(bx, by + 8, bw, 34), _pokerMode == PokerMode.Busted ? "You're out of chips." : "POKER NIGHT", 24, gold, TextAnchor.MiddleCenter, true, true);
                Ui.Text(new Rect(bx, by + 44, bw, 24), $"Cash on you: ${cash:N0}", 16, new Color(0.7f, 1f, 0.7f), TextAnchor.MiddleCenter, false, true);
                Ui.Text(new Rect(bx, by + 72, bw, 26), "Buy in:  [1] $100    [2] $500    [3] $2,000", 18, Color.white, TextAnchor.MiddleCenter, true, true);
                Ui.Text(new Rect(bx, by + 102, bw, 24), string.IsNullOrEmpty(_pokerMsg) ? "[Esc] Leave the table" : _pokerMsg, 15, new Color(1f, 0.75f, 0.6f), TextAnchor.MiddleCenter, false, true);
                return;
            }

            var g = _poker;
            float panelH = 210f, top = H - panelH;
            Ui.Fill(new Rect(0, top, W, panelH), new Color(0.03f, 0.12f, 0.06f, 0.88f));
            Ui.Fill(new Rect(0, top, W, 2f), new Color(1f, 0.85f, 0.45f, 0.5f));

            // The three others down the left.
            float rowX = 20f;
            for (int i = 1; i < 4; i++)
            {
                var s = g.Seats[i];
                // Row tint: gold for the seat to act, green for a winner once the hand is over,
                // dark otherwise.
                bool acting = g.ToAct == i && !g.HandOver;
                bool won = g.HandOver && g.Winners.Contains(i);
                var row = new Rect(rowX, top + 12f + (i - 1) * 64, 300f, 58f);
                Ui.Fill(row, acting ? new Color(0.9f, 0.75f, 0.2f, 0.35f) : won ? new Color(0.3f, 0.9f, 0.4f, 0.3f) : new Color(0f, 0f, 0f, 0.3f));
                Ui.Text(new Rect(row.x + 8, row.y + 2, 190, 26), s.Name + (i == g.Button ? " (D)" : "") + (s.Folded ? "  folded" : ""), 16, Color.white, TextAnchor.MiddleLeft, true, false);
                Ui.Text(new Rect(row.x + 8, row.y + 28, 190, 24), $"${s.Chips:N0}" + (s.Bet > 0 ? $"  bet ${s.Bet:N0}" : ""), 14, new Color(0.9f, 1f, 0.8f), TextAnchor.MiddleLeft, false, false);
                // AI hole cards show face up only at a finished showdown (street 4) for seats that
                // didn't fold; until then they are drawn as backs.
                bool showdown = g.HandOver && g.Street == 4 && !s.Folded;
                if (!s.Folded && g.HandNo > 0)
                {
                    Card(new Rect(row.x + 200, row.y + 6, 34, 46), s.Hole[0], !showdown);
                    Card(new Rect(row.x + 240, row.y + 6, 34, 46), s.Hole[1], !showdown);
                }
                if (!string.IsNullOrEmpty(s.LastAction) && !g.HandOver)
                    Ui.Text(new Rect(row.x + 110, row.y + 28, 90, 24), s.LastAction, 13, new Color(1f, 0.95f, 0.8f), TextAnchor.MiddleLeft, false, false);
            }

            // The board and the pot in the middle.
            float cw = 54f, ch = 76f, cx = W / 2f;
            for (int b = 0; b < 5; b++)
            {
                // Five slots, each 62 wide with spacing, centred on the screen, with a 4-pixel
                // inset. Slots not yet dealt show as dark placeholders.
                var r = new Rect(cx - 2.5f * (cw + 8) + b * (cw + 8) + 4, top + 16, cw, ch);
                if (b < g.Board.Count) Card(r, g.Board[b], false);
                else Ui.Fill(r, new Color(0f, 0f, 0f, 0.25f));
            }
            Ui.Text(new Rect(cx - 200, top + 96, 400, 28), $"Pot ${g.Pot:N0}", 21, gold, TextAnchor.MiddleCenter, true, true);
            // Shows the game's running log during a hand and its winner text once the hand is
            // over.
            Ui.Text(new Rect(cx - 330, top + 124, 660, 26), g.HandOver ? g.WinText : g.Log, 15, Color.white, TextAnchor.MiddleCenter, false, true);
            if (!string.IsNullOrEmpty(_pokerMsg))
                Ui.Text(new Rect(cx - 330, top + 150, 660, 22), _pokerMsg, 13, new Color(0.8f, 0.9f, 0.8f), TextAnchor.MiddleCenter, false, true);

            // The player on the right.
            var me = g.Seats[0];
            float px = W - 440f;
            bool myTurn = g.ToAct == 0 && !g.HandOver;
            Ui.Fill(new Rect(px, top + 10, 420, panelH - 20), myTurn ? new Color(0.9f, 0.75f, 0.2f, 0.22f) : new Color(0f, 0f, 0f, 0.25f));
            Ui.Text(new Rect(px + 10, top + 14, 260, 26), $"You{(g.Button == 0 ? " (D)" : "")}   ${me.Chips:N0}" + (me.Bet > 0 ? $"  bet ${me.Bet:N0}" : ""), 17, Color.white, TextAnchor.MiddleLeft, true, false);
            if (!me.Folded && g.HandNo > 0)
            {
                Card(new Rect(px + 290, top + 14, 54, 76), me.Hole[0], false);
                Card(new Rect(px + 350, top + 14, 54, 76), me.Hole[1], false);
            }
            else Ui.Text(new Rect(px + 290, top + 14, 114, 76), "folded", 15, new Color(0.8f, 0.8f, 0.8f), TextAnchor.MiddleCenter, false, true);

            if (myTurn)
            {
                int toCall = g.ToCall(0);
                int minRaise = g.MinRaiseTo(0);
                int maxRaise = g.MaxRaiseTo(0);
                bool canRaise = maxRaise > g.CurrentBet;
                int halfPot = Math.Clamp(g.CurrentBet + g.Pot / 2, minRaise, maxRaise);
                int potRaise = Math.Clamp(g.CurrentBet + g.Pot, minRaise, maxRaise);
                Ui.Text(new Rect(px + 10, top + 44, 270, 24), "YOUR TURN", 18, gold, TextAnchor.MiddleLeft, true, true);
                // The call amount shown is capped at the player's chips, so a short stack reads as
                // calling what it has left.
                string keys = (toCall > 0 ? "[F] Fold   " : "") + (toCall != 0 ? $"[Space] Call ${Math.Min(toCall, me.Chips):N0}" : "[Space] Check");
                Ui.Text(new Rect(px + 10, top + 96, 400, 24), keys, 16, Color.white, TextAnchor.MiddleLeft, true, false);
                if (canRaise)
                {
                    Ui.Text(new Rect(px + 10, top + 122, 400, 24), $"[R] Raise ${minRaise:N0}   [T] Half pot ${halfPot:N0}", 15, Color.white, TextAnchor.MiddleLeft, false, false);
                    Ui.Text(new Rect(px + 10, top + 146, 400, 24), $"[Y] Pot ${potRaise:N0}   [X] All in ${maxRaise:N0}", 15, Color.white, TextAnchor.MiddleLeft, false, false);
                }
            }
            else
            {
                // Names the seat whose turn it is, if ToAct is a valid seat index, and otherwise
                // shows "Dealing...".
                string waiting = g.HandOver ? "Next hand coming up..."
                    : g.ToAct >= 0 && g.ToAct < g.Seats.Length ? g.Seats[g.ToAct].Name + " is thinking..." : "Dealing...";
                Ui.Text(new Rect(px + 10, top + 96, 400, 24), waiting, 16, new Color(0.8f, 0.85f, 0.8f), TextAnchor.MiddleLeft, false, false);
            }
            Ui.Text(new Rect(px + 10, top + 172, 400, 22), "[Esc] Cash out and leave", 13, new Color(0.65f, 0.7f, 0.65f), TextAnchor.MiddleLeft, false, false);
        }

        /// <summary>One playing card, face up with rank and suit, or a red back.</summary>
        private static void Card(Rect r, int c, bool faceDown)
        {
            if (faceDown)
            {
                Ui.Fill(r, new Color(0.55f, 0.08f, 0.1f));
                Ui.Fill(new Rect(r.x + 3, r.y + 3, r.width - 6, r.height - 6), new Color(0.7f, 0.15f, 0.15f));
                return;
            }
            Ui.Fill(r, new Color(0.15f, 0.15f, 0.15f));
            Ui.Fill(new Rect(r.x + 1, r.y + 1, r.width - 2, r.height - 2), new Color(0.98f, 0.97f, 0.94f));
            var ink = PokerGame.Red(c) ? new Color(0.8f, 0.1f, 0.1f) : new Color(0.08f, 0.08f, 0.1f);
            string text = PokerGame.CardText(c);
            // CardText ends in one suit character; everything before it is the rank, which may be
            // more than one character. The rank goes in the upper half and the suit below.
            Ui.Text(new Rect(r.x, r.y + 2, r.width, r.height * 0.5f), text.Substring(0, text.Length - 1), (int)(r.height * 0.3f), ink, TextAnchor.MiddleCenter, true, false);
            Ui.Text(new Rect(r.x, r.y + r.height * 0.42f, r.width, r.height * 0.55f), text.Substring(text.Length - 1), (int)(r.height * 0.38f), ink, TextAnchor.MiddleCenter, true, false);
        }

        // ---------------------------------------------------------- save

        public static void Save(GameSave data)
        {
            data.JimChessLevel = _jimLevel;
            // A copy is stored so later games don't change the saved array.
            data.ChessRecord = (int[])_record.Clone();
        }

        public static void Restore(GameSave data)
        {
            // The loaded level is clamped to 1..6, and the record is cleared and filled from at
            // most three saved entries, so a short or missing array leaves the rest at zero.
            _jimLevel = Math.Clamp(data.JimChessLevel, 1, 6);
            Array.Clear(_record, 0, 3);
            if (data.ChessRecord != null)
                for (int i = 0; i < Math.Min(3, data.ChessRecord.Length); i++)
                    _record[i] = data.ChessRecord[i];
            // Loading discards any chess game in progress and any pending search, since the board
            // position is not saved.
            _chess = new ChessGame();
            _result = null;
            _think = null;
        }
    }
}
