// Stand-in for the Unity engine's JsonUtility: JSON of the fields the engine serializes (public or [SerializeField]).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return string.Empty;
            var sb = new StringBuilder();
            WriteObject(sb, obj, prettyPrint, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            object target = typeof(Object).IsAssignableFrom(type) ? null : Activator.CreateInstance(type, true);
            if (target == null) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            FromJsonOverwrite(json, target);
            return target;
        }

        /// <summary>Sets the fields named in the JSON; fields it does not name keep their values.</summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            int pos = 0;
            var parsed = new Parser(json).ParseValue(ref pos) as Dictionary<string, object>;
            if (parsed == null) throw new ArgumentException("JSON parse error: the text is not an object.");
            Fill(objectToOverwrite, parsed);
        }

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            var list = new List<FieldInfo>();
            var chain = new List<Type>();
            for (Type c = t; c != null && c != typeof(object) && c != typeof(Object) && c != typeof(Component) && c != typeof(Behaviour) && c != typeof(MonoBehaviour) && c != typeof(ScriptableObject); c = c.BaseType)
                chain.Insert(0, c);
            foreach (var c in chain)
            {
                foreach (var f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    if (!Cloner.IsSerializableType(f.FieldType, 0)) continue;
                    list.Add(f);
                }
            }
            return list;
        }

        // ---- writing ----

        static void Indent(StringBuilder sb, bool pretty, int depth)
        {
            if (!pretty) return;
            sb.Append('\n');
            sb.Append(' ', depth * 4);
        }

        static void WriteObject(StringBuilder sb, object obj, bool pretty, int depth)
        {
            sb.Append('{');
            bool first = true;
            foreach (var f in Fields(obj.GetType()))
            {
                if (!first) sb.Append(',');
                first = false;
                Indent(sb, pretty, depth + 1);
                WriteString(sb, f.Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, f.GetValue(obj), f.FieldType, pretty, depth + 1);
            }
            if (!first) Indent(sb, pretty, depth);
            sb.Append('}');
        }

        static void WriteValue(StringBuilder sb, object v, Type type, bool pretty, int depth)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                var o = v as Object;
                sb.Append("{\"instanceID\":").Append(o ? o.GetInstanceID() : 0).Append('}');
                return;
            }
            if (type == typeof(string)) { if (v == null) sb.Append("\"\""); else WriteString(sb, (string)v); return; }
            if (type == typeof(bool)) { sb.Append((bool)v ? "true" : "false"); return; }
            if (type.IsEnum) { sb.Append(System.Convert.ToInt64(v, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)); return; }
            if (type == typeof(char)) { sb.Append((int)(char)v); return; }
            if (type == typeof(float)) { sb.Append(((float)v).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (type == typeof(double)) { sb.Append(((double)v).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (type.IsPrimitive || type == typeof(decimal)) { sb.Append(System.Convert.ToString(v, CultureInfo.InvariantCulture)); return; }
            Type elem = ElementType(type);
            if (elem != null)
            {
                sb.Append('[');
                bool first = true;
                if (v != null)
                {
                    foreach (var item in (IEnumerable)v)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        Indent(sb, pretty, depth + 1);
                        WriteValue(sb, item, elem, pretty, depth + 1);
                    }
                }
                if (!first) Indent(sb, pretty, depth);
                sb.Append(']');
                return;
            }
            WriteObject(sb, v ?? Activator.CreateInstance(type, true), pretty, depth);
        }

        static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetElementType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        // ---- reading ----

        static void Fill(object target, Dictionary<string, object> values)
        {
            foreach (var f in Fields(target.GetType()))
            {
                object raw;
                if (!values.TryGetValue(f.Name, out raw)) continue;
                if (typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                f.SetValue(target, Convert(raw, f.FieldType, f.GetValue(target)));
            }
        }

        static object Convert(object raw, Type type, object existing)
        {
            if (type == typeof(string)) return raw as string ?? (raw == null ? null : System.Convert.ToString(raw, CultureInfo.InvariantCulture));
            if (type == typeof(bool)) return raw is bool ? raw : (object)false;
            if (type.IsEnum) return Enum.ToObject(type, raw is double ? (long)(double)raw : 0L);
            if (type.IsPrimitive || type == typeof(decimal))
            {
                double d = raw is double ? (double)raw : 0.0;
                if (type == typeof(char)) return (char)d;
                return System.Convert.ChangeType(d, type, CultureInfo.InvariantCulture);
            }
            Type elem = ElementType(type);
            if (elem != null)
            {
                var items = raw as List<object> ?? new List<object>();
                var list = new List<object>();
                foreach (var item in items) list.Add(Convert(item, elem, null));
                if (type.IsArray)
                {
                    var arr = Array.CreateInstance(elem, list.Count);
                    for (int i = 0; i < list.Count; i++) arr.SetValue(list[i], i);
                    return arr;
                }
                var l = (IList)Activator.CreateInstance(type);
                foreach (var item in list) l.Add(item);
                return l;
            }
            var obj = existing ?? Activator.CreateInstance(type, true);
            var dict = raw as Dictionary<string, object>;
            if (dict != null)
            {
                if (type.IsValueType)
                {
                    object boxed = obj;
                    Fill(boxed, dict);
                    return boxed;
                }
                Fill(obj, dict);
            }
            return obj;
        }

        sealed class Parser
        {
            readonly string m_Text;

            public Parser(string text) { m_Text = text; }

            void SkipWs(ref int p) { while (p < m_Text.Length && char.IsWhiteSpace(m_Text[p])) p++; }

            Exception Error(int p) { return new ArgumentException("JSON parse error at position " + p + "."); }

            public object ParseValue(ref int p)
            {
                SkipWs(ref p);
                if (p >= m_Text.Length) throw Error(p);
                char c = m_Text[p];
                if (c == '{') return ParseObject(ref p);
                if (c == '[') return ParseArray(ref p);
                if (c == '"') return ParseString(ref p);
                if (Match(ref p, "true")) return true;
                if (Match(ref p, "false")) return false;
                if (Match(ref p, "null")) return null;
                return ParseNumber(ref p);
            }

            bool Match(ref int p, string word)
            {
                if (string.CompareOrdinal(m_Text, p, word, 0, word.Length) != 0) return false;
                p += word.Length;
                return true;
            }

            Dictionary<string, object> ParseObject(ref int p)
            {
                var d = new Dictionary<string, object>();
                p++;
                SkipWs(ref p);
                if (p < m_Text.Length && m_Text[p] == '}') { p++; return d; }
                while (true)
                {
                    SkipWs(ref p);
                    if (p >= m_Text.Length || m_Text[p] != '"') throw Error(p);
                    string key = ParseString(ref p);
                    SkipWs(ref p);
                    if (p >= m_Text.Length || m_Text[p] != ':') throw Error(p);
                    p++;
                    d[key] = ParseValue(ref p);
                    SkipWs(ref p);
                    if (p >= m_Text.Length) throw Error(p);
                    if (m_Text[p] == ',') { p++; continue; }
                    if (m_Text[p] == '}') { p++; return d; }
                    throw Error(p);
                }
            }

            List<object> ParseArray(ref int p)
            {
                var l = new List<object>();
                p++;
                SkipWs(ref p);
                if (p < m_Text.Length && m_Text[p] == ']') { p++; return l; }
                while (true)
                {
                    l.Add(ParseValue(ref p));
                    SkipWs(ref p);
                    if (p >= m_Text.Length) throw Error(p);
                    if (m_Text[p] == ',') { p++; continue; }
                    if (m_Text[p] == ']') { p++; return l; }
                    throw Error(p);
                }
            }

            string ParseString(ref int p)
            {
                var sb = new StringBuilder();
                p++;
                while (p < m_Text.Length)
                {
                    char c = m_Text[p++];
                    if (c == '"') return sb.ToString();
                    if (c != '\\') { sb.Append(c); continue; }
                    if (p >= m_Text.Length) break;
                    char e = m_Text[p++];
                    switch (e)
                    {
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'u':
                            if (p + 4 > m_Text.Length) throw Error(p);
                            sb.Append((char)int.Parse(m_Text.Substring(p, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                            p += 4;
                            break;
                        default: sb.Append(e); break;
                    }
                }
                throw Error(p);
            }

            double ParseNumber(ref int p)
            {
                int start = p;
                while (p < m_Text.Length && "+-0123456789.eE".IndexOf(m_Text[p]) >= 0) p++;
                double d;
                if (p == start || !double.TryParse(m_Text.Substring(start, p - start), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) throw Error(start);
                return d;
            }
        }
    }
}
