// Stand-in for FybCommon's FortifyApi: whether a save is loaded, per-save data kept in a file, the before-save hook and notifications.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace FybCommon
{
	public static class FortifyApi
	{
		private static Dictionary<string, string> _data = new Dictionary<string, string>();
		private static string _file;
		/// <summary>Every notification shown, for the host to print.</summary>
		public static readonly List<string> Notifications = new List<string>();
		public static string NotifyIcon { get; private set; }

		public static bool InGame { get; private set; }
		public static event Action BeforeSave;

		public static string GetData(string key) => _data.TryGetValue(key, out var v) ? v : null;
		public static void SetData(string key, string value) => _data[key] = value;

		public static void Notify(string title, string text)
		{
			Notifications.Add(title + ": " + text);
			Console.WriteLine("[notification] " + title + ": " + text);
		}

		public static void SetNotifyIcon(string icon) => NotifyIcon = icon;

		/// <summary>Host side: loads a save whose data lives in this file (a new save when it does not exist).</summary>
		public static void LoadSave(string file)
		{
			_file = file;
			_data = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
			InGame = true;
		}

		/// <summary>Host side: the game saves; mods write their data first.</summary>
		public static void Save()
		{
			if (!InGame) return;
			BeforeSave?.Invoke();
			string dir = Path.GetDirectoryName(Path.GetFullPath(_file));
			Directory.CreateDirectory(dir);
			File.WriteAllText(_file, JsonSerializer.Serialize(_data));
		}

		/// <summary>Host side: back to the menu without saving.</summary>
		public static void QuitSave()
		{
			InGame = false;
			_data = new Dictionary<string, string>();
			_file = null;
		}
	}
}
