/*
 * Runs each kind of validation rule through Execute on fields built by Field, and checks the
 * validity, error text and rewritten value the rule leaves on the field. Run supplies an empty
 * WorkflowDocument when a test gives none and passes the batch through; RunOne wraps a single
 * value and also checks that the overall result agrees with the flag set on the alternative. Tests
 * that need a formatter, dictionary or project folder put it into the shared static collections
 * and take it out again in a finally block, so other tests don't see it. The last test checks that
 * rules survive a round trip through SaveToXml and LoadFromXml.
 */
using System.Xml;
using CEActExtraction.Settings;
using CEActRouting.Settings;
using CEActValidation.Settings;
using CEActValidation.Settings.FieldFormatters;
using CEActValidation.Settings.ValidationRules;
using CEActValidation.Settings.ValidationRules.ValidationRuleFunctions;
using CECommon;
using CECommon.Interfaces;
using CECommon.Structures;
using Dict = CEActExtraction.Settings.ExtractionTypes.Dictionary;

namespace CEActValidation.Tests;

/// <summary>
/// Validation rules run through Execute on extraction results, as the Validator runs them
/// </summary>
public class RuleTests
{
    /// <summary>
    /// Nothing reads these reports; the rules only need somewhere to send them.
    /// </summary>
    static readonly IProgress<ProgressMessage> progress = new Progress<ProgressMessage>();

    /// <summary>
    /// Each value becomes one Alternative, in order; with no values the field has no alternatives
    /// at all, which one test relies on.
    /// </summary>
    internal static ExtractionResult Field(string name, params string[] values)
    {
        var f = new ExtractionResult { ExtractionField = new ExtractionField { Name = name } };
        foreach (var v in values)
            f.Alternatives.Add(new Alternative { Value = v });
        return f;
    }

    static IValidationRuleResult Run(ValidationRuleBase rule, ExtractionResult f, WorkflowDocument doc = null, IDocumentProcess batch = null)
    {
        // Only the field-list test passes its own document and batch; every other rule gets a
        // fresh document and a null batch.
        return rule.Execute(doc ?? new WorkflowDocument(), f, 1, progress, CancellationToken.None, SrcApplications.Validation, batch);
    }

    static (bool valid, string err, string value) RunOne(ValidationRuleBase rule, string value)
    {
        var f = Field("F", value);
        var res = Run(rule, f);
        // The overall result must agree with the flag set on the single alternative.
        Assert.Equal(res.IsValidAll, f.Alternatives[0].IsValidationRuleValid);
        // f.Value is read after Execute, so rules that rewrite the value (date, SSN, VAT, list)
        // can be checked.
        return (res.IsValidAll, res.ErrDescription, f.Value);
    }

    /// <summary>
    /// The empty string passes when empty is allowed, even with MinLength 2, while a single space
    /// counts as empty. "1-2" passes the allowed-chars check but fails because '-' is also
    /// unallowed, and "12a" fails only on the 'a'.
    /// </summary>
    [Theory]
    [InlineData("12", false, true, null)]
    [InlineData("", true, true, null)]
    [InlineData(" ", false, false, "Value cannot be empty")]
    [InlineData("1", false, false, "Value must contain atleast 2 characters")]
    [InlineData("12345", false, false, "Value cannot contain more then 4 characters")]
    [InlineData("12a", false, false, "Value can only contain characters: 0123456789-")]
    [InlineData("1-2", false, false, "Value cannot contain characters: -")]
    public void SimpleRule(string value, bool allowEmpty, bool valid, string err)
    {
        var rule = new ValidationRuleSimple
        {
            AllowEmptyField = allowEmpty, CheckMinLength = true, MinLength = 2, CheckMaxLength = true, MaxLength = 4,
            CheckAllowedChars = true, AllowedChars = "0123456789-", CheckUnallowedChars = true, UnallowedChars = "-"
        };
        var res = RunOne(rule, value);
        Assert.Equal(valid, res.valid);
        Assert.Equal(err, res.err);
    }

