/*
 * Checks that Validator.Execute, in a Process run, exports a batch with invalid fields to the
 * validation module. The checks cover the page images and thumbnails rendered from a two-page PDF,
 * a remove zone erased from page one, and OCR lines moved to a JSON file. They also cover
 * translation sets read from a resource database, and the whole process serialized to
 * '<ProcessId>.json' in the working folder. The theory runs once with a single profile and once
 * with a multi profile that maps Invoice to that profile and also carries an unmapped memo made of
 * two JPEG files. Dispose undoes the global registrations, and checks for null because a test can
 * fail before making them. A second test converts a text file to PDF and renders its pages with
 * ConvertPdfToJpg.
 */
using CEActExtraction.Settings;
using CEActExtraction.Settings.ExtractionTypes;
using CEActFileConverter;
using CEActFileConverter.Settings;
using CEActValidation.Settings;
using CEActValidation.Settings.ValidationRules;
using CECommon;
using CECommon.Structures;
using CEScripting;
using ImageMagick;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace CEActValidation.Tests;

/// <summary>
/// The export of a batch to the validation module, through Validator.Execute in a Process run
/// </summary>
public class ExportTests : IDisposable
{
    readonly string folder = Directory.CreateTempSubdirectory("ceact-export-").FullName;
    readonly ExecutingAssembly oldAssembly = Global.ExecutingAssembly;
    readonly Guid projectId = Guid.NewGuid();
    /// <summary>
    /// Assigned only inside the theory, so Dispose skips whichever of these is still null.
    /// </summary>
    ValidationRuleRegex rule;
    LocalDatabase database;
    Func<Guid, ValidationSettings> getProfile;

