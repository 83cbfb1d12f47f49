// Stand-in of the engine's serializer: which fields a scene keeps, the empty values it gives them, and
// Instantiate's copy of a whole hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Serializer
    {
        static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();

        static bool IsEngineType(Type t) => t.Assembly == typeof(Object).Assembly;

        internal static FieldInfo[] Fields(Type type)
        {
            if (!fields.TryGetValue(type, out FieldInfo[] list))
            {
                var all = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    all.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
                }
                fields[type] = list = all.ToArray();
            }
            return list;
        }

        /// <summary>Public or [SerializeField], not static, of a type the serializer keeps; an engine component keeps all its values.</summary>
        internal static bool Serialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsNotSerialized || f.IsInitOnly) return false;
            if (IsEngineType(f.DeclaringType)) return true;
            return (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Kept(f.FieldType);
        }

        static bool Kept(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Jagged arrays and lists of lists count as kept here, because only the outer rank is
            // checked. Unity does not serialize nested arrays or lists.
            if (t.IsArray) return t.GetArrayRank() == 1 && Kept(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Kept(t.GetGenericArguments()[0]);
            if (IsEngineType(t)) return t.IsValueType || t == typeof(AnimationCurve) || typeof(UnityEventBase).IsAssignableFrom(t);
            return t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t);
        }

        /// <summary>An array or List&lt;T&gt; of the field's type holding the items.</summary>
        internal static IList MakeList(Type type, Type element, List<object> items)
        {
            IList list = type.IsArray ? Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(type);
            for (int i = 0; i < items.Count; i++)
            {
                if (type.IsArray) list[i] = items[i];
                else list.Add(items[i]);
            }
            return list;
        }

        static bool IsPlainClass(Type t) =>
            t.IsClass && !typeof(Object).IsAssignableFrom(t) && t != typeof(string) && !t.IsArray && !t.IsGenericType && Kept(t);

        /// <summary>Gives the null arrays, lists, [Serializable] classes, events and curves their empty values.</summary>
        internal static void FillDefaults(object obj, int depth = 0)
        {
            if (obj == null || depth > 7 || (obj is Component && IsEngineType(obj.GetType()))) return;
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                if (!Serialized(f)) continue;
                Type t = f.FieldType;
                object v = f.GetValue(obj);
                if (v == null)
                {
                    if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
                    else if (t == typeof(AnimationCurve)) v = new AnimationCurve();
                    else if (IsPlainClass(t) && !t.IsAbstract) v = Activator.CreateInstance(t, true);
                    if (v != null) f.SetValue(obj, v);
                }
                if (v != null && IsPlainClass(t) && !typeof(UnityEventBase).IsAssignableFrom(t) && t != typeof(AnimationCurve)) FillDefaults(v, depth + 1);
            }
        }

        internal static T Instantiate<T>(T original, Transform parent, Vector3 position, Quaternion rotation, bool worldPose) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = Copy(source, map);
            foreach (var pair in map.ToArray())
            {
                if (pair.Key is Component from && pair.Value is Component to)
                {
                    foreach (FieldInfo f in Fields(from.GetType()))
                    {
                        if (Serialized(f)) f.SetValue(to, Clone(f.GetValue(from), map));
                    }
                    FillDefaults(to);
                }
            }
            copy.name = source.name + "(Clone)";
            copy.transform.parentTransform = parent;
            parent?.children.Add(copy.transform);
            if (worldPose)
            {
                copy.transform.position = position;
                copy.transform.rotation = rotation;
            }
            if (copy.activeInHierarchy) World.Activate(copy);
            return original is GameObject ? copy as T : (T)map[original];
        }

        static GameObject Copy(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name) { layer = source.layer };
            copy.activeSelf = source.activeSelf;
            map[source] = copy;
            foreach (Component c in source.components)
            {
                if (c.destroyed) continue;
                Component to;
                if (c is Transform && !(c is RectTransform)) to = copy.transform;
                else
                {
                    to = (Component)Activator.CreateInstance(c.GetType(), true);
                    to.go = copy;
                    if (to is Transform rect) copy.ReplaceTransform(rect);
                    else copy.components.Add(to);
                }
                if (c is Behaviour b) ((Behaviour)to).isEnabled = b.isEnabled;
                map[c] = to;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = Copy(child.gameObject, map);
                childCopy.transform.parentTransform = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }

        static object Clone(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out object mapped) ? mapped : o;
                case string _:
                    return v;
                case Array a:
                    Array arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Clone(a.GetValue(i), map), i);
                    return arr;
                case IList list when v.GetType().IsGenericType:
                    var l = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object item in list) l.Add(Clone(item, map));
                    return l;
                case AnimationCurve curve:
                    return new AnimationCurve((Keyframe[])curve.keys.Clone());
                case UnityEventBase e:
                    var ev = (UnityEventBase)Activator.CreateInstance(v.GetType());
                    foreach (PersistentCall call in e.calls) ev.calls.Add(new PersistentCall { target = (Object)Clone(call.target, map), method = call.method, argument = call.argument });
                    return ev;
            }
            Type t = v.GetType();
            if (t.IsValueType || !IsPlainClass(t)) return v;
            object copy = Activator.CreateInstance(t, true);
            foreach (FieldInfo f in Fields(t))
            {
                if (Serialized(f)) f.SetValue(copy, Clone(f.GetValue(v), map));
            }
            return copy;
        }
    }
}

namespace UnityEngine.Events
{
    internal class PersistentCall
    {
        internal Object target;
        internal string method;
        internal object argument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal List<PersistentCall> calls = new List<PersistentCall>();

        public Object GetPersistentTarget(int index) => calls[index].target;

        /// <summary>Host: a listener as a scene holds it, a target and the name of one of its methods, with the argument the method takes.</summary>
        public void AddPersistentListener(Object target, string methodName, object argument = null)
        {
            calls.Add(new PersistentCall { target = target, method = methodName, argument = argument });
        }

        protected void InvokeCalls()
        {
            foreach (PersistentCall call in calls.ToArray())
            {
                if (!call.target) continue;
                MethodInfo m = null;
                for (Type t = call.target.GetType(); m == null && t != null; t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == call.method && x.GetParameters().Length == (call.argument == null ? 0 : 1));
                }
                if (m == null) throw new MissingMethodException(call.target.GetType().Name, call.method);
                m.Invoke(call.target, call.argument == null ? null : new[] { call.argument });
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        /// <summary>
        /// Only persistent calls run here. Unity's UnityEvent also runs listeners added at runtime
        /// with AddListener, and this stub has no way to add those.
        /// </summary>
        public void Invoke() => InvokeCalls();
    }
}
