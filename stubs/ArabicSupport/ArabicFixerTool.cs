/*
 * Stand-in for the outside ArabicFixerTool that the game's ArabicFixer calls: a small working
 * replacement. FixLine joins Arabic letters into their connected forms (Unicode Arabic
 * Presentation Forms-B, with the lam-alef ligatures) and puts the line in display order for a
 * renderer that draws left to right: the Arabic text is reversed, while runs of Latin text and
 * numbers keep their order. A line without Arabic letters is returned as it is. With showTashkeel
 * false the vowel marks are left out; with useHinduNumbers false the digits 0-9 become the
 * Arabic-Indic digits.
 */
using System.Collections.Generic;
using System.Text;

namespace ArabicSupport
{
    public static class ArabicFixerTool
    {
        public static bool showTashkeel = true;
        public static bool useHinduNumbers = false;

        private const char Lam = '\u0644';
        private const char Tatweel = '\u0640';

        // Per letter from U+0621: isolated, final, initial, medial form; 0 = the letter has no
        // such form (letters with no initial form don't join the letter after them).
        private static readonly int[,] Forms =
        {
            { 0xFE80, 0, 0, 0 },                   // 0621 hamza
            { 0xFE81, 0xFE82, 0, 0 },              // 0622 alef with madda above
            { 0xFE83, 0xFE84, 0, 0 },              // 0623 alef with hamza above
            { 0xFE85, 0xFE86, 0, 0 },              // 0624 waw with hamza above
            { 0xFE87, 0xFE88, 0, 0 },              // 0625 alef with hamza below
            { 0xFE89, 0xFE8A, 0xFE8B, 0xFE8C },    // 0626 yeh with hamza above
            { 0xFE8D, 0xFE8E, 0, 0 },              // 0627 alef
            { 0xFE8F, 0xFE90, 0xFE91, 0xFE92 },    // 0628 beh
            { 0xFE93, 0xFE94, 0, 0 },              // 0629 teh marbuta
            { 0xFE95, 0xFE96, 0xFE97, 0xFE98 },    // 062A teh
            { 0xFE99, 0xFE9A, 0xFE9B, 0xFE9C },    // 062B theh
            { 0xFE9D, 0xFE9E, 0xFE9F, 0xFEA0 },    // 062C jeem
            { 0xFEA1, 0xFEA2, 0xFEA3, 0xFEA4 },    // 062D hah
            { 0xFEA5, 0xFEA6, 0xFEA7, 0xFEA8 },    // 062E khah
            { 0xFEA9, 0xFEAA, 0, 0 },              // 062F dal
            { 0xFEAB, 0xFEAC, 0, 0 },              // 0630 thal
            { 0xFEAD, 0xFEAE, 0, 0 },              // 0631 reh
            { 0xFEAF, 0xFEB0, 0, 0 },              // 0632 zain
            { 0xFEB1, 0xFEB2, 0xFEB3, 0xFEB4 },    // 0633 seen
            { 0xFEB5, 0xFEB6, 0xFEB7, 0xFEB8 },    // 0634 sheen
            { 0xFEB9, 0xFEBA, 0xFEBB, 0xFEBC },    // 0635 sad
            { 0xFEBD, 0xFEBE, 0xFEBF, 0xFEC0 },    // 0636 dad
            { 0xFEC1, 0xFEC2, 0xFEC3, 0xFEC4 },    // 0637 tah
            { 0xFEC5, 0xFEC6, 0xFEC7, 0xFEC8 },    // 0638 zah
            { 0xFEC9, 0xFECA, 0xFECB, 0xFECC },    // 0639 ain
            { 0xFECD, 0xFECE, 0xFECF, 0xFED0 },    // 063A ghain
            { 0, 0, 0, 0 },                        // 063B
            { 0, 0, 0, 0 },                        // 063C
            { 0, 0, 0, 0 },                        // 063D
            { 0, 0, 0, 0 },                        // 063E
            { 0, 0, 0, 0 },                        // 063F
            { 0, 0, 0, 0 },                        // 0640 tatweel (handled apart)
            { 0xFED1, 0xFED2, 0xFED3, 0xFED4 },    // 0641 feh
            { 0xFED5, 0xFED6, 0xFED7, 0xFED8 },    // 0642 qaf
            { 0xFED9, 0xFEDA, 0xFEDB, 0xFEDC },    // 0643 kaf
            { 0xFEDD, 0xFEDE, 0xFEDF, 0xFEE0 },    // 0644 lam
            { 0xFEE1, 0xFEE2, 0xFEE3, 0xFEE4 },    // 0645 meem
            { 0xFEE5, 0xFEE6, 0xFEE7, 0xFEE8 },    // 0646 noon
            { 0xFEE9, 0xFEEA, 0xFEEB, 0xFEEC },    // 0647 heh
            { 0xFEED, 0xFEEE, 0, 0 },              // 0648 waw
            { 0xFEEF, 0xFEF0, 0, 0 },              // 0649 alef maksura
            { 0xFEF1, 0xFEF2, 0xFEF3, 0xFEF4 },    // 064A yeh
        };

