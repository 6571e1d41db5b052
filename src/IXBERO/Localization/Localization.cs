/*
 * Builds display texts from keys, numbers and literals without translating them at once. Each
 * builder returns a RawString that is translated for the current culture on every Translate call,
 * so a label can be filled again after the culture changes. Keys are looked up in the culture's
 * texts file (Resources/Localization/<Name>.txt, lines of key=value, '#' starts a comment line,
 * "\n" in a value is a line break); a key missing there falls back to English, then to the key.
 * The current culture is kept in PlayerPrefs and read back at the first use after a start.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace IXBERO.Localization
{
    public static class Localization
    {
        public delegate void CurrentCultureChangedEventHandler(Culture culture);

        /// <summary>
        /// Fired after CurrentCulture was set to a different culture.
        /// </summary>
        public static event CurrentCultureChangedEventHandler CurrentCultureChangedEvent;

        private const string TextsFolder = "Localization/";
        private const string CultureIdentifierKey = "CultureIdentifier";
        private const string CultureNameKey = "CultureName";

        private static readonly Culture DefaultCulture = new Culture("en", "English");

        /// <summary>
        /// Null until read back from PlayerPrefs.
        /// </summary>
        private static Culture _currentCulture;

        private static readonly Dictionary<string, Dictionary<string, string>> _textsByCulture =
            new Dictionary<string, Dictionary<string, string>>();

        private static readonly HashSet<string> _reportedMissingKeys = new HashSet<string>();

        public static Culture CurrentCulture
        {
            get
            {
                if (_currentCulture == null)
                {
                    _currentCulture = PlayerPrefs.HasKey(CultureNameKey)
                        ? new Culture(PlayerPrefs.GetString(CultureIdentifierKey), PlayerPrefs.GetString(CultureNameKey))
                        : DefaultCulture;
                }
                return _currentCulture;
            }
            set
            {
                Culture culture = value ?? DefaultCulture;
                bool unchanged = culture.Equals(CurrentCulture);
                // Written even when unchanged, as a new game clears PlayerPrefs and writes it back.
                PlayerPrefs.SetString(CultureIdentifierKey, culture.Identifier);
                PlayerPrefs.SetString(CultureNameKey, culture.Name);
                if (unchanged)
                {
                    return;
                }

                _currentCulture = culture;
                if (CurrentCultureChangedEvent != null)
                {
                    CurrentCultureChangedEvent(culture);
                }
            }
        }

        public static RawString Key(string key)
        {
            return new RawString(culture => Lookup(culture, key));
        }

        /// <summary>
        /// The text of key + ".one" for a count of 1, else of key + ".other"; a pattern that the
        /// caller fills with the count.
        /// </summary>
        public static RawString PluralKey(string key, long count)
        {
            return Key(key + (count == 1 ? ".one" : ".other"));
        }

        public static RawString Literal(string text)
        {
            return new RawString(culture => text);
        }

        public static RawString Integer(long value)
        {
            return new RawString(culture => value.ToString(culture.NumberFormat));
        }

        public static RawString Float(float value, int decimals)
        {
            return new RawString(culture => value.ToString("F" + Math.Max(0, decimals), culture.NumberFormat));
        }

        /// <summary>
        /// Hours, minutes and seconds; a day or more shows as hours, so 26 hours is "26:00:00", and
        /// a negative time shows as zero.
        /// </summary>
        public static RawString Duration(TimeSpan time)
        {
            if (time < TimeSpan.Zero)
            {
                time = TimeSpan.Zero;
            }

            return Literal(string.Format("{0:D2}:{1:D2}:{2:D2}", (int)time.TotalHours, time.Minutes, time.Seconds));
        }

        public static RawString LongDateTime(DateTime dateTime)
        {
            return new RawString(culture => dateTime.ToString("F", culture.DateTimeFormat));
        }

        public static RawString Format(RawString pattern, params RawString[] args)
        {
            return new RawString(culture => SafeFormat(pattern.Translate(culture), TranslateAll(args, culture)));
        }

        public static RawString Format(string pattern, params RawString[] args)
        {
            return Format(Literal(pattern), args);
        }

        public static RawString ToUpper(RawString text)
        {
            return new RawString(culture => text.Translate(culture).ToUpper(culture.CultureInfo));
        }

        public static RawString ToLower(RawString text)
        {
            return new RawString(culture => text.Translate(culture).ToLower(culture.CultureInfo));
        }

        /// <summary>
        /// Rich-text colour tag, e.g. red gives "&lt;color=#FF0000FF&gt;text&lt;/color&gt;".
        /// </summary>
        public static RawString Colored(Color color, RawString text)
        {
            string hex = ToHexByte(color.r) + ToHexByte(color.g) + ToHexByte(color.b) + ToHexByte(color.a);
            return new RawString(culture => "<color=#" + hex + ">" + text.Translate(culture) + "</color>");
        }

        public static RawString Underlined(RawString text)
        {
            return new RawString(culture => "<u>" + text.Translate(culture) + "</u>");
        }

        /// <summary>
        /// Wraps the text in a rich-text tag; the closing tag is the part of the body before '=',
        /// so "link=forumLink" gives "&lt;link=forumLink&gt;text&lt;/link&gt;".
        /// </summary>
        public static RawString Tagged(string tagBody, RawString text)
        {
            int equals = tagBody.IndexOf('=');
            string tagName = equals >= 0 ? tagBody.Substring(0, equals) : tagBody;
            return new RawString(culture => "<" + tagBody + ">" + text.Translate(culture) + "</" + tagName + ">");
        }

        private static string ToHexByte(float channel)
        {
            return Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f).ToString("X2");
        }

        private static object[] TranslateAll(RawString[] args, Culture culture)
        {
            if (args == null)
            {
                return new object[0];
            }

            object[] translated = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                translated[i] = args[i] == null ? string.Empty : args[i].Translate(culture);
            }
            return translated;
        }

        private static string SafeFormat(string pattern, object[] args)
        {
            try
            {
                return string.Format(pattern, args);
            }
            catch (FormatException)
            {
                Debug.LogWarning("[Localization] Cannot format text: " + pattern);
                return pattern;
            }
        }

        private static string Lookup(Culture culture, string key)
        {
            string text;
            if (GetTexts(culture).TryGetValue(key, out text) || GetTexts(DefaultCulture).TryGetValue(key, out text))
            {
                return text;
            }

            if (_reportedMissingKeys.Add(key))
            {
                Debug.LogWarning("[Localization] Missing text for key: " + key);
            }
            return key;
        }

        private static Dictionary<string, string> GetTexts(Culture culture)
        {
            Dictionary<string, string> texts;
            if (!_textsByCulture.TryGetValue(culture.Name, out texts))
            {
                texts = new Dictionary<string, string>();
                TextAsset asset = Resources.Load<TextAsset>(TextsFolder + culture.Name);
                if (asset == null)
                {
                    // Not kept, so the texts are looked for again on the next lookup.
                    return texts;
                }

                Parse(asset.text, texts);
                _textsByCulture[culture.Name] = texts;
            }
            return texts;
        }

        private static void Parse(string content, Dictionary<string, string> texts)
        {
            string[] lines = content.Split('\n');
            foreach (string rawLine in lines)
            {
                string line = rawLine.TrimEnd('\r');
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
                {
                    continue;
                }

                int equals = line.IndexOf('=');
                if (equals <= 0)
                {
                    continue;
                }

                string key = line.Substring(0, equals).Trim();
                texts[key] = line.Substring(equals + 1).Replace("\\n", "\n");
            }
        }

        /// <summary>
        /// A text that is translated when it is shown, not when it is built.
        /// </summary>
        public class RawString
        {
            private readonly Func<Culture, string> _translate;

            internal RawString(Func<Culture, string> translate)
            {
                _translate = translate;
            }

            public string Translate()
            {
                return Translate(CurrentCulture);
            }

            internal string Translate(Culture culture)
            {
                return _translate(culture);
            }

            public override string ToString()
            {
                return Translate();
            }
        }

        /// <summary>
        /// A language the game can show: Identifier is the locale code sent to the server, Name the
        /// texts file.
        /// </summary>
        public class Culture
        {
            public Culture(string identifier, string name)
            {
                Identifier = identifier;
                Name = name;
            }

            public string Identifier { get; private set; }

            public string Name { get; private set; }

            /// <summary>
            /// Arabic texts are shaped for display with ArabicSupport.ArabicFixer.
            /// </summary>
            public bool IsArabic
            {
                get { return Identifier.StartsWith("ar", StringComparison.OrdinalIgnoreCase); }
            }

            internal CultureInfo CultureInfo
            {
                get
                {
                    try
                    {
                        return CultureInfo.GetCultureInfo(Identifier);
                    }
                    catch (CultureNotFoundException)
                    {
                        return CultureInfo.InvariantCulture;
                    }
                }
            }

            internal NumberFormatInfo NumberFormat
            {
                get { return CultureInfo.NumberFormat; }
            }

            internal DateTimeFormatInfo DateTimeFormat
            {
                get { return CultureInfo.DateTimeFormat; }
            }

            public override bool Equals(object obj)
            {
                Culture other = obj as Culture;
                return other != null && other.Identifier == Identifier && other.Name == Name;
            }

            public override int GetHashCode()
            {
                return Identifier.GetHashCode() ^ Name.GetHashCode();
            }
        }
    }

    public static class LocalizationExtensions
    {
        public static Localization.RawString Key(this string key)
        {
            return Localization.Key(key);
        }
    }
}
