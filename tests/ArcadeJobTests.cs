using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace GameRoom.Tests
{
	/// <summary>Job 5: each game on a placed cabinet, picked from the menu and played to game over.</summary>
	public class ArcadeJobTests
	{
		private static readonly string[] Titles = { "BRICK DROP", "STASH RUN", "CROSSTOWN", "GARDEN SNAKE", "DRONE RAID", "TURF FIGHT" };

		private static object F(object o, string name) =>
			(o as Type ?? o.GetType()).GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance).GetValue(o is Type ? null : o);

		private static string Mode => F(typeof(Arcade), "_mode").ToString();

		/// <summary>Whether the cabinet's screen shows s at x, y (centred when x is -1) in colour c.</summary>
		private static bool Shows(int x, int y, string s, Color32 c)
		{
			var screen = ((Texture2D)Arcade.ScreenMaterial.mainTexture).GetPixels32();
			var keep = (Color32[])Pix.Buf.Clone();
			Pix.Clear(default);
			Pix.Text(x < 0 ? (160 - Pix.TextWidth(s)) / 2 : x, y, s, Pix.C(1, 1, 1));
			bool ok = Enumerable.Range(0, Pix.Buf.Length).All(i => Pix.Buf[i].a == 0 || screen[(199 - i / 160) * 160 + i % 160].Equals(c));
			keep.CopyTo(Pix.Buf, 0);
			return ok;
		}

		/// <summary>Places a cabinet, looks at it, presses E and waits out the guard.</summary>
		private static ZenroLix.Placement.Placed Open()
		{
			Rig.Fresh();
			var p = Rig.Place("Wood Arcade Cabinet");
			Rig.Run("stand 0 -1 0 20");
			Assert.Contains("[E] Play the arcade", Rig.Texts);
			Rig.Run("press E", "wait 0.4");
			Assert.True(Arcade.IsOpen);
			return p;
		}

		/// <summary>
		/// Opens a cabinet, moves the menu's arrow down to the game and starts it, then each frame
		/// presses the key the player picks (none for null) until the game is over; checks the card,
		/// goes back to the menu and checks the high score there.
		/// </summary>
		private static void PlayToGameOver(int game, float timeout, Func<ArcadeGame, string> key, params string[] first)
		{
			Open();
			for (int n = 0; !Shows(16, 62 + game * 16, "> " + Titles[game], Pix.C(255, 255, 255)); n++)
			{
				Assert.True(n < 6, "no arrow on " + Titles[game]);
				Rig.Run("press DownArrow", "wait 0");
			}
			Rig.Run("press Space");
			var g = (ArcadeGame)F(typeof(Arcade), "_game");
			Assert.Equal((Titles[game], "Play"), (g.Title, Mode));
			Rig.Run(first);
			for (int frames = 0; Mode == "Play"; frames++)
			{
				Assert.True(frames < timeout * 60, $"{g.Title} still running after {timeout}s");
				string k = key(g);
				Rig.Run(k == null ? "wait 0" : "press " + k);
			}
			Rig.Run("wait 0.1");
			Assert.Equal("Over", Mode);
			Assert.True(g.Over && g.Score > 0, $"{g.Title} score {g.Score}");
			Assert.True(Shows(-1, 76, "GAME OVER", Pix.C(255, 90, 80)));
			Assert.True(Shows(-1, 85, "SCORE " + g.Score, Pix.C(255, 255, 255)));
			Rig.Run("wait 0.8", "press Space", "wait 0");
			Assert.Equal("Menu", Mode);
			Assert.Equal(g.Score, ((Dictionary<string, int>)F(typeof(Arcade), "High"))[g.Title]);
			string hi = "HI " + g.Score;
			Assert.True(Shows(144 - Pix.TextWidth(hi), 62 + game * 16, hi, Pix.C(110, 200, 130)));
		}

		private static string Toward(float from, float to) => to < from - 1 ? "LeftArrow" : to > from + 1 ? "RightArrow" : null;

		[Fact]
		public void CabinetScreenSharesTheArcadeTexture()
		{
			var p = Open();
			var screen = p.Go.GetComponentsInChildren<Transform>(true).Single(t => t.name == "Screen").GetComponent<MeshRenderer>();
			var shown = GUI.Drawn.Single(m => m.Texture is Texture2D { width: 160, height: 200 }).Texture;
			Assert.Same(shown, screen.sharedMaterial.mainTexture);
		}

		// Every slam lands in the middle columns, so no row ever fills and the stack tops out.
		[Fact]
		public void BrickDropSlamsToTheTop() => PlayToGameOver(0, 5, g => Time.frameCount % 2 == 0 ? "Space" : null);

		// Runs up towards the cops' den until they catch the runner three times.
		[Fact]
		public void StashRunMeetsTheCops()
		{
			var turns = new Dictionary<(int, int), string> { [(10, 10)] = "LeftArrow", [(9, 10)] = "UpArrow", [(8, 7)] = "LeftArrow", [(7, 6)] = "UpArrow", [(6, 5)] = "RightArrow", [(8, 4)] = "UpArrow" };
			PlayToGameOver(1, 20, g =>
			{
				var me = F(g, "_me");
				return turns.GetValueOrDefault(((int)F(me, "X"), (int)F(me, "Y")));
			});
		}

		// Hops straight up into the traffic and the river until all three lives are gone.
		[Fact]
		public void CrosstownHopsIntoTraffic()
		{
			PlayToGameOver(2, 20, g => Time.frameCount % 8 == 0 ? "UpArrow" : null);
		}

		// Steers to the first food, then lets the snake run into the edge of the bed.
		[Fact]
		public void GardenSnakeEatsThenHitsTheEdge()
		{
			PlayToGameOver(3, 10, g =>
			{
				if (g.Score > 0) return null;
				var head = ((List<(int x, int y)>)F(g, "_body"))[0];
				int fx = (int)F(g, "_fx"), fy = (int)F(g, "_fy");
				string[] keys = { "UpArrow", "RightArrow", "DownArrow", "LeftArrow" };
				int want = head.x < fx ? 1 : head.x > fx ? 3 : head.y < fy ? 2 : 0;
				return keys[want == ((int)F(g, "_dir") + 2) % 4 ? head.y < fy ? 2 : 0 : want];
			});
		}

		// Fires once, then drives under the lowest falling bomb each time.
		[Fact]
		public void DroneRaidDrivesIntoTheBombs()
		{
			PlayToGameOver(4, 40, g =>
			{
				var bombs = ((IEnumerable)F(g, "_bombs")).Cast<object>().OrderByDescending(b => (float)F(b, "Y")).ToList();
				float px = (float)F(g, "_px");
				return g.Score == 0 && F(g, "_shot") == null ? "Space" : bombs.Count == 0 ? null : Toward(px, (float)F(bombs[0], "X"));
			});
		}

		// Picks VIPER, the frailest fighter, lands one punch and then walks into the rival's blows.
		[Fact]
		public void TurfFightLosesTwoRounds()
		{
			PlayToGameOver(5, 90, g =>
			{
				float you = (float)F(F(g, "_you"), "X"), cpu = (float)F(F(g, "_cpu"), "X");
				return g.Score == 0 && Mathf.Abs(cpu - you) < 30 ? "Space" : Toward(you, cpu);
			}, "press RightArrow", "wait 0.4", "press Space");
		}
	}
}
