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

        /// <summary>
        /// The project's formatters, empty when no collection is subscribed
        /// </summary>
        public static List<IFieldFormatter> Formatters => GetFormatterCollection?.Invoke() ?? new List<IFieldFormatter>();

        public static IFieldFormatter GetFormatterByName(string name) => GetFormatterByNameEvent?.Invoke(name);

        /// <summary>
        /// The project's validation rules, empty when no collection is subscribed
        /// </summary>
        public static List<IValidationRule> ValidationRules => GetValidationRuleCollection?.Invoke() ?? new List<IValidationRule>();

        public static IValidationRule GetValidationRuleByName(string name) => GetValidationRuleByNameEvent?.Invoke(name);
    }
}
