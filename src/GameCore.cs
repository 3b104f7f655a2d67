/*
 * Registers five placeable games in the shop catalog, wires each one's interaction handler and
 * drives the games from MelonLoader's per-frame update and GUI callbacks. Start-up passes
 * GameSave.Load and ResetGames to Host.Init and hooks GameSave.Save to run before each save, so
 * all scores travel as one JSON record. Each frame, OnUpdate steps every game with throttled error
 * logging, while OnGUI draws at most one active game in a fixed priority order, or else the host's
 * hint. The darts best score rides inside the golf dictionary under its own key.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using MelonLoader;
using UnityEngine;
using ZenroLix;

[assembly: MelonInfo(typeof(GameRoom.GameCore), "Game Room", "1.0.0", "Game Room")]
[assembly: MelonGame("TVGS", "Schedule I")]

namespace GameRoom
{
    // Adds an arcade cabinet, chess and poker tables, a dartboard and a mini golf green to the shops.
    public sealed class GameCore : MelonMod
    {
        /// <summary>
        /// Null until OnInitializeMelon creates it, which is why the price lambda falls back to 1.
        /// </summary>
        private static MelonPreferences_Entry<float> _price;

        public override void OnInitializeMelon()
        {
            try
            {
                Host.Init(this, "GameRoom", "Game Room", "gr_", "Fortify Your Base is installed and sells its own arcade cabinet, table games, dartboard and mini golf, so Game Room doesn't add a second set to the shops. Games you placed with Game Room still work.", GameSave.Load, ResetGames);
                Host.WhereToBuyNote = "The arcade cabinet, chess and poker tables, dartboard and mini golf green are for sale at Dan's Hardware and Handy Hank's Hardware, in the same tab as the storage racks.";
                _price = MelonPreferences.GetCategory("GameRoom")
                    .CreateEntry("PriceMultiplier", 1f, "Price multiplier", description: "Multiplies the shop prices (1 = normal, 0 = free). Applies after a game restart.");
                // The lambda reads the entry on each call, so it always returns the current
                // preference value, and 1 while the entry is missing.
                Kit.PriceMultiplier = () => _price?.Value ?? 1f;
                FybCommon.FortifyApi.SetNotifyIcon("cash");
                // Saving is pushed by the host's event rather than done on a timer, so scores are
                // written only as part of a save.
                FybCommon.FortifyApi.BeforeSave += GameSave.Save;
                // Each Id starts with the same "gr_" prefix given to Host.Init, and the same
                // strings are the keys used in Kit.Use below.
                Catalog.Add(new ItemSpec
                {
                    Id = "gr_arcade",
                    Name = "Wood Arcade Cabinet",
                    Kind = PlaceKind.Ground,
                    Price = 750f,
                    RotateStep = 90f,
                    IconColor = new Color(0.42f, 0.26f, 0.13f),
                    BuildModel = Models.ArcadeCabinet,
                    Description = "A wood-sided arcade machine with six games: Brick Drop, Stash Run, Crosstown, Garden Snake, Drone Raid and Turf Fight. Press E to play. High scores are saved.",
                });
                Catalog.Add(new ItemSpec
                {
                    Id = "gr_chesstable",
                    Name = "Chess Table",
                    Kind = PlaceKind.Ground,
                    Price = 450f,
                    RotateStep = 90f,
                    IconColor = new Color(0.36f, 0.22f, 0.12f),
                    BuildModel = TableGames.ChessTableModel,
                    Description = "A wooden chess table with two stools. Press E to play Jim at chess. Every time you beat him he gets a little better (six levels). Your record is saved.",
                });
                Catalog.Add(new ItemSpec
                {
                    Id = "gr_pokertable",
                    Name = "Poker Table",
                    Kind = PlaceKind.Ground,
                    Price = 600f,
                    RotateStep = 90f,
                    IconColor = new Color(0.05f, 0.35f, 0.16f),
                    BuildModel = TableGames.PokerTableModel,
                    Description = "A round felt poker table. Sit down for Texas Hold'em against Jim, Marcus and Tony, with your own cash.",
                });
                // The only wall-mounted item and the only one with a rotate step of 0.
                Catalog.Add(new ItemSpec
                {
                    Id = "gr_dartboard",
                    Name = "Arcade Dartboard",
                    Kind = PlaceKind.Wall,
                    Price = 300f,
                    RotateStep = 0f,
                    IconColor = new Color(0.55f, 0.10f, 0.75f),
                    BuildModel = Models.Dartboard,
                    Description = "A dartboard in a black cabinet with a ring of chasing lights and a neon DARTS sign. Press E to step back and throw: three rounds of three darts, with doubles, trebles and the bull. Your best game is saved.",
                });
                Catalog.Add(new ItemSpec
                {
                    Id = "gr_minigolf",
                    Name = "Mini Golf Green",
                    Kind = PlaceKind.Ground,
                    Price = 1200f,
                    RotateStep = 90f,
                    IconColor = new Color(0.20f, 0.65f, 0.25f),
                    BuildModel = MiniGolf.Model,
                    Description = "A putting green with three holes to pick from (T switches). Press E to play: aim with the mouse, hold left click to set the power, let go to putt. Your best scores are saved.",
                });
                // The arcade handler sets the hint and returns true on every call, and opens the
                // cabinet only on the frame the view key goes down.
                Kit.Use["gr_arcade"] = (Placement.Placed p, RaycastHit hit, out string hint) =>
                {
                    hint = $"[{Core.ViewKey}] Play the arcade    [Hold Right Click] Pick up";
                    if (InputUtil.Down(Core.ViewKey)) Arcade.Open(p);
                    return true;
                };
                // The other four items hand both the hint and the return value to their game's own
                // TryUse.
                Kit.Use["gr_chesstable"] = (Placement.Placed p, RaycastHit hit, out string hint) => TableGames.TryUseChess(p, out hint);
                Kit.Use["gr_pokertable"] = (Placement.Placed p, RaycastHit hit, out string hint) => TableGames.TryUsePoker(p, out hint);
                Kit.Use["gr_dartboard"] = (Placement.Placed p, RaycastHit hit, out string hint) => Darts.TryUse(p, out hint);
                Kit.Use["gr_minigolf"] = (Placement.Placed p, RaycastHit hit, out string hint) => MiniGolf.TryUse(p, out hint);
                // True while any of the four game modules reports an open or active session.
                Kit.Busy = () => Arcade.IsOpen || TableGames.IsOpen || MiniGolf.Playing || Darts.Active;
                Kit.DevGiveKey = KeyCode.J;
                // Passes the picked-up placement to three games; the arcade is not told.
                Kit.PickedUp = p => { TableGames.OnPickedUp(p); MiniGolf.OnPickedUp(p); Darts.OnPickedUp(p); };
                // Set only after every registration above has succeeded, and OnGUI draws nothing
                // while it is false.
                Host.Ok = true;
                LoggerInstance.Msg("Game Room loaded. The arcade cabinet, chess and poker tables, dartboard and mini golf green are at Dan's Hardware and Handy Hank's Hardware.");
            }
            catch (Exception err)
            {
                // An exception anywhere above skips the remaining registrations and Host.Ok, and
                // only its message is logged.
                LoggerInstance.Error("Game Room couldn't start: " + err.Message + ". It needs MelonLoader 0.7 and S1API (Bars fork) 3.2.3 or newer.");
            }
        }

        // Closes any open game, then resets each one.
        private static void ResetGames()
        {
            // Each call has its own try, so one game failing does not stop the others from being
            // closed or reset; only the arcade and table games are closed before all four are
            // reset.
            try { if (Arcade.IsOpen) Arcade.Close(); } catch { }
            try { if (TableGames.IsOpen) TableGames.Close(); } catch { }
            try { Arcade.Reset(); } catch { }
            try { TableGames.Reset(); } catch { }
            try { MiniGolf.Reset(); } catch { }
            try { Darts.Reset(); } catch { }
        }

        public override void OnUpdate()
        {
            // When the host reports false, none of the games is stepped that frame.
            if (!Host.Update()) return;
            Step(Arcade.Update, "Arcade");
            Step(TableGames.Update, "Table games");
            Step(MiniGolf.Update, "Mini golf");
            Step(Darts.Update, "Darts");
        }

        /// <summary>
        /// Maps each game name to the time its last warning was logged.
        /// </summary>
        private static readonly Dictionary<string, float> Warned = new Dictionary<string, float>();
        private void Step(Action a, string name)
        {
            try { a(); }
            catch (Exception e)
            {
                // One warning per game per 30 seconds: a throw at 10s logs, one at 25s is dropped
                // without moving the timestamp, and one at 41s logs again.
                if (Warned.TryGetValue(name, out float t) && Time.unscaledTime - t < 30f) return;
                Warned[name] = Time.unscaledTime;
                LoggerInstance.Warning(name + ": " + e.Message);
            }
        }

        public override void OnGUI()
        {
            if (!Host.Ok || !FybCommon.FortifyApi.InGame) return;
            // Kept in a separate try so a capture failure cannot stop a game from drawing.
            try { Ui.Capture(); } catch { }
            try
            {
                // The first active game in this order draws and returns, skipping the hint; if
                // drawing throws, control falls through to the hint instead.
                if (Arcade.IsOpen) { Arcade.DrawGui(); return; }
                if (TableGames.IsOpen) { TableGames.DrawGui(); return; }
                if (MiniGolf.Playing) { MiniGolf.DrawGui(); return; }
                if (Darts.Active) { Darts.DrawGui(); return; }
            }
            catch { }
            Host.DrawHint();
        }
    }

    // Scores kept in Fortify's save data under "Games".
    internal sealed class GameSave
    {
        private const string Key = "Games";
        public Dictionary<string, int> ArcadeHigh { get; set; }
        /// <summary>
        /// Stays 1 for a fresh record and for JSON that has no such field.
        /// </summary>
        public int JimChessLevel { get; set; } = 1;
        public int[] ChessRecord { get; set; }
        /// <summary>
        /// Also carries the darts best under the key "darts".
        /// </summary>
        public Dictionary<string, int> GolfBest { get; set; }

        public static void Save()
        {
            try
            {
                var s = new GameSave();
                Arcade.Save(s);
                TableGames.Save(s);
                // Copying keeps the darts entry out of the live MiniGolf.Best dictionary; darts is
                // stored only once a score above 0 exists.
                s.GolfBest = new Dictionary<string, int>(MiniGolf.Best);
                if (Darts.Best > 0) s.GolfBest["darts"] = Darts.Best;
                // Any failure ends in a warning through Kit.Log, and nothing is logged if that is
                // null.
                FybCommon.FortifyApi.SetData(Key, JsonSerializer.Serialize(s));
            }
            catch (Exception e) { Kit.Log?.Warning("Couldn't save the scores: " + e.Message); }
        }

        public static void Load()
        {
            GameSave s = null;
            try
            {
                string data = FybCommon.FortifyApi.GetData(Key);
                // Missing or empty data, a parse error, or JSON that reads as null all end with a
                // default record.
                if (!string.IsNullOrEmpty(data)) s = JsonSerializer.Deserialize<GameSave>(data);
            }
            catch { }
            if (s == null) s = new GameSave();
            try { Arcade.Restore(s); } catch { }
            try { TableGames.Restore(s); } catch { }
            // Cleared first so scores from an earlier save do not survive loading one that lacks
            // them.
            MiniGolf.Best.Clear();
            Darts.Best = 0;
            if (s.GolfBest != null)
                foreach (var kv in s.GolfBest)
                {
                    // Entries are split back out by key, so "darts" restores Darts.Best and every
                    // other key becomes a golf best.
                    if (kv.Key == "darts") Darts.Best = kv.Value;
                    else MiniGolf.Best[kv.Key] = kv.Value;
                }
        }
    }
}
