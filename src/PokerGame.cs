/*
 * Runs a single table of Texas Hold'em in which a seat may bet up to its whole stack. Cards are
 * ints 0–51, with rank c % 13 (0 is a two, 12 an ace) and suit c / 13. StartHand shuffles, deals,
 * posts blinds and sets ToAct. The caller then plays that seat through Fold, CheckCall, RaiseTo or
 * AiAct, and each of these hands off to AfterAction, which picks the next seat, deals the next
 * street or awards the pot. The action methods never check that i equals ToAct, so callers must
 * pass that seat. Street state lives in each seat's Bet and Acted plus CurrentBet and MinRaise,
 * while Total carries a seat's stake across the whole hand until the pot is paid.
 */
using System;
using System.Collections.Generic;

namespace GameRoom
{
    /// <summary>
    /// A complete single-table Texas Hold'em game: blinds, betting rounds,
    /// side pots, showdown with proper hand ranking, and computer opponents
    /// whose play ranges from tight-passive to reckless bluffer.
    /// </summary>
    internal sealed class PokerGame
    {
        public sealed class Seat
        {
            public string Name;
            public bool Human;
            public double Loose;     // 0 tight .. 1 loose
            public double Aggro;     // 0 passive .. 1 aggressive
            public double Bluff;     // 0..1
            public int Chips;
            public int Bet;          // chips in front this street
            public int Total;        // chips put into the pot this hand
            public bool Folded;
            public bool AllIn;
            /// <summary>
            /// Cleared at each new street and for other live seats whenever someone raises; a
            /// betting round ends only once every seat able to bet has Acted and matched
            /// CurrentBet.
            /// </summary>
            public bool Acted;
            public int[] Hole = new int[2];
            public string LastAction = "";

            /// <summary>
            /// True while the seat has not folded and still has chips behind or in the pot.
            /// </summary>
            public bool Active => !Folded && (Chips + Total) > 0;
        }

        public readonly Seat[] Seats;
        public int Button;
        public int Street;            // 0 preflop,1 flop,2 turn,3 river,4 showdown
        public readonly List<int> Board = new List<int>();
        /// <summary>
        /// Highest street Bet on the table, the amount every other live seat must match.
        /// </summary>
        public int CurrentBet;
        /// <summary>
        /// Size of the last full raise; NextStreet resets it to BigBlind.
        /// </summary>
        public int MinRaise;
        public int BigBlind, SmallBlind;
        /// <summary>
        /// -1 means nobody is to act, which is the case after Showdown or Award.
        /// </summary>
        public int ToAct = -1;
        public bool HandOver = true;
        public string Log = "";
        public int HandNo;
        /// <summary>
        /// Seat indices shown as winners of the last hand.
        /// </summary>
        public readonly List<int> Winners = new List<int>();
        public string WinText = "";

        private readonly List<int> _deck = new List<int>();
        private readonly Random _rng;

        /// <summary>
        /// Seat 0 is the human; the Loose, Aggro and Bluff tendencies are not set here, so they
        /// stay 0 unless assigned later.
        /// </summary>
        public PokerGame(string[] names, int buyIn, System.Random rng)
        {
            _rng = rng;
            Seats = new Seat[names.Length];
            for (int i = 0; i < names.Length; i++)
                Seats[i] = new Seat { Name = names[i], Chips = buyIn, Human = i == 0 };
            // Blinds scale with the buy-in, e.g. a buy-in of 1000 gives a big blind of 20 and a
            // small blind of 10, while a buy-in of 50 gives 2 and 1.
            BigBlind = Math.Max(2, buyIn / 50);
            SmallBlind = BigBlind / 2;
            Button = rng.Next(names.Length);
        }

        public int Pot
        {
            get { int t = 0; foreach (var s in Seats) t += s.Total; return t; }
        }

        /// <summary>
        /// Finds the first seat after i, wrapping around, that can still put chips in (not folded,
        /// not all in, chips left); returns -1 if there is none.
        /// </summary>
        private int Next(int i)
        {
            for (int k = 1; k <= Seats.Length; k++)
            {
                int idx = (i + k) % Seats.Length;
                if (!Seats[idx].Folded && !Seats[idx].AllIn && Seats[idx].Chips > 0)
                    return idx;
            }
            return -1;
        }

