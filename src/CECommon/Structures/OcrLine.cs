using System;

namespace CECommon.Structures
{
    /// <summary>
    /// A line or zone on a page, in page coordinates from 0 to 100
    /// </summary>
    [Serializable]
    public class OcrLine
    {
        public string Text { get; set; }
        public int PageIndex { get; set; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }
}
