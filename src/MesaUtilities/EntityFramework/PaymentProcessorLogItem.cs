using System;

namespace MesaUtilities.EntityFramework
{
    /// <summary>
    /// One row of the online payment log: what was asked, how far the charge got, and the
    /// messages along the way.
    /// </summary>
    public class PaymentProcessorLogItem
    {
        public DateTime? timestamp { get; set; }
        public Guid BillId { get; set; }
        public string ProcessorName { get; set; }
        public string AccountTypeName { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal OperatingAmount { get; set; }
        public decimal TrustAmount { get; set; }
        public bool ChargeWasSuccessful { get; set; }
        public bool TorlaroUpdated { get; set; }
        public string Messages { get; set; }
    }
}
