namespace MesaUtilities
{
    /// <summary>
    /// The server's object types, as BillingHelper.cs names them. CBObjectType names the same
    /// numbering, so a type named in both (GlEntryTransactionType, Transaction) has one number.
    /// </summary>
    public enum CBObjectTypes
    {
        TenantObject = 10
        ,
        DepositObject = 11
        ,
        CreditObject = 12
        ,
        PaymentDistributionType = 13
        ,
        CreditedPaymentDistributionType = 14
        ,
        GlEntryTransactionType = 15
    }

    /// <summary>
    /// The server's object types, as BillingHelper.VendorPaymentsAndChecks.cs names them; see
    /// CBObjectTypes.
    /// </summary>
    public enum CBObjectType
    {
        Transaction = 15
        ,
        VendorBill = 16
        ,
        VendorBillPayment = 17
        ,
        VendorBillPaymentCredit = 18
        ,
        VendorBillPaymentDetail = 19
        ,
        VendorBillPaymentCreditDetail = 20
        ,
        Check = 21
        ,
        LineItem = 22
    }

    /// <summary>
    /// Object classes that other objects connect to, e.g. the invoice a payment pays.
    /// </summary>
    public enum ConnectiveObject
    {
        Invoice = 1
        ,
        PaymentCredit = 2
    }

    /// <summary>
    /// Fields of a deposit or credit that name its client. Their numbers differ from those of
    /// DepositTypeFields and CreditTypeFields, since all of them are written to one object.
    /// </summary>
    public enum CBFieldList
    {
        DepositObjectAssociationIdField = 101
        ,
        DepositTenantIdField = 102
    }

    public enum DepositTypeFields
    {
        DepositMade = 1
        ,
        Amount = 2
        ,
        PaymentCreditType = 3
        ,
        ReferenceNumber = 4
        ,
        Notes = 5
        ,
        AccountId = 6
        ,
        ReversalId = 7
        ,
        ReversalOf = 8
        ,
        TransactionId = 9
        ,
        ConvenienceFee = 10
        ,
        ConvenienceFeeAccountId = 11
        ,
        ConvenienceFeeTax = 12
        ,
        ConvenienceFeeTaxAccountId = 13
    }

    public enum CreditTypeFields
    {
        CreditDate = 1
        ,
        Amount = 2
        ,
        PaymentCreditType = 3
        ,
        ReferenceNumber = 4
        ,
        Notes = 5
        ,
        ConvenienceFee = 10
        ,
        ConvenienceFeeAccountId = 11
        ,
        ConvenienceFeeTax = 12
        ,
        ConvenienceFeeTaxAccountId = 13
    }

    public enum PaymentDistributionTypeFields
    {
        PaymentId = 1
        ,
        InvoiceId = 2
        ,
        Amount = 3
        ,
        DistributionDate = 4
        ,
        BillableId = 5
    }

    public enum CreditedPaymentDistributionTypeFields
    {
        PaymentId = 1
        ,
        InvoiceId = 2
        ,
        AmountApplied = 3
        ,
        DateApplied = 4
        ,
        BillableId = 5
    }

    /// <summary>
    /// Fields of a trust transaction. TransactionFieldEnum names some of them again with the same
    /// numbers.
    /// </summary>
    public enum GlEntryTransactionTypeFields
    {
        TransactionType = 1
        ,
        MatterId = 2
        ,
        ClientId = 3
        ,
        PostedDate = 4
        ,
        Debit = 5
        ,
        Credit = 6
        ,
        MethodType = 7
        ,
        CheckNumber = 8
        ,
        Notes = 9
        ,
        PayTo = 10
        ,
        PaymentId = 11
        ,
        RefundId = 12
        ,
        TrustAccountId = 13
        ,
        ToTrustAccountId = 14
        ,
        BankAccountId = 15
        ,
        ReferenceNumber = 16
        ,
        LiabilityAccountId = 17
        ,
        IsRetainer = 18
        ,
        ReversalId = 19
        ,
        IsVoid = 20
    }

