using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace GameRoom.Tests;

public class ArcadeTests
{
    private static void Set(object o, string field, object v) =>
        o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, v);

    private static T Get<T>(object o, string field) =>
        (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

    /// <summary>A started BrickDrop with the given bottom rows filled except column 0, and an
    /// upright long piece at the top of column 0.</summary>
    private static BrickDrop Board(int level, params int[] fullRows)
    {
        var g = new BrickDrop();
        g.Start();
        var board = Get<int[,]>(g, "_board");
        foreach (int y in fullRows)
            for (int x = 1; x < 10; x++) board[y, x] = 2;
        Set(g, "_type", 0); Set(g, "_rot", 1); Set(g, "_px", -2); Set(g, "_py", 0);
        Set(g, "_level", level);
        return g;
    }

    // The slam drops the I 14 rows (2 points each) and the rows it completes pay
    // 100/300/500/800 times the level.
    [Theory]
    [InlineData(1, 1, 28 + 100)]
    [InlineData(2, 3, 28 + 900)]
    [InlineData(3, 1, 28 + 500)]
    [InlineData(4, 2, 28 + 1600)]
    public void BrickDropSlamClearsRowsAndScores(int rows, int level, int score)
    {
        var full = new int[rows];
        for (int i = 0; i < rows; i++) full[i] = 17 - i;
        var g = Board(level, full);
        g.Tick(0.016f, new Pad { A = true });
        Assert.Equal(score, g.Score);
        Assert.Equal(rows, Get<int>(g, "_lines"));
        Assert.False(g.Over);
        var board = Get<int[,]>(g, "_board");
        for (int y = 0; y < 18; y++)
            for (int x = 0; x < 10; x++)
                Assert.True(y >= 18 - (4 - rows) && x == 0 ? board[y, x] == 1 : board[y, x] == 0, $"cell {x},{y}");
    }

    // Rows 14 and 16 clear; rows 15 and 17, each with a hole, close up to the bottom in order.
    [Fact]
    public void BrickDropClearsSplitRowsAndDropsTheRest()
    {
        var g = Board(1, 14, 16);
        var board = Get<int[,]>(g, "_board");
        board[15, 3] = 5; board[17, 7] = 6;
        g.Tick(0.016f, new Pad { A = true });
        Assert.Equal(28 + 300, g.Score);
        Assert.Equal((1, 5, 0, 1), (board[16, 0], board[16, 3], board[16, 4], board[17, 0]));
        Assert.Equal((6, 0), (board[17, 7], board[15, 7]));
    }

    // The head starts at (9, 10) heading right in a 19 x 20 bed; the step that leaves the bed ends
    // the game and none before it does.
    [Theory]
    [InlineData(1, 9)]
    [InlineData(2, 9)]
    [InlineData(0, 10)]
    public void GardenSnakeDiesAtTheWall(int dir, int safeSteps)
    {
        var g = new GardenSnake();
        g.Start();
        var turn = new Pad { Up = dir == 0, Dp = dir == 2 };
        for (int i = 0; i < safeSteps; i++)
        {
            g.Tick(0.2f, i == 0 ? turn : default);
            Assert.False(g.Over, $"step {i + 1}");
        }
        g.Tick(0.2f, default);
        Assert.True(g.Over);
    }

    // Heading left with the body curled below: turning down runs into the body, unless that cell
    // is the tail, which moves away in the same step.
    [Theory]
    [InlineData(5, true)]
    [InlineData(4, false)]
    public void GardenSnakeHitsItsBodyButNotItsTail(int length, bool over)
    {
        var g = new GardenSnake();
        g.Start();
        var body = Get<List<(int x, int y)>>(g, "_body");
        body.Clear();
        body.AddRange(new List<(int, int)> { (5, 5), (6, 5), (6, 6), (5, 6), (4, 6) }.GetRange(0, length));
        Set(g, "_dir", 3); Set(g, "_queued", 3); Set(g, "_fx", 0); Set(g, "_fy", 0);
        g.Tick(0.2f, new Pad { Dp = true });
        Assert.Equal(over, g.Over);
        Assert.Equal(over ? (5, 5) : (5, 6), body[0]);
        Assert.Equal(0, g.Score);
    }

    // Games draw partly off screen (fighters flying out, sparks at the edges): drawing there clips
    // instead of throwing or wrapping onto the next row.
    [Fact]
    public void PixClipsAtTheEdges()
    {
        Color32 c = Pix.C(1, 2, 3), d = Pix.C(9, 9, 9);
        Pix.Clear(Pix.C(0, 0, 0));
        Pix.Rect(-5, -5, 7, 7, c);
        Pix.Frame(150, 190, 20, 20, c);
        Pix.Dot(160, 0, d); Pix.Dot(-1, 199, d);
        Pix.Text(156, 197, "WW", d, 3);
        Assert.Equal((c, c, c, c), (Pix.Buf[1 * 160 + 1], Pix.Buf[1 * 160 + 0], Pix.Buf[190 * 160 + 159], Pix.Buf[199 * 160 + 150]));
        Assert.Equal((Pix.C(0, 0, 0), Pix.C(0, 0, 0)), (Pix.Buf[2 * 160 + 2], Pix.Buf[191 * 160 + 5]));
    }
}
