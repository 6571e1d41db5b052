/*
 * Fills up to three optional text fields with the current player's experience, level and coin
 * count, each formatted as a localized integer. The values are read only when the component is
 * enabled.
 */
using IXBERO.Localization;
using IXBERO.UI;
using TCG.Controller;
using TCG.Model;
using TCG.Properties;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace TCG.UI
{
    /// <summary>
    /// A class for displaying content of a <see cref="Player"/>.
    /// </summary>
    public class PlayerStatsPresenter : UIBehaviour
    {
        /// <summary>
        /// The text field for the amount of experience
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI experienceTextField;

        /// <summary>
        /// The text field for level
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI levelTextField;
        
        /// <summary>
        /// The text field for the amount of coins
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI coinsTextField;

        /// <summary>
        /// The values are taken once per enable, so changes made while the object stays active show
        /// only after it is disabled and enabled again.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
 
            // This needs RootController.Instance and its Player to exist before the component is
            // enabled.
            RootController rootController = RootController.Instance;
            Player player = rootController.Player;

            // Set the values
            if (experienceTextField != null)
            {
                // Any field left unassigned is skipped, so one prefab can show any subset of the
                // stats.
                TextLocalizer.SetOriginalText(experienceTextField, Localization.Integer(player.Experience));
            }
            if (levelTextField != null)
            {
                TextLocalizer.SetOriginalText(levelTextField, Localization.Integer(player.Level));
            }
            if (coinsTextField != null)
            {
                TextLocalizer.SetOriginalText(coinsTextField, Localization.Integer(player.Coins));
            }

        }
    }
}