    [Fact]
    public void EachAlternativeIsMarkedAndAFieldWithoutAlternativesGetsABlankOne()
    {
        var rule = new ValidationRuleSimple { CheckAllowedChars = true, AllowedChars = "0123456789" };
        var f = Field("F", "12a", "12");
        f.Alternatives[1].ErrDescription = "old error";
        var res = Run(rule, f);
        // One failing alternative makes IsValidAll false, while IsValidAny stays true because the
        // second one passes.
        Assert.False(res.IsValidAll);
        Assert.True(((ValidationRuleResult)res).IsValidAny);
        Assert.Equal([false, true], f.Alternatives.Select(p => p.IsValidationRuleValid == true));
        // The error left on the passing alternative from before is cleared to an empty string.
        Assert.Equal("", f.Alternatives[1].ErrDescription);
        Assert.False(f.IsValidationValid);

        var empty = Field("F");
        // A field without alternatives gets one blank alternative added, which fails as empty
        // under the rule's default settings.
        Assert.False(Run(rule, empty).IsValidAll);
        Assert.Single(empty.Alternatives);
        Assert.Equal("Value cannot be empty", empty.ErrDescription);
    }

    /// <summary>
    /// A value passes if it matches either pattern. "12-34" becomes "1234" once '-' is ignored and
    /// matches the first pattern; "ab 12" becomes "ab12" once spaces are ignored and matches the
    /// second without regard to case. "x1234" and "xEUR" fail, so a pattern has to cover the whole
    /// value, not just part of it.
    /// </summary>
    [Theory]
    [InlineData("12-34", false, true)]
    [InlineData("ab 12", false, true)]
    [InlineData("x1234", false, false)]
    [InlineData("xEUR", false, false)]
    [InlineData("", true, true)]
    [InlineData("  ", false, false)]
    public void RegexRule(string value, bool allowEmpty, bool valid)
    {
        // Patterns[0] is used at once, so this constructor must already have created a first
        // pattern.
        var rule = new ValidationRuleRegex(true) { AllowEmptyField = allowEmpty };
        rule.Patterns[0].SearchPattern = "[0-9]{4}";
        rule.Patterns[0].IgnoreChars = "-";
        rule.Patterns.Add(new Pattern(true) { SearchPattern = "[A-Z]{2}[0-9]{2}|EUR", IgnoreCase = true, IgnoreSpaces = true });
        var res = RunOne(rule, value);
        Assert.Equal(valid, res.valid);
        Assert.Equal(valid ? null : "Field does not match any of the given formats", res.err);
    }

    [Fact]
    public void RegexRuleWithoutPatternsFailsEveryValue()
    {
        // A rule built without patterns has nothing a value can match.
        Assert.False(RunOne(new ValidationRuleRegex(), "x").valid);
    }

    /// <summary>
    /// The reference date is 10 March 2016 at 14:00, with a limit of 5 days on each side. Day-first
    /// input with '-', '.', ' ' or no separator is rewritten as dd/MM/yyyy: "6-3-2016" becomes
    /// 06/03/2016, four days back, and passes. "5.3.2016" is rejected as too far back and "16 03
    /// 2016" as too far ahead. "31/02/2016" is not a real date and is left as typed.
    /// </summary>
    [Theory]
    [InlineData("6-3-2016", false, true, "06/03/2016", null)]
    [InlineData("", true, true, "", null)]
    [InlineData("", false, false, "", "Date cannot be empty")]
    [InlineData("31/02/2016", false, false, "31/02/2016", "Date is not in a valid format")]
    [InlineData("5.3.2016", false, false, "05/03/2016", "Date cannot be more then 5 days in the past")]
    [InlineData("16 03 2016", false, false, "16/03/2016", "Date cannot be more then 5 days in the future")]
    [InlineData("15032016", false, true, "15/03/2016", null)]
    public void DateRule(string value, bool allowEmpty, bool valid, string after, string err)
    {
        var rule = new ValidationRuleDate
        {
            AllowEmptyField = allowEmpty, ReferenceDate = new DateTime(2016, 3, 10, 14, 0, 0),
            CheckDaysBefore = true, DaysBefore = 5, CheckDaysAfter = true, DaysAfter = 5
        };
        var res = RunOne(rule, value);
        Assert.Equal((valid, err, after), res);
    }

