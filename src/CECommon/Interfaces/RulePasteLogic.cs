namespace CECommon.Interfaces
{
    /// <summary>
    /// How a pasted item is stored: added as new, added as a copy, or replacing the existing one.
    /// Each switch names the three meanings in its own words.
    /// </summary>
    public enum RulePasteLogic
    {
        AddNew,
        AddNewSameParents,
        ReplaceExisting,

        AddNewIfExists = AddNew,
        AlwaysCopy = AddNew,
        CopyNew = AddNew,
        NewName = AddNew,
        CreateNewAlways = AddNew,
        Create_new = AddNew,

        CreateCopyIfExists = AddNewSameParents,
        AlwaysCopyAndRename = AddNewSameParents,
        PasteNew = AddNewSameParents,
        AppendNo = AddNewSameParents,
        CreateNewIfNoMatch = AddNewSameParents,
        Fail = AddNewSameParents,

        OverwriteIfExists = ReplaceExisting,
        AlwaysReplace = ReplaceExisting,
        Overwrite = ReplaceExisting,
        ReplaceAlways = ReplaceExisting
    }
}
