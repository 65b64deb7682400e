/*
 * Exercises the Validator's page image conversion and PDF page edits against real files in a
 * temporary folder. MakePdf builds PDFs whose pages differ only in width, and Widths reads those
 * widths back, so page order after an edit can be checked as a list of numbers. Each test builds
 * its input with PdfSharp or Magick.NET, calls one Validator method, and then inspects the files
 * it wrote and the path it left in Medium.FileName. xUnit creates a new instance for each test, so
 * each test gets its own folder, which Dispose deletes.
 */
using CEActValidation.Settings;
using CECommon.Structures;
using ImageMagick;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace CEActValidation.Tests;

/// <summary>
/// Page images for the validation screen and the PDF page edits, through the real Validator
/// </summary>
public class PageImageTests : IDisposable
{
    /// <summary>
    /// Created once per test instance; the random suffix after the prefix keeps tests that run in
    /// parallel from sharing files.
    /// </summary>
    readonly string folder = Directory.CreateTempSubdirectory("ceact-pages-").FullName;
    /// <summary>
    /// ListProgress stores reports in memory; none of these tests read them.
    /// </summary>
    readonly Validator validator = new Validator(new ListProgress(), 7, CancellationToken.None);

    public void Dispose()
    {
        // The recursive delete also removes every JPG, thumbnail and .tmp file the Validator wrote
        // into the folder.
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// A PDF whose pages have the given sizes in points
    /// </summary>
    internal static string MakePdf(string file, params (int Width, int Height)[] sizes)
    {
        using (PdfDocument pdf = new PdfDocument())
        {
            foreach (var size in sizes)
            {
                PdfPage page = pdf.AddPage();
                // The sizes stay in points, so a page made 110 wide reads back in Widths as a
                // MediaBox width of 110.
                page.Width = PdfSharp.Drawing.XUnit.FromPoint(size.Width);
                page.Height = PdfSharp.Drawing.XUnit.FromPoint(size.Height);
            }
            pdf.Save(file);
        }
        return file;
    }

    /// <summary>
    /// The page widths of a PDF, in points
    /// </summary>
    static List<int> Widths(string file)
    {
        // Import mode is enough here because only the MediaBox of each page is read.
        using (PdfDocument pdf = PdfReader.Open(file, PdfDocumentOpenMode.Import))
        {
            // Rounding turns the double widths into exact ints, so the lists compare with
            // Assert.Equal.
            return pdf.Pages.Cast<PdfPage>().Select(p => (int)Math.Round(p.MediaBox.Width)).ToList();
        }
    }

    /// <summary>
    /// Five pages told apart by their widths 110 to 150
    /// </summary>
    string FivePages(string name) => MakePdf(Path.Combine(folder, name), (110, 200), (120, 200), (130, 200), (140, 200), (150, 200));

    /// <summary>
    /// A page of 72 by 144 points is 1 by 2 inches, so at 300 dpi it should render to 300 by 600
    /// pixels; each quality is paired with the dpi its images are expected to have.
    /// </summary>
    [Theory]
    [InlineData(ValidationExportQuality.High, 300)]
    [InlineData(ValidationExportQuality.Normal, 200)]
    [InlineData(ValidationExportQuality.Low, 150)]
    public void ConvertPdfToJpgRendersEachPageWithThumbnail(ValidationExportQuality quality, int dpi)
    {
        string pdf = MakePdf(Path.Combine(folder, "scan.pdf"), (72, 144), (144, 72));

        // The last argument is a path prefix for the JPG files the conversion writes.
        List<ValidationPage> pages = validator.ConvertPdfToJpg(quality, pdf, Path.Combine(folder, "scan_"));

        Assert.Equal(2, pages.Count);
        Assert.Equal(new[] { 0, 1 }, pages.Select(p => p.Index));
        var first = new MagickImageInfo(pages[0].FileName);
        var second = new MagickImageInfo(pages[1].FileName);
        Assert.Equal(MagickFormat.Jpeg, first.Format);
        // Traced for Normal: 200 dpi gives 200 by 400 pixels for the portrait page and 400 by 200
        // for the landscape one.
        Assert.Equal(((uint)dpi, (uint)(2 * dpi)), (first.Width, first.Height));
        Assert.Equal(((uint)(2 * dpi), (uint)dpi), (second.Width, second.Height));
        var thumbPortrait = new MagickImageInfo(pages[0].Thumbnail);
        var thumbLandscape = new MagickImageInfo(pages[1].Thumbnail);
        // The expected thumbnail box does not change with quality; it is turned to follow the
        // page's orientation.
        Assert.Equal((63u, 90u), (thumbPortrait.Width, thumbPortrait.Height));
        Assert.Equal((90u, 63u), (thumbLandscape.Width, thumbLandscape.Height));
        // The size stored on each ValidationPage must match the thumbnail file that was actually
        // written.
        Assert.Equal((63, 90, 90, 63), (pages[0].ThumbnailWidth, pages[0].ThumbnailHeight, pages[1].ThumbnailWidth, pages[1].ThumbnailHeight));
    }

    [Theory]
    [InlineData(ValidationExportQuality.High)]
    [InlineData(ValidationExportQuality.Normal)]
    [InlineData(ValidationExportQuality.Low)]
    public void ConvertImageToJpgWritesOneJpgPerFrame(ValidationExportQuality quality)
    {
        // A two-frame TIFF, white then black, so the second output can be recognised by its color.
        string tif = Path.Combine(folder, "scan.tif");
        using (var frames = new MagickImageCollection())
        {
            foreach (var color in new[] { MagickColors.White, MagickColors.Black })
            {
                var frame = new MagickImage(color, 40, 30);
                // The conversion reads this density; 40 by 30 pixels at 100 ppi is expected to
                // become 80 by 60 when resampled to 200 dpi.
                frame.Density = new Density(100, 100, DensityUnit.PixelsPerInch);
                frames.Add(frame);
            }
            frames.Write(tif);
        }

        List<ValidationPage> pages = validator.ConvertImageToJpg(quality, tif, Path.Combine(folder, "scan_"));

        Assert.Equal(new[] { 0, 1 }, pages.Select(p => p.Index));
        // High keeps the 100 dpi source size; Normal and Low are resampled to 200 dpi.
        uint scale = quality == ValidationExportQuality.High ? 1u : 2u;
        foreach (var page in pages)
        {
            var info = new MagickImageInfo(page.FileName);
            Assert.Equal(MagickFormat.Jpeg, info.Format);
            Assert.Equal((40 * scale, 30 * scale), (info.Width, info.Height));
        }
        using (var second = new MagickImage(pages[1].FileName))
        {
            // A red mean below a tenth of Quantum.Max means the second JPG holds the black frame,
            // so frame order is kept.
            Assert.True(second.Statistics().GetChannel(PixelChannel.Red).Mean < 0.1 * Quantum.Max);
        }
    }

    [Fact]
    public void UpdateDocumentPdfTakesPageOutAndPutsItBack()
    {
        var medium = new Medium { FileName = MakePdf(Path.Combine(folder, "doc.pdf"), (110, 200), (120, 200), (130, 200)) };

        // With null the call takes page index 1 (the 120-wide page) out into its own PDF and
        // returns that file's path, and the remaining pages go to a .pdf.tmp file that
        // Medium.FileName now points at.
        string pageFile = validator.UpdateDocumentPdf(medium, 1, null);

        Assert.EndsWith(".pdf.tmp", medium.FileName);
        Assert.Equal(new[] { 110, 130 }, Widths(medium.FileName));
        Assert.Equal(new[] { 120 }, Widths(pageFile));
        string tempFile = medium.FileName;

        // Passing the page file back puts that page in again at index 1, in the same .tmp file.
        validator.UpdateDocumentPdf(medium, 1, pageFile);

        Assert.Equal(tempFile, medium.FileName);
        Assert.Equal(new[] { 110, 120, 130 }, Widths(medium.FileName));
        // Putting the page back consumes the page file.
        Assert.False(File.Exists(pageFile));
        // No intermediate file named after the .tmp path is left behind.
        Assert.False(File.Exists(tempFile + ".pdf"));
    }

    /// <summary>
    /// Page numbers are one-based, and the page goes in front of the page that had the target
    /// number: moving page 2 (120) to 4 puts it before 140, giving 110, 130, 120, 140, 150.
    /// </summary>
    [Theory]
    [InlineData(2, 4, new[] { 110, 130, 120, 140, 150 })]
    [InlineData(5, 1, new[] { 150, 110, 120, 130, 140 })]
    public void MovePagesPdfMovesThePageToTheTarget(int page, int target, int[] widths)
    {
        var medium = new Medium { FileName = FivePages("doc.pdf") };

        validator.MovePagesPdf(medium, page, target);

        // The reordered document is written to a .pdf.tmp file rather than over doc.pdf.
        Assert.EndsWith(".pdf.tmp", medium.FileName);
        Assert.Equal(widths, Widths(medium.FileName));
    }

    [Fact]
    public void SplitDocumentPdfKeepsFirstPagesAndMovesTheRest()
    {
        var org = new Medium { FileName = FivePages("doc.pdf") };
        var split = new Medium();

        // Splitting at 2 keeps the first two pages on org and gives split a new file with pages 3
        // to 5.
        validator.SplitDocumentPdf(org, split, 2);

        Assert.Equal(new[] { 110, 120 }, Widths(org.FileName));
        Assert.Equal(new[] { 130, 140, 150 }, Widths(split.FileName));
        // doc.pdf itself still has all five pages, so both halves were written to new files.
        Assert.Equal(new[] { 110, 120, 130, 140, 150 }, Widths(Path.Combine(folder, "doc.pdf")));
    }

    [Fact]
    public void MergeDocumentPdfAppendsThePages()
    {
        var org = new Medium { FileName = MakePdf(Path.Combine(folder, "a.pdf"), (110, 200), (120, 200)) };
        var other = new Medium { FileName = MakePdf(Path.Combine(folder, "b.pdf"), (130, 200), (140, 200)) };

        validator.MergeDocumentPdf(org, other);

        // The merged file is named after the first document with "_m" added, next to it.
        Assert.Equal(Path.Combine(folder, "a_m.pdf.tmp"), org.FileName);
        Assert.Equal(new[] { 110, 120, 130, 140 }, Widths(org.FileName));
        // The second document's file stays on disk after the merge.
        Assert.True(File.Exists(other.FileName));
    }
}

/// <summary>
/// Keeps the progress reports, synchronously
/// </summary>
internal class ListProgress : IProgress<ProgressMessage>
{
    /// <summary>
    /// Tests read this list after the validator calls have returned.
    /// </summary>
    public List<ProgressMessage> Messages { get; } = new List<ProgressMessage>();

    public void Report(ProgressMessage value)
    {
        // Report may be called from more than one thread, and List is not thread-safe, so the adds
        // are serialised on the list itself.
        lock (Messages)
        {
            Messages.Add(value);
        }
    }
}
