/*
 * One row of a leaderboard: rank, player name, score and the player's battle deck. The player's
 * own row is highlighted as selected.
 */
using IXBERO.Localization;
using TCG.Model;
using TMPro;
using UnityEngine;

namespace TCG.UI
{
    public class LeaderboardEntryPresenter : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI rankLabel;
        [SerializeField] private TextMeshProUGUI nameLabel;
        [SerializeField] private TextMeshProUGUI scoreLabel;
        [SerializeField] private GameObject selectedHighlight;
        [SerializeField] private GameObject loggedInRoot;
        [SerializeField] private UIBareCardPresenter[] deckCards;

        /// <summary>
        /// Each property keeps its value in one of these fields and pushes it to the UI in its
        /// setter, so the getters return the last value set rather than reading the labels.
        /// </summary>
        private bool _selected;
        private int _primaryScore;
        private string _rank;
        private string _playerName;
        private bool _loggedIn;
        private BattleDeck _deck;

        /// <summary>
        /// Setting this toggles selectedHighlight, which must be assigned.
        /// </summary>
        public bool Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                selectedHighlight.SetActive(value);
            }
        }

        public int PrimaryScore
        {
            get { return _primaryScore; }
            set
            {
                _primaryScore = value;
                TextLocalizer.SetOriginalText(scoreLabel, Localization.Integer(value));
            }
        }

        /// <summary>
        /// The rank is shown as literal text, so the caller formats it. The score, by contrast, is
        /// formatted as a localized integer.
        /// </summary>
        public string Rank
        {
            get { return _rank; }
            set
            {
                _rank = value;
                TextLocalizer.SetOriginalText(rankLabel, Localization.Literal(value));
            }
        }

        /// <summary>
        /// The name is shown literally rather than looked up as a localization key.
        /// </summary>
        public string PlayerName
        {
            get { return _playerName; }
            set
            {
                _playerName = value;
                TextLocalizer.SetOriginalText(nameLabel, Localization.Literal(value));
            }
        }

        /// <summary>
        /// loggedInRoot may be left unassigned, in which case only the flag is stored.
        /// </summary>
        public bool LoggedIn
        {
            get { return _loggedIn; }
            set
            {
                _loggedIn = value;
                if (loggedInRoot != null)
                {
                    loggedInRoot.SetActive(value);
                }
            }
        }

        /// <summary>
        /// Shows the deck's cards in the row's card slots; slots past the deck's end are hidden.
        /// </summary>
        public BattleDeck Deck
        {
            get { return _deck; }
            set
            {
                _deck = value;
                for (int i = 0; i < deckCards.Length; i++)
                {
                    // A null deck hides every slot, and so does a null card inside the deck. With
                    // 8 slots and a 6-card deck, slots 0–5 show cards and slots 6–7 are hidden. A
                    // deck longer than deckCards shows only its first deckCards.Length cards.
                    var card = value != null && i < value.Count ? value[i] : null;
                    deckCards[i].gameObject.SetActive(card != null);
                    if (card != null)
                    {
                        deckCards[i].SetCard(card);
                    }
                }
            }
        }
    }
}
