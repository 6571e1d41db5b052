/*
 * A component that calls OnTimedUpdate when it starts and then every intervalSeconds of
 * unscaled time while it is enabled.
 */
using UnityEngine;

namespace TCG.Utilities
{
    public abstract class TimedUpdate : MonoBehaviour
    {
        [SerializeField]
        private float intervalSeconds = 60f;

        private float _nextUpdateTime;

        protected abstract void OnTimedUpdate();

        protected virtual void Update()
        {
            if (Time.unscaledTime < _nextUpdateTime)
            {
                return;
            }
            _nextUpdateTime = Time.unscaledTime + intervalSeconds;
            OnTimedUpdate();
        }
    }
}
