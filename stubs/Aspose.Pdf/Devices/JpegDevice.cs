// Stand-in for Aspose.Pdf (a paid library that is not served here): only the members the validation activity calls.
using PDFtoImage;
using SkiaSharp;

namespace Aspose.Pdf.Devices
{
    /// <summary>
    /// Dots per inch a page is rendered at
    /// </summary>
    public class Resolution
    {
        public Resolution(int dpi) { Dpi = dpi; }
        public int Dpi { get; }
    }

    /// <summary>
    /// Renders a page to a JPEG file through PDFium
    /// </summary>
    public class JpegDevice
    {
        readonly int? width;
        readonly int? height;
        readonly Resolution resolution;
        readonly int quality;

        public JpegDevice(Resolution resolution, int quality)
        {
            this.resolution = resolution;
            this.quality = quality;
        }

        /// <summary>
        /// The page is scaled to exactly width x height pixels
        /// </summary>
        public JpegDevice(int width, int height, Resolution resolution, int quality) : this(resolution, quality)
        {
            this.width = width;
            this.height = height;
        }

        public void Process(Page page, string outputFile)
        {
            RenderOptions options = new RenderOptions(Dpi: resolution.Dpi, Width: width, Height: height);
            using (SKBitmap bitmap = Conversion.ToImage(page.Document.ToBytes(), page.Index, null, options))
            using (SKData data = bitmap.Encode(SKEncodedImageFormat.Jpeg, quality))
            using (FileStream file = File.Create(outputFile))
            {
                data.SaveTo(file);
            }
        }
    }
}
