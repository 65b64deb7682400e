using System;
using System.Collections.Generic;
using System.Threading;
using CEActFileConverter.Settings;
using CECommon.Structures;

namespace CEActFileConverter
{
    /// <summary>
    /// Converts the files of a document to PDF
    /// </summary>
    public class FileConverter
    {
        public FileConverter(IProgress<ProgressMessage> progress, int processId, CancellationToken ct)
        {
        }

        public (List<string>, bool) ConvertFile(string fileName, ConvertSettings settings, WorkflowDocument doc)
        {
            throw new NotImplementedException();
        }
    }
}
