// Plain stand-in for Unity's UnityEngine.GameObject, written for this port: components, activation with the
// Awake/OnEnable/OnDisable messages, scene membership, Find by name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> ComponentList = new List<Component>();
        private bool _activeSelf = true;
        private Transform _transform;
        internal UnityEngine.SceneManagement.Scene OwnerScene;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false, true)
        {
            ActivateInitial();
        }

        public GameObject(string name, params Type[] components) : this(name, components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0, true)
        {
            if (components != null)
            {
                foreach (Type t in components)
                {
                    if (t != typeof(RectTransform) && t != typeof(Transform))
                    {
                        AddComponentSilently(t);
                    }
                }
            }
            ActivateInitial();
        }

        internal GameObject(string name, bool rect, bool active)
        {
            this.name = name;
            _activeSelf = active;
            _transform = rect ? new RectTransform() : new Transform();
            _transform.AttachTo(this);
            ComponentList.Add(_transform);
            OwnerScene = UnityEngine.SceneManagement.SceneManager.CreationScene;
            EngineLoop.RegisterGameObject(this);
        }

        public Transform transform
        {
            get { return _transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (IsDestroyed || !_activeSelf)
                {
                    return false;
                }
                Transform p = _transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (IsDestroyed || value == _activeSelf)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            bool nowActive = activeInHierarchy;
            if (!wasActive && nowActive)
            {
                Activate();
            }
            else if (wasActive && !nowActive)
            {
                Deactivate();
            }
        }

        /// <summary>Awake and OnEnable for every component of this active hierarchy (also after creation).</summary>
        internal void ActivateInitial()
        {
            if (activeInHierarchy)
            {
                Activate();
            }
        }

        internal void Activate()
        {
            foreach (Component c in ComponentList.ToArray())
            {
                if (IsDestroyed || !activeInHierarchy)
                {
                    return;
                }
                c.OnHierarchyActivated();
            }
            foreach (Transform child in _transform.ChildrenSnapshot())
            {
                if (!IsDestroyed && activeInHierarchy && child.gameObject._activeSelf)
                {
                    child.gameObject.Activate();
                }
            }
        }

        internal void Deactivate()
        {
            foreach (Transform child in _transform.ChildrenSnapshot())
            {
                if (child.gameObject._activeSelf)
                {
                    child.gameObject.Deactivate();
                }
            }
            foreach (Component c in ComponentList.ToArray())
            {
                c.OnHierarchyDeactivated();
            }
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform))
            {
                if (!(_transform is RectTransform))
                {
                    ReplaceTransform(new RectTransform());
                }
                return _transform;
            }
            if (componentType == typeof(Transform))
            {
                return _transform;
            }
            Component c = AddComponentSilently(componentType);
            if (activeInHierarchy)
            {
                c.OnHierarchyActivated();
            }
            return c;
        }

        /// <summary>
        /// No DisallowMultipleComponent check is made here, so a second such component is added.
        /// Unity refuses to add it.
        /// </summary>
        internal Component AddComponentSilently(Type componentType)
        {
            foreach (object a in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                RequireComponent rc = (RequireComponent)a;
                foreach (Type required in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                {
                    if (required != null && GetComponent(required) == null)
                    {
                        AddComponent(required);
                    }
                }
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            ObjectCloner.InitializeSerializedDefaults(c, 0);
            c.AttachTo(this);
            ComponentList.Add(c);
            return c;
        }

        private void ReplaceTransform(Transform replacement)
        {
            Transform old = _transform;
            old.CopyLocalTo(replacement);
            replacement.AttachTo(this);
            Transform parent = old.parent;
            int index = parent != null ? old.GetSiblingIndex() : 0;
            foreach (Transform child in old.ChildrenSnapshot())
            {
                child.SetParentLocal(replacement);
            }
            if (parent != null)
            {
                old.SetParentLocal(null);
                replacement.SetParentLocal(parent);
                replacement.SetSiblingIndex(index);
            }
            ComponentList[ComponentList.IndexOf(old)] = replacement;
            _transform = replacement;
            old.IsDestroyed = true;
        }

        internal void RemoveComponent(Component c)
        {
            ComponentList.Remove(c);
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in ComponentList)
            {
                if (!c.IsDestroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return null;
            }
            Component own = GetComponent(type);
            if (own != null)
            {
                return own;
            }
            for (int i = 0; i < _transform.childCount; i++)
            {
                Component found = _transform.GetChild(i).gameObject.GetComponentInChildren(type, includeInactive);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            CollectInChildren(result, includeInactive);
            return result.ToArray();
        }

        private void CollectInChildren<T>(List<T> result, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (Component c in ComponentList)
            {
                if (!c.IsDestroyed && c is T)
                {
                    result.Add((T)(object)c);
                }
            }
            for (int i = 0; i < _transform.childCount; i++)
            {
                _transform.GetChild(i).gameObject.CollectInChildren(result, includeInactive);
            }
        }

        public T GetComponentInParent<T>()
        {
            return (T)(object)GetComponentInParent(typeof(T));
        }

        public Component GetComponentInParent(Type type)
        {
            for (Transform t = _transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                Component c = t.gameObject.GetComponent(type);
                if (c != null)
                {
                    return c;
                }
            }
            return null;
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in EngineLoop.AllGameObjects())
            {
                // The whole name must match, so a path such as Parent/Child finds nothing here.
                // Unity's Find also resolves hierarchy paths.
                if (go.activeInHierarchy && go.name == name)
                {
                    return go;
                }
            }
            return null;
        }

        internal void MoveToScene(UnityEngine.SceneManagement.Scene target)
        {
            OwnerScene = target;
            for (int i = 0; i < _transform.childCount; i++)
            {
                _transform.GetChild(i).gameObject.MoveToScene(target);
            }
        }

        internal override void OnDestroyNow()
        {
            if (IsDestroyed)
            {
                return;
            }
            if (activeInHierarchy)
            {
                Deactivate();
            }
            DestroyHierarchy();
            if (_transform.parent != null)
            {
                _transform.SetParentLocal(null);
            }
        }

        private void DestroyHierarchy()
        {
            foreach (Transform child in _transform.ChildrenSnapshot())
            {
                child.gameObject.DestroyHierarchy();
            }
            foreach (Component c in ComponentList.ToArray())
            {
                c.DestroyQuietly();
            }
            IsDestroyed = true;
            EngineLoop.UnregisterGameObject(this);
        }
    }
}
