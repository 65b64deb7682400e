/*
 * Cleans a text value through optional character steps, then reshapes it with an output pattern
 * built from brace-delimited functions. FormatValue runs space removal, character removal,
 * keep-only filtering and pair replacement in that fixed order, then passes the result to
 * ParseOutput. ParseOutput repeatedly takes the first outermost {...} group, resolves any nested
 * group first by recursion, and substitutes each function's result back into the pattern until no
 * '{' is left. SaveToXml and LoadFromXml round-trip every setting as a child element under the
 * same names, and Validate reports problems as messages instead of throwing.
 */
using CECommon;
using CECommon.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;

namespace CEActValidation.Settings.FieldFormatters
{
	[Serializable]
	public class FieldFormatterSimple : FieldFormatterBase
	{
		public override FieldFormatterTypes FieldFormatterType => FieldFormatterTypes.Simple;

		/// <summary>
		/// Starting with an empty list lets FormatValue and Validate enumerate ReplaceChars before
		/// any settings are loaded.
		/// </summary>
		public FieldFormatterSimple()
		{
			ReplaceChars = new List<string>();
		}

		/// <summary>
		/// Each Check flag turns on the step whose data sits in the matching string or list
		/// property; FormatValue reads that data only when the flag is set.
		/// </summary>
		public bool CheckRemoveChars { get; set; }
		public bool CheckRemoveExceptChars { get; set; }
		public bool CheckReplaceChars { get; set; }
		public bool RemoveSpaces { get; set; }

		public string RemoveChars { get; set; }
		public string RemoveExceptChars { get; set; }

		/// <summary>
		/// Entries are two-character pairs where the first character is replaced by the second, so
		/// "ab" turns every 'a' into 'b'; FormatValue skips entries of any other length.
		/// </summary>
		public List<string> ReplaceChars { get; set; }

		public string OutputFormat { get; set; }

		public override string FormatValue(string value, Action<string> logMsg = null, Action<string> logInfo = null, CancellationToken ct = default, SrcApplications source = SrcApplications.Validation)
		{
			// Null, empty or whitespace-only input returns "" before any step runs, so
			// OutputFormat is never applied to it.
			if (string.IsNullOrWhiteSpace(value))
				return "";
			if (this.RemoveSpaces)
				value = value.Replace(" ", "");
			if (this.CheckRemoveChars)
			{
				// RemoveChars is treated as a set of single characters, each deleted wherever it
				// occurs.
				foreach (char c in this.RemoveChars)
					value = value.Replace(c.ToString(), "");
			}
			// Keeps only the listed characters, e.g. with "0123456789" the text "AB-12 3" becomes
			// "123"; it runs after the removal steps, so both can combine.
			if (this.CheckRemoveExceptChars)
			{
				StringBuilder kept = new StringBuilder();
				foreach (char c in value)
				{
					if (this.RemoveExceptChars.Contains(c))
						kept.Append(c);
				}
				value = kept.ToString();
			}
			if (this.CheckReplaceChars)
			{
				// Pairs apply in list order, so a later pair can change an earlier pair's output:
				// with "ab;bc", an 'a' becomes 'b' and then 'c'.
				foreach (string pair in this.ReplaceChars.Where(p => p.Length == 2))
					value = value.Replace(pair[0], pair[1]);
			}
			return this.ParseOutput(this.OutputFormat, value);
		}

