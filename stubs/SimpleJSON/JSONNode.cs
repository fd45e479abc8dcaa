// Stand-in for the SimpleJSON library, written for this project from its callers.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    public abstract class JSONNode
    {
        static readonly string[] NoKeys = new string[0];

        // Plain values and null read as null; objects, arrays and lazy nodes override.
        public virtual JSONNode this[string aKey] { get { return null; } set { } }
        public virtual JSONNode this[int aIndex] { get { return null; } set { } }

        public virtual string Value { get { return ""; } }
        public virtual int Count { get { return 0; } }
        public virtual IEnumerable<string> Keys { get { return NoKeys; } }

        public virtual JSONArray AsArray { get { return this as JSONArray; } }
        public virtual JSONClass AsObject { get { return this as JSONClass; } }

        /// <summary>
        /// In classic SimpleJSON, AsInt, AsFloat and AsBool also have setters that store the
        /// value's text, but here they are read-only.
        /// </summary>
        public virtual int AsInt
        {
            get
            {
                string s = Value;
                int i;
                if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return i;
                double d;
                if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && d >= int.MinValue && d <= int.MaxValue) return (int)d;
                return 0;
            }
        }

        public virtual float AsFloat
        {
            get
            {
                float f;
                return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0f;
            }
        }

        /// <summary>
        /// Classic SimpleJSON gives true for any non-empty Value that is not a bool word, so "0" is
        /// true there. This stub reads numbers, so "0" and "0.0" give false.
        /// </summary>
        public virtual bool AsBool
        {
            get
            {
                string s = Value.Trim();
                bool b;
                if (bool.TryParse(s, out b)) return b;
                double d;
                if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d != 0;
                return s.Length > 0;
            }
        }

        public static JSONNode Parse(string aJSON)
        {
            return JSONParser.Parse(aJSON);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            WriteTo(sb);
            return sb.ToString();
        }

        internal abstract void WriteTo(StringBuilder sb);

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
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        // Missing entries (lazy nodes) and JSON null compare equal to null.
        internal virtual bool IsNullLike { get { return false; } }

        static bool NullLike(object o)
        {
            JSONNode n = o as JSONNode;
            return o is null || (n is not null && n.IsNullLike);
        }

        // What a container stores for a null or still-missing value.
        internal static JSONNode OrNull(JSONNode aNode)
        {
            return aNode is JSONNull || aNode != null ? aNode : new JSONNull();
        }

        public static bool operator ==(JSONNode a, object b)
        {
            bool an = NullLike(a), bn = NullLike(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == obj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        // A missing or null node reads as a null string; others give their Value.
        public static implicit operator string(JSONNode d)
        {
            return d == null ? null : d.Value;
        }
    }
}