        /// <summary>
        /// Like Next but only needs chips; because k runs to Seats.Length it can land on i itself,
        /// and it falls back to i when no seat has chips.
        /// </summary>
        private int NextWithChips(int i)
        {
            for (int k = 1; k <= Seats.Length; k++)
            {
                int idx = (i + k) % Seats.Length;
                if (Seats[idx].Chips > 0)
                    return idx;
            }
            return i;
        }

        public void StartHand()
        {
            HandNo++;
            Board.Clear();
            Winners.Clear();
            WinText = "";
            _deck.Clear();
            // Builds a fresh 52-card deck and shuffles it with Fisher–Yates; Draw then takes cards
            // from the end.
            for (int i = 0; i < 52; i++) _deck.Add(i);
            for (int i = _deck.Count - 1; i > 0; i--)
            {
                int j = _rng.Next(i + 1);
                (_deck[i], _deck[j]) = (_deck[j], _deck[i]);
            }
            foreach (var s in Seats)
            {
                s.Bet = 0; s.Total = 0; s.Acted = false; s.LastAction = "";
                // Busted seats are marked folded, so they get no cards and every seat search skips
                // them.
                s.Folded = s.Chips <= 0; s.AllIn = false;
            }
            // With four funded seats and Button 1, the button moves to 2, the small blind is 3,
            // the big blind is 0, and Next(0) makes seat 1 first to act.
            Button = NextWithChips(Button);
            foreach (var s in Seats)
                if (!s.Folded) { s.Hole[0] = Draw(); s.Hole[1] = Draw(); }

            Street = 0;
            int sb = NextWithChips(Button), bb = NextWithChips(sb);
            Post(sb, SmallBlind, "small blind");
            Post(bb, BigBlind, "big blind");
            // CurrentBet is the full big blind even when that seat posted less and went all in.
            CurrentBet = BigBlind;
            MinRaise = BigBlind;
            HandOver = false;
            ToAct = Next(bb);
            Log = Seats[Button].Name + " has the button.";
            // If the blinds leave at most one seat able to act, no betting is possible, so the
            // board is dealt out straight away.
            if (ToAct < 0 || OnlyOneCanAct()) RunOut();
        }

        private int Draw()
        {
            int c = _deck[_deck.Count - 1];
            _deck.RemoveAt(_deck.Count - 1);
            return c;
        }

        /// <summary>
        /// Posts at most the seat's stack, so a short blind puts that seat all in.
        /// </summary>
        private void Post(int i, int amount, string what)
        {
            var s = Seats[i];
            int posted = Math.Min(amount, s.Chips);
            s.Chips -= posted; s.Bet += posted; s.Total += posted;
            if (s.Chips == 0) s.AllIn = true;
            s.LastAction = what;
        }

        public int ToCall(int i) => Math.Max(0, CurrentBet - Seats[i].Bet);

        public void Fold(int i)
        {
            Seats[i].Folded = true;
            Seats[i].Acted = true;
            Seats[i].LastAction = "folds";
            Log = Seats[i].Name + " folds.";
            AfterAction(i);
        }

        /// <summary>
        /// Checks when nothing is owed; otherwise calls as much as the stack allows, so a short
        /// stack calls all in for less.
        /// </summary>
        public void CheckCall(int i)
        {
            var s = Seats[i];
            int need = Math.Min(ToCall(i), s.Chips);
            s.Chips -= need; s.Bet += need; s.Total += need;
            if (s.Chips == 0) s.AllIn = true;
            s.Acted = true;
            s.LastAction = need == 0 ? "checks" : (s.AllIn ? $"calls ${need} (all in)" : $"calls ${need}");
            Log = s.Name + " " + s.LastAction + ".";
            AfterAction(i);
        }

