/*
 * Compiles C# script files written into a per-test folder and checks how script rules, script
 * formatters and profile scripts behave when run. The constructor points the static Scripting
 * state at that folder and a new project id. Dispose restores Global.ExecutingAssembly and
 * IsDesignerModeAdvanced, resets Scripting and deletes the folder, because all of these are
 * statics that other tests share. Each test sets Global.ExecutingAssembly for the mode it needs,
 * writes scripts with Write, and then either builds them explicitly or lets them compile on
 * demand. RunValidator runs the whole Validator on a one-document batch, with a simple rule that
 * is registered only for that run.
 */
using CEActValidation.Settings;
using CEActValidation.Settings.FieldFormatters;
using CEActValidation.Settings.ValidationRules;
using CECommon;
using CECommon.Interfaces;
using CECommon.Structures;
using CEScripting;
using CEScriptObjects;

namespace CEActValidation.Tests;

/// <summary>
/// Script rules, script formatters and the profile script, each test with its own scripts folder
/// and project id
/// </summary>
public class ScriptingTests : IDisposable
{
    /// <summary>
    /// Logs the field's name, then fails any value that does not start with "PO-", using its own
    /// error text.
    /// </summary>
    const string RuleClass = """
        using CEActValidation.Settings;
        using CEScriptObjects;

        public class StartsWithPo : ValidationRuleScriptBase
        {
            public override ValidationRuleResult Validate(SCDocument document, SCExtractionResult field)
            {
                LogMsg("checking " + field.Name);
                if (field.Value.StartsWith("PO-"))
                    return new ValidationRuleResult(true);
                return new ValidationRuleResult(false, "Order number must start with PO-");
            }
        }
        """;

    /// <summary>
    /// Each event logs one line. Document_Loaded trims the first field, which is the only thing
    /// that lets " PO-1 " pass the rule in RunValidator that forbids spaces.
    /// </summary>
    const string ProfileClass = """
        using CECommon.Structures;
        using CEScriptObjects;

        public class OrderProfile : ValidationScriptBase
        {
            public override void Batch_Loaded(SCProcess batch) => LogMsg("loaded " + batch.Documents.Count);
            public override void Document_Loaded(SCDocument document)
            {
                document.Fields[0].Value = document.Fields[0].Value.Trim();
                LogMsg("document " + document.DocumentTypeName);
            }
            public override bool Document_Validated(SCDocument document)
            {
                LogMsg("validated " + document.Fields[0].Name + "=" + document.Fields[0].Value);
                return false;
            }
            public override void Batch_Closed(SCProcess batch, ActivityStates state) => LogMsg("closed " + state);
        }
        """;

    /// <summary>
    /// Not created here: Write creates the subfolders it needs, and Dispose deletes the folder only
    /// if it exists.
    /// </summary>
    readonly string folder = Path.Combine(Path.GetTempPath(), "scripts-" + Guid.NewGuid());
    readonly Guid projectId = Guid.NewGuid();
    /// <summary>
    /// Both globals are saved so Dispose can put them back after a test changes them.
    /// </summary>
    readonly ExecutingAssembly executingAssembly = Global.ExecutingAssembly;
    readonly bool designerModeAdvanced = Global.IsDesignerModeAdvanced;
    readonly ListProgress progress = new ListProgress();

    public ScriptingTests()
    {
        // Must run before any script is written or compiled, so scripts are looked up in this
        // test's folder.
        Scripting.Initialize(folder, projectId);
    }

    public void Dispose()
    {
        Global.ExecutingAssembly = executingAssembly;
        Global.IsDesignerModeAdvanced = designerModeAdvanced;
        // Clears the scripting state so no later test sees this folder.
        Scripting.Initialize(null, Guid.Empty);
        if (Directory.Exists(folder))
            Directory.Delete(folder, true);
    }

