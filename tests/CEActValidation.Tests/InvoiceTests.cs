/*
 * Runs the invoice rule's ExecuteMulti the way the Validator does, on a one-document batch built
 * by Run. A tax-rate CSV, a currency dictionary and an amounts locator are registered in the
 * global collections where the rule looks them up. The constructor writes the files to a temp
 * folder and registers the items, and Dispose removes them, restores the executing assembly and
 * deletes the folder. Tests pass amount values by field name, and optionally OCR lines for the
 * locator. They then check the rule's overall result and each field's value, validity and error
 * text.
 */
using CEActExtraction.Settings;
using CEActExtraction.Settings.ExtractionTypes;
using CEActValidation.Settings;
using CEActValidation.Settings.ValidationRules;
using CECommon;
using CECommon.Interfaces;
using CECommon.Structures;

namespace CEActValidation.Tests;

/// <summary>
/// The invoice rule run as the Validator runs it: ExecuteMulti on a document's results, with the
/// tax rates, currency dictionary and amounts locator registered where the rule looks them up.
/// </summary>
public class InvoiceTests : IDisposable
{
    readonly string folder = Path.Combine(Path.GetTempPath(), "invoice-" + Guid.NewGuid().ToString("N"));
    readonly ExecutingAssembly oldAssembly = Global.ExecutingAssembly;
    readonly LocalDatabase taxRates;
    readonly CEActExtraction.Settings.ExtractionTypes.Dictionary currency;
    readonly AmountLocator locator = new AmountLocator { Name = "Amounts" };
    readonly ValidationRuleInvoice rule;
    /// <summary>
    /// Field names that Run marks as not extracted (TrainingStates.Unknwon); a test fills this
    /// before calling Run.
    /// </summary>
    readonly HashSet<string> notFound = new();

    public InvoiceTests()
    {
        Directory.CreateDirectory(folder);
        // Country followed by up to four rates; empty cells are absent rates. FR's '5,5' uses a
        // decimal comma.
        File.WriteAllLines(Path.Combine(folder, "taxrates.csv"), new[] { "Country;Rate1;Rate2;Rate3;Rate4", "DK;25;;;", "DE;19;7;;", "FR;20;5,5;;" });
        // Text-to-code pairs. IsReplaceValues makes a match replace the Currency value, so 'kr'
        // becomes 'DKK' and both 'eur' and 'euro' become 'EUR'.
        File.WriteAllLines(Path.Combine(folder, "currency.txt"), new[] { "kr;DKK", "eur;EUR", "euro;EUR" }, System.Text.Encoding.Latin1);
        taxRates = new LocalDatabase { Name = "TaxRates", ConnectionString = Path.Combine(folder, "taxrates.csv") };
        currency = new CEActExtraction.Settings.ExtractionTypes.Dictionary { Name = "Currency", ConnectionString = Path.Combine(folder, "currency.txt"), IsReplaceValues = true };
        DatabasesCollection.AllItems.AddRange(new BaseDataset[] { taxRates, currency });
        LocatorsCollection.AllItems.Add(locator);
        rule = new ValidationRuleInvoice { Name = "Invoice", FieldCountry = "Country", TaxRatesDatabase = taxRates, CurrencyDatabase = currency, LocatorAmounts = locator };
        ValidationRulesCollection.InvoiceValidationRules.Add(rule);
        Global.ExecutingAssembly = ExecutingAssembly.Process;
    }

    public void Dispose()
    {
        DatabasesCollection.AllItems.Remove(taxRates);
        DatabasesCollection.AllItems.Remove(currency);
        LocatorsCollection.AllItems.Remove(locator);
        ValidationRulesCollection.InvoiceValidationRules.Remove(rule);
        Global.ExecutingAssembly = oldAssembly;
        Directory.Delete(folder, true);
    }

