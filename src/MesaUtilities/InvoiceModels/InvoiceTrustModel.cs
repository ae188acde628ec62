namespace MesaUtilities.InvoiceModels
{
    /// <summary>
    /// A trust or retainer account of a matter as shown on an invoice, with what it needs to be
    /// topped up to its required balance.
    /// </summary>
    public class InvoiceTrustModel
    {
        public int TrustAccountId { get; set; }
        public int LiabilityAccountId { get; set; }
        public bool IsDefault { get; set; }
        public bool IsRetainer { get; set; }
        public decimal TrustReplenishmentRequired { get; set; }
    }
}
