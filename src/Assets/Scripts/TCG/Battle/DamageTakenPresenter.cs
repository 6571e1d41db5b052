/*
 * Shows a floating damage or heal number. Each call stops any earlier display, sets localized text
 * with a plus or minus sign, activates the object, plays the animation and hides the object again
 * after a set number of seconds.
 */
using System.Collections;
using IXBERO.Localization;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.TCG.Battle {
    public class DamageTakenPresenter : MonoBehaviour {

        [SerializeField]
        private TextMeshProUGUI damageText;
        [SerializeField]
        private Animation damageTakenAnimation;

        [SerializeField]
        private float takeDamageDurationInSeconds = 1f;

        private IEnumerator _takeDamageCoroutine;

        public float TakeDamageDurationInSeconds {
            get { return takeDamageDurationInSeconds; }
        }

        public void Initialize() {
            gameObject.SetActive(false);
        }

        public void OnDamageTaken(int damage, bool healed = false) {
            // Deactivating the object also stops coroutines running on it, and the stored one is
            // stopped explicitly, so a new hit always restarts the display.
            StopTakeDamageRoutine();

            Localization.RawString sign = healed ? Localization.Key("plus") : Localization.Key("minus");
            TextLocalizer.SetOriginalText(damageText, Localization.Format(sign, Localization.Integer(damage)), true, true);
            gameObject.SetActive(true);
            // The object must be active before StartCoroutine, because Unity cannot start
            // coroutines on an inactive object.
            StartCoroutine(_takeDamageCoroutine = TakeDamageAnimation());
        }

        private void StopTakeDamageRoutine() {
            gameObject.SetActive(false);
            if (_takeDamageCoroutine != null)
            {
                StopCoroutine(_takeDamageCoroutine);
            }
        }

        private IEnumerator TakeDamageAnimation() {
            damageTakenAnimation.Play();

            yield return new WaitForSeconds(takeDamageDurationInSeconds);

            gameObject.SetActive(false);
        }
    }
}
