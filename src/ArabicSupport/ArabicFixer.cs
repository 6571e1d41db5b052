/*
 * Reshapes Arabic text line by line for display, passing each line separately to
 * ArabicFixerTool.FixLine and rejoining the results with the platform newline. The vowel-mark and
 * numeral options go into ArabicFixerTool's static fields first, so every line in one call shares
 * them.
 */
using UnityEngine;

namespace ArabicSupport
{
	public class ArabicFixer
	{
		/// <summary>
		/// Hides vowel marks and passes true for useHinduNumbers.
		/// </summary>
		public static string Fix(string str)
		{
			return Fix(str, false, true);
		}
		/// <summary>
		/// Receives a srting and returns a fixed string with arabic letters to display as arabic. Call this help me to show arabic letters with Unity 3d.
		/// </summary>
		/// <param name="str">The arabic string that need to be fixed.</param>
		/// <param name="showTashkeel">An optional bool value indicating whether to show Arabic vowels or not.</param>
		/// <param name="useHinduNumbers">Should I replace numbers with Indian numerals? If you pass false to this paramter, you will get Arabic numerals! "Hindi" numberals are the 0-9 numberals that we use everyday! "Arabi" numerals are Arabic Numbers ex. ١٢٣=123 so you must pass false, but this will make conflict with special symbols in numerals like # - + etc.. symbols. So use it depending on your need.</param>
		/// <returns>A string that can be showed as Arabic characters combined correctly.</returns>
		public static string Fix(string str, bool showTashkeel, bool useHinduNumbers)
		{
			// These static settings remain set after the call and also apply to later FixLine
			// calls.
			ArabicFixerTool.showTashkeel = showTashkeel;
			ArabicFixerTool.useHinduNumbers = useHinduNumbers;

			if (str.Contains("\n"))
			{
				// Normalizing first lets one separator split every line; str must not be null.
				str = str.Replace("\n", System.Environment.NewLine);
			}

			if (!str.Contains(System.Environment.NewLine))
			{
				return ArabicFixerTool.FixLine(str);
			}

			string[] spearator = { System.Environment.NewLine };
			// StringSplitOptions.None keeps empty entries, so "a\n\nb" yields three lines and the
			// blank line survives the rejoin.
			string[] strlist = str.Split(spearator, System.StringSplitOptions.None);

			if (strlist.Length == 0 || strlist.Length == 1)
			{
				return ArabicFixerTool.FixLine(str);
			}

			string result = ArabicFixerTool.FixLine(strlist[0]);
			for (int i = 1; i < strlist.Length; i++)
			{
				result += System.Environment.NewLine + ArabicFixerTool.FixLine(strlist[i]);
			}

			return result;
		}
	}
}
