/*
 * Saves game state every saveInterval seconds while this singleton is alive, and also when the app
 * is paused and when the component is destroyed. All three paths go through SaveGame, which hands
 * the work to RootController.SaveAll.
 */
using UnityEngine;
using System.Collections;
using TCG.Controller;

namespace TCG
{

    public sealed class StorageController : MonoBehaviourSingleton<StorageController> {
        [SerializeField]
        float saveInterval = 10.0f;

        protected override void Awake() {
            base.Awake();
        }

        protected override void Start() {
            base.Start();
            // A zero or negative interval turns off timed saving only; pause and destroy saves
            // still run.
            if (this.saveInterval > 0.0f) {
                this.StartCoroutine(this.SaveAllPeriodically());
            }
        }

        void OnApplicationPause(bool pauseStatus) {
            // Only entering pause saves; resuming (false) does nothing.
            if (pauseStatus) {
                this.SaveGame();
            }
        }

        /// <inheritdoc/>
        protected override void OnDestroy() {
            base.OnDestroy();
            this.SaveGame();
        }

        IEnumerator SaveAllPeriodically() {
            for (;;) {
                // With the default 10 s, saves happen about 10, 20, 30 s after Start, until the
                // coroutine stops with this component.
                yield return new WaitForSeconds(this.saveInterval);
                this.SaveGame();
            }
        }

        void SaveGame() {
            var rootController = RootController.Instance;
            // A missing root controller skips the save instead of throwing.
            if (rootController != null) {
                rootController.SaveAll();
            }
        }
    }

}