    public void Dispose()
    {
        Global.ExecutingAssembly = oldAssembly;
        ValidationProfileMapping.GetValidationSettings -= getProfile;
        if (rule != null)
            ValidationRulesCollection.RegexValidationRules.Remove(rule);
        if (database != null)
            DatabasesCollection.AllItems.Remove(database);
        Directory.Delete(folder, true);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ExecuteExportsInvalidBatchToValidationModule(bool multi)
    {
        Global.ExecutingAssembly = ExecutingAssembly.Process;
        // The project's scripts (none) compiled and loaded, as the host does before Execute
        Scripting.Initialize(Directory.CreateDirectory(Path.Combine(folder, "scripts")).FullName, projectId);
        Assert.NotNull(Scripting.GetCompilationAssembly().Result);
        string input = Directory.CreateDirectory(Path.Combine(folder, "in")).FullName;
        string work = Directory.CreateDirectory(Path.Combine(folder, "work")).FullName;

        // Page 1 is black, page 2 white; the remove zone covers page 1's top-left quarter.
        string pdf = Path.Combine(input, "scan.pdf");
        // Each page is 72 by 144 points, which is 1 by 2 inches, filled entirely with one colour.
        using (var doc = new PdfDocument())
        {
            foreach (var color in new[] { XBrushes.Black, XBrushes.White })
            {
                PdfPage page = doc.AddPage();
                page.Width = XUnit.FromPoint(72);
                page.Height = XUnit.FromPoint(144);
                using (var gfx = XGraphics.FromPdfPage(page))
                    gfx.DrawRectangle(color, 0, 0, 72, 144);
            }
            doc.Save(pdf);
        }
        string resources = Path.Combine(folder, "resources.csv");
        // Semicolon-separated, with a Key column followed by one column per language. The test
        // expects one translation set per language header, keyed by the Key values.
        File.WriteAllLines(resources, new[] { "Key;EN;FR", "Yes;Yes;Oui", "No;No;Non" });
        database = new LocalDatabase { Name = "Resources", ConnectionString = resources };
        DatabasesCollection.AllItems.Add(database);
        rule = new ValidationRuleRegex { Name = "Digits", ErrDescription = "Not a number" };
        rule.Patterns.Add(new Pattern { SearchPattern = @"\d+" });
        ValidationRulesCollection.RegexValidationRules.Add(rule);

        // SendToValidationModule makes an invalid batch be handed off instead of throwing. Low
        // quality fixes the render size that the pixel checks below depend on.
        var settings = new ValidationSettings
        {
            Name = "ExportProfile",
            ProjectId = projectId,
            InvalidValidationAction = InvalidValidationActions.SendToValidationModule,
            ExportQuality = ValidationExportQuality.Low,
            ResourceDatabase = database
        };
        // 'ABC' fails this rule, which makes the batch invalid and so triggers the export.
        settings.DocumentValFields.Add(new ValidationField { Name = "Number", IsVisible = true, ValidationRuleId = rule.Id });
        // Remove-zone field: the area of its alternative's line is erased from that page's image.
        settings.DocumentValFields.Add(new ValidationField { Name = "Secret", IsVisible = true, IsRemoveZone = true });
        // A multi profile takes the document's fields, and so its remove zone, from the mapped profile
        var run = multi ? new ValidationSettings { Name = "ExportProfile", ProjectId = projectId, ProfileType = ValidationProfileTypes.Multi,
            InvalidValidationAction = InvalidValidationActions.SendToValidationModule, ExportQuality = ValidationExportQuality.Low, ResourceDatabase = database } : settings;
        // Any id resolves to settings, so the multi run's Invoice mapping gets this profile.
        getProfile = id => settings;
        ValidationProfileMapping.GetValidationSettings += getProfile;
        if (multi)
            run.ProfileMappings.Add(new ValidationProfileMapping { DocumentType = "Invoice", ProfileId = settings.Id });

        var medium = new Medium
        {
            FileName = pdf,
            PageCount = 2,
            ValidationPages = new List<ValidationPage> { new ValidationPage("old0.jpg", 0), new ValidationPage("old1.jpg", 1) },
            OcrResults = new List<OcrLine> { new OcrLine { Text = "ABC", PageIndex = 0, Left = 10, Top = 10, Right = 40, Bottom = 20 } }
        };
        var number = new ExtractionResult { ExtractionField = new ExtractionField { Name = "Number" }, Value = "ABC" };
        var secret = new ExtractionResult { ExtractionField = new ExtractionField { Name = "Secret" } };
        // The test expects zone coordinates as percentages of the page: on the 150x300 render, 50
        // across is x 75 and 50 down is y 150.
        secret.Alternatives.Add(new Alternative { Value = "X", Line = new OcrLine { PageIndex = 0, Left = 0, Top = 0, Right = 50, Bottom = 50 } });
        var wfDoc = new WorkflowDocument { StoredName = "scan", Media = { medium }, DocumentTypes = { new DocumentType { Name = "Invoice" } } };
        wfDoc.ExtractionResults.Results.AddRange(new[] { number, secret });
        // 42 both names the process file, 42.json, and matches the id given to the Validator.
        var batch = new DocumentProcess { ProcessId = 42, ValidationWorkingFolder = work, MsgWorkingFolder = Path.Combine(folder, "msg"), Documents = { wfDoc } };
        // An unmapped document of two small JPEG files: each file is its own single page
        string memoFolder = Directory.CreateDirectory(Path.Combine(folder, "memo")).FullName;
        var memo = new WorkflowDocument { StoredName = "memo", DocumentTypes = { new DocumentType { Name = "Memo" } } };
        foreach (var name in new[] { "a.jpeg", "b.jpeg" })
        {
            // Two-byte files; the test only checks that each file name becomes its medium's single
            // validation page.
            File.WriteAllBytes(Path.Combine(memoFolder, name), [0xFF, 0xD8]);
            memo.Media.Add(new Medium { FileName = Path.Combine(memoFolder, name), PageCount = 1 });
        }
        if (multi)
        {
            run.AllowUnmappedDocuments = true;
            // Only the multi run carries the memo, and AllowUnmappedDocuments lets it pass without
            // a mapping.
            batch.Documents.Add(memo);
        }
        var progress = new ListProgress();

        // Returns true after the hand-off even though Number is invalid. No profile here has a tag
        // to fill, so the populator is null.
        Assert.True(new Validator(progress, 42, CancellationToken.None).Execute(batch, run, null!));

        Assert.Equal("Not a number", number.ErrDescription);
        Assert.Equal(ActivityStates.ValidationComplete, batch.Process.ActivityState);
        if (multi)
            Assert.Equal(["a.jpeg", "b.jpeg"], memo.Media.Select(p => Path.GetFileName(p.ValidationPages.Single().FileName)));
        // The process is marked as completed externally. The JSON path and the run profile's id
        // record where the batch went and which settings handled it.
        Assert.Equal(ProcessStates.ProcessedCompletedExternal, batch.Process.ProcessState);
        string json = Path.Combine(work, "42.json");
        Assert.Equal(json, batch.Process.ExternalProcessObjectPath);
        Assert.Equal(run.Id, batch.ExternalActivitySettingsId);
        // The test expects a warning from the export that names the profile.
        Assert.Contains(progress.Messages, p => p.ProgressType == ProgressTypes.Warning && p.Message.Contains("ExportProfile"));

        // Page images with thumbnails beside the PDF; page 1 has its zone erased.
        Assert.Equal(2, medium.PageCount);
        Assert.All(medium.ValidationPages, p => Assert.True(File.Exists(p.FileName) && File.Exists(p.Thumbnail)));
        // The images are written next to the source PDF, in the input folder rather than the
        // working folder.
        Assert.All(medium.ValidationPages, p => Assert.Equal(input, Path.GetDirectoryName(p.FileName)));
        // The image the zone was erased from is gone: two pages and two thumbnails remain.
        Assert.Equal(4, Directory.GetFiles(input, "*.jpg").Length);
        Assert.Single(wfDoc.RemovedZones);
        // Channel 0 above 200 is near white and below 50 near black. On the black page, (20,20)
        // and (60,130) lie inside the erased zone, (100,20) lies right of it and (20,200) below
        // it.
        using (var page = new MagickImage(medium.ValidationPages[0].FileName))
        using (var pixels = page.GetPixels())
        {
            // Low renders the 1x2 inch page at 150x300 pixels; the zone is x 0-75, y 0-150.
            Assert.True(pixels.GetPixel(20, 20).GetChannel(0) > 200);
            Assert.True(pixels.GetPixel(60, 130).GetChannel(0) > 200);
            Assert.True(pixels.GetPixel(100, 20).GetChannel(0) < 50);
            Assert.True(pixels.GetPixel(20, 200).GetChannel(0) < 50);
        }

        // OCR results written aside.
        Assert.Null(medium.OcrResults);
        Assert.Equal(work, Path.GetDirectoryName(medium.OcrResultsExportFile));
        Assert.Equal("ABC", JArray.Parse(File.ReadAllText(medium.OcrResultsExportFile))[0]["Text"].ToString());

        // Translation sets from the resource database's language columns.
        Assert.Equal(new[] { "EN", "FR" }, batch.Translations.Keys);
        Assert.Equal("Non", batch.Translations["FR"].Values["No"]);
        Assert.Equal("Yes", batch.Translations["EN"].Values["Yes"]);

        // The process file reads back, each document written once.
        Assert.Equal(batch.Documents.Count, JObject.Parse(File.ReadAllText(json)).Descendants().OfType<JProperty>().Count(p => p.Name == "StoredName"));
        // TypeNameHandling.Auto reads the type hints back onto polymorphic members, so the
        // read-back must match paths, the OCR export file and values.
        var read = JsonConvert.DeserializeObject<DocumentProcess>(File.ReadAllText(json), new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto });
        Assert.Equal(42, read.StoredProcessId);
        Assert.Equal("Oui", read.Translations["FR"].Values["Yes"]);
        Medium readMedium = read.Documents[0].Media.Single();
        Assert.Equal(medium.ValidationPages.Select(p => p.FileName), readMedium.ValidationPages.Select(p => p.FileName));
        Assert.Equal(medium.OcrResultsExportFile, readMedium.OcrResultsExportFile);
        Assert.Equal("ABC", read.Documents[0].ExtractionResults.Results[0].Value);
    }

