using System;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

namespace GameRoom.Tests;

public class TableJobTests
{
    private readonly ITestOutputHelper _out;
    public TableJobTests(ITestOutputHelper o) { _out = o; }

    [Fact]
    public void ExplorePoker()
    {
        Rig.Fresh();
        var t = Rig.Place("Poker Table");
        Rig.Run("cash 1000");
        _out.WriteLine(t.Go.transform.position.ToString());
        _out.WriteLine(Rig.Run("wait 0.1", "print"));
        Rig.Run("press E", "wait 0.5");
        _out.WriteLine(Rig.Run("print"));
        for (int i = 0; i < 10 && !Rig.Texts.Contains("YOUR TURN"); i++) Rig.Run("wait 0.5");
        _out.WriteLine(Rig.Run("print"));
        Rig.Run("press F", "wait 0.1");
        _out.WriteLine(Rig.Run("print"));
        Rig.Run("wait 1");
        _out.WriteLine(Rig.Run("print"));
        Rig.Run("press Escape", "wait 0.1");
        _out.WriteLine(Rig.Run("print"));
    }
    [Fact]
    public void ExploreDarts()
    {
        Rig.Fresh();
        var t = Rig.Place("Arcade Dartboard", "stand 0 2.5 0 -10");
        _out.WriteLine(t.Go.transform.position.ToString() + t.Go.transform.forward);
        _out.WriteLine(Rig.Run("wait 0.1", "print"));
        Rig.Run("press E", "wait 0.5");
        _out.WriteLine(Rig.Run("print"));
        for (int r = 0; r < 3; r++)
        {
            for (int d = 0; d < 3; d++) { Rig.Run("click", "wait 0.3"); _out.WriteLine(Rig.Texts); }
            _out.WriteLine(Rig.Run("print"));
            Rig.Run("wait 1.7");
        }
        _out.WriteLine(Rig.Run("print"));
    }
    [Fact]
    public void ExploreGolf()
    {
        Rig.Fresh();
        var t = Rig.Place("Mini Golf Green");
        _out.WriteLine(t.Go.transform.position.ToString() + t.Go.transform.forward);
        _out.WriteLine(Rig.Run("wait 0.1", "print"));
        Rig.Run("press E", "wait 0.5");
        _out.WriteLine(Rig.Run("print"));
        for (int s = 0; s < 9; s++)
        {
            Rig.Run("down Space", "wait 0.5", "up Space", "wait 4");
            _out.WriteLine(Rig.Texts);
        }
    }
}