		/// <summary>
		/// Resolves the output pattern against the cleaned value; literal text outside braces is
		/// kept as written.
		/// </summary>
		private string ParseOutput(string pattern, string value)
		{
			// A blank pattern passes the value through unchanged.
			if (string.IsNullOrWhiteSpace(pattern))
				return value;
			// If the cleaning steps left nothing, the result is "" even when the pattern holds
			// literal text.
			if (string.IsNullOrWhiteSpace(value))
				return "";
			// A pattern with no braces is a constant: the value is discarded and the pattern
			// itself is returned.
			if (!pattern.Contains("{"))
				return pattern;
			do
			{
				// Scans forward from the first '{', counting opens and closes, until they balance;
				// endIndex is the matching '}' of that outermost group.
				int startIndex = pattern.IndexOf("{");
				int endIndex = 0;
				int openCount = 1;
				int closeCount = 0;
				for (int index = startIndex + 1; index < pattern.Length && endIndex == 0; ++index)
				{
					switch (pattern[index])
					{
						case '{':
							++openCount;
							continue;
						case '}':
							++closeCount;
							if (closeCount == openCount)
							{
								endIndex = index;
								continue;
							}
							continue;
						default:
							continue;
					}
				}
				string innerPattern = pattern.Substring(startIndex, endIndex + 1 - startIndex);
				// More than one '}' means the group contains a nested group. The first inner group
				// is resolved recursively and its result is written into the whole pattern, and
				// the loop rescans. Example with value "abc": "{LEFT({UCASE()},2)}" first becomes
				// "{LEFT(ABC,2)}", then "AB".
				if (innerPattern.Count(p => p == '}') > 1)
				{
					int nestedStart = innerPattern.IndexOf("{", 1);
					int nestedOpenCount = 1;
					int nestedCloseCount = 0;
					int nestedEnd = 0;
					for (int index = nestedStart + 1; index < innerPattern.Length && nestedEnd == 0; ++index)
					{
						switch (innerPattern[index])
						{
							case '{':
								++nestedOpenCount;
								continue;
							case '}':
								++nestedCloseCount;
								if (nestedCloseCount == nestedOpenCount)
								{
									nestedEnd = index;
									continue;
								}
								continue;
							default:
								continue;
						}
					}
					string nestedPattern = innerPattern.Substring(nestedStart, nestedEnd + 1 - nestedStart);
					// Replace swaps every identical copy of the group, so repeated groups are all
					// resolved in one pass.
					pattern = pattern.Replace(nestedPattern, this.ParseOutput(nestedPattern, value));
				}
				else
				{
					// Stripping every bracket leaves text such as "LEFT(3" or "LEFT(ABC,3"; its
					// first three letters, which are case sensitive, select the function.
					string oper = innerPattern.Replace(")", "").Replace("}", "").Replace("{", "");
					int padWidth;
					string titleText;
					string upperText;
					switch (oper.Substring(0, 3))
					{
						// With one argument the value itself is parsed as a number and padded,
						// e.g. value "42" with "{LEADINGZERO(5)}" gives "00042"; with two
						// arguments the first argument is padded instead. Text that is not numeric
						// makes long.Parse throw.
						case "LEA":
							if (!oper.Contains(","))
							{
								padWidth = int.Parse(oper.Replace("LEADINGZERO(", ""));
								if (padWidth <= 0)
									throw new Exception("LEADINGZERO count must be greater than 0");
								pattern = pattern.Replace(innerPattern, long.Parse(value).ToString("D" + padWidth.ToString()));
								break;
							}
							string[] leadingZeroArgs = oper.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
							int padArgWidth = int.Parse(leadingZeroArgs[1].Trim());
							if (padArgWidth <= 0)
								throw new Exception("LEADINZERO count must be greater than 0");
							string numberText = leadingZeroArgs[0].Replace("LEADINGZERO(", "");
							pattern = pattern.Replace(innerPattern, long.Parse(numberText).ToString("D" + padArgWidth.ToString()));
							break;
						// Takes the first n characters of the value, or of the literal first
						// argument when two are given; an n longer than the text returns the whole
						// text.
						case "LEF":
							if (!oper.Contains(","))
							{
								int length = int.Parse(oper.Replace("LEFT(", ""));
								if (length <= 0)
									throw new Exception("LEFT index must be greater than 0");
								pattern = pattern.Replace(innerPattern, length > value.Length ? value : value.Substring(0, length));
								break;
							}
							string[] leftArgs = oper.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
							string leftText = leftArgs[0].Replace("LEFT(", "");
							int leftArgLength = int.Parse(leftArgs[1].Trim());
							if (leftArgLength <= 0)
								throw new Exception("LEFT index must be greater than 0");
							pattern = pattern.Replace(innerPattern, leftArgLength > leftText.Length ? leftText : leftText.Substring(0, leftArgLength));
							break;
						// Takes the last n characters, e.g. "{RIGHT(4)}" on "21241505" gives
						// "1505".
						case "RIG":
							if (!oper.Contains(","))
							{
								int rightLength = int.Parse(oper.Replace("RIGHT(", ""));
								if (rightLength <= 0)
									throw new Exception("RIGHT index must be greater than 0");
								pattern = pattern.Replace(innerPattern, rightLength > value.Length ? value : value.Substring(value.Length - rightLength));
								break;
							}
							string[] rightArgs = oper.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
							string rightText = rightArgs[0].Replace("RIGHT(", "");
							int rightArgLength = int.Parse(rightArgs[1].Trim());
							if (rightArgLength <= 0)
								throw new Exception("RIGHT index must be greater than 0");
							pattern = pattern.Replace(innerPattern, rightArgLength > rightText.Length ? rightText : rightText.Substring(rightText.Length - rightArgLength));
							break;
						// The start position is 1-based and is converted to 0-based. Unlike LEFT
						// and RIGHT, both forms read the value: "{MID(3,2)}" on "21241505" gives
						// "24". A start past the end gives "".
						case "MID":
							if (!oper.Contains(","))
							{
								int midStart = int.Parse(oper.Replace("MID(", "")) - 1;
								if (midStart < 0)
									throw new Exception("MID index must be greater than 0");
								pattern = pattern.Replace(innerPattern, midStart > value.Length ? "" : value.Substring(midStart));
								break;
							}
							string[] midArgs = oper.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
							int midArgStart = int.Parse(midArgs[0].Replace("MID(", "").Trim()) - 1;
							if (midArgStart < 0)
								throw new Exception("MID start index must be greater than 0");
							int midArgLength = int.Parse(midArgs[1].Trim());
							if (midArgLength <= 0)
								throw new Exception("MID length must be greater than 0");
							pattern = pattern.Replace(innerPattern, midArgStart > value.Length ? "" : (midArgLength > value.Length - midArgStart ? value.Substring(midArgStart) : value.Substring(midArgStart, midArgLength)));
							break;
						// For LCASE, NCASE and UCASE, an empty argument converts the value and any
						// other argument converts that literal text.
						case "LCA":
							string lowerText = oper.Replace("LCASE(", "");
							pattern = pattern.Replace(innerPattern, string.IsNullOrWhiteSpace(lowerText) ? value.ToLower() : lowerText.ToLower());
							break;
						case "NCA":
							titleText = oper.Replace("NCASE(", "");
							// Title casing uses the current culture, so the result can vary with
							// the thread's culture.
							pattern = pattern.Replace(innerPattern, string.IsNullOrWhiteSpace(titleText) ? System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(value) : System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(titleText));
							break;
						case "UCA":
							upperText = oper.Replace("UCASE(", "");
							pattern = pattern.Replace(innerPattern, string.IsNullOrWhiteSpace(upperText) ? value.ToUpper() : upperText.ToUpper());
							break;
						default:
							// The message quotes the whole OutputFormat, not just the group that
							// failed.
							throw new Exception("Invalid output format '" + this.OutputFormat + "'");
					}
				}
			}
			while (pattern.Contains("{"));
			return pattern;
		}