    public enum TransactionFieldEnum
    {
        Debit = 5
        ,
        Credit = 6
        ,
        IsVoid = 20
    }

    public enum PaymentUnallocatedFieldEnum
    {
        TrustTransactionId = 21
    }

    public enum PaymentTypeCategories
    {
        /// <summary>
        /// There is no zero member: default(PaymentTypeCategories) is an ordinary payment.
        /// </summary>
        Trust = 1
        ,
        TrustTransfer = 2
    }

    public enum TrustTransactionTypes
    {
        [System.ComponentModel.Description("Deposit")]
        Deposit = 1
        ,
        [System.ComponentModel.Description("Withdrawal")]
        Withdrawal = 2
        ,
        [System.ComponentModel.Description("Matter Payment")]
        MatterPayment = 3
        ,
        [System.ComponentModel.Description("Refund Matter Payment")]
        RefundMatterPayment = 4
        ,
        [System.ComponentModel.Description("Operating Distribution")]
        OperatingDistribution = 5
        ,
        [System.ComponentModel.Description("Trust Distribution")]
        TrustDistribution = 6
    }

    /// <summary>
    /// Where an unallocated part of a payment went; PaymentUnallocated.ObjectType holds the
    /// Description text.
    /// </summary>
    public enum PaymentUnallocatedObjectType
    {
        [System.ComponentModel.Description("Matter Retainer Balance")]
        MatterRetainerBalance = 1
        ,
        [System.ComponentModel.Description("Trust Balance")]
        TrustBalance = 2
    }

    public enum VendorBillPaymentFieldEnum
    {
        VendorId = 1
        ,
        AccountId = 2
        ,
        DatePaid = 3
        ,
        Amount = 4
        ,
        VendorBillPaymentType = 5
        ,
        ReferenceNumber = 6
        ,
        Memo = 7
        ,
        ToBePrinted = 8
        ,
        CheckId = 9
    }

    public enum VendorBillPaymentCreditFieldEnum
    {
        VendorBillPaymentType = 10
    }

    /// <summary>
    /// Payment types of a vendor bill payment, stored by name.
    /// </summary>
    public enum VendorBillPaymentType
    {
        Check = 1
    }

    public enum VendorBillPaymentDetailFieldEnum
    {
        VendorBillPaymentId = 1
        ,
        VendorBillId = 2
        ,
        Amount = 3
        ,
        DatePaid = 4
    }

    public enum VendorBillPaymentCreditDetailFieldEnum
    {
        VendorBillPaymentCreditId = 5
    }

    public enum CheckFieldEnum
    {
        CheckDate = 1
        ,
        CheckAccountId = 2
        ,
        CheckPayableAmount = 3
        ,
        CheckPayableTo = 4
        ,
        CheckPayableToAddress = 5
        ,
        Checknumber = 6
        ,
        Notes = 7
        ,
        ToBePrinted = 8
        ,
        ShowOnRegister = 9
        ,
        IsVoid = 10
        ,
        VendorId = 11
        ,
        ClientId = 12
        ,
        TrustBankTransferId = 13
        ,
        VendorBillPaymentId = 14
        ,
        TrustTransactionId = 15
        ,
        RefundId = 16
    }

    public enum LineItemFieldEnum
    {
        CheckAmount = 1
        ,
        CheckId = 2
    }

    /// <summary>
    /// Invoice fields read by number.
    /// </summary>
    public enum InvoiceLookupType
    {
        Balance = 1001
        ,
        Posted = 1002
    }

    /// <summary>
    /// Accounts kept per matter or firm for one purpose.
    /// </summary>
    public enum DefaultAccountSettings
    {
        CreditCardConvenienceIncome = 1
        ,
        CreditCardConvenienceTax = 2
    }
}