    [Fact]
    public async Task ScriptRuleMarksValueInvalidWithItsOwnText()
    {
        // The file, the class and the rule's Name all use the same name.
        Write(ValidationRuleScript.FolderName, "StartsWithPo", RuleClass);
        Global.ExecutingAssembly = ExecutingAssembly.Process;
        // In Process mode the scripts are built up front; a null assembly would mean the script
        // did not compile.
        Assert.NotNull(await Scripting.GetCompilationAssembly());
        var rule = new ValidationRuleScript { ProjectId = projectId, Name = "StartsWithPo" };
        var field = RuleTests.Field("OrderNo", "12345");

        var result = rule.Execute(null, field, 1, progress, default, SrcApplications.Validation, null);

        Assert.False(result.IsValidAll);
        Assert.Equal("Order number must start with PO-", result.ErrDescription);
        // The failure is also written onto the field.
        Assert.False(field.IsValidationValid);
        Assert.Equal("Order number must start with PO-", field.ErrDescription);
        // The script's LogMsg arrives as a Normal progress message.
        Assert.Contains(progress.Messages, p => p.Message == "checking OrderNo" && p.ProgressType == ProgressTypes.Normal);
    }

    [Fact]
    public void ScriptFormatterRewritesValueCompiledOnDemand()
    {
        Write(FieldFormatterScript.FolderName, "UpperCase", """
            using CEScriptObjects;

            public class UpperCase : FieldFormatterScriptBase
            {
                public override FieldFormatterResult FormatField(string value)
                {
                    if (value == "")
                        return new FieldFormatterResult { IsValid = false, ErrorDescription = "Value is empty" };
                    return new FieldFormatterResult { IsValid = true, FormattedValue = value.ToUpperInvariant() };
                }
            }
            """);
        // No build runs before Execute, so the formatter has to compile the script itself.
        Global.ExecutingAssembly = ExecutingAssembly.Instance;
        // Naming it in the editor keeps the class already written
        var formatter = new FieldFormatterScript { ProjectId = projectId, Name = "UpperCase" };
        // The first alternative formats to "AB-1", while the empty one fails.
        var field = RuleTests.Field("Code", "ab-1", "");

        // Execute returns the formatted value of the first alternative, which also becomes the
        // field's value.
        Assert.Equal("AB-1", formatter.Execute(null, field, 1, progress, default, SrcApplications.Validation));
        Assert.Equal("AB-1", field.Value);
        Assert.False(field.Alternatives[1].IsValidationRuleValid);
        // The script's error text is prefixed with the formatter's name.
        Assert.Equal("Formatter 'UpperCase' failed: Value is empty", field.Alternatives[1].ErrDescription);
    }

    [Fact]
    public async Task ProfileScriptEventsFireInValidatorExecute()
    {
        Write(ValidationSettings.FolderName, "OrderProfile", ProfileClass);
        Global.ExecutingAssembly = ExecutingAssembly.Process;
        Assert.NotNull(await Scripting.GetCompilationAssembly());

        // The spaces would fail the rule; only the profile's trim lets the field pass.
        var docProcess = RunValidator("OrderProfile", " PO-1 ");

        // Only Success messages are compared, and they come in event order: loaded, document
        // loaded, validated, closed.
        Assert.Equal(["loaded 1", "document Invoice", "validated OrderNo=PO-1", "closed ValidationComplete"],
            progress.Messages.Where(p => p.ProgressType == ProgressTypes.Success).Select(p => p.Message));
        Assert.Equal(ActivityStates.ValidationComplete, docProcess.Process.ActivityState);
        Assert.True(docProcess.Documents[0].ExtractionResults.Results[0].IsValidationValid);
    }

    [Fact]
    public async Task ProfileWithoutScriptClassOnlyWarns()
    {
        // No script file is written, so the profile names a class that does not exist.
        Global.ExecutingAssembly = ExecutingAssembly.Process;
        Assert.NotNull(await Scripting.GetCompilationAssembly());

        var docProcess = RunValidator("OrderProfile", "PO-1");

        Assert.Contains(progress.Messages, p => p.ProgressType == ProgressTypes.Warning && p.Message == "Validation activity script OrderProfile has no corresponding class in scripting solution");
        // A missing profile class only produces a warning; the run still completes.
        Assert.Equal(ActivityStates.ValidationComplete, docProcess.Process.ActivityState);
    }