    [Fact]
    public void DateRuleUsesItsFormatterFromTheCollection()
    {
        // Reads month first and writes yyyy-MM-dd; it goes into the static collection so the rule
        // can find it by FormatterId.
        var fmt = new FieldFormatterDate { OutputFormat = "yyyy-MM-dd", DateFormatsList = [DateFormats.MM_DD_YYYY] };
        FieldFormattersCollection.DateFieldFormatters.Add(fmt);
        try
        {
            var rule = new ValidationRuleDate { FormatterId = fmt.Id };
            Assert.Equal((true, null, "2016-12-24"), RunOne(rule, "12/24/2016"));
            // Read month first, "24/12/2016" has month 24 and fails.
            Assert.False(RunOne(rule, "24/12/2016").valid);
        }
        finally
        {
            // Removed again so later tests don't pick up this formatter.
            FieldFormattersCollection.DateFieldFormatters.Remove(fmt);
        }
    }

    [Theory]
    [InlineData("NL91 ABNA 0417 1643 00", true)]
    [InlineData("gb82west12345698765432", true)]
    [InlineData("NL91ABNA0417164301", false)]
    [InlineData("NL9", false)]
    [InlineData("NL91-ABNA-0417-1643-00", false)]
    [InlineData("", false)]
    public void FunctionRuleIban(string value, bool valid)
    {
        // IBAN is the default function type. Spaces and lower case are accepted and dashes are
        // not; the empty string fails here even though AllowEmptyField is set.
        var rule = new ValidationRuleFunction { AllowEmptyField = true };
        Assert.IsType<FunctionIban>(rule.FunctionTypeObject);
        var res = RunOne(rule, value);
        Assert.Equal((valid, valid ? null : "IBAN number is not valid"), (res.valid, res.err));
    }

    [Theory]
    [InlineData("111.222.333", Country.Netherlands, true, "111222333")]
    [InlineData("111222333", Country.Belgium, false, "111222333")]
    [InlineData("93.05.18-223.61", Country.Belgium, true, "93051822361")]
    [InlineData("01.01.01-001.26", Country.Belgium, true, "01010100126")]
    [InlineData("15.01.01-001.29", Country.Belgium, true, "15010100129")]
    [InlineData("05.01.01-001.81", Country.Belgium, true, "05010100181")]
    public void FunctionRuleSsnChecksOnlyTheSelectedCountries(string value, Country country, bool valid, string after)
    {
        // Only the countries added to the function are checked: the same nine digits pass for the
        // Netherlands but fail for Belgium. Valid Belgian numbers come back with their dots and
        // dash removed.
        var rule = new ValidationRuleFunction { FunctionType = ValidationRuleFunctionTypes.Ssn };
        ((FunctionSsn)rule.FunctionTypeObject).Countries.Add(country);
        var res = RunOne(rule, value);
        Assert.Equal((valid, after), (res.valid, res.value));
    }

    [Theory]
    [InlineData("nl 0044.95.445.B01", false, Country.Netherlands, true, "NL004495445B01")]
    [InlineData("004495445B01", true, Country.Netherlands, true, "NL004495445B01")]
    [InlineData("DE 136 695 976", false, Country.Germany, true, "DE136695976")]
    [InlineData("NL004495445B01", true, Country.Germany, false, "NL004495445B01")]
    [InlineData("18547290", true, Country.Romania, true, "RO0018547290")]
    [InlineData("EE100000010", false, Country.Estonia, true, "EE100000010")]
    [InlineData("", true, Country.Netherlands, false, "")]
    public void FunctionRuleVatChecksOnlyTheSelectedCountries(string value, bool format, Country country, bool valid, string after)
    {
        // France plus one other country is selected. Separators and lower case are normalised even
        // when FormatValue is off ("nl 0044.95.445.B01" becomes "NL004495445B01"). With
        // FormatValue on, the country prefix is added to a bare number ("18547290" becomes
        // "RO0018547290"). An NL number fails when only Germany and France are selected.
        var rule = new ValidationRuleFunction { FunctionType = ValidationRuleFunctionTypes.Vat };
        var vat = Assert.IsType<FunctionVat>(rule.FunctionTypeObject);
        vat.FormatValue = format;
        vat.Countries.AddRange([Country.France, country]);
        var res = RunOne(rule, value);
        Assert.Equal((valid, after), (res.valid, res.value));
        Assert.Equal(valid ? null : "VAT number does not not match any of the selected formats", res.err);
    }

