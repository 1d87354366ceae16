// Stand-in for Xamarin.Forms' XAML loader: parses markup extensions written in attributes, e.g.
// {Binding price, Converter={StaticResource c}, StringFormat='{0:F2}'} or {x:Static local:Consts.Name}.
using System;
using System.Collections.Generic;
using System.Text;

namespace Xamarin.Forms.Xaml
{
    // One parsed {Prefix:Name arg, Key=value, ...}. A value is a string or a nested MarkupNode.
    sealed class MarkupNode
    {
        public string Prefix = "";
        public string Name;
        public readonly List<KeyValuePair<string, object>> Args = new List<KeyValuePair<string, object>>();
        public string FullName => Prefix.Length == 0 ? Name : Prefix + ":" + Name;
    }

    static class MarkupParser
    {
        // True when the attribute value is a markup extension ("{}..." is an escaped literal).
        public static bool IsMarkup(string value) =>
            value != null && value.StartsWith("{", StringComparison.Ordinal) && !value.StartsWith("{}", StringComparison.Ordinal);

        public static MarkupNode Parse(string text)
        {
            int pos = 0;
            var node = ParseNode(text, ref pos);
            SkipSpace(text, ref pos);
            if (pos != text.Length) throw new FormatException($"unexpected text after the markup extension: \"{text.Substring(pos)}\"");
            return node;
        }

        static MarkupNode ParseNode(string s, ref int pos)
        {
            if (pos >= s.Length || s[pos] != '{') throw new FormatException("a markup extension starts with '{'");
            pos++;
            SkipSpace(s, ref pos);
            int start = pos;
            while (pos < s.Length && !char.IsWhiteSpace(s[pos]) && s[pos] != '}' && s[pos] != ',') pos++;
            var type = s.Substring(start, pos - start);
            if (type.Length == 0) throw new FormatException("a markup extension needs a type name");
            var node = new MarkupNode();
            int colon = type.IndexOf(':');
            if (colon >= 0) { node.Prefix = type.Substring(0, colon); node.Name = type.Substring(colon + 1); }
            else node.Name = type;

            SkipSpace(s, ref pos);
            bool first = true;
            while (true)
            {
                SkipSpace(s, ref pos);
                if (pos >= s.Length) throw new FormatException("missing '}' at the end of the markup extension");
                if (s[pos] == '}') { pos++; return node; }
                if (!first)
                {
                    if (s[pos] != ',') throw new FormatException($"expected ',' or '}}' at \"{s.Substring(pos)}\"");
                    pos++;
                    SkipSpace(s, ref pos);
                }
                first = false;
                string key = null;
                int eq = FindNameEnd(s, pos);
                if (eq >= 0)
                {
                    key = s.Substring(pos, eq - pos).Trim();
                    if (key.Length == 0) throw new FormatException("a property name is missing before '='");
                    pos = eq + 1;
                    SkipSpace(s, ref pos);
                }
                node.Args.Add(new KeyValuePair<string, object>(key, ParseValue(s, ref pos)));
            }
        }

        // Index of the '=' of a "Name=value" argument, or -1 when the argument is positional.
        static int FindNameEnd(string s, int pos)
        {
            for (int i = pos; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '=') return i;
                if (c == ',' || c == '}' || c == '{' || c == '\'' || c == '"') return -1;
            }
            return -1;
        }

        static object ParseValue(string s, ref int pos)
        {
            if (pos >= s.Length) throw new FormatException("a value is missing");
            char c = s[pos];
            if (c == '{' && !(pos + 1 < s.Length && s[pos + 1] == '}')) return ParseNode(s, ref pos);
            if (c == '\'' || c == '"')
            {
                var sb = new StringBuilder();
                pos++;
                while (pos < s.Length && s[pos] != c)
                {
                    if (s[pos] == '\\' && pos + 1 < s.Length) pos++;
                    sb.Append(s[pos++]);
                }
                if (pos >= s.Length) throw new FormatException("an unclosed quote");
                pos++;
                return sb.ToString();
            }
            var text = new StringBuilder();
            if (c == '{') { pos += 2; } // "{}" escapes a literal that starts with '{'
            int depth = 0;
            while (pos < s.Length)
            {
                char d = s[pos];
                if (d == '\\' && pos + 1 < s.Length) { text.Append(s[pos + 1]); pos += 2; continue; }
                if (depth == 0 && (d == ',' || d == '}')) break;
                if (d == '{') depth++;
                if (d == '}') depth--;
                text.Append(d);
                pos++;
            }
            return text.ToString().Trim();
        }

        static void SkipSpace(string s, ref int pos)
        {
            while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++;
        }
    }
}
