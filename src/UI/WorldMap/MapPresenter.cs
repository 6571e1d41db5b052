/*
 * Moves the world map's orthographic camera. The overview shows the whole map at overviewSize,
 * centred on the last viewed territory when there is one; focusing moves to a territory at
 * focusSize. Moves between two territories take TerritoryTransitionDuration, toggling between
 * overview and focus takes toggleDuration. Every camera change raises OnCameraChangedEvent.
 */
using System;
using System.Collections;
using TCG.Utilities;
using UnityEngine;

namespace TCG.UI.WorldMap
{
    public class MapPresenter : MonoBehaviour
    {
        public event Action OnCameraChangedEvent;

        [SerializeField] private Camera mapCamera;
        [SerializeField] private TerritoryPresenter[] territories;
        [SerializeField] private float overviewSize = 10f;
        [SerializeField] private float maximalOverviewSize = 14f;
        [SerializeField] private float focusSize = 4f;
        [SerializeField] private float territoryTransitionDuration = 0.5f;
        [SerializeField] private float toggleDuration = 0.35f;
        [SerializeField] private AnimationCurve transitionCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        /// <summary>
        /// The running Move coroutine, kept only so the next MoveCamera can stop it; null when no
        /// move runs.
        /// </summary>
        private IEnumerator _moveRoutine;

        public Camera MapCamera
        {
            get { return mapCamera; }
        }

        public float TerritoryTransitionDuration
        {
            get { return territoryTransitionDuration; }
        }

        /// <summary>
        /// Matches on each presenter's Index, not its place in the array, and returns null for an
        /// index that none has, such as -1.
        /// </summary>
        public TerritoryPresenter GetTerritoryPresenter(int index)
        {
            foreach (var territory in territories)
            {
                if (territory.Index == index)
                {
                    return territory;
                }
            }

            return null;
        }

        public void ZoomOutMaximally()
        {
            // Keeps the current position and sets the size at once, with no animation.
            MoveCamera(mapCamera.transform.position, maximalOverviewSize, 0f);
        }

        public void EnableOverviewMode(int lastViewedTerritory)
        {
            var territory = GetTerritoryPresenter(lastViewedTerritory);
            var target = territory != null ? territory.FocusPoint : mapCamera.transform.position;
            // With no presenter for lastViewedTerritory the camera keeps its position and only the
            // size changes; a negative index, meaning no territory was viewed, also jumps instead
            // of animating over toggleDuration.
            MoveCamera(target, overviewSize, lastViewedTerritory >= 0 ? toggleDuration : 0f);
        }

        public void FocusOnTerritory(int territoryIndex, int lastViewedTerritory)
        {
            var territory = GetTerritoryPresenter(territoryIndex);
            if (territory == null)
            {
                Debug.LogErrorFormat("The map has no territory {0}.", territoryIndex);
                return;
            }

            // A negative lastViewedTerritory means the map comes from overview, so the toggle time
            // is used (0.35 s by default); otherwise it is a move between territories (0.5 s by
            // default).
            float duration = lastViewedTerritory < 0 ? toggleDuration : territoryTransitionDuration;
            MoveCamera(territory.FocusPoint, focusSize, duration);
        }

        /// <summary>
        /// Shows the territory in overview size, shifted by a fraction of the viewport.
        /// </summary>
        public void NavigateToTerritoryInOverviewMode(int territoryIndex, Vector2 viewportSpaceOffset)
        {
            var territory = GetTerritoryPresenter(territoryIndex);
            if (territory == null)
            {
                return;
            }

            // An orthographic size is half the view height, so the offset is scaled to world
            // units: overviewSize 10 and aspect 1.5 give height 20 and width 30, and an offset of
            // (0.1, -0.2) moves the target by (3, -4).
            float height = overviewSize * 2f;
            float width = height * mapCamera.aspect;
            var target = territory.FocusPoint + new Vector3(viewportSpaceOffset.x * width, viewportSpaceOffset.y * height, 0f);
            MoveCamera(target, overviewSize, toggleDuration);
        }

        private void MoveCamera(Vector3 target, float size, float duration)
        {
            // A new move replaces a running one and starts from wherever the stopped one left the
            // camera.
            if (_moveRoutine != null)
            {
                StopCoroutine(_moveRoutine);
                _moveRoutine = null;
            }

            // The camera keeps its own depth.
            target.z = mapCamera.transform.position.z;

            // A disabled or inactive component cannot run coroutines, so the camera jumps to the
            // target.
            if (duration <= 0f || !isActiveAndEnabled)
            {
                SetCamera(target, size);
                return;
            }

            StartCoroutine(_moveRoutine = Move(target, size, duration));
        }

        private IEnumerator Move(Vector3 target, float size, float duration)
        {
            var startPosition = mapCamera.transform.position;
            var startSize = mapCamera.orthographicSize;
            // t/duration stays below 1 inside the loop and the curve turns it into the blend
            // factor; with the linear default, t 0.25 of a 0.5 s move puts the camera halfway in
            // both position and size.
            for (float t = 0f; t < duration; t += Time.deltaTime)
            {
                float k = transitionCurve.Evaluate(t / duration);
                SetCamera(Vector3.Lerp(startPosition, target, k), Mathf.Lerp(startSize, size, k));
                yield return null;
            }

            // The loop stops short of the end, so this lands exactly on the target.
            SetCamera(target, size);
            _moveRoutine = null;
        }

        private void SetCamera(Vector3 position, float size)
        {
            mapCamera.transform.position = position;
            mapCamera.orthographicSize = size;

            // Raised on every frame of a move as well as on a jump.
            OnCameraChangedEvent.Fire();
        }
    }
}
