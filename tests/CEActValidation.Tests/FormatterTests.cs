/*
 * Calls each field formatter's Execute directly, on one field that has one alternative per input
 * value, and checks the returned text, the formatted values and their rule-validity flags. For
 * every test, Run also asserts that exactly the alternatives not marked invalid are confirmed. The
 * cases cover character cleaning and output functions in the simple formatter, sign, separator and
 * decimal handling in the amount formatter, and layouts, ambiguous readings and month names in the
 * date formatter.
 */
using CEActExtraction.Settings;
using CEActRouting.Settings;
using CEActValidation.Settings.FieldFormatters;
using CECommon;
using CECommon.Structures;
using Dict = CEActExtraction.Settings.ExtractionTypes.Dictionary;

namespace CEActValidation.Tests;

/// <summary>
/// Field formatters run through Execute on extraction results, as the Validator runs them
/// </summary>
public class FormatterTests
{
    static readonly IProgress<ProgressMessage> progress = new Progress<ProgressMessage>();

    /// <summary>
    /// Returns the formatter's text together with each alternative's value and
    /// IsValidationRuleValid. The tests below expect that flag to be null for a formatted
    /// alternative and false for a failed one.
    /// </summary>
    static (string returned, string[] values, bool?[] valid) Run(FieldFormatterBase formatter, params string[] values)
    {
        var f = RuleTests.Field("F", values);
        var ret = formatter.Execute(new WorkflowDocument(), f, 1, progress, CancellationToken.None, SrcApplications.Validation);
        // Only an alternative that was formatted is confirmed
        Assert.All(f.Alternatives, p => Assert.Equal(p.IsValidationRuleValid != false, p.IsValidationConfirmed));
        return (ret, f.Alternatives.Select(p => p.Value).ToArray(), f.Alternatives.Select(p => p.IsValidationRuleValid).ToArray());
    }

    [Fact]
    public void SimpleFormatterCleansEachAlternative()
    {
        var formatter = new FieldFormatterSimple
        {
            RemoveSpaces = true, CheckRemoveChars = true, RemoveChars = "-/", CheckRemoveExceptChars = true,
            RemoveExceptChars = "0123456789Oo", CheckReplaceChars = true, ReplaceChars = ["oO", "O0", "abc"]
        };
        // Worked: 'AB-12 3/o' without spaces, '-' and '/' is 'AB123o'. Keeping only digits and O/o
        // gives '123o', and o to O then O to 0 gives '1230'. In the same way, '1o1' becomes '101',
        // and ' ' becomes empty.
        var res = Run(formatter, "AB-12 3/o", " ", "1o1");
        Assert.Equal("1230", res.returned);
        Assert.Equal(new[] { "1230", "", "101" }, res.values);
    }

    /// <summary>
    /// Worked: RIGHT(4) of 21241505 is 1505, and LEFT of that by 2 is 15. MID(3,2) is 24 and MID(7)
    /// is 05, counting from 1. LEADINGZERO pads to the width, LCASE(AB) lowers its argument, NCASE
    /// capitalises each word, and LEFT(9) on three characters keeps all three.
    /// </summary>
    [Theory]
    [InlineData("{LEFT({RIGHT(4)},2)}", "21241505", "15")]
    [InlineData("{MID(3,2)}-{MID(7)}", "21241505", "24-05")]
    [InlineData("NR{LEADINGZERO(6)}", "42", "NR000042")]
    [InlineData("{LEADINGZERO(12)}", "5000123456", "005000123456")]
    [InlineData("{UCASE()}/{LCASE(AB)}/{NCASE()}", "ab cd", "AB CD/ab/Ab Cd")]
    [InlineData("{LEFT(9)}", "abc", "abc")]
    public void SimpleFormatterOutputFormat(string outputFormat, string value, string expected)
    {
        var res = Run(new FieldFormatterSimple { OutputFormat = outputFormat }, value);
        Assert.Equal(expected, res.returned);
    }

    [Fact]
    public void AFailingAlternativeKeepsItsValueAndGetsTheError()
    {
        var formatter = new FieldFormatterSimple { Name = "Pad", OutputFormat = "{LEADINGZERO(4)}" };
        // 'x1' cannot be padded: it keeps its value and is marked invalid, while '7' becomes
        // '0007'. The returned text is the error because the first alternative failed.
        var res = Run(formatter, "x1", "7");
        Assert.StartsWith("Formatter 'Pad' failed: ", res.returned);
        Assert.Equal(new[] { "x1", "0007" }, res.values);
        Assert.Equal(new bool?[] { false, null }, res.valid);
    }

    /// <summary>
    /// The last separator is the decimal one, unless three digits follow a comma: '1,234' is
    /// 1234.00, and with AllowThreeDecimals '1,235' is 1.235 shown as 1.24. A leading or trailing
    /// minus counts only when negatives are allowed. A lone '-' or blank gives empty.
    /// </summary>
    [Theory]
    [InlineData("1.234.567,89", false, false, "1234567.89")]
    [InlineData("EUR 12,50-", true, false, "-12.50")]
    [InlineData("-1.50", true, false, "-1.50")]
    [InlineData("-12.50", false, false, "12.50")]
    [InlineData("12.-", true, false, "12.00")]
    [InlineData("1,234", false, false, "1234.00")]
    [InlineData("1,235", false, true, "1.24")]
    [InlineData(" ", false, false, "")]
    [InlineData("-0,50", true, false, "-0.50")]
    [InlineData(".50", false, false, "0.50")]
    [InlineData("12.5", false, false, "12.50")]
    [InlineData("-", true, false, "")]
    public void AmountFormatter(string value, bool negatives, bool threeDecimals, string expected)
    {
        var formatter = new FieldFormatterAmount { AllowNegativeAmounts = negatives, AllowThreeDecimals = threeDecimals };
        Assert.Equal(expected, Run(formatter, value).returned);
    }