        /// <summary>Raise ("bet") so your street total is <paramref name="to"/>.</summary>
        public void RaiseTo(int i, int to)
        {
            var s = Seats[i];
            int maxTo = s.Bet + s.Chips;               // all you've got
            // A short stack's minimum drops to its stack, so an all-in below a full raise is still
            // accepted.
            int minTo = Math.Min(maxTo, CurrentBet + MinRaise);
            // Example: CurrentBet 40, MinRaise 20, Bet 0, Chips 100 gives a range of 60 to 100, so
            // a request for 50 becomes 60.
            to = Math.Clamp(to, minTo, maxTo);
            // This only happens when the whole stack cannot exceed CurrentBet, and then the action
            // becomes a call.
            if (to <= CurrentBet) { CheckCall(i); return; }

            int put = to - s.Bet;
            s.Chips -= put; s.Bet = to; s.Total += put;
            if (s.Chips == 0) s.AllIn = true;

            int raise = to - CurrentBet;
            // A short all-in raise leaves MinRaise unchanged but still resets Acted for the other
            // seats below.
            if (raise >= MinRaise) MinRaise = raise;     // full raise sets the new minimum
            CurrentBet = to;

            foreach (var o in Seats)
                if (o != s && !o.Folded && !o.AllIn) o.Acted = false;
            s.Acted = true;
            // Preflop anything above the big blind is labelled a raise; every other increase is
            // labelled a bet.
            s.LastAction = s.AllIn ? $"all in for ${to}" : (Street == 0 && to > BigBlind ? $"raises to ${to}" : $"bets ${to}");
            Log = s.Name + " " + s.LastAction + ".";
            AfterAction(i);
        }

        public int MinRaiseTo(int i) => Math.Min(Seats[i].Bet + Seats[i].Chips, CurrentBet + MinRaise);
        public int MaxRaiseTo(int i) => Seats[i].Bet + Seats[i].Chips;

