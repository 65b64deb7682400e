using System.Collections.Generic;

namespace CEActFileConverter.Settings
{
    /// <summary>
    /// The general part of the converter's settings
    /// </summary>
    public class GeneralSettings
    {
        public ConversionFormats ConversionFormat { get; set; }
    }

    /// <summary>
    /// What the file converter converts, and to what
    /// </summary>
    public class ConvertSettings
    {
        public List<SupportedFileFormats> SelectedFileFormats { get; set; } = new List<SupportedFileFormats>();
        public GeneralSettings GeneralSettings { get; } = new GeneralSettings();
    }
}
