/*
 * xUnit tests that drive the Game Room mod through the shared Rig harness: loading the mod,
 * stocking the two hardware shops, placing, using and picking up items, and saving, reloading,
 * leaving a save and the give key. Most tests begin with Rig.Fresh() and then feed Rig.Run
 * scripted input commands such as "stand", "click", "press", "down", "up", "wait", "save", "quit"
 * and "load". They check the world objects, Placement.All, Rig.Texts and the static game classes.
 * That state lasts across tests, so a test that changes hidden host fields resets them again in a
 * finally block.
 */
using System.Collections.Generic;
using System.Linq;
using FybCommon;
using Il2CppScheduleOne.UI.Shop;
using MelonLoader;
using UnityEngine;
using Xunit;
using ZenroLix;

namespace GameRoom.Tests
{
	/// <summary>Jobs 1-4 and 10-12: loading, the shops, placing, using, saving, resetting and the give key.</summary>
	public class HostTests
	{
		/// <summary>
		/// An empty MelonMod that the conflict test registers under a chosen name, so that the host
		/// sees another mod loaded.
		/// </summary>
		private sealed class OtherMod : MelonMod { }

		[Fact]
		public void LoadRegistersTheModItsItemsAndPreference()
		{
			var w = Rig.World;
			Assert.Equal("Game Room", w.Mod.Info.Name);
			Assert.Contains(MelonLogger.Lines, l => l.Contains("Game Room loaded."));
			Assert.NotNull(MelonPreferences.GetCategory("GameRoom"));
			Assert.Equal(new[] { "gr_arcade", "gr_chesstable", "gr_pokertable", "gr_dartboard", "gr_minigolf" }, Catalog.All.Select(s => s.Id));
			Assert.All(Catalog.All, s => Assert.True(Kit.Use.ContainsKey(s.Id)));
		}

		[Fact]
		public void BothShopsSellEveryItemAtThePreferencePriceAndTellOnce()
		{
			Rig.Fresh();
			// The notification count is taken after the first load and compared again after a
			// second load, which shows that the second load added no new notice.
			int told = FortifyApi.Notifications.Count(n => n.Contains("in the same tab as the storage racks"));
			Rig.Fresh();
			foreach (var name in new[] { "Dan's Hardware", "Handy Hank's Hardware" })
			{
				var shop = ShopInterface.Find(name);
				// The test preferences set PriceMultiplier = 2.
				Assert.Equal(new[] { 1500f, 900f, 1200f, 600f, 2400f }, shop.Listings.Select(l => l.Price));
				var arcade = shop.Listings[0].Item;
				Assert.Equal("Wood Arcade Cabinet", arcade.Name);
				Assert.StartsWith("A wood-sided arcade machine", arcade.Description);
				// The colours are compared by their string form, so this check relies on
				// Color32.ToString showing all four channels.
				Assert.Equal(new Color32(107, 66, 33, 255).ToString(), ((Color32)arcade.Icon.texture.GetPixel(32, 32)).ToString());
			}
			// Told on the first load of the session only.
			Assert.True(told >= 1);
			Assert.Equal(told, FortifyApi.Notifications.Count(n => n.Contains("in the same tab as the storage racks")));
			Assert.Contains("bought", Rig.Run("buy Handy Hank's Hardware: Poker Table"));
			// The cash falls by exactly the Poker Table's listed price of 1200 from a balance of
			// 10000, which the check takes as the starting cash.
			Assert.Equal(10000f - 1200f, S1API.Money.Money.GetCashBalance());
		}