        /// <summary>
        /// True when betting cannot continue: at most one seat is unfolded, no unfolded seat has
        /// chips behind, or the single seat with chips has already matched CurrentBet.
        /// </summary>
        private bool OnlyOneCanAct()
        {
            int canBet = 0;
            foreach (var s in Seats) if (!s.Folded && !s.AllIn && s.Chips > 0) canBet++;
            int alive = 0; foreach (var s in Seats) if (!s.Folded) alive++;
            if (alive <= 1) return true;
            if (canBet == 0) return true;
            // one player left who can bet, matched by everyone who is all-in
            if (canBet == 1)
            {
                foreach (var s in Seats)
                    if (!s.Folded && !s.AllIn && s.Chips > 0 && s.Bet < CurrentBet) return false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Called after each action. A lone survivor takes the pot; an unfinished round passes the
        /// turn with Next(i); otherwise the next street begins.
        /// </summary>
        private void AfterAction(int i)
        {
            int alive = 0, last = -1;
            for (int k = 0; k < Seats.Length; k++) if (!Seats[k].Folded) { alive++; last = k; }
            // Pot is read before Award clears every Total, so the full amount is paid.
            if (alive == 1) { Award(new List<int> { last }, Pot, "everyone else folded"); return; }

            bool roundOver = true;
            foreach (var s in Seats)
            {
                if (s.Folded || s.AllIn || s.Chips <= 0) continue;
                if (!s.Acted || s.Bet < CurrentBet) { roundOver = false; break; }
            }
            if (!roundOver) { ToAct = Next(i); return; }
            NextStreet();
        }

        /// <summary>
        /// Clears street bets and flags, then deals three cards after preflop or one after the flop
        /// and turn; after the river, Street becomes 4 and Showdown runs.
        /// </summary>
        private void NextStreet()
        {
            foreach (var s in Seats) { s.Bet = 0; s.Acted = false; }
            CurrentBet = 0;
            MinRaise = BigBlind;
            if (Street == 0)       { Board.Add(Draw()); Board.Add(Draw()); Board.Add(Draw()); }
            else if (Street < 3)   { Board.Add(Draw()); }
            Street++;
            if (Street > 3) { Showdown(); return; }
            if (OnlyOneCanAct()) { RunOut(); return; }
            // After the flop, action starts with the first seat left of the button that can still
            // act.
            ToAct = Next(Button);
        }

        /// <summary>
        /// Deals whatever board cards are missing and goes straight to showdown when no more
        /// betting can happen.
        /// </summary>
        private void RunOut()
        {
            while (Board.Count < 5) Board.Add(Draw());
            Street = 4;
            Showdown();
        }

        // ---- showdown with side pots ------------------------------------

        private void Showdown()
        {
            Street = 4;
            ToAct = -1;
            var remaining = new int[Seats.Length];
            // Each seat's Total for the hand is split into layers, the main pot and then side
            // pots, by repeatedly taking the smallest remaining contribution.
            for (int i = 0; i < Seats.Length; i++) remaining[i] = Seats[i].Total;

            var scores = new long[Seats.Length];
            for (int i = 0; i < Seats.Length; i++)
                if (!Seats[i].Folded) scores[i] = Best(Seats[i].Hole, Board);

            var eligibleWon = new HashSet<int>();
            while (true)
            {
                // Example: A all in for 50, B and C in for 100. The first layer takes 50 from
                // each, a 150 main pot for all three; the second takes 50 from B and C, a 100 side
                // pot they contest.
                int lowest = int.MaxValue;
                for (int i = 0; i < Seats.Length; i++)
                    if (remaining[i] > 0) lowest = Math.Min(lowest, remaining[i]);
                // Stops once every contribution has been paid out.
                if (lowest == int.MaxValue) break;

                int pot = 0, payers = 0;
                var contributors = new List<int>();
                for (int i = 0; i < Seats.Length; i++)
                {
                    if (remaining[i] <= 0) continue;
                    int take = Math.Min(remaining[i], lowest);
                    pot += take;
                    payers++;
                    remaining[i] -= take;
                    if (!Seats[i].Folded) contributors.Add(i);
                }
                if (contributors.Count == 0) // can't happen, but never lose chips
                    for (int i = 0; i < Seats.Length; i++) if (!Seats[i].Folded) { contributors.Add(i); break; }

                long best = -1;
                foreach (int i in contributors) if (scores[i] > best) best = scores[i];
                var winners = contributors.FindAll(i => scores[i] == best);
                // Ties split a layer evenly; chips that do not divide go to the first winner in
                // seat order, since FindAll keeps the ascending seat order of contributors.
                int share = pot / winners.Count;
                int remainder = pot - share * winners.Count; // odd chip(s)
                // A layer with one payer is an uncalled excess returned to its owner, so it does
                // not count as a win.
                foreach (int i in winners) { Seats[i].Chips += share; if (payers > 1) eligibleWon.Add(i); }
                Seats[winners[0]].Chips += remainder;
            }
            foreach (var s in Seats) s.Total = 0;

            Winners.Clear();
            // Any seat that won at least one layer someone else paid into is listed, so a side-pot
            // winner appears beside the main-pot winner and a refunded uncalled bet does not.
            Winners.AddRange(eligibleWon);
            var names = new List<string>();
            foreach (int i in Winners) names.Add(Seats[i].Name);
            long topScore = -1;
            // The announced hand is the best score among the listed winners.
            foreach (int i in Winners) if (scores[i] > topScore) topScore = scores[i];
            WinText = string.Join(" and ", names) + (Winners.Count > 1 ? " split the pot" : " wins")
                      + " with " + HandName(topScore);
            Log = WinText + ".";
            HandOver = true;
        }

        /// <summary>
        /// Pays an uncontested pot to winners[0] without comparing hands.
        /// </summary>
        private void Award(List<int> winners, int amount, string why)
        {
            // uncontested: no showdown, so nothing was shown/tabled
            foreach (var s in Seats) s.Total = 0;
            Seats[winners[0]].Chips += amount;
            Winners.Clear();
            Winners.AddRange(winners);
            WinText = $"{Seats[winners[0]].Name} wins ${amount} ({why})";
            Log = WinText + ".";
            ToAct = -1;
            HandOver = true;
        }

        /// <summary>Best 5-card score for 2 hole cards plus a board of 3–5 cards.</summary>
        public static long Best(int[] hole, List<int> board)
        {
            // Joins the two hole cards and the board into one list for the general scorer.
            var all = new List<int>(7) { hole[0], hole[1] };
            all.AddRange(board);
            return Best(all);
        }

        /// <summary>
        /// Scores the best five-card hand from the given cards. Fewer than five cards score 0, and
        /// five cards are scored as they are.
        /// </summary>
        public static long Best(List<int> cards)
        {
            long best = 0;
            int n = cards.Count;
            var five = new int[5];
            if (n <= 5)
            {
                for (int i = 0; i < n; i++) five[i] = cards[i];
                if (n != 5) return 0;
                return Score5(five);
            }
            // For seven cards, dropping every pair of cards covers all 21 five-card hands. For six
            // cards this loop leaves only four, so k is never 5 and nothing is scored.
            for (int skip1 = 0; skip1 < n; skip1++)
                for (int skip2 = skip1 + 1; skip2 < n; skip2++)
                {
                    int k = 0;
                    for (int i = 0; i < n; i++) if (i != skip1 && i != skip2) five[k++] = cards[i];
                    if (k == 5) best = Math.Max(best, Score5(five));
                }
            // Six cards (a turn board) are handled by dropping one card at a time.
            if (n == 6)
            {
                for (int skip = 0; skip < 6; skip++)
                {
                    int k = 0;
                    for (int i = 0; i < 6; i++) if (i != skip) five[k++] = cards[i];
                    best = Math.Max(best, Score5(five));
                }
            }
            return best;
        }

        private static readonly string[] Cats = { "high card", "a pair", "two pair", "three of a kind", "a straight", "a flush", "a full house", "four of a kind", "a straight flush" };
        /// <summary>
        /// Score5 stores the category above five 4-bit fields, so shifting right by 20 bits
        /// recovers it; a score of 0, meaning too few cards, gets a generic name.
        /// </summary>
        public static string HandName(long score) => score > 0 ? Cats[(int)(score >> 20)] : "the best hand";

        /// <summary>
        /// Scores packs a category from 0 (high card) to 8 (straight flush) followed by five hex
        /// digits of ranks, so comparing the longs compares hands.
        /// </summary>
        public static long Score5(int[] c)
        {
            var count = new int[13];
            bool flush = true;
            int[] ranks = new int[5];
            for (int i = 0; i < 5; i++)
            {
                ranks[i] = c[i] % 13;
                count[ranks[i]]++;
                // The hand is a flush only if every card shares the first card's suit.
                if (c[i] / 13 != c[0] / 13) flush = false;
            }
            // straight: top rank of run (ace-low counts as 3)
            int straight = -1;
            for (int top = 12; top >= 4; top--)
            {
                bool run = true;
                // Five consecutive ranks appearing exactly once form a straight whose top rank is
                // top.
                for (int k = 0; k < 5; k++) if (count[top - k] != 1) { run = false; break; }
                if (run) { straight = top; break; }
            }
            // The wheel A-2-3-4-5 counts as a straight topped by rank 3, the five, so it ranks
            // below 6-high.
            if (straight < 0 && count[12] == 1 && count[0] == 1 && count[1] == 1 && count[2] == 1 && count[3] == 1)
                straight = 3; // five-high

            // groups sorted by (count, rank) desc
            var groups = new List<int>();
            // Ranks ordered by how often they appear and then by rank. For K-K-K-5-5 this gives
            // [K, 5], which puts the trips ahead of the pair when breaking ties.
            for (int want = 4; want >= 1; want--)
                for (int r = 12; r >= 0; r--)
                    if (count[r] == want) groups.Add(r);

            int cat;
            if (straight >= 0 && flush) cat = 8;
            else if (count[groups[0]] == 4) cat = 7;
            else if (count[groups[0]] == 3 && count[groups[1]] == 2) cat = 6;
            else if (flush) cat = 5;
            else if (straight >= 0) cat = 4;
            else if (count[groups[0]] == 3) cat = 3;
            else if (count[groups[0]] == 2 && count[groups[1]] == 2) cat = 2;
            else if (count[groups[0]] == 2) cat = 1;
            else cat = 0;

            long score = cat;
            // A straight is ranked only by its top card, placed in the first field with the rest
            // zero.
            if (cat == 8 || cat == 4) { score = score * 16 + straight; for (int i = 0; i < 4; i++) score *= 16; return score; }
            // Empty tie-break fields are padded with 0, so a full house scores as category, trip
            // rank, pair rank, 0, 0.
            for (int i = 0; i < 5; i++) score = score * 16 + (i < groups.Count ? groups[i] : 0);
            return score;
        }

        public static string CardText(int c)
        {
            string[] ranks = { "2", "3", "4", "5", "6", "7", "8", "9", "T", "J", "Q", "K", "A" };
            string[] suits = { "♠", "♥", "♦", "♣" };
            return ranks[c % 13].Replace("T", "10") + suits[c / 13];
        }
        /// <summary>
        /// Suits 1 and 2 are hearts and diamonds, matching the symbols in CardText.
        /// </summary>
        public static bool Red(int c) => c / 13 == 1 || c / 13 == 2;

        // ---- equity by Monte Carlo --------------------------------------

        public double Equity(int i, int trials)
        {
            int opp = 0;
            for (int k = 0; k < Seats.Length; k++) if (k != i && !Seats[k].Folded) opp++;
            if (opp == 0) return 1;
            var known = new HashSet<int> { Seats[i].Hole[0], Seats[i].Hole[1] };
            foreach (var c in Board) known.Add(c);
            var pool = new List<int>();
            for (int c = 0; c < 52; c++) if (!known.Contains(c)) pool.Add(c);

            double share = 0;
            var work = new List<int>(5);
            var all = new List<int>(7);
            for (int t = 0; t < trials; t++)
            {
                // partial shuffle for the runout + opponents
                for (int k = 0; k < pool.Count; k++)
                {
                    int j = _rng.Next(k, pool.Count);
                    (pool[k], pool[j]) = (pool[j], pool[k]);
                    // Only the first 2*opp+7 cards are shuffled, which is enough for up to five
                    // board cards and two per opponent.
                    if (k > 2 * opp + 5) break;
                }
                int ptr = 0;
                work.Clear();
                work.AddRange(Board);
                while (work.Count < 5) work.Add(pool[ptr++]);

                all.Clear(); all.Add(Seats[i].Hole[0]); all.Add(Seats[i].Hole[1]); all.AddRange(work);
                long mine = Best(all);
                bool beaten = false; int ties = 0;
                for (int o = 0; o < opp; o++)
                {
                    all.Clear(); all.Add(pool[ptr++]); all.Add(pool[ptr++]); all.AddRange(work);
                    long theirs = Best(all);
                    // Once one opponent wins, the trial counts as a loss and the remaining
                    // opponents are skipped.
                    if (theirs > mine) { beaten = true; break; }
                    if (theirs == mine) ties++;
                }
                // Example: two opponents with one tying gives a share of 0.5 for that trial.
                if (!beaten) share += ties > 0 ? 1.0 / (ties + 1) : 1.0;
            }
            return share / trials;
        }

        // ---- computer play ----------------------------------------------

        public void AiAct(int i)
        {
            var s = Seats[i];
            // Each decision runs 220 Monte Carlo trials, so AI strength comes from sampled equity
            // plus the seat's tendencies.
            double eq = Equity(i, 220);
            int call = ToCall(i);
            int potNow = Pot;
            // The fraction of the final pot the call would be, e.g. calling 20 into 60 gives 0.25.
            double potOdds = call == 0 ? 0 : (double)call / (potNow + call);
            double roll = _rng.NextDouble();

            // looser players play more hands
            double read = eq + (s.Loose - 0.5) * 0.12 + (roll - 0.5) * 0.10;

            if (call == 0)
            {
                // With nothing to call, the AI bets 45% to 85% of the pot on a strong read, or
                // with probability Bluff regardless of its hand; the size is never below the
                // minimum raise.
                if (read > 0.62 || roll < s.Bluff)
                {
                    int size = (int)(potNow * (0.45 + 0.4 * s.Aggro * _rng.NextDouble()));
                    RaiseTo(i, Math.Max(MinRaiseTo(i), size));
                }
                else CheckCall(i);
                return;
            }
            // A big raise on a very strong read, more often for aggressive seats, sized from 60%
            // to 110% of the pot above the current bet.
            if (read > 0.78 && roll < 0.4 + 0.4 * s.Aggro)
            {
                int target = CurrentBet + (int)Math.Max(MinRaise, potNow * (0.6 + 0.5 * s.Aggro));
                RaiseTo(i, target);
                return;
            }
            // Calls when the read beats the pot odds plus a margin that loose seats shrink, and
            // always calls a cheap bet (at most the big blind) on a read above 0.22.
            if (read > potOdds + 0.06 - s.Loose * 0.1 || call <= BigBlind && read > 0.22)
            {
                CheckCall(i);
                return;
            }
            // sometimes semi-bluff on a busted draw / marginal spot
            if (roll < s.Bluff * 0.5 && Street < 3)
            {
                RaiseTo(i, CurrentBet + MinRaise);
                return;
            }
            Fold(i);
        }
    }
}
