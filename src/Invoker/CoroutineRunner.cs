/*
 * Runs a coroutine on its own new GameObject that survives scene loads, and tears that object down
 * once the routine ends. If the runner goes away before then, the optional interrupted action is
 * fired.
 */
namespace Invoker {
    using System;
    using System.Collections;

    using UnityEngine;

    using TCG.SceneLoading;
    using TCG.Utilities;

    public class CoroutineRunner : MonoBehaviour {
        #region Public methods

        public static void Run(IEnumerator enumerator, Action interruptedAction = null)
        {
            GameObject gameObject = new GameObject();
            CoroutineRunner runner = gameObject.AddComponent<CoroutineRunner>();
            gameObject.AddComponent<DontDestroyOnLoad>();
            runner._onInterruptedAction = interruptedAction;
            runner.Execute(enumerator);
        }

        #endregion Public methods

        #region Process life cycle

        private void Awake()
        {
            this.name = typeof(CoroutineRunner).Name + "-" + Guid.NewGuid().ToString();
        }

        private void OnDisable()
        {
            Destroy(this.gameObject);
        }

        private void OnDestroy()
        {
            CheckForPrematureDestroy();
        }

        #endregion Process life cycle

        #region Private fields

        private bool _isFinished;

        private Action _onInterruptedAction;

        #endregion Private fields

        #region Private methods

        private void Execute(IEnumerator enumerator)
        {
            StartCoroutine(ExecuteRoutine(enumerator));
        }

        private IEnumerator ExecuteRoutine(IEnumerator enumerator)
        {
            // Yielding the enumerator runs it as a nested coroutine and resumes here only after it
            // completes.
            yield return enumerator;

            // The flag is set before Destroy so OnDestroy sees a normal finish; destroying the
            // component also runs OnDisable, which destroys the whole GameObject.
            _isFinished = true;
            Destroy(this);
        }

        private void CheckForPrematureDestroy()
        {
            // An endless routine can only end through this path, so its interrupted action fires
            // when the runner is destroyed.
            if (!_isFinished)
            {
                _onInterruptedAction.Fire();
            }
        }

        #endregion Private methods
    }
}
