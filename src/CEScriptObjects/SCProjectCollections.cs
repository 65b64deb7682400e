using System;
using System.Collections.Generic;
using CECommon.Interfaces;

namespace CEScriptObjects
{
    /// <summary>
    /// The project's formatters and rules as scripts reach them; the collections subscribe the events
    /// </summary>
    public static class SCProjectCollections
    {
        public static event Func<List<IFieldFormatter>> GetFormatterCollection;
        public static event Func<string, IFieldFormatter> GetFormatterByNameEvent;
        public static event Func<List<IValidationRule>> GetValidationRuleCollection;
        public static event Func<string, IValidationRule> GetValidationRuleByNameEvent;
    }
}
