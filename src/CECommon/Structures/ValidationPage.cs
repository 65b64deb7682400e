namespace CECommon.Structures
{
    /// <summary>
    /// The image of one page shown in the validation module
    /// </summary>
    public class ValidationPage
    {
        public ValidationPage(string fileName, int index)
        {
            FileName = fileName;
            Index = index;
        }

        public string FileName { get; set; }
        public int Index { get; set; }
        public string Thumbnail { get; set; }
        public int ThumbnailHeight { get; set; }
        public int ThumbnailWidth { get; set; }
    }
}
