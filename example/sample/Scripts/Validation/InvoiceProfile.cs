using System;
using CEScriptObjects;

/// <summary>
/// Document events of the validation profile named InvoiceProfile: sends invoices to manual validation
/// </summary>
public class InvoiceProfile : ValidationScriptBase
{
    /// <summary>
    /// True asks for manual validation
    /// </summary>
    public override bool Document_Validated(SCDocument document)
    {
        return string.Equals(document.DocumentTypeName, "Invoice", StringComparison.OrdinalIgnoreCase);
    }
}
