// Plain stand-in for Unity's Component, Behaviour and MonoBehaviour, written for this port: the per-component
// Awake/OnEnable/Start/OnDisable/OnDestroy life cycle, messages found by reflection, and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        private GameObject _gameObject;
        internal bool Awoken;

        internal virtual void AttachTo(GameObject go)
        {
            _gameObject = go;
        }

        public GameObject gameObject
        {
            get { return _gameObject; }
        }

        public Transform transform
        {
            get { return _gameObject != null ? _gameObject.transform : null; }
        }

        public new string name
        {
            get { return _gameObject != null ? _gameObject.name : base.name; }
            set
            {
                if (_gameObject != null)
                {
                    _gameObject.name = value;
                }
                else
                {
                    base.name = value;
                }
            }
        }

        public T GetComponent<T>()
        {
            return _gameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return _gameObject.GetComponent(type);
        }

        public T GetComponentInChildren<T>()
        {
            return _gameObject.GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return _gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            return _gameObject.GetComponentInChildren(type, includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return _gameObject.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return _gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return _gameObject.GetComponentInParent<T>();
        }

        public Component GetComponentInParent(Type type)
        {
            return _gameObject.GetComponentInParent(type);
        }

        internal virtual void OnHierarchyActivated()
        {
            if (!Awoken)
            {
                Awoken = true;
                Messages.Send(this, "Awake");
            }
        }

        internal virtual void OnHierarchyDeactivated()
        {
        }

        internal override void OnDestroyNow()
        {
            // A Transform is skipped here without a word; Unity logs an error instead of removing
            // it.
            if (IsDestroyed || this is Transform)
            {
                return;
            }
            if (_gameObject != null && _gameObject.activeInHierarchy)
            {
                OnHierarchyDeactivated();
            }
            DestroyQuietly();
            if (_gameObject != null)
            {
                _gameObject.RemoveComponent(this);
            }
        }

        /// <summary>Sends OnDestroy (if it woke) and marks the component destroyed.</summary>
        internal virtual void DestroyQuietly()
        {
            if (IsDestroyed)
            {
                return;
            }
            if (Awoken)
            {
                Messages.Send(this, "OnDestroy");
            }
            IsDestroyed = true;
        }
    }

    public class Behaviour : Component
    {
        [SerializeField]
        private bool m_Enabled = true;
        internal bool Enabled;
        internal bool Started;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                if (gameObject != null && Awoken && gameObject.activeInHierarchy)
                {
                    SetEnabledState(value);
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return !IsDestroyed && m_Enabled && Enabled && gameObject != null && gameObject.activeInHierarchy; }
        }

        internal override void OnHierarchyActivated()
        {
            base.OnHierarchyActivated();
            if (!IsDestroyed && m_Enabled && gameObject.activeInHierarchy)
            {
                SetEnabledState(true);
            }
        }

        internal override void OnHierarchyDeactivated()
        {
            OnStoppedRunning();
            if (Enabled)
            {
                SetEnabledState(false);
            }
        }

        internal virtual void OnStoppedRunning()
        {
        }

        private void SetEnabledState(bool value)
        {
            if (Enabled == value)
            {
                return;
            }
            Enabled = value;
            if (value)
            {
                EngineLoop.RegisterBehaviour(this);
                Messages.Send(this, "OnEnable");
            }
            else
            {
                Messages.Send(this, "OnDisable");
            }
        }

        internal override void DestroyQuietly()
        {
            OnStoppedRunning();
            base.DestroyQuietly();
            EngineLoop.UnregisterBehaviour(this);
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (IsDestroyed || gameObject == null || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Coroutines.Stop(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                Coroutines.Stop(routine);
            }
        }

        public void StopAllCoroutines()
        {
            Coroutines.StopAll(this);
        }

        internal override void OnStoppedRunning()
        {
            Coroutines.StopAll(this);
        }
    }

    /// <summary>Finds and calls Unity messages by name, whatever their access, as Unity does.</summary>
    internal static class Messages
    {
        private static readonly Dictionary<string, MethodInfo> Cache = new Dictionary<string, MethodInfo>();

        public static MethodInfo Find(Type type, string name, int argCount)
        {
            string key = type.AssemblyQualifiedName + ":" + name + ":" + argCount;
            MethodInfo found;
            lock (Cache)
            {
                if (Cache.TryGetValue(key, out found))
                {
                    return found;
                }
            }
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == argCount && !m.IsAbstract && !m.ContainsGenericParameters)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            lock (Cache)
            {
                Cache[key] = found;
            }
            return found;
        }

        public static void Send(object target, string name, params object[] args)
        {
            MethodInfo m = Find(target.GetType(), name, args.Length);
            if (m == null)
            {
                return;
            }
            try
            {
                object result = m.Invoke(target, args.Length == 0 ? null : args);
                IEnumerator routine = result as IEnumerator;
                MonoBehaviour mb = target as MonoBehaviour;
                if (routine != null && mb != null && (name == "Start" || name == "OnApplicationPause" || name == "OnApplicationQuit"))
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target as Object);
            }
        }
    }
}
