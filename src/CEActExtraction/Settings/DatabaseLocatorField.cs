using System;
using CECommon.Interfaces;

namespace CEActExtraction.Settings
{
    /// <summary>
    /// A field of a database locator; the collections hand it their items through these events
    /// </summary>
    public class DatabaseLocatorField
    {
        public static event Func<Guid, IFieldFormatter> GetFieldFormatter;
        public static event Action<IFieldFormatter, bool> FormatterAddItemGlobal;
        public static event Action<IFieldFormatter> FormatterReplaceItemGlobal;
        public static event Func<Guid, IValidationRule> GetValidationRule;
        public static event Action<IValidationRule, bool> ValidationRuleAddItemGlobal;
        public static event Action<IValidationRule> ValidationRuleReplaceItemGlobal;
    }
}
