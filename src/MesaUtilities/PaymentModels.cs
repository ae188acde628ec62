using System;
using System.Collections.Generic;

namespace MesaUtilities
{
    /// <summary>
    /// A payment (deposit) or, with IsCredit, a credit, as BillingHelper.SavePaymentCredit saves it.
    /// </summary>
    public class PaymentCredit
    {
        public Guid Id { get; set; }
        public bool IsCredit { get; set; }
        public Guid ClientId { get; set; }
        public Guid BillableObjectId { get; set; }
        /// <summary>
        /// -999 means no account.
        /// </summary>
        public int AccountId { get; set; } = -999;
        public DateTime DateReceived { get; set; }
        public decimal Amount { get; set; }
        public string PaymentCreditType { get; set; }
        public PaymentTypeCategories PaymentCreditTypeCategory { get; set; }
        public string ReferenceNumber { get; set; }
        public string Notes { get; set; }
        public decimal ConvenienceFee { get; set; }
        public int ConvenienceFeeAccountId { get; set; }
        public decimal ConvenienceFeeTax { get; set; }
        public int ConvenienceFeeTaxAccountId { get; set; }
        public Guid ReversalId { get; set; }
        public Guid ReversalOf { get; set; }
        public Guid TransactionId { get; set; }
        public int TrustAccountId { get; set; }
        public int LiabilityAccountId { get; set; }
        public bool IsRetainerAccount { get; set; }
        public bool IsTrustAccount { get; set; }
        public bool TransactionPosted { get; set; }
        public bool IsReconciled { get; set; }
        public bool IsDeposited { get; set; }
        public bool IsPastClosingDate { get; set; }
        public Guid TrustBankTransferId { get; set; }
        public decimal TotalPrepaidAmount { get; set; }
        public string PlaidTransactionId { get; set; }
        public List<Guid> ToBeDeleted { get; set; }
        public List<PaymentCreditDistribution> Distributions { get; set; } = new List<PaymentCreditDistribution>();
        public List<PaymentUnallocated> PaymentsUnallocated { get; set; } = new List<PaymentUnallocated>();
        public List<Guid> PaymentsUnallocatedDeletedIds { get; set; }
        /// <summary>
        /// The open invoices a new payment may be applied to (GetNewPayment).
        /// </summary>
        public List<PaymentInvoice> Invoices { get; set; }
    }

    /// <summary>
    /// The part of a payment applied to one invoice.
    /// </summary>
    public class PaymentCreditDistribution
    {
        public Guid Id { get; set; }
        public bool IsCredit { get; set; }
        public bool IsLocked { get; set; }
        public Guid InvoiceId { get; set; }
        public Guid? BillableId { get; set; }
        public decimal Amount { get; set; }
        public DateTime DistributionDate { get; set; }
        public bool PaymentDistributionDateIsLocked { get; set; }
        public Guid? PaymentUnallocatedId { get; set; }
    }

    /// <summary>
    /// The part of a payment not applied to an invoice: ObjectType names where it went (e.g. the
    /// Description of PaymentUnallocatedObjectType.TrustBalance) and ObjectId the object there.
    /// </summary>
    public class PaymentUnallocated
    {
        /// <summary>
        /// The row's id on the server, which DeletePaymentUnallocated takes.
        /// </summary>
        public Guid Id { get; set; }
        public Guid PaymentId { get; set; }
        public DateTime EntryDate { get; set; }
        public decimal Amount { get; set; }
        public string ObjectType { get; set; }
        public Guid? ObjectId { get; set; }
        public Guid? PrevObjectId { get; set; }
        public Guid TrustMatterId { get; set; }
        public int? AccountId { get; set; }
        public int? LiabilityAccountId { get; set; }
        public bool IsUnallocationLocked { get; set; }
        public bool WasTrustDeposit { get; set; }
        public bool WasRetainerDeposit { get; set; }
    }

    /// <summary>
    /// The server's payment settings: which client and billable objects payments carry, and in
    /// which fields.
    /// </summary>
    public class PaymentSettings
    {
        public bool ClientEnabled { get; set; }
        public int ClientObjectType { get; set; }
        public bool BillableObjectEnabled { get; set; }
        public int BillableObjectType { get; set; }
        public int BillableObjectFieldId { get; set; }
        public int CreditBillableObjectFieldId { get; set; }
    }

    /// <summary>
    /// An open invoice a payment can be applied to.
    /// </summary>
    public class PaymentInvoice
    {
        public Guid Id { get; set; }
        public DateTime IssueDate { get; set; }
        public decimal AmountBalance { get; set; }
        public bool IsPosted { get; set; }
    }

    /// <summary>
    /// A trust (or retainer) account transaction.
    /// </summary>
    public class AccountTransaction
    {
        public Guid TransactionId { get; set; }
        public string TransactionType { get; set; }
        public Guid MatterId { get; set; }
        public DateTime PostedDate { get; set; }
        public decimal DebitAmount { get; set; }
        public decimal CreditAmount { get; set; }
        public string MethodType { get; set; }
        public int TrustAccountId { get; set; }
        public int? BankAccountId { get; set; }
        public string PayTo { get; set; }
        public bool IsRetainerTrustAccount { get; set; }
        public Guid? TrustCheckGuid { get; set; }
        public bool? TrustCheckToBePrinted { get; set; }
    }

    public class CheckObjectModel
    {
        public Guid CheckGuid { get; set; }
        public string CheckNumber { get; set; }
        public string Memo { get; set; }
        public string Address { get; set; }
        public bool ToBePrinted { get; set; }
        public string PlaidTransactionId { get; set; }
        /// <summary>
        /// The transaction, payment or refund the check was written for.
        /// </summary>
        public Guid? LinkedObjectId { get; set; }
    }

    public class LineItemModel
    {
        public string ID { get; set; }
        public Guid? InvoiceId { get; set; }
    }

    /// <summary>
    /// A bank-feed transaction accepted as matching saved objects.
    /// </summary>
    public class PlaidMatchModel
    {
        public string PlaidTransactionId { get; set; }
        public int MatchedAccountId { get; set; }
        public List<NameGuidType> CBObjects { get; set; }
    }
}