		/// <summary>
		/// Element names must match the ones LoadFromXml reads; ReplaceChars is joined with ';',
		/// which LoadFromXml splits on.
		/// </summary>
		public override XmlElement SaveToXml(XmlDocument xml)
		{
			XmlElement element = base.SaveToXml(xml);

			XmlElement node = xml.CreateElement("RemoveSpaces");
			node.InnerText = RemoveSpaces.ToString();
			element.AppendChild(node);
			node = xml.CreateElement("CheckRemoveChars");
			node.InnerText = CheckRemoveChars.ToString();
			element.AppendChild(node);
			node = xml.CreateElement("CheckRemoveExceptChars");
			node.InnerText = CheckRemoveExceptChars.ToString();
			element.AppendChild(node);
			node = xml.CreateElement("CheckReplaceChars");
			node.InnerText = CheckReplaceChars.ToString();
			element.AppendChild(node);
			node = xml.CreateElement("RemoveExceptChars");
			node.InnerText = RemoveExceptChars;
			element.AppendChild(node);
			node = xml.CreateElement("RemoveChars");
			node.InnerText = RemoveChars;
			element.AppendChild(node);
			node = xml.CreateElement("OutputFormat");
			node.InnerText = OutputFormat;
			element.AppendChild(node);
			node = xml.CreateElement("ReplaceChars");
			node.InnerText = string.Join(";", ReplaceChars);
			element.AppendChild(node);

			return element;
		}

