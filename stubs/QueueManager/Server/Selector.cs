// Stand-in for a queue manager (outside code that can't be had here): message selection strings.
// The JMS selector grammar the callers send on MQOPEN/MQSD: comparisons, AND/OR/NOT, arithmetic, LIKE with ESCAPE,
// IN, BETWEEN, IS [NOT] NULL, over message properties and the JMS header fields. Unknown values are null and
// follow SQL's three-valued logic.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace QueueManager
{
    /// <summary>A parsed selection string; Matches gives the value of the condition for one message.</summary>
    sealed class Selector
    {
        abstract class Node { public abstract object Eval(Func<string, object> lookup); }

        sealed class Literal : Node
        {
            readonly object value;
            public Literal(object v) { value = v; }
            public override object Eval(Func<string, object> lookup) { return value; }
        }

        sealed class Ident : Node
        {
            readonly string name;
            public Ident(string n) { name = n; }
            public override object Eval(Func<string, object> lookup) { return Normalize(lookup(name)); }
        }

        sealed class Unary : Node
        {
            readonly string op; readonly Node a;
            public Unary(string op, Node a) { this.op = op; this.a = a; }
            public override object Eval(Func<string, object> lookup)
            {
                object v = a.Eval(lookup);
                if (op == "NOT") return v is bool ? (object)!(bool)v : null;
                if (!IsNumber(v)) return null;
                if (op == "+") return v;
                return v is long ? (object)(-(long)v) : -(double)v;
            }
        }

        sealed class Binary : Node
        {
            readonly string op; readonly Node a, b;
            public Binary(string op, Node a, Node b) { this.op = op; this.a = a; this.b = b; }
            public override object Eval(Func<string, object> lookup)
            {
                object x = a.Eval(lookup);
                if (op == "AND")
                {
                    if (x is bool && !(bool)x) return false;
                    object y = b.Eval(lookup);
                    if (y is bool && !(bool)y) return false;
                    return x is bool && y is bool ? (object)true : null;
                }
                if (op == "OR")
                {
                    if (x is bool && (bool)x) return true;
                    object y = b.Eval(lookup);
                    if (y is bool && (bool)y) return true;
                    return x is bool && y is bool ? (object)false : null;
                }
                return Apply(op, x, b.Eval(lookup));
            }
        }

        sealed class Like : Node
        {
            readonly Node a; readonly Regex regex; readonly bool not;
            public Like(Node a, string pattern, string escape, bool not)
            {
                this.a = a; this.not = not;
                var sb = new StringBuilder("^");
                for (int i = 0; i < pattern.Length; i++)
                {
                    char c = pattern[i];
                    if (escape != null && c == escape[0] && i + 1 < pattern.Length) sb.Append(Regex.Escape(pattern[++i].ToString()));
                    else if (c == '%') sb.Append(".*");
                    else if (c == '_') sb.Append('.');
                    else sb.Append(Regex.Escape(c.ToString()));
                }
                regex = new Regex(sb.Append('$').ToString(), RegexOptions.Singleline);
            }
            public override object Eval(Func<string, object> lookup)
            {
                string s = a.Eval(lookup) as string;
                if (s == null) return null;
                return regex.IsMatch(s) != not;
            }
        }

        sealed class In : Node
        {
            readonly Node a; readonly List<string> values; readonly bool not;
            public In(Node a, List<string> values, bool not) { this.a = a; this.values = values; this.not = not; }
            public override object Eval(Func<string, object> lookup)
            {
                string s = a.Eval(lookup) as string;
                if (s == null) return null;
                return values.Contains(s) != not;
            }
        }

        sealed class Between : Node
        {
            readonly Node a, lo, hi; readonly bool not;
            public Between(Node a, Node lo, Node hi, bool not) { this.a = a; this.lo = lo; this.hi = hi; this.not = not; }
            public override object Eval(Func<string, object> lookup)
            {
                object v = a.Eval(lookup);
                object r1 = Apply(">=", v, lo.Eval(lookup)), r2 = Apply("<=", v, hi.Eval(lookup));
                if (!(r1 is bool) || !(r2 is bool)) return null;
                return ((bool)r1 && (bool)r2) != not;
            }
        }

        sealed class IsNull : Node
        {
            readonly Node a; readonly bool not;
            public IsNull(Node a, bool not) { this.a = a; this.not = not; }
            public override object Eval(Func<string, object> lookup) { return (a.Eval(lookup) == null) != not; }
        }

        readonly Node root;
        public readonly string Text;

        Selector(string text, Node root) { Text = text; this.root = root; }

        /// <summary>Parses a selection string; null or blank selects everything. Throws FormatException on bad syntax.</summary>
        public static Selector Parse(string text)
        {
            if (text == null || text.Trim().Length == 0) return null;
            var p = new Parser(text);
            Node n = p.ParseOr();
            if (p.Peek().Kind != TokKind.End) throw new FormatException("unexpected " + p.Peek().Text);
            return new Selector(text, n);
        }

        /// <summary>True only when the condition is true (false and unknown do not select).</summary>
        public bool Matches(Func<string, object> lookup)
        {
            object v;
            try { v = root.Eval(lookup); }
            catch (Exception) { return false; }
            return v is bool && (bool)v;
        }

        static bool IsNumber(object v) { return v is long || v is double; }

        static object Normalize(object v)
        {
            if (v is int || v is short || v is sbyte || v is byte) return Convert.ToInt64(v);
            if (v is float) return (double)(float)v;
            return v;
        }

        static object Apply(string op, object x, object y)
        {
            if (x == null || y == null) return null;
            switch (op)
            {
                case "+": case "-": case "*": case "/":
                    if (!IsNumber(x) || !IsNumber(y)) return null;
                    if (x is long && y is long)
                    {
                        long l = (long)x, r = (long)y;
                        if (op == "+") return l + r;
                        if (op == "-") return l - r;
                        if (op == "*") return l * r;
                        if (r == 0) return null;
                        return l / r;
                    }
                    double dl = Convert.ToDouble(x), dr = Convert.ToDouble(y);
                    if (op == "+") return dl + dr;
                    if (op == "-") return dl - dr;
                    if (op == "*") return dl * dr;
                    return dl / dr;
            }
            int cmp;
            if (IsNumber(x) && IsNumber(y)) cmp = Convert.ToDouble(x).CompareTo(Convert.ToDouble(y));
            else if (x is string && y is string)
            {
                if (op != "=" && op != "<>") return null;
                cmp = string.CompareOrdinal((string)x, (string)y);
            }
            else if (x is bool && y is bool)
            {
                if (op != "=" && op != "<>") return null;
                cmp = ((bool)x == (bool)y) ? 0 : 1;
            }
            else return null;
            switch (op)
            {
                case "=": return cmp == 0;
                case "<>": return cmp != 0;
                case "<": return cmp < 0;
                case ">": return cmp > 0;
                case "<=": return cmp <= 0;
                case ">=": return cmp >= 0;
            }
            return null;
        }

        enum TokKind { End, Ident, Keyword, String, Number, Op }

        struct Token { public TokKind Kind; public string Text; public object Value; }

        sealed class Parser
        {
            static readonly HashSet<string> keywords = new HashSet<string>
                { "AND", "OR", "NOT", "LIKE", "ESCAPE", "IN", "BETWEEN", "IS", "NULL", "TRUE", "FALSE" };
            readonly List<Token> tokens = new List<Token>();
            int pos;

            public Parser(string s)
            {
                int i = 0;
                while (i < s.Length)
                {
                    char c = s[i];
                    if (char.IsWhiteSpace(c)) { i++; continue; }
                    if (c == '\'')
                    {
                        var sb = new StringBuilder();
                        i++;
                        while (true)
                        {
                            if (i >= s.Length) throw new FormatException("unterminated string");
                            if (s[i] == '\'')
                            {
                                if (i + 1 < s.Length && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                                i++;
                                break;
                            }
                            sb.Append(s[i++]);
                        }
                        tokens.Add(new Token { Kind = TokKind.String, Text = sb.ToString(), Value = sb.ToString() });
                        continue;
                    }
                    if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
                    {
                        int start = i;
                        bool real = false;
                        if (c == '0' && i + 1 < s.Length && (s[i + 1] == 'x' || s[i + 1] == 'X'))
                        {
                            i += 2;
                            while (i < s.Length && Uri.IsHexDigit(s[i])) i++;
                            tokens.Add(new Token { Kind = TokKind.Number, Text = s.Substring(start, i - start),
                                                   Value = Convert.ToInt64(s.Substring(start + 2, i - start - 2), 16) });
                            continue;
                        }
                        while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) { if (s[i] == '.') real = true; i++; }
                        if (i < s.Length && (s[i] == 'e' || s[i] == 'E'))
                        {
                            real = true; i++;
                            if (i < s.Length && (s[i] == '+' || s[i] == '-')) i++;
                            while (i < s.Length && char.IsDigit(s[i])) i++;
                        }
                        string num = s.Substring(start, i - start);
                        if (i < s.Length && (s[i] == 'l' || s[i] == 'L')) i++;
                        else if (i < s.Length && (s[i] == 'f' || s[i] == 'F' || s[i] == 'd' || s[i] == 'D')) { real = true; i++; }
                        tokens.Add(new Token { Kind = TokKind.Number, Text = num,
                                               Value = real ? (object)double.Parse(num, CultureInfo.InvariantCulture) : long.Parse(num, CultureInfo.InvariantCulture) });
                        continue;
                    }
                    if (char.IsLetter(c) || c == '_' || c == '$')
                    {
                        int start = i;
                        while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '$' || s[i] == '.')) i++;
                        string word = s.Substring(start, i - start);
                        string upper = word.ToUpperInvariant();
                        if (keywords.Contains(upper)) tokens.Add(new Token { Kind = TokKind.Keyword, Text = upper });
                        else tokens.Add(new Token { Kind = TokKind.Ident, Text = word });
                        continue;
                    }
                    string two = i + 1 < s.Length ? s.Substring(i, 2) : null;
                    if (two == "<>" || two == "<=" || two == ">=" || two == "!=")
                    {
                        tokens.Add(new Token { Kind = TokKind.Op, Text = two == "!=" ? "<>" : two });
                        i += 2;
                        continue;
                    }
                    if ("=<>+-*/(),".IndexOf(c) >= 0) { tokens.Add(new Token { Kind = TokKind.Op, Text = c.ToString() }); i++; continue; }
                    throw new FormatException("unexpected character " + c);
                }
                tokens.Add(new Token { Kind = TokKind.End, Text = "" });
            }

            public Token Peek() { return tokens[pos]; }
            Token Next() { return tokens[pos++]; }
            bool IsKeyword(string k) { return Peek().Kind == TokKind.Keyword && Peek().Text == k; }
            bool IsOp(string o) { return Peek().Kind == TokKind.Op && Peek().Text == o; }

            void Expect(TokKind kind, string text)
            {
                Token t = Next();
                if (t.Kind != kind || (text != null && t.Text != text)) throw new FormatException("expected " + text + " at " + t.Text);
            }

            public Node ParseOr()
            {
                Node n = ParseAnd();
                while (IsKeyword("OR")) { Next(); n = new Binary("OR", n, ParseAnd()); }
                return n;
            }

            Node ParseAnd()
            {
                Node n = ParseNot();
                while (IsKeyword("AND")) { Next(); n = new Binary("AND", n, ParseNot()); }
                return n;
            }

            Node ParseNot()
            {
                if (IsKeyword("NOT")) { Next(); return new Unary("NOT", ParseNot()); }
                return ParsePredicate();
            }

            Node ParsePredicate()
            {
                Node a = ParseSum();
                if (Peek().Kind == TokKind.Op && (IsOp("=") || IsOp("<>") || IsOp("<") || IsOp(">") || IsOp("<=") || IsOp(">=")))
                {
                    string op = Next().Text;
                    return new Binary(op, a, ParseSum());
                }
                bool not = false;
                if (IsKeyword("NOT")) { Next(); not = true; }
                if (IsKeyword("LIKE"))
                {
                    Next();
                    Token pat = Next();
                    if (pat.Kind != TokKind.String) throw new FormatException("LIKE needs a string");
                    string esc = null;
                    if (IsKeyword("ESCAPE"))
                    {
                        Next();
                        Token e = Next();
                        if (e.Kind != TokKind.String || e.Text.Length != 1) throw new FormatException("ESCAPE needs one character");
                        esc = e.Text;
                    }
                    return new Like(a, pat.Text, esc, not);
                }
                if (IsKeyword("IN"))
                {
                    Next();
                    Expect(TokKind.Op, "(");
                    var values = new List<string>();
                    while (true)
                    {
                        Token v = Next();
                        if (v.Kind != TokKind.String) throw new FormatException("IN needs strings");
                        values.Add(v.Text);
                        if (IsOp(",")) { Next(); continue; }
                        Expect(TokKind.Op, ")");
                        break;
                    }
                    return new In(a, values, not);
                }
                if (IsKeyword("BETWEEN"))
                {
                    Next();
                    Node lo = ParseSum();
                    Expect(TokKind.Keyword, "AND");
                    return new Between(a, lo, ParseSum(), not);
                }
                if (not) throw new FormatException("NOT needs LIKE, IN or BETWEEN");
                if (IsKeyword("IS"))
                {
                    Next();
                    bool isNot = false;
                    if (IsKeyword("NOT")) { Next(); isNot = true; }
                    Expect(TokKind.Keyword, "NULL");
                    return new IsNull(a, isNot);
                }
                return a;
            }

            Node ParseSum()
            {
                Node n = ParseProduct();
                while (IsOp("+") || IsOp("-")) { string op = Next().Text; n = new Binary(op, n, ParseProduct()); }
                return n;
            }

            Node ParseProduct()
            {
                Node n = ParseUnary();
                while (IsOp("*") || IsOp("/")) { string op = Next().Text; n = new Binary(op, n, ParseUnary()); }
                return n;
            }

            Node ParseUnary()
            {
                if (IsOp("+") || IsOp("-")) { string op = Next().Text; return new Unary(op, ParseUnary()); }
                return ParsePrimary();
            }

            Node ParsePrimary()
            {
                Token t = Next();
                switch (t.Kind)
                {
                    case TokKind.String: return new Literal(t.Value);
                    case TokKind.Number: return new Literal(t.Value);
                    case TokKind.Ident: return new Ident(t.Text);
                    case TokKind.Keyword:
                        if (t.Text == "TRUE") return new Literal(true);
                        if (t.Text == "FALSE") return new Literal(false);
                        break;
                    case TokKind.Op:
                        if (t.Text == "(")
                        {
                            Node n = ParseOr();
                            Expect(TokKind.Op, ")");
                            return n;
                        }
                        break;
                }
                throw new FormatException("unexpected " + t.Text);
            }
        }
    }
}
