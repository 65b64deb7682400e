/*
 * Turns a document's files into PDFs. ConvertFile accepts only extensions that name a selected
 * SupportedFileFormats value. It passes PDFs through and renders text files onto A4 pages beside
 * the source. WriteTextPdf word-wraps every line with Wrap on a separate measuring context and
 * starts a new page whenever the next line would cross the bottom margin. Progress reports and
 * cancellation come from the constructor's arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CEActFileConverter.Settings;
using CECommon.Structures;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Snippets.Font;

namespace CEActFileConverter
{
    /// <summary>
    /// Converts the files of a document to PDF
    /// </summary>
    public class FileConverter
    {
        readonly IProgress<ProgressMessage> progress;
        readonly int processId;
        /// <summary>
        /// Checked once per wrapped line, so a cancelled conversion throws before the PDF is saved.
        /// </summary>
        readonly CancellationToken ct;

        /// <summary>
        /// A resolver set before this class is first used is kept; the fallback is added only when
        /// neither resolver is set.
        /// </summary>
        static FileConverter()
        {
            // Text pages need a font: where the platform has none (Linux), PDFsharp takes the
            // Segoe WP fonts its package ships.
            if (GlobalFontSettings.FontResolver == null && GlobalFontSettings.FallbackFontResolver == null)
            {
                GlobalFontSettings.FallbackFontResolver = new FailsafeFontResolver();
            }
        }

        public FileConverter(IProgress<ProgressMessage> progress, int processId, CancellationToken ct)
        {
            this.progress = progress;
            this.processId = processId;
            this.ct = ct;
        }

        /// <summary>
        /// Returns the PDF files made of the file, and whether a new file was written. A PDF is
        /// returned as it is; a text file becomes "&lt;name&gt;_txt.pdf" beside it. A format that is
        /// not selected in the settings throws.
        /// </summary>
        public (List<string>, bool) ConvertFile(string fileName, ConvertSettings settings, WorkflowDocument doc)
        {
            string ext = Path.GetExtension(fileName).TrimStart('.');
            // An unknown extension and a known one missing from SelectedFileFormats both throw, so
            // an empty selection rejects every file.
            if (!Enum.TryParse(ext, true, out SupportedFileFormats format) || !settings.SelectedFileFormats.Contains(format))
            {
                throw new Exception("File format '" + ext + "' of '" + Path.GetFileName(fileName) + "' cannot be converted");
            }

            switch (format)
            {
                case SupportedFileFormats.Txt:
                    // Example: in/a.txt becomes in/a_txt.pdf.
                    string pdfFile = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName) + "_txt.pdf");
                    progress?.Report(new ProgressMessage("Converting " + Path.GetFileName(fileName) + " to " + Path.GetFileName(pdfFile), processId, ProgressTypes.DEBUG));
                    WriteTextPdf(File.ReadAllLines(fileName), pdfFile);
                    return (new List<string> { pdfFile }, true);
                default:
                    // A selected Pdf comes back unchanged, and false says nothing was written.
                    return (new List<string> { fileName }, false);
            }
        }

        /// <summary>
        /// Writes the lines on A4 pages, wrapping at word boundaries
        /// </summary>
        void WriteTextPdf(string[] lines, string pdfFile)
        {
            const double margin = 40;
            XFont font = new XFont("Arial", 10);
            XSize a4 = new XSize(595, 842);
            XGraphics measure = XGraphics.CreateMeasureContext(a4, XGraphicsUnit.Point, XPageDirection.Downwards);
            using (measure)
            using (PdfDocument pdf = new PdfDocument())
            {
                PdfPage page = null;
                XGraphics gfx = null;
                double y = 0;
                double lineHeight = 0;
                // The usable width is 595 - 2 * 40 = 515 points. An empty source line wraps to one
                // empty line, so blank lines are kept.
                foreach (string line in lines.SelectMany(p => Wrap(p, font, measure, a4.Width - 2 * margin)))
                {
                    ct.ThrowIfCancellationRequested();
                    // The first line opens a page because gfx is still null. After that, a page
                    // break comes when the line's bottom would pass the page height minus 40.
                    if (gfx == null || y + lineHeight > page.Height.Point - margin)
                    {
                        gfx?.Dispose();
                        page = pdf.AddPage();
                        gfx = XGraphics.FromPdfPage(page);
                        lineHeight = font.GetHeight();
                        y = margin;
                    }
                    // Anchored at the bottom of the slot from y to y + lineHeight, so the first
                    // line's top meets the top margin.
                    gfx.DrawString(line, font, XBrushes.Black, new XPoint(margin, y + lineHeight), XStringFormats.BottomLeft);
                    y += lineHeight;
                }
                gfx?.Dispose();
                // An empty file draws no line, so one blank page is added before saving.
                if (pdf.PageCount == 0)
                {
                    pdf.AddPage();
                }
                pdf.Save(pdfFile);
            }
        }

        /// <summary>
        /// Greedy wrap: words are joined with single spaces until the next word would exceed width.
        /// A lone word wider than width stays whole on its own line, because a word is moved down
        /// only when current is not empty.
        /// </summary>
        static IEnumerable<string> Wrap(string line, XFont font, XGraphics measure, double width)
        {
            string current = "";
            foreach (string word in line.Split(' '))
            {
                string next = current.Length == 0 ? word : current + " " + word;
                if (current.Length > 0 && measure.MeasureString(next, font).Width > width)
                {
                    yield return current;
                    next = word;
                }
                current = next;
            }
            yield return current;
        }
    }
}
