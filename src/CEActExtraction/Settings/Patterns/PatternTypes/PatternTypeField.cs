using System;
using CECommon.Interfaces;

namespace CEActExtraction.Settings.Patterns.PatternTypes
{
    /// <summary>
    /// A field of a pattern; the collections hand it their items through these events
    /// </summary>
    public class PatternTypeField
    {
        public static event Func<Guid, IFieldFormatter> GetFieldFormatter;
        public static event Action<IFieldFormatter, bool> FormatterAddItemGlobal;
        public static event Action<IFieldFormatter> FormatterReplaceItemGlobal;
        public static event Func<Guid, IValidationRule> GetValidationRule;
        public static event Action<IValidationRule, bool> ValidationRuleAddItemGlobal;
        public static event Action<IValidationRule> ValidationRuleReplaceItemGlobal;
    }
}
