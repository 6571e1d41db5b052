/*
 * Writes stored dictionaries as JSON text and reads them back. Dictionaries come back as
 * Dictionary<string, object> and lists as List<object>; whole numbers come back as long and other
 * numbers as double, so readers convert them to the type they need.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace IXBERO.Storage
{
    /// <summary>
    /// Write and Read are the two entry points; Read hands the whole text to one Reader, which
    /// moves a single cursor forward through it once.
    /// </summary>
    internal static class StorageText
    {
        /// <summary>
        /// WriteValue recurses into nested dictionaries and lists and appends everything to one
        /// builder, so the result is a single line with no whitespace between tokens.
        /// </summary>
        public static string Write(Dictionary<string, object> dictionary)
        {
            var builder = new StringBuilder();
            WriteValue(builder, dictionary);
            return builder.ToString();
        }

        public static Dictionary<string, object> Read(string text)
        {
            var reader = new Reader(text);
            // The as-cast gives null when the top-level value is a list, string or literal; that
            // case is only reported after ExpectEnd, so trailing text is reported first: "{} x"
            // throws "Unexpected text after the end at position 3."
            var dictionary = reader.ReadValue() as Dictionary<string, object>;
            reader.ExpectEnd();
            if (dictionary == null)
            {
                throw new FormatException("The stored text is not a dictionary.");
            }
            return dictionary;
        }

        /// <summary>
        /// The order of the checks matters: strings are IEnumerable and dictionaries are too, so
        /// both must be caught before the IEnumerable branch or they would be written as lists.
        /// </summary>
        private static void WriteValue(StringBuilder builder, object value)
        {
            if (value == null)
            {
                builder.Append("null");
            }
            else if (value is string)
            {
                WriteString(builder, (string)value);
            }
            else if (value is bool)
            {
                builder.Append((bool)value ? "true" : "false");
            }
            else if (value is float || value is double || value is decimal)
            {
                // Decimals pass through double and can lose digits. A float is formatted as a
                // float, so 0.1f is written as "0.1" and not as the longer digits of its widened
                // double value.
                double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                string text = value is float
                    ? ((float)value).ToString("R", CultureInfo.InvariantCulture)
                    : number.ToString("R", CultureInfo.InvariantCulture);
                builder.Append(text);
                // Appending ".0" makes Read return a double and not a long: 3.0 formats as "3" and
                // is written as "3.0". Text that already has an exponent, such as "1E+20", is left
                // alone. NaN and infinities get no suffix.
                if (!double.IsNaN(number) && !double.IsInfinity(number) && text.IndexOfAny(new[] { '.', 'E', 'e' }) < 0)
                {
                    builder.Append(".0");
                }
            }
            else if (value is Enum || IsWholeNumber(value))
            {
                // Enums and chars are written as their integer value, so they come back as long. A
                // ulong above long.MaxValue makes Convert.ToInt64 throw OverflowException.
                builder.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
            }
            else if (value is IDictionary)
            {
                builder.Append('{');
                bool first = true;
                // Keys of any type are written as their invariant text, so they always read back
                // as strings. When two keys give the same text, Read keeps the value written last.
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    if (!first)
                    {
                        builder.Append(',');
                    }
                    first = false;
                    WriteString(builder, Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                    builder.Append(':');
                    WriteValue(builder, entry.Value);
                }
                builder.Append('}');
            }
            else if (value is IEnumerable)
            {
                builder.Append('[');
                bool first = true;
                foreach (object item in (IEnumerable)value)
                {
                    if (!first)
                    {
                        builder.Append(',');
                    }
                    first = false;
                    WriteValue(builder, item);
                }
                builder.Append(']');
            }
            else
            {
                // Any other value is written as its invariant text in quotes, so it reads back as
                // a string and not as its original type.
                WriteString(builder, Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }

        private static bool IsWholeNumber(object value)
        {
            // char is counted here, so 'A' is stored as 65 and not as a one-letter string.
            return value is int || value is long || value is short || value is byte || value is sbyte
                || value is uint || value is ushort || value is ulong || value is char;
        }

        private static void WriteString(StringBuilder builder, string text)
        {
            builder.Append('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"':
                        builder.Append("\\\"");
                        break;
                    case '\\':
                        builder.Append("\\\\");
                        break;
                    case '\n':
                        builder.Append("\\n");
                        break;
                    case '\r':
                        builder.Append("\\r");
                        break;
                    case '\t':
                        builder.Append("\\t");
                        break;
                    default:
                        if (c < ' ')
                        {
                            builder.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            builder.Append(c);
                        }
                        break;
                }
            }
            builder.Append('"');
        }

        /// <summary>
        /// Each Read method starts with _position on its opening character and leaves it just past
        /// the value it read. Errors are FormatExceptions that carry the cursor position.
        /// </summary>
        private class Reader
        {
            private readonly string _text;
            private int _position;

            public Reader(string text)
            {
                // Null text is read as empty, so Read(null) throws "Unexpected end of text at
                // position 0." and not a NullReferenceException.
                _text = text ?? string.Empty;
            }

            public object ReadValue()
            {
                SkipWhitespace();
                if (_position >= _text.Length)
                {
                    throw Error("Unexpected end of text");
                }
                char c = _text[_position];
                if (c == '{')
                {
                    return ReadDictionary();
                }
                if (c == '[')
                {
                    return ReadList();
                }
                if (c == '"')
                {
                    return ReadString();
                }
                // Every other character goes to ReadLiteral, including a stray '}' or ']'. The
                // literal is then empty and fails as "Unexpected value ''".
                return ReadLiteral();
            }

            public void ExpectEnd()
            {
                SkipWhitespace();
                if (_position < _text.Length)
                {
                    throw Error("Unexpected text after the end");
                }
            }

            private Dictionary<string, object> ReadDictionary()
            {
                var dictionary = new Dictionary<string, object>();
                // Steps past the '{' that ReadValue saw.
                _position++;
                SkipWhitespace();
                if (Peek() == '}')
                {
                    _position++;
                    return dictionary;
                }
                while (true)
                {
                    SkipWhitespace();
                    // A trailing comma, as in {"a":1,}, ends up here with '}' and throws "Expected
                    // a key".
                    if (Peek() != '"')
                    {
                        throw Error("Expected a key");
                    }
                    string key = ReadString();
                    SkipWhitespace();
                    Expect(':');
                    // A key that appears twice keeps its later value.
                    dictionary[key] = ReadValue();
                    SkipWhitespace();
                    if (Peek() == ',')
                    {
                        _position++;
                        continue;
                    }
                    // At the end of the text Peek returns '\0', so an unclosed dictionary throws
                    // "Expected '}'".
                    Expect('}');
                    return dictionary;
                }
            }

            private List<object> ReadList()
            {
                var list = new List<object>();
                _position++;
                SkipWhitespace();
                if (Peek() == ']')
                {
                    _position++;
                    return list;
                }
                while (true)
                {
                    // A trailing comma, as in [1,], makes this ReadValue meet ']' and fail as an
                    // empty literal.
                    list.Add(ReadValue());
                    SkipWhitespace();
                    if (Peek() == ',')
                    {
                        _position++;
                        continue;
                    }
                    Expect(']');
                    return list;
                }
            }

            private string ReadString()
            {
                var builder = new StringBuilder();
                // Steps past the opening quote; the loop returns just after the closing quote.
                _position++;
                while (true)
                {
                    if (_position >= _text.Length)
                    {
                        throw Error("Unterminated string");
                    }
                    char c = _text[_position++];
                    if (c == '"')
                    {
                        return builder.ToString();
                    }
                    if (c != '\\')
                    {
                        builder.Append(c);
                        continue;
                    }
                    if (_position >= _text.Length)
                    {
                        throw Error("Unterminated string");
                    }
                    char escaped = _text[_position++];
                    switch (escaped)
                    {
                        case 'n':
                            builder.Append('\n');
                            break;
                        case 'r':
                            builder.Append('\r');
                            break;
                        case 't':
                            builder.Append('\t');
                            break;
                        case 'b':
                            builder.Append('\b');
                            break;
                        case 'f':
                            builder.Append('\f');
                            break;
                        case 'u':
                            if (_position + 4 > _text.Length)
                            {
                                throw Error("Invalid escape");
                            }
                            builder.Append((char)int.Parse(_text.Substring(_position, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                            _position += 4;
                            break;
                        default:
                            // Escapes with no special case, such as \" , \\ and \/, give the
                            // escaped character itself.
                            builder.Append(escaped);
                            break;
                    }
                }
            }

            private object ReadLiteral()
            {
                int start = _position;
                // A literal runs until a comma, a closing bracket, a space, tab, CR or LF, or the
                // end of the text.
                while (_position < _text.Length && ",}] \t\r\n".IndexOf(_text[_position]) < 0)
                {
                    _position++;
                }
                string token = _text.Substring(start, _position - start);
                switch (token)
                {
                    case "null":
                        return null;
                    case "true":
                        return true;
                    case "false":
                        return false;
                }
                long whole;
                // Integers are tried first, so "42" gives 42L while "42.0" and "1e3" give doubles.
                // An integer too large for long, such as 9223372036854775808, falls through and
                // becomes a double.
                if (long.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole))
                {
                    return whole;
                }
                double number;
                if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    return number;
                }
                throw Error("Unexpected value '" + token + "'");
            }

            private char Peek()
            {
                // The '\0' returned at the end makes Expect and the comma checks fail with a
                // message, not an index exception.
                return _position < _text.Length ? _text[_position] : '\0';
            }

            private void Expect(char c)
            {
                if (Peek() != c)
                {
                    throw Error("Expected '" + c + "'");
                }
                _position++;
            }

            private void SkipWhitespace()
            {
                while (_position < _text.Length && char.IsWhiteSpace(_text[_position]))
                {
                    _position++;
                }
            }

            private FormatException Error(string message)
            {
                // The position is the cursor when the error is made. For {"a"} the missing colon
                // is reported at position 4, where the '}' stands.
                return new FormatException(message + " at position " + _position + ".");
            }
        }
    }
}
