using System;
using CEActValidation.Settings;
using CEScriptObjects;

/// <summary>
/// Script validation rule named CheckOrderNumber: an order number starts with "PO-"
/// </summary>
public class CheckOrderNumber : ValidationRuleScriptBase
{
    public override ValidationRuleResult Validate(SCDocument document, SCExtractionResult field)
    {
        if (field.Value != null && field.Value.StartsWith("PO-", StringComparison.Ordinal))
            return new ValidationRuleResult(true);
        return new ValidationRuleResult(false, "Order number must start with PO-");
    }
}
