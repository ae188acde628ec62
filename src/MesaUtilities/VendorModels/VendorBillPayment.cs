using System;
using System.Collections.Generic;

namespace MesaUtilities.VendorModels
{
    /// <summary>
    /// A payment of vendor bills or, with IsCredit, a vendor credit.
    /// </summary>
    public class VendorBillPayment
    {
        public Guid Id { get; set; }
        public bool IsCredit { get; set; }
        public bool IsCashBasis { get; set; }
        public Guid VendorId { get; set; }
        /// <summary>
        /// -999 means no account.
        /// </summary>
        public int AccountId { get; set; } = -999;
        public bool HasBankAccount { get; set; }
        public DateTime DateReceived { get; set; }
        public decimal Amount { get; set; }
        public decimal TotalPrepaidAmount { get; set; }
        public string VendorBillPaymentType { get; set; }
        public string ReferenceNumber { get; set; }
        public string Notes { get; set; }
        public bool ToBePrinted { get; set; }
        public Guid CheckId { get; set; }
        public string PlaidTransactionId { get; set; }
        public List<Guid> ToBeDeleted { get; set; }
        public List<VendorBillPaymentDistribution> Distributions { get; set; } = new List<VendorBillPaymentDistribution>();
        public List<VendorBillPaymentUnallocated> VendorBillPaymentsUnallocated { get; set; } = new List<VendorBillPaymentUnallocated>();
        public List<Guid> PaymentsUnallocatedDeletedIds { get; set; }
    }

    /// <summary>
    /// The part of a vendor payment applied to one bill.
    /// </summary>
    public class VendorBillPaymentDistribution
    {
        public Guid Id { get; set; }
        public bool IsCredit { get; set; }
        public Guid VendorBillId { get; set; }
        public decimal Amount { get; set; }
        public Guid? VendorBillPaymentUnallocatedId { get; set; }
    }

    public class VendorBillPaymentUnallocated
    {
        /// <summary>
        /// The row's id on the server, which DeleteVendorBillPaymentUnallocated takes.
        /// </summary>
        public Guid Id { get; set; }
        public Guid PaymentId { get; set; }
        public DateTime EntryDate { get; set; }
        public decimal Amount { get; set; }
        public Guid? ObjectId { get; set; }
        public int? AccountId { get; set; }
        public bool IsUnallocationLocked { get; set; }
    }

    /// <summary>
    /// The server's vendor bill payment settings.
    /// </summary>
    public class VendorBillPaymentSettings
    {
    }
}
