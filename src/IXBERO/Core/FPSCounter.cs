/*
 * Counts frames over half-second windows and draws the frame rate in the top left corner.
 * Subclasses extend OnGUI and may reuse _style for their own labels.
 */
using UnityEngine;

namespace IXBERO.Core
{
    public class FPSCounter : MonoBehaviour
    {
        private const float UpdateInterval = 0.5f;

        protected GUIStyle _style;

        private float _windowStart;
        private int _framesInWindow;
        private float _fps;

        protected virtual void Update()
        {
            _framesInWindow++;
            float elapsed = Time.unscaledTime - _windowStart;
            if (elapsed >= UpdateInterval)
            {
                _fps = _framesInWindow / elapsed;
                _framesInWindow = 0;
                _windowStart = Time.unscaledTime;
            }
        }

        protected virtual void OnGUI()
        {
            if (_style == null)
            {
                _style = new GUIStyle();
            }

            GUI.Label(Rect.MinMaxRect(10f, 10f, 160f, 30f), string.Format("{0:0.0} FPS", _fps), _style);
        }
    }
}
