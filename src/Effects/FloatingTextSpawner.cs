/*
 * Spawns floating-text prefabs by name from a table configured in the inspector. SpawnText looks
 * up the entry and starts a coroutine. The coroutine waits out the optional delay, instantiates
 * the entry's prefab, sets its text and places it at the entry's offset relative to this spawner's
 * transform. An unknown name only logs a warning. In the editor, the gizmo draws each configured
 * offset so the positions can be checked.
 */
using System.Collections;
using TCG.ExtensionMethods;
using IXBERO.Localization;
using UnityEngine;

namespace TCG.Effects
{
    public class FloatingTextSpawner : MonoBehaviour
    {
        [SerializeField] private FloatingTextItem[] floatingTextItems;

        /// <summary>
        /// Creates the specified text in the specified location by the given delay.
        /// </summary>
        public void SpawnText(string name, Localization.RawString text, float delay = 0f)
        {
            // The lambda compares names with string ==, so the match is exact and case-sensitive.
            var item = floatingTextItems.Find(x => x.Name == name);
            if (item != null)
            {
                StartCoroutine(spawnText(text, item.TextPosition, item.Prefab, delay));
            }
            else
            {
                Debug.LogWarningFormat("Can't find a floating text by the name of '{0}'.", name);
            }
        }

        /// <summary>
        /// A delay of zero or less skips the wait. StartCoroutine then runs this body at once, so
        /// the text appears in the same frame. A null prefab ends the coroutine silently after the
        /// delay.
        /// </summary>
        protected IEnumerator spawnText(Localization.RawString text, Vector2 position, GameObject prefab, float delay = 0f)
        {
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }
            if (prefab != null)
            {
                GameObject floatingTextObj = Instantiate(prefab);
                // The prefab must carry a FloatingText component, because the result is used
                // without a null check.
                FloatingText floatingText = floatingTextObj.GetComponent<FloatingText>();

                floatingText.SetText(text);
                // The offset is flattened to z = 0. Place gets this transform, so the offset is
                // read relative to the spawner, the same way the gizmo uses TransformPoint.
                var newPos = new Vector3(position.x, position.y, 0);
                floatingText.Place(newPos, transform);
            }
        }

        [System.Serializable]
        private class FloatingTextItem
        {
            [SerializeField] private GameObject prefab;
            [SerializeField] private string name = string.Empty;
            [SerializeField] private Vector2 textPosition = Vector2.zero;

            public string Name
            {
                get { return name; }
            }

            public Vector2 TextPosition
            {
                get { return textPosition; }
            }

            public GameObject Prefab
            {
                get { return prefab; }
            }
        }

        protected void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.white;
            foreach (FloatingTextItem fti in floatingTextItems)
            {
                Gizmos.DrawSphere(transform.TransformPoint((Vector3)fti.TextPosition),4f);
            }
        }
    }
}
