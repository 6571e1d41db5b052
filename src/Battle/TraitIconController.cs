/*
 * The row of trait icons on a card. It makes one icon from each prefab (InstantiateIcons) and, for
 * a card at a level, shows the icons of the traits the card has there; an attack icon shows when
 * its directions are the card's. In battle, icons of traits the card has used up play their use
 * animation once.
 */
using System.Collections.Generic;
using TCG.Model;
using TCG.Properties;
using UnityEngine;

namespace TCG.Battle
{
	public class TraitIconController : MonoBehaviour
	{
		[SerializeField] private TraitIconPresenter[] iconPrefabs = new TraitIconPresenter[0];
		[SerializeField] private Transform iconParent;
		[SerializeField] private bool showGlowAnimation;
		[SerializeField] private float defaultIconSize = 60f;

		private readonly List<TraitIconPresenter> _icons = new List<TraitIconPresenter>();
		private readonly HashSet<TraitIconPresenter> _usedIcons = new HashSet<TraitIconPresenter>();

		public void InstantiateIcons()
		{
			if (_icons.Count > 0)
			{
				return;
			}

			foreach (var prefab in iconPrefabs)
			{
				var icon = Instantiate(prefab);
				icon.transform.SetParent(iconParent != null ? iconParent : transform, false);
				icon.gameObject.SetActive(false);
				_icons.Add(icon);
			}
		}

		/// <summary>
		/// A size below zero takes the default icon size.
		/// </summary>
		public void Initialize(CardProperties properties, int level, bool clickable = true, float size = -1f)
		{
			InstantiateIcons();
			_usedIcons.Clear();

			var traits = properties.GetTraitsAtLevel(level);
			var directions = properties.GetAttackDirectionsAtLevel(level);
			foreach (var icon in _icons)
			{
				var attackIcon = icon as AttackIconPresenter;
				bool show = attackIcon != null ? HasDirections(attackIcon, directions) : traits.Contains(icon.Trait);
				icon.gameObject.SetActive(show);
				if (show)
				{
					icon.Initialize(clickable, showGlowAnimation, size < 0f ? defaultIconSize : size);
				}
			}
		}

		/// <summary>
		/// Plays the use animation of every shown icon whose trait the battle card has used up.
		/// </summary>
		public void UpdateUsedTraits(BattleCard card)
		{
			var remaining = card.OriginalCard.Traits;
			card.RemoveClaimedPower(remaining);
			foreach (var icon in _icons)
			{
				if (icon is AttackIconPresenter || !icon.gameObject.activeSelf || _usedIcons.Contains(icon) || remaining.Contains(icon.Trait))
				{
					continue;
				}
				_usedIcons.Add(icon);
				icon.PlayUseAnimation();
			}
		}

		/// <summary>
		/// Null when the card shows no icon for the trait.
		/// </summary>
		public TraitIconPresenter GetActiveIcon(CardProperties.Trait trait)
		{
			return _icons.Find(icon => icon.Trait == trait && icon.gameObject.activeSelf);
		}

		private static bool HasDirections(AttackIconPresenter icon, List<CardProperties.Direction> directions)
		{
			return icon.Left == directions.Contains(CardProperties.Direction.Left)
				&& icon.Middle == directions.Contains(CardProperties.Direction.Middle)
				&& icon.Right == directions.Contains(CardProperties.Direction.Right);
		}
	}
}
