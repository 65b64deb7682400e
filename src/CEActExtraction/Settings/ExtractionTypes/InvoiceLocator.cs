using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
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

        /// <summary>
        /// The difference at which two amounts still count as equal
        /// </summary>
        public decimal Tolerance { get; set; } = 0.01M;

        /// <summary>
        /// Chooses among the candidate amounts (from startIndex on, leaving out the used ones) the net
        /// amounts at taxRates[0] (0%), taxRates[1] and taxRates[2], and the tax amounts of the last
        /// two, such that the net amounts add up to subTotal, the tax amounts to taxTotal and each
        /// tax amount is its net amount times its rate. On success they are set on the result as
        /// NetAmount0, NetAmount1/TaxAmount1 and NetAmount2/TaxAmount2 (an amount that is not part
        /// of the combination stays null) and true is returned. NetAmount3 and TaxAmount3 are not
        /// searched.
        /// </summary>
        public bool SearchAllAmounts(List<WorkflowDocument> docs, InvoiceLocatorResult result, List<decimal> taxRates, decimal taxTotal, decimal subTotal, List<IAlternative> candidateAmounts, int startIndex, List<IAlternative> used)
        {
            // Amounts of zero tell nothing and are left out
            var amounts = candidateAmounts.Skip(startIndex)
                .Where(p => !used.Contains(p))
                .Select(p => (Alternative: p, Amount: ToDecimal(p.Value)))
                .Where(p => p.Amount > 0)
                .ToList();

            var rates = taxRates.Take(3).ToList();
            var nets = new IAlternative[rates.Count];
            var taxes = new IAlternative[rates.Count];

            if (!Search(amounts, rates, 0, subTotal, taxTotal, nets, taxes, used))
            {
                return false;
            }

            result.NetAmount0 = nets.ElementAtOrDefault(0);
            result.NetAmount1 = nets.ElementAtOrDefault(1);
            result.TaxAmount1 = taxes.ElementAtOrDefault(1);
            result.NetAmount2 = nets.ElementAtOrDefault(2);
            result.TaxAmount2 = taxes.ElementAtOrDefault(2);
            return true;
        }

        // Fills the slots from slot on: each either stays empty or takes a net amount (and for a
        // rate above 0 a matching tax amount) that still fits in what is left of both sums
        bool Search(List<(IAlternative Alternative, decimal Amount)> amounts, List<decimal> rates, int slot, decimal netLeft, decimal taxLeft, IAlternative[] nets, IAlternative[] taxes, List<IAlternative> used)
        {
            if (slot == rates.Count)
            {
                return Math.Abs(netLeft) <= Tolerance && Math.Abs(taxLeft) <= Tolerance;
            }

            if (Search(amounts, rates, slot + 1, netLeft, taxLeft, nets, taxes, used))
            {
                return true;
            }

            foreach (var net in amounts.Where(p => p.Amount <= netLeft + Tolerance && !used.Contains(p.Alternative)))
            {
                used.Add(net.Alternative);
                nets[slot] = net.Alternative;

                if (rates[slot] == 0)
                {
                    if (Search(amounts, rates, slot + 1, netLeft - net.Amount, taxLeft, nets, taxes, used))
                    {
                        return true;
                    }
                }
                else
                {
                    decimal expected = net.Amount * rates[slot] / 100;
                    foreach (var tax in amounts.Where(p => Math.Abs(p.Amount - expected) <= Tolerance && p.Amount <= taxLeft + Tolerance && !used.Contains(p.Alternative)))
                    {
                        used.Add(tax.Alternative);
                        taxes[slot] = tax.Alternative;
                        if (Search(amounts, rates, slot + 1, netLeft - net.Amount, taxLeft - tax.Amount, nets, taxes, used))
                        {
                            return true;
                        }

                        taxes[slot] = null;
                        used.Remove(tax.Alternative);
                    }
                }

                nets[slot] = null;
                used.Remove(net.Alternative);
            }

            return false;
        }

        static decimal ToDecimal(string value)
        {
            return decimal.TryParse(value?.Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal amount) ? amount : 0;
        }
    }
}
