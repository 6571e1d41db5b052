/*
 * Gives a MonoBehaviour type T one globally reachable instance. Awake registers the first instance
 * that wakes, Instance searches the scene if nothing has registered yet, and OnDestroy clears the
 * slot only when the registered object is the one destroyed. Subclasses that override Awake or
 * OnDestroy must call the base so registration stays paired. DoWith runs its callback only when an
 * instance is already held, without starting a scene search.
 */
using System;
using TCG.Utilities;
using UnityEngine;

namespace TCG
{
    public abstract class MonoBehaviourSingleton<T> : MonoBehaviour
        where T : MonoBehaviourSingleton<T>
    {
        /// <summary>
        /// Static fields are per closed generic type, so each T keeps its own slot.
        /// </summary>
        private static T _instance;

        public static bool IsAvailable
        {
            // ReferenceEquals bypasses Unity's overloaded null check, so a destroyed object counts
            // as available until OnDestroy clears it.
            get { return !ReferenceEquals(_instance, null); }
        }

        /// <summary>
        /// Executes an action with an instance of T if there is one.
        /// Executes an optional action if not.
        /// </summary>
        public static void DoWith(Action<T> actionWithInstance, Action actionIfNotAvailable = null)
        {
            if (IsAvailable)
            {
                actionWithInstance.Fire(_instance);
            }
            else
            {
                actionIfNotAvailable.Fire();
            }
        }

        public static T Instance
        {
            get
            {
                if (ReferenceEquals(_instance, null))
                {
                    // If several are found, the first is kept after logging. If none is found,
                    // null is returned and the search runs again on the next access.
                    T[] results = FindObjectsOfType<T>();
                    if (results == null || results.Length == 0)
                    {
                        Debug.LogError("Could not find an instance of " + typeof(T).Name + " in the scene.");
                    }
                    else
                    {
                        if (results.Length > 1)
                        {
                            Debug.LogError("Found multiple instances of " + typeof(T).Name + " in the scene.");
                        }

                        _instance = results[0];
                    }
                }

                return _instance;
            }
        }

        protected virtual void Awake()
        {
            if (ReferenceEquals(_instance, null))
            {
                _instance = (T)this;
            }
            else if (!ReferenceEquals(_instance, this))
            {
                Debug.LogError("Found multiple instances of " + typeof(T).Name + " in the scene.");
            }
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDestroy()
        {
            if (ReferenceEquals(_instance, this))
            {
                _instance = null;
            }
        }
    }
}
