/*
 * Sells placeable items at two hardware shops and keeps the copies the player puts down. Catalog
 * holds the specs and makes one game item definition per id. Placement builds one template per id,
 * instantiates copies, and stores them as JSON in the save's data. Init must run first: it sets
 * the data-key prefix and hooks Placement.Save to run before each save. Update, called every
 * frame, runs Enter or Leave as a save starts or ends. It then either places the held catalog item
 * where the camera aims, or offers the aimed-at item's use and picks it up on a held right click,
 * leaving a hint for DrawHint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using FybCommon;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI.Shop;
using MelonLoader;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ZenroLix;

/// <summary>
/// Decides which surfaces accept an item and how it is turned: Ground goes on up-facing surfaces,
/// Wall on near-vertical ones.
/// </summary>
internal enum PlaceKind
{
	Ground,
	Wall
}

/// <summary>
/// One item for sale: its shop entry and how it stands in the world.
/// </summary>
internal sealed class ItemSpec
{
	/// <summary>
	/// The key for the catalog, item definitions, templates, use handlers and saved data; the game
	/// item's ID is this too.
	/// </summary>
	public string Id;
	public string Name;
	public string Description;
	public PlaceKind Kind;
	/// <summary>
	/// The base price; listings multiply it by Kit.PriceMultiplier() once, when the shops are
	/// stocked.
	/// </summary>
	public float Price;
	/// <summary>
	/// Ground items face away from the player, turned to whole steps of this many degrees.
	/// </summary>
	public float RotateStep;
	public Color IconColor;
	/// <summary>
	/// Called once per id to make the template; later placements copy it.
	/// </summary>
	public Func<GameObject> BuildModel;
}

internal static class Catalog
{
	public static readonly List<ItemSpec> All = new List<ItemSpec>();
	/// <summary>
	/// One definition per id, so listings, dev gifts and picked-up items all share the same object.
	/// </summary>
	private static readonly Dictionary<string, ItemDefinition> Defs = new Dictionary<string, ItemDefinition>();

	public static void Add(ItemSpec spec) => All.Add(spec);

	/// <summary>
	/// The first spec with the id, or null; a later spec with the same id is never found.
	/// </summary>
	public static ItemSpec Get(string id) => All.FirstOrDefault(s => s.Id == id);

	/// <summary>
	/// The game's item for a spec, made once with its icon.
	/// </summary>
	public static ItemDefinition Definition(ItemSpec spec)
	{
		if (!Defs.TryGetValue(spec.Id, out var def))
		{
			def = new ItemDefinition { ID = spec.Id, Name = spec.Name, Description = spec.Description, Icon = Models.FallbackIcon(spec.IconColor) };
			Defs[spec.Id] = def;
		}
		return def;
	}
}

/// <summary>
/// The items standing in the world. Each is a copy of its spec's model, built once as a template.
/// </summary>
internal static class Placement
{
	internal sealed class Placed
	{
		public ItemSpec Spec;
		public GameObject Go;
	}

	private sealed class Saved
	{
		public string Id { get; set; }
		public float[] Pos { get; set; }
		public float[] Rot { get; set; }
	}

	private static readonly List<Placed> _all = new List<Placed>();
	private static readonly Dictionary<string, GameObject> Templates = new Dictionary<string, GameObject>();

	public static IReadOnlyList<Placed> All => _all;

	/// <summary>
	/// Depends on the prefix Init sets, so Init must run before the first save or restore.
	/// </summary>
	private static string DataKey => Kit.Prefix + "placed";

	public static int Count(string id) => _all.Count(p => p.Spec.Id == id);

	public static Placed Place(ItemSpec spec, Vector3 pos, Quaternion rot)
	{
		// The casts use Unity's object equality, so a destroyed template counts as missing and is
		// rebuilt.
		if (!Templates.TryGetValue(spec.Id, out var template) || (Object)(object)template == (Object)null)
		{
			template = spec.BuildModel();
			Templates[spec.Id] = template;
		}
		// The copy is activated explicitly, so the template's own active state doesn't carry over.
		GameObject go = Object.Instantiate(template);
		((Object)go).name = spec.Id;
		go.transform.position = pos;
		go.transform.rotation = rot;
		go.SetActive(true);
		var p = new Placed { Spec = spec, Go = go };
		_all.Add(p);
		return p;
	}

	public static void Remove(Placed p)
	{
		_all.Remove(p);
		if ((Object)(object)p.Go != (Object)null)
		{
			Object.Destroy(p.Go);
		}
	}

	/// <summary>
	/// The placed item a collider belongs to, or null.
	/// </summary>
	public static Placed Of(Transform t)
	{
		// Walks from the hit transform up through its parents, so a collider on any child of a
		// placed model still finds it.
		for (; (Object)(object)t != (Object)null; t = t.parent)
		{
			foreach (var p in _all)
			{
				if ((Object)(object)p.Go != (Object)null && p.Go.transform == t)
				{
					return p;
				}
			}
		}
		return null;
	}

	public static void Clear()
	{
		// Iterates a copy because Remove takes entries out of _all.
		foreach (var p in _all.ToArray())
		{
			Remove(p);
		}
	}

	/// <summary>
	/// Written into the save's data just before the game saves.
	/// </summary>
	public static void Save()
	{
		// Destroyed objects are left out; each item stores its current position, and its rotation
		// as x, y, z, w.
		var list = _all.Where(p => (Object)(object)p.Go != (Object)null).Select(p =>
		{
			Vector3 v = p.Go.transform.position;
			Quaternion q = p.Go.transform.rotation;
			return new Saved { Id = p.Spec.Id, Pos = new[] { v.x, v.y, v.z }, Rot = new[] { q.x, q.y, q.z, q.w } };
		}).ToList();
		FortifyApi.SetData(DataKey, JsonSerializer.Serialize(list));
	}

	/// <summary>
	/// Rebuilds the items the save holds. Ids no longer in the catalog are skipped.
	/// </summary>
	public static void Restore()
	{
		// Cleared first, so restoring twice doesn't double the items, and a save without the key
		// ends with none placed.
		Clear();
		string data = FortifyApi.GetData(DataKey);
		if (string.IsNullOrEmpty(data))
		{
			return;
		}
		foreach (var s in JsonSerializer.Deserialize<List<Saved>>(data))
		{
			// An id no longer in the catalog is dropped, and the next save leaves it out.
			ItemSpec spec = Catalog.Get(s.Id);
			if (spec != null)
			{
				Place(spec, new Vector3(s.Pos[0], s.Pos[1], s.Pos[2]), new Quaternion(s.Rot[0], s.Rot[1], s.Rot[2], s.Rot[3]));
			}
		}
	}
}

/// <summary>
/// Runs the kit inside the game: loading and leaving saves, the shops, placing, using and
/// picking up items.
/// </summary>
internal static class Host
{
	/// <summary>
	/// While this is false, Update does nothing and leaves any save it was in.
	/// </summary>
	public static bool Ok;
	public static string WhereToBuyNote;

	private static readonly string[] Shops = { "Dan's Hardware", "Handy Hank's Hardware" };
	private const float Reach = 5f;
	/// <summary>
	/// Seconds right click must stay on one item before pickup: 36 frames at 60 per second.
	/// </summary>
	private const float PickupHold = 0.6f;

	private static MelonMod _mod;
	private static string _name, _conflictNote;
	private static Action _onLoad, _onReset;
	/// <summary>
	/// _inSave makes Enter and Leave run once per save. _stocked adds shop listings once per
	/// process, since nothing here removes them.
	/// </summary>
	private static bool _inSave, _stocked;
	private static string _hint;
	/// <summary>
	/// The item right click has stayed on, and the unscaled time that started.
	/// </summary>
	private static Placement.Placed _holding;
	private static float _holdSince;

	public static void Init(MelonMod mod, string id, string name, string prefix, string conflictNote, Action onLoad, Action onReset)
	{
		_mod = mod;
		_name = name;
		_conflictNote = conflictNote;
		_onLoad = onLoad;
		_onReset = onReset;
		// Set before any save can happen, since Placement's data key reads it.
		Kit.Prefix = prefix;
		Kit.Log = Core.Log = mod.LoggerInstance;
		MelonPreferences.CreateCategory(id, name);
		FortifyApi.BeforeSave += Placement.Save;
	}

	/// <summary>
	/// True when the mod named in the conflict note is loaded too.
	/// </summary>
	private static bool Conflict => MelonBase.RegisteredMelons.Any(m => m != _mod && m.Info != null && _conflictNote.StartsWith(m.Info.Name + " is installed"));

	/// <summary>
	/// Call every frame. False while no save is loaded.
	/// </summary>
	public static bool Update()
	{
		// Leave runs on the first frame outside a save after being in one.
		if (!Ok || !FortifyApi.InGame)
		{
			if (_inSave)
			{
				_inSave = false;
				Leave();
			}
			return false;
		}
		if (!_inSave)
		{
			_inSave = true;
			Enter();
		}
		_hint = null;
		// While Kit.Busy() is true there is no hint, and any pickup hold starts over.
		if (Kit.Busy())
		{
			_holding = null;
			return true;
		}
		var inv = PlayerSingleton<PlayerInventory>.Instance;
		// The dev key, when set, adds one of every catalog item.
		if (inv != null && Kit.DevGiveKey != KeyCode.None && InputUtil.Down(Kit.DevGiveKey))
		{
			foreach (var spec in Catalog.All)
			{
				inv.AddItem(new ItemInstance(Catalog.Definition(spec), 1));
			}
		}
		var cam = PlayerSingleton<PlayerCamera>.Instance;
		if (cam == null)
		{
			return true;
		}
		// The mask ~4 leaves out only layer 2, Unity's Ignore Raycast layer; triggers are ignored
		// too.
		bool aimed = Physics.Raycast(cam.transform.position, cam.transform.forward, out RaycastHit hit, Reach, ~4, QueryTriggerInteraction.Ignore);
		ItemInstance held = inv?.EquippedItem;
		ItemSpec holdSpec = held != null ? Catalog.Get(held.Definition.ID) : null;
		// Holding a catalog item means placing, so aimed-at items can't be used or picked up
		// meanwhile.
		if (holdSpec != null)
		{
			TryPlace(inv, held, holdSpec, aimed, hit, cam.transform.forward);
			return true;
		}
		Placement.Placed p = aimed ? Placement.Of(hit.collider.transform) : null;
		// Only items with a handler in Kit.Use can be used or picked up.
		if (p == null || !Kit.Use.TryGetValue(p.Spec.Id, out var use))
		{
			_holding = null;
			return true;
		}
		// The handler returns true when it has a hint to show.
		if (use(p, hit, out string hint))
		{
			_hint = hint;
		}
		// The timer restarts while the button is up, or when it moves onto another item. After 0.6
		// s on the same item it is picked up, and clearing _holding means the next pickup needs a
		// new full hold.
		if (!Input.GetMouseButton(1) || _holding != p)
		{
			_holding = Input.GetMouseButton(1) ? p : null;
			_holdSince = Time.unscaledTime;
		}
		else if (Time.unscaledTime - _holdSince >= PickupHold)
		{
			_holding = null;
			PickUp(p, inv);
		}
		return true;
	}

	private static void TryPlace(PlayerInventory inv, ItemInstance held, ItemSpec spec, bool aimed, RaycastHit hit, Vector3 look)
	{
		// Fits only when the ray hits a surface that isn't a placed item. Ground needs normal y
		// above 0.7, Wall needs |y| below 0.3: a floor normal (0,1,0) suits Ground, and a wall
		// facing -z, (0,0,-1), suits Wall.
		bool fits = aimed && Placement.Of(hit.collider.transform) == null
			&& (spec.Kind == PlaceKind.Ground ? hit.normal.y > 0.7f : Mathf.Abs(hit.normal.y) < 0.3f);
		_hint = fits ? "[Left Click] Place " + spec.Name : spec.Kind == PlaceKind.Ground ? "Look at the floor to place " + spec.Name : "Look at a wall to place " + spec.Name;
		if (!fits || !InputUtil.MouseDown(0))
		{
			return;
		}
		Quaternion rot;
		if (spec.Kind == PlaceKind.Wall)
		{
			// The item's forward points out along the surface normal.
			rot = Quaternion.LookRotation(hit.normal, Vector3.up);
		}
		else
		{
			// Yaw follows the look direction: looking along +z gives 0, along +x gives 90. With
			// RotateStep 90, a yaw of 130 is 1.44 steps, which rounds to 1 and becomes 90.
			float yaw = Mathf.Atan2(look.x, look.z) * Mathf.Rad2Deg;
			if (spec.RotateStep > 0f)
			{
				yaw = Mathf.Round(yaw / spec.RotateStep) * spec.RotateStep;
			}
			rot = Quaternion.Euler(0f, yaw, 0f);
		}
		Placement.Place(spec, hit.point, rot);
		// One is taken from the held stack only after the copy exists.
		inv.RemoveOne(held);
	}

	private static void PickUp(Placement.Placed p, PlayerInventory inv)
	{
		try
		{
			// A failing callback is logged, and the pickup still goes ahead.
			Kit.PickedUp?.Invoke(p);
		}
		catch (Exception e)
		{
			Kit.Log?.Warning("Pickup: " + e.Message);
		}
		Placement.Remove(p);
		inv?.AddItem(new ItemInstance(Catalog.Definition(p.Spec), 1));
	}

	/// <summary>
	/// Each step is guarded on its own, so a failing load callback doesn't stop the items coming
	/// back.
	/// </summary>
	private static void Enter()
	{
		try
		{
			_onLoad?.Invoke();
		}
		catch (Exception e)
		{
			Kit.Log?.Warning("Loading: " + e.Message);
		}
		try
		{
			Placement.Restore();
		}
		catch (Exception e)
		{
			Kit.Log?.Warning("Couldn't bring back the placed items: " + e.Message);
		}
		if (_stocked)
		{
			return;
		}
		_stocked = true;
		// Conflict holds when another registered mod's name followed by " is installed" begins the
		// conflict note. Then nothing is listed, and since _stocked is already set, it is not
		// retried.
		if (Conflict)
		{
			FortifyApi.Notify(_name, _conflictNote);
			return;
		}
		foreach (string shopName in Shops)
		{
			ShopInterface shop = ShopInterface.Find(shopName);
			if (shop == null)
			{
				Kit.Log?.Warning(shopName + " wasn't found, so it sells nothing from " + _name + ".");
				continue;
			}
			foreach (var spec in Catalog.All)
			{
				// The price is fixed now; a later change to the multiplier doesn't reach these
				// listings.
				shop.Listings.Add(new ShopListing { Item = Catalog.Definition(spec), Price = spec.Price * Kit.PriceMultiplier() });
			}
		}
		if (!string.IsNullOrEmpty(WhereToBuyNote))
		{
			FortifyApi.Notify(_name, WhereToBuyNote);
		}
	}

	private static void Leave()
	{
		try
		{
			_onReset?.Invoke();
		}
		catch (Exception e)
		{
			Kit.Log?.Warning("Leaving: " + e.Message);
		}
		// The placed objects go; they come back from the save's data on the next Enter.
		Placement.Clear();
		_hint = null;
		_holding = null;
	}

	/// <summary>
	/// Draws this frame's hint along the bottom of the screen.
	/// </summary>
	public static void DrawHint()
	{
		if (string.IsNullOrEmpty(_hint))
		{
			return;
		}
		// An 840x36 box centred across the screen, its top 120 pixels above the bottom: on
		// 1920x1080 it starts at (540, 960).
		var r = new Rect(Screen.width * 0.5f - 420f, Screen.height - 120f, 840f, 36f);
		Ui.Fill(r, new Color(0f, 0f, 0f, 0.6f));
		Ui.Text(r, _hint, 17, Color.white, TextAnchor.MiddleCenter, true, false);
	}
}
