/*
 * Exercises PokerGame through xUnit tests. One theory checks that Best scores hands in poker order
 * and that HandName names them. The facts drive whole hands through StartHand, CheckCall, RaiseTo
 * and Fold, then check the resulting stacks, pots, winners and texts. Table builds a seated game
 * and starts the hand, CheckDownToRiver checks every street through, and Deal then swaps in chosen
 * board and hole cards so each showdown has a fixed outcome. The last test plays random hands with
 * bots and checks that no chips are created or lost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace GameRoom.Tests;

public class PokerTests
{
    // Card codes: rank "23456789TJQKA" index + 13 * suit index in "shdc".
    private static int Card(string s) => "shdc".IndexOf(s[1]) * 13 + "23456789TJQKA".IndexOf(s[0]);
    private static List<int> Cards(string s) => s.Split(' ').Select(Card).ToList();

    // A table where seat 0 has the button, so seat 1 posts the small and seat 2 the big blind.
    private static PokerGame Table(int bigBlind, params int[] chips)
    {
        // Each seat is named "P" plus its index, and the stacks passed in overwrite whatever the
        // constructor gave each seat.
        var g = new PokerGame(chips.Select((_, i) => "P" + i).ToArray(), bigBlind * 50, new Random(1));
        for (int i = 0; i < chips.Length; i++) g.Seats[i].Chips = chips[i];
        // The tests below rely on this setting, made before StartHand, to place the blinds on
        // seats 1 and 2 with seat 0 first to act preflop.
        g.Button = chips.Length - 1;
        g.StartHand();
        return g;
    }

    private static void CheckDownToRiver(PokerGame g)
    {
        // Street 3 is the river, so the loop stops there, and the cap of 12 calls turns a betting
        // round that never closes into a failure rather than a hang.
        for (int n = 0; g.Street < 3; n++) { Assert.True(n < 12, "betting never closes"); g.CheckCall(g.ToAct); }
        Assert.Equal(5, g.Board.Count);
    }

    private static void Deal(PokerGame g, string board, params string[] holes)
    {
        // Runs after the game's own five board cards are out, so it replaces them rather than
        // adding to them; the hole strings map to seats in order.
        g.Board.Clear(); g.Board.AddRange(Cards(board));
        for (int i = 0; i < holes.Length; i++) g.Seats[i].Hole = Cards(holes[i]).ToArray();
    }

    /// <summary>
    /// Sign 1 means hand a scores above hand b, and 0 means a tie. Name is always the category of
    /// hand a, and inputs may have five, six or seven cards.
    /// </summary>
    [Theory]
    [InlineData("5h 6h 7h 8h 9h Tc 2d", "Ac Ad Ah As Kd Qc 2c", 1, "a straight flush")]   // beats the higher plain straight in it too
    [InlineData("2c 2d 2h 2s 3c", "Ac Ad Ah Kc Kd", 1, "four of a kind")]
    [InlineData("3c 3d 3h 2c 2d", "2h 2s 2d Ac Ad", 1, "a full house")]                    // trips rank first
    [InlineData("3c 3d 3h 2c 2d", "Ah Kh Qh Jh 9h", 1, "a full house")]
    [InlineData("Ah 2h 7h 9h Kc Kd Jh", "Tc Jd Qh Ks Ac 2c 2d", 1, "a flush")]             // best five of seven
    [InlineData("2c 3d 4h 5s 6c", "Ac 2d 3h 4s 5c", 1, "a straight")]                      // wheel is the lowest straight
    [InlineData("Ac 2d 3h 4s 5c", "Ac Ad Ah Kc Qd", 1, "a straight")]
    [InlineData("2c 2d 2h 4s 5c", "Ac Ad Kh Ks Qc", 1, "three of a kind")]
    [InlineData("Kc Kd 2h 2s 3c", "Qc Qd Jh Js Ac", 1, "two pair")]
    [InlineData("2c 2d 4h 5s 7c", "Ac Kd Qh Js 9c", 1, "a pair")]
    [InlineData("Kc Kd Ah 5s 3c", "Kh Ks Qh Js 9c", 1, "a pair")]                          // kicker
    [InlineData("Ac Kd Qh Js 9c", "Ac Kd Qh Js 8d", 1, "high card")]                       // last kicker
    [InlineData("Qs Js Ts 9s 8s 2c", "Ac Ad Ah As 2d 3d", 1, "a straight flush")]          // six cards
    [InlineData("As Ks Qs Js Ts 2c 3d", "As Ks Qs Js Ts 4h 5h", 0, "a straight flush")]    // board plays: tie
    public void HandsRankInPokerOrder(string a, string b, int sign, string name)
    {
        long sa = PokerGame.Best(Cards(a)), sb = PokerGame.Best(Cards(b));
        Assert.Equal(sign, Math.Sign(sa.CompareTo(sb)));
        Assert.Equal(name, PokerGame.HandName(sa));
    }

    [Fact]
    public void ShortAllInWinsOnlyTheMainPotAndTheSidePotGoesToTheNextBest()
    {
        // Traced: preflop puts 4 from each seat in a pot of 12. On the river seat 0's 56 makes a
        // main pot of 12 + 3 * 56 = 180 for its kings. The remaining 44 from each of seats 1 and 2
        // makes a side pot of 88, which the aces win: 196 - 100 + 88 = 184.
        var g = Table(4, 60, 200, 200);
        CheckDownToRiver(g);
        Deal(g, "2c 7d 9h Jc Ks", "Kc Kd", "Ac Ad", "3c 4d");
        g.RaiseTo(1, 100);
        g.CheckCall(2);
        g.CheckCall(0);                          // all in for 56 more
        Assert.True(g.HandOver);
        Assert.Equal(new[] { 180, 184, 96 }, g.Seats.Select(s => s.Chips));
        Assert.Equal(new[] { 0, 1 }, g.Winners.OrderBy(i => i));
    }

    [Fact]
    public void TheUncalledPartOfABiggerAllInIsHandedBackNotWon()
    {
        // Traced: the pot is 12 plus 96 from each of seats 0 and 1, so 204 goes to seat 1's
        // queens. Seat 0 gets back its uncalled 200 and ends with 296 - 296 + 200 = 200.
        var g = Table(4, 300, 100, 200);
        CheckDownToRiver(g);
        Deal(g, "5h Qs Tc 2h 8h", "Td 9c", "Kd Qd", "3c 4d");
        g.CheckCall(1); g.CheckCall(2);
        g.RaiseTo(0, 5000);                      // all in for 296
        g.CheckCall(1);                          // all in for 96
        g.Fold(2);
        Assert.Equal(new[] { 200, 204, 196 }, g.Seats.Select(s => s.Chips));
        Assert.Equal(new[] { 1 }, g.Winners);
        Assert.Equal("P1 wins with a pair", g.WinText);
    }

    [Fact]
    public void TiedHandsSplitThePotWithTheOddChipToTheFirstSeat()
    {
        // Traced: the pot is 3 + 1 + 3 = 7, split between seats 0 and 2 as 4 and 3, so the stacks
        // end at 147 + 4, 149 and 147 + 3.
        var g = Table(3, 150, 150, 150);
        g.CheckCall(0);
        g.Fold(1);                               // leaves its small blind of 1 in the pot
        CheckDownToRiver(g);
        Deal(g, "As Ks Qs Js Ts", "2c 3d", "4c 5c", "2d 3c");
        g.CheckCall(2); g.CheckCall(0);
        Assert.Equal(new[] { 151, 149, 150 }, g.Seats.Select(s => s.Chips));
        Assert.Contains("split the pot", g.WinText);
    }

    [Fact]
    public void BigBlindGetsItsOptionAndARaiseReopensTheAction()
    {
        var g = Table(20, 1000, 1000, 1000);
        g.CheckCall(0); g.CheckCall(1);
        Assert.Equal((0, 2), (g.Street, g.ToAct));
        g.RaiseTo(2, 60);
        g.CheckCall(0);
        Assert.Equal((0, 1), (g.Street, g.ToAct));
        g.CheckCall(1);
        // On the flop the bet is reset to 0, seat 1 acts first, and the minimum bet falls back to
        // the big blind of 20.
        Assert.Equal((1, 1, 3, 0, 20), (g.Street, g.ToAct, g.Board.Count, g.CurrentBet, g.MinRaiseTo(1)));
    }

    [Fact]
    public void RaisesAreClampedBetweenTheMinimumRaiseAndTheStack()
    {
        var g = Table(20, 1000, 1000, 200);
        // MinRaiseTo and MaxRaiseTo are totals for the street, not amounts added: seat 2 has 20
        // posted and 180 left, so both cap at 200.
        Assert.Equal((40, 1000), (g.MinRaiseTo(0), g.MaxRaiseTo(0)));
        g.RaiseTo(0, 100);                       // raise of 80 sets the new minimum
        Assert.Equal((180, 1000), (g.MinRaiseTo(1), g.MaxRaiseTo(1)));
        g.RaiseTo(1, 120);                       // below the minimum: clamped up
        Assert.Equal(180, g.CurrentBet);
        Assert.Equal((200, 200), (g.MinRaiseTo(2), g.MaxRaiseTo(2)));
        g.RaiseTo(2, 5000);                      // short all in: raise of 20 keeps the minimum at 80
        Assert.True(g.Seats[2].AllIn);
        Assert.Equal((200, 280), (g.CurrentBet, g.MinRaiseTo(0)));
        g.Fold(0); g.Fold(1);
        // Seat 2 takes 100 + 180 + 200 = 480, its whole stake plus both callers' chips.
        Assert.Equal(480, g.Seats[2].Chips);     // uncontested pot, all of it
        Assert.Equal(new[] { 2 }, g.Winners);
    }

    [Fact]
    public void AStackThatCannotPassTheBetOnlyCalls()
    {
        var g = Table(20, 20, 1000, 1000);
        g.RaiseTo(0, 40);
        // A raise the stack cannot reach becomes an all-in call, leaving the bet and the minimum
        // raise unchanged at 20.
        Assert.Equal((20, 20, 0), (g.CurrentBet, g.MinRaise, g.Seats[0].Chips));
        Assert.Equal("calls $20 (all in)", g.Seats[0].LastAction);
    }

    // The bots and random human actions play many hands: chips are never created or lost, someone
    // always can act while the hand runs, and every hand ends.
    [Fact]
    public void RandomHandsKeepChipsAndAlwaysFinish()
    {
        var rng = new Random(5);
        for (int game = 0; game < 3; game++)
        {
            var g = new PokerGame(new[] { "You", "Jim", "Marcus", "Tony" }, 100, new Random(game));
            g.Seats[1].Aggro = 0.7; g.Seats[2].Loose = 0.7; g.Seats[3].Aggro = 0.9; g.Seats[3].Bluff = 0.3;
            // Four seats times the 100 passed to the constructor; it grows whenever a busted bot
            // is refilled.
            int total = 400;
            for (int hand = 0; hand < 12 && g.Seats[0].Chips > 0; hand++)
            {
                g.StartHand();
                for (int steps = 0; !g.HandOver; steps++)
                {
                    Assert.True(steps < 100, "hand never ends");
                    int i = g.ToAct;
                    // Whoever is to act must be a live seat that can still put chips in.
                    Assert.True(i >= 0 && !g.Seats[i].Folded && !g.Seats[i].AllIn && g.Seats[i].Chips > 0);
                    if (i > 0) g.AiAct(i);
                    else switch (rng.Next(4))
                    {
                        case 0: g.Fold(0); break;
                        case 1: g.CheckCall(0); break;
                        case 2: g.RaiseTo(0, g.MinRaiseTo(0)); break;
                        default: g.RaiseTo(0, g.MaxRaiseTo(0)); break;
                    }
                    // Chips are conserved after every single action, not just at the end of the
                    // hand.
                    Assert.Equal(total, g.Seats.Sum(s => s.Chips) + g.Pot);
                }
                Assert.Equal(0, g.Pot);
                // Busted bots are refilled so play continues, and total is raised by the same 100
                // so the conservation check still holds.
                for (int i = 1; i < 4; i++) if (g.Seats[i].Chips <= 0) { g.Seats[i].Chips = 100; total += 100; }
            }
        }
    }
}
