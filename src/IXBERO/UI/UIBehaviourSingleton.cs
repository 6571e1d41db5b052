/*
 * Gives a UI behaviour type T one globally reachable instance, like TCG.MonoBehaviourSingleton:
 * Awake registers the first instance that wakes, Instance searches the scene if none has
 * registered yet, and OnDestroy clears the slot only for the registered object. Subclasses that
 * override Awake or OnDestroy call the base.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace IXBERO.UI
{
    public abstract class UIBehaviourSingleton<T> : UIBehaviour
        where T : UIBehaviourSingleton<T>
    {
        private static T _instance;

        /// <summary>
        /// True while an instance is registered, even one that is being destroyed.
        /// </summary>
        public static bool IsAvailable
        {
            get { return !ReferenceEquals(_instance, null); }
        }

        public static T Instance
        {
            get
            {
                if (ReferenceEquals(_instance, null))
                {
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

        /// <summary>
        /// Runs the action with the instance if one is registered.
        /// </summary>
        public static void DoWith(Action<T> actionWithInstance)
        {
            if (IsAvailable && actionWithInstance != null)
            {
                actionWithInstance(_instance);
            }
        }

        protected override void Awake()
        {
            base.Awake();

            if (ReferenceEquals(_instance, null))
            {
                _instance = (T)this;
            }
            else if (!ReferenceEquals(_instance, this))
            {
                Debug.LogError("Found multiple instances of " + typeof(T).Name + " in the scene.");
            }
        }

        protected override void OnDestroy()
        {
            if (ReferenceEquals(_instance, this))
            {
                _instance = null;
            }

            base.OnDestroy();
        }
    }
}
