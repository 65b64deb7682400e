/*
 * Holds one invoice field of a validation rule as plain settings properties, and meets the
 * validation rule field contract without checking anything.
 */
using CECommon;
using CECommon.Enumerator;
using CECommon.Interfaces;
using CECommon.Settings;
using System;
using System.Collections.Generic;

namespace CEActExtraction.Settings
{
    [Serializable]
    public class ValidationRuleInvoiceField : IValidationRuleField
    {
        #region IValidationRuleField Members

        public Guid Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public bool IsSearch { get; set; }
        public bool IsReplace { get; set; }
        public int VisibleIndex { get; set; }

        /// <summary>
        /// Always returns a new empty list and ignores ParentIds, so this field never adds a
        /// validation result.
        /// </summary>
        public List<ValidateResult> Validate(List<Guid> ParentIds)
        {
            return new List<ValidateResult>();
        }

        #endregion
    }
}