    [Theory]
    [InlineData(true, "Script contains compilation errors and cannot be executed")]
    [InlineData(false, "Scripting assembly was not loaded")]
    public async Task ScriptThatDoesNotCompileStopsRun(bool advanced, string message)
    {
        // Returning 0 from a bool method is compile error CS0029.
        Write(ValidationSettings.FolderName, "OrderProfile", ProfileClass.Replace("return false;", "return 0;"));
        Global.ExecutingAssembly = ExecutingAssembly.Designer;
        // The message depends on this flag: advanced mode reports the compilation errors,
        // otherwise the assembly was not loaded.
        Global.IsDesignerModeAdvanced = advanced;

        var ex = Assert.Throws<Exception>(() => RunValidator("OrderProfile", "PO-1"));

        Assert.Equal(message, ex.Message);
        // Each build error names the file and the error code.
        Assert.Contains((await Scripting.BuildInMemoryAsync()).Errors, p => p.Contains("OrderProfile.cs") && p.Contains("CS0029"));
    }

    [Theory]
    [InlineData(ValidationSettings.FolderName, ValidationSettings.DefaultName, typeof(ValidationScriptBase))]
    [InlineData(ValidationRuleScript.FolderName, ValidationRuleScript.DefaultName, typeof(ValidationRuleScriptBase))]
    [InlineData(FieldFormatterScript.FolderName, FieldFormatterScript.DefaultName, typeof(FieldFormatterScriptBase))]
    public async Task DefaultDocumentCompilesUnderItsNewName(string folderName, string defaultName, Type baseType)
    {
        // Adds the default script for the folder under the name First, then renames the document
        // to Second.
        Scripting.AddDocumentDefault("First", folderName, defaultName);
        Scripting.UpdateDocumentName("First", "Second");

        var type = (await Scripting.GetCompilationAssembly()).ExportedTypes.Single();
        Assert.Equal("Second", type.Name);
        Assert.True(type.IsSubclassOf(baseType));
        // Class names are matched without regard to case, and the old name no longer exists.
        Assert.True(Scripting.ClassNameExists("second"));
        Assert.False(Scripting.ClassNameExists("First"));
    }

    [Theory]
    [InlineData(RulePasteLogic.AddNew, "CreditCheck:B,PadFormatter:B")]
    [InlineData(RulePasteLogic.AddNewSameParents, "CreditCheck:B,CreditCheck1:A,PadFormatter:B,PadFormatter1:A")]
    [InlineData(RulePasteLogic.ReplaceExisting, "CreditCheck:A,PadFormatter:A")]
    public async Task FieldWithScriptRuleAndFormatterPastedIntoAnotherProjectKeepsTheScriptsBuilding(RulePasteLogic logic, string expected)
    {
        Global.ExecutingAssembly = ExecutingAssembly.Designer;
        // Static rule and formatter collections are cleared before, between and after the two
        // projects.
        SettingsTests.ClearStatics();
        try
        {
            // Project A: copy a field with a script rule and a script formatter to the clipboard.
            var clipboard = ScriptField("A");
            clipboard.StoreItems();
            // The clone stands in for the copy taken to the clipboard, separate from project A's
            // objects.
            clipboard = ObjectCopier.Clone(clipboard);

            // Project B has a rule and a formatter of the same names with its own scripts.
            SettingsTests.ClearStatics();
            // Project B gets its own folder and project id, with scripts of the same names that
            // embed "B".
            Scripting.Initialize(Path.Combine(folder, "B"), Guid.NewGuid());
            ScriptField("B");

            var profile = new ValidationSettings { Name = "B", DocumentValFields = { clipboard } };
            // How same-named items are handled depends on logic: AddNew keeps B's scripts,
            // AddNewSameParents adds copies numbered 1 with A's text, and ReplaceExisting
            // overwrites B's files with A's text.
            clipboard.UpdateFromStored(logic);
            // The designer then points every reference at the ids the paste recorded.
            foreach (var (oldId, newId) in Global.UpdatedStoredIds.ToList())
            {
                profile.ReplaceValidationRuleId(oldId, newId);
                profile.ReplaceFormatterId(oldId, newId);
            }
            clipboard.UnStoreItems();

            var build = await Scripting.BuildInMemoryAsync();
            Assert.Empty(build.Errors);
            var files = Directory.GetFiles(Path.Combine(folder, "B"), "*.cs", SearchOption.AllDirectories).OrderBy(Path.GetFileNameWithoutExtension).ToList();
            var documents = files.Select(Path.GetFileNameWithoutExtension).ToList();
            // Each script embeds its project as the string literal "A" or "B", so the file text
            // shows which project it came from.
            Assert.Equal(expected, string.Join(",", files.Select(p => Path.GetFileNameWithoutExtension(p) + ":" + (File.ReadAllText(p).Contains("\"A\"") ? "A" : "B"))));
            // Files are sorted by name and class names with Order, so the two lists line up if
            // each file holds the class of its name.
            var classes = System.Reflection.Assembly.Load(build.InMemoryAssembly).ExportedTypes.Select(p => p.Name).Order();
            Assert.Equal(documents, classes);
            Assert.Contains(clipboard.ValidationRule.Name, documents);
            Assert.Contains(clipboard.Formatter.Name, documents);
        }
        finally
        {
            SettingsTests.ClearStatics();
        }
    }

