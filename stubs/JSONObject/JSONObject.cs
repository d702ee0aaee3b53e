// Stand-in for the JSONObject plug-in (not available here): a JSON value - an object (keys and list in order),
// a string (str), a number (n, i) or null - built with AddField, printed by ToString and parsed by the
// JSONObject(string) constructor (throws FormatException on malformed text). Arrays and booleans are not needed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class JSONObject
{
    /// <summary>
    /// Only four kinds exist here; the JSONObject library also has ARRAY and BOOL values (and
    /// BAKED).
    /// </summary>
    public enum Type { NULL, STRING, NUMBER, OBJECT }

    public Type type = Type.OBJECT;
    public List<string> keys = new List<string>();
    public List<JSONObject> list = new List<JSONObject>();
    public string str;
    public double n;

    public JSONObject() { }

    public JSONObject(string json)
    {
        string s = json ?? "";
        int at = 0;
        JSONObject value = Parse(s, ref at);
        SkipSpace(s, ref at);
        if (at != s.Length) throw Error(s, at);
        type = value.type; keys = value.keys; list = value.list; str = value.str; n = value.n;
    }

    JSONObject(Type valueType) { type = valueType; }

    public int i { get { return (int)n; } }
    public bool IsNull { get { return type == Type.NULL; } }

    public void AddField(string name, int value) { AddField(name, new JSONObject(Type.NUMBER) { n = value }); }

    public void AddField(string name, string value) { AddField(name, new JSONObject(value == null ? Type.NULL : Type.STRING) { str = value }); }

    public void AddField(string name, JSONObject value)
    {
        keys.Add(name);
        list.Add(value ?? new JSONObject(Type.NULL));
    }

    public bool HasField(string name) { return keys.Contains(name); }

    /// <summary>The value of that field, or null when there is none.</summary>
    public JSONObject GetField(string name)
    {
        int index = keys.IndexOf(name);
        return index < 0 ? null : list[index];
    }

    public JSONObject this[string name] { get { return GetField(name); } }

    public override string ToString()
    {
        StringBuilder text = new StringBuilder();
        Print(text);
        return text.ToString();
    }

    void Print(StringBuilder text)
    {
        switch (type)
        {
            case Type.NULL: text.Append("null"); break;
            case Type.NUMBER: text.Append(n.ToString("R", CultureInfo.InvariantCulture)); break;
            case Type.STRING: Quote(text, str); break;
            default:
                text.Append('{');
                for (int k = 0; k < keys.Count; k++)
                {
                    if (k > 0) text.Append(',');
                    Quote(text, keys[k]);
                    text.Append(':');
                    list[k].Print(text);
                }
                text.Append('}');
                break;
        }
    }

    static void Quote(StringBuilder text, string s)
    {
        text.Append('"');
        foreach (char c in s)
        {
            switch (c)
            {
                case '"': text.Append("\\\""); break;
                case '\\': text.Append("\\\\"); break;
                case '\n': text.Append("\\n"); break;
                case '\r': text.Append("\\r"); break;
                case '\t': text.Append("\\t"); break;
                default:
                    if (c < ' ' || c > '~') text.Append("\\u").Append(((int)c).ToString("x4"));
                    else text.Append(c);
                    break;
            }
        }
        text.Append('"');
    }

    /// <summary>
    /// Arrays and booleans are not read. A '[' or 't' is not one of the number characters, so the
    /// number text is empty, TryParse fails and a FormatException is thrown. The JSONObject library
    /// parses these as ARRAY and BOOL values instead.
    /// </summary>
    static JSONObject Parse(string s, ref int at)
    {
        SkipSpace(s, ref at);
        if (at >= s.Length) throw Error(s, at);
        char c = s[at];
        if (c == '{')
        {
            JSONObject obj = new JSONObject();
            at++;
            SkipSpace(s, ref at);
            if (at < s.Length && s[at] == '}') { at++; return obj; }
            while (true)
            {
                SkipSpace(s, ref at);
                string name = ParseString(s, ref at);
                SkipSpace(s, ref at);
                Expect(s, ref at, ':');
                obj.AddField(name, Parse(s, ref at));
                SkipSpace(s, ref at);
                if (at < s.Length && s[at] == ',') { at++; continue; }
                Expect(s, ref at, '}');
                return obj;
            }
        }
        if (c == '"') return new JSONObject(Type.STRING) { str = ParseString(s, ref at) };
        if (string.CompareOrdinal(s, at, "null", 0, 4) == 0) { at += 4; return new JSONObject(Type.NULL); }
        int start = at;
        while (at < s.Length && "+-.0123456789eE".IndexOf(s[at]) >= 0) at++;
        double number;
        if (!double.TryParse(s.Substring(start, at - start), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            throw Error(s, start);
        return new JSONObject(Type.NUMBER) { n = number };
    }

    static string ParseString(string s, ref int at)
    {
        Expect(s, ref at, '"');
        StringBuilder text = new StringBuilder();
        while (at < s.Length && s[at] != '"')
        {
            char c = s[at++];
            if (c != '\\') { text.Append(c); continue; }
            if (at >= s.Length) break;
            char e = s[at++];
            switch (e)
            {
                case 'n': text.Append('\n'); break;
                case 'r': text.Append('\r'); break;
                case 't': text.Append('\t'); break;
                case 'b': text.Append('\b'); break;
                case 'f': text.Append('\f'); break;
                case 'u':
                    if (at + 4 > s.Length) throw Error(s, at);
                    text.Append((char)int.Parse(s.Substring(at, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                    at += 4;
                    break;
                default: text.Append(e); break;
            }
        }
        Expect(s, ref at, '"');
        return text.ToString();
    }

    static void SkipSpace(string s, ref int at)
    {
        while (at < s.Length && char.IsWhiteSpace(s[at])) at++;
    }

    static void Expect(string s, ref int at, char c)
    {
        if (at >= s.Length || s[at] != c) throw Error(s, at);
        at++;
    }

    static FormatException Error(string s, int at)
    {
        return new FormatException("JSONObject: malformed JSON at " + at + ": " + s);
    }
}