		[Fact]
		public void WithTheConflictingModInstalledTheShopsStayEmptyAndTheNoteShows()
		{
			var w = Rig.World;
			// Reflection reaches two private static fields of Host: _stocked is cleared so that
			// the next load stocks the shops again, and _conflictNote supplies the text that names
			// the conflicting mod.
			var stocked = typeof(Host).GetField("_stocked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			string note = (string)typeof(Host).GetField("_conflictNote", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
			var other = new OtherMod();
			// The order here matters: the other mod is re-registered under a new name, the save is
			// left, and both the stocked flag and the old listings are cleared before loading, so
			// each count reflects only this load.
			void Reload(string name)
			{
				other.Unregister();
				other.Register(new MelonInfoAttribute(typeof(OtherMod), name, "1.0", "someone"));
				Rig.Run("quit");
				stocked.SetValue(null, false);
				foreach (var s in ShopInterface.AllShops) s.Listings.Clear();
				Rig.Fresh();
			}
			try
			{
				// A mod whose name merely occurs in the note is not the one it names.
				Reload("Base");
				Assert.All(ShopInterface.AllShops, s => Assert.Equal(5, s.Listings.Count));
				// The mod name is the part of the note before " is installed"; a note "X is
				// installed ..." gives "X".
				Reload(note.Substring(0, note.IndexOf(" is installed")));
				Assert.All(ShopInterface.AllShops, s => Assert.Empty(s.Listings));
				Assert.EndsWith(note, FortifyApi.Notifications.Last());
			}
			finally
			{
				other.Unregister();
				Rig.Run("quit");
				stocked.SetValue(null, false);
				Rig.Fresh();
			}
		}

		[Fact]
		public void AHeldItemIsPlacedTurnedByItsStepAndPickedUpByHoldingRightClick()
		{
			var w = Rig.Fresh();
			var p = Rig.Place("Wood Arcade Cabinet", "stand 0 0 100 40");
			// Placing uses up the held item, so the inventory is empty.
			Assert.Empty(w.Inventory.Items);
			Assert.Equal("gr_arcade", p.Spec.Id);
			Assert.Equal(0f, p.Go.transform.position.y, 3);
			// Looking at 100 degrees, the cabinet turns to the nearest 90 and faces the player.
			Assert.Equal(90f, Quaternion.Angle(Quaternion.identity, p.Go.transform.rotation), 1);
			Assert.True(Vector3.Dot(p.Go.transform.forward, w.Camera.transform.forward) > 0.7f);
			Assert.NotNull(p.Go.transform.Find("Screen"));

			// After 0.3 s of holding the item is still placed, but after 0.7 s in all it is picked
			// up, so the hold time needed lies between the two.
			Rig.Run("down RightClick", "wait 0.3");
			Assert.Single(Placement.All);
			Rig.Run("wait 0.4", "up RightClick");
			Assert.Empty(Placement.All);
			// This uses Unity's null check, under which a destroyed GameObject compares equal to
			// null.
			Assert.True(p.Go == null);
			Assert.Equal("Wood Arcade Cabinet", w.Inventory.Items.Single().Definition.Name);
		}

		[Fact]
		public void TheDartboardGoesOnAWallFacingOutAndNotOnTheFloor()
		{
			var w = Rig.Fresh();
			// The first click aims at the floor, where a dartboard is refused with the "Look at a
			// wall" hint.
			Rig.Run("buy Dan's Hardware: Arcade Dartboard", "hold Arcade Dartboard", "stand 0 0 0 40", "click");
			Assert.Empty(Placement.All);
			Assert.Contains("Look at a wall", Rig.Texts);
			Rig.Run("stand 0 2.5 0 -10", "click");
			var board = Placement.All.Single();
			Assert.Equal(4f, board.Go.transform.position.z, 2);
			// A forward of -1 on z means the board faces back toward the player, away from the
			// wall.
			Assert.Equal(-1f, board.Go.transform.forward.z, 3);
		}

		[Fact]
		public void LookingAtAnItemShowsItsHintAndTheViewKeyUsesIt()
		{
			var w = Rig.Fresh();
			Rig.Place("Wood Arcade Cabinet");
			Rig.Run("stand 0 -1 0 20");
			Assert.Equal("[E] Play the arcade    [Hold Right Click] Pick up", Rig.Texts);
			Rig.Run("press E");
			Assert.True(Arcade.IsOpen);
			Assert.False(w.Camera.canLook);
			// While a game is open there is no hint and no pickup.
			Rig.Run("down RightClick", "wait 1", "up RightClick");
			Assert.Single(Placement.All);
			Assert.DoesNotContain("Pick up", Rig.Texts);
			Rig.Run("wait 0.5", "press Escape");
			Assert.False(Arcade.IsOpen);
			Assert.True(w.Camera.canLook);
		}

		[Fact]
		public void ASaveKeepsThePlacedItemsAndEveryScore()
		{
			Rig.Fresh();
			var cab = Rig.Place("Wood Arcade Cabinet").Go.transform.position;
			Rig.Place("Chess Table", "stand 3 0 0 40");
			// Each game gets a known score before the save. The in-memory values are then zeroed,
			// so the checks after "load" can only pass if the save itself holds them.
			Arcade.Restore(new GameSave { ArcadeHigh = new Dictionary<string, int> { ["BRICK DROP"] = 1234 } });
			TableGames.Restore(new GameSave { JimChessLevel = 4, ChessRecord = new[] { 3, 1, 2 } });
			MiniGolf.Best["The Gate"] = 3;
			Darts.Best = 57;
			Rig.Run("save", "quit");
			Assert.Empty(Placement.All);
			Arcade.Restore(new GameSave());
			TableGames.Restore(new GameSave());
			MiniGolf.Best.Clear();
			Darts.Best = 0;

			Rig.Run("load " + Rig.SaveName);
			Assert.Equal(new[] { "gr_arcade", "gr_chesstable" }, Placement.All.Select(p => p.Spec.Id));
			Assert.Equal(cab, Placement.All[0].Go.transform.position);
			var s = new GameSave();
			Arcade.Save(s);
			Assert.Equal(1234, s.ArcadeHigh["BRICK DROP"]);
			Assert.Equal(3, MiniGolf.Best["The Gate"]);
			// The darts best is kept in Darts.Best, not as an entry in MiniGolf.Best.
			Assert.False(MiniGolf.Best.ContainsKey("darts"));
			Assert.Equal(57, Darts.Best);
			Rig.Run("stand 3 -1 0 20");
			Assert.Contains("Jim is level 4", Rig.Texts);
			Assert.Contains("Record 3-1-2", Rig.Texts);
		}

		[Fact]
		public void LeavingASaveClosesTheOpenGameAndFreesThePlayer()
		{
			var w = Rig.Fresh();
			Rig.Place("Wood Arcade Cabinet");
			Rig.Run("stand 0 -1 0 20", "press E");
			Assert.True(Arcade.IsOpen);
			Rig.Run("quit");
			Assert.False(Arcade.IsOpen);
			// Quitting must remove the open game's UI and give back both movement and looking.
			Assert.Empty(w.Camera.activeUIElements);
			Assert.True(w.Movement.CanMove);
			Assert.Empty(Placement.All);
		}

		[Fact]
		public void TheDevGiveKeyGivesOneOfEachItem()
		{
			var w = Rig.Fresh();
			Rig.Run("press J");
			// One of each item is given, in Catalog order, each with a quantity of one.
			Assert.Equal(Catalog.All.Select(s => s.Name), w.Inventory.Items.Select(i => i.Definition.Name));
			Assert.All(w.Inventory.Items, i => Assert.Equal(1, i.Quantity));
		}
	}
}
