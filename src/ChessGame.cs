/*
 * Holds a chess position as a 64-square array plus side, castling rights, en-passant square,
 * clocks and a Zobrist hash, and plays a full game on it. Pseudo generates moves, Make and Unmake
 * apply and revert them through an Undo record, and Legal, Perft, Result and the search all filter
 * moves by making each one and testing whether the mover's king is attacked. Play is the only path
 * that advances FullMove and appends to the repetition history, so search never affects draw
 * detection. BestMove picks a move through a negamax alpha-beta search scored by Evaluate, with
 * level-dependent depth, randomness and a node budget.
 */
using System;
using System.Collections.Generic;

namespace GameRoom;

/// <summary>
/// A small, strong chess engine: 0x88-free mailbox board, legal-move generation
/// (castling, en passant, promotion), Zobrist hashing, repetition handling,
/// and an alpha–beta search with quiescence, MVV-LVA ordering and a
/// piece-square-table evaluation. Strength is tunable via the level passed to BestMove.
/// </summary>
internal sealed class ChessGame
{
    /// <summary>
    /// Index is rank*8+file, so 0 is a1 and 63 is h8; magnitude is 1 pawn, 2 knight, 3 bishop, 4
    /// rook, 5 queen, 6 king.
    /// </summary>
    public readonly int[] B = new int[64];          // >0 white (1..6), <0 black (-6..-1)
    public int Side = 1;                            // side to move
    /// <summary>
    /// Rights are bits, not a count, and the 0..15 value also indexes ZCastle directly.
    /// </summary>
    public int Castle = 0b1111;                     // WK=1 WQ=2 BK=4 BQ=8
    public int Ep = -1;                             // en-passant target square
    public int Half;                                // 50-move clock
    public int FullMove = 1;
    public ulong Hash;
    /// <summary>
    /// Hashes of every position reached through Play, Reset or LoadFen, counted by Result for
    /// threefold repetition.
    /// </summary>
    private readonly List<ulong> _history = new();

    public ChessGame() { Reset(); }

    public void Reset()
    {
        Array.Clear(B, 0, 64);
        // Back-rank pieces a to h by kind; white fills rank 1 and black gets the same kinds
        // negated on rank 8.
        int[] back = { 4, 2, 3, 5, 6, 3, 2, 4 };
        for (int f = 0; f < 8; f++)
        {
            B[f] = back[f]; B[8 + f] = 1;
            B[48 + f] = -1; B[56 + f] = -back[f];
        }
        Side = 1; Castle = 0b1111; Ep = -1; Half = 0; FullMove = 1;
        Hash = ComputeHash(); _history.Clear(); _history.Add(Hash);
    }

    public ChessGame Clone()
    {
        var c = new ChessGame();
        Array.Copy(B, c.B, 64);
        c.Side = Side; c.Castle = Castle; c.Ep = Ep; c.Half = Half; c.FullMove = FullMove;
        // History is copied too, so repetition detection on the copy sees the same past positions.
        c.Hash = Hash; c._history.Clear(); c._history.AddRange(_history);
        return c;
    }

    /// <summary>Load a position from a FEN (piece placement + side (+ castling/ep/half/full)).</summary>
    public void LoadFen(string fen)
    {
        Array.Clear(B, 0, 64);
        var parts = fen.Split(' ');
        // FEN lists rank 8 first, so r starts at 7 and drops at each slash.
        int r = 7, f = 0;
        foreach (var ch in parts[0])
        {
            if (ch == '/') { r--; f = 0; continue; }
            if (char.IsDigit(ch)) { f += ch - '0'; continue; }
            // Kind is position in the letter list plus one; uppercase means white.
            int v = "pnbrqk".IndexOf(char.ToLower(ch)) + 1;
            B[r * 8 + f] = char.IsUpper(ch) ? v : -v;
            f++;
        }
        Side = parts[1] == "w" ? 1 : -1;
        Castle = 0;
        string castling = parts.Length > 2 ? parts[2] : "-";
        if (castling.Contains('K')) Castle |= 0b0001;
        if (castling.Contains('Q')) Castle |= 0b0010;
        if (castling.Contains('k')) Castle |= 0b0100;
        if (castling.Contains('q')) Castle |= 0b1000;
        // An algebraic square such as e3 becomes file 4 plus rank 2 times 8, giving 20.
        Ep = parts.Length < 4 || parts[3] == "-" ? -1 : (parts[3][0] - 'a') + ((parts[3][1] - '1') * 8);
        // The fields after the side to move are optional.
        Half = parts.Length > 4 ? int.Parse(parts[4]) : 0;
        FullMove = parts.Length > 5 ? int.Parse(parts[5]) : 1;
        Hash = ComputeHash(); _history.Clear(); _history.Add(Hash);
    }

