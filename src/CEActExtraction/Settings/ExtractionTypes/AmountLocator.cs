using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using CECommon.Interfaces;
using CECommon.Structures;

namespace CEActExtraction.Settings.ExtractionTypes
{
    /// <summary>
    /// Finds every amount (a number with two decimals, optionally with thousands separators) in the
    /// OCR lines of the documents' media. Each amount becomes one alternative whose value is written
    /// with a point and no thousands separators ("1.234,56" gives "1234.56").
    /// </summary>
    [Serializable]
    public class AmountLocator : BaseLocator
    {
        // Either groups of three digits with one separator ('.', ',' or ''') or plain digits, then
        // a decimal point or comma and two decimals; a date such as 12.05.2024 is no amount
        static readonly Regex AmountRegex = new Regex(@"(?<![\d.,])-?(?:\d{1,3}(?:([.,'])\d{3})(?:\1\d{3})*|\d+)[.,]\d{2}(?!\d|[.,]\d)", RegexOptions.Compiled);

        /// <summary>
        /// The amounts on the documents' OCR lines, in reading order; pattern (a regular expression)
        /// keeps only the values that match it
        /// </summary>
        public override List<IAlternative> Execute(object regionTemplate, List<WorkflowDocument> docs, int processId, IProgress<ProgressMessage> progress, CancellationToken ct, bool isTraining, string pattern, IDocumentProcess docProcess, bool isTest)
        {
            var result = new List<IAlternative>();

            foreach (var line in docs.SelectMany(d => d.Media).Where(m => m.OcrResults != null).SelectMany(m => m.OcrResults))
            {
                ct.ThrowIfCancellationRequested();
                if (string.IsNullOrEmpty(line.Text))
                {
                    continue;
                }

                foreach (Match match in AmountRegex.Matches(line.Text))
                {
                    string value = ToValue(match);
                    if (!string.IsNullOrEmpty(pattern) && !Regex.IsMatch(value, pattern))
                    {
                        continue;
                    }

                    // The amount's zone is its share of the line's width
                    double width = line.Right - line.Left;
                    result.Add(new Alternative
                    {
                        Value = value,
                        PageIndex = line.PageIndex,
                        Line = new OcrLine
                        {
                            Text = match.Value,
                            PageIndex = line.PageIndex,
                            Left = line.Left + width * match.Index / line.Text.Length,
                            Right = line.Left + width * (match.Index + match.Length) / line.Text.Length,
                            Top = line.Top,
                            Bottom = line.Bottom
                        }
                    });
                }
            }

            return result;
        }

        static string ToValue(Match match)
        {
            string text = match.Value;
            // Drop the thousands separator, then read the last character before the decimals as
            // the decimal separator
            if (match.Groups[1].Success)
            {
                text = text.Substring(0, text.Length - 3).Replace(match.Groups[1].Value, "") + text.Substring(text.Length - 3);
            }

            text = text.Substring(0, text.Length - 3) + "." + text.Substring(text.Length - 2);
            return decimal.Parse(text, CultureInfo.InvariantCulture).ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
