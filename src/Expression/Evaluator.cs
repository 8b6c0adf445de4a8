/*
 * Parses and evaluates an expression string in one pass by recursive descent. Each parse method
 * handles one precedence level and calls the next tighter one for its operands; all of them share
 * a text and a cursor, which Accept, Peek and AcceptWord move past blanks and tokens. Each value
 * is computed as soon as its operator is read, as a boxed long, decimal, string, DateTime or bool,
 * and the conversion helpers decide how mixed kinds combine. Any syntax or type error throws
 * Exception naming the position or the offending value.
 */
using System;
using System.Globalization;
using Norvano.VW.RT.Expression.Interfaces;

namespace Norvano.VW.RT.Expression.Interfaces
{
    /// <summary>
    /// The result of an evaluation: a long, decimal, string, DateTime or bool.
    /// </summary>
    public interface IOperand
    {
        object Value { get; }
    }
}

namespace Norvano.VW.RT.Expression
{
    /// <summary>
    /// A value produced by the evaluator.
    /// </summary>
    public class Operand : IOperand
    {
        public Operand(object value) { Value = value; }
        public object Value { get; private set; }
    }

    /// <summary>
    /// Evaluates the expressions of the iRule files after substitution. Literals: integers
    /// (long), decimals (decimal), "quoted" strings (&amp;quot; inside stands for a quote),
    /// #date# (current culture; ## is DateTime.MinValue), TRUE and FALSE. Operators, lowest first:
    /// OR ||, AND &amp;&amp;, NOT !, = == &lt;&gt; != &lt; &gt; &lt;= &gt;=, + -, * / %, unary -,
    /// and parentheses. Keywords are case-insensitive. A comparison gives a bool, so a true
    /// condition prints as bool.TrueString.
    /// </summary>
    public class Evaluator
    {
        /// <summary>
        /// EvaluateExpression sets these fields and every parse step advances them, so calls on one
        /// instance must not overlap.
        /// </summary>
        private string _text;
        private int _pos;

        public IOperand EvaluateExpression(string expression)
        {
            _text = expression ?? string.Empty;
            _pos = 0;
            object value = ParseOr();
            SkipBlanks();
            // Text left over after a full parse is an error. For "1 2", parsing stops after 1, the
            // blank is skipped, and the call throws at position 2.
            if (_pos < _text.Length)
                throw new Exception(string.Format("Unexpected '{0}' at position {1} in expression {2}", _text.Substring(_pos), _pos, _text));
            return new Operand(value);
        }

        private object ParseOr()
        {
            object left = ParseAnd();
            while (Accept("||") || AcceptWord("OR"))
            {
                object right = ParseAnd();
                // Both operands are parsed and converted before they are combined, with no
                // short-circuit, so TRUE OR 1 still throws because 1 is not a condition.
                left = ToBool(left) | ToBool(right);
            }
            return left;
        }

        private object ParseAnd()
        {
            object left = ParseNot();
            while (Accept("&&") || AcceptWord("AND"))
            {
                object right = ParseNot();
                left = ToBool(left) & ToBool(right);
            }
            return left;
        }

        private object ParseNot()
        {
            // A lone ! is negation, but != is left for ParseComparison. NOT binds looser than
            // comparison, so NOT 1 = 2 means NOT (1 = 2), which is true.
            if (AcceptWord("NOT") || (Peek("!") && !Peek("!=") && Accept("!")))
                return !ToBool(ParseNot());
            return ParseComparison();
        }

        private object ParseComparison()
        {
            object left = ParseAdditive();
            // Two-character operators are tried before their one-character prefixes, so <= is not
            // read as < followed by =.
            string[] ops = { "<>", "!=", "<=", ">=", "==", "=", "<", ">" };
            foreach (string op in ops)
            {
                if (!Accept(op))
                    continue;
                // Only one comparison is taken per level, so 1 < 2 < 3 returns true after 1 < 2,
                // and the remaining < 3 makes EvaluateExpression throw.
                int c = Compare(left, ParseAdditive());
                switch (op)
                {
                    case "<>":
                    case "!=": return c != 0;
                    case "<=": return c <= 0;
                    case ">=": return c >= 0;
                    case "<": return c < 0;
                    case ">": return c > 0;
                    default: return c == 0;
                }
            }
            return left;
        }

