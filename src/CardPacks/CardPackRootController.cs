/*
 * Keeps the player's four card pack slots. A won pack becomes a promise in a free slot; one
 * promise at a time unlocks over its opening time, and any can be sped up for diamonds. Opening an
 * available promise draws the pack, credits it and frees the slot. Besides the slots there is a
 * free timed pack that comes back after an interval and a victory pack earned by campaign wins.
 * Each change fires the event the screens listen to.
 */
using System;
using System.Collections.Generic;
using StorageHelpers;
using TCG.Controller;
using TCG.Model;
using TCG.Properties;
using TCG.Utilities;
using UnityEngine;

namespace TCG.CardPacks
{
	public class CardPackRootController : IController
	{
		public const int SlotCount = 4;

		private const string SlotsKey = "Slots";
		private const string VictoryProgressKey = "VictoryProgress";
		private const string NextFreePackKey = "NextFreePack";

		/// <summary>
		/// Args: slot index, promise.
		/// </summary>
		public event Action<int, CardPackPromise> CardPackAddedEvent;
		public event Action<int, CardPackPromise> CardPackStartedUnlockingEvent;
		public event Action<int, CardPackPromise> CardPackSpedUpEvent;
		/// <summary>
		/// Args: slot index (negative when the pack did not come from a slot), opened pack.
		/// </summary>
		public event Action<int, CardPack> CardPackOpenedEvent;
		public event Action<CardPack> CardPackBoughtEvent;
		public event Action FreePackAvailableChangedEvent;
		public event Action VictoryPackAvailableChangedEvent;

		private readonly Dictionary<string, object> _storage;
		private readonly CardPackPromise[] _slots = new CardPackPromise[SlotCount];
		private readonly FreeCardPackProperties _freePackProperties = new FreeCardPackProperties();
		private DateTime _nextFreePack;

		public CardPackRootController(Dictionary<string, object> storage)
		{
			_storage = storage;

			var slots = SubDictionary.GetOrCreate(storage, SlotsKey);
			for (int i = 0; i < SlotCount; i++)
			{
				object slot;
				if (slots.TryGetValue(i.ToString(), out slot) && slot is Dictionary<string, object>)
				{
					_slots[i] = CardPackPromise.Deserialize((Dictionary<string, object>)slot);
				}
			}

			VictoryPackProgress = DictionaryField.Get(storage, 0, VictoryProgressKey);
			long nextFreePack = DictionaryField.Get(storage, 0L, NextFreePackKey);
			_nextFreePack = new DateTime(Math.Max(0L, nextFreePack), DateTimeKind.Utc);
		}

		public bool AllSlotsFull { get { return Array.IndexOf(_slots, null) < 0; } }

		public bool AllSlotsEmpty { get { return Array.TrueForAll(_slots, slot => slot == null); } }

		public CardPackPromise CurrentlyUnlockingSlot
		{
			get { return Array.Find(_slots, slot => slot != null && slot.IsUnlocking); }
		}

		public bool IsUnlockingSomeSlot { get { return CurrentlyUnlockingSlot != null; } }

		public bool VictoriesPackAvailable { get { return VictoryPackProgress >= _freePackProperties.VictoriesNeeded; } }

		public bool FreePackAvailable { get { return DateTime.UtcNow >= _nextFreePack; } }

		private int VictoryPackProgress { get; set; }

		/// <summary>
		/// Null for an empty slot.
		/// </summary>
		public CardPackPromise GetPromise(int slot)
		{
			return _slots[slot];
		}

		public IList<CardPackPromise> GetOccupiedSlots()
		{
			return Array.FindAll(_slots, slot => slot != null);
		}

		/// <summary>
		/// Puts a promise of the pack into the given slot, or the first free one with -1. Returns
		/// false, and keeps nothing, when that slot is taken or all slots are full.
		/// </summary>
		public bool AddCardPackPromise(CardPackType type, int battlegroundNumber, int slot = -1)
		{
			if (slot < 0)
			{
				slot = Array.IndexOf(_slots, null);
			}

			if (slot < 0 || slot >= SlotCount || _slots[slot] != null)
			{
				return false;
			}

			var promise = new CardPackPromise(type, battlegroundNumber, slot);
			_slots[slot] = promise;
			CardPackAddedEvent.Fire(slot, promise);
			return true;
		}

		/// <summary>
		/// Starts unlocking the promise in the slot; refused while another one is unlocking.
		/// </summary>
		public bool StartUnlocking(int slot)
		{
			var promise = _slots[slot];
			if (promise == null || promise.IsUnlocking || promise.IsAvailable || IsUnlockingSomeSlot)
			{
				return false;
			}

			promise.StartUnlocking();
			CardPackStartedUnlockingEvent.Fire(slot, promise);
			return true;
		}

