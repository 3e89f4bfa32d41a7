// Stand-in for the product's recalculate service (POST <host>:3003/recalculate, reached by the
// tray program's RestClient): takes a grid of cells as a JSON array of rows (or {"cells":[...]}),
// where a text starting with "=" is a formula (numbers, A1 references, + - * /, parentheses,
// SUM(A1:B2)), and answers the grid with every formula replaced by its value.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BELLERO.Stubs.Server
{
    public class Recalc
    {
        readonly JArray grid;
        readonly Dictionary<string, JToken> done = new Dictionary<string, JToken>();
        readonly HashSet<string> busy = new HashSet<string>();
        string text;
        int pos;

        Recalc(JArray grid) { this.grid = grid; }

        public static string Run(string body)
        {
            JToken t;
            try { t = JToken.Parse(body ?? ""); }
            catch (JsonException) { throw new HttpError(400, "body is not JSON"); }
            JArray grid = t as JArray ?? (t as JObject)?["cells"] as JArray;
            if (grid == null)
                throw new HttpError(400, "expected a JSON array of rows");
            Recalc calc = new Recalc(grid);
            JArray result = new JArray();
            for (int r = 0; r < grid.Count; r++)
            {
                JArray row = new JArray();
                for (int c = 0; c < ((grid[r] as JArray)?.Count ?? 0); c++)
                    row.Add(calc.Cell(r, c));
                result.Add(row);
            }
            return result.ToString(Formatting.None);
        }

        JToken Cell(int r, int c)
        {
            string key = r + "," + c;
            if (done.TryGetValue(key, out JToken v)) return v;
            JToken raw = r < grid.Count && grid[r] is JArray row && c < row.Count ? row[c] : null;
            if (raw == null || raw.Type != JTokenType.String || !((string)raw).StartsWith("="))
                return done[key] = raw ?? JValue.CreateNull();
            if (!busy.Add(key)) return "#CYCLE";
            string saveText = text; int savePos = pos;
            try
            {
                text = ((string)raw).Substring(1).Replace(" ", "").ToUpperInvariant();
                pos = 0;
                double d = Expr();
                if (pos != text.Length) throw new FormatException();
                v = double.IsInfinity(d) || double.IsNaN(d) ? (JToken)"#DIV/0" : d;
            }
            catch (Exception) { v = "#ERR"; }
            text = saveText; pos = savePos;
            busy.Remove(key);
            return done[key] = v;
        }

        double Value(int r, int c)
        {
            JToken v = Cell(r, c);
            if (v.Type == JTokenType.Integer || v.Type == JTokenType.Float) return (double)v;
            if (v.Type == JTokenType.Null || (string)v == "") return 0;
            return double.Parse((string)v, CultureInfo.InvariantCulture);
        }

        double Expr()
        {
            double v = Term();
            while (pos < text.Length && (text[pos] == '+' || text[pos] == '-'))
                v = text[pos++] == '+' ? v + Term() : v - Term();
            return v;
        }

        double Term()
        {
            double v = Factor();
            while (pos < text.Length && (text[pos] == '*' || text[pos] == '/'))
                v = text[pos++] == '*' ? v * Factor() : v / Factor();
            return v;
        }

        double Factor()
        {
            if (text[pos] == '-') { pos++; return -Factor(); }
            if (text[pos] == '(') { pos++; double v = Expr(); Expect(')'); return v; }
            if (text.Substring(pos).StartsWith("SUM("))
            {
                pos += 4;
                int[] a = Ref(); Expect(':'); int[] b = Ref(); Expect(')');
                double sum = 0;
                for (int r = Math.Min(a[0], b[0]); r <= Math.Max(a[0], b[0]); r++)
                    for (int c = Math.Min(a[1], b[1]); c <= Math.Max(a[1], b[1]); c++)
                        sum += Value(r, c);
                return sum;
            }
            if (char.IsLetter(text[pos])) { int[] cell = Ref(); return Value(cell[0], cell[1]); }
            int start = pos;
            while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.')) pos++;
            return double.Parse(text.Substring(start, pos - start), CultureInfo.InvariantCulture);
        }

        int[] Ref()
        {
            int col = 0, row = 0, start = pos;
            while (pos < text.Length && char.IsLetter(text[pos])) col = col * 26 + (text[pos++] - 'A' + 1);
            while (pos < text.Length && char.IsDigit(text[pos])) row = row * 10 + (text[pos++] - '0');
            if (col == 0 || row == 0) throw new FormatException("bad reference at " + start);
            return new[] { row - 1, col - 1 };
        }

        void Expect(char ch)
        {
            if (pos >= text.Length || text[pos] != ch) throw new FormatException("expected " + ch);
            pos++;
        }
    }
}
