/*
 * Runs Validator.Execute end to end on small in-memory batches, the way the workflow service calls
 * it. The constructor points the global executing assembly at the process, compiles an empty
 * script folder, registers a digits-only regex rule and hooks the profile lookup to the local
 * profiles list, and Dispose undoes each of these. Profile, Document and MultiProfile build the
 * settings and documents each test passes in. Profile also records every profile it builds, so the
 * lookup can resolve the ids that mappings use.
 */
using CEActValidation.Settings;
using CEActValidation.Settings.FieldFormatters;
using CEActValidation.Settings.ValidationRules;
using CECommon;
using CECommon.Interfaces;
using CECommon.Structures;
using CEScripting;

namespace CEActValidation.Tests;

/// <summary>
/// Validator.Execute as the workflow service calls it: the project's scripts compiled and loaded,
/// then a batch validated with a multi profile that maps document types to profiles
/// </summary>
public class ExecuteTests : IDisposable
{
    /// <summary>
    /// Temp folder that serves both as the script folder and as the directory of every medium's
    /// file name; Dispose deletes it recursively.
    /// </summary>
    readonly string folder = Directory.CreateTempSubdirectory("ceact-execute-").FullName;
    readonly ExecutingAssembly oldAssembly = Global.ExecutingAssembly;
    readonly Guid projectId = Guid.NewGuid();
    /// <summary>
    /// Fields refer to this rule through its Id in ValidationRuleId, so it has to stay in the
    /// global regex rule collection while a test runs.
    /// </summary>
    readonly ValidationRuleRegex rule = new ValidationRuleRegex { Name = "Digits", ErrDescription = "Not a number" };
    readonly List<ValidationSettings> profiles = new List<ValidationSettings>();
    /// <summary>
    /// Held in a field so Dispose removes the same delegate it added; unsubscribing a new lambda
    /// would match nothing, and the handler would stay attached.
    /// </summary>
    readonly Func<Guid, ValidationSettings> getProfile;

    public ExecuteTests()
    {
        Global.ExecutingAssembly = ExecutingAssembly.Process;
        Scripting.Initialize(folder, projectId);
        // Waits for the compilation to finish, so Execute only starts after the project's scripts
        // are loaded.
        Assert.NotNull(Scripting.GetCompilationAssembly().Result);
        rule.Patterns.Add(new Pattern { SearchPattern = @"\d+" });
        ValidationRulesCollection.RegexValidationRules.Add(rule);
        // First throws when no profile has the id, so every ProfileId used in a mapping must come
        // from Profile.
        getProfile = id => profiles.First(p => p.Id == id);
        ValidationProfileMapping.GetValidationSettings += getProfile;
    }

    public void Dispose()
    {
        ValidationProfileMapping.GetValidationSettings -= getProfile;
        ValidationRulesCollection.RegexValidationRules.Remove(rule);
        Global.ExecutingAssembly = oldAssembly;
        Directory.Delete(folder, true);
    }

    ValidationSettings Profile(string name, params ValidationField[] fields)
    {
        // SendToError turns an invalid batch into the exception the tests catch, rather than a
        // hand-off to the validation module.
        var profile = new ValidationSettings { Name = name, ProjectId = projectId, InvalidValidationAction = InvalidValidationActions.SendToError };
        profile.DocumentValFields.AddRange(fields);
        profiles.Add(profile);
        return profile;
    }

    WorkflowDocument Document(string type, string file, int pageCount, params ExtractionResult[] fields)
    {
        var doc = new WorkflowDocument { StoredName = type, DocumentTypes = { new DocumentType { Name = type } } };
        // One validation page against pageCount pages: a count of 1 passes, and 2 gives
        // 'Pagecount: 2 - Validation pages: 1'. The extension of file decides the PDF check, so
        // order.tif fails it.
        doc.Media.Add(new Medium { FileName = Path.Combine(folder, file), PageCount = pageCount, ValidationPages = { new ValidationPage("page0.jpg", 0) } });
        doc.ExtractionResults.Results.AddRange(fields);
        return doc;
    }

