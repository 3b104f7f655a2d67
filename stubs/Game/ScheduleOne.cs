// Stand-in for the game Schedule I (Il2CppScheduleOne): the local player, its camera, movement and inventory, the player's cash and the hardware shops.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Il2CppScheduleOne.DevUtilities
{
	public static class PlayerSingleton<T> where T : class
	{
		public static T Instance { get; set; }
	}
}

namespace Il2CppScheduleOne.PlayerScripts
{
	public sealed class PlayerHealth
	{
		public float CurrentHealth = 100f;
		public bool IsAlive => CurrentHealth > 0f;
	}

	public sealed class Player : MonoBehaviour
	{
		public static Player Local { get; set; }
		public bool IsArrested { get; set; }
		public bool IsSleeping { get; set; }
		public PlayerHealth Health { get; } = new PlayerHealth();
	}

	/// <summary>The view the player looks through: a child of the player at eye height.</summary>
	public sealed class PlayerCamera : MonoBehaviour
	{
		public readonly List<string> activeUIElements = new List<string>();
		public bool canLook { get; private set; } = true;
		public bool transformOverridden { get; private set; }
		public void AddActiveUIElement(string name) { if (!activeUIElements.Contains(name)) activeUIElements.Add(name); }
		public void RemoveActiveUIElement(string name) => activeUIElements.Remove(name);
		public void SetCanLook(bool value) => canLook = value;

		// The blend time is not simulated: the camera is at the pose at once.
		public void OverrideTransform(Vector3 worldPos, Quaternion rot, float lerpTime, bool keepParented)
		{
			transformOverridden = true;
			transform.position = worldPos;
			transform.rotation = rot;
		}

		public void StopTransformOverride(float lerpTime, bool reenableCameraLook = true, bool returnToOriginalRotation = true)
		{
			transformOverridden = false;
			transform.localPosition = new Vector3(0f, 1.62f, 0f);
			transform.localRotation = Quaternion.identity;
			if (reenableCameraLook) canLook = true;
		}
	}

	public sealed class PlayerMovement : MonoBehaviour
	{
		public bool CanMove { get; set; } = true;

		public void Teleport(Vector3 position, Quaternion rotation, bool resetVelocity)
		{
			transform.position = position;
			transform.rotation = rotation;
		}
	}

	public sealed class PlayerInventory : MonoBehaviour
	{
		public readonly List<ItemFramework.ItemInstance> Items = new List<ItemFramework.ItemInstance>();
		/// <summary>The slot in hand, or -1.</summary>
		public int EquippedSlot = -1;

		public ItemFramework.ItemInstance EquippedItem => EquippedSlot >= 0 && EquippedSlot < Items.Count ? Items[EquippedSlot] : null;

		public void AddItem(ItemFramework.ItemInstance item)
		{
			var stack = Items.FirstOrDefault(i => i.Definition.ID == item.Definition.ID);
			if (stack != null) stack.Quantity += item.Quantity;
			else Items.Add(item);
		}

		/// <summary>Takes one of the item; an empty stack leaves the inventory and the hand.</summary>
		public void RemoveOne(ItemFramework.ItemInstance item)
		{
			if (--item.Quantity > 0) return;
			int i = Items.IndexOf(item);
			Items.RemoveAt(i);
			if (EquippedSlot == i) EquippedSlot = -1;
			else if (EquippedSlot > i) EquippedSlot--;
		}

		public int Count(string id) => Items.Where(i => i.Definition.ID == id).Sum(i => i.Quantity);
	}
}

namespace Il2CppScheduleOne.ItemFramework
{
	public sealed class ItemDefinition
	{
		public string ID;
		public string Name;
		public string Description;
		public Sprite Icon;
	}

	public sealed class ItemInstance
	{
		public ItemDefinition Definition;
		public int Quantity = 1;
		public ItemInstance(ItemDefinition def, int quantity) { Definition = def; Quantity = quantity; }
	}
}

namespace Il2CppScheduleOne.Money
{
	public sealed class MoneyManager
	{
		public static MoneyManager Instance { get; } = new MoneyManager();
		public float cashBalance { get; set; }
		public void ChangeCashBalance(float change) => cashBalance = Math.Max(0f, cashBalance + change);
	}
}

namespace Il2CppScheduleOne.UI.Shop
{
	public sealed class ShopListing
	{
		public ItemFramework.ItemDefinition Item;
		public float Price;
	}

	public sealed class ShopInterface
	{
		public static readonly List<ShopInterface> AllShops = new List<ShopInterface>();
		public string ShopName;
		public readonly List<ShopListing> Listings = new List<ShopListing>();

		public static ShopInterface Find(string name) => AllShops.FirstOrDefault(s => s.ShopName == name);

		/// <summary>Buys one of a listing with the player's cash, into the player's inventory.</summary>
		public bool Buy(string itemName)
		{
			var l = Listings.FirstOrDefault(x => string.Equals(x.Item.Name, itemName, StringComparison.OrdinalIgnoreCase) || x.Item.ID == itemName);
			var inv = DevUtilities.PlayerSingleton<PlayerScripts.PlayerInventory>.Instance;
			var money = Money.MoneyManager.Instance;
			if (l == null || inv == null || money.cashBalance < l.Price) return false;
			money.ChangeCashBalance(-l.Price);
			inv.AddItem(new ItemFramework.ItemInstance(l.Item, 1));
			return true;
		}
	}
}
