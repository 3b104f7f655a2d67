// Stand-in for MelonLoader: the mod base class and its logger, the load attributes, the registered melons and MelonPreferences read from UserData/MelonPreferences.cfg.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace MelonLoader
{
	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class MelonInfoAttribute : Attribute
	{
		public Type SystemType { get; }
		public string Name { get; }
		public MelonInfoAttribute(Type type, string name, string version, string author, string downloadLink = null)
		{
			// The version, author and download link are dropped here, whereas MelonLoader's
			// attribute keeps them as properties.
			SystemType = type; Name = name;
		}
	}

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class MelonGameAttribute : Attribute
	{
		public string Name { get; }
		public MelonGameAttribute(string developer = null, string name = null) { Name = name; }
	}

	public static class MelonLogger
	{
		/// <summary>Every line logged, for the host to show.</summary>
		public static readonly List<string> Lines = new List<string>();

		public sealed class Instance
		{
			private readonly string _name;
			public Instance(string name) { _name = name.Replace(' ', '_'); }
			public void Msg(string s) => Write("", s);
			public void Warning(string s) => Write("[WARNING] ", s);
			public void Error(string s) => Write("[ERROR] ", s);
			private void Write(string level, string s)
			{
				string line = $"[{_name}] {level}{s}";
				Lines.Add(line);
				Console.WriteLine(line);
			}
		}
	}

	public abstract class MelonBase
	{
		private static readonly List<MelonBase> Registered = new List<MelonBase>();
		public static IReadOnlyList<MelonBase> RegisteredMelons => Registered;
		public MelonInfoAttribute Info { get; private set; }
		public MelonLogger.Instance LoggerInstance { get; private set; }

		/// <summary>Host side: registers a melon under its info, as MelonLoader does before initializing it.</summary>
		public void Register(MelonInfoAttribute info)
		{
			Info = info;
			LoggerInstance = new MelonLogger.Instance(info.Name);
			Registered.Add(this);
		}

		/// <summary>Host side: forgets a melon (used when a host starts over).</summary>
		public void Unregister() => Registered.Remove(this);
	}

	public abstract class MelonMod : MelonBase
	{
		public virtual void OnInitializeMelon() { }
		public virtual void OnUpdate() { }
		public virtual void OnGUI() { }

		/// <summary>Host side: finds the assembly's MelonInfo, builds and registers its mod, and initializes it.</summary>
		public static MelonMod Load(Assembly asm)
		{
			var info = asm.GetCustomAttribute<MelonInfoAttribute>() ?? throw new InvalidOperationException(asm.GetName().Name + " has no MelonInfo attribute");
			if (asm.GetCustomAttributes<MelonGameAttribute>().All(g => g.Name != null && g.Name != "Schedule I"))
				throw new InvalidOperationException(info.Name + " is not made for this game");
			var mod = (MelonMod)Activator.CreateInstance(info.SystemType);
			mod.Register(info);
			mod.OnInitializeMelon();
			return mod;
		}
	}

	public sealed class MelonPreferences_Entry<T>
	{
		/// <summary>
		/// Setting Value here changes only this object, and nothing in this stub ever writes the
		/// file; MelonLoader saves preferences back to it.
		/// </summary>
		public T Value { get; set; }
	}

	public sealed class MelonPreferences_Category
	{
		public string Identifier { get; internal set; }

		/// <summary>The entry takes the file's value where the file has one, else the default.</summary>
		public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value, string display_name = null, string description = null, bool is_hidden = false, bool dont_save_default = false)
		{
			var e = new MelonPreferences_Entry<T> { Value = default_value };
			if (MelonPreferences.FileValue(Identifier, identifier) is string raw)
			{
				try { e.Value = (T)Convert.ChangeType(raw.Trim('"'), typeof(T), CultureInfo.InvariantCulture); }
				catch (Exception) { }
			}
			return e;
		}
	}

	public static class MelonPreferences
	{
		public static string FilePath = Path.Combine("UserData", "MelonPreferences.cfg");
		private static readonly Dictionary<string, MelonPreferences_Category> Categories = new Dictionary<string, MelonPreferences_Category>();

		public static MelonPreferences_Category CreateCategory(string identifier, string display_name = null)
		{
			if (!Categories.TryGetValue(identifier, out var c))
				Categories[identifier] = c = new MelonPreferences_Category { Identifier = identifier };
			return c;
		}

		public static MelonPreferences_Category GetCategory(string identifier) => Categories.TryGetValue(identifier, out var c) ? c : null;

		/// <summary>A value of the TOML file: "key = value" under "[category]".</summary>
		internal static string FileValue(string category, string key)
		{
			if (!File.Exists(FilePath)) return null;
			string section = null;
			foreach (var raw in File.ReadAllLines(FilePath))
			{
				string line = raw.Trim();
				if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim().Trim('"'); continue; }
				int eq = line.IndexOf('=');
				if (section == category && eq > 0 && line.Substring(0, eq).Trim() == key) return line.Substring(eq + 1).Trim();
			}
			return null;
		}
	}
}
