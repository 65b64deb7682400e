/*
 * Holds an invoice's amounts as alternatives. InvoiceLocator.SearchAllAmounts fills the net and
 * tax slots 0 to 2 and sets a slot to null when it is outside the found combination.
 */
using System;
using CECommon.Interfaces;

namespace CEActExtraction.Settings.ExtractionTypes
{
    /// <summary>
    /// The amounts of an invoice as the invoice locator found them
    /// </summary>
    public class InvoiceLocatorResult
    {
        /// <summary>
        /// SearchAllAmounts takes the totals as decimals and does not set these three.
        /// </summary>
        public IAlternative Total { get; set; }
        public IAlternative SubTotal { get; set; }
        public IAlternative TaxTotal { get; set; }
        public IAlternative NetAmount0 { get; set; }
        public IAlternative NetAmount1 { get; set; }
        public IAlternative NetAmount2 { get; set; }
        /// <summary>
        /// SearchAllAmounts sets neither NetAmount3 nor TaxAmount3.
        /// </summary>
        public IAlternative NetAmount3 { get; set; }
        public IAlternative TaxAmount1 { get; set; }
        public IAlternative TaxAmount2 { get; set; }
        public IAlternative TaxAmount3 { get; set; }
    }
}