    static ValidationRuleList FixedList(bool restricted, bool allowEmpty)
    {
        var rule = new ValidationRuleList { IsRestricted = restricted, AllowEmptyField = allowEmpty };
        // Each item has the displayed text first and the stored value second: typing "yes" stores
        // "Y" and shows "Yes".
        rule.ListTypeObject.ValuesList.AddRange([new ValidationListItem("Yes", "Y"), new ValidationListItem("No", "N")]);
        return rule;
    }

    /// <summary>
    /// A value is found by its display text, without regard to case, or by its stored value ("n"
    /// gives "N"/"No"). When the list is not restricted, an unknown value passes unchanged and gets
    /// no display value. A null value is treated as the empty string.
    /// </summary>
    [Theory]
    [InlineData("yes", true, false, true, "Y", "Yes")]
    [InlineData("n", true, false, true, "N", "No")]
    [InlineData("maybe", true, false, false, "maybe", null)]
    [InlineData("maybe", false, false, true, "maybe", null)]
    [InlineData("", true, true, true, "", "")]
    [InlineData(null, true, true, true, "", "")]
    [InlineData("", true, false, false, "", null)]
    public void FixedListRule(string value, bool restricted, bool allowEmpty, bool valid, string after, string display)
    {
        var rule = FixedList(restricted, allowEmpty);
        var f = Field("F", value);
        var res = Run(rule, f);
        Assert.Equal((valid, after, display), (res.IsValidAll, f.Value, f.Alternatives[0].DisplayValue));
        Assert.Equal(valid ? null : "Value cannot be found in the list", res.ErrDescription);
        Assert.Equal(2, rule.ListTypeObject.ValuesList.Count); // no blank entry joins the saved values
    }

    [Fact]
    public void ListRuleRefusesAValueMatchingTwoDisplayValues()
    {
        var rule = FixedList(true, false);
        rule.ListTypeObject.ValuesList.Add(new ValidationListItem("Yes", "J"));
        // When a value matches the display text of two items, Execute throws rather than choosing
        // one.
        Assert.Throws<Exception>(() => Run(rule, Field("F", "Yes")));
    }

