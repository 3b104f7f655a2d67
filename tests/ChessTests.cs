using System;
using System.Diagnostics;
using System.Linq;
using Xunit;

namespace GameRoom.Tests;

public class ChessTests
{
    private static ChessGame Fen(string fen) { var g = new ChessGame(); g.LoadFen(fen); return g; }

    private static void Play(ChessGame g, params string[] moves)
    {
        foreach (var s in moves)
        {
            var m = g.Legal().Where(x => x.ToString() == s).ToList();
            Assert.True(m.Count == 1, $"{s} is not legal");
            g.Play(m[0]);
        }
    }

    // Reference counts of the standard perft positions: start, "Kiwipete" (castling, en passant,
    // promotion, pins), an en-passant discovered-check endgame and a promotion-heavy middlegame.
    [Theory]
    [InlineData(null, 3, 8902)]
    [InlineData("r3k2r/p1ppqpb1/bn2pnp1/3PN3/1p2P3/2N2Q1p/PPPBBPPP/R3K2R w KQkq - 0 1", 3, 97862)]
    [InlineData("8/2p5/3p4/KP5r/1R3p1k/8/4P1P1/8 w - - 0 1", 4, 43238)]
    [InlineData("r3k2r/Pppp1ppp/1b3nbN/nP6/BBP1P3/q4N2/Pp1P2PP/R2Q1RK1 w kq - 0 1", 3, 9467)]
    [InlineData("rnbq1k1r/pp1Pbppp/2p5/8/2B5/8/PPP1NnPP/RNBQK2R w KQ - 1 8", 3, 62379)]
    public void PerftMatchesReferenceAndRestoresBoard(string fen, int depth, long nodes)
    {
        var g = fen == null ? new ChessGame() : Fen(fen);
        var board = (int[])g.B.Clone();
        ulong hash = g.Hash; int castle = g.Castle, ep = g.Ep;
        Assert.Equal(nodes, g.Perft(depth));
        Assert.Equal(board, g.B);
        Assert.Equal((hash, castle, ep), (g.Hash, g.Castle, g.Ep));
    }

    // Play moves the rook when castling, removes the pawn taken en passant and promotes to the
    // chosen piece.
    [Theory]
    [InlineData("r3k2r/8/8/8/8/8/8/R3K2R w KQkq - 0 1", "e1g1", 5, 4, 7)]
    [InlineData("r3k2r/8/8/8/8/8/8/R3K2R b KQkq - 0 1", "e8c8", 59, -4, 56)]
    [InlineData("4k3/8/8/3pP3/8/8/8/4K3 w - d6 0 1", "e5d6", 43, 1, 35)]
    [InlineData("4k3/1P6/8/8/8/8/8/4K3 w - - 0 1", "b7b8n", 57, 2, 49)]
    public void SpecialMovesChangeTheBoard(string fen, string move, int sq, int piece, int emptied)
    {
        var g = Fen(fen);
        Play(g, move);
        Assert.Equal(piece, g.B[sq]);
        Assert.Equal(0, g.B[emptied]);
    }

    [Theory]
    [InlineData("4k3/8/8/8/8/8/8/R3K2R w KQ - 0 1", "e1c1 e1g1")]
    [InlineData("1r2k3/8/8/8/8/8/8/R3K2R w KQ - 0 1", "e1c1 e1g1")]   // b1 attacked: long castle still fine
    [InlineData("4k3/8/8/8/8/8/5r2/R3K2R w KQ - 0 1", "e1c1")]         // f1 attacked: no passing through check
    [InlineData("4k1r1/8/8/8/8/8/8/R3K2R w KQ - 0 1", "e1c1")]         // g1 attacked: no landing in check
    [InlineData("4r1k1/8/8/8/8/8/8/R3K2R w KQ - 0 1", "")]             // in check: no castling
    [InlineData("4k3/8/8/8/8/8/8/RN2K2R w KQ - 0 1", "e1g1")]          // b1 occupied
    [InlineData("4k3/8/8/8/8/8/8/R3K2R w K - 0 1", "e1g1")]            // right already lost
    public void CastlingNeedsRightsEmptyAndSafeSquares(string fen, string expected)
    {
        var castles = Fen(fen).Legal().Where(m => m.Castle).Select(m => m.ToString()).OrderBy(s => s);
        Assert.Equal(expected, string.Join(" ", castles));
    }

