using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Il2CppScheduleOne.Money;
using UnityEngine;
using Xunit;

namespace GameRoom.Tests;

/// <summary>Chess, poker, darts and mini golf, played through the host as a player would.</summary>
public class TableJobTests
{
    /// <summary>Lets time pass until the screen shows what is wanted. Jim thinks on a real thread,
    /// so the wait gives up only when both the game's seconds and five real ones have run out.</summary>
    private static bool Until(Func<bool> seen, float seconds)
    {
        var sw = Stopwatch.StartNew();
        for (float t = 0f; !seen(); t += 0.1f)
        {
            if (t >= seconds && sw.ElapsedMilliseconds > 5000) return false;
            Rig.Run("wait 0.1");
        }
        return true;
    }

    private static bool Shows(string text) => Rig.Texts.Contains(text);

    // The board at 1920x1080 as TableGames.ChessGui lays it out: 127 px cells from (242, 32),
    // rank 8 at the top.
    private const float Bx = 242f, By = 32f, Cell = 127f;
    // The side panel's buttons: Resign (New game once it's over), then Leave.
    private const string Resign = "click 1488 940", Leave = "click 1488 994";

    private static string Click(string sq) =>
        $"click {Bx + (sq[0] - 'a' + 0.5f) * Cell} {By + ('8' - sq[1] + 0.5f) * Cell}";

    /// <summary>The pieces the last frame drew: square name to the piece's texture.</summary>
    private static Dictionary<string, Texture> Board() => GUI.Drawn
        .Where(m => m.Text == null && m.Texture != Texture2D.whiteTexture && m.Rect.x >= Bx && m.Rect.x < Bx + 8 * Cell)
        .ToDictionary(m => $"{(char)('a' + (int)((m.Rect.x - Bx) / Cell))}{(char)('8' - (int)((m.Rect.y - By) / Cell))}", m => m.Texture);

    [Fact]
    public void ChessWithJimIsPlayedKeptAndResigned()
    {
        Rig.Fresh();
        var table = Rig.Place("Chess Table");
        Rig.Run("wait 0.1");
        Assert.Contains("Play chess with Jim (Jim is level 1)    Record 0-0-0", Rig.Texts);

        Rig.Run("press E", "wait 0.4");
        var start = Board();
        Assert.Equal(32, start.Count);
        Assert.True(Shows("Your move (white)."));
        Rig.Run(Click("e2"), Click("e4"), "wait 0.1");
        var mine = Board();
        Assert.Equal(start["e2"], mine["e4"]);
        Assert.False(mine.ContainsKey("e2"));
        Assert.True(Shows("Jim is thinking..."));
        Assert.True(Until(() => Shows("Your move (white)."), 2f), "Jim never answered");
        Assert.NotEqual(mine, Board());
        // A move only the new position allows: the bishop out through e2.
        Rig.Run(Click("f1"), Click("c4"), "wait 0.1");
        Assert.Equal(start["f1"], Board()["c4"]);
        Assert.True(Until(() => Shows("Your move (white)."), 2f), "Jim never answered");
        var answered = Board();
        // The pieces on the table follow: a pawn stands on e4, none on e2.
        var pieces = table.Go.transform.Find("Pieces");
        var at = Enumerable.Range(0, pieces.childCount).Select(i => pieces.GetChild(i).localPosition).ToList();
        Assert.Equal(answered.Count, at.Count);
        Assert.Contains(at, p => (p - new Vector3(0.03f, 0.748f, -0.03f)).magnitude < 1e-4f);
        Assert.DoesNotContain(at, p => (p - new Vector3(0.03f, 0.748f, -0.15f)).magnitude < 1e-4f);

        // Leaving keeps the game; sitting back down shows the same board.
        Rig.Run(Leave, "wait 0.1");
        Assert.Contains("Record 0-0-0", Rig.Texts);
        Rig.Run("press E", "wait 0.4");
        Assert.Equal(answered, Board());

        Rig.Run(Resign, "wait 0.1");
        Assert.True(Shows("You resigned. Jim wins."));
        Assert.True(Shows("Won 0   Lost 1   Drawn 0"));
        Rig.Run(Resign, "wait 0.1");                  // now New game
        Assert.Equal(start, Board());
        Rig.Run("press Escape", "wait 0.1");
        Assert.Contains("(Jim is level 1)    Record 0-1-0", Rig.Texts);
    }

