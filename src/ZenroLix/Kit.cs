using System;
using System.Collections.Generic;
using MelonLoader;
using UnityEngine;

namespace ZenroLix;

/// <summary>
/// Asks a placed item what looking at it offers: the hint to show, and true when it has one.
/// </summary>
internal delegate bool UseHandler(Placement.Placed p, RaycastHit hit, out string hint);

internal static class Core
{
	/// <summary>
	/// The key that uses what the player looks at.
	/// </summary>
	public static KeyCode ViewKey = KeyCode.E;

	public static MelonLogger.Instance Log;
}

internal static class Kit
{
	/// <summary>
	/// Starts every item Id and names the kit's own objects.
	/// </summary>
	public static string Prefix = "";

	public static MelonLogger.Instance Log;

	/// <summary>
	/// Item Id to what using it does.
	/// </summary>
	public static readonly Dictionary<string, UseHandler> Use = new Dictionary<string, UseHandler>();

	/// <summary>
	/// True while a game has the player; no hint, placing or pickup happens then.
	/// </summary>
	public static Func<bool> Busy = () => false;

	public static Func<float> PriceMultiplier = () => 1f;

	/// <summary>
	/// Gives one of each item; KeyCode.None turns it off.
	/// </summary>
	public static KeyCode DevGiveKey = KeyCode.None;

	/// <summary>
	/// Told when a placed item is picked up, so a game being played on it can end.
	/// </summary>
	public static Action<Placement.Placed> PickedUp;
}

internal static class InputUtil
{
	/// <summary>
	/// True only in the frame the key goes down.
	/// </summary>
	public static bool Down(KeyCode key) => Input.GetKeyDown(key);

	public static bool Held(KeyCode key) => Input.GetKey(key);

	public static bool MouseDown(int button) => Input.GetMouseButtonDown(button);
}
