using System;
using System.Collections.Generic;

namespace CECommon.Interfaces
{
    /// <summary>
    /// A field a multi-field rule maps to a validation field
    /// </summary>
    public interface IValidationRuleField
    {
        Guid Id { get; set; }
        string Name { get; set; }
        string DisplayName { get; set; }
        bool IsSearch { get; set; }
        bool IsReplace { get; set; }
        int VisibleIndex { get; set; }
        List<ValidateResult> Validate(List<Guid> ParentIds);
    }
}
