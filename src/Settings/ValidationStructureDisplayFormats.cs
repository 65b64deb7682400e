namespace CEActValidation.Settings
{
    /// <summary>
    /// the type of output from the validation, to simplify views
    /// </summary>
    public enum ValidationStructureDisplayFormats
    {
        /// <summary>
        /// Values follow declaration order, so reordering changes stored numbers.
        /// </summary>
        DocumentsAndMedia,
        DocumentsAndPages,
        Documents
    }
}
