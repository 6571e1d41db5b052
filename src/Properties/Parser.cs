/*
 * Static helpers that turn text from properties files and comma-separated values into
 * dictionaries, sets, enum values and integer grids. Most parsers split on '\n' and trim around
 * keys and values, which tolerates "\r\n" line endings. The validation parser also gathers
 * formatting problems and logs them in batches. Malformed lines are skipped rather than rejected,
 * so callers get whatever parsed cleanly.
 */
using System.Collections.Generic;

using TCG.Controller;

using UnityEngine;

namespace TCG.Properties
{
	public class Parser
	{
	    /// <summary>
		/// Reads the given text as a lines of properties of the form 'key = value' and returns
		/// a dictionary of the form { key: value }. Any lines starting with '#' are skipped.
		/// </summary>
		/// <param name="text">The text data to parse.</param>
		public static Dictionary<string, string> ParsePropertyFileFormat(string text)
	    {
            Dictionary<string, string> properties = new Dictionary<string, string>();

            // The split is only on '\n'. Trim later removes a trailing '\r' from each key and
            // value.
            foreach(string s in text.Split(new char[] { '\n' }))
            {
                // Only a '#' in the very first column marks a comment. An indented '#' line is
                // parsed if it contains '='.
                if(s.StartsWith("#")) continue;

                // The key ends at the first '=', so values may contain '='. Example: "a = b=c"
                // gives key "a", value "b=c". A line starting with '=' yields the empty key, and a
                // later duplicate key overwrites an earlier one.
                int pos = s.IndexOf('=');
                if(pos >= 0)
                {
                    string key = s.Substring(0, pos).Trim();
                    string value = s.Substring(pos + 1).Trim();
                    
                    properties[key] = value;
                }
            }

            return properties;
        }

		/// <summary>
		/// Reads the given text as a lines of properties of the form 'object.attribute = value' and returns
		/// a dictionary of the form { object: { attribute: value } }.
		/// </summary>
		/// <param name="text">The text data to parse.</param>
		public static Dictionary<string, Dictionary<string, string>> ParsePropertiesForValidation(string text)
		{
			List<string> entryToLargeErrors = new List<string>();
			Dictionary<string, Dictionary<string, string>> propertiesToValidateDict = new Dictionary<string,Dictionary<string,string>>();
			
			string[] lines = text.Split(new char[] { '\n' });
			for (int lineNumber = 0; lineNumber < lines.Length; lineNumber++)
			{
				string entry = lines[lineNumber];
				if (entry == "\r" || entry == "\n" || entry == "\n\r")
				{
					continue;
				}
				
				if(entry.StartsWith("#")) continue;
				
				int pos = entry.IndexOf('=');
				// A line beginning with '=' is skipped, as is any line without '=', and no error
				// is recorded for either.
				if(pos > 0)
				{
					string propertie = entry.Substring(0, pos);
					string value = entry.Substring(pos + 1).Trim();
					
					pos = propertie.IndexOf('.');
					// The split is at the first dot, so "card.fire.level = 3" gives object "card"
					// and attribute "fire.level". Lines without a dot are dropped silently.
					if(pos > 0)
					{
						string objectName = propertie.Substring(0, pos).Trim();
						string attribute = propertie.Substring(pos + 1).Trim();
						
						// This catches a prefix made only of spaces, such as " .x = 1", which
						// trims to empty.
						if(string.IsNullOrEmpty(objectName))
						{
							entryToLargeErrors.Add(string.Format("Empty entry at line {3}: {0}.{1} = {2}", objectName, attribute, value, lineNumber + 1));
						}
						else
						{
							if(propertiesToValidateDict.ContainsKey(objectName) == false)
							{
								propertiesToValidateDict.Add(objectName, new Dictionary<string, string>());
							}
							
							// An object name with spaces is still stored. The line is only
							// reported.
							if (objectName.Contains(" "))
							{
								entryToLargeErrors.Add(string.Format("Entry contains spaces at line {3}: {0}.{1} = {2}", objectName, attribute, value, lineNumber + 1));
							}
							
							// For duplicates the first value wins, and the message shows both the
							// kept value and the rejected one.
							if(propertiesToValidateDict[objectName].ContainsKey(attribute) == true)
							{
								entryToLargeErrors.Add(string.Format("Duplicate entry at line {4}: {0}.{1} = {2} -> {3}", objectName, attribute, propertiesToValidateDict[objectName][attribute], value, lineNumber + 1));
							}
							else
							{
								propertiesToValidateDict[objectName].Add(attribute, value);
							}
						}
					}
                    else if (pos == 0)
                    {
                        entryToLargeErrors.Add(string.Format("Empty entry at line {2}: {0} = {1}", propertie, value, lineNumber + 1));
                    }
				}
			}
			
			while (entryToLargeErrors.Count > 0)
			{
				string errors = string.Empty;
				// Each batch grows until it reaches 15000 characters, so one batch can pass that
				// size by a single message. Every error is logged exactly once.
				while (errors.Length < 15000 && entryToLargeErrors.Count > 0)
				{
					errors += entryToLargeErrors[0] + System.Environment.NewLine;
					entryToLargeErrors.RemoveAt(0);
				}
				
				Debug.LogWarning(errors); 
			}
			
            return propertiesToValidateDict;
        }
        
