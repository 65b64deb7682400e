using System.Xml;
using CEActExtraction.Settings;
using CEActExtraction.Settings.ExtractionTypes;
using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;
using CECommon.Structures;
using CEScripting;

namespace CEActValidation.Settings.ValidationRules
{
    [Serializable]
    public class ValidationRuleLookup
        : ValidationRuleBase, IValidationRuleLookup
    {
        public static event Func<Guid, BaseDataset> GetDatabase;

        public static event Func<string, BaseDataset> GetDatabaseByName;

        public override ValidationRuleTypes ValidationRuleType => ValidationRuleTypes.Lookup;

        public ValidationRuleLookup()
        {
            Fields = [];
        }
        
        public string DynamicDatabaseFieldName { get; set; }

        private Guid databaseId;

        public Guid DatabaseId
        {
            get => databaseId;
            set
            {
                // A drag and drop causes a write to empty guid so we prevent that here with the emtpy check
                if (!value.Equals(Guid.Empty))
                {
                    databaseId = value;
                }
            }
        }

        public BaseDatabase Database
        {
            get
            {
                if (databaseId.Equals(Guid.Empty))
                {
                    return null;
                }

                if (StoredDatabase != null)
                {
                    return StoredDatabase;
                }

                if (GetDatabase != null)
                {
                    return GetDatabase(databaseId) as BaseDatabase;    
                }
                
                return DatabasesCollection.GetItem(databaseId) as BaseDatabase;
            }
            set
            {
                if (value == null)
                {
                    databaseId = Guid.Empty;
                    return;
                }
                
                databaseId = value.Id;
            }
        }

        public MultiRecordHandling MultiRecordHandling { get; set; }

        public bool IsShowDialogOnInvalid { get; set; }

        public bool IsRequireWildcard { get; set; }

        public string DialogCaption { get; set; }

        // Will generate a field for every database column
        // Only used in Designer, not for script/non-designer use
        public void GenerateFields()
        {
            var selectedDatabase = Database;
            
            if (selectedDatabase != null)
            {
                List<IValidationRuleField> fields = [];
                foreach (var colName in selectedDatabase.SelectedColumns)
                {
                    var field = Fields.FirstOrDefault(p => p.Name.Equals(colName, StringComparison.InvariantCultureIgnoreCase));

                    if (field != null)
                    {
                        fields.Add(field);
                    }
                    else
                    {
                        fields.Add(new ValidationRuleLookupField()
                        {
                            Name = colName,
                        });
                    }
                }

                Fields = fields;
            }
            else
            {
                Fields.Clear();
            }
        }

        public List<IValidationRuleField> Fields { get; set; }
        public IValidationRuleResult ExecuteMulti(WorkflowDocument doc, List<IExtractionResult> results, IDocumentProcess docProcess, int processId, IProgress<ProgressMessage> progress, CancellationToken ct, SettingsProfile validationSettings = null, int alternativeIndex = 0)
        {
            ValidationRuleResult result = new ValidationRuleResult(true);

            progress.Report(new ProgressMessage("Executing Validation rule: " + Name, processId, ProgressTypes.ValidationRule));

            var settings = validationSettings as ValidationSettings;

            var database = Database;

            // For dynamic database name we don't use the static validation rule database, but another database, defined by the OCR isDynamicDatabaseName with a ocr string value of a database name
            // We get it and replace the database we are validating against with it
            if (!string.IsNullOrWhiteSpace(DynamicDatabaseFieldName) && Global.ExecutingAssembly != ExecutingAssembly.None)
            {
                var fieldDatabaseName = doc?.ExtractionResults.Results.FirstOrDefault(p => p.ExtractionField.Name.Equals(DynamicDatabaseFieldName, StringComparison.InvariantCultureIgnoreCase)) 
                                        ?? docProcess.ExtractionResults.Results.FirstOrDefault(p => p.ExtractionField.Name.Equals(DynamicDatabaseFieldName, StringComparison.InvariantCultureIgnoreCase));
                
                if (fieldDatabaseName == null)
                {
                    throw new Exception($"Dynamic database field '{DynamicDatabaseFieldName}' of database validatio rule '{Name}' does not exist as a document or batch field");
                }

                if (GetDatabaseByName != null)
                {
                    database = GetDatabaseByName(fieldDatabaseName.Value) as BaseDatabase;
                }
                else
                {
                    database = DatabasesCollection.AllItems.FirstOrDefault(p => p.Name.Equals(fieldDatabaseName.Value, StringComparison.InvariantCultureIgnoreCase)) as BaseDatabase;
                }

                if (database == null)
                {
                    throw new Exception($"Dynamic database field '{DynamicDatabaseFieldName}' of database validation rule '{Name}' value '{fieldDatabaseName.Value}' is not a valid local or relational database");
                }
                
                // Ensure validation rule field amount and order is exactly the same as db columns, otherwise property mappings will fail
                // The user could theoretically create an empty database rule and then in review modify it after designation, and change the database if needed
                bool valid = false;
                if (database.SelectedColumns.Count == Fields.Count)
                {
                    valid = true;
                    for (int i = 0; i < Fields.Count; i++)
                    {
                        if (!Fields[i].Name.Equals(database.SelectedColumns[i], StringComparison.InvariantCultureIgnoreCase))
                        {
                            valid = false;
                            break;
                        }
                    }
                }

                if (!valid)
                {
                    throw new Exception($"Invalid fieldmapping between database locator '{Name}' and its dynamically defined database '{database.Name}'. Fieldmappings must match in order, amount and fieldnames ");
                }
            }
            
            if (database == null)
            {
                throw new Exception("Database not set");
            }

            var searchResults = new List<LocalDbData>();
            
            var searchFields = new List<ValidationRuleLookupField>();
            
            try
            {
                foreach (var valField in settings.DocumentValFields.Union(settings.BatchValFields)
                             .Where(p => p.ValidationRuleId.Equals(Id) || p.ValidationRuleId2.Equals(Id)))
                {
                    var field = valField.ValidationRuleField as ValidationRuleLookupField ?? valField.ValidationRuleField2 as ValidationRuleLookupField;

                    if (field.IsSearch)
                    {
                        searchFields.Add(field);
                    }
                }
                
                int validationRuleCount = 1;
                int alternativeStartIndex = 0;

                // Determine how many times to run the validation rule
                if (Global.ExecutingAssembly == ExecutingAssembly.CrownDesigner)
                {
                    // If we are in the designer we run it one time for each alternative of the field
                    foreach (var valField in settings.DocumentValFields.Union(settings.BatchValFields)
                                 .Where(p => p.ValidationRuleId.Equals(Id) || p.ValidationRuleId2.Equals(Id)))
                    {
                        var ruleField = valField.ValidationRuleField as ValidationRuleLookupField ?? valField.ValidationRuleField2 as ValidationRuleLookupField;
                        var search = Fields.FindIndex(p => p.Name.Equals(ruleField.Name, StringComparison.InvariantCultureIgnoreCase));
                        var field = results.FirstOrDefault(p => p.ExtractionField.Name.Equals(valField.Name, StringComparison.InvariantCultureIgnoreCase));

                        // A field with no result yet is passed over, as the run below does
                        if (field == null)
                        {
                            continue;
                        }

                        validationRuleCount = field.Alternatives.Count();
                        break;
                    }
                }
                else
                {
                    // If in the runtime, we follow the default flow. We will run this validation rule for every calling alternative of the validation rule.
                    validationRuleCount = alternativeIndex + 1;
                    alternativeStartIndex = alternativeIndex;
                }
                
                for (int i = alternativeStartIndex; i < validationRuleCount; i++)
                {
                    alternativeIndex = i;
                    
                    // If there are search fields, and the fields are empty, then we need to search and see if there are any valid fields we can search the db by
                    // eg if the user provided fields cusno and curr, we search the db.
                    // if we find a valid record we then see if the field usbtotal exists, and is not valid, we fix it with the correct totals from the db record, eg usbtotal in the db is 99.00, 
                    // while the document has 9 as that is all ocr picked up.
                    var isEmptySearchField = false;
                    switch (database.DatabaseType)
                    {
                        case DatabaseTypes.Local:
                            (searchResults, isEmptySearchField) = SearchLocalDb(searchFields, results, alternativeIndex, settings.DocumentValFields.Union(settings.BatchValFields).Where(p => p.ValidationRuleId.Equals(Id) || p.ValidationRuleId2.Equals(Id)).ToList(), database as LocalDatabase);
                        
                            // If there was an exact query match skips the below
                            if (searchResults.Count != 1)
                            {
                                if (searchFields.Any(p => p.IsSearchOptional))
                                {
                                    if (searchFields.Any(p => !p.IsSearchOptional))
                                    {
                                        (searchResults, isEmptySearchField) = SearchLocalDb(searchFields.Where(p => !p.IsSearchOptional).ToList(), results, alternativeIndex, settings.DocumentValFields.Union(settings.BatchValFields).Where(p => p.ValidationRuleId.Equals(Id) || p.ValidationRuleId2.Equals(Id)).ToList(),
                                            database as LocalDatabase);
                                    }
                                }
                            }
                            break;
                        case DatabaseTypes.Remote:
                            (searchResults, isEmptySearchField) = SearchRelationalDb(searchFields, results, alternativeIndex, settings.DocumentValFields.Union(settings.BatchValFields).Where(p => p.ValidationRuleId.Equals(Id) || p.ValidationRuleId2.Equals(Id)).ToList(), database as RelationalDatabase);
                        
                            // If there was an exact query match skips the below
                            if (searchResults.Count != 1)
                            {
                                if (searchFields.Any(p => p.IsSearchOptional))
                                {
                                    if (searchFields.Any(p => !p.IsSearchOptional))
                                    {
                                        (searchResults, isEmptySearchField) = SearchRelationalDb(searchFields.Where(p => !p.IsSearchOptional).ToList(), results, alternativeIndex, settings.DocumentValFields.Union(settings.BatchValFields).Where(p => p.ValidationRuleId.Equals(Id) || p.ValidationRuleId2.Equals(Id)).ToList(),
                                            database as RelationalDatabase);
                                    }
                                }
                            }
                            break;
                        default:
                            throw new Exception("Unhandled database type: " + database.DatabaseType);
                    }
                    
                    if (!searchFields.Any())
                    {
                        searchResults = [];
                    }
                
                    // Mark up values that are wrong in the doc
                    // First go through the fields that are validated by this validation rule (both doc and batch fields) and validate from results
                    foreach (var valField in settings.DocumentValFields.Union(settings.BatchValFields).Where(p => p.ValidationRuleId.Equals(Id) || p.ValidationRuleId2.Equals(Id)))
                    {
                        var ruleField = valField.ValidationRuleField as ValidationRuleLookupField ?? valField.ValidationRuleField2 as ValidationRuleLookupField;
                        var index = Fields.FindIndex(p => p.Name.Equals(ruleField.Name, StringComparison.InvariantCultureIgnoreCase));

                        var extractionResult = results.FirstOrDefault(p => p.ExtractionField.Name.Equals(valField.Name, StringComparison.InvariantCultureIgnoreCase));

                        if (extractionResult == null)
                        {
                            progress.Report(new ProgressMessage("Extraction field '" + valField.Name + "' does not exist yet and its validation rule will be ignored", processId, ProgressTypes.ValidationRule));
                            continue;
                        }

                        if (!extractionResult.Alternatives.Any())
                        {
                            extractionResult.Alternatives.Add(new Alternative());
                        }
                    
                        if (extractionResult.Alternatives.Count == 1 && alternativeIndex > 0)
                        {
                            throw new Exception("Field '" + extractionResult.ExtractionField.Name + "' belongs to a multi validation rule containing a table but is not a table field itself. Please add it to the same table as the other fields");
                        }
                    
                        var alternative = extractionResult.Alternatives[alternativeIndex];

                        // Nothing found, just clear out the field
                        if (searchResults.Count == 0)
                        {
                            // If update is enabled (default), and the fields/or this field is in search field, we don't clear it out
                            alternative.RecordIndex = null;
                            
                            if (ruleField.IsReplace)
                            {
                                if (!ruleField.IsSearch || ruleField.IsSearchOptional)
                                {
                                    alternative.Line = null;
                                    alternative.Value = "";
                                }
                            }

                            if (isEmptySearchField && AllowEmptyField)
                            {
                                if (ruleField.IsReplace)
                                {
                                    alternative.Line = null;
                                    alternative.Value = "";
                                }
                            
                                alternative.ErrDescription = "";
                                alternative.IsValidationRuleValid = true;

                                result.IsValidAny = true;
                            }
                            else
                            {
                                alternative.ErrDescription = "Value was not found in the database";
                                alternative.IsValidationRuleValid = false;

                                result.ErrDescription = alternative.ErrDescription;
                                result.IsValidAll = false;
                            }
                        }
                        else if (searchResults.Count == 1)
                        {
                            if (ruleField.IsReplace)
                            {
                                if (alternative.Value != null && !alternative.Value.Equals(searchResults.First().Fields[index].Key, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    alternative.Line = null;
                                }

                                alternative.Value = searchResults.First().Fields[index].Key;

                                alternative.RecordIndex = searchResults.First().RecordId;
                                alternative.RecordDatabaseId = DatabaseId;
                            }
                            
                            alternative.ErrDescription = "";
                            alternative.IsValidationRuleValid = true;
                            result.IsValidAny = true;

                        }
                        else
                        {
                            // If multiple records, and this field is part of a search, we don't clear it out. then we set results to what we have
                            switch (this.MultiRecordHandling)
                            {
                                case MultiRecordHandling.RequireValidation:
                                
                                    if (ruleField.IsReplace && !ruleField.IsSearch)
                                    {
                                        alternative.Line = null;
                                        alternative.Value = "";
                                    }

                                    alternative.RecordIndex = null;
                                
                                    alternative.ErrDescription = "Multiple results found";
                                    alternative.IsValidationRuleValid = false;
                                    result.ErrDescription = alternative.ErrDescription;
                                    result.IsValidAll = false;
                                    break;
                                case MultiRecordHandling.TakeFirst:
                                    if (ruleField.IsReplace)
                                    {
                                        alternative.Value = searchResults.First().Fields[index].Key;
                                        alternative.RecordDatabaseId = DatabaseId;
                                    }

                                    alternative.RecordIndex = searchResults.First().RecordId;

                                    alternative.ErrDescription = "";
                                    alternative.IsValidationRuleValid = true;

                                    result.IsValidAny = true;
                                    break;
                                default:
                                    throw new Exception("Unhandled multiresulthandling: " + this.MultiRecordHandling);
                            }

                    
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Catch errors eg from connections to the db, which we want to be handled at the end of the validation rule execution
                // Not here, to final handling won't pickup things like connection errors
                // Not all errors are db errors eg scripting errors in midst, but worst case we write it as a db error
                foreach (var valField in settings.DocumentValFields.Union(settings.BatchValFields)
                             .Where(p => p.ValidationRuleId.Equals(Id) || p.ValidationRuleId2.Equals(Id)))
                {
                    var ruleField = valField.ValidationRuleField as ValidationRuleLookupField ?? valField.ValidationRuleField2 as ValidationRuleLookupField;
                    var search = Fields.FindIndex(p => p.Name.Equals(ruleField.Name, StringComparison.InvariantCultureIgnoreCase));

                    var extractionResult = results.FirstOrDefault(p => p.ExtractionField.Name.Equals(valField.Name, StringComparison.InvariantCultureIgnoreCase));

                    if (extractionResult == null)
                    {
                        progress.Report(new ProgressMessage("Extraction field '" + valField.Name + "' does not exist yet and its validation rule will be ignored", processId, ProgressTypes.ValidationRule));
                        continue;
                    }

                    if (!extractionResult.Alternatives.Any())
                    {
                        extractionResult.Alternatives.Add(new Alternative());
                    }
                    
                    if (extractionResult.Alternatives.Count == 1 && alternativeIndex > 0)
                    {
                        // Don't need to set other fields as this exception means that field is messed up in multi validations anyway, non table versions manage multi validations differently, including aysnc multi
                        // Which started this whole inconsistency
                        continue;
                    }
                    
                    var alternative = extractionResult.Alternatives[alternativeIndex];

                    if (ruleField.IsReplace)
                    {
                        if (!ruleField.IsSearch)
                        {
                            alternative.Line = null;
                            alternative.Value = "";
                            alternative.RecordIndex = null;
                        }
                    }
                    
                    alternative.ErrDescription = "Database validation error: " + e.Message;
                    alternative.IsValidationRuleValid = false;
                    
                    result.ErrDescription = alternative.ErrDescription;
                    result.IsValidAll = false;
                }

                throw;
            }
            

            return result;
        }

        private (List<LocalDbData> resultData, bool isEmptySearchField) SearchLocalDb(List<ValidationRuleLookupField> searchFields, List<IExtractionResult> results, int alternativeIndex, 
            List<ValidationField> valFields, LocalDatabase db)
        {
            bool isEmptySearchField = true;
            
            var resultData = new List<LocalDbData>();
            
            // Get value used for searching
            string recordIndex = null;
            var searchDict = new Dictionary<string, string>();
            foreach (var ruleField in searchFields)
            {
                var index = Fields.FindIndex(p => p.Name.Equals(ruleField.Name, StringComparison.InvariantCultureIgnoreCase));

                var valField = valFields.FirstOrDefault(p =>
                    (p.ValidationRuleField as ValidationRuleLookupField)?.Name
                    .Equals(ruleField.Name, StringComparison.InvariantCultureIgnoreCase) == true ||
                    (p.ValidationRuleField2 as ValidationRuleLookupField)?.Name.Equals(ruleField.Name,
                        StringComparison.InvariantCultureIgnoreCase) == true);
                
                var extractionResult = results.FirstOrDefault(p => p.ExtractionField.Name.Equals(valField.Name, StringComparison.InvariantCultureIgnoreCase));

                if (extractionResult != null)
                {
                    if (!extractionResult.Alternatives.Any())
                    {
                        extractionResult.Alternatives.Add(new Alternative());
                    }
                    
                    var alternative = extractionResult.Alternatives[alternativeIndex];
                    
                    if (!string.IsNullOrWhiteSpace(alternative.Value))
                    {
                        isEmptySearchField = false;
                    }
                    
                    if (!string.IsNullOrEmpty(alternative.RecordIndex) && alternative.RecordDatabaseId == DatabaseId && !string.IsNullOrWhiteSpace(db.RecordIdColumn))
                    {
                        recordIndex = alternative.RecordIndex;
                    }
                    
                    if (!string.IsNullOrWhiteSpace(alternative.Value))
                    {
                        searchDict.Add(ruleField.Name, alternative.Value);
                    }
                    else if (!ruleField.IsSearchOptional) // If not search optional then we return blank as the data is incomplete. If not, then we just 
                    {
                        return (resultData, true);
                    }
                }
            }

            // Without a value to search on nothing is found, as in SearchRelationalDb
            if (searchDict.Count == 0)
            {
                return (resultData, isEmptySearchField);
            }

            var result = (db.GetRecordsByQuery(searchDict), isEmptySearchField);
            
            // If we are passed a record index, ensure that it exists in the search result. We prefer to use the index to find it of multi records
            // have same name and currency but differ slightly.
            if (!string.IsNullOrEmpty(recordIndex))
            {
                var indexMatch = result.Item1.FirstOrDefault(p => p.Fields[db.RecordIdColumnIndex].ResultValue.Equals(recordIndex, StringComparison.InvariantCultureIgnoreCase));
                
                // If we find a record id match, we only return it, as it means that the index exists inside the database and thus should be prioritized before search
                if (indexMatch != null)
                {
                    result.Item1.RemoveAll(p => p != indexMatch);   
                }
                else
                {
#if DEBUG
                    foreach (var testData in result.Item1)
                    {
                        var recordId = testData.Fields[db.RecordIdColumnIndex].ResultValue;
                    }
#endif
                }
            }

            return result;
        }

        private (List<LocalDbData> resultData, bool isEmptySearchField) SearchRelationalDb(List<ValidationRuleLookupField> searchFields, List<IExtractionResult> results, int alternativeIndex, 
            List<ValidationField> valFields, RelationalDatabase db)
        {
            var resultData = new List<LocalDbData>();
            
            var query = "SELECT * FROM " + db.Prefix + db.Table + " WHERE";
            var values = new List<string>();

            bool isEmptySearchField = true;
            string recordIndex = null;
            foreach (var ruleField in searchFields)
            {
                var index = Fields.FindIndex(p => p.Name.Equals(ruleField.Name, StringComparison.InvariantCultureIgnoreCase));

                var valField = valFields.FirstOrDefault(p =>
                    (p.ValidationRuleField as ValidationRuleLookupField)?.Name
                    .Equals(ruleField.Name, StringComparison.InvariantCultureIgnoreCase) == true ||
                    (p.ValidationRuleField2 as ValidationRuleLookupField)?.Name.Equals(ruleField.Name,
                        StringComparison.InvariantCultureIgnoreCase) == true);
                             
                var extractionResult = results.FirstOrDefault(p => p.ExtractionField.Name.Equals(valField.Name, StringComparison.InvariantCultureIgnoreCase));

                if (extractionResult != null)
                {
                    if (!extractionResult.Alternatives.Any())
                    {
                        extractionResult.Alternatives.Add(new Alternative());
                    }
                    
                    var alternative = extractionResult.Alternatives[alternativeIndex];
                    
                    if (!string.IsNullOrWhiteSpace(alternative.Value))
                    {
                        isEmptySearchField = false;
                    }

                    if (!string.IsNullOrEmpty(alternative.RecordIndex) && alternative.RecordDatabaseId == DatabaseId && !string.IsNullOrWhiteSpace(db.RecordIdColumn))
                    {
                        recordIndex = alternative.RecordIndex;
                    }

                    if (!string.IsNullOrWhiteSpace(alternative.Value))
                    {
                        // The value is sent as a parameter, without its leading zeros when they are ignored
                        var parameter = "@p" + values.Count;
                        values.Add(ruleField.IgnoreLeadingZeros ? alternative.Value.TrimStart('0') : alternative.Value);

                        if (!query.EndsWith("WHERE"))
                        {
                            query += " AND";
                        }

                        if (db.DbType == RelationalDbTypes.SqlServer)
                        {
                            if (ruleField.IgnoreLeadingZeros)
                            {
                                query += $" SUBSTRING({ruleField.Name}, PATINDEX('%[^0]%', {ruleField.Name}+'.'), LEN({ruleField.Name})) = {parameter}";
                            }
                            else
                            {
                                query += $" {ruleField.Name} = {parameter}";
                            }
                        }
                        

                        if (db.DbType != RelationalDbTypes.SqlServer)
                        {
                            if (ruleField.IgnoreLeadingZeros)
                            {
                                query += $" LTRIM({ruleField.Name}, '0') = {parameter}";
                            }
                            else
                            {
                                query += $" {ruleField.Name} = {parameter}";
                            }
                        }
                    }
                    else if (!ruleField.IsSearchOptional)
                    {
                        return (resultData, true);
                    }
                }
            }
            
            if (!query.EndsWith("WHERE"))
            {
                var result = (db.GetRecordsByQuery(query, values), isEmptySearchField);
            
                // If we are passed a record index, ensure that it exists in the search result. We prefer to use the index to find it of multi records
                // have same name and currency but differ slightly.
                if (!string.IsNullOrEmpty(recordIndex))
                {
                    var indexMatch = result.Item1.FirstOrDefault(p => p.Fields[db.RecordIdColumnIndex].ResultValue.Equals(recordIndex, StringComparison.InvariantCultureIgnoreCase));
                
                    // If we find a record id match, we only return it, as it means that the index exists inside the database and thus should be prioritized before search
                    if (indexMatch != null)
                    {
                        result.Item1.RemoveAll(p => p != indexMatch);   
                    }
                    else
                    {
#if DEBUG
                        foreach (var testData in result.Item1)
                        {
                            var recordId = testData.Fields[db.RecordIdColumnIndex].ResultValue;
                        }
#endif
                    }
                }
                
                return result;
            }
        
            return (resultData, isEmptySearchField);       
        }

        // Used for Gui Statement validation rules
        public override IValidationRuleResult ValidateAlternatives(WorkflowDocument doc, IExtractionResult field, IAlternative currAlternative, IValidationRuleField subField, IDocumentProcess docProcess, IProgress<ProgressMessage> progress, CancellationToken ct, SettingsProfile validationSettings = null)
        {
            var db = Database;
            
            // For dynamic database name we don't use the static validation rule database, but another database, defined by the OCR isDynamicDatabaseName with a ocr string value of a database name
            // We get it and replace the database we are validating against with it
            if (!string.IsNullOrWhiteSpace(DynamicDatabaseFieldName) && Global.ExecutingAssembly != ExecutingAssembly.None)
            {
                var fieldDatabaseName = doc?.ExtractionResults.Results.FirstOrDefault(p => p.ExtractionField.Name.Equals(DynamicDatabaseFieldName, StringComparison.InvariantCultureIgnoreCase)) 
                                        ?? docProcess.ExtractionResults.Results.FirstOrDefault(p => p.ExtractionField.Name.Equals(DynamicDatabaseFieldName, StringComparison.InvariantCultureIgnoreCase));
                
                if (fieldDatabaseName == null)
                {
                    throw new Exception($"Dynamic database field '{DynamicDatabaseFieldName}' of database validatio rule '{Name}' does not exist as a document or batch field");
                }

                if (GetDatabaseByName != null)
                {
                    db = GetDatabaseByName(fieldDatabaseName.Value) as BaseDatabase;
                }
                else
                {
                    db = DatabasesCollection.AllItems.FirstOrDefault(p => p.Name.Equals(fieldDatabaseName.Value, StringComparison.InvariantCultureIgnoreCase)) as BaseDatabase;
                }

                if (db == null)
                {
                    throw new Exception($"Dynamic database field '{DynamicDatabaseFieldName}' of database validation rule '{Name}' value '{fieldDatabaseName.Value}' is not a valid local or relational database");
                }
                
                // Ensure validation rule field amount and order is exactly the same as db columns, otherwise property mappings will fail
                // The user could theoretically create an empty database rule and then in review modify it after designation, and change the database if needed
                bool valid = false;
                if (db.SelectedColumns.Count == Fields.Count)
                {
                    valid = true;
                    for (int i = 0; i < Fields.Count; i++)
                    {
                        if (!Fields[i].Name.Equals(db.SelectedColumns[i], StringComparison.InvariantCultureIgnoreCase))
                        {
                            valid = false;
                            break;
                        }
                    }
                }

                if (!valid)
                {
                    throw new Exception($"Invalid fieldmapping between database locator '{Name}' and its dynamically defined database '{db.Name}'. Fieldmappings must match in order, amount and fieldnames ");
                }
            }
            
            if (db == null)
            {
                throw new Exception("Database not set");
            }
            
            db.LoadDataList();
            
            var dbData = db.DataList;

            var fieldIndex = Fields.FindIndex(p => p.Name.Equals(subField.Name, StringComparison.InvariantCultureIgnoreCase));
            
            switch (db.DatabaseType)
            {
                case DatabaseTypes.Local:
                    foreach (var data in dbData)
                    {
                        if (data.Fields[fieldIndex].Key.Equals(currAlternative.Value, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return new ValidationRuleResult(true);
                        }
                    }
                    break;
                case DatabaseTypes.Remote:
                    return new ValidationRuleResult((db as RelationalDatabase).SearchAlternative(currAlternative, subField.Name, (subField as ValidationRuleLookupField).IgnoreLeadingZeros));
                case DatabaseTypes.None:
                    break;
                default:
                    throw new Exception("Unhandled validation rule database type: " + db.DatabaseType);
            }

            return new ValidationRuleResult(false);
        }

        public override XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement element = base.SaveToXml(xml);

            XmlElement elem = xml.CreateElement("DatabaseId");
            elem.InnerText = this.DatabaseId.ToString();
            element.AppendChild(elem);
            
            var dynamicNameElement = xml.CreateElement("DynamicDatabaseFieldName");
            dynamicNameElement.InnerText = DynamicDatabaseFieldName;
            element.AppendChild(dynamicNameElement);
            
            var elemMultiRecordHandling = xml.CreateElement("MultiRecordHandling");
            elemMultiRecordHandling.InnerText = ((int)MultiRecordHandling).ToString();
            element.AppendChild(elemMultiRecordHandling);

            var elemIsShowDialogOnInvalidElement = xml.CreateElement("IsShowDialogOnInvalid");
            elemIsShowDialogOnInvalidElement.InnerText = IsShowDialogOnInvalid.ToString();
            element.AppendChild(elemIsShowDialogOnInvalidElement);
            
            var elemIsRequireWildcardElement = xml.CreateElement("IsRequireWildcard");
            elemIsRequireWildcardElement.InnerText = IsRequireWildcard.ToString();
            element.AppendChild(elemIsRequireWildcardElement);
            
            var elemDialogCaptionElement = xml.CreateElement("DialogCaption");
            elemDialogCaptionElement.InnerText = DialogCaption;
            element.AppendChild(elemDialogCaptionElement);
            
            XmlNode fieldsElement = xml.CreateElement("Fields");
            element.AppendChild(fieldsElement);
            foreach (var field in Fields)
            {
                fieldsElement.AppendChild(((ValidationRuleLookupField) field).SaveToXml(xml));
            }
            
            return element;
        }

        public override ISettingsObject LoadFromXml(XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);
            
            this.DatabaseId = SettingsLoader.LoadGuid(xnMain, "DatabaseId", optional);
            this.DynamicDatabaseFieldName = SettingsLoader.LoadString(xnMain, "DynamicDatabaseFieldName", optional);
            this.MultiRecordHandling = (MultiRecordHandling)SettingsLoader.LoadInteger(xnMain, "MultiRecordHandling", optional);
            this.IsShowDialogOnInvalid = SettingsLoader.LoadBoolean(xnMain, "IsShowDialogOnInvalid", optional);
            this.IsRequireWildcard = SettingsLoader.LoadBoolean(xnMain, "IsRequireWildcard", optional);
            this.DialogCaption = SettingsLoader.LoadString(xnMain, "DialogCaption", optional);
            
            var fieldLinks = xnMain.SelectNodes("Fields/Field");
            
            this.Fields.Clear();
            foreach (XmlNode node in fieldLinks)
            {
                var field = new ValidationRuleLookupField();
                this.Fields.Add(field.LoadFromXml(node, optional));
            }
            
            return this;
        }

        public override List<ValidateResult> Validate()
        {
            var results = new List<ValidateResult>();

            if (Database == null)
            {
                results.Add(new ValidateResult("Database validation rule has no database set"));
            }
            else
            {
                try
                {
                    foreach (var field in this.Fields)
                    {
                        if (!Database.SelectedColumns.Any(p => p.Equals(field.Name, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            results.Add(new ValidateResult("Field '" + field.Name + "' has no corresponding field in the database"));
                            continue;
                        }
                    }

                    var arranged = new List<IValidationRuleField>();

                    foreach (var col in this.Database.SelectedColumns)
                    {
                        arranged.Add(this.Fields.First(p => p.Name.Equals(col, StringComparison.InvariantCultureIgnoreCase)));
                    }

                    this.Fields = arranged;
                }
                catch (Exception e)
                {
                    results.Add(new ValidateResult("Error loading database preview: " + e.Message));
                }
            }
        
            return results;
        }

        public BaseDatabase StoredDatabase { get; set; }

        public override void StoreItems()
        {
            // A copy is stored, so the shared database object keeps its data list.
            this.StoredDatabase = ObjectCopier.Clone(this.Database);
            this.StoredDatabase.DataList = null;
        }
    
        public override void UnStoreItems()
        {
            this.StoredDatabase = null;
        }

        public override void UpdateFromStored(RulePasteLogic logic)
        {
            switch (logic)
            {
                case RulePasteLogic.AlwaysCopy:
                    DatabasesCollection.AddItemGlobal(this.StoredDatabase, false);
                    this.DatabaseId = this.StoredDatabase.Id;
                    break;
                case RulePasteLogic.AlwaysCopyAndRename:
                    DatabasesCollection.AddItemGlobal(this.StoredDatabase, true);
                    this.DatabaseId = this.StoredDatabase.Id;
                    break;
                case RulePasteLogic.AlwaysReplace:
                    DatabasesCollection.ReplaceItemGlobal(this.StoredDatabase);
                    break;
                default:
                    break;
            }
        }

        public override bool HasDatabaseId(Guid id)
        {
            return this.DatabaseId.Equals(id);
        }

        public override void ReplaceDatabaseId(Guid oldId, Guid newId)
        {
            if (this.DatabaseId.Equals(oldId))
            {
                this.DatabaseId = newId;
            }
        }
    }
}
