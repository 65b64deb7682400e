/*
 * Tests a lookup rule over a semicolon-separated local file and over a PostgreSQL table holding
 * the same rows. Each test calls CreateRule, which builds a database and a rule, adds both to
 * static collections, and adds one validation field per rule field to the settings. Run then
 * executes the rule through the first of those fields and returns the extraction results.
 * CreateRule must run before Run or UseDynamicDatabase, because those read the rule, its settings
 * fields and its folder. Each instance gets its own folder and table name from a fresh Guid, and
 * Dispose removes what it registered and restores the executing assembly.
 */
using CEActExtraction.Settings;
using CEActExtraction.Settings.ExtractionTypes;
using CEActValidation.Settings;
using CEActValidation.Settings.ValidationRules;
using CECommon;
using CECommon.Interfaces;
using CECommon.Structures;
using Npgsql;

namespace CEActValidation.Tests;

/// <summary>
/// A lookup rule (fields Name: search, CustNo: optional search, City: replace) over a local file
/// and over a PostgreSQL table holding the same records, run as the Validator runs it.
/// </summary>
public class DatabaseTests : IDisposable
{
    static readonly string PgConnection = Environment.GetEnvironmentVariable("CEACT_PG_CONNECTION")
        ?? "Host=127.0.0.1;Port=55432;Username=postgres;Database=postgres";

    /// <summary>
    /// The columns are Id, CustNo, Name, City, matching both the table and the file header. Two
    /// rows share the name Beta, which is what makes a Name-only search find several records.
    /// </summary>
    static readonly string[][] Rows =
    [
        ["R1", "1001", "Acme", "Oslo"],
        ["R2", "1002", "Beta", "Bergen"],
        ["R3", "1003", "Beta", "Paris"],
    ];

    readonly string folder = Path.Combine(Path.GetTempPath(), "ceact-db-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens, so the table name can be used unquoted
    /// in SQL.
    /// </summary>
    readonly string table = "ceact_lookup_" + Guid.NewGuid().ToString("N");
    /// <summary>
    /// Set only once CREATE TABLE has succeeded, so Dispose drops the table only when this instance
    /// made it.
    /// </summary>
    bool tableCreated;
    BaseDatabase database;
    LocalDatabase dynamicDatabase;
    /// <summary>
    /// Captured at construction because several tests change Global.ExecutingAssembly, and Dispose
    /// puts this value back.
    /// </summary>
    readonly ExecutingAssembly oldAssembly = Global.ExecutingAssembly;
    ValidationRuleLookup rule;
    readonly ValidationSettings settings = new ValidationSettings();

    BaseDatabase CreateDatabase(bool relational)
    {
        if (relational)
        {
            // The table name is interpolated into the SQL, while row values go in as parameters.
            Sql($"CREATE TABLE {table} (id text, custno text, name text, city text)");
            tableCreated = true;
            foreach (var row in Rows)
                Sql($"INSERT INTO {table} VALUES (@a, @b, @c, @d)", row);
            // The public schema is given through Prefix, and the table name is the per-instance
            // one.
            database = new RelationalDatabase { Name = "Customers", DbType = RelationalDbTypes.PostgreSql, ConnectionString = PgConnection, Prefix = "public.", Table = table };
        }
        else
        {
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "customers.csv");
            // The file is the header followed by each row joined with ";", so R1 becomes
            // "R1;1001;Acme;Oslo".
            File.WriteAllLines(file, new[] { "Id;CustNo;Name;City" }.Concat(Rows.Select(r => string.Join(";", r))));
            database = new LocalDatabase { Name = "Customers", ConnectionString = file };
        }
        // The record id column is not one of the selected columns
        database.SelectedColumns = ["CustNo", "Name", "City"];
        // Id identifies records, which is why a replaced field reports a RecordIndex such as "R1".
        database.RecordIdColumn = "Id";
        // Registered in the static collection, from which Dispose removes it again.
        DatabasesCollection.AllItems.Add(database);
        return database;
    }