    private static readonly ulong[,] ZPiece = new ulong[13, 64];
    private static readonly ulong[] ZCastle = new ulong[16];
    private static readonly ulong[] ZEp = new ulong[8];
    private static readonly ulong ZSide;
    static ChessGame()
    {
        // A fixed seed makes every run produce the same keys, so hashes are reproducible between
        // runs.
        var rnd = new Random(20261107);
        ulong Next()
        {
            // Eight random bytes are packed into one 64-bit key.
            Span<byte> s = stackalloc byte[8]; rnd.NextBytes(s);
            return BitConverter.ToUInt64(s.ToArray(), 0);
        }
        for (int i = 0; i < 13; i++) for (int j = 0; j < 64; j++) ZPiece[i, j] = Next();
        for (int i = 0; i < 16; i++) ZCastle[i] = Next();
        for (int i = 0; i < 8; i++) ZEp[i] = Next();
        ZSide = Next();
    }

    private ulong ComputeHash()
    {
        ulong h = 0;
        // Piece codes -6..6 shift to 0..12; index 6 is never used since empty squares are skipped.
        for (int i = 0; i < 64; i++) if (B[i] != 0) h ^= ZPiece[B[i] + 6, i];
        h ^= ZCastle[Castle];
        // Only the file of the en-passant square is hashed.
        if (Ep >= 0) h ^= ZEp[Ep % 8];
        if (Side < 0) h ^= ZSide;
        return h;
    }

    // ─────────────────────────────────────────── attack detection

    private static readonly int[] KnightD = { 6, 10, 15, 17, -6, -10, -15, -17 };
    private static readonly (int f, int r)[] KnightFR = { (1, 2), (2, 1), (2, -1), (1, -2), (-1, -2), (-2, -1), (-2, 1), (-1, 2) };
    private static readonly (int f, int r)[] KingFR = { (1, 0), (1, 1), (0, 1), (-1, 1), (-1, 0), (-1, -1), (0, -1), (1, -1) };
    private static readonly (int f, int r)[] Diag = { (1, 1), (1, -1), (-1, 1), (-1, -1) };
    private static readonly (int f, int r)[] Orth = { (1, 0), (-1, 0), (0, 1), (0, -1) };

