// Stand-in for the SimpleJSON library, written for this project from its callers.
using System.Collections.Generic;
using System.Text;

namespace SimpleJSON
{
    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> m_List = new List<JSONNode>();

        // Out of range reads give a lazy node; writing it appends to this array.
        public override JSONNode this[int aIndex]
        {
            get
            {
                if (aIndex < 0 || aIndex >= m_List.Count) return new JSONLazyCreator(this, null);
                return m_List[aIndex];
            }
            set
            {
                value = OrNull(value);
                if (aIndex < 0 || aIndex >= m_List.Count) m_List.Add(value);
                else m_List[aIndex] = value;
            }
        }

        public override int Count { get { return m_List.Count; } }

        public void Add(JSONNode aItem)
        {
            m_List.Add(OrNull(aItem));
        }

        public IEnumerator<JSONNode> GetEnumerator()
        {
            return m_List.GetEnumerator();
        }

        internal override void WriteTo(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < m_List.Count; i++)
            {
                if (i > 0) sb.Append(',');
                m_List[i].WriteTo(sb);
            }
            sb.Append(']');
        }
    }
}