    [Fact]
    public void ASearchCutShortByResigningNeverLandsOnTheNextBoard()
    {
        Rig.Fresh();
        Rig.Place("Chess Table");
        Rig.Run("press E", "wait 0.4");
        foreach (var (from, to) in new[] { ("e2", "e4"), ("g1", "f3"), ("b1", "c3") })
        {
            Rig.Run(Click(from), Click(to), "wait 0.1");
            Assert.True(Until(() => Shows("Your move (white)."), 2f), "Jim never answered");
        }
        Rig.Run(Click("h2"), Click("h3"), Resign, "wait 0.1");
        Assert.True(Shows("You resigned. Jim wins."));
        Rig.Run(Resign, Click("d2"), Click("d4"), "wait 0.1");
        Assert.True(Until(() => Shows("Your move (white)."), 2f), "Jim never answered");
        var board = ((ChessGame)typeof(TableGames).GetField("_chess", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).B;
        var d4 = new ChessGame();
        d4.Play(d4.Legal().Single(m => m.ToString() == "d2d4"));
        Assert.Contains(d4.Legal(), m => { var g = d4.Clone(); g.Play(m); return g.B.SequenceEqual(board); });
    }

    [Fact]
    public void PokerBuysInPlaysAndCashesOut()
    {
        Rig.Fresh();
        Rig.Place("Poker Table");
        Rig.Run("cash 1000", "press E", "wait 0.1");
        Assert.Equal(500f, MoneyManager.Instance.cashBalance);
        Assert.True(Shows("Bought in for $500. Dealing..."));

        // Fold when there's a bet to face, else check, so the stack stays; then watch a bot act.
        var bot = new Regex(@"^(Jim|Marcus|Tony) (checks|calls|folds|raises|bets|all in)");
        bool acted = false;
        Assert.True(Until(() =>
        {
            if (Shows("YOUR TURN")) { Rig.Run(Shows("[F] Fold") ? "press F" : "press Space"); acted = true; }
            return acted && GUI.Drawn.Any(m => m.Text != null && bot.IsMatch(m.Text));
        }, 20f), "no bot acted after the player");

        Rig.Run("press Escape", "wait 0.1");
        var note = FybCommon.FortifyApi.Notifications.Last();
        var m = Regex.Match(note, @"^Poker night: Cashed out \$(\d+)$");
        Assert.True(m.Success, note);
        int chips = int.Parse(m.Groups[1].Value);
        Assert.InRange(chips, 400, 600);
        Assert.Equal(500f + chips, MoneyManager.Instance.cashBalance);
        Assert.Contains("Sit down for poker", Rig.Texts);
    }

    /// <summary>The points a shout announces: its last number, or 0 for a miss.</summary>
    private static int Points(string shout)
    {
        var n = Regex.Matches(shout, @"\d+");
        return n.Count == 0 ? 0 : int.Parse(n[^1].Value);
    }

    [Fact]
    public void DartsThreeRoundsOfThreeKeepTheBest()
    {
        Rig.Fresh();
        Rig.Place("Arcade Dartboard", "stand 0 2.5 0 -10");
        Rig.Run("wait 0.1");
        Assert.Contains("Play darts (3 rounds of 3)    [Hold", Rig.Texts);
        // Aim up and to the right, between the treble and double rings on the 18/4 line.
        Rig.Run("press E", "wait 0.5", "move 74 80");

        int total = 0;
        for (int round = 1; round <= 3; round++)
        {
            Assert.True(Shows($"DARTS    Round {round}/3    Dart 1/3"));
            int inRound = 0;
            for (int dart = 0; dart < 3; dart++)
            {
                Rig.Run("click", "wait 0.3");
                // The shout is the line drawn just after the score panel's help text.
                var shout = GUI.Drawn.Where(m => m.Text != null).SkipWhile(m => !m.Text.StartsWith("Best ")).ElementAt(1).Text;
                Assert.Matches(@"^(Treble |Double )?(1|18|4|13)\b", shout);
                inRound += Points(shout);
            }
            total += inRound;
            Assert.True(Shows($"Score {total}    This round {inRound}"));
            if (round < 3)
            {
                Assert.True(Shows($"Round {round}: {inRound} points"));
                Rig.Run("click", "wait 1.6");           // no throw while the banner shows
                Assert.True(Shows($"Score {total}    This round 0"));
            }
        }
        Assert.True(Shows($"Game over: {total} points   NEW BEST!"));
        Assert.Equal(total, Darts.Best);
        Rig.Run("press Escape", "wait 0.1");
        Assert.Contains($"Best {total}    [Hold", Rig.Texts);
    }

    // x is to the thrower's right and y up, in metres from the centre.
    [Theory]
    [InlineData(0f, 0f, 50, "BULLSEYE! 50")]
    [InlineData(0.01f, 0f, 25, "Bull 25")]
    [InlineData(-0.005f, 0.05f, 20, "20")]               // just left of the top: 20, across the wrap
    [InlineData(0f, 0.103f, 60, "Treble 20  (60)")]
    [InlineData(0f, -0.166f, 6, "Double 3  (6)")]
    [InlineData(0f, 0.2f, 0, "Outside the doubles")]
    [InlineData(0f, -0.3f, 0, "Missed the board")]
    public void DartsScoreRingsAndSegments(float x, float y, int points, string shout)
    {
        Assert.Equal(points, Darts.Score(x, y, out var said));
        Assert.Equal(shout, said);
    }

    private static float BallZ(ZenroLix.Placement.Placed green) => green.Go.transform.Find("Ball").localPosition.z;

    [Fact]
    public void MiniGolfPickedUpAfterEightThenHoleInOne()
    {
        Rig.Fresh();
        var green = Rig.Place("Mini Golf Green");
        Rig.Run("wait 0.1");
        Assert.Contains("Play mini golf: The Zigzag (par 3)", Rig.Texts);
        Rig.Run("press T", "wait 0.1");
        Assert.Contains("Play mini golf: The Gate (par 3)    [T]", Rig.Texts);
        Rig.Run("press E", "wait 0.1");
        Assert.True(Shows("Par 3    Strokes 0"));

        // Eight taps leave the ball short; picking up sets no best.
        for (int s = 1; s <= 8; s++)
        {
            float z = BallZ(green);
            Rig.Run("press Space", "wait 1");
            Assert.True(BallZ(green) > z, $"stroke {s} didn't move the ball");
            Assert.True(Shows($"Par 3    Strokes {s}"));
        }
        Assert.True(Shows("Picked up after 8"));
        Assert.False(Shows("New best"));

        // Space replays: straight through the gate at the cup, hard enough to reach it and slow
        // enough to drop.
        Rig.Run("wait 1", "press Space", "wait 0.1");
        Assert.True(Shows("Par 3    Strokes 0"));
        Rig.Run("down Space", "wait 0.6", "up Space");
        Assert.True(Until(() => Shows("HOLE IN ONE!  New best!"), 5f));
        Assert.True(Shows("Par 3    Strokes 1    Best 1"));
        Rig.Run("wait 1", "press E", "wait 0.1");
        Assert.Contains("The Gate (par 3, your best 1)", Rig.Texts);
    }

    // A hard putt along the middle meets the Zigzag's first wall (face at z 1.875 for the ball's
    // centre) or the Straightaway's post (2.815): the ball stops there and comes back.
    [Theory]
    [InlineData(0, 1.875f)]
    [InlineData(2, 2.815f)]
    public void MiniGolfBallBouncesOffWallsAndPosts(int changes, float face)
    {
        Rig.Fresh();
        var green = Rig.Place("Mini Golf Green");
        for (int i = 0; i < changes; i++) Rig.Run("press T", "wait 0.1");
        Rig.Run("press E", "down Space", "wait 0.8", "up Space");
        float far = 0f;
        for (int f = 0; f < 60; f++) { Rig.World.Frame(); far = Math.Max(far, BallZ(green)); }
        Assert.InRange(far, face - 0.1f, face + 1e-3f);
        Assert.True(BallZ(green) < far - 0.3f, $"ball at {BallZ(green)} after reaching {far}");
    }
}
