using System.Collections.Generic;

namespace CECommon.Structures
{
    /// <summary>
    /// One file of a document
    /// </summary>
    public class Medium
    {
        public string FileName { get; set; }
        public int PageCount { get; set; }
        public List<ValidationPage> ValidationPages { get; set; } = new List<ValidationPage>();
        public List<OcrLine> OcrResults { get; set; }
        public string OcrResultsExportFile { get; set; }

        /// <summary>
        /// Earlier versions of the file the workflow kept
        /// </summary>
        public List<string> ArchivedMedia { get; set; } = new List<string>();

        public void ClearArchivedMedia()
        {
            ArchivedMedia.Clear();
        }
    }
}
