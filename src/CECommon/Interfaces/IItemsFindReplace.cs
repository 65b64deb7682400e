using System;

namespace CECommon.Interfaces
{
    /// <summary>
    /// An item whose references to other items can be found and replaced by id
    /// </summary>
    public interface IItemsFindReplace : IItemsCopyPaste
    {
        bool HasLocatorId(Guid id);
        bool HasDatabaseId(Guid id);
        bool HasFormatterId(Guid id);
        bool HasValidationRuleId(Guid id);
        bool HasProfileId(Guid id);
        void ReplaceLocatorId(Guid oldId, Guid newId);
        void ReplaceDatabaseId(Guid oldId, Guid newId);
        void ReplaceValidationRuleId(Guid oldId, Guid newId);
        void ReplaceFormatterId(Guid oldId, Guid newId);
        void ReplaceProfileId(Guid oldId, Guid newId);
    }
}
