using System;
using CECommon.Interfaces;

namespace CEActExtraction.Settings
{
    /// <summary>
    /// A field of an API import; the rules collection hands it its rules through these events
    /// </summary>
    public class ApiImportField
    {
        public static event Func<Guid, IValidationRule> GetValidationRule;
        public static event Action<IValidationRule, bool> ValidationRuleAddItemGlobal;
        public static event Action<IValidationRule> ValidationRuleReplaceItemGlobal;
    }
}
