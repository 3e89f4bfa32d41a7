// Stand-in for Excel's formula handling in the in-memory Excel (see README, stubs): finds A1
// references, shifts relative ones when cells are copied, and evaluates plain arithmetic,
// references, SUM and defined names. Anything else evaluates to #NAME?.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace NetOffice.ExcelApi
{
    internal static class Formulas
    {
        static readonly Regex Ref = new Regex(
            @"(?<![\w\.\$])(?:(?<sheet>'(?:[^']|'')+'|[A-Za-z_][\w\.]*)!)?(?<a>\$?[A-Za-z]{1,3}\$?\d+)(?::(?<b>\$?[A-Za-z]{1,3}\$?\d+))?(?![\w\(])");

        // Parts of a formula outside string literals.
        static IEnumerable<Match> RefMatches(string f)
        {
            var quoted = new List<KeyValuePair<int, int>>();
            for (int i = f.IndexOf('"'); i >= 0;)
            {
                int j = f.IndexOf('"', i + 1);
                if (j < 0) j = f.Length;
                quoted.Add(new KeyValuePair<int, int>(i, j));
                i = j + 1 < f.Length ? f.IndexOf('"', j + 1) : -1;
            }
            return Ref.Matches(f).Cast<Match>().Where(m => !quoted.Any(q => m.Index > q.Key && m.Index < q.Value));
        }

        public static IEnumerable<KeyValuePair<string, Area>> References(string formula)
        {
            foreach (Match m in RefMatches(formula))
            {
                string sheet;
                Addr.SplitSheet(m.Value, out sheet);
                string body = m.Groups["a"].Value + (m.Groups["b"].Success ? ":" + m.Groups["b"].Value : "");
                var a = Addr.ParseArea(body);
                if (a.HasValue) yield return new KeyValuePair<string, Area>(sheet, a.Value);
            }
        }

        /// <summary>Moves the relative parts of every reference by (dr, dc), as a copy does.</summary>
        public static string Shift(string formula, int dr, int dc)
        {
            var ms = RefMatches(formula).ToList();
            for (int k = ms.Count - 1; k >= 0; k--)
            {
                Match m = ms[k];
                foreach (string g in new[] { "b", "a" })
                {
                    var grp = m.Groups[g];
                    if (!grp.Success) continue;
                    formula = formula.Substring(0, grp.Index) + ShiftCell(grp.Value, dr, dc) + formula.Substring(grp.Index + grp.Length);
                }
            }
            return formula;
        }

        /// <summary>Rewrites the references to targetSheet (formulaSheet when unqualified) through map,
        /// keeping their $ marks; a reference map drops becomes #REF!.</summary>
        public static string Adjust(string formula, string formulaSheet, string targetSheet, Func<Area, Area?> map)
        {
            var ms = RefMatches(formula).ToList();
            for (int k = ms.Count - 1; k >= 0; k--)
            {
                Match m = ms[k];
                string sheet;
                Addr.SplitSheet(m.Value, out sheet);
                if (!string.Equals(sheet ?? formulaSheet, targetSheet, StringComparison.OrdinalIgnoreCase)) continue;
                var ga = m.Groups["a"]; var gb = m.Groups["b"];
                var area = Addr.ParseArea(ga.Value + (gb.Success ? ":" + gb.Value : ""));
                if (!area.HasValue) continue;
                var moved = map(area.Value);
                string text = moved == null ? "#REF!" : ShiftCell(ga.Value, moved.Value.R1 - area.Value.R1, moved.Value.C1 - area.Value.C1, true)
                    + (gb.Success ? ":" + ShiftCell(gb.Value, moved.Value.R2 - area.Value.R2, moved.Value.C2 - area.Value.C2, true) : "");
                int start = moved == null && m.Value.Contains("!") ? m.Index : ga.Index;
                int end = (gb.Success ? gb.Index + gb.Length : ga.Index + ga.Length);
                formula = formula.Substring(0, start) + text + formula.Substring(end);
            }
            return formula;
        }

        static string ShiftCell(string cell, int dr, int dc, bool evenAbsolute = false)
        {
            var m = Regex.Match(cell, @"^(\$?)([A-Za-z]+)(\$?)(\d+)$");
            int col = 0;
            foreach (char ch in m.Groups[2].Value.ToUpperInvariant()) col = col * 26 + ch - 'A' + 1;
            int row = int.Parse(m.Groups[4].Value);
            if (evenAbsolute || m.Groups[1].Value == "") col += dc;
            if (evenAbsolute || m.Groups[3].Value == "") row += dr;
            // Only the lower edge gives #REF! here. Excel also gives #REF! when a shifted
            // reference passes row 1048576 or column XFD, but this stub writes the out-of-range
            // address, such as A1048577.
            if (col < 1 || row < 1) return "#REF!";
            return m.Groups[1].Value + Addr.Col(col) + m.Groups[3].Value + row;
        }

        // ---- evaluation ----

        public static object Evaluate(string formula, Worksheet ws, int depth = 0)
        {
            if (depth > 50) return Worksheet.ErrValue;
            var p = new Parser(formula.TrimStart('='), ws, depth);
            try
            {
                object v = p.Expr();
                // Comparison operators (=, <, >, <>), ^ and % are not parsed, so a formula such as
                // =A1>2 stops short of the end and yields #NAME? here, where Excel evaluates it.
                if (p.pos < p.s.Length) return Worksheet.ErrName;
                return v;
            }
            catch (FormatException) { return Worksheet.ErrName; }
        }

        /// <summary>Resolves a pure reference or defined name to a Range; null when the text is not one.</summary>
        public static Range ResolveRange(string text, Worksheet ws)
        {
            text = text.Trim().TrimStart('=').Trim();
            string sheetName;
            string body = Addr.SplitSheet(text, out sheetName);
            Worksheet target = ws;
            if (sheetName != null)
            {
                target = ws.workbook.sheets.OfType<Worksheet>().FirstOrDefault(s => string.Equals(s.Name, sheetName, StringComparison.OrdinalIgnoreCase));
                if (target == null) return null;
            }
            var areas = new List<Area>();
            foreach (string part in body.Split(','))
            {
                var a = Addr.ParseArea(part);
                if (!a.HasValue) { areas = null; break; }
                areas.Add(a.Value);
            }
            if (areas != null && areas.Count > 0) return new Range(target, areas);
            if (sheetName == null)
            {
                Name n = ws.workbook.FindName(body, ws);
                if (n != null && n.RefersTo is string) return ResolveRange((string)n.RefersTo, ws);
            }
            return null;
        }

        class Parser
        {
            public readonly string s; public int pos; readonly Worksheet ws; readonly int depth;
            public Parser(string s, Worksheet ws, int depth) { this.s = s; this.ws = ws; this.depth = depth; }

            void Skip() { while (pos < s.Length && s[pos] == ' ') pos++; }
            bool Eat(string t) { Skip(); if (string.CompareOrdinal(s, pos, t, 0, t.Length) == 0) { pos += t.Length; return true; } return false; }

            public object Expr()
            {
                object l = Sum();
                while (Eat("&")) l = Addr.Text(Scalar(l)) + Addr.Text(Scalar(Sum()));
                return l;
            }

            object Sum()
            {
                object l = Term();
                while (true)
                {
                    if (Eat("+")) l = Arith(l, Term(), (a, b) => a + b);
                    else if (Eat("-")) l = Arith(l, Term(), (a, b) => a - b);
                    else return l;
                }
            }

            object Term()
            {
                object l = Unary();
                while (true)
                {
                    if (Eat("*")) l = Arith(l, Unary(), (a, b) => a * b);
                    else if (Eat("/")) l = Arith(l, Unary(), (a, b) => b == 0 ? double.NaN : a / b);
                    else return l;
                }
            }

            object Unary() { return Eat("-") ? Arith(0.0, Unary(), (a, b) => a - b) : Eat("+") ? Unary() : Atom(); }

            object Atom()
            {
                Skip();
                if (pos >= s.Length) throw new FormatException();
                if (Eat("(")) { object v = Expr(); if (!Eat(")")) throw new FormatException(); return v; }
                if (s[pos] == '"')
                {
                    int end = pos + 1; var sb = new System.Text.StringBuilder();
                    while (end < s.Length) { if (s[end] == '"') { if (end + 1 < s.Length && s[end + 1] == '"') { sb.Append('"'); end += 2; continue; } break; } sb.Append(s[end++]); }
                    pos = end + 1; return sb.ToString();
                }
                // A number must start with a digit, so =.5 falls through to a FormatException and
                // #NAME? in this stub, whereas Excel reads it as 0.5.
                var num = Regex.Match(s.Substring(pos), @"^\d+(\.\d+)?([eE][-+]?\d+)?");
                if (num.Success) { pos += num.Length; return double.Parse(num.Value, CultureInfo.InvariantCulture); }
                var fn = Regex.Match(s.Substring(pos), @"^([A-Za-z][\w\.]*)\(");
                if (fn.Success)
                {
                    pos += fn.Length;
                    var args = new List<object>();
                    if (!Eat(")")) { do args.Add(Expr()); while (Eat(",")); if (!Eat(")")) throw new FormatException(); }
                    // Every function other than SUM gives #NAME? here, after its arguments are
                    // parsed. Excel evaluates its built-in functions.
                    if (fn.Groups[1].Value.ToUpperInvariant() != "SUM") return Worksheet.ErrName;
                    double sum = 0;
                    foreach (object a in args)
                        foreach (object v in Values(a)) if (v is int) return v; else if (v is double) sum += (double)v;
                    return sum;
                }
                // The match is case-sensitive, so true or False fall through to name lookup and
                // give #NAME? in this stub. Excel accepts the logical constants in any case.
                if (Eat("TRUE")) return true;
                if (Eat("FALSE")) return false;
                var rf = Regex.Match(s.Substring(pos), @"^(('(?:[^']|'')+'|[A-Za-z_][\w\.]*)!)?\$?[A-Za-z]{1,3}\$?\d+(:\$?[A-Za-z]{1,3}\$?\d+)?|^[A-Za-z_][\w\.]*");
                if (!rf.Success) throw new FormatException();
                pos += rf.Length;
                Range r = ResolveRange(rf.Value, ws);
                if (r == null)
                {
                    Name n = ws.workbook.FindName(rf.Value, ws);
                    return n != null && n.RefersTo is string ? Evaluate((string)n.RefersTo, ws, depth + 1) : Worksheet.ErrName;
                }
                return r;
            }

            static IEnumerable<object> Values(object a)
            {
                var r = a as Range;
                if (r == null) { yield return a; yield break; }
                foreach (var p in r.CellPositions().Where(p => r.sheet.Get(p.Key, p.Value) != null).ToList()) yield return r.sheet.ValueOf(p.Key, p.Value);
            }

            static object Scalar(object v)
            {
                var r = v as Range;
                return r == null ? v : r.sheet.ValueOf(r.Row, r.Column);
            }

            static object Arith(object l, object r, Func<double, double, double> op)
            {
                l = Scalar(l); r = Scalar(r);
                if (l is int) return l;
                if (r is int) return r;
                double a, b;
                if (!Num(l, out a) || !Num(r, out b)) return Worksheet.ErrValue;
                double res = op(a, b);
                return double.IsNaN(res) ? (object)Worksheet.ErrDiv0 : res;
            }

            static bool Num(object v, out double d)
            {
                d = 0;
                if (v == null) return true;
                if (v is double) { d = (double)v; return true; }
                if (v is bool) { d = (bool)v ? 1 : 0; return true; }
                return double.TryParse(Convert.ToString(v, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
            }
        }
    }
}
