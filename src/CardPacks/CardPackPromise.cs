/*
 * A won card pack waiting in a slot. It unlocks over its pack's opening time once started, and can
 * be sped up for diamonds: a started promise costs by the time it has left, one not started by its
 * whole opening time. The unlock end is kept in UTC.
 */
using System;
using System.Collections.Generic;
using StorageHelpers;
using TCG.Properties;
using UnityEngine;

namespace TCG.CardPacks
{
	public class CardPackPromise
	{
		private const string TypeKey = "Type";
		private const string AssociatedBattlegroundKey = "AssociatedBattleground";
		private const string SlotKey = "Slot";
		private const string SeenKey = "Seen";
		private const string UnlockEndKey = "UnlockEnd";

		private DateTime? _unlockEnd;

		public CardPackPromise(CardPackType type, int associatedBattlegroundNumber, int slot)
		{
			Type = type;
			AssociatedBattlegroundNumber = associatedBattlegroundNumber;
			OccupiedSlotIndex = slot;
			Properties = new CardPackProperties(type);
		}

		public CardPackType Type { get; private set; }
		public int AssociatedBattlegroundNumber { get; private set; }
		public int OccupiedSlotIndex { get; private set; }
		public CardPackProperties Properties { get; private set; }
		public bool SeenByPlayer { get; set; }

		/// <summary>
		/// From the start of its unlocking until it is opened, a ready pack included.
		/// </summary>
		public bool IsUnlocking { get { return _unlockEnd.HasValue; } }

		public bool IsAvailable { get { return _unlockEnd.HasValue && DateTime.UtcNow >= _unlockEnd.Value; } }

		public bool CanUpspeed { get { return !IsAvailable; } }

		public TimeSpan TimeLeft
		{
			get
			{
				if (!_unlockEnd.HasValue)
				{
					return Properties.OpeningTime;
				}
				var left = _unlockEnd.Value - DateTime.UtcNow;
				return left > TimeSpan.Zero ? left : TimeSpan.Zero;
			}
		}

		/// <summary>
		/// At least one diamond while any time is left; nothing once available.
		/// </summary>
		public int UpSpeedCostDiamonds
		{
			get
			{
				var left = TimeLeft;
				if (IsAvailable || left <= TimeSpan.Zero)
				{
					return 0;
				}
				return Mathf.Max(1, Mathf.CeilToInt((float)left.TotalHours * Properties.SpeedUpDiamondsPerHour));
			}
		}

		public void StartUnlocking()
		{
			if (!_unlockEnd.HasValue)
			{
				_unlockEnd = DateTime.UtcNow + Properties.OpeningTime;
			}
		}

		internal void MakeAvailable()
		{
			_unlockEnd = DateTime.UtcNow;
		}

		public Dictionary<string, object> Serialize()
		{
			var storage = new Dictionary<string, object>();
			DictionaryField.Set(storage, TypeKey, Type.ToString());
			DictionaryField.Set(storage, AssociatedBattlegroundKey, AssociatedBattlegroundNumber);
			DictionaryField.Set(storage, SlotKey, OccupiedSlotIndex);
			DictionaryField.Set(storage, SeenKey, SeenByPlayer);
			DictionaryField.Set(storage, UnlockEndKey, _unlockEnd.HasValue ? _unlockEnd.Value.Ticks : 0L);
			return storage;
		}

		public static CardPackPromise Deserialize(Dictionary<string, object> storage)
		{
			CardPackType type;
			if (!Parser.EnumParse(DictionaryField.Get(storage, string.Empty, TypeKey), out type))
			{
				Debug.LogError("A stored card pack promise has an unknown type.");
				return null;
			}

			var promise = new CardPackPromise(type, DictionaryField.Get(storage, 1, AssociatedBattlegroundKey), DictionaryField.Get(storage, -1, SlotKey));
			promise.SeenByPlayer = DictionaryField.Get(storage, false, SeenKey);
			long ticks = DictionaryField.Get(storage, 0L, UnlockEndKey);
			if (ticks > 0)
			{
				promise._unlockEnd = new DateTime(ticks, DateTimeKind.Utc);
			}
			return promise;
		}
	}
}
