/*
 * One labelled stat row of the card info screen, such as "Deploy time 1.5".
 */
using IXBERO.Localization;
using TMPro;
using UnityEngine;

namespace TCG.UI
{
    public class CardPropertyPresenter : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI nameLabel;
        [SerializeField] private TextMeshProUGUI valueLabel;

        public void Init(Localization.RawString propertyName, Localization.RawString value)
        {
            TextLocalizer.SetOriginalText(nameLabel, propertyName);
            TextLocalizer.SetOriginalText(valueLabel, value);
        }
    }
}
