using System;
using System.IO;
using System.Linq;
using FybCommon;
using GameRoom.Example;
using Il2CppScheduleOne.Money;
using MelonLoader;
using UnityEngine;
using Xunit;
using ZenroLix;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GameRoom.Tests
{
	/// <summary>
	/// The example host, started once per run (the mod, like MelonLoader, is loaded once), with its
	/// preferences and saves in a folder of its own.
	/// </summary>
	internal static class Rig
	{
		public static readonly string Dir = Path.Combine(Path.GetTempPath(), "gameroom-tests-" + Environment.ProcessId);
		private static World _world;
		private static int _saves;
		public static string SaveName => "s" + _saves;

		public static World World
		{
			get
			{
				if (_world != null) return _world;
				Directory.CreateDirectory(Dir);
				MelonPreferences.FilePath = Path.Combine(Dir, "MelonPreferences.cfg");
				File.WriteAllText(MelonPreferences.FilePath, "[GameRoom]\nPriceMultiplier = 2.0\n");
				_world = new World { SaveFolder = Path.Combine(Dir, "Saves") };
				return _world;
			}
		}

		/// <summary>A new save with empty hands, the given cash, standing at the origin.</summary>
		public static World Fresh(float cash = 10000f)
		{
			var w = World;
			Run("quit");
			w.Inventory.Items.Clear();
			w.Inventory.EquippedSlot = -1;
			Input.ReleaseAll();
			Run("load s" + ++_saves);
			MoneyManager.Instance.cashBalance = cash;
			Run("stand 0 0 0 0");
			return w;
		}

		public static string Run(params string[] lines) => string.Join("\n", lines.Select(l => World.Run(l)));

		/// <summary>Buys an item and places it where the player looks: the floor 1.9 m ahead, or the wall at z 4.</summary>
		public static Placement.Placed Place(string item, string where = "stand 0 0 0 40")
		{
			Run($"buy Dan's Hardware: {item}", $"hold {item}", where, "click");
			return Placement.All.Last();
		}

		/// <summary>The texts the last frame drew, one a line.</summary>
		public static string Texts => string.Join("\n", GUI.Drawn.Where(m => m.Text != null).Select(m => m.Text));
	}
}
