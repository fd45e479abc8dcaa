// Stand-in for the SimpleJSON library, written for this project from its callers.
using System.Collections.Generic;
using System.Text;

namespace SimpleJSON
{
    // Stands for a missing entry: equals null and reads empty until something is
    // written through it, which creates the node and attaches it to the parent.
    internal sealed class JSONLazyCreator : JSONNode
    {
        readonly JSONNode m_Parent;
        readonly string m_Key; // null: append to a parent array
        JSONNode m_Node;

        internal JSONLazyCreator(JSONNode aParent, string aKey)
        {
            m_Parent = aParent;
            m_Key = aKey;
        }

        T Set<T>(T aNode) where T : JSONNode
        {
            m_Node = aNode;
            if (m_Key is null) m_Parent[-1] = aNode;
            else m_Parent[m_Key] = aNode;
            return aNode;
        }

        internal override bool IsNullLike { get { return m_Node is null; } }

        public override JSONNode this[string aKey]
        {
            get { return m_Node is not null ? m_Node[aKey] : new JSONLazyCreator(this, aKey); }
            set { (m_Node ?? Set(new JSONClass()))[aKey] = value; }
        }

        public override JSONNode this[int aIndex]
        {
            get { return m_Node is not null ? m_Node[aIndex] : new JSONLazyCreator(this, null); }
            set { (m_Node ?? Set(new JSONArray()))[aIndex] = value; }
        }

        public override string Value { get { return m_Node is not null ? m_Node.Value : ""; } }
        public override int Count { get { return m_Node is not null ? m_Node.Count : 0; } }
        public override IEnumerable<string> Keys { get { return m_Node is not null ? m_Node.Keys : base.Keys; } }

        public override JSONArray AsArray { get { return m_Node is not null ? m_Node.AsArray : Set(new JSONArray()); } }
        public override JSONClass AsObject { get { return m_Node is not null ? m_Node.AsObject : Set(new JSONClass()); } }

        internal override void WriteTo(StringBuilder sb)
        {
            if (m_Node is not null) m_Node.WriteTo(sb);
        }
    }
}
