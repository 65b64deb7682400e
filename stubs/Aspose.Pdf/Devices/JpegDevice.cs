// Stand-in for Aspose.Pdf (a paid library that is not served here): only the members the validation activity calls.
namespace Aspose.Pdf.Devices
{
    public class Resolution
    {
        public Resolution(int dpi) { Dpi = dpi; }
        public int Dpi { get; }
    }

    public class JpegDevice
    {
        public JpegDevice(Resolution resolution, int quality) => throw new NotImplementedException();
        public JpegDevice(int width, int height, Resolution resolution, int quality) => throw new NotImplementedException();
        public void Process(Page page, string outputFile) => throw new NotImplementedException();
    }
}