    /// <summary>
    /// A field of project <paramref name="origin"/> whose rule and formatter scripts hold its name
    /// </summary>
    ValidationField ScriptField(string origin)
    {
        // Sends the scripts to the origin's own subfolder, under the shared project id.
        Scripting.Initialize(Path.Combine(folder, origin), projectId);
        // The $$ raw string fills in {{origin}} while single braces stay literal C#.
        Write(ValidationRuleScript.FolderName, "CreditCheck", $$"""
            using CEActValidation.Settings;
            using CEScriptObjects;
            public class CreditCheck : ValidationRuleScriptBase
            {
                public override ValidationRuleResult Validate(SCDocument document, SCExtractionResult field) => new ValidationRuleResult(false, "{{origin}}");
            }
            """, origin);
        Write(FieldFormatterScript.FolderName, "PadFormatter", $$"""
            using CEScriptObjects;
            public class PadFormatter : FieldFormatterScriptBase
            {
                public override FieldFormatterResult FormatField(string value) => new FieldFormatterResult { IsValid = true, FormattedValue = "{{origin}}" + value };
            }
            """, origin);
        var rule = new ValidationRuleScript { Name = "CreditCheck" };
        var formatter = new FieldFormatterScript { Name = "PadFormatter" };
        // Registered in the static collections, where project B's items of the same names are
        // found during the paste.
        ValidationRulesCollection.ScriptValidationRules.Add(rule);
        FieldFormattersCollection.ScriptFieldFormatters.Add(formatter);
        return new ValidationField { Name = "Credit", ValidationRule = rule, Formatter = formatter };
    }

    /// <summary>
    /// Runs the validator on a batch of one Invoice document whose OrderNo a simple rule checks for
    /// spaces
    /// </summary>
    DocumentProcess RunValidator(string profileName, string orderNo)
    {
        // Forbids spaces; it is in the static collection only for this run and removed in finally.
        var rule = new ValidationRuleSimple { Name = "NoSpaces", CheckUnallowedChars = true, UnallowedChars = " " };
        ValidationRulesCollection.SimpleValidationRules.Add(rule);
        try
        {
            var settings = new ValidationSettings { Name = profileName, ProjectId = projectId };
            settings.DocumentValFields.Add(new ValidationField { Name = "OrderNo", IsVisible = true, ValidationRuleId = rule.Id });
            var field = RuleTests.Field("OrderNo", orderNo);
            field.IsValidationConfirmedInitial = true;
            var doc = new WorkflowDocument { Media = { new Medium { FileName = "order.pdf" } }, DocumentTypes = { new DocumentType { Name = "Invoice" } } };
            doc.ExtractionResults.Results.Add(field);
            var docProcess = new DocumentProcess { ProcessId = 1, Documents = { doc } };

            // The test expects Execute to return true for the batch.
            Assert.True(new Validator(progress, 1, default).Execute(docProcess, settings, null));
            return docProcess;
        }
        finally
        {
            ValidationRulesCollection.SimpleValidationRules.Remove(rule);
        }
    }

    void Write(string folderName, string name, string text, string project = "")
    {
        // With the default empty project, Path.Combine skips that segment and files go directly
        // under folder.
        Directory.CreateDirectory(Path.Combine(folder, project, folderName));
        File.WriteAllText(Path.Combine(folder, project, folderName, name + ".cs"), text);
    }
}