    ValidationSettings MultiProfile()
    {
        // Main has no fields of its own; as a Multi profile it validates each document with the
        // profile mapped to its type: Order goes to Orders, Invoice to Invoices.
        var main = Profile("Main");
        main.ProfileType = ValidationProfileTypes.Multi;
        var orders = Profile("Orders", new ValidationField { Name = "Number", ValidationRuleId = rule.Id });
        // The tag comes from the profile of the first document validated.
        orders.ProfileTag = "{Batch}-run";
        main.ProfileMappings.Add(new ValidationProfileMapping { DocumentType = "Order", ProfileId = orders.Id });
        main.ProfileMappings.Add(new ValidationProfileMapping { DocumentType = "Invoice", ProfileId = Profile("Invoices", new ValidationField { Name = "Total", IsRequired = true }).Id });
        return main;
    }

    [Fact]
    public void EachDocumentIsValidatedWithItsMappedProfileAndInvalidFieldsFailTheBatch()
    {
        var batch = new DocumentProcess { ProcessId = 7 };
        // Batch-level field that the Populator substitutes into the Orders tag, turning
        // '{Batch}-run' into 'B1-run'.
        batch.ExtractionResults.Results.Add(RuleTests.Field("Batch", "B1"));
        batch.Documents.Add(Document("Order", "order.pdf", 1, RuleTests.Field("Number", "ABC")));
        // The invoice profile has no rule on Number, and its required Total is blank.
        var invoice = Document("Invoice", "invoice.pdf", 1, RuleTests.Field("Number", "ABC"), RuleTests.Field("Total", " "));
        batch.Documents.Add(invoice);

        // Every profile here uses SendToError, so the invalid fields of both documents end up in a
        // single exception.
        var ex = Assert.Throws<Exception>(() => new Validator(new Progress<ProgressMessage>(), 7, CancellationToken.None).Execute(batch, MultiProfile(), new Populator()));

        // Number fails the digits rule on the order. The blank required Total has an empty error
        // text, so its line ends right after ' Total : '.
        Assert.Equal("Validation contains invalid fields:" + Environment.NewLine + " Number : Not a number" + Environment.NewLine + " Total : " + Environment.NewLine, ex.Message);
        // Results[0] is the invoice's Number. It is valid although 'ABC' is not a number, because
        // the Invoices profile puts no rule on it.
        Assert.True(invoice.ExtractionResults.Results[0].IsValidationValid);
        Assert.Equal("B1-run", batch.ProcessTag1);
    }

    /// <summary>
    /// Memo has no mapping and unmapped documents are not allowed; order.tif is not a PDF; two
    /// pages against one validation page fail the page check.
    /// </summary>
    [Theory]
    [InlineData("Memo", "memo.pdf", 1, "Document with type 'Memo' has no mapped validation template")]
    [InlineData("Order", "order.tif", 1, "Validation requires a single medium for each document in PDF format")]
    [InlineData("Order", "order.pdf", 2, "Validation requires all pages to be processed by Advanced Recognition with validation page generation. Pagecount: 2 - Validation pages: 1")]
    public void DocumentsTheValidationModuleCannotShowStopTheRun(string type, string file, int pageCount, string message)
    {
        var batch = new DocumentProcess { Documents = { Document(type, file, pageCount, RuleTests.Field("Number", "1")) } };

        // Number '1' would pass the digits rule, so the expected message comes from the document
        // check alone.
        var ex = Assert.Throws<Exception>(() => new Validator(new Progress<ProgressMessage>(), 1, CancellationToken.None).Execute(batch, MultiProfile(), new Populator()));

        Assert.Equal(message, ex.Message);
    }

