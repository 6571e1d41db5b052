// Plain stand-in for Unity's UnityEngine.Object and ScriptableObject, written for this port: names, identity,
// Unity-style null for destroyed objects, Instantiate (copies serialized fields, re-pointing references inside
// the copied hierarchy), Destroy at the end of the frame, Find functions and DontDestroyOnLoad.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId = 1;
        private readonly int _instanceId;
        private string _name;

        internal bool IsDestroyed;

        public Object()
        {
            _instanceId = _nextId++;
        }

        public string name
        {
            get { return _name ?? string.Empty; }
            set { _name = value; }
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null && !(other is Object))
            {
                return false;
            }
            return this == o;
        }

        public override int GetHashCode()
        {
            return _instanceId;
        }

        internal static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.IsDestroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        // ---- Instantiate ----

        public static Object Instantiate(Object original)
        {
            return ObjectCloner.Clone(original);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        // ---- Destroy ----

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj))
            {
                return;
            }
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            DestroyImmediate(obj, false);
        }

        /// <summary>
        /// The allowDestroyingAssets flag is ignored in this stub, so any object is destroyed at
        /// once. Unity refuses to destroy an asset unless the flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj))
            {
                return;
            }
            EngineLoop.DestroyNow(obj);
        }

        internal virtual void OnDestroyNow()
        {
            IsDestroyed = true;
            EngineLoop.UnregisterLoose(this);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNull(target))
            {
                return;
            }
            GameObject go = target as GameObject;
            if (go == null && target is Component)
            {
                go = ((Component)target).gameObject;
            }
            if (go == null)
            {
                return;
            }
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.MoveToScene(UnityEngine.SceneManagement.SceneManager.DontDestroyScene);
        }

        // ---- Find ----

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            Object[] all = FindObjectsOfType(typeof(T));
            T[] result = new T[all.Length];
            for (int i = 0; i < all.Length; i++)
            {
                result[i] = (T)all[i];
            }
            return result;
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> result = new List<Object>();
            foreach (GameObject go in EngineLoop.AllGameObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    result.Add(go);
                }
                foreach (Component c in go.ComponentList)
                {
                    if (type.IsInstanceOfType(c))
                    {
                        result.Add(c);
                    }
                }
            }
            foreach (Object o in EngineLoop.AllLooseObjects())
            {
                if (type.IsInstanceOfType(o))
                {
                    result.Add(o);
                }
            }
            return result.ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        internal bool Awoken;

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            ObjectCloner.InitializeSerializedDefaults(so, 0);
            so.name = string.Empty;
            so.Register();
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        internal void Register()
        {
            EngineLoop.RegisterLoose(this);
            Awoken = true;
            Messages.Send(this, "Awake");
            Messages.Send(this, "OnEnable");
        }

        internal override void OnDestroyNow()
        {
            if (IsDestroyed)
            {
                return;
            }
            Messages.Send(this, "OnDisable");
            Messages.Send(this, "OnDestroy");
            EngineLoop.UnregisterLoose(this);
            base.OnDestroyNow();
        }
    }

    /// <summary>Copies objects the way Instantiate does: serialized fields only, references inside the copy re-pointed.</summary>
    internal static class ObjectCloner
    {
        public static Object Clone(Object original)
        {
            if (Object.IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceGo = original as GameObject;
            Component sourceComponent = original as Component;
            if (sourceComponent != null)
            {
                sourceGo = sourceComponent.gameObject;
            }
            if (sourceGo == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                Dictionary<Object, Object> none = new Dictionary<Object, Object>();
                CopyFields(original, copy, none);
                copy.name = original.name + "(Clone)";
                ScriptableObject so = copy as ScriptableObject;
                if (so != null)
                {
                    so.Register();
                }
                else
                {
                    EngineLoop.RegisterLoose(copy);
                }
                return copy;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceComparer.Instance);
            GameObject rootCopy = CopyHierarchy(sourceGo, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            rootCopy.name = sourceGo.name + "(Clone)";
            rootCopy.ActivateInitial();
            if (sourceComponent != null)
            {
                return map[sourceComponent];
            }
            return rootCopy;
        }

        private static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, source.transform is RectTransform, source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            source.transform.CopyLocalTo(copy.transform);
            foreach (Component c in source.ComponentList)
            {
                if (c is Transform)
                {
                    continue;
                }
                Component cc = copy.AddComponentSilently(c.GetType());
                map[c] = cc;
            }
            for (int i = 0; i < source.transform.childCount; i++)
            {
                GameObject child = CopyHierarchy(source.transform.GetChild(i).gameObject, map);
                child.transform.SetParentLocal(copy.transform);
            }
            return copy;
        }

        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            for (Type t = source.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f))
                    {
                        continue;
                    }
                    object value;
                    if (TryCloneValue(f.GetValue(source), map, 0, out value))
                    {
                        f.SetValue(target, value);
                    }
                }
            }
        }

        /// <summary>As Unity's serializer leaves a new component or asset: serialized strings are empty, and serialized
        /// lists, arrays and [Serializable] class fields hold empty instances rather than null.</summary>
        internal static void InitializeSerializedDefaults(object target, int depth)
        {
            for (Type t = target.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f) || f.GetValue(target) != null)
                    {
                        continue;
                    }
                    object value = DefaultFor(f.FieldType, depth);
                    if (value != null)
                    {
                        f.SetValue(target, value);
                    }
                }
            }
        }

        private static object DefaultFor(Type type, int depth)
        {
            if (type == typeof(string))
            {
                return string.Empty;
            }
            if (type.IsArray && type.GetArrayRank() == 1 && IsSerializableElement(type.GetElementType()))
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && IsSerializableElement(type.GetGenericArguments()[0]))
            {
                return Activator.CreateInstance(type);
            }
            // In this stub, defaults for nested [Serializable] classes stop after depth 7. Unity's
            // serializer goes down to a depth of 10.
            if (depth < 7 && IsSerializableClass(type) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                object instance = Activator.CreateInstance(type, true);
                InitializeSerializedDefaults(instance, depth + 1);
                return instance;
            }
            return null;
        }

        private static bool IsMarkedSerializable(Type type)
        {
            return type.IsDefined(typeof(SerializableAttribute), false);
        }

        private static bool IsSerializableClass(Type type)
        {
            return type.IsClass && !type.IsAbstract && !type.IsGenericTypeDefinition && IsMarkedSerializable(type)
                && !typeof(Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type)
                && type.Assembly != typeof(object).Assembly;
        }

        private static bool IsSerializableElement(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
                || (type.IsValueType && IsMarkedSerializable(type) && type.Assembly != typeof(object).Assembly)
                || IsSerializableClass(type);
        }

        private static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
            {
                return false;
            }
            if (typeof(Delegate).IsAssignableFrom(f.FieldType))
            {
                return false;
            }
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        private static bool TryCloneValue(object value, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = value;
            if (value == null || value is string)
            {
                return true;
            }
            Object uo = value as Object;
            if (!ReferenceEquals(uo, null))
            {
                Object mapped;
                if (map.TryGetValue(uo, out mapped))
                {
                    result = mapped;
                }
                return true;
            }
            Type type = value.GetType();
            // In this stub, any struct is kept as the same boxed value, whether or not it is
            // marked [Serializable]. Object references inside a struct are not re-pointed into the
            // copy. Unity copies only serializable structs and remaps the references inside them.
            if (type.IsPrimitive || type.IsEnum || type.IsValueType)
            {
                return true;
            }
            // In this stub, UnityEvent fields are not copied, so a cloned component keeps whatever
            // value its own initializer gave. Unity copies their persistent listeners on
            // Instantiate.
            if (depth > 8 || value is UnityEngine.Events.UnityEventBase || value is Delegate)
            {
                return false;
            }
            Array array = value as Array;
            if (array != null)
            {
                // This stub also clones multidimensional arrays. Unity's serializer does not
                // serialize them, so Unity leaves such fields at their default.
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object element;
                    if (TryCloneValue(array.GetValue(i), map, depth + 1, out element))
                    {
                        copy.SetValue(element, i);
                    }
                }
                result = copy;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    object element;
                    TryCloneValue(item, map, depth + 1, out element);
                    list.Add(element);
                }
                result = list;
                return true;
            }
            // In this stub, a nested [Serializable] class instance is built without running its
            // constructor. Every field is then copied, including private ones without
            // SerializeField and ones marked NonSerialized. Unity copies only the serialized
            // fields of such instances.
            if (IsMarkedSerializable(type) && type.IsClass && type.Assembly != typeof(object).Assembly)
            {
                object copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsLiteral)
                        {
                            continue;
                        }
                        object fieldValue;
                        if (TryCloneValue(f.GetValue(value), map, depth + 1, out fieldValue))
                        {
                            f.SetValue(copy, fieldValue);
                        }
                        else
                        {
                            f.SetValue(copy, f.GetValue(value));
                        }
                    }
                }
                result = copy;
                return true;
            }
            return false;
        }

        private sealed class ReferenceComparer : IEqualityComparer<Object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            public bool Equals(Object x, Object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(Object obj)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