    static void Sql(string sql, string[] values = null)
    {
        using var connection = new NpgsqlConnection(PgConnection);
        connection.Open();
        using var command = new NpgsqlCommand(sql, connection);
        for (int i = 0; values != null && i < values.Length; i++)
            command.Parameters.AddWithValue(((char)('a' + i)).ToString(), values[i]);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// The field order matters to the tests: Fields[0] is CustNo, an optional search field;
    /// Fields[1] is Name, a required search field; Fields[2] is City, a replaced field.
    /// </summary>
    ValidationRuleLookup CreateRule(bool relational, MultiRecordHandling handling = MultiRecordHandling.RequireValidation)
    {
        rule = new ValidationRuleLookup { Id = Guid.NewGuid(), Name = "Customer lookup", Database = CreateDatabase(relational), MultiRecordHandling = handling };
        rule.Fields.Add(new ValidationRuleLookupField { Name = "CustNo", IsSearch = true, IsSearchOptional = true });
        rule.Fields.Add(new ValidationRuleLookupField { Name = "Name", IsSearch = true });
        rule.Fields.Add(new ValidationRuleLookupField { Name = "City" });
        ValidationRulesCollection.LookupValidationRules.Add(rule);
        foreach (var field in rule.Fields)
        {
            // Each settings field is named "Customer" plus the rule field's name, which is what
            // Run and Field look results up by.
            var valField = new ValidationField { Id = Guid.NewGuid(), Name = "Customer" + field.Name, ValidationRuleId = rule.Id };
            valField.ValidationRuleFieldId = field.Id;
            settings.DocumentValFields.Add(valField);
        }
        return rule;
    }

    /// <summary>
    /// Runs the rule as the Validator does: through the first field that references it
    /// </summary>
    (List<IExtractionResult> Results, IValidationRuleResult Result) Run(string custNo, string name, string city, Action<List<IExtractionResult>> prepare = null)
    {
        var doc = new WorkflowDocument();
        // Every result gets a single alternative with an OCR line, so tests can check whether a
        // line survives a replacement.
        foreach (var (field, value) in new[] { ("CustomerCustNo", custNo), ("CustomerName", name), ("CustomerCity", city) })
        {
            var alternative = new Alternative { Value = value, Line = new OcrLine { Text = value } };
            doc.ExtractionResults.Results.Add(new ExtractionResult { ExtractionField = new ExtractionField { Name = field }, Alternatives = [alternative] });
        }
        var results = doc.ExtractionResults.Results;
        // The hook runs before the rule does, letting a test add, remove or mark results first.
        prepare?.Invoke(results);
        var defVal = settings.DocumentValFields.First();
        // The cast throws if the rule of the first settings field does not implement
        // IValidationRuleMulti.
        var multi = (IValidationRuleMulti)defVal.ValidationRule;
        var result = multi.ExecuteMulti(doc, results, new DocumentProcess(), 1, new Progress<ProgressMessage>(), CancellationToken.None, settings);
        return (results, result);
    }

    /// <summary>
    /// First throws if no result has the name, so a missing field fails the test.
    /// </summary>
    static IAlternative Field(List<IExtractionResult> results, string name) =>
        results.First(p => p.ExtractionField.Name == "Customer" + name).Alternatives[0];

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void LookupFindsOneRecordAndReplacesTheMappedFields(bool relational)
    {
        var rule = CreateRule(relational);
        // Only Name searches here, since CustNo is empty and optional; it finds R1, whose city
        // "Oslo" replaces the wrong "Olso".
        var (results, result) = Run("", "Acme", "Olso");

        Assert.True(result.IsValidAll);
        var city = Field(results, "City");
        Assert.Equal("Oslo", city.Value);
        Assert.Null(city.Line); // the value changed, so the OCR zone no longer applies
        Assert.NotNull(Field(results, "Name").Line);
        Assert.Equal("R1", city.RecordIndex);
        Assert.Equal(rule.DatabaseId, city.RecordDatabaseId);
        Assert.True(results.All(p => p.IsValidationValid));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void LookupFindingNoRecordInvalidatesTheFields(bool relational)
    {
        CreateRule(relational);
        // No row has the name Gamma.
        var (results, result) = Run("", "Gamma", "Oslo");

        Assert.False(result.IsValidAll);
        Assert.Equal("Value was not found in the database", result.ErrDescription);
        // The replaced field is cleared while the searched value is kept.
        Assert.Equal("", Field(results, "City").Value);
        Assert.Equal("Gamma", Field(results, "Name").Value);
        Assert.False(results.First(p => p.ExtractionField.Name == "CustomerName").IsValidationValid);
    }

    /// <summary>
    /// Beta matches R2 and R3; TakeFirst takes R2, the first in row order, so the city is Bergen,
    /// while RequireValidation leaves the city empty and reports an error.
    /// </summary>
    [Theory]
    [InlineData(false, MultiRecordHandling.RequireValidation, "", false)]
    [InlineData(false, MultiRecordHandling.TakeFirst, "Bergen", true)]
    [InlineData(true, MultiRecordHandling.RequireValidation, "", false)]
    [InlineData(true, MultiRecordHandling.TakeFirst, "Bergen", true)]
    public void LookupFindingSeveralRecordsFollowsMultiRecordHandling(bool relational, MultiRecordHandling handling, string city, bool valid)
    {
        CreateRule(relational, handling);
        var (results, result) = Run("", "Beta", "x");

        Assert.Equal(valid, result.IsValidAll);
        Assert.Equal(city, Field(results, "City").Value);
        Assert.Equal(valid ? null : "Multiple results found", result.ErrDescription);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void LookupPrefersTheRecordIdOfAnEarlierRun(bool relational)
    {
        CreateRule(relational);
        // Name alone would match two rows, but the record id R3 from the same database picks one,
        // giving Paris.
        var (results, result) = Run("", "Beta", "x", r =>
        {
            Field(r, "Name").RecordIndex = "R3";
            Field(r, "Name").RecordDatabaseId = rule.DatabaseId;
        });

        Assert.True(result.IsValidAll);
        Assert.Equal("Paris", Field(results, "City").Value);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void LookupRetriesWithoutTheOptionalSearchField(bool relational)
    {
        CreateRule(relational);
        // No record has both values; Name alone finds one, whose CustNo replaces the wrong one
        var (results, result) = Run("1003", "Acme", "x");

        Assert.True(result.IsValidAll);
        Assert.Equal("1001", Field(results, "CustNo").Value);
        Assert.Equal("Oslo", Field(results, "City").Value);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void LookupWithEveryOptionalSearchFieldEmptyFindsNothing(bool relational)
    {
        CreateRule(relational);
        ((ValidationRuleLookupField)rule.Fields[1]).IsSearchOptional = true;
        var (results, result) = Run("", "", "x");

        Assert.Equal("Value was not found in the database", result.ErrDescription);
        Assert.Equal("", Field(results, "City").Value);
    }

    [Fact]
    public void DesignerLookupPassesOverAFieldWithoutAResult()
    {
        CreateRule(false);
        // This runs in designer mode, with the CustNo result removed before the rule runs.
        Global.ExecutingAssembly = ExecutingAssembly.CrownDesigner;
        var (results, result) = Run("", "Acme", "Olso", r => r.RemoveAll(p => p.ExtractionField.Name == "CustomerCustNo"));

        Assert.True(result.IsValidAll);
        Assert.Equal("Oslo", Field(results, "City").Value);
    }

    [Fact]
    public void RelationalLookupIgnoresLeadingZeros()
    {
        CreateRule(true);
        ((ValidationRuleLookupField)rule.Fields[0]).IgnoreLeadingZeros = true;
        var (results, result) = Run("001003", "Beta", "x");

        Assert.True(result.IsValidAll);
        Assert.Equal("Paris", Field(results, "City").Value);
    }

    /// <summary>
    /// The cases cover a lowercase city in the file, a misspelled city, a value containing an
    /// apostrophe, and "01002" matching 1002 when leading zeros are ignored.
    /// </summary>
    [Theory]
    [InlineData(false, "City", "bergen", false, true)]
    [InlineData(false, "City", "Bergn", false, false)]
    [InlineData(true, "City", "Bergen", false, true)]
    [InlineData(true, "City", "Bergn", false, false)]
    [InlineData(true, "CustNo", "it's", false, false)]
    [InlineData(true, "CustNo", "01002", true, true)]
    public void ValidateAlternativesChecksOneValue(bool relational, string fieldName, string value, bool ignoreLeadingZeros, bool expected)
    {
        CreateRule(relational);
        var subField = (ValidationRuleLookupField)rule.Fields.First(p => p.Name == fieldName);
        subField.IgnoreLeadingZeros = ignoreLeadingZeros;
        var field = new ExtractionResult { ExtractionField = new ExtractionField { Name = "Customer" + fieldName }, Value = value };

        var result = rule.ValidateAlternatives(new WorkflowDocument(), field, field.Alternatives[0], subField, new DocumentProcess(), new Progress<ProgressMessage>(), CancellationToken.None, settings);

        Assert.Equal(expected, result.IsValidAll);
        // The database's DataList still holds all three rows after a single-value check.
        Assert.Equal(3, database.DataList.Count);
    }

    /// <summary>
    /// A second local database, named by the field DbName, that the rule uses instead of its own
    /// </summary>
    void UseDynamicDatabase(string[] columns, params string[] rows)
    {
        // The file goes into the folder made by CreateDatabase(false), so a local rule must be
        // created first.
        string file = Path.Combine(folder, "places.csv");
        File.WriteAllLines(file, new[] { "Id;" + string.Join(";", columns) }.Concat(rows));
        // The Id column is written first and is not one of the selected columns, as with the main
        // database.
        dynamicDatabase = new LocalDatabase { Name = "Places", ConnectionString = file, RecordIdColumn = "Id", SelectedColumns = [.. columns] };
        DatabasesCollection.AllItems.Add(dynamicDatabase);
        rule.DynamicDatabaseFieldName = "DbName";
        // The executing assembly is switched to Process mode here; Dispose restores it.
        Global.ExecutingAssembly = ExecutingAssembly.Process;
    }

    static ExtractionResult DbNameField() => new ExtractionResult { ExtractionField = new ExtractionField { Name = "DbName" }, Value = "Places" };

    [Fact]
    public void DynamicDatabaseWithOtherColumnNamesIsRefused()
    {
        CreateRule(false);
        // The same columns in a different order than the rule's database make the run throw.
        UseDynamicDatabase(["CustNo", "City", "Name"], "P1;1001;Oslo;Acme");

        var error = Assert.Throws<Exception>(() => Run("", "Acme", "x", r => r.Add(DbNameField())));
        Assert.StartsWith("Invalid fieldmapping", error.Message);
    }

    [Fact]
    public void BatchFieldLookupUsesTheDynamicDatabaseNamedByABatchField()
    {
        CreateRule(false);
        // The columns match this time, so the single row P1 supplies the city Trondheim.
        UseDynamicDatabase(["CustNo", "Name", "City"], "P1;1001;Acme;Trondheim");
        var docProcess = new DocumentProcess();
        var results = docProcess.ExtractionResults.Results;
        foreach (var (field, value) in new[] { ("CustomerCustNo", ""), ("CustomerName", "Acme"), ("CustomerCity", "x") })
            results.Add(new ExtractionResult { ExtractionField = new ExtractionField { Name = field }, Value = value });
        results.Add(DbNameField());

        // Execute validates the batch fields with no document
        var result = rule.ExecuteMulti(null, results, docProcess, 1, new Progress<ProgressMessage>(), CancellationToken.None, settings);

        Assert.True(result.IsValidAll);
        Assert.Equal("Trondheim", Field(results, "City").Value);
    }

    public void Dispose()
    {
        // Clean-up goes in reverse of setup: collections are emptied before the table and folder
        // are removed, and each step is guarded so a test that failed partway still cleans up.
        Global.ExecutingAssembly = oldAssembly;
        if (dynamicDatabase != null)
            DatabasesCollection.AllItems.Remove(dynamicDatabase);
        if (rule != null)
            ValidationRulesCollection.LookupValidationRules.Remove(rule);
        if (database != null)
            DatabasesCollection.AllItems.Remove(database);
        if (tableCreated)
            Sql($"DROP TABLE IF EXISTS {table}");
        if (Directory.Exists(folder))
            Directory.Delete(folder, true);
    }
}