    // Runs the rule on a document whose fields (named as the rule's fields, all mapped to the
    // rule) hold the values; the Total's alternative sits on the totals line at 80-82% of page 0
    (IValidationRuleResult Result, Dictionary<string, IExtractionResult> Fields) Run(string country, Dictionary<string, string> values, params string[] ocrLines)
    {
        var doc = new WorkflowDocument();
        // Lines are stacked upwards so the last one is the totals line. With two lines the first
        // spans 78-80 and the last 80-82, and both run 5-95 across.
        doc.Media.Add(new Medium { PageCount = 1, OcrResults = ocrLines.Select((t, i) => new OcrLine { Text = t, PageIndex = 0, Left = 5, Right = 95, Top = 80 - 2 * (ocrLines.Length - 1 - i), Bottom = 82 - 2 * (ocrLines.Length - 1 - i) }).ToList() });
        var settings = new ValidationSettings();
        foreach (var field in rule.Fields.Take(20))
        {
            // Each of the rule's fields gets a visible profile field, tied back to the rule and to
            // that exact rule field.
            settings.DocumentValFields.Add(new ValidationField { Name = field.Name, IsVisible = true, ValidationRuleId = rule.Id, ValidationRuleFieldId = field.Id });
            var res = new ExtractionResult { ExtractionField = new ExtractionField { Name = field.Name }, TrainingState = notFound.Contains(field.Name) ? TrainingStates.Unknwon : TrainingStates.New };
            // Names with no given value get an empty value; every alternative sits on the totals
            // line of page 0.
            res.Alternatives.Add(new Alternative { Value = values.GetValueOrDefault(field.Name, ""), PageIndex = 0, Line = new OcrLine { PageIndex = 0, Left = 80, Right = 95, Top = 80, Bottom = 82 } });
            doc.ExtractionResults.Results.Add(res);
        }
        // Country is not one of the rule's fields; the rule reads it by the name set in
        // FieldCountry.
        doc.ExtractionResults.Results.Add(new ExtractionResult { ExtractionField = new ExtractionField { Name = "Country" }, Value = country });
        var docProcess = new DocumentProcess { Documents = { doc } };

        var result = rule.ExecuteMulti(doc, doc.ExtractionResults.Results, docProcess, 1, new Progress<ProgressMessage>(), CancellationToken.None, settings);
        return (result, doc.ExtractionResults.Results.ToDictionary(p => p.ExtractionField.Name, p => p));
    }

    /// <summary>
    /// Pairs consecutive strings as name and value: ('Currency', 'kr', 'Total', '0.00') gives
    /// Currency = kr and Total = 0.00.
    /// </summary>
    static Dictionary<string, string> Amounts(params string[] nameValues) =>
        nameValues.Chunk(2).ToDictionary(p => p[0], p => p[1]);

    // A rate with decimals (5,5 in the file) is written back as 5.50
    [Theory]
    [InlineData("DK", "kr", "DKK", "100,00", "25.00", "125.00", "25.00")]
    [InlineData("FR", "eur", "EUR", "200.00", "11.00", "211.00", "5.50")]
    public void AmountsThatAddUpAreValid(string country, string currencyText, string currencyCode, string net, string tax, string total, string rate)
    {
        // DK: 100 net at 25% gives 25 tax and a 125 total. FR: 200 at 5.5% gives 11 tax and a 211
        // total. The net also serves as SubTotal and the tax as TaxTotal.
        var (result, fields) = Run(country, Amounts("Currency", currencyText, "NetAmount1", net, "TaxAmount1", tax, "SubTotal", net, "TaxTotal", tax, "Total", total));

        Assert.True(result.IsValidAll, result.ErrDescription);
        Assert.All(fields.Values.Where(p => p.ExtractionField.Name != "Country"), p => Assert.True(p.IsValidationValid, p.ExtractionField.Name));
        // The currency text is replaced by its code, amounts use a decimal point, and TaxRate1
        // gets the rate that matched.
        Assert.Equal(currencyCode, fields["Currency"].Value);
        Assert.Equal(net.Replace(",", "."), fields["NetAmount1"].Value);
        Assert.Equal(rate, fields["TaxRate1"].Value);
    }

    [Fact]
    public void WrongTotalMakesTheFieldsInvalid()
    {
        // 100 + 25 is 125, not the stated 130.
        var (result, fields) = Run("DK", Amounts("Currency", "kr", "NetAmount1", "100.00", "TaxAmount1", "25.00", "SubTotal", "100.00", "TaxTotal", "25.00", "Total", "130.00"));

        Assert.False(result.IsValidAll);
        Assert.StartsWith("Total amount (130.00) does not match the sum of the subtotals", result.ErrDescription);
        Assert.False(fields["Total"].IsValidationValid);
        // The rule's error text is copied to the other fields as well, not only to Total.
        Assert.Equal(result.ErrDescription, fields["NetAmount1"].ErrDescription);
    }