    [Theory]
    [InlineData("r3k2r/8/8/8/8/8/8/R3K2R w KQkq - 0 1", "e1e2", 0b1100)]     // king move drops both
    [InlineData("r3k2r/8/8/8/8/8/8/R3K2R w KQkq - 0 1", "a1a8", 0b0101)]     // rook leaves a1 and takes on a8
    [InlineData("r3k2r/8/8/8/8/8/8/R3K2R b KQkq - 0 1", "h8h1", 0b1010)]     // black rook takes on h1
    public void CastlingRightsFollowKingAndRooks(string fen, string move, int rights)
    {
        var g = Fen(fen);
        Play(g, move);
        Assert.Equal(rights, g.Castle);
    }

    [Fact]
    public void EnPassantIsOnlyAvailableRightAfterTheDoublePush()
    {
        var g = Fen("4k3/3p4/8/4P3/8/8/8/4K3 b - - 0 1");
        Play(g, "d7d5");
        Assert.Contains(g.Legal(), m => m.EnPassant && m.ToString() == "e5d6");
        Play(g, "e1d1", "e8d8");
        Assert.DoesNotContain(g.Legal(), m => m.EnPassant);
    }

    [Theory]
    [InlineData("rnb1kbnr/pppp1ppp/8/4p3/6Pq/5P2/PPPPP2P/RNBQKBNR w KQkq - 1 3", "black mates")]
    [InlineData("3R2k1/5ppp/8/8/8/8/8/6K1 b - - 0 1", "white mates")]
    [InlineData("3R2k1/5ppp/8/8/8/8/8/6K1 b - - 120 90", "white mates")]      // mate beats the 50-move rule
    [InlineData("3R2k1/5ppp/8/8/8/8/8/6K1 b", "white mates")]                 // placement and side only
    [InlineData("7k/5Q2/6K1/8/8/8/8/8 b - - 0 1", "stalemate")]
    [InlineData("4k3/8/8/8/8/8/8/R3K3 w - - 100 80", "50-move draw")]
    [InlineData("4k3/8/8/8/8/8/8/R3K3 w - - 99 80", null)]
    [InlineData("4k3/8/8/8/8/8/8/2B1K3 w - - 0 1", "insufficient material")]
    [InlineData("4k3/8/8/8/8/8/8/1N2KB2 w - - 0 1", null)]
    [InlineData("4k3/8/8/8/8/8/4P3/4K3 w - - 0 1", null)]
    [InlineData("4k3/8/8/8/8/8/8/r3K2R w - - 0 1", null)]                      // check, not mate
    public void ResultDetectsMateStalemateAndDraws(string fen, string result)
    {
        Assert.Equal(result, Fen(fen).Result());
    }

    [Fact]
    public void ThirdOccurrenceOfAPositionIsARepetitionDraw()
    {
        var g = new ChessGame();
        Play(g, "g1f3", "g8f6", "f3g1", "f6g8");
        Assert.Null(g.Result());
        Play(g, "g1f3", "g8f6", "f3g1", "f6g8");
        Assert.Equal("repetition", g.Result());
    }

    [Fact]
    public void HalfMoveClockCountsOnlyQuietPieceMoves()
    {
        var g = Fen("4k3/4p3/8/8/8/8/8/R3K3 w - - 98 80");
        Play(g, "a1a2");
        Assert.Equal(99, g.Half);
        Play(g, "e7e6");                  // pawn move resets
        Assert.Equal(0, g.Half);
        Play(g, "a2a6", "e8d7", "a6e6");  // capture resets
        Assert.Equal(0, g.Half);
    }

    // Seed 7 skips level 1's random pick, so the one-ply search must take the hanging queen.
    [Fact]
    public void JimAtLevelOneQuicklyTakesAHangingQueen()
    {
        var g = Fen("4k3/8/1n6/3Q4/8/8/8/4K3 b - - 0 1");
        ulong hash = g.Hash;
        var sw = Stopwatch.StartNew();
        var mv = g.BestMove(1, new Random(7));
        sw.Stop();
        Assert.Equal("b6d5", mv.ToString());
        Assert.Equal(hash, g.Hash);
        Assert.True(sw.ElapsedMilliseconds < 2000, $"took {sw.ElapsedMilliseconds} ms");
    }
}