		/// <summary>
		/// Loads the base settings first, then each property, passing optional through to
		/// SettingsLoader.
		/// </summary>
		public override ISettingsObject LoadFromXml(XmlNode xnMain, bool optional)
		{
			base.LoadFromXml(xnMain, optional);

			RemoveSpaces = SettingsLoader.LoadBoolean(xnMain, "RemoveSpaces", optional);
			CheckRemoveChars = SettingsLoader.LoadBoolean(xnMain, "CheckRemoveChars", optional);
			CheckRemoveExceptChars = SettingsLoader.LoadBoolean(xnMain, "CheckRemoveExceptChars", optional);
			CheckReplaceChars = SettingsLoader.LoadBoolean(xnMain, "CheckReplaceChars", optional);
			RemoveChars = SettingsLoader.LoadString(xnMain, "RemoveChars", optional);
			RemoveExceptChars = SettingsLoader.LoadString(xnMain, "RemoveExceptChars", optional);
			OutputFormat = SettingsLoader.LoadString(xnMain, "OutputFormat", optional);
			// An empty saved string splits into a list holding one empty entry, which FormatValue
			// skips because its length is not two.
			ReplaceChars = SettingsLoader.LoadString(xnMain, "ReplaceChars", optional).Split(';').ToList();

			return this;
		}

		/// <summary>
		/// Collects every problem as a ValidateResult; any exception from the test parse becomes a
		/// single "Invalid output format" message.
		/// </summary>
		public override List<ValidateResult> Validate()
		{
			List<ValidateResult> results = new List<ValidateResult>();

			try
			{
				// Braces are checked only when the parentheses balance, and the test parse runs
				// only when both balance. A null OutputFormat passes, because both counts are null
				// and ParseOutput returns the sample unchanged.
				if (OutputFormat?.Count(p => p == '(') != OutputFormat?.Count(p => p == ')'))
				{
					results.Add(new ValidateResult("Invalid number of '(' and ')' in output format : " + OutputFormat));
				}
				else if (OutputFormat?.Count(p => p == '{') != OutputFormat?.Count(p => p == '}'))
				{
					results.Add(new ValidateResult("Invalid number of '{' and '}' in output format : " + OutputFormat));
				}
				else
					ParseOutput(OutputFormat, "21241505");
			}
			catch (Exception)
			{
				results.Add(new ValidateResult("Invalid output format : " + OutputFormat));
			}

			if (CheckRemoveChars)
			{
				if (string.IsNullOrWhiteSpace(RemoveChars))
				{
					results.Add(new ValidateResult("Remove chars is checked but no chars specified"));
				}
			}

			if (CheckReplaceChars)
			{
				if (!ReplaceChars.Any())
				{
					results.Add(new ValidateResult("Replace chars is checked but no char substitutions specified"));
				}
			}

			// Independent of the check above: a list holding one empty entry passes the emptiness
			// check but fails this length check.
			if (CheckReplaceChars)
			{
				if (ReplaceChars.Any(p => p.Length != 2))
				{
					results.Add(new ValidateResult("Replace chars is invalid. Usage: ab;cd;ef"));
				}
			}

			// A keep-only filter with a blank allow list would strip every character, so it is
			// reported.
			if (CheckRemoveExceptChars)
			{
				if (string.IsNullOrWhiteSpace(RemoveExceptChars))
				{
					results.Add(new ValidateResult("Replace chars is checked but no char substitutions specified"));
				}
			}

			return results;
		}
	}
}
