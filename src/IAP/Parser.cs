/*
 * Reads the web API's answers: a flat JSON object whose values become strings. An empty body, an
 * error page or anything that is not a JSON object gives an empty dictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace TCG.IAP
{
	public static class Parser
	{
		/// <summary>
		/// Keys are the object's member names and values their text, and a repeated key keeps its
		/// last value. Example: {"status":"ok","code": 200, "x":null} gives status ok, code 200 and
		/// x empty.
		/// </summary>
		public static Dictionary<string, string> StringToDictionary(string text)
		{
			var result = new Dictionary<string, string>();
			if (string.IsNullOrEmpty(text))
			{
				return result;
			}

			int i = 0;
			try
			{
				SkipSpace(text, ref i);
				Expect(text, ref i, '{');
				SkipSpace(text, ref i);
				if (Peek(text, i) == '}')
				{
					return result;
				}
				while (true)
				{
					SkipSpace(text, ref i);
					string key = ReadString(text, ref i);
					SkipSpace(text, ref i);
					Expect(text, ref i, ':');
					SkipSpace(text, ref i);
					result[key] = ReadValue(text, ref i);
					SkipSpace(text, ref i);
					if (Peek(text, i) == ',')
					{
						i++;
						continue;
					}
					// Any text after the closing brace is not read.
					Expect(text, ref i, '}');
					return result;
				}
			}
			catch (FormatException)
			{
				// Any format error discards everything read so far. A trailing comma, a nested
				// object or array, an unterminated string or a missing closing brace all give an
				// empty dictionary.
				return new Dictionary<string, string>();
			}
		}

		private static string ReadValue(string s, ref int i)
		{
			if (Peek(s, i) == '"')
			{
				return ReadString(s, ref i);
			}
			// Unquoted values such as numbers, true or false are kept as their trimmed text, up to
			// the next comma or closing brace.
			int start = i;
			while (i < s.Length && s[i] != ',' && s[i] != '}')
			{
				if (s[i] == '{' || s[i] == '[' || s[i] == '"')
				{
					throw new FormatException();
				}
				i++;
			}
			string raw = s.Substring(start, i - start).Trim();
			if (raw.Length == 0)
			{
				// An empty value, as in {"a":,}, is rejected.
				throw new FormatException();
			}
			return raw == "null" ? string.Empty : raw;
		}

		private static string ReadString(string s, ref int i)
		{
			Expect(s, ref i, '"');
			var sb = new StringBuilder();
			while (i < s.Length && s[i] != '"')
			{
				char c = s[i++];
				if (c == '\\' && i < s.Length)
				{
					char e = s[i++];
					switch (e)
					{
						case 'n': sb.Append('\n'); break;
						case 't': sb.Append('\t'); break;
						case 'r': sb.Append('\r'); break;
						case 'u':
							if (i + 4 > s.Length) throw new FormatException();
							// Four hex digits give one UTF-16 char. Non-hex digits make int.Parse
							// throw FormatException, which StringToDictionary catches.
							sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
							i += 4;
							break;
						// Any other escape appends the escaped char itself, which covers an
						// escaped quote, backslash or slash.
						default: sb.Append(e); break;
					}
				}
				else
				{
					sb.Append(c);
				}
			}
			Expect(s, ref i, '"');
			return sb.ToString();
		}

		private static char Peek(string s, int i)
		{
			// Past the end it returns the null char, so reading beyond the text fails in Expect
			// with a FormatException rather than an index error.
			return i < s.Length ? s[i] : '\0';
		}

		private static void SkipSpace(string s, ref int i)
		{
			while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
		}

		private static void Expect(string s, ref int i, char c)
		{
			if (Peek(s, i) != c) throw new FormatException();
			i++;
		}
	}
}