    /// <summary>
    /// Reports whether any piece of colour by (1 or -1) attacks sq, by looking outward from sq for
    /// each piece type that could reach it.
    /// </summary>
    public bool Attacked(int sq, int by)
    {
        int f = sq % 8, r = sq / 8;
        // A pawn of colour by attacks from one rank behind the target from its own side: for white
        // attacking e4 (28) it looks at d3 and f3 on rank 2.
        int pr = r - by;
        if (pr >= 0 && pr < 8)
        {
            if (f > 0 && B[pr * 8 + f - 1] == by) return true;
            if (f < 7 && B[pr * 8 + f + 1] == by) return true;
        }
        // Knight and king attacks are symmetric, so the same offsets from sq find an attacker of
        // code by*2 or by*6.
        foreach (var d in KnightFR) { int nf = f + d.f, nr = r + d.r; if (nf < 0 || nf > 7 || nr < 0 || nr > 7) continue; if (B[nr * 8 + nf] == by * 2) return true; }
        foreach (var d in KingFR) { int nf = f + d.f, nr = r + d.r; if (nf < 0 || nf > 7 || nr < 0 || nr > 7) continue; if (B[nr * 8 + nf] == by * 6) return true; }
        foreach (var d in Diag)
        {
            int nf = f + d.f, nr = r + d.r;
            while (nf >= 0 && nf < 8 && nr >= 0 && nr < 8)
            {
                int v = B[nr * 8 + nf];
                // The first piece met on a ray blocks it; it attacks only if it is a bishop or
                // queen of colour by.
                if (v != 0) { if (v == by * 3 || v == by * 5) return true; break; }
                nf += d.f; nr += d.r;
            }
        }
        foreach (var d in Orth)
        {
            int nf = f + d.f, nr = r + d.r;
            while (nf >= 0 && nf < 8 && nr >= 0 && nr < 8)
            {
                int v = B[nr * 8 + nf];
                // Orthogonal rays do the same for rooks and queens.
                if (v != 0) { if (v == by * 4 || v == by * 5) return true; break; }
                nf += d.f; nr += d.r;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns -1 when the side has no king, and InCheck then reports false.
    /// </summary>
    public int KingSq(int side) { for (int i = 0; i < 64; i++) if (B[i] == side * 6) return i; return -1; }
    public bool InCheck(int side) { int k = KingSq(side); return k >= 0 && Attacked(k, -side); }

    // ─────────────────────────────────────────── move generation

    public struct Move
    {
        public int From, To, Promo;   // Promo: 0 none, 2 N,3 B,4 R,5 Q
        public bool Castle, EnPassant;
        /// <summary>
        /// Coordinate notation such as e7e8q; Promo 2..5 maps to the letters n, b, r, q.
        /// </summary>
        public override string ToString() => Sq(From) + Sq(To) + (Promo != 0 ? "nbrq"[Promo - 2].ToString() : "");
    }

    /// <summary>
    /// Generates moves for Side without checking whether the mover's king is left in check; callers
    /// must filter by making each move.
    /// </summary>
    public List<Move> Pseudo()
    {
        var list = new List<Move>(48);
        int us = Side;
        for (int from = 0; from < 64; from++)
        {
            int p = B[from];
            if (p == 0 || Math.Sign(p) != us) continue;
            int kind = Math.Abs(p);
            int f = from % 8, r = from / 8;
            switch (kind)
            {
                case 1: // pawn
                {
                    int dir = us * 8;
                    int start = us > 0 ? 1 : 6;
                    int last = us > 0 ? 7 : 0;
                    int to1 = from + dir;
                    // The bound check keeps to1 on the board; a double push is only tried from the
                    // start rank, where to2 is always on the board.
                    if (to1 is >= 0 and < 64 && B[to1] == 0)
                    {
                        AddPawn(list, from, to1, last);
                        int to2 = to1 + dir;
                        if (r == start && B[to2] == 0) list.Add(new Move { From = from, To = to2 });
                    }
                    foreach (var df in new[] { -1, 1 })
                    {
                        int nf = f + df, nr = r + us;
                        if (nf < 0 || nf > 7 || nr < 0 || nr > 7) continue;
                        int to = nr * 8 + nf;
                        // A diagonal square is taken either by an enemy piece or, when empty and
                        // equal to Ep, as an en-passant capture.
                        if (B[to] != 0 && Math.Sign(B[to]) == -us) AddPawn(list, from, to, last);
                        else if (to == Ep) list.Add(new Move { From = from, To = to, EnPassant = true });
                    }
                    break;
                }
                case 2: foreach (var d in KnightFR) Step(list, from, f + d.f, r + d.r, us); break;
                case 3: Slide(list, from, Diag, us); break;
                case 4: Slide(list, from, Orth, us); break;
                case 5: Slide(list, from, Diag, us); Slide(list, from, Orth, us); break;
                case 6:
                {
                    foreach (var d in KingFR) Step(list, from, f + d.f, r + d.r, us);
                    int home = us > 0 ? 4 : 60;
                    // Castling needs the king on its home square and not in check; each side then
                    // needs its rights bit, empty squares between king and rook, the rook in
                    // place, and safe squares for the king to cross and land on.
                    if (from == home && !Attacked(home, -us))
                    {
                        int shortBit = us > 0 ? 0b0001 : 0b0100, longBit = us > 0 ? 0b0010 : 0b1000;
                        if ((Castle & shortBit) != 0 && B[home + 1] == 0 && B[home + 2] == 0 && B[home + 3] == us * 4
                            && !Attacked(home + 1, -us) && !Attacked(home + 2, -us))
                            list.Add(new Move { From = home, To = home + 2, Castle = true });
                        if ((Castle & longBit) != 0 && B[home - 1] == 0 && B[home - 2] == 0 && B[home - 3] == 0 && B[home - 4] == us * 4
                            && !Attacked(home - 1, -us) && !Attacked(home - 2, -us))
                            list.Add(new Move { From = home, To = home - 2, Castle = true });
                    }
                    break;
                }
            }
        }
        return list;
    }

    private static void AddPawn(List<Move> list, int from, int to, int lastRank)
    {
        // A move to the last rank becomes four moves, queen first, since Promo runs 5 down to 2.
        if (to / 8 == lastRank) for (int k = 5; k >= 2; k--) list.Add(new Move { From = from, To = to, Promo = k });
        else list.Add(new Move { From = from, To = to });
    }

    private void Step(List<Move> list, int from, int nf, int nr, int us)
    {
        if (nf < 0 || nf > 7 || nr < 0 || nr > 7) return;
        int to = nr * 8 + nf;
        // Single-step pieces may land on an empty square or capture an enemy; own pieces block.
        if (B[to] == 0 || Math.Sign(B[to]) == -us) list.Add(new Move { From = from, To = to });
    }

    private void Slide(List<Move> list, int from, (int f, int r)[] dirs, int us)
    {
        int f0 = from % 8, r0 = from / 8;
        foreach (var d in dirs)
        {
            int nf = f0 + d.f, nr = r0 + d.r;
            while (nf >= 0 && nf < 8 && nr >= 0 && nr < 8)
            {
                int to = nr * 8 + nf;
                if (B[to] == 0) list.Add(new Move { From = from, To = to });
                else { if (Math.Sign(B[to]) == -us) list.Add(new Move { From = from, To = to }); break; }
                nf += d.f; nr += d.r;
            }
        }
    }

    /// <summary>Legal moves (pseudo-legal filtered for king safety).</summary>
    public List<Move> Legal()
    {
        var all = new List<Move>();
        int us = Side;
        foreach (var m in Pseudo())
        {
            // Each pseudo move is tried and kept only if the mover's own king is safe afterwards;
            // Unmake restores the exact prior state.
            var u = Make(m);
            if (!InCheck(us)) all.Add(m);
            Unmake(m, u);
        }
        return all;
    }

    // ─────────────────────────────────────────── make / unmake

    private struct Undo { public int Captured, CapSq, Castle, Ep, Half; public ulong Hash; }

    private Undo Make(Move m)
    {
        // Saves everything Unmake cannot rebuild from the move itself; CapSq equals To except for
        // en passant.
        var u = new Undo { Captured = B[m.To], CapSq = m.To, Castle = Castle, Ep = Ep, Half = Half, Hash = Hash };
        int p = B[m.From], sgn = Math.Sign(p);
        // The pawn taken en passant stands behind the target square: white e5xd6 (To 43) removes
        // the pawn on 35.
        if (m.EnPassant) { u.CapSq = m.To - (sgn * 8); u.Captured = B[u.CapSq]; B[u.CapSq] = 0; }
        B[m.To] = m.Promo != 0 ? sgn * m.Promo : p;
        B[m.From] = 0;
        if (m.Castle)
        {
            // The rook jumps over the king: for white, short castling moves it from h1 to f1 and
            // long castling from a1 to d1.
            if (m.To > m.From) { B[m.To - 1] = B[m.To + 1]; B[m.To + 1] = 0; }
            else { B[m.To + 1] = B[m.To - 2]; B[m.To - 2] = 0; }
        }
        // castling-rights updates
        if (Math.Abs(p) == 6) Castle &= sgn > 0 ? ~0b0011 : ~0b1100;
        // Moving from or capturing on a corner square clears that corner's rook right, whatever
        // piece was there.
        foreach (int sq in new[] { m.From, m.To })
        {
            if (sq == 0) Castle &= ~0b0010; if (sq == 7) Castle &= ~0b0001;
            if (sq == 56) Castle &= ~0b1000; if (sq == 63) Castle &= ~0b0100;
        }
        // A two-square pawn push sets the skipped square as target: e2 to e4 (12 to 28) gives 20,
        // e3.
        Ep = (Math.Abs(p) == 1 && Math.Abs(m.To - m.From) == 16) ? (m.From + m.To) / 2 : -1;
        Half = (Math.Abs(p) == 1 || u.Captured != 0) ? 0 : Half + 1;
        Side = -Side;
        // The hash is rebuilt from scratch rather than updated incrementally.
        Hash = ComputeHash();
        return u;
    }

    private void Unmake(Move m, Undo u)
    {
        // Side flips back first, so sgn is the colour of the piece that moved.
        Side = -Side;
        int sgn = Side;
        int p = B[m.To];
        // A promoted piece goes back as a plain pawn of the mover's colour.
        B[m.From] = m.Promo != 0 ? sgn : p; // restore as pawn if it was a promotion
        B[m.To] = 0;
        // To is cleared before the captured piece is put back, so a normal capture refills To
        // while en passant leaves it empty.
        if (u.CapSq >= 0) B[u.CapSq] = u.Captured;
        if (m.Castle)
        {
            if (m.To > m.From) { B[m.To + 1] = B[m.To - 1]; B[m.To - 1] = 0; }
            else { B[m.To - 2] = B[m.To + 1]; B[m.To + 1] = 0; }
        }
        // Rights, en-passant square, clock and hash come straight from the saved record rather
        // than being recomputed.
        Castle = u.Castle; Ep = u.Ep; Half = u.Half; Hash = u.Hash;
    }

    public void Play(Move m)
    {
        Make(m);
        // Side has already flipped, so the count rises after black's move.
        if (Side > 0) FullMove++;
        _history.Add(Hash);
    }

    // ─────────────────────────────────────────── status / draw detection

    public static int Count(List<Move> l) => l.Count;

    /// <summary>
    /// Counts leaf positions reached by legal move sequences of the given depth; depth 0 counts the
    /// current position as 1.
    /// </summary>
    public long Perft(int depth)
    {
        if (depth == 0) return 1;
        long n = 0;
        int us = Side;
        foreach (var m in Pseudo())
        {
            var u = Make(m);
            if (!InCheck(us)) n += Perft(depth - 1);
            Unmake(m, u);
        }
        return n;
    }

    public string Result()
    {
        // Checks run in order: no legal moves means mate or stalemate before any draw rule is
        // tried.
        if (Legal().Count == 0) return InCheck(Side) ? (Side > 0 ? "black mates" : "white mates") : "stalemate";
        if (Half >= 100) return "50-move draw";
        // The current hash also appears in history, so three occurrences include the present
        // position.
        int reps = 0; foreach (var h in _history) if (h == Hash) reps++;
        if (reps >= 3) return "repetition";
        int minors = 0, heavy = 0;
        for (int i = 0; i < 64; i++)
        {
            int k = Math.Abs(B[i]);
            if (k == 2 || k == 3) minors++;
            else if (k == 4 || k == 5 || k == 1) heavy++;
        }
        // Pawns are counted with rooks and queens here, so any pawn keeps the game going.
        if (heavy == 0 && minors <= 1) return "insufficient material";
        return null;
    }

    // ─────────────────────────────────────────── evaluation (side to move = +)

    public int Evaluate()
    {
        int score = 0;
        for (int i = 0; i < 64; i++)
        {
            int p = B[i]; if (p == 0) continue;
            int kind = Math.Abs(p), sign = Math.Sign(p);
            // Black squares are flipped by rank so both colours read the tables from their own
            // side: black on e7 (52) uses index 12, like white on e2.
            int pst = sign > 0 ? i : (7 - i / 8) * 8 + i % 8; // mirror for black
            int v = Value[kind];
            switch (kind)
            {
                case 1: v += PawnPst[pst]; break;
                case 2: v += KnightPst[pst]; break;
                case 3: v += BishopPst[pst]; break;
                // Rooks have no table, only a bonus on the seventh rank from their owner's side;
                // queens get material value alone.
                case 4: if (pst / 8 == 6) v += 15; break; // rook on 7th
                case 6: v += KingPst[pst]; break;
            }
            score += sign * v;
        }
        // Multiplying by Side makes positive scores good for the side to move, as negamax
        // requires.
        return score * Side; // negamax: from side-to-move's perspective
    }

    /// <summary>
    /// Indexed by piece kind; the king's value is 0 since both kings are always counted.
    /// </summary>
    static readonly int[] Value = { 0, 100, 320, 330, 500, 900, 0 };
    static readonly int[] PawnPst = {
         0,  0,  0,  0,  0,  0,  0,  0,
         5, 10, 10,-20,-20, 10, 10,  5,
         5, -5,-10,  0,  0,-10, -5,  5,
         0,  0,  0, 20, 20,  0,  0,  0,
         5,  5, 10, 25, 25, 10,  5,  5,
        10, 10, 20, 30, 30, 20, 10, 10,
        50, 50, 50, 50, 50, 50, 50, 50,
         0,  0,  0,  0,  0,  0,  0,  0 };
    static readonly int[] KnightPst = {
        -50,-40,-30,-30,-30,-30,-40,-50,
        -40,-20,  0,  5,  5,  0,-20,-40,
        -30,  5, 10, 15, 15, 10,  5,-30,
        -30,  0, 15, 20, 20, 15,  0,-30,
        -30,  5, 15, 20, 20, 15,  5,-30,
        -30,  0, 10, 15, 15, 10,  0,-30,
        -40,-20,  0,  0,  0,  0,-20,-40,
        -50,-40,-30,-30,-30,-30,-40,-50 };
    static readonly int[] BishopPst = {
        -20,-10,-10,-10,-10,-10,-10,-20,
        -10,  5,  0,  0,  0,  0,  5,-10,
        -10, 10, 10, 10, 10, 10, 10,-10,
        -10,  0, 10, 10, 10, 10,  0,-10,
        -10,  5,  5, 10, 10,  5,  5,-10,
        -10,  0,  5, 10, 10,  5,  0,-10,
        -10,  0,  0,  0,  0,  0,  0,-10,
        -20,-10,-10,-10,-10,-10,-10,-20 };
    static readonly int[] KingPst = {
         20, 30, 10,  0,  0, 10, 30, 20,
         20, 20,  0,  0,  0,  0, 20, 20,
        -10,-20,-20,-20,-20,-20,-20,-10,
        -20,-30,-30,-40,-40,-30,-30,-20,
        -30,-40,-40,-50,-50,-40,-40,-30,
        -30,-40,-40,-50,-50,-40,-40,-30,
        -30,-40,-40,-50,-50,-40,-40,-30,
        -30,-40,-40,-50,-50,-40,-40,-30 };

    // ─────────────────────────────────────────── search

    private long _nodes;
    private const int Mate = 100000;

    /// <summary>
    /// Captures rank by victim value times ten minus attacker value: pawn takes queen scores
    /// 1000+9000-100=9900, queen takes pawn 1000+1000-900=1100.
    /// </summary>
    private int OrderScore(Move m)
    {
        int cap = B[m.To];
        if (m.EnPassant) return 1000;
        int s = 0;
        if (cap != 0) s += 1000 + Value[Math.Abs(cap)] * 10 - Value[Math.Abs(B[m.From])];
        if (m.Promo != 0) s += 800 + m.Promo;
        return s;
    }

    private List<Move> Ordered()
    {
        var l = Pseudo();
        l.Sort((a, b) => OrderScore(b).CompareTo(OrderScore(a)));
        return l;
    }

    private int Quiesce(int alpha, int beta, int qdepth)
    {
        _nodes++;
        int stand = Evaluate();
        // Stand-pat: the side to move may decline every capture, so the static score is a lower
        // bound; the search is fail-hard and returns beta itself on a cutoff.
        if (stand >= beta) return beta;
        if (stand > alpha) alpha = stand;
        if (qdepth <= 0) return alpha;
        int us = Side;
        foreach (var m in Ordered())
        {
            // Only captures, en passant and promotions are searched, which keeps the recursion
            // short.
            if (B[m.To] == 0 && !m.EnPassant && m.Promo == 0) continue; // captures & promos only
            var u = Make(m);
            if (InCheck(us)) { Unmake(m, u); continue; }
            int sc = -Quiesce(-beta, -alpha, qdepth - 1);
            Unmake(m, u);
            if (sc >= beta) return beta;
            if (sc > alpha) alpha = sc;
        }
        return alpha;
    }

    private int Negamax(int depth, int alpha, int beta, int ply, bool quiesce)
    {
        // At the horizon a quiescence search of up to six plies settles captures, unless quiesce
        // is off.
        if (depth <= 0) return quiesce ? Quiesce(alpha, beta, 6) : Evaluate();
        _nodes++;
        // Once the node budget set by BestMove is spent, remaining nodes return the static score
        // without searching.
        if (_nodes > _nodeLimit) return Evaluate();
        int us = Side;
        bool any = false;
        foreach (var m in Ordered())
        {
            var u = Make(m);
            if (InCheck(us)) { Unmake(m, u); continue; }
            any = true;
            int sc = -Negamax(depth - 1, -beta, -alpha, ply + 1, quiesce);
            Unmake(m, u);
            if (sc >= beta) return beta;
            if (sc > alpha) alpha = sc;
        }
        // Subtracting ply from the mate score makes nearer mates score higher for the winner.
        if (!any) return InCheck(us) ? -Mate + ply : 0; // mate / stalemate
        return alpha;
    }

    private long _nodeLimit;

    /// <summary>
    /// Pick a move for the current side. level 1 = casual, 6 = fierce.
    /// </summary>
    public Move BestMove(int level, Random rng)
    {
        var legal = Legal();
        // With no legal moves the default Move, with From and To both 0, is returned.
        if (legal.Count == 0) return default;
        level = Math.Clamp(level, 1, 6);

        // Human-like error: lower levels randomly choose a sensible legal move.
        double chance = level switch { 3 => 0.05, 2 => 0.15, 1 => 0.35, _ => 0.0 };
        // At levels 1 to 3 a uniformly random legal move is sometimes played without searching.
        if (rng.NextDouble() < chance) return legal[rng.Next(legal.Count)];

        // Levels map to depths 1, 2, 2, 2, 3, 4, counting the root move as one ply.
        int depth = level <= 1 ? 1 : level <= 3 ? 2 : level == 4 ? 3 : 4;
        bool quiesce = level >= 2;
        int noise = level <= 2 ? 40 : level <= 4 ? 15 : 4;

        _nodes = 0;
        // The budget covers the whole root loop, so later root moves may be searched shallower
        // once it runs out.
        _nodeLimit = level >= 6 ? 1_500_000 : 600_000; // bound think time
        legal.Sort((a, b) => OrderScore(b).CompareTo(OrderScore(a)));
        Move best = legal[0];
        int bestScore = int.MinValue;
        foreach (var m in legal)
        {
            var u = Make(m);
            // Every root move gets a full window just wider than the mate score, so scores are
            // exact and comparable before noise is added.
            int sc = -Negamax(depth - 1, -100001, 100001, 1, quiesce);
            Unmake(m, u);
            // Random noise of up to plus or minus 40, 15 or 4 points lets close moves swap order
            // at weaker levels.
            sc += rng.Next(-noise, noise + 1);
            if (sc > bestScore) { bestScore = sc; best = m; }
        }
        return best;
    }

    /// <summary>
    /// Converts an index to algebraic: 0 is a1, 63 is h8.
    /// </summary>
    public static string Sq(int s) => $"{(char)('a' + s % 8)}{s / 8 + 1}";
}
