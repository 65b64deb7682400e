/*
 * Runs the validation step for a batch and prepares batches that need a person for a separate
 * validation module. Execute walks each export document that has extraction results and picks its
 * validation profile. It pads table fields to equal alternative counts and runs ValidateFields per
 * document, then does the same for the batch-level results. Any invalid or unconfirmed field
 * either routes the batch to the module through ExportToModule, holds it for partial release, or
 * raises an exception listing the failing fields. ExportToModule renders media into JPEG
 * validation pages, erases configured zones, moves OCR results into side files and serializes the
 * process to a .json path in the validation working folder. The public PDF methods extract,
 * reinsert, move, split and merge pages on disk through .tmp files and update the medium's
 * FileName.
 */
#nullable enable
using Aspose.Pdf.Devices;
using CEActExtraction.Settings;
using CEActExtraction.Settings.ExtractionTypes;
using CEActFileConverter;
using CEActFileConverter.Settings;
using CEActValidation.Settings;
using CECommon;
using CECommon.Interfaces;
using CECommon.Plugins;
using CECommon.Settings;
using CECommon.Structures;
using CEScriptObjects;
using ImageMagick;
using System.Text;

namespace CEActValidation
{
    /// <summary>
    /// Class providing the validation functions
    /// </summary>
    public class Validator : IActivity, IDisposable
    {
        /// <summary>
        /// Set once by the constructor and passed on to scripts, formatters, rules, the file
        /// converter and the zone remover.
        /// </summary>
        IProgress<ProgressMessage>? progress = null;
        /// <summary>
        /// Handed to formatters, rules, the file converter and the zone remover; the methods of
        /// this class do not check it themselves.
        /// </summary>
        CancellationToken ct = new CancellationToken();
        readonly int processId;
        /// <summary>
        /// Last document whose media were walked in ExportToModule; it is assigned only there.
        /// </summary>
        WorkflowDocument? currentDoc;
        /// <summary>
        /// Multi-field rules already run in the current ValidateFields call. One rule instance can
        /// be attached to several fields but runs once over all results. ValidateFields clears the
        /// list at its start, so tracking covers one document, or the batch, at a time.
        /// </summary>
        List<Settings.ValidationRules.ValidationRuleBase>? ProcessedMultiValidationRules;

        public static event Func<List<SettingsProfile>?>? GetRecognitionSettings;

        /// <summary>
        /// Initializes an instance of the Validator class
        /// </summary>
        /// <param name="progress">A generic param providing progress information</param>
        /// <param name="processId">Process ID</param>
        public Validator(IProgress<ProgressMessage> progress, int processId, CancellationToken ct)
        {
            // Stores the reporter, id and token used by every later call; the script helper stays
            // null until InitializeScript runs.
            this.progress = progress;
            this.processId = processId;
            this.ct = ct;
        }

        /// <summary>
        /// Bound to the profile last passed to InitializeScript. Execute calls InitializeScript
        /// before every hook, so batch events use the batch profile and document events use the
        /// document's own profile.
        /// </summary>
        ScriptEventHelper? script;
        public void InitializeScript(string scriptName, IDocumentProcess? docProcess, Guid projectId)
        {
            // Each call replaces the helper with a new one initialized for the given profile name,
            // document process and project.
            script = new ScriptEventHelper();
            script.Initialize(scriptName, progress, processId, docProcess, projectId);
        }

