/*
 * Scans a formula once from left to right and returns its tokens in order, each with its start
 * index and length. Numbers, names, brackets and the argument separator are checked first. Any
 * other character that is not a space must start an operator, and anything unknown throws
 * ParseException. The separators come from the given culture, so "1.5" reads as one number only
 * where '.' is the decimal mark.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Jace.Tokenizer
{
    /// <summary>
    /// Splits a formula into tokens. Operation tokens hold one char: + - * / % ^ &lt; &gt; ≤ ≥ = ≠
    /// &amp; | and '_' for a unary minus ("&lt;=", "&gt;=", "==", "!=", "&amp;&amp;" and "||" are
    /// read as their one-char forms).
    /// </summary>
    public class TokenReader
    {
        private readonly CultureInfo cultureInfo;
        /// <summary>
        /// Only the first char of each culture string is used.
        /// </summary>
        private readonly char decimalSeparator;
        private readonly char argumentSeparator;

        public TokenReader(CultureInfo cultureInfo)
        {
            this.cultureInfo = cultureInfo;
            decimalSeparator = cultureInfo.NumberFormat.NumberDecimalSeparator[0];
            argumentSeparator = cultureInfo.TextInfo.ListSeparator[0];
        }

        public List<Token> Read(string formula)
        {
            var tokens = new List<Token>();
            // Each branch leaves i on the last char of its token, so the loop's i++ starts the
            // next token.
            for (int i = 0; i < formula.Length; i++)
            {
                char c = formula[i];
                // '\0' marks the end of the text and matches none of the second chars the
                // operators check for.
                char next = i + 1 < formula.Length ? formula[i + 1] : '\0';
                int start = i;
                if (char.IsWhiteSpace(c))
                    continue;

                // A number starts with a digit or the decimal separator and takes every following
                // digit and separator, so "1.2.3" is read whole and then fails to parse.
                if (char.IsDigit(c) || c == decimalSeparator)
                {
                    while (i + 1 < formula.Length && (char.IsDigit(formula[i + 1]) || formula[i + 1] == decimalSeparator))
                        i++;
                    // An exponent such as 1.5e-3 belongs to the number.
                    int e = i + 1;
                    if (e < formula.Length && (formula[e] == 'e' || formula[e] == 'E'))
                    {
                        // The exponent is taken only when a digit follows 'e' or its sign. In
                        // "1.5e-3", d lands on '3' and the number ends there, giving 0.0015. In
                        // "2e" the 'e' is left out and becomes a name.
                        int d = e + 1 < formula.Length && (formula[e + 1] == '+' || formula[e + 1] == '-') ? e + 2 : e + 1;
                        if (d < formula.Length && char.IsDigit(formula[d]))
                        {
                            i = d;
                            while (i + 1 < formula.Length && char.IsDigit(formula[i + 1]))
                                i++;
                        }
                    }
                    string text = formula.Substring(start, i - start + 1);
                    int intValue;
                    double doubleValue;
                    // A run of digits that fits an int becomes an Integer token. Text with a
                    // separator or an exponent, or a value too large for int such as 3000000000,
                    // becomes FloatingPoint. A lone separator fails both parses and throws.
                    if (int.TryParse(text, NumberStyles.None, cultureInfo, out intValue))
                        tokens.Add(new Token { TokenType = TokenType.Integer, Value = intValue, StartPosition = start, Length = text.Length });
                    else if (double.TryParse(text, NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, cultureInfo, out doubleValue))
                        tokens.Add(new Token { TokenType = TokenType.FloatingPoint, Value = doubleValue, StartPosition = start, Length = text.Length });
                    else
                        throw new ParseException(string.Format("Invalid number \"{0}\" at position {1}.", text, start));
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    // After the first char, a name takes letters, digits and '_', so "log10" is
                    // one name.
                    while (i + 1 < formula.Length && (char.IsLetterOrDigit(formula[i + 1]) || formula[i + 1] == '_'))
                        i++;
                    tokens.Add(new Token { TokenType = TokenType.Text, Value = formula.Substring(start, i - start + 1), StartPosition = start, Length = i - start + 1 });
                }
                else if (c == '(')
                    tokens.Add(new Token { TokenType = TokenType.LeftBracket, Value = c, StartPosition = start, Length = 1 });
                else if (c == ')')
                    tokens.Add(new Token { TokenType = TokenType.RightBracket, Value = c, StartPosition = start, Length = 1 });
                else if (c == argumentSeparator)
                    tokens.Add(new Token { TokenType = TokenType.ArgumentSeparator, Value = c, StartPosition = start, Length = 1 });
                else
                {
                    char op;
                    int length = 1;
                    switch (c)
                    {
                        case '-':
                            // A minus with no value before it is a unary minus.
                            bool unary = tokens.Count == 0 || tokens[tokens.Count - 1].TokenType == TokenType.Operation
                                || tokens[tokens.Count - 1].TokenType == TokenType.LeftBracket || tokens[tokens.Count - 1].TokenType == TokenType.ArgumentSeparator;
                            // So "-a", "(-a", "2*-3" and "max(1,-2)" get '_', while "a-b" and
                            // ")-1" get a binary '-'.
                            op = unary ? '_' : '-';
                            break;
                        case '+': case '*': case '/': case '%': case '^': case '≤': case '≥': case '≠':
                            op = c;
                            break;
                        case '<': case '>':
                            // "<=" and ">=" become the single chars '≤' and '≥' with length 2, and
                            // a lone '<' or '>' stays as it is.
                            op = next == '=' ? (c == '<' ? '≤' : '≥') : c;
                            length = next == '=' ? 2 : 1;
                            break;
                        case '=': case '!': case '&': case '|':
                            // These need a second char: '=', '&' and '|' must be doubled, and '!'
                            // must be followed by '='. So a single '=' or '&' throws.
                            if (next != (c == '!' ? '=' : c))
                                throw new ParseException(string.Format("Invalid token \"{0}\" detected at position {1}.", c, start));
                            op = c == '!' ? '≠' : c;
                            length = 2;
                            break;
                        default:
                            throw new ParseException(string.Format("Invalid token \"{0}\" detected at position {1}.", c, start));
                    }
                    // Puts i on the operator's last char so the loop's i++ continues after it.
                    i += length - 1;
                    tokens.Add(new Token { TokenType = TokenType.Operation, Value = op, StartPosition = start, Length = length });
                }
            }
            return tokens;
        }
    }
}
