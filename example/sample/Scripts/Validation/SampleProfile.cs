using System;
using CEScriptObjects;

/// <summary>
/// Batch events of the validation profile named SampleProfile: logs the batch it gets
/// </summary>
public class SampleProfile : ValidationScriptBase
{
    public override void Batch_Loaded(SCProcess batch)
    {
        LogMsg("SampleProfile: batch loaded with " + batch.Documents.Count + " document(s)");
    }
}
