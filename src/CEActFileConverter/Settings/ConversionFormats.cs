/*
 * The formats GeneralSettings.ConversionFormat can hold.
 */
namespace CEActFileConverter.Settings
{
    public enum ConversionFormats
    {
        Pdf,
        Jpg
    }
}