        public static HashSet<string> ParseSet(string text)
        {
            var set = new HashSet<string>();
            // Entries are not trimmed and empty ones are kept. Example: "a, b," gives "a", " b"
            // and "". Repeated entries collapse into one.
            string[] entry = text.Split(',');
            foreach(var str in entry)
            {
                set.Add(str);
            }
            return set;
        }
        
        /// <summary>
		/// Enum parsing for backward compatibility.
		/// </summary>
		/// <param name="value">Value to parse.</param>
		/// <param name="result">Result is true or false.</param>
		/// <typeparam name="TEnum">Struct based on Enum with Convertible dependency.</typeparam>
		public static bool EnumParse<TEnum>(string value, out TEnum result) where TEnum : struct, System.IConvertible
		{
		    // Enum.IsDefined matches names case-sensitively, so success requires an exact defined
		    // name. Null or any other string returns false with result set to default(TEnum).
		    bool success = value != null && System.Enum.IsDefined(typeof (TEnum), value);
			result = success ? (TEnum) System.Enum.Parse(typeof(TEnum), value, true) : default(TEnum);

		    return success;
		}

		public static int[,] ParseCSVMatrix(string text, bool allowEmpty = false)
		{
			bool hasLogError = false;
			string[] lines = text.Split ('\n');
			// The first line fixes the column count for the whole grid. Later lines may be
			// shorter, leaving zeros, but must not have more fields than the first line.
			string[] row = lines[0].Split (',');
			
			int[,] results = new int[lines.Length,row.Length];
			
			int rowIndex = 0;
			while(rowIndex < lines.Length)
			{
				int columnIndex = 0;
				foreach (string entry in row)
				{
					if (allowEmpty && string.IsNullOrEmpty(entry))
					{
						results[rowIndex, columnIndex] = 0;
					}
					else if (!int.TryParse (entry, out results[rowIndex, columnIndex]) && !hasLogError) 
					{
						UnityEngine.Debug.LogError("Failed to parse value in csv file; " + entry + " is not a number");
						hasLogError = true;
					}
					
					columnIndex += 1;
				}
			
				rowIndex += 1;
				if (rowIndex < lines.Length)
				{
					row = lines[rowIndex].Split (',');
				}
			}
			
			return results;
		}

		public static string[] ParseCSV(string csv, bool allowEmpty)
		{
			// With allowEmpty, "a,,b" gives three entries, including an empty one. Without it, the
			// result is two entries.
			if(allowEmpty)
				return csv.Split(',');

			return csv.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
