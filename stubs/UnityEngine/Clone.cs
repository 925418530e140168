// Stand-in for Unity's Object.Instantiate copying: a GameObject is copied with its children and
// components; the copy's fields get the values Unity would serialize (public or [SerializeField]
// fields of serializable types, [Serializable] classes and lists/arrays copied deeply), and a
// field that points at an object inside the original points at its copy. The copy then gets
// Awake and OnEnable as a new object would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Clone
    {
        private static readonly Assembly stubs = typeof(Clone).Assembly;
        private static readonly object Skip = new object();

        internal static Object Copy(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return CopyTree(go, parent, worldSpace, position, rotation);
            if (original is Component c)
            {
                if (c.gameObject == null) return CopyPlain(c);
                GameObject copy = CopyTree(c.gameObject, parent, worldSpace, position, rotation, out var map);
                return map.TryGetValue(c, out object cc) ? (Object)cc : copy.GetComponent(c.GetType());
            }
            return CopyPlain(original);
        }

        private static Object CopyPlain(Object original)
        {
            if (original is Material mat) return new Material(mat) { name = mat.name + "(Clone)" };
            var copy = (Object)New(original.GetType());
            copy.RenewInstanceID();
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { [original] = copy };
            CopyFields(original, copy, map, 0);
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject)
            {
                Engine.SendMessageTo(copy, "Awake");
                Engine.SendMessageTo(copy, "OnEnable");
            }
            return copy;
        }

        private static GameObject CopyTree(GameObject original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
            => CopyTree(original, parent, worldSpace, position, rotation, out _);

        private static GameObject CopyTree(GameObject original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation, out Dictionary<object, object> map)
        {
            map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = Build(original, null, map, pairs);

            foreach (var p in pairs) CopyFields(p.Key, p.Value, map, 0);

            Transform ot = original.transform, rt = root.transform;
            root.name = original.name + "(Clone)";
            if (parent != null && !Object.IsAlive(parent)) parent = null;
            if (position.HasValue)
            {
                Link(rt, parent);
                rt.position = position.Value;
                rt.rotation = rotation ?? Quaternion.identity;
            }
            else if (parent != null && !worldSpace)
            {
                Link(rt, parent);
            }
            else
            {
                rt.localPosition = ot.position;
                rt.localRotation = ot.rotation;
                if (parent != null)
                {
                    Vector3 wp = rt.localPosition; Quaternion wr = rt.localRotation;
                    Link(rt, parent);
                    rt.position = wp;
                    rt.rotation = wr;
                }
            }
            Engine.ActivateTree(root);
            return root;
        }

        private static void Link(Transform child, Transform parent)
        {
            if (parent == null) return;
            child.m_Parent = parent;
            parent.children.Add(child);
            child.gameObject.MoveToScene(parent.gameObject.m_SceneHandle);
        }

        // The copy's objects and components, not yet filled, nor awake.
        private static GameObject Build(GameObject o, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var g = new GameObject(o.name, true);
            g.SetActiveNoMessages(o.activeSelf);
            g.layer = o.layer;
            g.tag = o.tag;
            g.hideFlags = o.hideFlags;
            map[o] = g;
            if (o.transform is RectTransform) g.EnsureRectTransform();
            map[o.transform] = g.transform;
            pairs.Add(new KeyValuePair<Component, Component>(o.transform, g.transform));
            foreach (Component c in o.components)
            {
                if (c is Transform || !Object.IsAlive(c)) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                g.AttachNew(nc);
                map[c] = nc;
                pairs.Add(new KeyValuePair<Component, Component>(c, nc));
            }
            if (parent != null)
            {
                g.transform.m_Parent = parent;
                parent.children.Add(g.transform);
            }
            foreach (Transform child in o.transform.children)
                if (Object.IsAlive(child)) Build(child.gameObject, g.transform, map, pairs);
            return g;
        }

        // ---- fields ----

        private static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            for (Type t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == stubs;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsLiteral) continue;
                    if (!engineType)
                    {
                        if (f.IsInitOnly) continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    }
                    if (!Serializable(f.FieldType, engineType)) continue;
                    object v = CopyValue(f.GetValue(src), map, depth);
                    if (v != Skip) f.SetValue(dst, v);
                }
            }
        }

        private static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        private static bool Serializable(Type t, bool engineType)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray)
            {
                Type e = t.GetElementType();
                return t.GetArrayRank() == 1 && !e.IsArray && !IsList(e) && Serializable(e, engineType);
            }
            if (IsList(t))
            {
                Type e = t.GetGenericArguments()[0];
                return !e.IsArray && !IsList(e) && Serializable(e, engineType);
            }
            // Interface and abstract field types are never copied here. Unity copies such fields
            // when they are marked [SerializeReference], an attribute this stub does not check. In
            // the copy, such a field keeps the default value it got from construction.
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            if (t.IsValueType && (engineType || (t.Assembly == stubs && t.Namespace != null && t.Namespace.StartsWith("UnityEngine")))) return true;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        private static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            // A null field value stays null in the copy. Unity's serializer differs for a field
            // whose type is a [Serializable] class: it never leaves such a field null, and the
            // copy gets a new instance built with default values.
            if (v == null) return null;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
            if (v is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
            if (depth > 10) return Skip;
            if (v is Array arr)
            {
                Type e = t.GetElementType();
                var copy = Array.CreateInstance(e, arr.Length);
                for (int i = 0; i < arr.Length; i++)
                {
                    object x = CopyValue(arr.GetValue(i), map, depth + 1);
                    if (x != Skip) copy.SetValue(x, i);
                }
                return copy;
            }
            if (IsList(t))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v)
                {
                    object x = CopyValue(item, map, depth + 1);
                    list.Add(x == Skip ? null : x);
                }
                return list;
            }
            if (t.IsValueType && t.Assembly == stubs && t.Namespace != null && t.Namespace.StartsWith("UnityEngine") && !HasReferences(t)) return v;
            if (!Serializable(t, t.Assembly == stubs)) return Skip;
            // The copy is built from the value's runtime type, so a subclass instance held in a
            // field declared with its base class stays a subclass here. Unity serializes a plain
            // [Serializable] field by its declared type, so there the copy has only the base class
            // and its fields.
            object n = t.IsValueType ? Activator.CreateInstance(t) : New(t);
            CopyFields(v, n, map, depth + 1);
            return n;
        }

        private static bool HasReferences(Type t)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum && !(f.FieldType.IsValueType && !HasReferences(f.FieldType))) return true;
            return false;
        }

        private static object New(Type t)
        {
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }
    }
}
