// Stand-in for the SimpleJSON library, written for this project from its callers.
using System.Collections.Generic;
using System.Text;

namespace SimpleJSON
{
    public class JSONClass : JSONNode
    {
        readonly Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();
        readonly List<string> m_Order = new List<string>();

        // A missing key reads as a lazy node that equals null; writing it adds the key here.
        public override JSONNode this[string aKey]
        {
            get
            {
                JSONNode n;
                if (aKey is not null && m_Dict.TryGetValue(aKey, out n)) return n;
                return new JSONLazyCreator(this, aKey ?? "");
            }
            set
            {
                // A null key is stored under the empty key here; SimpleJSON's own class keeps
                // members in a Dictionary, which throws on a null key.
                if (aKey is null) aKey = "";
                value = OrNull(value);
                if (!m_Dict.ContainsKey(aKey)) m_Order.Add(aKey);
                m_Dict[aKey] = value;
            }
        }

        // By position, in insertion order.
        public override JSONNode this[int aIndex]
        {
            get
            {
                if (aIndex < 0 || aIndex >= m_Order.Count) return null;
                return m_Dict[m_Order[aIndex]];
            }
            set
            {
                if (aIndex < 0 || aIndex >= m_Order.Count) return;
                m_Dict[m_Order[aIndex]] = OrNull(value);
            }
        }

        public override int Count { get { return m_Order.Count; } }

        public override IEnumerable<string> Keys { get { return m_Order.ToArray(); } }

        internal override void WriteTo(StringBuilder sb)
        {
            sb.Append('{');
            for (int i = 0; i < m_Order.Count; i++)
            {
                if (i > 0) sb.Append(',');
                WriteString(sb, m_Order[i]);
                sb.Append(':');
                m_Dict[m_Order[i]].WriteTo(sb);
            }
            sb.Append('}');
        }
    }
}