    [Fact]
    public void AmountFormatterDefaultsEmptyFieldsAndUsesItsDecimalSign()
    {
        var formatter = new FieldFormatterAmount { DefaultEmptyField = true, OutputDecimalSign = ",", OutputDecimalCount = 3 };
        // An empty value defaults to 0 in the configured format ('0,000'). '1.234,50' is read as
        // 1234.5 and written with three decimals and a comma.
        Assert.Equal(new[] { "0,000", "1234,500" }, Run(formatter, "", "1.234,50").values);
        formatter.OutputDecimalCount = 0;
        // With no decimals 12.34 becomes 12, and the unreadable 'abc' falls back to 0 like the
        // empty value.
        Assert.Equal(new[] { "0", "12", "0" }, Run(formatter, "", "12.34", "abc").values);
    }

    /// <summary>
    /// Two-digit years split between 39 (2039) and 40 (1940). Year 2200 and 31 February are
    /// rejected, which leaves the value unchanged and invalid. Empty stays empty and valid. '6 3,
    /// 2016' shows that spaces and a comma act as separators.
    /// </summary>
    [Theory]
    [InlineData("4-5-2016", "04/05/2016")]
    [InlineData("2016.05.04", "04/05/2016")]
    [InlineData("6 3, 2016", "06/03/2016")]
    [InlineData("4.5.39", "04/05/2039")]
    [InlineData("4.5.40", "04/05/1940")]
    [InlineData("4-5-2200", null)]
    [InlineData("31-2-2016", null)]
    [InlineData("", "")]
    public void DateFormatterReadsEachSelectedLayout(string value, string expected)
    {
        var formatter = new FieldFormatterDate { DateFormatsList = [DateFormats.DD_MM_YYYY, DateFormats.DD_MM_YY, DateFormats.YYYY_MM_DD] };
        var res = Run(formatter, value);
        Assert.Equal(expected ?? value, res.values[0]);
        // A null expectation means the value is unchanged and invalid; every other case is
        // formatted and left unjudged.
        Assert.Equal(expected == null ? false : null, res.valid[0]);
    }

    /// <summary>
    /// '03/04/2016' reads as 4 March (MM_DD_YYYY, listed first) or as 3 April (DD_MM_YYYY). The
    /// past and today rules pick 3 April. The future rule picks 4 March for both 2090 and 2016,
    /// while the past rule with 2090 gives 3 April.
    /// </summary>
    [Theory]
    [InlineData(AmbiguousDateLogic.FirstValidInList, "03/04/2016", "04.03.2016")]
    [InlineData(AmbiguousDateLogic.NearestValidDateInPast, "03/04/2016", "03.04.2016")]
    [InlineData(AmbiguousDateLogic.NearestValidFromToday, "03/04/2016", "03.04.2016")]
    [InlineData(AmbiguousDateLogic.NearestValidDateInFuture, "04/03/2090", "04.03.2090")]
    [InlineData(AmbiguousDateLogic.NearestValidDateInFuture, "03/04/2016", "04.03.2016")]
    [InlineData(AmbiguousDateLogic.NearestValidDateInPast, "04/03/2090", "03.04.2090")]
    public void DateFormatterPicksOneOfSeveralReadings(AmbiguousDateLogic logic, string value, string expected)
    {
        var formatter = new FieldFormatterDate { DateFormatsList = [DateFormats.MM_DD_YYYY, DateFormats.DD_MM_YYYY], AmbiguousDateLogic = logic, OutputFormat = "dd.MM.yyyy" };
        Assert.Equal(expected, Run(formatter, value).returned);
    }

    [Fact]
    public void DateFormatterMapsMonthNamesWithItsDictionary()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        // The blank and 'junk' lines have no ';' pair. Latin1 encoding keeps the 'ä' in 'März'
        // readable.
        File.WriteAllLines(Path.Combine(folder, "months.txt"), ["january;01", "", "März;03", "junk", "mai;05"], System.Text.Encoding.Latin1);
        var dict = new Dict { Name = "Months", ConnectionString = "months.txt" };
        var formatter = new FieldFormatterDate { ProjectId = Guid.NewGuid(), Dictionary = dict, OutputFormat = "yyyy-MM-dd" };
        // The dictionary's relative ConnectionString is found through the project folder
        // registered for the formatter's ProjectId.
        ProjectsCollection.ProjectFolders[formatter.ProjectId] = folder;
        DatabasesCollection.AllItems.Add(dict);
        try
        {
            var res = Run(formatter, "5 MÄRZ 2016", "1. Mai 2016", "January 2016", "5 june 2016");
            // 'MÄRZ' matches 'März' and 'Mai' matches 'mai', regardless of case. 'January 2016'
            // has no day, and 'june' is not in the dictionary, so both stay unchanged and invalid.
            Assert.Equal(new[] { "2016-03-05", "2016-05-01", "January 2016", "5 june 2016" }, res.values);
            Assert.Equal(new bool?[] { null, null, false, false }, res.valid);
        }
        finally
        {
            DatabasesCollection.AllItems.Remove(dict);
            ProjectsCollection.ProjectFolders.Remove(formatter.ProjectId);
            Directory.Delete(folder, true);
        }
    }
}
