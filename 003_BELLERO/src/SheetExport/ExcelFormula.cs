using System;
using System.Collections.Generic;
using System.Text;
using BELLERO.Client;

namespace SheetExport
{
    /// <summary>
    /// One token of a formula. startIndex is the offset of the token's first character in the
    /// formula text, counting the leading '='.
    /// </summary>
    internal class ExcelFormulaToken
    {
        public string Value;
        public ExcelFormulaTokenType Type;
        public ExcelFormulaTokenSubtype Subtype;
        public int startIndex;

        public ExcelFormulaToken(string value, ExcelFormulaTokenType type, ExcelFormulaTokenSubtype subtype, int startIndex)
        {
            this.Value = value;
            this.Type = type;
            this.Subtype = subtype;
            this.startIndex = startIndex;
        }
    }

    /// <summary>
    /// Splits a formula ("=..." text) into operands, functions, subexpressions, arguments and
    /// operators. Text that does not start with '=' gives no tokens. Whitespace tokens are
    /// dropped after being used to find intersections.
    /// </summary>
    internal class ExcelFormula
    {
        private readonly List<ExcelFormulaToken> tokens = new List<ExcelFormulaToken>();

        public ExcelFormula(string formula)
        {
            if (formula != null && formula.Length > 1 && formula[0] == '=')
            {
                Parse(formula);
            }
        }

        public int Count
        {
            get { return tokens.Count; }
        }

        public ExcelFormulaToken this[int index]
        {
            get { return tokens[index]; }
        }

        private static readonly string[] Errors = { "#NULL!", "#DIV/0!", "#VALUE!", "#REF!", "#NAME?", "#NUM!", "#N/A" };