    [Fact]
    public void TaxAtARateTheCountryDoesNotHaveIsInvalid()
    {
        // 10% is no Danish rate (the file gives DK 25% only)
        var (result, fields) = Run("DK", Amounts("Currency", "kr", "NetAmount1", "100.00", "TaxAmount1", "10.00", "SubTotal", "100.00", "TaxTotal", "10.00", "Total", "110.00"));

        Assert.False(result.IsValidAll);
        Assert.Equal("Net and tax amount 1 do not match a valid tax rate", result.ErrDescription);
        // TaxRate1 still gets the computed 10 percent (10 of 100), but the tax amount is marked
        // invalid.
        Assert.Equal("10.00", fields["TaxRate1"].Value);
        Assert.False(fields["TaxAmount1"].IsValidationValid);
    }

    [Fact]
    public void MissingNetAmountsAreFoundOnTheTotalsLine()
    {
        // Net amounts not found; the tax amounts, subtotal and total were. The amounts locator reads
        // the OCR lines and the search picks 100 at 19% and 50 at 7% (a date and the line above the
        // totals are no candidates).
        var (result, fields) = Run("DE", Amounts("Currency", "euro", "TaxAmount1", "19.00", "TaxAmount2", "3.50", "SubTotal", "150.00", "TaxTotal", "22.50", "Total", "172.50"),
            "Artikel 1 x 1.150,00 1.150,00",
            "Datum 12.05.2024 Netto 19% 100,00 MwSt 19,00 Netto 7% 50,00 MwSt 3,50 Summe 150,00 MwSt 22,50 Gesamt 172,50");

        Assert.True(result.IsValidAll, result.ErrDescription);
        Assert.Equal("0.00", fields["NetAmount0"].Value);
        Assert.Equal("100.00", fields["NetAmount1"].Value);
        Assert.Equal("50.00", fields["NetAmount2"].Value);
        Assert.Equal("19.00", fields["TaxRate1"].Value);
        Assert.Equal("7.00", fields["TaxRate2"].Value);
        Assert.Equal("EUR", fields["Currency"].Value);
        Assert.Equal(0, fields["NetAmount1"].Alternatives.Single().PageIndex);
        // A net amount supplied by the search stays unconfirmed, so it still needs a manual check.
        Assert.False(fields["NetAmount2"].IsValidationConfirmed);
    }

    [Fact]
    public void AFourthPairAndCostsAddUpAndTheExtractedSubtotalsStay()
    {
        // NetAmount1 was not found: it is derived from its tax at Germany's first rate (19%)
        notFound.Add("NetAmount1");
        // 19.00 at 19% gives a net of 100.00. Then the subtotal is 100 + 50 = 150, the tax total
        // 19 + 3.50 = 22.50, and 150 + 22.50 + Cost1 10.00 = 182.50.
        var (result, fields) = Run("DE", Amounts("Currency", "eur", "TaxAmount1", "19.00", "NetAmount4", "50.00", "TaxAmount4", "3.50",
            "Cost1", "10.00", "SubTotal", "150.00", "TaxTotal", "22.50", "Total", "182.50"));

        Assert.True(result.IsValidAll, result.ErrDescription);
        // SubTotal and TaxTotal keep their extracted values, and only the missing net is filled
        // in.
        Assert.Equal(["100.00", "150.00", "22.50"], new[] { "NetAmount1", "SubTotal", "TaxTotal" }.Select(p => fields[p].Value));
    }

    [Theory]
    [InlineData(false, false)]
    [InlineData(true, true)]
    public void ZeroTotalIsValidOnlyWhenAllowed(bool allowZeroTotal, bool valid)
    {
        // xUnit creates a new instance for each test, and Dispose unregisters the rule, so this
        // setting does not reach other tests.
        rule.AllowZeroTotal = allowZeroTotal;

        // Only Total is given; every other amount field stays empty.
        var (result, fields) = Run("DK", Amounts("Currency", "kr", "Total", "0.00"));

        Assert.Equal(valid, result.IsValidAll);
        Assert.Equal(valid, fields["Total"].IsValidationValid);
        Assert.Equal(valid ? null : "Total amount cannot be 0", result.ErrDescription);
    }
}
