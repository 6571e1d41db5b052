/*
 * Animates an Image's fillAmount toward a target at a constant rate. SetFillAmount records the
 * target and either snaps to it or lets Update step toward it. Each step is deltaSpeed per second,
 * and the last step is clamped so the value never overshoots. Update writes the current value to
 * the image every frame, animating or not.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TCG.Effects
{
    public class HPBarController : MonoBehaviour
    {
        [SerializeField] private Image fillImage;
        [SerializeField] private float deltaSpeed = 0.1f;
        /// <summary>
        /// Current starts at 0 and the target at 1, with animation on, so a new bar fills from
        /// empty. With deltaSpeed 0.1, going from 0 to 1 takes 10 seconds.
        /// </summary>
        private float _currentFillAmount;
        private bool _isAnimating = true;
        private float _targetFillAmount = 1;

        protected void Update()
        {
            if (_isAnimating)
            {
                if (_targetFillAmount > _currentFillAmount)
                {
                    _currentFillAmount += deltaSpeed * Time.deltaTime;
                    if (_currentFillAmount >= _targetFillAmount)
                    {
                        _currentFillAmount = _targetFillAmount;
                        _isAnimating = false;
                    }
                }
                else if (_targetFillAmount < _currentFillAmount)
                {
                    _currentFillAmount -= deltaSpeed * Time.deltaTime;
                    if (_currentFillAmount <= _targetFillAmount)
                    {
                        _currentFillAmount = _targetFillAmount;
                        _isAnimating = false;
                    }
                }
                else
                {
                    _isAnimating = false;
                }
            }

            if (fillImage != null)
            {
                fillImage.fillAmount = _currentFillAmount;
            }
        }

        public void SetFillAmount(float fillAmount, bool animated = true)
        {
            _targetFillAmount = fillAmount;
            // Animation is switched on only when the value actually changes. With animated false,
            // the current value snaps at once and Update just writes it.
            _isAnimating = animated && _currentFillAmount != fillAmount;
            if (!animated)
            {
                _currentFillAmount = fillAmount;
            }
        }
    }
}