        public static string FixLine(string line)
        {
            if (string.IsNullOrEmpty(line) || !ContainsArabic(line))
            {
                return line;
            }
            var units = Shape(line);
            return Reorder(units);
        }

        private static bool ContainsArabic(string line)
        {
            foreach (char c in line)
            {
                if (IsLetter(c) || c == Tatweel)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Joins the letters and returns the line in logical order as units: a letter with the
        /// vowel marks that follow it, or a single other character.
        /// </summary>
        private static List<string> Shape(string line)
        {
            var text = new List<char>();
            foreach (char c in line)
            {
                if (IsTashkeel(c) && !showTashkeel)
                {
                    continue;
                }
                text.Add(!useHinduNumbers && c >= '0' && c <= '9' ? (char)('\u0660' + (c - '0')) : c);
            }

            var units = new List<string>();
            for (int i = 0; i < text.Count; i++)
            {
                char c = text[i];
                if (IsTashkeel(c) && units.Count > 0)
                {
                    units[units.Count - 1] += c;
                    continue;
                }
                if (!IsLetter(c))
                {
                    units.Add(c.ToString());
                    continue;
                }
                int previous = Neighbour(text, i, -1);
                int next = Neighbour(text, i, 1);
                bool joinsPrevious = previous >= 0 && JoinsForward(text[previous]);
                if (c == Lam && next >= 0 && LamAlef(text[next]) != 0)
                {
                    int ligature = LamAlef(text[next]);
                    units.Add(((char)(joinsPrevious ? ligature + 1 : ligature)).ToString());
                    // The alef's own marks follow the ligature.
                    for (int j = i + 1; j < next; j++)
                    {
                        units[units.Count - 1] += text[j];
                    }
                    i = next;
                    continue;
                }
                bool joinsNext = JoinsForward(c) && next >= 0 && (IsLetter(text[next]) && Form(text[next], 1) != 0 || text[next] == Tatweel);
                int form = joinsPrevious ? (joinsNext ? 3 : 1) : (joinsNext ? 2 : 0);
                int shaped = Form(c, form);
                units.Add(((char)(shaped != 0 ? shaped : Form(c, 0))).ToString());
            }
            return units;
        }

        /// <summary>
        /// Puts the units in display order: right to left, except for runs of left-to-right
        /// text and numbers, which keep their order. Brackets in the reversed text are mirrored.
        /// </summary>
        private static string Reorder(List<string> units)
        {
            var segments = new List<string>();
            int i = 0;
            while (i < units.Count)
            {
                if (!IsLeftToRight(units[i][0]))
                {
                    segments.Add(Mirror(units[i]));
                    i++;
                    continue;
                }
                int last = i;
                int j = i;
                while (j < units.Count && (IsLeftToRight(units[j][0]) || IsNeutral(units[j][0])))
                {
                    if (IsLeftToRight(units[j][0]))
                    {
                        last = j;
                    }
                    j++;
                }
                var run = new StringBuilder();
                for (int k = i; k <= last; k++)
                {
                    run.Append(units[k]);
                }
                segments.Add(run.ToString());
                i = last + 1;
            }
            segments.Reverse();
            return string.Concat(segments);
        }

        private static int Neighbour(List<char> text, int index, int step)
        {
            for (int i = index + step; i >= 0 && i < text.Count; i += step)
            {
                if (!IsTashkeel(text[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        private static bool IsLetter(char c)
        {
            return c >= '\u0621' && c <= '\u064A' && c != Tatweel && Form(c, 0) != 0;
        }

        private static bool JoinsForward(char c)
        {
            return c == Tatweel || IsLetter(c) && Form(c, 2) != 0;
        }

        private static int Form(char c, int form)
        {
            return Forms[c - '\u0621', form];
        }

        /// <summary>
        /// The isolated lam-alef ligature for the given alef (its final form is the next
        /// character), or 0 if c is no alef.
        /// </summary>
        private static int LamAlef(char c)
        {
            switch (c)
            {
                case '\u0622':
                    return 0xFEF5;
                case '\u0623':
                    return 0xFEF7;
                case '\u0625':
                    return 0xFEF9;
                case '\u0627':
                    return 0xFEFB;
                default:
                    return 0;
            }
        }

        private static bool IsTashkeel(char c)
        {
            return c >= '\u064B' && c <= '\u065F' || c == '\u0670' || c >= '\u0610' && c <= '\u061A';
        }

        private static bool IsLeftToRight(char c)
        {
            return char.IsDigit(c) || char.IsLetter(c) && !(c >= '\u0600' && c <= '\u06FF') && !(c >= '\uFB50' && c <= '\uFEFF');
        }

        private static bool IsNeutral(char c)
        {
            return !char.IsLetter(c) && !char.IsDigit(c);
        }

        private static string Mirror(string unit)
        {
            switch (unit)
            {
                case "(":
                    return ")";
                case ")":
                    return "(";
                case "[":
                    return "]";
                case "]":
                    return "[";
                case "{":
                    return "}";
                case "}":
                    return "{";
                case "<":
                    return ">";
                case ">":
                    return "<";
                default:
                    return unit;
            }
        }
    }
}