    [Fact]
    public void AFormatterThatFailsLeavesItsFieldForManualValidation()
    {
        // An output format this formatter fails on for '12'. The test expects the failure to
        // become Number's error text instead of an exception from the formatter.
        var broken = new FieldFormatterSimple { Name = "Broken", OutputFormat = "{ABC}" };
        // Registered globally so that FormatterId resolves; the finally block removes it even when
        // an assertion fails.
        FieldFormattersCollection.SimpleFieldFormatters.Add(broken);
        try
        {
            var single = Profile("Single", new ValidationField { Name = "Number", FormatterId = broken.Id });
            var batch = new DocumentProcess { Documents = { Document("Order", "order.pdf", 1, RuleTests.Field("Number", "12")) } };

            var ex = Assert.Throws<Exception>(() => new Validator(new Progress<ProgressMessage>(), 1, CancellationToken.None).Execute(batch, single, new Populator()));

            Assert.StartsWith("Validation contains invalid fields:" + Environment.NewLine + " Number : Formatter 'Broken' failed: ", ex.Message);
        }
        finally
        {
            FieldFormattersCollection.SimpleFieldFormatters.Remove(broken);
        }
    }

    [Fact]
    public void AnEmptyTableIsConfirmedWhenItsColumnNameDiffersInCase()
    {
        // The profile field is 'Qty' and the table column is 'qty'. The test expects the match to
        // ignore case, so the empty value counts as the table's allowed empty state and is
        // confirmed.
        var single = Profile("Single", new ValidationField { Name = "Qty" });
        var table = new ValidationFormTable { Name = "Lines", AllowEmptyTable = true };
        table.Fields.Add(new ValidationFormTableTextbox { Name = "qty" });
        single.DocumentTemplate.Tabs.Add(new ValidationFormTab { Name = "Lines", Items = { table } });
        var qty = RuleTests.Field("Qty", "");
        var batch = new DocumentProcess { Documents = { Document("Order", "order.pdf", 1, qty) } };

        new Validator(new Progress<ProgressMessage>(), 1, CancellationToken.None).Execute(batch, single, new Populator());

        Assert.True(qty.IsValidationConfirmed);
        Assert.Equal(ActivityStates.ValidationComplete, batch.Process.ActivityState);
    }

    [Fact]
    public void PartialReleaseWaitsForManualValidationOfTheInvalidDocumentsOnly()
    {
        var main = MultiProfile();
        // SendToValidationModule together with PartialRelease holds back only the invalid
        // documents. AllowUnmappedDocuments lets the Memo through without a profile.
        main.InvalidValidationAction = InvalidValidationActions.SendToValidationModule;
        main.PartialRelease = true;
        main.AllowUnmappedDocuments = true;
        // Marks as visible the fields of every profile built so far, including the mapped Orders
        // profile.
        profiles.SelectMany(p => p.DocumentValFields).ToList().ForEach(p => p.IsVisible = true);
        var valid = Document("Order", "valid.pdf", 1, RuleTests.Field("Number", "12"));
        var invalid = Document("Order", "invalid.pdf", 1, RuleTests.Field("Number", "ABC"));
        var memo = Document("Memo", "memo.pdf", 1);
        var batch = new DocumentProcess { Documents = { valid, invalid, memo } };
        // Values confirmed at the start need no new confirmation, so only an invalid value holds
        // a document back.
        batch.AllDocumentsAllLevels.SelectMany(p => p.ExtractionResults.Results).ToList().ForEach(p => p.IsValidationConfirmedInitial = true);
        var progress = new ListProgress();

        new Validator(progress, 1, CancellationToken.None).Execute(batch, main, new Populator());

        // valid holds '12' and passes, and invalid holds 'ABC'. The unmapped Memo has no
        // partial-release verdict and stays null.
        Assert.True(valid.IsPartialValidationValid);
        Assert.False(invalid.IsPartialValidationValid);
        Assert.Null(memo.IsPartialValidationValid);
        Assert.Equal(ActivityStates.ValidationAwaitingManual, batch.Process.ActivityState);
        Assert.Contains(progress.Messages, p => p.Message == "Partial release initiated");
    }

    /// <summary>
    /// Replaces each '{name}' in the text with the value of the batch-level result of that name,
    /// one result after another; with Batch = B1, '{Batch}-run' becomes 'B1-run'.
    /// </summary>
    class Populator : IFieldPopulator
    {
        public string ConvertText(string text, IDocumentProcess docProcess) =>
            docProcess.ExtractionResults.Results.Aggregate(text, (t, f) => t.Replace("{" + f.ExtractionField.Name + "}", f.Value));
    }
}
