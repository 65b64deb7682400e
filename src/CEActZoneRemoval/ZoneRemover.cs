using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CECommon.Structures;
using ImageMagick;
using ImageMagick.Drawing;

namespace CEActZoneRemoval
{
    /// <summary>
    /// Erases zones from page images
    /// </summary>
    public class ZoneRemover
    {
        readonly IProgress<ProgressMessage> progress;
        readonly int processId;
        readonly CancellationToken ct;

        public ZoneRemover(IProgress<ProgressMessage> progress, int processId, CancellationToken ct)
        {
            this.progress = progress;
            this.processId = processId;
            this.ct = ct;
        }

        /// <summary>
        /// Paints each zone (0-100 page coordinates) white on the image and writes the result to a
        /// new file beside it, whose path is returned. The image itself is left as it is.
        /// </summary>
        public string EraseZonesImage(object template, List<OcrLine> zones, string imageFile)
        {
            string outFile = Path.Combine(Path.GetDirectoryName(imageFile), Path.GetFileNameWithoutExtension(imageFile) + "_zr_" + Guid.NewGuid().ToString() + Path.GetExtension(imageFile));
            progress?.Report(new ProgressMessage("Erasing " + zones.Count.ToString() + " zones from " + Path.GetFileName(imageFile), processId, ProgressTypes.DEBUG));
            using (MagickImage img = new MagickImage(imageFile))
            {
                IDrawables<byte> drawables = new Drawables().FillColor(MagickColors.White).StrokeColor(MagickColors.White);
                foreach (OcrLine zone in zones)
                {
                    ct.ThrowIfCancellationRequested();
                    drawables.Rectangle(zone.Left * img.Width / 100, zone.Top * img.Height / 100, zone.Right * img.Width / 100, zone.Bottom * img.Height / 100);
                }
                drawables.Draw(img);
                img.Write(outFile);
            }
            return outFile;
        }
    }
}