        private void Parse(string formula)
        {
            List<ExcelFormulaToken> raw = new List<ExcelFormulaToken>();
            Stack<ExcelFormulaToken> open = new Stack<ExcelFormulaToken>();
            StringBuilder value = new StringBuilder();
            int valueStart = 1;
            bool inString = false, inPath = false, inRange = false, inError = false;
            int i = 1;

            Action<int> flush = delegate (int at)
            {
                if (value.Length > 0)
                {
                    raw.Add(new ExcelFormulaToken(value.ToString(), ExcelFormulaTokenType.Operand, ExcelFormulaTokenSubtype.Nothing, valueStart));
                    value.Length = 0;
                }
                valueStart = at + 1;
            };
            Action<char> append = delegate (char c)
            {
                if (value.Length == 0)
                {
                    valueStart = i;
                }
                value.Append(c);
            };

            while (i < formula.Length)
            {
                char c = formula[i];
                if (inString)
                {
                    if (c == '"')
                    {
                        if (i + 1 < formula.Length && formula[i + 1] == '"')
                        {
                            value.Append("\"\"");
                            i += 2;
                            continue;
                        }
                        inString = false;
                        value.Append(c);
                        raw.Add(new ExcelFormulaToken(value.ToString(), ExcelFormulaTokenType.Operand, ExcelFormulaTokenSubtype.Text, valueStart));
                        value.Length = 0;
                    }
                    else
                    {
                        value.Append(c);
                    }
                    i++;
                    continue;
                }
                if (inPath)
                {
                    if (c == '\'' && i + 1 < formula.Length && formula[i + 1] == '\'')
                    {
                        value.Append("''");
                        i += 2;
                        continue;
                    }
                    if (c == '\'')
                    {
                        inPath = false;
                    }
                    value.Append(c);
                    i++;
                    continue;
                }
                if (inRange)
                {
                    if (c == ']')
                    {
                        inRange = false;
                    }
                    value.Append(c);
                    i++;
                    continue;
                }
                if (inError)
                {
                    value.Append(c);
                    i++;
                    if (Array.IndexOf(Errors, value.ToString()) >= 0)
                    {
                        inError = false;
                        raw.Add(new ExcelFormulaToken(value.ToString(), ExcelFormulaTokenType.Operand, ExcelFormulaTokenSubtype.Error, valueStart));
                        value.Length = 0;
                    }
                    continue;
                }
                // A sign right after an exponent belongs to the number, as in 1.5E+3.
                if ((c == '+' || c == '-') && value.Length > 1 && char.ToUpper(value[value.Length - 1]) == 'E' && IsNumberStart(value.ToString(0, value.Length - 1)))
                {
                    value.Append(c);
                    i++;
                    continue;
                }
                switch (c)
                {
                    case '"':
                        flush(i - 1);
                        valueStart = i;
                        value.Append(c);
                        inString = true;
                        break;
                    case '\'':
                        append(c);
                        inPath = true;
                        break;
                    case '[':
                        append(c);
                        inRange = true;
                        break;
                    case '#':
                        flush(i - 1);
                        valueStart = i;
                        value.Append(c);
                        inError = true;
                        break;
                    case '{':
                        flush(i);
                        ExcelFormulaToken array = new ExcelFormulaToken("ARRAY", ExcelFormulaTokenType.Function, ExcelFormulaTokenSubtype.Start, i);
                        raw.Add(array);
                        open.Push(array);
                        break;
                    case '}':
                        flush(i);
                        raw.Add(new ExcelFormulaToken("", ExcelFormulaTokenType.Function, ExcelFormulaTokenSubtype.Stop, i));
                        if (open.Count > 0) open.Pop();
                        break;
                    case ';':
                        flush(i);
                        raw.Add(new ExcelFormulaToken(";", ExcelFormulaTokenType.Argument, ExcelFormulaTokenSubtype.Nothing, i));
                        break;
                    case ' ':
                    case '\n':
                        flush(i);
                        int start = i;
                        while (i + 1 < formula.Length && (formula[i + 1] == ' ' || formula[i + 1] == '\n')) i++;
                        raw.Add(new ExcelFormulaToken(formula.Substring(start, i - start + 1), ExcelFormulaTokenType.Whitespace, ExcelFormulaTokenSubtype.Nothing, start));
                        valueStart = i + 1;
                        break;
                    case '(':
                        if (value.Length > 0)
                        {
                            ExcelFormulaToken function = new ExcelFormulaToken(value.ToString(), ExcelFormulaTokenType.Function, ExcelFormulaTokenSubtype.Start, valueStart);
                            value.Length = 0;
                            raw.Add(function);
                            open.Push(function);
                        }
                        else
                        {
                            ExcelFormulaToken sub = new ExcelFormulaToken("", ExcelFormulaTokenType.Subexpression, ExcelFormulaTokenSubtype.Start, i);
                            raw.Add(sub);
                            open.Push(sub);
                        }
                        valueStart = i + 1;
                        break;
                    case ',':
                        flush(i);
                        if (open.Count > 0 && open.Peek().Type == ExcelFormulaTokenType.Function)
                        {
                            raw.Add(new ExcelFormulaToken(",", ExcelFormulaTokenType.Argument, ExcelFormulaTokenSubtype.Nothing, i));
                        }
                        else
                        {
                            raw.Add(new ExcelFormulaToken(",", ExcelFormulaTokenType.OperatorInfix, ExcelFormulaTokenSubtype.Union, i));
                        }
                        break;
                    case ')':
                        flush(i);
                        ExcelFormulaTokenType closing = open.Count > 0 ? open.Pop().Type : ExcelFormulaTokenType.Subexpression;
                        raw.Add(new ExcelFormulaToken("", closing, ExcelFormulaTokenSubtype.Stop, i));
                        break;
                    case '>':
                    case '<':
                        flush(i - 1);
                        if (i + 1 < formula.Length && (formula[i + 1] == '=' || (c == '<' && formula[i + 1] == '>')))
                        {
                            raw.Add(new ExcelFormulaToken(formula.Substring(i, 2), ExcelFormulaTokenType.OperatorInfix, ExcelFormulaTokenSubtype.Logical, i));
                            i++;
                        }
                        else
                        {
                            raw.Add(new ExcelFormulaToken(c.ToString(), ExcelFormulaTokenType.OperatorInfix, ExcelFormulaTokenSubtype.Logical, i));
                        }
                        valueStart = i + 1;
                        break;
                    case '+':
                    case '-':
                    case '*':
                    case '/':
                    case '^':
                    case '&':
                    case '=':
                        flush(i);
                        raw.Add(new ExcelFormulaToken(c.ToString(), ExcelFormulaTokenType.OperatorInfix, ExcelFormulaTokenSubtype.Nothing, i));
                        break;
                    case '%':
                        flush(i);
                        raw.Add(new ExcelFormulaToken("%", ExcelFormulaTokenType.OperatorPostfix, ExcelFormulaTokenSubtype.Nothing, i));
                        break;
                    default:
                        append(c);
                        break;
                }
                i++;
            }
            if (value.Length > 0)
            {
                raw.Add(new ExcelFormulaToken(value.ToString(), ExcelFormulaTokenType.Operand, inString ? ExcelFormulaTokenSubtype.Text : ExcelFormulaTokenSubtype.Nothing, valueStart));
            }
            Classify(raw);
        }

