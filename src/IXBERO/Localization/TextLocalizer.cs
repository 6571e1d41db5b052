/*
 * Puts a RawString on a TextMeshPro label: the label gets the text for the current culture at once
 * and, unless the text is marked as not to be translated again, once more each time the culture
 * changes. An Arabic culture's text is shaped with ArabicFixer before it is shown. Labels are
 * remembered with their latest RawString; destroyed labels are dropped on the next change.
 */
using System.Collections.Generic;
using ArabicSupport;
using TMPro;

namespace IXBERO.Localization
{
    public static class TextLocalizer
    {
        private static readonly Dictionary<TextMeshProUGUI, Localization.RawString> _labels =
            new Dictionary<TextMeshProUGUI, Localization.RawString>();

        static TextLocalizer()
        {
            Localization.CurrentCultureChangedEvent += OnCurrentCultureChanged;
        }

        /// <summary>
        /// Sets the label's text now. forceUpdate assigns it even when the label already shows the
        /// same string; isTranslated false leaves the label out of later culture changes (numbers
        /// and timers that are refreshed anyway).
        /// </summary>
        public static void SetOriginalText(this TextMeshProUGUI label, Localization.RawString text, bool forceUpdate = false, bool isTranslated = true)
        {
            if (label == null)
            {
                return;
            }

            if (isTranslated && text != null)
            {
                _labels[label] = text;
            }
            else
            {
                _labels.Remove(label);
            }

            Apply(label, text, forceUpdate);
        }

        private static void Apply(TextMeshProUGUI label, Localization.RawString text, bool forceUpdate)
        {
            string translated = text == null ? string.Empty : text.Translate();
            if (Localization.CurrentCulture.IsArabic && translated.Length > 0)
            {
                translated = ArabicFixer.Fix(translated);
            }

            if (forceUpdate || label.text != translated)
            {
                label.text = translated;
            }
        }

        private static void OnCurrentCultureChanged(Localization.Culture culture)
        {
            List<TextMeshProUGUI> destroyed = new List<TextMeshProUGUI>();
            foreach (KeyValuePair<TextMeshProUGUI, Localization.RawString> entry in new List<KeyValuePair<TextMeshProUGUI, Localization.RawString>>(_labels))
            {
                if (entry.Key == null)
                {
                    destroyed.Add(entry.Key);
                    continue;
                }
                Apply(entry.Key, entry.Value, false);
            }

            foreach (TextMeshProUGUI label in destroyed)
            {
                _labels.Remove(label);
            }
        }
    }
}