        /// <summary>
        /// Verify the data with the rules from the setting
        /// </summary>
        public bool Execute(IDocumentProcess docProcess, SettingsProfile baseSettings, IFieldPopulator pop)
        {
            // Reset at the start of a run so rule instances from an earlier run do not carry over;
            // ValidateFields clears it again on each call.
            ProcessedMultiValidationRules = new List<Settings.ValidationRules.ValidationRuleBase>();

            string selectedSettings = "";
            string srcSettings = "";

            // From here on, profile data is read from this clone. baseSettings is used again only
            // for its Name when the batch-level script is initialized.
            ValidationSettings settings = ObjectCopier.Clone(baseSettings as ValidationSettings);

            InitializeScript(baseSettings.Name, docProcess, settings.ProjectId);

            // Set when any document-level validation, or the document-validated script hook, asks
            // for manual validation. After the loop it is combined with the batch-level result.
            bool isValidationModuleNeeded = false;

            docProcess.FlattenDocumentStructure();
            // The batch-loaded hook runs once, with the batch profile, before any document is
            // touched.
            script.ProcessBatchLoaded(docProcess);

            //Batch and document level tag assignment to work with process queue
            bool isFirstAssignment = true;
            // Starts at 1 for the progress text, for example "(2 of 5)". It also advances for
            // unmapped documents, because the increment sits outside the curSettings check.
            int docActual = 1;
            // Only documents with extraction results are counted and validated; the loop uses the
            // same filter, so the count matches the iterations.
            int docCount = docProcess.CurrentExportDocuments.Where(p => p.ExtractionResults != null).Count();
            foreach (WorkflowDocument doc in docProcess.CurrentExportDocuments.Where(p => p.ExtractionResults != null))
            {
                this.progress.Report(new ProgressMessage($"-- Validating document ({docActual} of {docCount}) : {Path.GetFileName(doc.Media.FirstOrDefault().FileName)}", this.processId, ProgressTypes.DEBUG));
                // In a Multi profile this is the mapped sub-profile or null; for any other profile
                // type it is the batch settings for every document.
                ValidationSettings? curSettings = DocumentSettings(settings, doc);

                if (curSettings != null)
                {
                    //Pdf requirement
                    if (doc.Media.Count != 1 || !Path.GetExtension(doc.Media[0].FileName).Equals(".pdf", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Each mapped document needs exactly one medium with a .pdf extension,
                        // compared without case. For example, a document with two PDFs or with one
                        // .tif stops the whole batch.
                        throw new Exception("Validation requires a single medium for each document in PDF format");
                    }

                    //Validation page requirement
                    if (doc.Media[0].PageCount != doc.Media[0].ValidationPages.Count)
                    {
                        // Every page must already have a validation page. For example, PageCount 3
                        // with 2 validation pages throws.
                        throw new Exception($"Validation requires all pages to be processed by Advanced Recognition with validation page generation. Pagecount: {doc.Media[0].PageCount} - Validation pages: {doc.Media[0].ValidationPages.Count}");
                    }

                    //Execute tag from first matching rule
                    if (isFirstAssignment)
                    {
                        // Tags come only from the first mapped document's profile; later documents
                        // leave ProcessTag1 and ProcessTag2 as they are. The tag text is expanded
                        // by pop.ConvertText with the batch as context.
                        if (!String.IsNullOrWhiteSpace(curSettings.ProfileTag))
                        {
                            docProcess.ProcessTag1 = pop.ConvertText(curSettings.ProfileTag, docProcess);
                        }
                        if (!String.IsNullOrWhiteSpace(curSettings.ProfileTagExtra))
                        {
                            docProcess.ProcessTag2 = pop.ConvertText(curSettings.ProfileTagExtra, docProcess);
                        }
                        // If ProcessTag1 is still blank here, because the profile has no tag or
                        // the conversion gave blank text, the profile name becomes the tag.
                        if (String.IsNullOrWhiteSpace(docProcess.ProcessTag1))
                        {
                            docProcess.ProcessTag1 = curSettings.Name;
                        }
                        isFirstAssignment = false;
                    }

                    // Rebinds the script to this document's profile before the document-level
                    // hooks run.
                    InitializeScript(curSettings.Name, docProcess, curSettings.ProjectId);
                    script.ProcessDocumentLoaded(doc);
                    // Pads the fields of each table so they share one alternative count before any
                    // rule reads them.
                    GenerateTableAlternatives(curSettings, doc.ExtractionResults);
                    // Partial release counts only when the batch-level profile enables it and the
                    // batch does not prevent it; the same expression recurs below.
                    if (ValidateFields(curSettings, doc.ExtractionResults, doc, curSettings.DocumentValFields, (settings.PartialRelease && !docProcess.PartialValidationPrevention), docProcess))
                    {
                        isValidationModuleNeeded = true;
                    }

                    // A true result from the document-validated hook also forces manual
                    // validation. Under partial release it marks the document as not valid,
                    // overriding what ValidateFields set.
                    if (script.ProcessDocumentValidated(doc))
                    {
                        isValidationModuleNeeded = true;
                        if (settings.PartialRelease && !docProcess.PartialValidationPrevention)
                        {
                            doc.IsPartialValidationValid = false;
                        }
                    }
                }
                else if (!settings.AllowUnmappedDocuments)
                {
                    // Without AllowUnmappedDocuments, a document that matches no mapping stops the
                    // batch; its type names are joined with ';' in the message.
                    throw new Exception("Document with type '" + String.Join(";", doc.DocumentTypes.Select(p => p.Name)) + "' has no mapped validation template");
                }

                docActual++;
            }
            // Batch-level results are padded and validated with the top-level profile and
            // BatchValFields. doc is passed as null, so no document's partial flag is touched.
            GenerateTableAlternatives(settings, docProcess.ExtractionResults);

            // Manual work is needed when batch fields fail or any document asked for it.
            if (ValidateFields(settings, docProcess.ExtractionResults, null, settings.BatchValFields, (settings.PartialRelease && !docProcess.PartialValidationPrevention), docProcess) || isValidationModuleNeeded)
            {
                //REMARK : when changing anything on partial release, check code of GUI frms and modules
                if (!(settings.PartialRelease && !docProcess.PartialValidationPrevention && docProcess.AllExportDocuments.Any(p => p.IsPartialValidationValid != false && !p.IsProcessCompleted)))
                {
                    // Clears the per-document partial verdict on every export document before the
                    // batch leaves this step.
                    docProcess.AllExportDocuments.ForEach(p => p.IsPartialValidationValid = null);
                    string scriptName = baseSettings.Name;

                    // With SendToValidationModule, the batch is closed as complete and exported to the
                    // validation module. The export only happens when running inside the process
                    // assembly.
                    if (settings.InvalidValidationAction == InvalidValidationActions.SendToValidationModule)
                    {
                        docProcess.Process.ActivityState = ActivityStates.ValidationComplete;

                        InitializeScript(scriptName, docProcess, settings.ProjectId);
                        script.ProcessBatchClosed(docProcess, docProcess.Process.ActivityState);

                        if (Global.ExecutingAssembly == ExecutingAssembly.Process)
                        {
                            ExportToModule(docProcess, settings, selectedSettings, srcSettings);
                        }
                    }
                    else
                    {
                        // Any other action fails the batch. The message lists batch fields first,
                        // then document fields indented by one space, each as "name : error";
                        // fields marked always valid are left out.
                        StringBuilder str = new StringBuilder();
                        str.AppendLine("Validation contains invalid fields:");
                        foreach (IExtractionResult fld in docProcess.ExtractionResults.Results.Where(p => !p.IsValidationValid && !p.IsValidationAlwaysValid))
                        {
                            str.AppendLine($"{fld.ExtractionField.Name} : {fld.ErrDescription}");
                        }
                        foreach (WorkflowDocument doc in docProcess.CurrentExportDocuments.Where(p => p.ExtractionResults != null))
                        {
                            foreach (IExtractionResult fld in doc.ExtractionResults.Results.Where(p => !p.IsValidationValid && !p.IsValidationAlwaysValid))
                            {
                                str.AppendLine($" {fld.ExtractionField.Name} : {fld.ErrDescription}");
                            }
                        }
                        throw new Exception(str.ToString());
                    }
                }
                else
                {
                    progress.Report(new ProgressMessage("Partial release initiated", processId, ProgressTypes.INFO));

                    // The state is set before the batch-closed hook, so the script sees
                    // ValidationAwaitingManual.
                    docProcess.Process.ActivityState = ActivityStates.ValidationAwaitingManual;

                    InitializeScript(baseSettings.Name, docProcess, settings.ProjectId);
                    script.ProcessBatchClosed(docProcess, docProcess.Process.ActivityState);
                }
            }
            else
            {
                // Nothing needs a person: the batch completes here without writing an export file.
                docProcess.Process.ActivityState = ActivityStates.ValidationComplete;

                InitializeScript(baseSettings.Name, docProcess, settings.ProjectId);
                script.ProcessBatchClosed(docProcess, docProcess.Process.ActivityState);
            }

            // Every path that does not throw returns true; the outcome is carried by the activity
            // state instead.
            return true;
        }

        /// <summary>
        /// Validates all the fields
        /// </summary>
        public bool ValidateFields(ValidationSettings settings, IExtractionResults results, WorkflowDocument? doc, List<ValidationField> valFields, bool isPartialRelease, IDocumentProcess docProcess)
        {
            // Created here as well because ValidateFields is public and can be called without
            // going through Execute.
            if (ProcessedMultiValidationRules == null)
            {
                ProcessedMultiValidationRules = new List<Settings.ValidationRules.ValidationRuleBase>();
            }

            // Cleared on each call so a multi rule runs once for this result set; the next
            // document, or the batch, gets its own run.
            ProcessedMultiValidationRules.Clear();

            // This becomes the return value: true when any field needs a person because of a
            // failed formatter, a required confirmation or an invalid result.
            bool manualValidation = false;

            //Check visisble valfields presence
            foreach (var valField in valFields.Where(p => p.IsVisible))
            {
                // Each visible definition must match an extraction result by name, ignoring case.
                // For batch fields doc is null, so the document name in the message comes out
                // empty.
                if (!results.Results.Any(p => p.ExtractionField.Name.Equals(valField.Name, StringComparison.InvariantCultureIgnoreCase)))
                {
                    throw new Exception($"Document {doc?.StoredName} has a visible validation field defined for extraction field '{valField.Name}' but it doesn't exist");
                }
            }

            //Pre-adjust optional empty tables
            foreach (var field in results.Results)
            {
                // The table lookup tries the batch template first and then the document template,
                // the same order GenerateTableAlternatives uses.
                ValidationFormTable? table = settings.BatchTemplate.GetFieldTable(field.ExtractionField.Name);
                if (table == null)
                {
                    table = settings.DocumentTemplate.GetFieldTable(field.ExtractionField.Name);
                }

                // For a table that may be empty, the field counts as empty only if every column
                // field in the table has exactly one alternative with a blank value. For example,
                // columns A and B with one blank alternative each: confirmed and skipped. If B has
                // two alternatives, the table is not empty.
                if (table != null && table.AllowEmptyTable)
                {
                    bool bIsEmpty = true;
                    if (bIsEmpty)
                    {
                        foreach (ValidationFormTableTextbox rtfld in table.Fields)
                        {
                            // First throws if a column named in the table has no matching
                            // extraction result.
                            IExtractionResult res = results.Results.First(p => p.ExtractionField.Name.Equals(rtfld.Name, StringComparison.InvariantCultureIgnoreCase));

                            if (res.Alternatives.Count() != 1 || !String.IsNullOrWhiteSpace(res.Alternatives.First().Value))
                            {
                                bIsEmpty = false;
                            }
                        }
                    }

                    if (bIsEmpty)
                    {
                        // Confirmed empty tables skip the padding below. They still go through the
                        // formatter and rule loops, which can reset the confirmation.
                        field.IsValidationConfirmed = true;

                        continue;
                    }
                }

                // Every other field gets at least one alternative, so later steps can read the
                // first one.
                if (!field.Alternatives.Any())
                {
                    field.Alternatives.Add(new Alternative());
                }
            }

            foreach (var field in results.Results)
            {
                // The field is matched to its definition by name, ignoring case; if names repeat,
                // the first definition wins.
                ValidationField? defVal = valFields.FirstOrDefault(p => p.Name.Equals(field.ExtractionField.Name, StringComparison.InvariantCultureIgnoreCase));
                if (defVal != null)
                {
                    // A field is always valid when configured so, or when it is hidden and invalid
                    // batches go to the validation module. For example, a hidden field that is not
                    // marked always valid gives true with SendToValidationModule and false with
                    // any other action.
                    field.IsValidationAlwaysValid = defVal.IsAlwaysValid || (!defVal.IsVisible && settings.InvalidValidationAction == InvalidValidationActions.SendToValidationModule);
                    field.IsValidationConfirmUntrained = !field.IsValidationAlwaysValid && defVal.IsConfirmUntrained;

                    if (defVal.Formatter != null)
                    {
                        try
                        {
                            // Formatter exceptions are swallowed. They only demand manual
                            // validation, and not at all for always-valid fields.
                            defVal.Formatter.Execute(doc, field, processId, progress, ct, SrcApplications.Validation);
                        }
                        catch (Exception)
                        {
                            if (!field.IsValidationAlwaysValid)
                            {
                                manualValidation = true;
                            }
                        }
                    }
                }
                else
                {
                    // Fields without a definition need no confirmation and get no rules in the
                    // next loop.
                    field.IsValidationConfirmed = true;
                }
            }

            //Execute validation rules
            foreach (var field in results.Results)
            {
                ValidationField? defVal = valFields.FirstOrDefault(p => p.Name.Equals(field.ExtractionField.Name, StringComparison.InvariantCultureIgnoreCase));
                if (defVal != null)
                {
                    if (defVal.ValidationRule != null)
                    {
                        // A multi rule runs once per call over all results. Its reference is
                        // recorded before it runs, so other fields sharing the instance skip it.
                        // Contains uses the rule's equality, so equal rules on two definitions
                        // also run once.
                        if (defVal.ValidationRule is IValidationRuleMulti)
                        {
                            if (!ProcessedMultiValidationRules.Contains(defVal.ValidationRule))
                            {
                                ProcessedMultiValidationRules.Add(defVal.ValidationRule);
                                ((IValidationRuleMulti)defVal.ValidationRule).ExecuteMulti(doc, results.Results, docProcess, processId, progress, ct, settings);
                            }
                        }
                        else
                        {
                            defVal.ValidationRule.Execute(doc, field, this.processId, progress, ct, SrcApplications.Validation, docProcess);
                        }
                    }

                    // The second rule runs for this field only while the field is still valid
                    // after the first rule.
                    if (defVal.ValidationRule2 != null && field.IsValidationValid)
                    {
                        if (defVal.ValidationRule2 is IValidationRuleMulti)
                        {
                            if (!ProcessedMultiValidationRules.Contains(defVal.ValidationRule2))
                            {
                                ProcessedMultiValidationRules.Add(defVal.ValidationRule2);
                                ((IValidationRuleMulti)defVal.ValidationRule2).ExecuteMulti(doc, results.Results, docProcess, processId, progress, ct, settings);
                            }
                        }
                        else
                        {
                            defVal.ValidationRule2.Execute(doc, field, this.processId, progress, ct, SrcApplications.Validation, docProcess);
                        }
                    }

                    field.IsValidationFieldRequired = defVal.IsRequired;
                    // A field needs confirmation when its definition always asks for it, or when
                    // it was not confirmed initially, and only if it is visible and editable. For
                    // example, IsConfirm false with IsValidationConfirmedInitial false on a
                    // visible, editable field leaves it unconfirmed and manual; the same field set
                    // read-only is confirmed.
                    if ((defVal.IsConfirm || !field.IsValidationConfirmedInitial) && defVal.IsVisible && !defVal.IsReadOnly)
                    {
                        // Always-valid fields that would need confirmation keep whatever
                        // IsValidationConfirmed value they already had.
                        if (!field.IsValidationAlwaysValid)
                        {
                            field.IsValidationConfirmed = false;
                            manualValidation = true;
                        }
                    }
                    else
                    {
                        field.IsValidationConfirmed = true;
                    }

                    // Any remaining invalid field that is not always valid makes the batch manual;
                    // the log shows the first alternative's error description.
                    if (!field.IsValidationValid && !field.IsValidationAlwaysValid)
                    {
                        progress.Report(new ProgressMessage("Batch marked for manual validation. Invalid field '" + field.ExtractionField.Name + "' : " + field.Alternatives.FirstOrDefault()?.ErrDescription, processId, ProgressTypes.DEBUG));
                        manualValidation = true;
                    }
                }
            }

            // For a document under partial release, the flag records whether this document alone
            // passed.
            if (isPartialRelease && doc != null)
            {
                doc.IsPartialValidationValid = !manualValidation;
            }

            return manualValidation;
        }

        /// <summary>
        /// Forwards the data to the import module
        /// </summary>
        private void ExportToModule(IDocumentProcess docProcess, ValidationSettings settings, string profileTag, string profileTagExtra)
        {
            //Save the xml file in the transfer folder
            string processModulePath = Path.Combine(docProcess.ValidationWorkingFolder, this.processId.ToString() + ".json");

            // Conversion settings are used only for media that are neither listed images nor PDFs.
            // All formats are selected and JPG is the conversion format.
            ConvertSettings set = new ConvertSettings();
            set.SelectedFileFormats = Enum.GetValues(typeof(SupportedFileFormats)).Cast<SupportedFileFormats>().ToList();
            set.GeneralSettings.ConversionFormat = ConversionFormats.Jpg;
            // Archived media of all attachments are dropped before export.
            docProcess.Attachments.ForEach(p => p.ClearArchivedMedia());

            // Marks which extraction results are trained from the module's corrections. A locator
            // counts as trainable by itself, or through the first trainable item of a
            // ComboLocator.
            foreach (var doc in docProcess.CurrentExportDocuments.Where(p => p.ExtractionResults != null))
            {
                List<ValidationField> valFields = (DocumentSettings(settings, doc) ?? settings).DocumentValFields;
                foreach (var res in doc.ExtractionResults.Results)
                {
                    ILocator? loc = res.ExtractionField.Locator;
                    ITrainable? trainLoc = loc as ITrainable;
                    ComboLocator? combo = loc as ComboLocator;
                    if (combo != null)
                    {
                        trainLoc = combo.ComboItems.FirstOrDefault(p => p.Locator is ITrainable)?.Locator as ITrainable;
                    }
                    if (trainLoc != null)
                    {
                        ValidationField? valField = valFields.FirstOrDefault(p => p.Name.Equals(res.ExtractionField.Name, StringComparison.InvariantCultureIgnoreCase));
                        // Training state is set only for visible, editable fields whose first
                        // alternative has a line and whose state is not Deferred. It becomes
                        // Reinforce when that alternative already has an initial training
                        // template, and New otherwise.
                        if (valField != null && !valField.IsReadOnly && valField.IsVisible && res.Alternatives.Any() && res.Alternatives.First().Line != null && res.TrainingState != TrainingStates.Deferred)
                        {
                            res.TrainingState = res.Alternatives.FirstOrDefault()?.TrainingInitialTemplate != null ? TrainingStates.Reinforce : TrainingStates.New;
                        }
                    }
                }
            }

            //Generate validation pages for documents
            foreach (var doc in docProcess.CurrentExportDocuments)
            {
                // Declared per document and reassigned for each medium that gets new pages.
                List<ValidationPage> validationPages = new List<ValidationPage>();

                foreach (var med in doc.Media)
                {
                    // A medium is kept as it is when its first validation page file exists and its
                    // path contains MsgWorkingFolder, tested as a plain substring.
                    if (med.ValidationPages.Any() && File.Exists(med.ValidationPages[0].FileName) && med.ValidationPages[0].FileName.Contains(docProcess.MsgWorkingFolder))
                    {
                        //Was processed previously from existing export, thus do nothing
                    }
                    else
                    {
                        med.ValidationPages.Clear();
                        // The extension test is case sensitive and starts with ".jpeg". Such a
                        // file of at most 200000 bytes becomes its own single validation page with
                        // index 0 and no thumbnail.
                        if (Path.GetExtension(med.FileName).StartsWith(".jpeg") && new FileInfo(med.FileName).Length <= 200000)
                        {
                            validationPages = new List<ValidationPage> { new ValidationPage(med.FileName, 0) };
                        }
                        else
                        {
                            string origExt = Path.GetExtension(med.FileName);
                            // The output prefix is the original name plus "_vc_", a new GUID and
                            // "_". The converters append the page number and ".jpg", for example
                            // scan_vc_<guid>_0.jpg beside the source.
                            string outFn = Path.Combine(Path.GetDirectoryName(med.FileName), Path.GetFileNameWithoutExtension(med.FileName) + "_vc_" + Guid.NewGuid().ToString() + "_");
                            // The extension is matched in lower case. Image types are rendered
                            // with ImageMagick and PDFs with Aspose.Pdf.
                            switch (origExt.ToLower())
                            {
                                case ".tif":
                                case ".jpg":
                                case ".png":
                                case ".bmp":
                                case ".tiff":
                                case ".jpeg":
                                    validationPages = ConvertImageToJpg(settings.ExportQuality, med.FileName, outFn);
                                    break;
                                case ".pdf":
                                    validationPages = ConvertPdfToJpg(settings.ExportQuality, med.FileName, outFn);
                                    break;
                                default:
                                    // Other formats are first converted with the settings above.
                                    // Only the first output file is rendered, under a prefix built
                                    // from that file's name.
                                    FileConverter conv = new FileConverter(progress, processId, ct);
                                    string convertedFileName = conv.ConvertFile(med.FileName, set, doc).Item1.First();
                                    outFn = Path.Combine(Path.GetDirectoryName(med.FileName), Path.GetFileNameWithoutExtension(convertedFileName) + "_vc_" + Guid.NewGuid().ToString() + "_");
                                    validationPages = ConvertPdfToJpg(settings.ExportQuality, convertedFileName, outFn);
                                    break;
                            }
                        }

                        med.ValidationPages = validationPages;
                        // PageCount follows the generated pages, keeping it equal to
                        // ValidationPages.Count, the condition Execute checks.
                        med.PageCount = validationPages.Count;
                    }

                    currentDoc = doc;
                }

                if (doc.ExtractionResults != null)
                {
                    // Zones are erased only on documents with extraction results, after their
                    // pages were generated above.
                    RemoveZones(doc, (DocumentSettings(settings, doc) ?? settings).DocumentValFields);
                }
            }

            // Stored locators, databases, rules and formatters are cleared, and all databases are
            // unloaded, before the process is serialized below.
            docProcess.StoredLocators.Clear();
            docProcess.StoredDatabases.Clear();
            docProcess.StoredValidationRules.Clear();
            docProcess.StoredFormatters.Clear();
            DatabasesCollection.AllItems.ForEach(p => p.UnloadDatabase());

            if (settings.ProfileType == ValidationProfileTypes.Multi)
            {
                // Multi profiles store every mapped sub-profile with the process.
                settings.ProfileMappings.ForEach(p => docProcess.StoredProfiles.Add(p.Profile));
            }

            docProcess.StoreProcessId();

            // The process points to the export file and is marked as completed externally; the
            // file itself is written at the end of this method.
            docProcess.Process.ExternalProcessObjectPath = processModulePath;
            docProcess.Process.ProcessState = ProcessStates.ProcessedCompletedExternal;

            // The resource database is turned into translation sets. Each caption from index 1
            // names a set; in every row, field 0 is the key and the field at the caption's index
            // is the value. For example, captions [Key, A, B] and row [x, y, z] give A: x→y and B:
            // x→z. Repeated captions make Dictionary.Add throw.
            if (settings.ResourceDatabase != null)
            {
                settings.ResourceDatabase.LoadDatabasePreview(null);
                settings.ResourceDatabase.LoadDataList();
                docProcess.Translations = new Dictionary<string, TranslationSet>();
                for (int captionIndex = 1; captionIndex < settings.ResourceDatabase.DataListPreviewCaptions.Count; captionIndex++)
                {
                    docProcess.Translations.Add(settings.ResourceDatabase.DataListPreviewCaptions[captionIndex], new TranslationSet());
                }
                for (int dataIndex = 0; dataIndex < settings.ResourceDatabase.DataList.Count(); dataIndex++)
                {
                    for (int captionIndex = 1; captionIndex < settings.ResourceDatabase.DataListPreviewCaptions.Count; captionIndex++)
                    {
                        docProcess.Translations[settings.ResourceDatabase.DataListPreviewCaptions[captionIndex]].Values.Add(settings.ResourceDatabase.DataList[dataIndex].Fields[0].Key, settings.ResourceDatabase.DataList[dataIndex].Fields[captionIndex].Key);
                    }
                }
                // Loaded rows and captions are cleared once they are copied into the translations.
                settings.ResourceDatabase.DataList.Clear();
                settings.ResourceDatabase.DataListPreviewCaptions.Clear();
            }

            docProcess.ConfigId = Global.LoadedConfigId;

            //Resolve memory problems by prior removal of non-needed content
            LocatorsCollection.DatabaseLocators.ForEach(p => (p as IDatabaseLocator)?.Results?.Clear());

            //Add settings id
            docProcess.ExternalActivitySettingsId = settings.Id;

            // The OCR results of every medium at all levels are written to separate GUID-named
            // files in the working folder. The medium keeps only that path, and its in-memory
            // results are cleared and set to null.
            foreach (var doc in docProcess.AllDocumentsAllLevels)
            {
                foreach (var med in doc.Media.Where(p => p.OcrResults != null))
                {
                    string path = Path.Combine(docProcess.ValidationWorkingFolder, Guid.NewGuid().ToString());
                    Crypto.SerializeOcrResults(path, med.OcrResults!, docProcess.ProcessId);
                    med.OcrResultsExportFile = path;

                    med.OcrResults.Clear();
                    med.OcrResults = null;
                }
            }

            // Executed locators are dropped from every document unless the profile keeps them.
            if (!settings.IsRetainExecutedLocators)
            {
                foreach (var doc in docProcess.AllDocumentsAllLevels)
                {
                    doc.ExecutedLocators = new List<ILocator>();
                }
            }

            // Written last, after all the reductions above have been applied to docProcess.
            Crypto.SerializeDocProcess(processModulePath, docProcess);
        }

        /// <summary>
        /// The profile a document is validated with. In a Multi profile, the first mapping whose
        /// DocumentType matches any type of the document wins, compared without case. If nothing
        /// matches, this is null and the document counts as unmapped.
        /// </summary>
        private static ValidationSettings? DocumentSettings(ValidationSettings settings, WorkflowDocument doc)
        {
            // Non-Multi profiles apply to every document, so Execute never gets null for them.
            if (settings.ProfileType != ValidationProfileTypes.Multi)
            {
                return settings;
            }
            return settings.ProfileMappings.FirstOrDefault(p => doc.DocumentTypes.Any(q => q.Name.Equals(p.DocumentType, StringComparison.InvariantCultureIgnoreCase)))?.Profile;
        }

        /// <summary>
        /// Removes the OCR characters from the image which had their remove zone specified
        /// </summary>
        /// <param name="doc">Current document</param>
        /// <param name="valFields">Fields</param>
        private void RemoveZones(WorkflowDocument doc, List<ValidationField> valFields)
        {
            List<OcrLine> zones = new List<OcrLine>();

            // Only fields that have alternatives and a definition marked IsRemoveZone contribute
            // zones.
            foreach (IExtractionResult field in doc.ExtractionResults.Results.Where(p => p.Alternatives.Any()))
            {
                ValidationField? val = valFields.FirstOrDefault(p => p.Name.Equals(field.ExtractionField.Name, StringComparison.InvariantCultureIgnoreCase));
                if (val != null && val.IsRemoveZone)
                {
                    // Lines covering the full 0 to 100 box on all four edges are skipped. For
                    // example, Left 0, Right 100, Top 0, Bottom 100 is skipped, while Left 5 with
                    // the other edges full is kept.
                    foreach (Alternative alt in field.Alternatives.Where(p => p.Line != null && (p.Line.Left != 0 || p.Line.Right != 100 || p.Line.Top != 0 || p.Line.Bottom != 100)))
                    {
                        if (alt.Line != null)
                        {
                            zones.Add(alt.Line);
                        }
                    }
                }
            }

            if (zones.Any())
            {
                CEActZoneRemoval.ZoneRemover zoneRemover = new CEActZoneRemoval.ZoneRemover(progress!, processId, ct);
                // Only the first medium's validation pages are processed, in line with the
                // single-medium rule Execute enforces.
                foreach (ValidationPage page in doc.Media[0].ValidationPages)
                {
                    // Zones are matched to pages by comparing each line's PageIndex with the
                    // page's Index.
                    List<OcrLine> lineZones = zones.Where(p => p.PageIndex == page.Index).ToList();
                    if (lineZones.Any())
                    {
                        string tempPage = page.FileName;
                        // The erased image gets a new file name; the old file is deleted after the
                        // page points to the new one.
                        page.FileName = zoneRemover.EraseZonesImage(null, lineZones, page.FileName);
                        File.Delete(tempPage);
                    }
                }
                // Recorded on the document only when at least one zone was found.
                doc.RemovedZones = zones;
            }
        }
        /// <summary>
        /// Renders each PDF page to a full image and a thumbnail and returns them with 0-based
        /// indices. The whole file is retried for up to four attempts, with a 2-second pause
        /// between them.
        /// </summary>
        public List<ValidationPage> ConvertPdfToJpg(ValidationExportQuality quality, string inFile, string outFile)
        {
            int maxRetries = 4; //Mostly caused by the open execution context 
            int tries = 0;
            List<ValidationPage> res = new List<ValidationPage>();
            while (tries < maxRetries)
            {
                try
                {
                    // Pages from a failed attempt are discarded, so each attempt starts with an
                    // empty list.
                    res.Clear();
                    //Generate the high quality image for validation
                    ValidationExportQuality currentQuality = quality;
                    int pageNr = 0;
                    using (Aspose.Pdf.Document doc = new Aspose.Pdf.Document(inFile))
                    {
                        foreach (var pg in doc.Pages)
                        {
                            JpegDevice jpegDevice = null!;
                            string fn = outFile + pageNr.ToString() + ".jpg";
                            // Resolution and JPEG quality per level are High 300 dpi at 80, Normal
                            // 200 dpi at 50, and Low 150 dpi at 10.
                            switch (currentQuality)
                            {
                                case ValidationExportQuality.High:
                                    jpegDevice = new JpegDevice(new Resolution(300), 80);
                                    break;
                                case ValidationExportQuality.Normal:
                                    jpegDevice = new JpegDevice(new Resolution(200), 50);
                                    break;
                                case ValidationExportQuality.Low:
                                    jpegDevice = new JpegDevice(new Resolution(150), 10);
                                    break;
                                default:
                                    throw new Exception("Unhandled validation export quality: " + quality.ToString());
                            }
                            progress?.Report(new ProgressMessage("Converting " + Path.GetFileName(inFile) + " to " + Path.GetFileName(fn), processId, ProgressTypes.DEBUG));
                            jpegDevice.Process(pg, fn);

                            //Generate the thumbnail
                            string tnFn = outFile + pageNr.ToString() + "_min.jpg";
                            // The thumbnail box is 90×63 for landscape pages and 63×90 otherwise,
                            // so square pages count as portrait. It is rendered at 300 dpi and
                            // quality 100.
                            int width = pg.MediaBox.Width > pg.MediaBox.Height ? 90 : 63;
                            int height = pg.MediaBox.Width > pg.MediaBox.Height ? 63 : 90;
                            jpegDevice = new JpegDevice(width, height, new Resolution(300), 100);
                            jpegDevice.Process(pg, tnFn);
                            pg.Dispose();
                            res.Add(new ValidationPage(fn, pageNr) { Thumbnail = tnFn, ThumbnailHeight = height, ThumbnailWidth = width });

                            pageNr++;
                        }
                    }
                    return res;
                }
                catch (Exception ex)
                {
                    // On failure the method waits 2 seconds and counts the try. After the third
                    // failure it drops to Low, which currentQuality picks up on the next attempt.
                    // After the fourth failure the loop ends and the generic error below is
                    // thrown.
                    if (tries < maxRetries)
                    {
                        Thread.Sleep(2000);
                        tries++;
                        if (tries == 3) 
                        {
                            quality = ValidationExportQuality.Low;
                        }
                    }
                    else
                    {
                        throw new Exception("Error generating validation export file for '" + Path.GetFileName(inFile) + "' : " + ex.Message);
                    }
                }
            }
            throw new Exception("Error generating validation export file for '" + Path.GetFileName(inFile) + "'");
        }
        /// <summary>
        /// Each frame of a possibly multi-frame image is written as outFile plus its 0-based index
        /// plus ".jpg"; no thumbnails are made.
        /// </summary>
        public List<ValidationPage> ConvertImageToJpg(ValidationExportQuality quality, string inFile, string outFile)
        {
            List<ValidationPage> res = new List<ValidationPage>();
            try
            {
                int pageCount = MagickImageInfo.ReadCollection(inFile).Count();
                for (int page = 0; page < pageCount; page++)
                {
                    // FrameIndex picks the frame and FrameCount 1 reads only that one, so pages
                    // are loaded one at a time.
                    MagickReadSettings settings = new MagickReadSettings { FrameIndex = (uint)Math.Max(0, page), FrameCount = 1 };
                    using (MagickImage img = new MagickImage(inFile, settings))
                    {
                        progress?.Report(new ProgressMessage("Cleaning page " + (page + 1).ToString() + " of " + pageCount.ToString(), processId, ProgressTypes.DEBUG));
                        // High keeps the source resolution, while Normal and Low resample to 200
                        // dpi. Low also reduces depth to 1 bit with Group4 compression, yet writes
                        // under the same .jpg name.
                        switch (quality)
                        {
                            case ValidationExportQuality.High:
                                img.Quality = 80;
                                img.Settings.Compression = CompressionMethod.JPEG;
                                break;
                            case ValidationExportQuality.Normal:
                                img.Quality = 50;
                                img.Resample(200, 200);
                                img.Settings.Compression = CompressionMethod.JPEG;
                                break;
                            case ValidationExportQuality.Low:
                                img.Quality = 10;
                                img.Resample(200, 200);
                                img.Depth = 1;
                                img.Settings.Compression = CompressionMethod.Group4;
                                break;
                            default:
                                throw new Exception("Unhandled validation export quality: " + quality.ToString());
                        }
                        img.Write(outFile + page.ToString() + ".jpg");
                        res.Add(new ValidationPage(outFile + page.ToString() + ".jpg", page));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception carrying the input file name and
                // the original message.
                throw new Exception("Error generating validation export file for '" + Path.GetFileName(inFile) + "' : " + ex.Message);
            }
            return res;
        }

        /// <summary>
        /// Generates the array with validation tables
        /// </summary>
        /// <param name="settings">ValidationSettings instance</param>
        /// <param name="results">All extraction results from the settings</param>
        private void GenerateTableAlternatives(ValidationSettings settings, IExtractionResults results)
        {
            List<ValidationTable> tables = new List<ValidationTable>();

            foreach (var field in results.Results)
            {
                // Every result gets at least one alternative, whether or not it has a definition.
                if (!field.Alternatives.Any())
                {
                    field.Alternatives.Add(new Alternative());
                }

                // Only fields with a definition in the document or batch lists are grouped; the
                // lists are joined and the first name match, ignoring case, counts.
                if (settings.DocumentValFields.Union(settings.BatchValFields).FirstOrDefault(p => p.Name.Equals(field.ExtractionField.Name, StringComparison.InvariantCultureIgnoreCase)) != null)
                {
                    ValidationFormTable? table = settings.BatchTemplate.GetFieldTable(field.ExtractionField.Name);
                    if (table == null)
                    {
                        table = settings.DocumentTemplate.GetFieldTable(field.ExtractionField.Name);
                    }

                    if (table != null)
                    {
                        // Fields are grouped by table id, and AltCount becomes the largest
                        // alternative count in the group. For example, columns with 3, 1 and 2
                        // alternatives give AltCount 3.
                        ValidationTable? currTable = tables.FirstOrDefault(p => p.TableId == table.Id);
                        if (currTable == null)
                        {
                            currTable = new ValidationTable(table.Id);
                            currTable.Fields.Add(field);
                            currTable.AltCount = field.Alternatives.Count;

                            tables.Add(currTable);
                        }
                        else
                        {
                            currTable.Fields.Add(field);
                            currTable.AltCount = Math.Max(currTable.AltCount, field.Alternatives.Count);
                        }
                    }
                }
            }

            // Each table then pads its fields to its AltCount.
            tables.ForEach(p => p.GenerateTable());
        }

        #region PDF

        /// <summary>
        /// Internal class for generating a table
        /// </summary>
        internal class ValidationTable
        {
            public ValidationTable(Guid id)
            {
                this.TableId = id;
                this.Fields = new List<IExtractionResult>();
            }
            /// <summary>
            /// Unique ID of the table
            /// </summary>
            internal Guid TableId { get; set; }

            /// <summary>
            /// Alternatives count in the table
            /// </summary>
            internal int AltCount { get; set; }

            /// <summary>
            /// Fields of the table
            /// </summary>
            internal List<IExtractionResult> Fields { get; set; }

            /// <summary>
            /// Generates the actual table content
            /// </summary>
            internal void GenerateTable()
            {
                // Pads each field to AltCount. A field with one alternative gets clones of it, and
                // a field with more gets empty alternatives. For example, with AltCount 3, a
                // single "X" becomes X, X, X, and two alternatives gain one empty one.
                foreach (var field in Fields)
                {
                    int fieldAltCount = field.Alternatives.Count();
                    // fieldAltCount is read once before any padding, so only one of the three
                    // branches runs for each field.
                    if (fieldAltCount == 0)
                    {
                        for (int i = 0; i < AltCount; i++)
                        {
                            field.Alternatives.Add(new Alternative());
                        }
                    }
                    if (fieldAltCount == 1)
                    {
                        for (int i = 1; i < AltCount; i++)
                        {
                            field.Alternatives.Add(ObjectCopier.Clone(field.Alternatives[0] as Alternative)!);
                        }
                    }

                    if (fieldAltCount > 1)
                    {
                        for (int i = fieldAltCount; i < AltCount; i++)
                        {
                            field.Alternatives.Add(new Alternative());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update the pdf and store only the modified page to a temp file
        /// </summary>
        public string UpdateDocumentPdf(Medium medium, int iPage, string? pageTmp)
        {
            try
            {
                //Create a temp file
                string fileTemp = "";
                Aspose.Pdf.Document? single = null;
                // A medium already on a .tmp file is rewritten in place. Otherwise a new
                // GUID-named .pdf.tmp beside it receives the result and the source file is left
                // unchanged.
                if (medium.FileName.EndsWith(".tmp"))
                {
                    fileTemp = medium.FileName;
                }
                else
                {
                    fileTemp = Path.Combine(Path.GetDirectoryName(medium.FileName), (Guid.NewGuid()).ToString() + ".pdf.tmp");
                    if (File.Exists(fileTemp))
                    {
                        File.Delete(fileTemp);
                    }
                }

                using (Aspose.Pdf.Document original = new Aspose.Pdf.Document(medium.FileName))
                {
                    // Without pageTmp, iPage is 0-based: page iPage+1 is saved alone to a file
                    // named tmpPage beside the medium and removed from the document. For example,
                    // iPage 0 takes out the first page.
                    if (string.IsNullOrWhiteSpace(pageTmp))
                    {
                        single = new Aspose.Pdf.Document();
                        single.Pages.Add(original.Pages[iPage + 1]);
                        if (File.Exists(Path.Combine(Path.GetDirectoryName(medium.FileName), "tmpPage")))
                        {
                            File.Delete(Path.Combine(Path.GetDirectoryName(medium.FileName), "tmpPage"));
                        }

                        single.Save(Path.Combine(Path.GetDirectoryName(medium.FileName), "tmpPage"));

                        original.Pages.Delete(iPage + 1);
                    }
                    else
                    {


                        // With pageTmp, the first page of that file is inserted back at position
                        // iPage+1, and pageTmp is deleted once the result is saved.
                        single = new Aspose.Pdf.Document(pageTmp);

                        original.Pages.Insert(iPage + 1, single.Pages[1]);

                    }



                    // When the medium already is the temp file, the result goes to a side file,
                    // the old file is deleted and the side file renamed, so Save never writes to
                    // the file being read.
                    if (medium.FileName.Equals(fileTemp, StringComparison.InvariantCultureIgnoreCase))
                    {
                        original.Save(fileTemp + ".pdf");
                        File.Delete(fileTemp);
                        File.Move(fileTemp + ".pdf", fileTemp);
                    }
                    else
                    {
                        original.Save(fileTemp);
                    }
                    medium.FileName = fileTemp;

                }

                if (single != null)
                {
                    single.Dispose();
                }

                if (!string.IsNullOrWhiteSpace(pageTmp))
                {
                    File.Delete(pageTmp);
                }

                // Both modes return the tmpPage path, including after a page was reinserted.
                return Path.Combine(Path.GetDirectoryName(medium.FileName), "tmpPage");



            }


            catch (Exception)
            {
                throw;
            }
        }

        //1 based iPage and iPageTarget
        public void MovePagesPdf(Medium medium, int iPage, int iPageTarget)
        {


            try
            {
                //Create a temp file
                string fileTemp = "";

                // Same temp-file pattern as UpdateDocumentPdf: .tmp media are rewritten in place,
                // others get a new GUID-named .pdf.tmp.
                if (medium.FileName.EndsWith(".tmp"))
                {
                    fileTemp = medium.FileName;
                }
                else
                {
                    fileTemp = Path.Combine(Path.GetDirectoryName(medium.FileName), (Guid.NewGuid()).ToString() + ".pdf.tmp");
                    if (File.Exists(fileTemp))
                    {
                        File.Delete(fileTemp);
                    }
                }

                using (Aspose.Pdf.Document original = new Aspose.Pdf.Document(medium.FileName))
                {
                    // Both indices are 1-based. Page iPage is copied to position iPageTarget and the
                    // old copy deleted. Moving page 2 to 4 in pages 1–5 gives 1, 3, 2, 4, 5; moving
                    // page 4 to 2 gives 1, 4, 2, 3, 5 (the insert moved the old copy down by one).
                    if (iPage < iPageTarget)
                    {
                        Aspose.Pdf.Page orPage = original.Pages[iPage];
                        original.Pages.Insert(iPageTarget, orPage);
                        original.Pages.Delete(iPage);
                    }
                    else
                    {
                        Aspose.Pdf.Page orPage = original.Pages[iPage];
                        original.Pages.Insert(iPageTarget, orPage);
                        original.Pages.Delete(iPage + 1);
                    }

                    if (medium.FileName.Equals(fileTemp, StringComparison.InvariantCultureIgnoreCase))
                    {
                        original.Save(fileTemp + ".pdf");
                        File.Delete(fileTemp);
                        File.Move(fileTemp + ".pdf", fileTemp);
                    }
                    else
                    {
                        original.Save(fileTemp);

                        // In the in-place case FileName already equals fileTemp, so only this
                        // branch has to update it.
                        medium.FileName = fileTemp;
                    }

                }




            }
            catch (Exception)
            {
                throw;
            }

        }

        //split the document 
        //iPageSplit 1 based indicates the Org final page and the split page starts from iPage+1 to end
        public void SplitDocumentPdf(Medium mediumOrg, Medium mediumSplit, int iPageSplit)
        {
            try
            {
                //Create a temp file
                string fileTempOrg = "";
                string fileTempSpl = "";
                if (mediumOrg.FileName.EndsWith(".tmp"))
                {
                    fileTempOrg = mediumOrg.FileName;
                    // The split part always goes to a new GUID-named .pdf.tmp. The original part
                    // reuses the medium's .tmp file or gets a new one of its own.
                    fileTempSpl = Path.Combine(Path.GetDirectoryName(mediumOrg.FileName), (Guid.NewGuid()).ToString() + ".pdf.tmp");
                }
                else
                {
                    fileTempOrg = Path.Combine(Path.GetDirectoryName(mediumOrg.FileName), (Guid.NewGuid()).ToString() + ".pdf.tmp");

                    if (File.Exists(fileTempOrg))
                    {
                        File.Delete(fileTempOrg);
                    }

                    fileTempSpl = Path.Combine(Path.GetDirectoryName(mediumOrg.FileName), (Guid.NewGuid()).ToString() + ".pdf.tmp");
                }

                if (File.Exists(fileTempSpl))
                {
                    File.Delete(fileTempSpl);
                }

                using (Aspose.Pdf.Document original = new Aspose.Pdf.Document(mediumOrg.FileName))
                {
                    using (Aspose.Pdf.Document single = new Aspose.Pdf.Document())
                    {
                        // For example, with iPageSplit 3 of 5 pages, pages 4 and 5 are copied to
                        // the new document.
                        for (int iPage = iPageSplit + 1; iPage <= original.Pages.Count; iPage++)
                        {
                            single.Pages.Add(original.Pages[iPage]);
                        }

                        //Remove the pages
                        for (int iPage = original.Pages.Count; iPage >= iPageSplit + 1; iPage--)
                        {
                            // Pages are deleted from the last one backwards, so the indices still
                            // to be deleted do not shift.
                            original.Pages.Delete(iPage);
                        }

                        if (mediumOrg.FileName.EndsWith(".tmp"))
                        {
                            original.Save(fileTempOrg + ".pdf");
                            File.Delete(mediumOrg.FileName);
                            File.Move(fileTempOrg + ".pdf", fileTempOrg);
                        }
                        else
                        {
                            original.Save(fileTempOrg);
                        }

                        single.Save(fileTempSpl);
                    }
                }

                // Both media point to their new files only after both saves have succeeded.
                mediumOrg.FileName = fileTempOrg;
                mediumSplit.FileName = fileTempSpl;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Appends all pages of the second medium to the first. For an original that is not .tmp,
        /// the target is its name plus "_m.pdf.tmp", and any existing file with that name is
        /// deleted first.
        /// </summary>
        public void MergeDocumentPdf(Medium mediumOrg, Medium mediumToMerge)
        {
            try
            {
                //Create a temp file
                string fileTempOrg = "";
                if (mediumOrg.FileName.EndsWith(".tmp"))
                {
                    fileTempOrg = mediumOrg.FileName;
                }
                else
                {
                    fileTempOrg = Path.Combine(Path.GetDirectoryName(mediumOrg.FileName), Path.GetFileNameWithoutExtension(mediumOrg.FileName) + "_m.pdf.tmp");
                    if (File.Exists(fileTempOrg))
                    {
                        File.Delete(fileTempOrg);
                    }
                }

                using (Aspose.Pdf.Document original = new Aspose.Pdf.Document(mediumOrg.FileName))
                {
                    using (Aspose.Pdf.Document single = new Aspose.Pdf.Document(mediumToMerge.FileName))
                    {
                        foreach (var page in single.Pages)
                        {
                            original.Pages.Add(page);
                        }

                        if (mediumOrg.FileName.EndsWith(".tmp"))
                        {
                            original.Save(fileTempOrg + ".pdf");
                            File.Delete(mediumOrg.FileName);
                            File.Move(fileTempOrg + ".pdf", fileTempOrg);
                        }
                        else
                        {
                            original.Save(fileTempOrg);
                        }
                    }
                }

                // The merged-in source file is deleted only if it was a .tmp file;
                // mediumToMerge.FileName is left unchanged either way.
                if (mediumToMerge.FileName.EndsWith(".tmp"))
                {
                    File.Delete(mediumToMerge.FileName);
                }

                //update the original medium to hold the new total filename
                mediumOrg.FileName = fileTempOrg;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region Dispose
        /// <summary>
        /// Releases nothing; the body is empty, so wrapping the validator in a using block has no
        /// effect on its state.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion
    }
}
