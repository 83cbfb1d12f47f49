// Stand-in of the engine's Resources: each asset the scripts load by name is a plain text file in
// Resources/ beside the scripts' assembly (src/Resources), read once and cached. The text holds either
// one asset or one prefab:
//   asset <Type>                  an asset (GameInfo_SO, a Material, an AudioMixer) and its fields
//   object <name>                 a GameObject; indented two spaces more, its children
//   + <Type>                      a component on the object above
//   <field>: <value>              a field of the asset, object (layer, active) or component above
// Values: numbers, true/false, enum names, text; (x, y, z) vectors and colours; [a, b] lists;
// "layers 0 19" a layer mask; "res <name>" another resource; "ref <path>" an object of this prefab
// by path from its root (a component when the field wants one); "blank" a placeholder of the
// field's type (missing art: sprites, clips, materials).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object => Load(path) as T;

        public static Object Load(string path)
        {
            if (cache.TryGetValue(path, out Object cached) && cached) return cached;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            Object loaded = File.Exists(file) ? Parse(File.ReadAllLines(file)) : null;
            if (loaded != null) loaded.name = path;
            return cache[path] = loaded;
        }

        static Object Parse(string[] lines)
        {
            Object asset = null;
            GameObject root = null;
            var depth = new List<GameObject>();
            object current = null;
            var fields = new List<(object target, string name, string value)>();
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                int indent = (raw.Length - raw.TrimStart().Length) / 2;
                if (line.StartsWith("asset "))
                {
                    current = asset = (Object)Activator.CreateInstance(FindType(line.Substring(6)), true);
                }
                else if (line.StartsWith("object "))
                {
                    var go = new GameObject(line.Substring(7));
                    if (root == null)
                    {
                        root = go;
                        go.isAsset = go.persistent = true;
                    }
                    else
                    {
                        go.transform.parentTransform = depth[indent - 1].transform;
                        depth[indent - 1].transform.children.Add(go.transform);
                    }
                    if (depth.Count <= indent) depth.Add(go);
                    depth[indent] = go;
                    current = go;
                }
                else if (line.StartsWith("+ "))
                {
                    current = depth[indent - 1].AddComponent(FindType(line.Substring(2)));
                }
                else
                {
                    int colon = line.IndexOf(':');
                    fields.Add((current, line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim()));
                }
            }
            foreach (var (target, name, value) in fields)
            {
                if (target is GameObject go && name == "active") go.activeSelf = value == "true";
                else if (target is GameObject g && name == "layer") g.layer = int.Parse(value);
                else
                {
                    FieldInfo f = Serializer.Fields(target.GetType()).First(x => x.Name == name);
                    f.SetValue(target, Value(value, f.FieldType, root));
                }
            }
            return (Object)asset ?? root;
        }

        static Type FindType(string name) =>
            AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).First(t => typeof(Object).IsAssignableFrom(t) && (t.Name == name || t.FullName == name));

        static object Value(string text, Type type, GameObject root)
        {
            if (text.StartsWith("[") && (type.IsArray || type.IsGenericType))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = text.Trim('[', ']').Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => Value(x.Trim(), element, root)).ToList();
                return Serializer.MakeList(type, element, items);
            }
            if (text.StartsWith("("))
            {
                float[] v = text.Trim('(', ')').Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                if (type == typeof(Vector2)) return new Vector2(v[0], v[1]);
                if (type == typeof(Color)) return new Color(v[0], v[1], v[2], v.Length > 3 ? v[3] : 1f);
                if (type == typeof(Quaternion)) return Quaternion.Euler(v[0], v[1], v[2]);
                return new Vector3(v[0], v[1], v[2]);
            }
            if (text.StartsWith("layers ")) return (LayerMask)text.Substring(7).Split(' ', StringSplitOptions.RemoveEmptyEntries).Aggregate(0, (m, l) => m | 1 << int.Parse(l));
            if (text == "blank")
            {
                var o = (Object)Activator.CreateInstance(type, true);
                o.name = "blank " + type.Name;
                return o;
            }
            if (text.StartsWith("res ")) return Convert(Load(text.Substring(4)), type);
            if (text.StartsWith("ref ")) return Convert(text == "ref ." ? root : root.transform.Find(text.Substring(4)).gameObject, type);
            if (type == typeof(string)) return text.Trim('"');
            if (type == typeof(bool)) return text == "true";
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(LayerMask)) return (LayerMask)int.Parse(text);
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        static object Convert(Object o, Type type) =>
            o is GameObject go && typeof(Component).IsAssignableFrom(type) ? go.components.FirstOrDefault(type.IsInstanceOfType) : o;
    }
}
