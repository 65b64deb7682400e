// The host's part of the workflow, as the workflow service would do it: loads a project file,
// builds a batch from sample files, runs the validation activity on it and prints the result.
// Arguments: [project file] [batch folder]; defaults: sample/project.xml and sample/batch.
using System.Xml;
using CEActExtraction.Settings;
using CEActExtraction.Settings.ExtractionTypes;
using CEActRouting.Settings;
using CEActValidation;
using CEActValidation.Settings;
using CECommon;
using CECommon.Interfaces;
using CECommon.Structures;
using CEScripting;

string sample = Path.Combine(AppContext.BaseDirectory, "sample");
string projectFile = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(sample, "project.xml"));
string batchFolder = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(sample, "batch"));
string workFolder = Path.Combine(Path.GetTempPath(), "ceact-example-" + DateTime.Now.ToString("yyyyMMdd-HHmmss"));
Directory.CreateDirectory(workFolder);

// The workflow service runs the activity.
Global.ExecutingAssembly = ExecutingAssembly.Process;

// Project: databases and dictionaries, rules, formatters and validation profiles.
var project = new XmlDocument();
project.Load(projectFile);
XmlElement root = project.DocumentElement!;
Guid projectId = Guid.Parse(root.GetAttribute("Id"));
ProjectsCollection.ProjectFolders[projectId] = Path.GetDirectoryName(projectFile)!;
foreach (XmlElement xn in root.SelectNodes("Databases/*")!)
{
    BaseDataset db = xn.Name switch
    {
        "Dictionary" => new Dictionary { IsReplaceValues = SettingsLoader.LoadBoolean(xn, "IsReplaceValues", true), ConnectionString = SettingsLoader.LoadString(xn, "File", false) },
        _ => new LocalDatabase
        {
            ConnectionString = SettingsLoader.LoadString(xn, "File", false),
            RecordIdColumn = SettingsLoader.LoadString(xn, "RecordIdColumn", true),
            SelectedColumns = SettingsLoader.LoadString(xn, "SelectedColumns", true).Split(';', StringSplitOptions.RemoveEmptyEntries).ToList()
        }
    };
    db.Id = SettingsLoader.LoadGuid(xn, "Id", false);
    db.Name = SettingsLoader.LoadString(xn, "Name", false);
    db.ProjectId = projectId;
    DatabasesCollection.AllItems.Add(db);
}
foreach (XmlElement xn in root.SelectNodes("Locators/AmountLocator")!)
    LocatorsCollection.AllItems.Add(new AmountLocator { Id = SettingsLoader.LoadGuid(xn, "Id", false), Name = SettingsLoader.LoadString(xn, "Name", false) });
ValidationRulesCollection.LoadFromXml(root, false, projectId, true);
FieldFormattersCollection.LoadFromXml(root, false, projectId, true);
var profiles = new List<ValidationSettings>();
foreach (XmlNode xn in root.SelectNodes("ValidationProfiles/*")!)
{
    var profile = new ValidationSettings { ProjectId = projectId };
    profiles.Add((ValidationSettings)profile.LoadFromXml(xn, true));
}
ValidationProfileMapping.GetValidationSettings += id => profiles.First(p => p.Id == id);
ValidationSettings settings = profiles.First(p => p.Name == root.GetAttribute("Profile"));

// The project's scripts are compiled and loaded, so the activity finds them.
Scripting.Initialize(Path.Combine(Path.GetDirectoryName(projectFile)!, "Scripts"), projectId);
if (await Scripting.GetCompilationAssembly() == null)
{
    (await Scripting.BuildInMemoryAsync()).Errors.ForEach(Console.WriteLine);
    return 1;
}

// The batch: each PDF is a document; a ".fields" file beside it holds its document type and the
// values recognition found (Name=Value); batch.fields holds the batch fields.
var progress = new Progress();
var validator = new Validator(progress, 1, CancellationToken.None);
var batch = new DocumentProcess { ProcessId = 1, ValidationWorkingFolder = workFolder, MsgWorkingFolder = workFolder };
batch.ExtractionResults = ReadFields(Path.Combine(batchFolder, "batch.fields"), out _);
foreach (string pdf in Directory.GetFiles(batchFolder, "*.pdf").OrderBy(p => p))
{
    string name = Path.GetFileNameWithoutExtension(pdf);
    string file = Path.Combine(workFolder, Path.GetFileName(pdf));
    File.Copy(pdf, file);
    // The recognition step makes the validation pages.
    var pages = validator.ConvertPdfToJpg(settings.ExportQuality, file, Path.Combine(workFolder, name + "_page"));
    var doc = new WorkflowDocument { StoredName = name };
    doc.Media.Add(new Medium { FileName = file, PageCount = pages.Count, ValidationPages = pages });
    doc.ExtractionResults = ReadFields(Path.ChangeExtension(pdf, ".fields"), out string documentType);
    doc.DocumentTypes.Add(new DocumentType { Name = documentType });
    batch.Documents.Add(doc);
}

validator.Execute(batch, settings, new FieldPopulator());

Console.WriteLine();
foreach (var doc in batch.AllDocumentsAllLevels)
{
    Console.WriteLine($"Document {doc.StoredName} ({doc.DocumentTypes[0].Name})");
    Print(doc.ExtractionResults);
}
Console.WriteLine("Batch fields");
Print(batch.ExtractionResults);
Console.WriteLine($"Activity state: {batch.Process.ActivityState}");
string export = Path.Combine(workFolder, batch.ProcessId + ".json");
if (File.Exists(export))
{
    Console.WriteLine($"Exported to the validation module: {export}");
    foreach (var page in batch.AllDocumentsAllLevels.SelectMany(p => p.Media).SelectMany(p => p.ValidationPages))
        Console.WriteLine($"  page image {page.FileName} (thumbnail {page.Thumbnail})");
}
return 0;

static ExtractionResults ReadFields(string file, out string documentType)
{
    var results = new ExtractionResults();
    documentType = "";
    foreach (string line in File.ReadAllLines(file).Where(p => p.Contains('=')))
    {
        string name = line[..line.IndexOf('=')].Trim(), value = line[(line.IndexOf('=') + 1)..].Trim();
        if (name == "DocumentType")
        {
            documentType = value;
            continue;
        }
        // Recognition marks the fields it located; a blank one stays unknown.
        var result = new ExtractionResult { ExtractionField = new ExtractionField { Name = name }, TrainingState = value == "" ? TrainingStates.Unknwon : TrainingStates.New };
        result.Alternatives.Add(new Alternative { Value = value, DisplayValue = value });
        results.Results.Add(result);
    }
    return results;
}

static void Print(IExtractionResults results)
{
    foreach (var field in results.Results)
        Console.WriteLine($"  {field.ExtractionField.Name,-14} {field.Value,-22} {(field.IsValidationValid ? "valid" : "INVALID"),-8} {(field.IsValidationConfirmed ? "confirmed" : "to confirm"),-10} {field.ErrDescription}");
}

/// <summary>
/// Prints the activity's progress
/// </summary>
class Progress : IProgress<ProgressMessage>
{
    public void Report(ProgressMessage value) => Console.WriteLine(value);
}

/// <summary>
/// Replaces {FieldName} in a text with the value of that batch field
/// </summary>
class FieldPopulator : IFieldPopulator
{
    public string ConvertText(string text, IDocumentProcess docProcess)
    {
        foreach (var field in docProcess.ExtractionResults.Results)
            text = text.Replace("{" + field.ExtractionField.Name + "}", field.Value);
        return text;
    }
}