        private object ParseAdditive()
        {
            object left = ParseMultiplicative();
            while (true)
            {
                if (Accept("+"))
                {
                    object right = ParseMultiplicative();
                    // + concatenates when either side is a string, so "a" + 1 gives "a1"; - is
                    // always arithmetic.
                    if (left is string || right is string)
                        left = Convert.ToString(left) + Convert.ToString(right);
                    else
                        left = Arithmetic('+', left, right);
                }
                else if (Accept("-"))
                    left = Arithmetic('-', left, ParseMultiplicative());
                else
                    return left;
            }
        }

        private object ParseMultiplicative()
        {
            object left = ParseUnary();
            while (true)
            {
                if (Accept("*")) left = Arithmetic('*', left, ParseUnary());
                else if (Accept("/")) left = Arithmetic('/', left, ParseUnary());
                else if (Accept("%")) left = Arithmetic('%', left, ParseUnary());
                else return left;
            }
        }

        private object ParseUnary()
        {
            if (Accept("-"))
                return Arithmetic('-', 0L, ParseUnary());
            if (Accept("+"))
                return ParseUnary();
            return ParsePrimary();
        }

        private object ParsePrimary()
        {
            SkipBlanks();
            if (_pos >= _text.Length)
                throw new Exception("Unexpected end of expression " + _text);
            char ch = _text[_pos];
            if (ch == '(')
            {
                _pos++;
                object value = ParseOr();
                if (!Accept(")"))
                    throw new Exception("Missing ')' in expression " + _text);
                return value;
            }
            if (ch == '"' || ch == '#')
            {
                // The literal ends at the next matching delimiter, so a string cannot contain a
                // raw quote, only &quot;.
                int end = _text.IndexOf(ch, _pos + 1);
                if (end < 0)
                    throw new Exception(string.Format("Missing closing {0} in expression {1}", ch, _text));
                string literal = _text.Substring(_pos + 1, end - _pos - 1);
                _pos = end + 1;
                if (ch == '"')
                    return literal.Replace("&quot;", "\"");
                // A blank date literal such as # # gives DateTime.MinValue. Anything else is
                // parsed in the current culture and throws FormatException if it does not read as
                // a date.
                return literal.Trim().Length == 0 ? DateTime.MinValue : DateTime.Parse(literal, CultureInfo.CurrentCulture);
            }
            if (char.IsDigit(ch) || ch == '.')
            {
                int start = _pos;
                // Digits and dots are collected greedily, so .5 reads as 0.5 but 1.2.3 makes
                // decimal.Parse throw.
                while (_pos < _text.Length && (char.IsDigit(_text[_pos]) || _text[_pos] == '.'))
                    _pos++;
                string number = _text.Substring(start, _pos - start);
                if (number.IndexOf('.') < 0)
                    return long.Parse(number, CultureInfo.InvariantCulture);
                return decimal.Parse(number, CultureInfo.InvariantCulture);
            }
            if (AcceptWord("TRUE"))
                return true;
            if (AcceptWord("FALSE"))
                return false;
            throw new Exception(string.Format("Unexpected '{0}' at position {1} in expression {2}", _text.Substring(_pos), _pos, _text));
        }

