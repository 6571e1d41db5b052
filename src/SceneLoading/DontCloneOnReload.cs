/*
 * Keeps a single copy of a named object. In Awake, a new instance destroys its own GameObject at
 * once if another DontCloneOnReload sits on a GameObject with the same name.
 */
using UnityEngine;

namespace TCG.SceneLoading
{
    public class DontCloneOnReload : MonoBehaviour
    {
        private void Awake()
        {
            var allInstances = FindObjectsOfType<DontCloneOnReload>();

            foreach (var inst in allInstances)
            {
                if (inst == this)
                {
                    continue;
                }

                if (inst.gameObject.name == name)
                {
                    DestroyImmediate(gameObject);
                    break;
                }
            }
        }
    }
}