		/// <summary>
		/// Pays the promise's speed-up cost in diamonds and makes it available at once. Refused
		/// when the player lacks the diamonds.
		/// </summary>
		private bool SpeedUp(int slot)
		{
			var promise = _slots[slot];
			if (promise == null || !promise.CanUpspeed)
			{
				return false;
			}

			if (!RootController.Instance.Player.SpendDiamonds(promise.UpSpeedCostDiamonds))
			{
				return false;
			}

			promise.MakeAvailable();
			CardPackSpedUpEvent.Fire(slot, promise);
			return true;
		}

		/// <summary>
		/// Speeds the slot's promise up for diamonds and opens it; null when refused.
		/// </summary>
		public CardPack OpenPackWithDiamonds(int slot)
		{
			return SpeedUp(slot) ? OpenPack(slot) : null;
		}

		/// <summary>
		/// Opens the available promise in the slot: draws and credits its pack and frees the slot.
		/// Returns null when the slot holds nothing available.
		/// </summary>
		public CardPack OpenPack(int slot)
		{
			var promise = _slots[slot];
			if (promise == null || !promise.IsAvailable)
			{
				Debug.LogErrorFormat("Slot {0} holds no pack that can be opened.", slot);
				return null;
			}

			_slots[slot] = null;
			var pack = new CardPack(promise.Type, promise.AssociatedBattlegroundNumber, true, CardPack.HighestUnlockedBattleground(), CardFoundSource.Campaign);
			pack.Apply();
			CardPackOpenedEvent.Fire(slot, pack);
			return pack;
		}

		public CardPack OpenPackImmediately(CardPackType type, CardFoundSource source)
		{
			int highest = CardPack.HighestUnlockedBattleground();
			return OpenPackImmediately(new CardPack(type, CardPack.DetermineFromBattleground(type, highest), true, highest, source));
		}

		public CardPack OpenPackImmediately(CardPack pack)
		{
			pack.Apply();
			CardPackOpenedEvent.Fire(-1, pack);
			return pack;
		}

		/// <summary>
		/// Opens a pack bought in the shop; the diamonds are paid by the caller.
		/// </summary>
		public CardPack BuyPack(CardPackType type)
		{
			int highest = CardPack.HighestUnlockedBattleground();
			var pack = new CardPack(type, CardPack.DetermineFromBattleground(type, highest), true, highest, CardFoundSource.Campaign);
			pack.Apply();
			CardPackBoughtEvent.Fire(pack);
			return pack;
		}

		public void AddFreeVictoryPackProgress()
		{
			bool wasAvailable = VictoriesPackAvailable;
			if (!wasAvailable)
			{
				VictoryPackProgress++;
			}

			if (VictoriesPackAvailable != wasAvailable)
			{
				VictoryPackAvailableChangedEvent.Fire();
			}
		}

		public CardPack ClaimFreeVictoryPack()
		{
			if (!VictoriesPackAvailable)
			{
				return null;
			}

			VictoryPackProgress = 0;
			VictoryPackAvailableChangedEvent.Fire();
			return OpenPackImmediately(_freePackProperties.VictoryPackType, CardFoundSource.Campaign);
		}

		public CardPack ClaimFreeTimedPack()
		{
			if (!FreePackAvailable)
			{
				return null;
			}

			_nextFreePack = DateTime.UtcNow.AddSeconds(_freePackProperties.TimedPackIntervalSeconds);
			FreePackAvailableChangedEvent.Fire();
			return OpenPackImmediately(_freePackProperties.TimedPackType, CardFoundSource.Campaign);
		}

		public static CardPack CreateSingleCardCardPack(string card, int count, int coins, CardFoundSource source)
		{
			return new CardPack(new SingleCardPackProperties(card, count, coins), -1, true, -1, source);
		}

		public static CardPack CreateTutorialCardPack(CardPackType type)
		{
			return new CardPack(type, 1, true, 1, CardFoundSource.Campaign);
		}

		public Dictionary<string, object> Serialize()
		{
			var slots = new Dictionary<string, object>();
			for (int i = 0; i < SlotCount; i++)
			{
				if (_slots[i] != null)
				{
					DictionaryField.Set(slots, i.ToString(), _slots[i].Serialize());
				}
			}
			DictionaryField.Set(_storage, SlotsKey, slots);
			DictionaryField.Set(_storage, VictoryProgressKey, VictoryPackProgress);
			DictionaryField.Set(_storage, NextFreePackKey, _nextFreePack.Ticks);
			return _storage;
		}

		public void Delete()
		{
			CardPackAddedEvent = null;
			CardPackStartedUnlockingEvent = null;
			CardPackSpedUpEvent = null;
			CardPackOpenedEvent = null;
			CardPackBoughtEvent = null;
			FreePackAvailableChangedEvent = null;
			VictoryPackAvailableChangedEvent = null;
		}
	}
}