        private static bool IsNumberStart(string text)
        {
            double d;
            return double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d);
        }

        /// <summary>
        /// Whitespace between two operands (or closing and opening parts) is the intersection
        /// operator; other whitespace is dropped. Then signs become prefix operators where no
        /// operand precedes them, infix operators get their kind, and operands are told apart as
        /// number, logical or range.
        /// </summary>
        private void Classify(List<ExcelFormulaToken> raw)
        {
            for (int k = 0; k < raw.Count; k++)
            {
                ExcelFormulaToken t = raw[k];
                if (t.Type == ExcelFormulaTokenType.Whitespace)
                {
                    ExcelFormulaToken prev = tokens.Count > 0 ? tokens[tokens.Count - 1] : null;
                    ExcelFormulaToken next = k + 1 < raw.Count ? raw[k + 1] : null;
                    if (prev != null && next != null && EndsOperand(prev) && BeginsOperand(next))
                    {
                        tokens.Add(new ExcelFormulaToken("", ExcelFormulaTokenType.OperatorInfix, ExcelFormulaTokenSubtype.Intersection, t.startIndex));
                    }
                    continue;
                }
                tokens.Add(t);
            }
            for (int k = 0; k < tokens.Count; k++)
            {
                ExcelFormulaToken t = tokens[k];
                ExcelFormulaToken prev = k > 0 ? tokens[k - 1] : null;
                if (t.Type == ExcelFormulaTokenType.OperatorInfix && (t.Value == "-" || t.Value == "+"))
                {
                    if (prev == null || !EndsOperand(prev))
                    {
                        t.Type = ExcelFormulaTokenType.OperatorPrefix;
                        t.Subtype = ExcelFormulaTokenSubtype.Math;
                    }
                    else
                    {
                        t.Subtype = ExcelFormulaTokenSubtype.Math;
                    }
                }
                else if (t.Type == ExcelFormulaTokenType.OperatorInfix && t.Subtype == ExcelFormulaTokenSubtype.Nothing)
                {
                    if (t.Value == "&")
                        t.Subtype = ExcelFormulaTokenSubtype.Concatenation;
                    else if (t.Value == "=")
                        t.Subtype = ExcelFormulaTokenSubtype.Logical;
                    else
                        t.Subtype = ExcelFormulaTokenSubtype.Math;
                }
                else if (t.Type == ExcelFormulaTokenType.Operand && t.Subtype == ExcelFormulaTokenSubtype.Nothing)
                {
                    double d;
                    if (double.TryParse(t.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d))
                        t.Subtype = ExcelFormulaTokenSubtype.Number;
                    else if (t.Value == "TRUE" || t.Value == "FALSE")
                        t.Subtype = ExcelFormulaTokenSubtype.Logical;
                    else
                        t.Subtype = ExcelFormulaTokenSubtype.Range;
                }
                else if (t.Type == ExcelFormulaTokenType.Function && t.Value.StartsWith("@"))
                {
                    t.Value = t.Value.Substring(1);
                }
            }
        }

        private static bool EndsOperand(ExcelFormulaToken t)
        {
            return t.Type == ExcelFormulaTokenType.Operand || t.Type == ExcelFormulaTokenType.OperatorPostfix ||
                ((t.Type == ExcelFormulaTokenType.Function || t.Type == ExcelFormulaTokenType.Subexpression) && t.Subtype == ExcelFormulaTokenSubtype.Stop);
        }

        private static bool BeginsOperand(ExcelFormulaToken t)
        {
            return t.Type == ExcelFormulaTokenType.Operand ||
                ((t.Type == ExcelFormulaTokenType.Function || t.Type == ExcelFormulaTokenType.Subexpression) && t.Subtype == ExcelFormulaTokenSubtype.Start);
        }
    }
}