    [Theory]
    [InlineData(true, "germany", true, "DE", "Germany")]
    [InlineData(true, "nl", true, "NL", "Netherlands")]
    [InlineData(false, "Netherlands", true, "Netherlands", "Netherlands")]
    [InlineData(false, "NL", false, "NL", null)]
    public void DictionaryListRuleReadsTheDictionaryFile(bool replaceValues, string value, bool valid, string after, string display)
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        // Each line is "display;value". The third line repeats "germany" in lower case, and only
        // two values end up in the list, so it is dropped and the first line's "DE" wins.
        File.WriteAllLines(Path.Combine(folder, "countries.txt"), ["Germany;DE", "Netherlands;NL", "germany;XX"], System.Text.Encoding.Latin1);
        var dict = new Dict { Name = "Countries", ProjectId = Guid.NewGuid(), ConnectionString = "countries.txt", IsReplaceValues = replaceValues };
        // The dictionary's relative file name is resolved against this folder, registered under
        // its project id.
        ProjectsCollection.ProjectFolders[dict.ProjectId] = folder;
        DatabasesCollection.AllItems.Add(dict);
        try
        {
            // With IsReplaceValues on, "germany" or "nl" is stored as the code, with the country
            // name shown. With it off, "Netherlands" passes unchanged while "NL" fails.
            var rule = new ValidationRuleList { ListType = ValidationRuleListTypes.Dictionary, IsRestricted = true };
            ((ValidationRuleListTypeDict)rule.ListTypeObject).DictionaryId = dict.Id;
            var f = Field("Country", value);
            Assert.Equal((valid, after, display), (Run(rule, f).IsValidAll, f.Value, f.Alternatives[0].DisplayValue));
            Assert.Equal(2, rule.ListTypeObject.ValuesList.Count);
        }
        finally
        {
            DatabasesCollection.AllItems.Remove(dict);
            ProjectsCollection.ProjectFolders.Remove(dict.ProjectId);
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void FieldListRuleTakesTheValuesOfAnotherFieldOfTheDocumentOrBatch()
    {
        var doc = new WorkflowDocument();
        // The blank alternative " " is part of the source field's values.
        doc.ExtractionResults.Results.Add(Field("Codes", "A1", " ", "B2"));
        var batch = new DocumentProcess();
        batch.ExtractionResults.Results.Add(Field("BatchCodes", "Z9"));
        var rule = new ValidationRuleList { ListType = ValidationRuleListTypes.ExtractionField, IsRestricted = true, AllowEmptyField = true };
        var list = (ValidationRuleListTypeField)rule.ListTypeObject;

        // Field names match without regard to case: "codes" finds "Codes".
        list.FieldName = "codes";
        var f = Field("F", "b2", "", "C3");
        var res = Run(rule, f, doc, batch);
        // "b2" is rewritten to the list's "B2", the blank passes because empty is allowed, and
        // "C3" stays as typed but fails.
        Assert.Equal(["B2", "", "C3"], f.Alternatives.Select(p => p.Value));
        Assert.Equal([true, true, false], f.Alternatives.Select(p => p.IsValidationRuleValid == true));
        // The list holds a blank entry and the codes in order; the blank alternative " " is not
        // kept as its own entry.
        Assert.Equal(["", "A1", "B2"], list.ValuesList.Select(p => p.Value));

        // A batch field is validated with no document
        list.FieldName = "BatchCodes";
        // A batch field is found with a null document.
        Assert.True(rule.Execute(null, Field("F", "z9"), 1, progress, CancellationToken.None, SrcApplications.Validation, batch).IsValidAll);

        list.FieldName = "Missing";
        // A field name that matches no field in the document or the batch throws.
        Assert.Throws<Exception>(() => Run(rule, Field("F", "x"), doc, batch));
    }

    [Fact]
    public void RulesReloadFromTheirXml()
    {
        var xml = new XmlDocument();
        var date = new ValidationRuleDate { Name = "D", ReferenceDate = new DateTime(2016, 3, 10), CheckDaysAfter = true, DaysAfter = 2, FormatterId = Guid.NewGuid() };
        var list = FixedList(true, false);
        ((ValidationRuleListTypeFixed)list.ListTypeObject).IsReplaceValues = true;
        var vat = new ValidationRuleFunction { FunctionType = ValidationRuleFunctionTypes.Vat };
        ((FunctionVat)vat.FunctionTypeObject).Countries.AddRange([Country.Germany, Country.Netherlands]);

        // The round trip keeps the id, name, reference date, day limit and formatter id.
        var date2 = (ValidationRuleDate)new ValidationRuleDate().LoadFromXml(date.SaveToXml(xml), false);
        Assert.Equal((date.Id, "D", date.ReferenceDate, 2, date.FormatterId), (date2.Id, date2.Name, date2.ReferenceDate, date2.DaysAfter, date2.FormatterId));
        // Clearing the formatter id makes the check use the default day-first format: 13/03 is
        // three days after the reference date, past the limit of 2.
        date2.FormatterId = Guid.Empty;
        Assert.False(RunOne(date2, "13/03/2016").valid);

        var list2 = (ValidationRuleList)new ValidationRuleList().LoadFromXml(list.SaveToXml(xml), false);
        // IsReplaceValues survives the round trip, so "no" is still stored as "N".
        Assert.Equal((true, null, "N"), RunOne(list2, "no"));

        var vat2 = (ValidationRuleFunction)new ValidationRuleFunction().LoadFromXml(vat.SaveToXml(xml), false);
        // The selected countries keep their order.
        Assert.Equal([Country.Germany, Country.Netherlands], ((FunctionVat)vat2.FunctionTypeObject).Countries);

        // A function rule saved without its function element loads only when that is optional
        var bare = new ValidationRuleSimple().SaveToXml(xml);
        Assert.Throws<Exception>(() => new ValidationRuleFunction().LoadFromXml(bare, false));
        // When the function element is optional, the rule loads with a VAT function.
        Assert.IsType<FunctionVat>(((ValidationRuleFunction)new ValidationRuleFunction().LoadFromXml(bare, true)).FunctionTypeObject);
    }
}
