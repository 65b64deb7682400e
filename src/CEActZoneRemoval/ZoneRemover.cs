using System;
using System.Collections.Generic;
using System.Threading;
using CECommon.Structures;

namespace CEActZoneRemoval
{
    /// <summary>
    /// Erases zones from page images
    /// </summary>
    public class ZoneRemover
    {
        public ZoneRemover(IProgress<ProgressMessage> progress, int processId, CancellationToken ct)
        {
        }

        public string EraseZonesImage(object template, List<OcrLine> zones, string imageFile)
        {
            throw new NotImplementedException();
        }
    }
}
