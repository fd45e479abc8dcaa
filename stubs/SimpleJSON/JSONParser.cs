// Stand-in for the SimpleJSON library, written for this project from its callers.
using System;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    // Recursive-descent reader. Beyond strict JSON it accepts, as classic SimpleJSON
    // did, trailing commas and bare (unquoted) keys and values.
    internal sealed class JSONParser
    {
        readonly string m_Text;
        int m_Pos;

        JSONParser(string aText)
        {
            m_Text = aText;
        }

        // Empty or blank text gives null; malformed text throws FormatException.
        internal static JSONNode Parse(string aJSON)
        {
            if (aJSON is null) return null;
            JSONParser p = new JSONParser(aJSON);
            p.SkipSpace();
            if (p.m_Pos < aJSON.Length && aJSON[p.m_Pos] == '\uFEFF') { p.m_Pos++; p.SkipSpace(); }
            if (p.m_Pos >= aJSON.Length) return null;
            JSONNode result = p.ReadValue();
            p.SkipSpace();
            if (p.m_Pos < aJSON.Length) throw p.Error("unexpected text after the end");
            return result;
        }

        FormatException Error(string aWhat)
        {
            // Classic SimpleJSON throws a plain Exception for text it cannot parse, but this stub
            // throws FormatException, a subclass. A catch of Exception handles both, while a catch
            // of FormatException handles only this one.
            return new FormatException(string.Format(CultureInfo.InvariantCulture, "JSON Parse: {0} at position {1}", aWhat, m_Pos));
        }

        void SkipSpace()
        {
            while (m_Pos < m_Text.Length && char.IsWhiteSpace(m_Text[m_Pos])) m_Pos++;
        }

        char Peek()
        {
            SkipSpace();
            if (m_Pos >= m_Text.Length) throw Error("unexpected end of text");
            return m_Text[m_Pos];
        }

        JSONNode ReadValue()
        {
            char c = Peek();
            if (c == '{') return ReadObject();
            if (c == '[') return ReadArray();
            if (c == '"') return new JSONData(ReadString(), false);
            string word = ReadBare();
            if (word == "null") return new JSONNull();
            return new JSONData(word, true);
        }

        JSONClass ReadObject()
        {
            JSONClass obj = new JSONClass();
            m_Pos++; // {
            while (true)
            {
                char c = Peek();
                if (c == '}') { m_Pos++; return obj; }
                string key = c == '"' ? ReadString() : ReadBare();
                if (Peek() != ':') throw Error("':' expected");
                m_Pos++;
                obj[key] = ReadValue();
                c = Peek();
                m_Pos++;
                if (c == '}') return obj;
                if (c != ',') { m_Pos--; throw Error("',' or '}' expected"); }
            }
        }

        JSONArray ReadArray()
        {
            JSONArray arr = new JSONArray();
            m_Pos++; // [
            while (true)
            {
                char c = Peek();
                if (c == ']') { m_Pos++; return arr; }
                arr.Add(ReadValue());
                c = Peek();
                m_Pos++;
                if (c == ']') return arr;
                if (c != ',') { m_Pos--; throw Error("',' or ']' expected"); }
            }
        }

        // An unquoted token: a number, true, false, null or a classic bare word.
        string ReadBare()
        {
            int start = m_Pos;
            while (m_Pos < m_Text.Length)
            {
                char c = m_Text[m_Pos];
                if (char.IsWhiteSpace(c) || c == ',' || c == ':' || c == '{' || c == '}' || c == '[' || c == ']' || c == '"') break;
                m_Pos++;
            }
            if (m_Pos == start) throw Error("value expected");
            return m_Text.Substring(start, m_Pos - start);
        }

        string ReadString()
        {
            StringBuilder sb = new StringBuilder();
            m_Pos++; // opening quote
            while (true)
            {
                if (m_Pos >= m_Text.Length) throw Error("unterminated string");
                char c = m_Text[m_Pos++];
                if (c == '"') return sb.ToString();
                if (c != '\\') { sb.Append(c); continue; }
                if (m_Pos >= m_Text.Length) throw Error("unterminated string");
                c = m_Text[m_Pos++];
                switch (c)
                {
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'u':
                        int code;
                        if (m_Pos + 4 > m_Text.Length || !int.TryParse(m_Text.Substring(m_Pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                            throw Error("bad \\u escape");
                        sb.Append((char)code);
                        m_Pos += 4;
                        break;
                    default: sb.Append(c); break; // \" \\ \/ and, leniently, any other char
                }
            }
        }
    }
}
