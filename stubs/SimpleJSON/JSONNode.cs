// Stand-in for SimpleJSON (the JSONNode tree of the SimpleJSON library for Unity): nodes, parser and compact writer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SimpleJSON
{
    public abstract class JSONNode
    {
        public virtual JSONNode this[string key] { get { return null; } set { } }
        public virtual JSONNode this[int index] { get { return null; } set { } }
        public virtual int Count { get { return 0; } }
        public virtual string Value { get { return ""; } set { } }
        public virtual IEnumerable<JSONNode> Children { get { yield break; } }
        public virtual IEnumerable<string> Keys { get { yield break; } }
        public virtual void Add(string key, JSONNode item) { }
        public void Add(JSONNode item) { Add(null, item); }
        public virtual JSONNode Remove(string key) { return null; }

        // Number, bool and null leaves keep their text in Value; setting one through As* also sets its kind.
        protected virtual void SetLeaf(string text, JSONData.Kind kind) { }

        public int AsInt
        {
            get { int i; double d; return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : 0; }
            set { SetLeaf(value.ToString(CultureInfo.InvariantCulture), JSONData.Kind.Number); }
        }
        public long AsLong
        {
            get { long i; double d; return long.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (long)d : 0; }
            set { SetLeaf(value.ToString(CultureInfo.InvariantCulture), JSONData.Kind.Number); }
        }
        public double AsDouble
        {
            get { double d; return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0.0; }
            set { SetLeaf(value.ToString("R", CultureInfo.InvariantCulture), JSONData.Kind.Number); }
        }
        public float AsFloat { get { return (float)AsDouble; } set { SetLeaf(value.ToString("R", CultureInfo.InvariantCulture), JSONData.Kind.Number); } }
        public byte AsByte { get { return (byte)AsInt; } set { AsInt = value; } }
        public bool AsBool
        {
            // Text "0" reads as false here, while SimpleJSON's base getter gives true for any
            // non-empty text that bool.TryParse rejects.
            get { bool b; return bool.TryParse(Value, out b) ? b : !string.IsNullOrEmpty(Value) && Value != "0" && Value != "null"; }
            set { SetLeaf(value ? "true" : "false", JSONData.Kind.Bool); }
        }
        public virtual JSONArray AsArray { get { return this as JSONArray; } }
        public virtual JSONClass AsObject { get { return this as JSONClass; } }

        public override string ToString() { var sb = new StringBuilder(); Write(sb); return sb.ToString(); }
        internal abstract void Write(StringBuilder sb);

        public static implicit operator JSONNode(string s) { return new JSONData(s); }
        public static implicit operator string(JSONNode d) { return d == null ? null : d.Value; }
        public static implicit operator JSONNode(int n) { return new JSONData(n.ToString(CultureInfo.InvariantCulture), JSONData.Kind.Number); }
        public static implicit operator JSONNode(double n) { return new JSONData(n.ToString("R", CultureInfo.InvariantCulture), JSONData.Kind.Number); }
        public static implicit operator JSONNode(bool b) { return new JSONData(b ? "true" : "false", JSONData.Kind.Bool); }

        // As in SimpleJSON: a missing key (lazy node) and a JSON null compare equal to null.
        static bool IsNullish(object o) { return o == null || o is JSONLazyCreator || (o is JSONData d && d.kind == JSONData.Kind.Null); }
        public static bool operator ==(JSONNode a, object b) { return ReferenceEquals(a, b) || (IsNullish(a) && IsNullish(b)); }
        public static bool operator !=(JSONNode a, object b) { return !(a == b); }
        public override bool Equals(object obj) { return this == obj; }
        public override int GetHashCode() { return base.GetHashCode(); }

        internal static void WriteNode(StringBuilder sb, JSONNode n) { if (ReferenceEquals(n, null)) sb.Append("null"); else n.Write(sb); }

        internal static void WriteString(StringBuilder sb, string s)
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
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        /// <summary>Parses JSON text; blank text gives null, as in SimpleJSON; bad JSON throws FormatException.</summary>
        public static JSONNode Parse(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return null;
            int i = 0;
            JSONNode n = ParseValue(json, ref i);
            SkipWs(json, ref i);
            if (i != json.Length) throw new FormatException("JSON Parse: unexpected '" + json[i] + "' at " + i);
            return n;
        }

        static void SkipWs(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

        static void Expect(string s, ref int i, char c)
        {
            SkipWs(s, ref i);
            if (i >= s.Length || s[i] != c) throw new FormatException("JSON Parse: expected '" + c + "' at " + i);
            i++;
        }

        static JSONNode ParseValue(string s, ref int i)
        {
            SkipWs(s, ref i);
            if (i >= s.Length) throw new FormatException("JSON Parse: unexpected end");
            char c = s[i];
            if (c == '{')
            {
                var obj = new JSONClass(); i++; SkipWs(s, ref i);
                if (i < s.Length && s[i] == '}') { i++; return obj; }
                while (true)
                {
                    SkipWs(s, ref i);
                    if (i >= s.Length || s[i] != '"') throw new FormatException("JSON Parse: expected key at " + i);
                    string key = ParseString(s, ref i);
                    Expect(s, ref i, ':');
                    obj.Add(key, ParseValue(s, ref i));
                    SkipWs(s, ref i);
                    if (i < s.Length && s[i] == ',') { i++; continue; }
                    Expect(s, ref i, '}');
                    return obj;
                }
            }
            if (c == '[')
            {
                var arr = new JSONArray(); i++; SkipWs(s, ref i);
                if (i < s.Length && s[i] == ']') { i++; return arr; }
                while (true)
                {
                    arr.Add(ParseValue(s, ref i));
                    SkipWs(s, ref i);
                    if (i < s.Length && s[i] == ',') { i++; continue; }
                    Expect(s, ref i, ']');
                    return arr;
                }
            }
            if (c == '"') return new JSONData(ParseString(s, ref i));
            int start = i;
            while (i < s.Length && "+-.0123456789eEtrufalsn".IndexOf(s[i]) >= 0) i++;
            string tok = s.Substring(start, i - start);
            if (tok == "true" || tok == "false") return new JSONData(tok, JSONData.Kind.Bool);
            if (tok == "null") return new JSONData("null", JSONData.Kind.Null);
            if (tok.Length > 0 && double.TryParse(tok, NumberStyles.Float, CultureInfo.InvariantCulture, out _)) return new JSONData(tok, JSONData.Kind.Number);
            throw new FormatException("JSON Parse: unexpected '" + c + "' at " + start);
        }

        static string ParseString(string s, ref int i)
        {
            var sb = new StringBuilder();
            i++;
            while (i < s.Length)
            {
                char c = s[i++];
                if (c == '"') return sb.ToString();
                if (c != '\\') { sb.Append(c); continue; }
                if (i >= s.Length) break;
                char e = s[i++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u': sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber)); i += 4; break;
                    default: sb.Append(e); break;
                }
            }
            throw new FormatException("JSON Parse: unterminated string");
        }
    }

    /// <summary>A leaf: string, number, bool or null, kept as text.</summary>
    public class JSONData : JSONNode
    {
        public enum Kind { String, Number, Bool, Null }
        internal string text;
        internal Kind kind;
        public JSONData(string value) : this(value ?? "null", value == null ? Kind.Null : Kind.String) { }
        internal JSONData(string value, Kind kind) { text = value; this.kind = kind; }
        public override string Value { get { return text; } set { text = value ?? "null"; kind = value == null ? Kind.Null : Kind.String; } }
        protected override void SetLeaf(string t, Kind k) { text = t; kind = k; }
        internal override void Write(StringBuilder sb) { if (kind == Kind.String) WriteString(sb, text); else sb.Append(text); }
    }

    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> list = new List<JSONNode>();
        public override JSONNode this[int index]
        {
            get { return index < 0 || index >= list.Count ? new JSONLazyCreator(this, null) : list[index]; }
            set { if (index < 0 || index >= list.Count) list.Add(value); else list[index] = value; }
        }
        public override int Count { get { return list.Count; } }
        public override IEnumerable<JSONNode> Children { get { return list; } }
        public override void Add(string key, JSONNode item) { list.Add(item); }
        internal override void Write(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < list.Count; i++) { if (i > 0) sb.Append(','); WriteNode(sb, list[i]); }
            sb.Append(']');
        }
    }

    /// <summary>A JSON object; keys keep their insertion order.</summary>
    public class JSONClass : JSONNode
    {
        readonly List<KeyValuePair<string, JSONNode>> items = new List<KeyValuePair<string, JSONNode>>();
        int IndexOf(string key) { return items.FindIndex(p => p.Key == key); }
        public override JSONNode this[string key]
        {
            get { int i = IndexOf(key); return i >= 0 ? items[i].Value : new JSONLazyCreator(this, key); }
            set { Add(key, value); }
        }
        public override JSONNode this[int index]
        {
            get { return index < 0 || index >= items.Count ? null : items[index].Value; }
            set { if (index >= 0 && index < items.Count) items[index] = new KeyValuePair<string, JSONNode>(items[index].Key, value); }
        }
        public override int Count { get { return items.Count; } }
        public override IEnumerable<JSONNode> Children { get { return items.Select(p => p.Value); } }
        public override IEnumerable<string> Keys { get { return items.Select(p => p.Key); } }
        public override void Add(string key, JSONNode item)
        {
            if (key == null) key = Guid.NewGuid().ToString();
            int i = IndexOf(key);
            if (i >= 0) items[i] = new KeyValuePair<string, JSONNode>(key, item);
            else items.Add(new KeyValuePair<string, JSONNode>(key, item));
        }
        public override JSONNode Remove(string key)
        {
            int i = IndexOf(key);
            if (i < 0) return null;
            JSONNode n = items[i].Value;
            items.RemoveAt(i);
            return n;
        }
        internal override void Write(StringBuilder sb)
        {
            sb.Append('{');
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0) sb.Append(',');
                WriteString(sb, items[i].Key);
                sb.Append(':');
                WriteNode(sb, items[i].Value);
            }
            sb.Append('}');
        }
    }

    /// <summary>What a missing key or index gives: equals null, and writing into it creates the value in its parent.</summary>
    internal class JSONLazyCreator : JSONNode
    {
        JSONNode parent;
        readonly string key;
        public JSONLazyCreator(JSONNode parent, string key) { this.parent = parent; this.key = key; }
        T Set<T>(T val) where T : JSONNode
        {
            if (parent is object) { parent.Add(key, val); parent = null; }
            return val;
        }
        public override JSONNode this[string k] { get { return new JSONLazyCreator(this, k); } set { Set(new JSONClass()).Add(k, value); } }
        public override JSONNode this[int i] { get { return new JSONLazyCreator(this, null); } set { Set(new JSONArray()).Add(value); } }
        public override void Add(string k, JSONNode item) { if (k == null) Set(new JSONArray()).Add(item); else Set(new JSONClass()).Add(k, item); }
        public override string Value { get { return ""; } set { Set(new JSONData(value)); } }
        protected override void SetLeaf(string t, JSONData.Kind k) { Set(new JSONData(t, k)); }
        public override JSONArray AsArray { get { return Set(new JSONArray()); } }
        public override JSONClass AsObject { get { return Set(new JSONClass()); } }
        internal override void Write(StringBuilder sb) { }
    }
}
