using System;
using System.Collections.Generic;
using CECommon.Interfaces;
using CECommon.Structures;

namespace CEActExtraction.Settings.ExtractionTypes
{
    /// <summary>
    /// Finds the amounts of an invoice
    /// </summary>
    public class InvoiceLocator
    {
        public InvoiceLocator(bool isSearchAmounts)
        {
        }

        public bool SearchAllAmounts(List<WorkflowDocument> docs, InvoiceLocatorResult result, List<decimal> taxRates, decimal taxTotal, decimal subTotal, List<IAlternative> candidateAmounts, int startIndex, List<IAlternative> used)
        {
            throw new NotImplementedException();
        }
    }
}
