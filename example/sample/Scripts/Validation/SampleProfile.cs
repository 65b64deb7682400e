using System;
using CEScriptObjects;

/// <summary>
/// Events of the validation profile named SampleProfile: logs the batch it gets and sends invoices
/// to manual validation
/// </summary>
public class SampleProfile : ValidationScriptBase
{
    public override void Batch_Loaded(SCProcess batch)
    {
        LogMsg("SampleProfile: batch loaded with " + batch.Documents.Count + " document(s)");
    }

    /// <summary>
    /// True asks for manual validation
    /// </summary>
    public override bool Document_Validated(SCDocument document)
    {
        return string.Equals(document.DocumentTypeName, "Invoice", StringComparison.OrdinalIgnoreCase);
    }
}
