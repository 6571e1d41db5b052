/*
 * Shows three deck buttons, highlights the one matching the player's active deck, and switches the
 * player's deck when another button is clicked. Each click handler writes an index into
 * CurrentlySelectedIndex. Its setter passes the change to the player through RootController and
 * recolours every button and image. Awake fills the index lookup arrays before it reads the active
 * deck, because the setter's recolouring walks those arrays.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

using TCG.Controller;
using TCG.UI;

namespace TCG.UI
{
    /// <summary>
    /// Responsible for displaying deck selects as well as switching the decks
    /// </summary>
	public class DeckSelectionController : MonoBehaviour {
	    [Header("Deck buttons")]
		[SerializeField] private Button DeckAButton;
		[SerializeField] private Button DeckBButton;
		[SerializeField] private Button DeckCButton;

		[Header("Button colors")]
		[SerializeField] private Color checkedColor;
		[SerializeField] private Color uncheckedColor;

		[SerializeField][Header("Deck images")]
		private Image DeckAImage;
		[SerializeField] private Image DeckBImage;
		[SerializeField] private Image DeckCImage;


        /// <summary>
        /// Index 0, 1 and 2 map to decks A, B and C. Filled in Awake and walked by SetCheckedButton
        /// and SetButtonsEnabled.
        /// </summary>
        private Button[] _indexToButton = new Button[3];
        private Image[] _indexToImage = new Image[3];

        // This is used to determine which deck has been selected
        private int _currentlySelectedIndex = -1;
        public int CurrentlySelectedIndex
        {
            get { return _currentlySelectedIndex; }
            set
            {
                // Setting the same index again does nothing: the player is not asked to reselect
                // and nothing is recoloured. If the active deck index is -1 at Awake, the buttons
                // keep their inspector colours.
                if (_currentlySelectedIndex != value)
                {
                    _currentlySelectedIndex = value;

                    RootController.Instance.Player.SelectDeck(value);
                    SetCheckedButton();
                }
            }
        }

        private void Awake()
        {
            // Setup lookup arrays
            _indexToButton[0] = DeckAButton;
            _indexToButton[1] = DeckBButton;
            _indexToButton[2] = DeckCButton;

            _indexToImage[0] = DeckAImage;
            _indexToImage[1] = DeckBImage;
            _indexToImage[2] = DeckCImage;

            // Set the deck to be selected
            CurrentlySelectedIndex = RootController.Instance.Player.ActiveDeckIndex;
        }

		#region Button Click Methods
		public void OnButtonAClicked()
		{
            CurrentlySelectedIndex = 0;
		}

		public void OnButtonBClicked()
		{
            CurrentlySelectedIndex = 1;
        }

		public void OnButtonCClicked()
		{
            CurrentlySelectedIndex = 2;
        }
		
		#endregion

		public void SetButtonsEnabled(bool enabled)
		{
			foreach (var button in _indexToButton)
				button.interactable = enabled;
		}

        private void SetCheckedButton()
		{
			for (int i = 0; i < _indexToButton.Length; ++i)
			{
                // Both the image tint and the button's normal colour are set. ColorBlock is a
                // struct, so it is copied, changed and assigned back for the change to take
                // effect.
                var color = i == CurrentlySelectedIndex ? checkedColor : uncheckedColor;
				var btn = _indexToButton[i];
				_indexToImage[i].color = color;

				var colorBlock = btn.colors;
				colorBlock.normalColor = color;
				btn.colors = colorBlock;
			}
		}
	}
}
