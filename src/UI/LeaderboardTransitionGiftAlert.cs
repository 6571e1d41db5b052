/*
 * Alert announcing a gift card pack: it fills its explanation text from four localized sentences
 * and shows the pack type's large image. The last sentence embeds an underlined, colored
 * TextMeshPro link whose ID is TMPLinkId; OnExplanationClicked hit-tests the press position
 * against the text's links and opens the forum page in the browser only when that ID is hit.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using TCG.Controller;
using TCG.Model;
using TCG.CardPacks;
using TCG.Audio;
using IXBERO.Localization;
using IXBERO.AlertSystem;

namespace TCG.UI
{
    public class LeaderboardTransitionGiftAlert : Alert
    {
        private const string TMPLinkId = "forumLink";

        [SerializeField] private TextMeshProUGUI explanationText;
        [SerializeField] private Image cardPackImage;
        [SerializeField] private CardPackImages cardPackImages;

        [SerializeField] private Color urlLinkColor;

        public void SetData(CardPack cardPack)
        {
            // Becomes the body of the link tag, so the localized link text carries this ID, and
            // the click handler compares against the same constant.
            var forumLink = string.Format("link={0}", TMPLinkId);

            var introductionText = Localization.Key("leaderboard_gift_sentence_0");
            var positionReward = Localization.Key("leaderboard_gift_sentence_1");
            var explanationText = Localization.Key("leaderboard_gift_sentence_2");
            var urlText = Localization.Format(
                Localization.Key("leaderboard_gift_sentence_3"),
                Localization.Underlined(
                    Localization.Colored(
                        urlLinkColor,
                        Localization.Tagged(forumLink, Localization.Key("quanotro.forum")))));

            // Sentence 0 on its own line, sentences 1 and 2 joined by a space, then the link
            // sentence on the last line.
            var fullExplanation = Localization.Format(
                "{0}\n{1} {2}\n{3}",
                introductionText,
                positionReward,
                explanationText,
                urlText);

            TextLocalizer.SetOriginalText(this.explanationText, fullExplanation);

            cardPackImage.sprite = cardPackImages.GetLargeSprite(cardPack.Properties.PackType);
        }

        public void OnExplanationClicked(BaseEventData data)
        {
            // Events that are not pointer events are ignored.
            var pointerData = data as PointerEventData;
            if(pointerData == null){
                return;
            }

            // Uses the press position and press camera; a miss returns a negative index, and the
            // index is also checked against linkCount before use.
            int linkIndex = TMP_TextUtilities.FindIntersectingLink(explanationText, pointerData.pressPosition, pointerData.pressEventCamera);
            if(linkIndex >= 0 && linkIndex < explanationText.textInfo.linkCount){
                var clickedLink = explanationText.textInfo.linkInfo[linkIndex];
                if(clickedLink.GetLinkID() == TMPLinkId){
                    Application.OpenURL("https://forum.example/calrofen_update");
                }
            }
        }
    }
}
