/*
 * A card slot of the collection screen. Its menu has a use button, an info button and a level-up
 * button (the level-up button also opens the card info, where the upgrade happens). A newly found
 * card plays the new-card animation once when the screen walks over the new cards.
 */
using System.Collections;
using UnityEngine;

namespace TCG.UI
{
    public class CollectionCardPresenter : BaseCollectionCardPresenter
    {
        private static readonly int NewCardTriggerHash = Animator.StringToHash("NewCard");

        [SerializeField, Header("Collection")] private GameObject levelUpButton;
        [SerializeField] private Animator animator;
        [SerializeField] private float newCardAnimationDuration = 1f;

        public bool IsPlayingNewCardAnimation { get; private set; }

        public void OpenMenu(bool useButtonOn, bool infoButtonOn, bool levelUpButtonOn)
        {
            OpenMenu(useButtonOn, infoButtonOn);
            levelUpButton.SetActive(levelUpButtonOn);
        }

        public override void CloseMenu()
        {
            base.CloseMenu();
            levelUpButton.SetActive(false);
        }

        public void OnLevelUpClicked()
        {
            parentView.OpenCardPopup(this);
        }

        public void PlayNewCardAnimation()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }

            if (animator != null)
            {
                animator.SetTrigger(NewCardTriggerHash);
            }

            StartCoroutine(NewCardAnimation());
        }

        private IEnumerator NewCardAnimation()
        {
            IsPlayingNewCardAnimation = true;
            yield return new WaitForSeconds(newCardAnimationDuration);
            IsPlayingNewCardAnimation = false;
        }

        private void OnDisable()
        {
            IsPlayingNewCardAnimation = false;
        }
    }
}
