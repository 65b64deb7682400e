/*
 * These tests check the project settings model through its shared static state: the rule and
 * formatter collections, Global.UpdatedStoredIds, DatabasesCollection.AllItems and
 * Global.ExecutingAssembly, all reset before and after each test. Pasting between projects always
 * runs in the same order: StoreItems on the source, ObjectCopier.Clone, UnStoreItems on the
 * source, ClearStatics to switch projects, then UpdateFromStored on the clone. After that, the
 * old-to-new ids recorded in Global.UpdatedStoredIds go through the Replace*Id methods, and
 * UnStoreItems runs on the clone. Subprofiles are resolved through the static
 * ValidationProfileMapping.GetValidationSettings event, which each test subscribes and then
 * removes in a finally block. Other tests round-trip collections and profiles through XML and
 * compare the saved strings.
 */
using System.Xml;
using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;
using CEActExtraction.Settings;
using CEActExtraction.Settings.ExtractionTypes;
using CEActValidation.Settings;
using CEActValidation.Settings.FieldFormatters;
using CEActValidation.Settings.ValidationRules;

namespace CEActValidation.Tests;

/// <summary>
/// The project settings as a designer uses them: rule and formatter collections, profile checks,
/// copy and paste between projects, id find and replace.
/// </summary>
public class SettingsTests : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body, so this captures the value from before
    /// the test replaced it, and Dispose puts it back.
    /// </summary>
    readonly ExecutingAssembly oldAssembly = Global.ExecutingAssembly;

    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts with ExecutingAssembly set
    /// to None and with empty static collections.
    /// </summary>
    public SettingsTests()
    {
        Global.ExecutingAssembly = ExecutingAssembly.None;
        ClearStatics();
    }

    /// <summary>
    /// xUnit calls Dispose after each test. The statics are emptied while the assembly is still
    /// None, and only then is the earlier value restored.
    /// </summary>
    public void Dispose()
    {
        ClearStatics();
        Global.ExecutingAssembly = oldAssembly;
    }

    /// <summary>
    /// The tests also call this partway through to stand for switching to another project: anything
    /// left in these four stores afterwards must come from the clipboard object or from a load.
    /// </summary>
    internal static void ClearStatics()
    {
        ValidationRulesCollection.ClearCollections();
        FieldFormattersCollection.ClearCollections();
        Global.UpdatedStoredIds.Clear();
        DatabasesCollection.AllItems.Clear();
    }

    /// <summary>
    /// Writes both collections under one Project root and returns that root. Callers pass a fresh
    /// XmlDocument each time because an XmlDocument can hold only one root element.
    /// </summary>
    static XmlElement SaveProject(XmlDocument xml)
    {
        var root = xml.CreateElement("Project");
        xml.AppendChild(root);
        ValidationRulesCollection.SaveToXml(xml, root.AppendChild(xml.CreateElement("ValidationRules")));
        FieldFormattersCollection.SaveToXml(xml, root.AppendChild(xml.CreateElement("FieldFormatters")));
        return root;
    }

    /// <summary>
    /// A regex rule with exactly one enabled pattern. Later asserts read Patterns[0].SearchPattern
    /// to tell which project's rule a field ended up with.
    /// </summary>
    static ValidationRuleRegex Regex(string name, string pattern)
    {
        var rule = new ValidationRuleRegex { Name = name };
        rule.Patterns.Add(new Pattern { SearchPattern = pattern, Enabled = true });
        return rule;
    }

    [Fact]
    public void ProjectFileLoadsEveryRuleAndFormatterTypeAndStopsOnAClashingLinkedId()
    {
        // A restricted list rule with a single value "Y", so the list contents also go through the
        // save and load.
        var list = new ValidationRuleList { Name = "Yes/No", IsRestricted = true };
        list.ListTypeObject.ValuesList.Add(new ValidationListItem("Y"));
        // This lookup rule has no database, which is the source of the configuration error checked
        // after the load.
        var lookup = new ValidationRuleLookup { Name = "Supplier" };
        var rules = new ValidationRuleBase[]
        {
            Regex("Digits", @"^\d+$"), list, lookup,
            new ValidationRuleSimple { Name = "Short", CheckMaxLength = true, MaxLength = 5 },
            new ValidationRuleDate { Name = "Recent", CheckDaysBefore = true, DaysBefore = 30 },
            new ValidationRuleFunction { Name = "Vat", FunctionType = ValidationRuleFunctionTypes.Vat },
            new ValidationRuleScript { Name = "Custom" },
            new ValidationRuleInvoice { Name = "Totals", Tolerance = 0.5m }
        };
        // One formatter of each of the four types ListOf knows, each with one non-default setting.
        var formatters = new FieldFormatterBase[]
        {
            new FieldFormatterSimple { Name = "Clean", RemoveSpaces = true },
            new FieldFormatterDate { Name = "Iso", OutputFormat = "yyyy-MM-dd" },
            new FieldFormatterScript { Name = "ScriptFmt" },
            new FieldFormatterAmount { Name = "Money", OutputDecimalCount = 3 }
        };
        // Each item goes into the list for its type, chosen by ListOf, so the XML gets one section
        // per type.
        foreach (var rule in rules)
            ValidationRulesCollection.SaveSettings(rule, false, ListOf(rule));
        foreach (var formatter in formatters)
            FieldFormattersCollection.SaveSettings(formatter, false, ListOf(formatter));

        // Saved, then wiped, so the load below has only the XML to rebuild the lists from.
        XmlElement root = SaveProject(new XmlDocument());
        ClearStatics();
        // A new project id for the main load. Both boolean flags are false here and true for the
        // linked load further down.
        Guid projectId = Guid.NewGuid();
        ValidationRulesCollection.LoadFromXml(root, false, projectId, false);
        FieldFormattersCollection.LoadFromXml(root, false, projectId, false);

        // Each item is back in its own list, under its id, and saves to the same XML again.
        foreach (var rule in rules)
            Assert.IsType(rule.GetType(), Assert.Single(ListOf(rule), p => p.Id == rule.Id));
        // Assert.Single fails if the load put the same id in twice. IsType checks that the
        // concrete class was restored, not only the base type.
        foreach (var formatter in formatters)
            Assert.IsType(formatter.GetType(), Assert.Single(ListOf(formatter), p => p.Id == formatter.Id));
        // The strings must match exactly, so the load keeps the order of the items and the order
        // of their elements.
        Assert.Equal(root.OuterXml, SaveProject(new XmlDocument()).OuterXml);

        // A configuration error of a loaded rule comes back stamped with the rule.
        var noDatabase = Assert.Single(ValidationRulesCollection.ValidateAllItems(), p => p.Description == "Database validation rule has no database set");
        // A tuple compares all four stamped fields at once. ObjectTypeString holds the rule's
        // class name.
        Assert.Equal((lookup.Id, "Supplier", "ValidationRuleLookup", ValidateResult.ObjectTypes.ValidationRule),
            (noDatabase.ObjectId, noDatabase.ObjectName, noDatabase.ObjectTypeString, noDatabase.ObjectType));

        // A linked project adds its rules next to the main project's; one with a taken id stops the load.
        string simple = typeof(ValidationRuleSimple).FullName;
        // The element names are full type names inside SimpleValidationRules. The second entry
        // reuses the id of rules[3], the "Short" rule already loaded, while the first entry has a
        // fresh id.
        var linkedXml = new XmlDocument();
        linkedXml.LoadXml("<Project><ValidationRules><SimpleValidationRules>"
            + $"<{simple}><Id>{Guid.NewGuid()}</Id><Name>Linked</Name></{simple}>"
            + $"<{simple}><Id>{rules[3].Id}</Id><Name>Clash</Name></{simple}>"
            + "</SimpleValidationRules></ValidationRules></Project>");
        // The message names the clashing rule, "Clash", and not the rule that holds the id
        // already.
        var error = Assert.Throws<Exception>(() => ValidationRulesCollection.LoadFromXml(linkedXml.DocumentElement, true, Guid.NewGuid(), true));
        Assert.Equal("Conflicting validation rule ids between projects Clash. Please make sure each linked project has unique ids for all their components", error.Message);
        // The result is "Short", "Linked": the main rule stays, the entry read before the clash
        // stays added, and the clashing entry is not added.
        Assert.Equal(new[] { "Short", "Linked" }, ValidationRulesCollection.SimpleValidationRules.Select(p => p.Name));
    }

    /// <summary>
    /// Maps a rule to the static list for its type. Every type not listed in an arm, here only
    /// Invoice, falls to the discard arm and gets the invoice list.
    /// </summary>
    static List<ValidationRuleBase> ListOf(ValidationRuleBase rule) => rule.ValidationRuleType switch
    {
        ValidationRuleTypes.Regex => ValidationRulesCollection.RegexValidationRules,
        ValidationRuleTypes.List => ValidationRulesCollection.ListValidationRules,
        ValidationRuleTypes.Lookup => ValidationRulesCollection.LookupValidationRules,
        ValidationRuleTypes.Simple => ValidationRulesCollection.SimpleValidationRules,
        ValidationRuleTypes.Date => ValidationRulesCollection.DateValidationRules,
        ValidationRuleTypes.Function => ValidationRulesCollection.FunctionValidationRules,
        ValidationRuleTypes.Script => ValidationRulesCollection.ScriptValidationRules,
        _ => ValidationRulesCollection.InvoiceValidationRules
    };

    /// <summary>
    /// The same mapping for formatters, with Amount as the discard arm.
    /// </summary>
    static List<FieldFormatterBase> ListOf(FieldFormatterBase formatter) => formatter.FieldFormatterType switch
    {
        FieldFormatterTypes.Simple => FieldFormattersCollection.SimpleFieldFormatters,
        FieldFormatterTypes.Date => FieldFormattersCollection.DateFieldFormatters,
        FieldFormatterTypes.Script => FieldFormattersCollection.ScriptFieldFormatters,
        _ => FieldFormattersCollection.AmountFieldFormatters
    };

    [Fact]
    public void AddItemGlobalCopiesARuleWhoseNameExistsUnderANewIdAndName()
    {
        // "Amount" and "Amount1" are both taken, so a copy named Amount has to skip to "Amount2".
        var amount = Regex("Amount", @"^\d+$");
        ValidationRulesCollection.RegexValidationRules.AddRange(new[] { amount, Regex("Amount1", ".") });

        // The designer's duplicate: a deep copy of the stored rule, added with duplicateIfExists.
        var copy = (ValidationRuleRegex)ValidationRulesCollection.LoadSettingsCopy(amount.Id, ValidationRulesCollection.RegexValidationRules);
        copy.Patterns[0].SearchPattern = "changed";
        // With duplicateIfExists set, the name clash leads to a new name and a new id. The
        // old-to-new id pair is recorded so references can be moved later.
        ValidationRulesCollection.AddItemGlobal(copy, true);

        // Worked example: Amount is taken and Amount1 is taken, so the copy becomes Amount2.
        Assert.Equal("Amount2", copy.Name);
        Assert.NotEqual(amount.Id, copy.Id);
        Assert.Equal(copy.Id, Global.UpdatedStoredIds[amount.Id]);
        Assert.Same(copy, ValidationRulesCollection.GetItem(copy.Id));
        Assert.Equal(("Amount", @"^\d+$"), (amount.Name, amount.Patterns[0].SearchPattern));

        // Without duplicateIfExists the existing rule of that name is used and nothing is added.
        var same = Regex("AMOUNT", "x");
        // Without duplication the new object takes the existing rule's id and is not added to the
        // list.
        ValidationRulesCollection.AddItemGlobal(same, false);
        Assert.Equal(amount.Id, same.Id);
        // Three rules: Amount, Amount1 and the Amount2 copy. The case-insensitive match added
        // nothing.
        Assert.Equal(3, ValidationRulesCollection.RegexValidationRules.Count);
        // The match by name records no id mapping; only the duplicate from above is in the
        // dictionary.
        Assert.Single(Global.UpdatedStoredIds);
    }

    /// <summary>
    /// One run for each paste logic. Project B already holds a rule and a formatter with the pasted
    /// names, so every run has to settle a name clash.
    /// </summary>
    [Theory]
    [InlineData(RulePasteLogic.AddNew)]
    [InlineData(RulePasteLogic.AddNewSameParents)]
    [InlineData(RulePasteLogic.ReplaceExisting)]
    public void ProfileFieldPastedIntoAnotherProjectPointsAtThePastedRuleAndFormatter(RulePasteLogic logic)
    {
        // Project A: a field using a rule and a formatter; copy it to the clipboard.
        var ruleA = Regex("Amount", "A");
        var formatterA = new FieldFormatterSimple { Name = "Clean", OutputFormat = "A" };
        ValidationRulesCollection.RegexValidationRules.Add(ruleA);
        FieldFormattersCollection.SimpleFieldFormatters.Add(formatterA);
        var profileA = new ValidationSettings { Name = "A" };
        profileA.DocumentValFields.Add(new ValidationField { Name = "Total", ValidationRule = ruleA, Formatter = formatterA });
        // Storing before the clone lets the clipboard copy carry A's rule and formatter, which
        // ClearStatics removes from the collections further down.
        profileA.DocumentValFields[0].StoreItems();
        var clipboard = ObjectCopier.Clone(profileA.DocumentValFields[0]);
        // Undoes the store on A's own field once the clone has been taken.
        profileA.DocumentValFields[0].UnStoreItems();

        // Project B already has a rule and a formatter of the same names.
        ClearStatics();
        var ruleB = Regex("Amount", "B");
        var formatterB = new FieldFormatterSimple { Name = "Clean", OutputFormat = "B" };
        ValidationRulesCollection.RegexValidationRules.Add(ruleB);
        FieldFormattersCollection.SimpleFieldFormatters.Add(formatterB);
        var profileB = new ValidationSettings { Name = "B" };
        var other = new ValidationField { Name = "Other", ValidationRule = ruleB, Formatter = formatterB };
        // The pasted field sits next to B's own field, so the id replacements below reach both.
        profileB.DocumentValFields.AddRange(new[] { other, clipboard });

        // Depending on the logic, this reuses, adds or overwrites B's items, and records any id
        // changes in Global.UpdatedStoredIds.
        clipboard.UpdateFromStored(logic);
        // The designer then points every reference at the ids the paste recorded.
        foreach (var (oldId, newId) in Global.UpdatedStoredIds.ToList())
        {
            profileB.ReplaceValidationRuleId(oldId, newId);
            profileB.ReplaceFormatterId(oldId, newId);
        }
        // Done after the id replacement, the same order the designer uses.
        clipboard.UnStoreItems();

        // B's own field follows a replaced rule or formatter and keeps the one it had otherwise.
        Assert.Same(ValidationRulesCollection.RegexValidationRules.Single(p => p.Name == "Amount"), other.ValidationRule);
        Assert.Same(FieldFormattersCollection.SimpleFieldFormatters.Single(p => p.Name == "Clean"), other.Formatter);
        var rule = (ValidationRuleRegex)clipboard.ValidationRule;
        var formatter = (FieldFormatterSimple)clipboard.Formatter;
        // The field's object and the lookup by its id must be the same instance, so the field does
        // not keep a detached copy.
        Assert.Same(rule, ValidationRulesCollection.GetItem(clipboard.ValidationRuleId));
        Assert.Same(formatter, FieldFormattersCollection.GetItem(clipboard.FormatterId));
        // AddNew reuses B's items as they are. AddNewSameParents adds A's content under Amount1
        // and Clean1 next to B's. ReplaceExisting puts A's content into B's items, keeps their
        // names, and leaves one item in each list.
        var expected = logic switch
        {
            RulePasteLogic.AddNew => new[] { "Amount B", "Clean B", "Amount B", "Clean B" },
            RulePasteLogic.AddNewSameParents => new[] { "Amount1 A", "Clean1 A", "Amount B,Amount1 A", "Clean B,Clean1 A" },
            _ => new[] { "Amount A", "Clean A", "Amount A", "Clean A" }
        };
        Assert.Equal(expected, new[]
        {
            rule.Name + " " + rule.Patterns[0].SearchPattern,
            formatter.Name + " " + formatter.OutputFormat,
            string.Join(",", ValidationRulesCollection.RegexValidationRules.Select(p => p.Name + " " + ((ValidationRuleRegex)p).Patterns[0].SearchPattern)),
            string.Join(",", FieldFormattersCollection.SimpleFieldFormatters.Select(p => p.Name + " " + ((FieldFormatterSimple)p).OutputFormat))
        });
    }

    [Fact]
    public void MultiProfileWithAMissingSubprofileAndADatabaseButtonIsCopiedWithoutTouchingTheLiveDatabase()
    {
        // Points scripting at a new temp path that is not created here, with a new id. The finally
        // block sets it back with null and Guid.Empty.
        CEScripting.Scripting.Initialize(Path.Combine(Path.GetTempPath(), "ceact-none-" + Guid.NewGuid().ToString("N")), Guid.NewGuid());
        // A live database with exactly one data row. After the paste it must still have one.
        var database = new LocalDatabase { Name = "Customers", DataList = [new LocalDbData { Fields = [] }] };
        DatabasesCollection.AllItems.Add(database);
        var multi = new ValidationSettings { Name = "Mixed", ProfileType = ValidationProfileTypes.Multi };
        // No profile has this id, and the handler below returns null for every id, so the
        // subprofile cannot be found.
        var missing = Guid.NewGuid();
        multi.ProfileMappings.Add(new ValidationProfileMapping { DocumentType = "Order", ProfileId = missing });
        var button = new ValidationFormLookupButton { Name = "Search", LookupType = ValidationFormLookupTypes.LocalDatabase };
        ((ValidationFormLookupBaseDatabase)button.LookupTypeObject).DatabaseId = database.Id;
        multi.DocumentTemplate.Tabs.Add(new ValidationFormTab { Name = "Doc", Items = { button } });
        Func<Guid, ValidationSettings> lookup = id => null;
        // A static event: the handler must be removed in finally so that later tests do not get
        // it.
        ValidationProfileMapping.GetValidationSettings += lookup;
        try
        {
            multi.StoreItems();
            var clipboard = ObjectCopier.Clone(multi);
            multi.UnStoreItems();
            // The paste must go through even though the subprofile is missing.
            clipboard.UpdateFromStored(RulePasteLogic.AddNew);

            // The unresolved mapping keeps its id and is not cleared.
            Assert.Equal(missing, clipboard.ProfileMappings[0].ProfileId);
            Assert.Single(database.DataList);
            // The pasted button takes the database of that name that the project has.
            var pasted = (ValidationFormLookupButton)clipboard.DocumentTemplate.Tabs[0].Items[0];
            // The project holds a database with the button's database name, so the pasted button
            // keeps pointing at that database's id.
            Assert.Equal(database.Id, ((ValidationFormLookupBaseDatabase)pasted.LookupTypeObject).DatabaseId);
        }
        finally
        {
            ValidationProfileMapping.GetValidationSettings -= lookup;
            CEScripting.Scripting.Initialize(null, Guid.Empty);
        }
    }

    [Fact]
    public void FieldPastedIntoAnotherProjectKeepsItsInvoiceColumn()
    {
        var invoice = new ValidationRuleInvoice { Name = "Invoice" };
        ValidationRulesCollection.InvoiceValidationRules.Add(invoice);
        // The field refers to the rule and its column by id only, with no object references.
        var field = new ValidationField { Name = "Total", ValidationRuleId = invoice.Id, ValidationRuleFieldId = invoice.Fields[16].Id };
        field.StoreItems();
        var clipboard = ObjectCopier.Clone(field);
        field.UnStoreItems();

        // The invoice rule is gone, so AddNew has to create it again from the stored copy under a
        // new id.
        ClearStatics();
        clipboard.UpdateFromStored(RulePasteLogic.AddNew);
        clipboard.UnStoreItems();

        Assert.NotEqual(invoice.Id, clipboard.ValidationRuleId);
        // The column id is resolved again inside the recreated rule, and the same column comes
        // back, named "Total".
        Assert.Equal("Total", clipboard.ValidationRuleField?.Name);
    }

    [Fact]
    public void ProfileValidateReportsComboboxWithoutListRuleMissingSubprofileAndSubprofileWithOtherCloseLogic()
    {
        var regex = Regex("Digits", ".");
        ValidationRulesCollection.RegexValidationRules.Add(regex);
        // This profile is the Invoice subprofile of the multi profile below. CloseBatchDialogLogic
        // is its only setting besides the name.
        var single = new ValidationSettings { Name = "Invoice", CloseBatchDialogLogic = CloseBatchDialogLogic.NoDialog };
        // The field's rule is a regex rule, not a list rule.
        single.DocumentValFields.Add(new ValidationField { Name = "Currency", FieldType = FieldTypes.SingleFile, ValidationRule = regex });
        var tab = new ValidationFormTab { Name = "Main" };
        var expander = new ValidationFormExpander { Name = "Header" };
        // The combobox sits inside an expander, so Validate has to go down into nested items to
        // report it. The enum member is spelled as declared.
        expander.Items.Add(new ValidationFormCombobox { Name = "currency", ContentType = ComboboxContentTypes.ValdationRule });
        tab.Items.Add(expander);
        single.DocumentTemplate.Tabs.Add(tab);

        Assert.Contains("Combobox field 'currency' has content type validation rule and must have list validation rule set",
            single.Validate().Select(p => p.Description));

        var multi = new ValidationSettings { Name = "Mixed", ProfileType = ValidationProfileTypes.Multi };
        multi.ProfileMappings.Add(new ValidationProfileMapping { DocumentType = "Order", ProfileId = Guid.NewGuid() });
        // An empty mapping with no profile chosen gives no message: the expected list below has
        // only two entries.
        multi.ProfileMappings.Add(new ValidationProfileMapping { DocumentType = "Credit" }); // no profile chosen yet
        multi.ProfileMappings.Add(new ValidationProfileMapping { DocumentType = "Invoice", ProfileId = single.Id });
        Func<Guid, ValidationSettings> lookup = id => id == single.Id ? single : null;
        ValidationProfileMapping.GetValidationSettings += lookup;
        try
        {
            // Exactly these two messages in this order: the Order mapping's id resolves to
            // nothing, and the Invoice subprofile resolves but does not match.
            Assert.Equal(new[] { "Mapping of 'Order' : Validation profile was set but does not exist",
                "A multi validation profile and its subprofiles must have the same Validation structure display format" },
                multi.Validate().Select(p => p.Description));
        }
        finally
        {
            ValidationProfileMapping.GetValidationSettings -= lookup;
        }
    }

    [Fact]
    public void ReplaceIdsReachFieldsLookupButtonsOfBothTemplatesAndDateFormatters()
    {
        // One old database id is used in four places: the profile resource, a nested lookup
        // button, a date formatter and an invoice rule.
        Guid oldRule = Guid.NewGuid(), newRule = Guid.NewGuid(), oldDb = Guid.NewGuid(), newDb = Guid.NewGuid();
        var profile = new ValidationSettings { ResourceDatabaseId = oldDb };
        profile.DocumentValFields.Add(new ValidationField { Name = "A", ValidationRuleId = oldRule });
        // This batch field sets the second rule slot, ValidationRuleId2, so that slot is covered
        // by the replacement as well.
        profile.BatchValFields.Add(new ValidationField { Name = "B", ValidationRuleId2 = oldRule });
        var ruleButton = new ValidationFormLookupButton { Name = "Find", LookupType = ValidationFormLookupTypes.ValidationRule };
        ((ValidationFormLookupValidationRule)ruleButton.LookupTypeObject).ValidationRuleId = oldRule;
        var dbButton = new ValidationFormLookupButton { Name = "Search", LookupType = ValidationFormLookupTypes.LocalDatabase };
        ((ValidationFormLookupBaseDatabase)dbButton.LookupTypeObject).DatabaseId = oldDb;
        var expander = new ValidationFormExpander { Name = "More" };
        expander.Items.Add(dbButton);
        profile.DocumentTemplate.Tabs.Add(new ValidationFormTab { Name = "Doc", Items = { ruleButton } });
        // The database button sits in an expander in the batch template, so the search has to
        // reach both templates and nested items.
        profile.BatchTemplate.Tabs.Add(new ValidationFormTab { Name = "Batch", Items = { expander } });
        var date = new FieldFormatterDate { Name = "Date", DictionaryId = oldDb };
        FieldFormattersCollection.DateFieldFormatters.Add(date);
        var invoice = new ValidationRuleInvoice { CurrencyDatabaseId = oldDb };
        ValidationRulesCollection.InvoiceValidationRules.Add(invoice);
        // Checks that each place holds the old ids before the replace, so the later asserts cannot
        // pass by accident.
        Assert.True(profile.HasValidationRuleId(oldRule) && profile.HasDatabaseId(oldDb) && invoice.HasDatabaseId(oldDb));

        profile.ReplaceValidationRuleId(oldRule, newRule);
        profile.ReplaceDatabaseId(oldDb, newDb);
        // The formatter and rule collections get their own global replace calls next to the
        // profile's.
        FieldFormattersCollection.ReplaceIdGlobal(oldDb, newDb);
        ValidationRulesCollection.ReplaceIdGlobal(oldDb, newDb);

        Assert.False(profile.HasValidationRuleId(oldRule) || profile.HasDatabaseId(oldDb));
        // Seven values: three rule references, then the four places of the database id.
        Assert.Equal(new[] { newRule, newRule, newRule, newDb, newDb, newDb, newDb }, new[]
        {
            profile.DocumentValFields[0].ValidationRuleId, profile.BatchValFields[0].ValidationRuleId2,
            ((ValidationFormLookupValidationRule)ruleButton.LookupTypeObject).ValidationRuleId,
            ((ValidationFormLookupBaseDatabase)dbButton.LookupTypeObject).DatabaseId, profile.ResourceDatabaseId, date.DictionaryId, invoice.CurrencyDatabaseId
        });
    }

    [Fact]
    public void ProfileSavedAndLoadedGivesBackTheSameSettings()
    {
        // Besides the defaults, this profile sets a tag, partial release and low export quality,
        // so those values also go through the round trip.
        var profile = new ValidationSettings { Name = "Orders", ProjectId = Guid.NewGuid(), ProfileTag = "{Batch}", PartialRelease = true, ExportQuality = ValidationExportQuality.Low };
        profile.DocumentValFields.Add(new ValidationField { Name = "Number", IsRequired = true, IsRemoveZone = true, ValidationRuleId = Guid.NewGuid(), FormatterId = Guid.NewGuid() });
        profile.DocumentValFields.Add(new ValidationField { Name = "Country" });
        profile.DocumentValFields.Add(new ValidationField { Name = "Line" });
        profile.BatchValFields.Add(new ValidationField { Name = "Batch", FieldType = FieldTypes.MultipleFiles });
        profile.ProfileMappings.Add(new ValidationProfileMapping { DocumentType = "Order", ProfileId = Guid.NewGuid() });
        profile.ActionButtons.Add(new ValidationActionButton { Name = "Reject", Text = "Reject" });
        var lookup = new ValidationFormLookupButton { Name = "Find", Text = "Find", LookupType = ValidationFormLookupTypes.LocalDatabase };
        ((ValidationFormLookupBaseDatabase)lookup.LookupTypeObject).DatabaseId = Guid.NewGuid();
        var table = new ValidationFormTable { Name = "Lines", DisplayName = "Lines", AllowEmptyTable = true };
        table.Fields.Add(new ValidationFormTableTextbox { Name = "Line", Width = 80 });
        var expander = new ValidationFormExpander { Name = "More", Items = new List<ValidationFormBaseItem> { new ValidationFormCombobox { Name = "Country", ContentType = ComboboxContentTypes.ValdationRule }, table } };
        var tab = new ValidationFormTab { Name = "Main", Items = new List<ValidationFormBaseItem> { new ValidationFormTextBox { Name = "Number", Height = 40 }, expander, lookup } };
        profile.DocumentTemplate = new ValidationFormTemplate { Tabs = { tab } };
        profile.BatchTemplate = new ValidationFormTemplate { Tabs = { new ValidationFormTab { Name = "Batch", Items = new List<ValidationFormBaseItem> { new ValidationFormTextBox { Name = "Batch" } } } } };

        var xml = new XmlDocument();
        // The second save into the same XmlDocument is the one that gets loaded. The first gives
        // the string to compare against.
        string saved = profile.SaveToXml(xml).OuterXml;
        var loaded = (ValidationSettings)new ValidationSettings().LoadFromXml(profile.SaveToXml(xml), false);

        // If a setting is not restored on load, the re-saved XML differs from the first save.
        Assert.Equal(saved, loaded.SaveToXml(xml).OuterXml);
        // The tab keeps its item order, with the expander still in the middle.
        Assert.Equal(new[] { "Number", "More", "Find" }, loaded.DocumentTemplate.Tabs[0].Items.Select(p => p.Name));
        // The table named "Lines" is found by its column name "Line" while sitting inside the
        // expander.
        Assert.Equal("Line", loaded.DocumentTemplate.GetFieldTable("Line").Fields[0].Name);
        // No field set IsVisible, yet every loaded field reports true.
        Assert.True(loaded.DocumentValFields.All(p => p.IsVisible) && loaded.BatchValFields[0].IsVisible);
        // The lookup button's database id is found again after the load, though it sits deep in
        // the template.
        Assert.True(loaded.HasDatabaseId(((ValidationFormLookupBaseDatabase)lookup.LookupTypeObject).DatabaseId));
    }
}
