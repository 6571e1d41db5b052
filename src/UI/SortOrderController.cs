/*
 * The collection screen's sort button. Each click moves to the next SortCriterium, shows its name
 * and raises SortOrderChangedEvent; tutorials can disable the button.
 */
using System;
using IXBERO.Localization;
using TCG.Model;
using TCG.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI
{
    /// <summary>
    /// Holds the collection screen's current sort criterium. Each click steps it to the next enum
    /// value, wrapping at the end, updates the label and raises SortOrderChangedEvent. GetValue
    /// turns a card into the number that the chosen criterium sorts by.
    /// </summary>
    public class SortOrderController : MonoBehaviour
    {
        public event Action SortOrderChangedEvent;

        [SerializeField] private Button sortButton;
        [SerializeField] private TextMeshProUGUI sortLabel;
        [SerializeField] private SortCriterium currentSortOrder = SortCriterium.Rarity;

        public SortCriterium CurrentSortOrder
        {
            get { return currentSortOrder; }
        }

        private void Start()
        {
            // Shows the label for the serialized starting criterium before any click.
            UpdateLabel();
        }

        public void OnSortButtonClicked()
        {
            var count = Enum.GetValues(typeof(SortCriterium)).Length;
            // This relies on the values running 0 to 4 in declaration order. With five members,
            // DamagePerSecond (4) + 1 = 5, and 5 % 5 = 0 gives Rarity.
            currentSortOrder = (SortCriterium)(((int)currentSortOrder + 1) % count);
            UpdateLabel();
            SortOrderChangedEvent.Fire();
        }

        public void SetButtonsEnabled(bool enabled)
        {
            sortButton.interactable = enabled;
        }

        /// <summary>
        /// The card's value for a criterium; higher values sort first.
        /// </summary>
        public static float GetValue(PlayerCard card, SortCriterium criterium)
        {
            switch (criterium)
            {
                case SortCriterium.EnergyCost:
                    return card.EnergyCost;
                case SortCriterium.Damage:
                    return card.Attack;
                case SortCriterium.Health:
                    return card.Health;
                case SortCriterium.DamagePerSecond:
                    return card.DamagePerSecond;
                default:
                    // Rarity and any value without its own case fall here and sort by the rarity's
                    // integer value.
                    return (int)card.Rarity;
            }
        }

        private void UpdateLabel()
        {
            if (sortLabel != null)
            {
                // The key is the criterium's name in lower case, so EnergyCost looks up
                // "sort_by_energycost". The label is optional, so a null label skips this.
                TextLocalizer.SetOriginalText(sortLabel, Localization.Key("sort_by_" + currentSortOrder.ToString().ToLowerInvariant()));
            }
        }
    }
}
