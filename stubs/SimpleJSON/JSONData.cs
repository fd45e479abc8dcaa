// Stand-in for the SimpleJSON library, written for this project from its callers.
using System.Text;
using System.Text.RegularExpressions;

namespace SimpleJSON
{
    // A string, number or bool, kept as its text as classic SimpleJSON does.
    internal sealed class JSONData : JSONNode
    {
        static readonly Regex Literal = new Regex(@"^(-?(0|[1-9][0-9]*)(\.[0-9]+)?([eE][+-]?[0-9]+)?|true|false)$", RegexOptions.CultureInvariant);

        readonly string m_Data;
        readonly bool m_Bare; // read without quotes (number, true, false)

        internal JSONData(string aData, bool aBare)
        {
            m_Data = aData;
            m_Bare = aBare;
        }

        public override string Value { get { return m_Data; } }

        internal override void WriteTo(StringBuilder sb)
        {
            // Numbers and true or false are written unquoted here, while classic SimpleJSON quotes
            // every value.
            if (m_Bare && Literal.IsMatch(m_Data)) sb.Append(m_Data);
            else WriteString(sb, m_Data);
        }
    }

    // The JSON literal null: equals null, reads as an empty Value.
    internal sealed class JSONNull : JSONNode
    {
        internal override bool IsNullLike { get { return true; } }

        internal override void WriteTo(StringBuilder sb)
        {
            sb.Append("null");
        }
    }
}