        private static object Arithmetic(char op, object left, object right)
        {
            // The long path is taken only when the result is exact: division needs a non-zero
            // divisor that divides evenly. So 6 / 3 gives the long 2, but 7 / 2 gives the decimal
            // 3.5. Division by zero falls to the decimal path and throws DivideByZeroException,
            // and % by a long zero throws the same.
            if (left is long && right is long && (op != '/' || ((long)right != 0 && (long)left % (long)right == 0)))
            {
                long a = (long)left, b = (long)right;
                switch (op)
                {
                    case '+': return a + b;
                    case '-': return a - b;
                    case '*': return a * b;
                    case '/': return a / b;
                    default: return a % b;
                }
            }
            decimal x = ToDecimal(left), y = ToDecimal(right);
            switch (op)
            {
                case '+': return x + y;
                case '-': return x - y;
                case '*': return x * y;
                case '/': return x / y;
                default: return x % y;
            }
        }

        /// <summary>
        /// Numbers compare by value (a string that reads as a number counts as one), dates and
        /// bools by value, anything else as ordinal text.
        /// </summary>
        private static int Compare(object left, object right)
        {
            decimal a, b;
            // A string that reads as a number compares numerically against a number, so 10 =
            // "10.0" is true. If either side fails to convert, the comparison falls through to
            // dates and then to text.
            if ((IsNumber(left) || IsNumber(right)) && TryDecimal(left, out a) && TryDecimal(right, out b))
                return a.CompareTo(b);
            // When one side is a date, the other is converted to a date, and an empty value
            // becomes DateTime.MinValue.
            if (left is DateTime || right is DateTime)
                return ToDate(left).CompareTo(ToDate(right));
            if (left is bool && right is bool)
                return ((bool)left).CompareTo((bool)right);
            return string.CompareOrdinal(Convert.ToString(left, CultureInfo.CurrentCulture), Convert.ToString(right, CultureInfo.CurrentCulture));
        }

        private static bool IsNumber(object value)
        {
            return value is long || value is decimal;
        }

        private static bool TryDecimal(object value, out decimal result)
        {
            if (IsNumber(value))
            {
                result = Convert.ToDecimal(value);
                return true;
            }
            // For a non-string value the cast gives null, which TryParse rejects. Strings are
            // parsed in invariant culture, so the decimal separator is always a dot.
            return decimal.TryParse(value as string, NumberStyles.Number, CultureInfo.InvariantCulture, out result);
        }

        private static decimal ToDecimal(object value)
        {
            decimal result;
            if (!TryDecimal(value, out result))
                throw new Exception(string.Format("'{0}' is not a number", value));
            return result;
        }

        private static DateTime ToDate(object value)
        {
            if (value is DateTime)
                return (DateTime)value;
            string text = Convert.ToString(value);
            return string.IsNullOrEmpty(text) ? DateTime.MinValue : DateTime.Parse(text, CultureInfo.CurrentCulture);
        }

        private static bool ToBool(object value)
        {
            if (value is bool)
                return (bool)value;
            // No other value counts as a condition, so 1 or "TRUE" throws instead of being read as
            // true.
            throw new Exception(string.Format("'{0}' is not a condition", value));
        }

        private void SkipBlanks()
        {
            while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
                _pos++;
        }

        private bool Peek(string token)
        {
            SkipBlanks();
            // CompareOrdinal compares at most the token's length from _pos, so a token that runs
            // past the end of the text never matches.
            return string.CompareOrdinal(_text, _pos, token, 0, token.Length) == 0;
        }

        private bool Accept(string token)
        {
            if (!Peek(token))
                return false;
            _pos += token.Length;
            return true;
        }

        /// <summary>
        /// Takes a keyword only when it is not the start of a longer word.
        /// </summary>
        private bool AcceptWord(string word)
        {
            SkipBlanks();
            if (string.Compare(_text, _pos, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) != 0)
                return false;
            int end = _pos + word.Length;
            // The check for a letter, digit or underscore keeps ORDER from matching OR and NOTE
            // from matching NOT.
            if (end < _text.Length && (char.IsLetterOrDigit(_text[end]) || _text[end] == '_'))
                return false;
            _pos = end;
            return true;
        }
    }
}