    [Fact]
    public void FileConverterWritesTextAsPdfPages()
    {
        string txt = Path.Combine(folder, "notes.txt");
        File.WriteAllLines(txt, Enumerable.Repeat("The quick brown fox jumps over the lazy dog again and again and again and again.", 80));
        // All formats are selected, so the text file is accepted for conversion.
        var settings = new ConvertSettings { SelectedFileFormats = Enum.GetValues<SupportedFileFormats>().ToList() };
        var converter = new FileConverter(new ListProgress(), 7, CancellationToken.None);

        (List<string> files, bool converted) = converter.ConvertFile(txt, settings, new WorkflowDocument());

        Assert.True(converted);
        // Renders the converted PDF; the 'notes_' prefix names the page images.
        List<ValidationPage> pages = new Validator(new ListProgress(), 7, CancellationToken.None).ConvertPdfToJpg(ValidationExportQuality.Low, files.Single(), Path.Combine(folder, "notes_"));
        // Each line fits the page's width, so the 80 lines stay whole and fill two pages
        Assert.Equal(2, pages.Count);
        using (var page = new MagickImage(pages[0].FileName))
        {
            // A red minimum below 100 shows dark text pixels, and a bounding box wider than half
            // the page shows that the lines run across the width.
            Assert.True(page.Statistics().GetChannel(PixelChannel.Red).Minimum < 100);
            Assert.True(page.BoundingBox.Width > page.Width / 2);
        }

        (List<string> asIs, bool convertedPdf) = converter.ConvertFile(files[0], settings, new WorkflowDocument());
        // A PDF input comes back as the same file list and is not reported as converted.
        Assert.Equal(files, asIs);
        Assert.False(convertedPdf);
        settings.SelectedFileFormats.Remove(SupportedFileFormats.Txt);
        // With Txt no longer selected, converting a text file throws.
        Assert.Throws<Exception>(() => converter.ConvertFile(txt, settings, new WorkflowDocument()));
    }
}
