/*
 * Turns formula text that begins with '=' into an ordered list of tokens. Parse reads the text one
 * character at a time after the leading '='. Four flags mark whether it is inside a quoted string,
 * a quoted name, a bracket or an error literal. Operand text gathers in a buffer and becomes an
 * Operand token when a delimiter arrives. A stack of open function, subexpression and array tokens
 * decides what ',' and ')' mean. Classify then sets each plain operand's subtype and copies every
 * token into the list that Count and the indexer read.
 */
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
        /// <summary>
        /// Example: "=A1+2" gives "A1" at 1, "+" at 3 and "2" at 4.
        /// </summary>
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
    /// operators. Text that does not start with '=' gives no tokens; whitespace gives none.
    /// </summary>
    internal class ExcelFormula
    {
        /// <summary>
        /// Filled only by Classify, so it stays empty whenever the constructor skips Parse.
        /// </summary>
        private readonly List<ExcelFormulaToken> tokens = new List<ExcelFormulaToken>();

        public ExcelFormula(string formula)
        {
            // Length > 1 also means "=" on its own gives no tokens.
            if (formula != null && formula.Length > 1 && formula[0] == '=')
            {
                Parse(formula);
            }
        }

        public int Count
        {
            get { return tokens.Count; }
        }

        /// <summary>
        /// Valid indexes run from 0 to Count - 1; any other index makes List throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public ExcelFormulaToken this[int index]
        {
            get { return tokens[index]; }
        }

        /// <summary>
        /// An error literal ends only when the buffer equals one of these exactly and with the same
        /// case. None is a prefix of another, so the first match is the whole literal. If nothing
        /// matches, the rest of the formula stays in the buffer and comes out at the end as one
        /// operand.
        /// </summary>
        private static readonly string[] Errors = { "#NULL!", "#DIV/0!", "#VALUE!", "#REF!", "#NAME?", "#NUM!", "#N/A" };

        private void Parse(string formula)
        {
            List<ExcelFormulaToken> raw = new List<ExcelFormulaToken>();
            Stack<ExcelFormulaToken> open = new Stack<ExcelFormulaToken>();
            StringBuilder value = new StringBuilder();
            // Offset of the first character after '='. append and the string and error cases
            // overwrite it, so it is only a default.
            int valueStart = 1;
            bool inString = false, inPath = false, inRange = false, inError = false;
            int i = 1;

            // Emits any pending operand with its recorded start. The valueStart it sets is
            // replaced by append as soon as the next run of operand text begins.
            Action<int> flush = delegate (int at)
            {
                if (value.Length > 0)
                {
                    raw.Add(new ExcelFormulaToken(value.ToString(), ExcelFormulaTokenType.Operand, ExcelFormulaTokenSubtype.Nothing, valueStart));
                    value.Length = 0;
                }
                valueStart = at + 1;
            };
            // Records the start only on the first character of a run, so "SUM" keeps the offset of
            // 'S'.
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
                // The string token keeps its quotes, and a doubled quote stays doubled. For
                // example ="a""b" gives one Text operand, "a""b" with the outer quotes, starting
                // at 1.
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
                        // Emitted without flush; the next operand's start is set again by append.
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
                // The opening quote was added through append, so text after the closing quote
                // joins the same operand. For example ='My Sheet'!A1 gives one operand, 'My
                // Sheet'!A1, which Classify makes a Range.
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
                // Inside brackets, commas, spaces and operators stay part of the operand. The
                // first ']' ends the mode, so brackets do not nest.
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
                        // Pending text is closed first, so in abc"x" the part abc and the string
                        // become two operands.
                        flush(i - 1);
                        valueStart = i;
                        value.Append(c);
                        inString = true;
                        break;
                    case '\'':
                        // Unlike '"' and '#', the quote goes through append, so text already in
                        // the buffer stays in the same operand.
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
                        // Pushed as a Function so that commas inside braces become Argument
                        // tokens.
                        flush(i);
                        ExcelFormulaToken array = new ExcelFormulaToken("ARRAY", ExcelFormulaTokenType.Function, ExcelFormulaTokenSubtype.Start, i);
                        raw.Add(array);
                        open.Push(array);
                        break;
                    case '}':
                        flush(i);
                        // The Stop is always typed Function, whatever the top of the stack holds;
                        // an unmatched '}' pops nothing.
                        raw.Add(new ExcelFormulaToken("", ExcelFormulaTokenType.Function, ExcelFormulaTokenSubtype.Stop, i));
                        if (open.Count > 0) open.Pop();
                        break;
                    case ';':
                        flush(i);
                        raw.Add(new ExcelFormulaToken(";", ExcelFormulaTokenType.Argument, ExcelFormulaTokenSubtype.Nothing, i));
                        break;
                    // Only space and '\n' separate here; a tab or '\r' goes to default and joins
                    // the operand.
                    case ' ':
                    case '\n':
                        flush(i);
                        break;
                    // A non-empty buffer is the function name, so "SUM(" gives Function Start
                    // "SUM" at the offset of 'S'. A bare '(' opens a subexpression.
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
                        // Inside SUM( or { the comma separates arguments. Inside a bare '(' or at
                        // top level it is the union operator; for example =SUM((A1,B1)) gives
                        // Union for the inner comma.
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
                        // The Stop copies the type of the opener it pops. A ')' with nothing open
                        // is typed Subexpression.
                        ExcelFormulaTokenType closing = open.Count > 0 ? open.Pop().Type : ExcelFormulaTokenType.Subexpression;
                        raw.Add(new ExcelFormulaToken("", closing, ExcelFormulaTokenSubtype.Stop, i));
                        break;
                    case '>':
                    case '<':
                        flush(i - 1);
                        // Two-character operators are <=, >= and <>. The token starts at the first
                        // character, and i++ skips the second. For example =A1<>B1 gives "<>" at
                        // 3, then "B1" at 5.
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
                    // After the leading '=', a further '=' is an infix comparison, but with
                    // subtype Nothing, unlike < and >.
                    case '=':
                        // '+' and '-' are always infix here, so "=-1" gives "-" followed by the
                        // operand "1".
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
            // An unterminated string is still emitted, as Text.
            if (value.Length > 0)
            {
                raw.Add(new ExcelFormulaToken(value.ToString(), ExcelFormulaTokenType.Operand, inString ? ExcelFormulaTokenSubtype.Text : ExcelFormulaTokenSubtype.Nothing, valueStart));
            }
            Classify(raw);
        }

        /// <summary>
        /// The whole text must parse, with the invariant culture, not just its start. Float allows
        /// a sign, a decimal point, an exponent and surrounding white space, so "1.5E3" passes and
        /// "A1" fails.
        /// </summary>
        private static bool IsNumberStart(string text)
        {
            double d;
            return double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d);
        }

        /// <summary>
        /// Tells operands apart as number, logical or range.
        /// </summary>
        private void Classify(List<ExcelFormulaToken> raw)
        {
            foreach (ExcelFormulaToken t in raw)
            {
                // Text and Error operands keep their subtype. The TRUE/FALSE test is
                // case-sensitive, so "true" and every other unmatched operand become Range.
                if (t.Type == ExcelFormulaTokenType.Operand && t.Subtype == ExcelFormulaTokenSubtype.Nothing)
                {
                    if (IsNumberStart(t.Value))
                        t.Subtype = ExcelFormulaTokenSubtype.Number;
                    else if (t.Value == "TRUE" || t.Value == "FALSE")
                        t.Subtype = ExcelFormulaTokenSubtype.Logical;
                    else
                        t.Subtype = ExcelFormulaTokenSubtype.Range;
                }
                // Every token is copied in order, whether or not it was reclassified.
                tokens.Add(t);
            }
        }
    }
}
