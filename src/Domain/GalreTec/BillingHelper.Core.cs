/*
 * Writes billing records to the server through an ICBRequestManager and checks that a payment or
 * credit does not apply more than its own amount. The constructor reads three server settings once
 * into Settings, so later changes on the server are not seen by an existing instance.
 * SaveTransaction turns its arguments into field-keyed values of the GL entry type and saves them,
 * and the AccountTransaction overload maps an existing transaction onto it. The balance checks
 * compare absolute values: the in-memory check sums a PaymentCredit's parts, and the stored checks
 * read the payment's amount, then sum every stored detail and unallocated part that names it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Mesa;
using MesaUtilities;
using MesaUtilities.VendorModels;

namespace Domain.GalreTec
{
    /// <summary>
    /// Saves payments, credits, vendor bill payments, trust transactions and checks through the
    /// server's request manager.
    /// </summary>
    public partial class BillingHelper
    {
        public BillingHelper(ICBRequestManager requestManager)
        {
            _requestManager = requestManager;
            // Missing settings fall back to false, false and -1.
            _settings = new BillingHelperSettings
            {
                MainSettings = new MainBillingSettings
                {
                    IncludeAccounting = _requestManager.GetServerSettingBool(Constants.INCLUDEACCOUNTING, false),
                    AccountingTurnedOn = _requestManager.GetServerSettingBool("AccountingTurnedOn", false),
                    BillableObjectClientField = _requestManager.GetServerSettingInt("BillableClientLookup", -1)
                }
            };
        }

        public BillingHelperSettings Settings
        {
            get { return _settings; }
        }

        /// <summary>
        /// Unlike Settings, this is read from the server on every call.
        /// </summary>
        public VendorBillPaymentSettings GetVendorBillPaymentSettings()
        {
            return _requestManager.GetServerSettings<VendorBillPaymentSettings>();
        }

        #region Transactions

        /// <summary>
        /// Saves a trust transaction: a new one when transactionId is empty, else that one. Only
        /// the optional arguments that are given are written.
        /// </summary>
        public CBObjectData SaveTransaction(Guid transactionId, string transactionType, Guid matterId, Guid? clientId,
            DateTime postedDate, decimal debitAmount, decimal creditAmount, string methodType, string checkNumber, string notes,
            string payTo, Guid? paymentId, Guid? refundId, string trustAccountId, string toTrustAccountId,
            int? bankAccountId, string referenceNumber, int? liabilityAccountId, bool isRetainer)
        {
            int objectType = (int)CBObjectTypes.GlEntryTransactionType;
            CBObjectInfo info = new CBObjectInfo { ObjectType = objectType };
            // With Guid.Empty no ObjectId is set, so the save creates a new transaction; any other
            // id saves over that transaction.
            if (transactionId != Guid.Empty)
            {
                info.ObjectId = transactionId.ToString();
            }

            CBKeyValuePairCollection values = new CBKeyValuePairCollection();
            values.Add(objectType, (int)GlEntryTransactionTypeFields.TransactionType, transactionType);
            values.Add(objectType, (int)GlEntryTransactionTypeFields.MatterId, matterId.ToString());
            values.Add(objectType, (int)GlEntryTransactionTypeFields.PostedDate, postedDate.ToIsoString());
            values.Add(objectType, (int)GlEntryTransactionTypeFields.Debit, debitAmount.ToString(CultureInfo.InvariantCulture));
            values.Add(objectType, (int)GlEntryTransactionTypeFields.Credit, creditAmount.ToString(CultureInfo.InvariantCulture));
            values.Add(objectType, (int)GlEntryTransactionTypeFields.MethodType, methodType ?? string.Empty);
            values.Add(objectType, (int)GlEntryTransactionTypeFields.Notes, notes ?? string.Empty);
            values.Add(objectType, (int)GlEntryTransactionTypeFields.PayTo, payTo ?? string.Empty);
            values.Add(objectType, (int)GlEntryTransactionTypeFields.TrustAccountId, trustAccountId ?? string.Empty);
            // bool.ToString gives "True" or "False".
            values.Add(objectType, (int)GlEntryTransactionTypeFields.IsRetainer, isRetainer.ToString());

            // Each optional field from here on is added only when it has a value, so a field left
            // out is not sent at all.
            if (clientId.HasValue)
            {
                values.Add(objectType, (int)GlEntryTransactionTypeFields.ClientId, clientId.Value.ToString());
            }
            if (!string.IsNullOrEmpty(checkNumber))
            {
                values.Add(objectType, (int)GlEntryTransactionTypeFields.CheckNumber, checkNumber);
            }
            if (paymentId.HasValue)
            {
                values.Add(objectType, (int)GlEntryTransactionTypeFields.PaymentId, paymentId.Value.ToString());
            }
            if (refundId.HasValue)
            {
                values.Add(objectType, (int)GlEntryTransactionTypeFields.RefundId, refundId.Value.ToString());
            }
            if (!string.IsNullOrEmpty(toTrustAccountId))
            {
                values.Add(objectType, (int)GlEntryTransactionTypeFields.ToTrustAccountId, toTrustAccountId);
            }
            if (bankAccountId.HasValue)
            {
                values.Add(objectType, (int)GlEntryTransactionTypeFields.BankAccountId, bankAccountId.Value.ToString(CultureInfo.InvariantCulture));
            }
            if (!string.IsNullOrEmpty(referenceNumber))
            {
                values.Add(objectType, (int)GlEntryTransactionTypeFields.ReferenceNumber, referenceNumber);
            }
            if (liabilityAccountId.HasValue)
            {
                values.Add(objectType, (int)GlEntryTransactionTypeFields.LiabilityAccountId, liabilityAccountId.Value.ToString(CultureInfo.InvariantCulture));
            }

            // The request manager's result is returned unchanged.
            return _requestManager.SaveObject(info, values);
        }

        /// <summary>
        /// Saves the transaction with the notes given.
        /// </summary>
        public CBObjectData SaveTransaction(AccountTransaction transaction, string notes)
        {
            // The overload passes null for client, check number, payment, refund, target trust
            // account and liability account. It passes an empty reference number, which the other
            // overload skips, and sends the trust account id as invariant text.
            return SaveTransaction(transaction.TransactionId, transaction.TransactionType, transaction.MatterId, null,
                transaction.PostedDate, transaction.DebitAmount, transaction.CreditAmount, transaction.MethodType, null, notes,
                transaction.PayTo, null, null, transaction.TrustAccountId.ToString(CultureInfo.InvariantCulture), null,
                transaction.BankAccountId, string.Empty, null, transaction.IsRetainerTrustAccount);
        }

        #endregion

        #region Balance checks

        /// <summary>
        /// A payment may not apply more to invoices and unallocated parts than its amount.
        /// </summary>
        private bool ValidatePaymentCredit(PaymentCredit pcObject, ref string errorMsg, bool fromPaymentProcessor)
        {
            // Distributions and unallocated parts are added together. For example, a payment of
            // 100 with 60 distributed and 50 unallocated applies 110, which fails.
            decimal applied = pcObject.Distributions.Sum(x => x.Amount) + pcObject.PaymentsUnallocated.Sum(x => x.Amount);
            // Absolute values are compared, so a payment of -100 with -80 applied passes. An equal
            // amount passes too, and errorMsg is left as it was on success.
            if (Math.Abs(applied) > Math.Abs(pcObject.Amount))
            {
                errorMsg = string.Format(CultureInfo.InvariantCulture, "The amount applied ({0:0.00}) exceeds the amount of the payment ({1:0.00}).", applied, pcObject.Amount);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Throws when the stored payment or credit has more applied to invoices and unallocated
        /// parts than its amount.
        /// </summary>
        private void EnsurePaymentCreditsInBalance(Guid paymentId)
        {
            // The id is looked up as a deposit first and then as a credit. When neither exists the
            // amount is 0, so any nonzero applied sum throws.
            decimal amount = GetStoredAmount(paymentId, (int)CBObjectTypes.DepositObject, (int)DepositTypeFields.Amount)
                ?? GetStoredAmount(paymentId, (int)CBObjectTypes.CreditObject, (int)CreditTypeFields.Amount)
                ?? 0;
            // Invoice distributions, credited distributions and unallocated parts all count toward
            // what is applied.
            decimal applied = GetStoredAmountsApplied(paymentId, (int)CBObjectTypes.PaymentDistributionType, (int)PaymentDistributionTypeFields.PaymentId, (int)PaymentDistributionTypeFields.Amount)
                + GetStoredAmountsApplied(paymentId, (int)CBObjectTypes.CreditedPaymentDistributionType, (int)CreditedPaymentDistributionTypeFields.PaymentId, (int)CreditedPaymentDistributionTypeFields.AmountApplied)
                + _requestManager.GetPaymentsUnallocated(paymentId, null, null).Sum(x => x.Amount);
            EnsureInBalance(amount, applied);
        }

        /// <summary>
        /// Throws when the stored vendor bill payment or credit has more applied to bills and
        /// unallocated parts than its amount.
        /// </summary>
        private void EnsureVendorBillPaymentCreditsInBalance(Guid paymentId)
        {
            decimal amount = GetStoredAmount(paymentId, (int)CBObjectType.VendorBillPayment, (int)VendorBillPaymentFieldEnum.Amount)
                ?? GetStoredAmount(paymentId, (int)CBObjectType.VendorBillPaymentCredit, (int)VendorBillPaymentFieldEnum.Amount)
                ?? 0;
            decimal applied = GetStoredAmountsApplied(paymentId, (int)CBObjectType.VendorBillPaymentDetail, (int)VendorBillPaymentDetailFieldEnum.VendorBillPaymentId, (int)VendorBillPaymentDetailFieldEnum.Amount)
                + GetStoredAmountsApplied(paymentId, (int)CBObjectType.VendorBillPaymentCreditDetail, (int)VendorBillPaymentCreditDetailFieldEnum.VendorBillPaymentCreditId, (int)VendorBillPaymentDetailFieldEnum.Amount)
                + _requestManager.GetVendorBillPaymentsUnallocated(paymentId, null).Sum(x => x.Amount);
            EnsureInBalance(amount, applied);
        }

        private static void EnsureInBalance(decimal amount, decimal applied)
        {
            // The check is strict: with an amount of 200, applying 200 passes while 200.01 throws.
            if (Math.Abs(applied) > Math.Abs(amount))
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture, "The payment credits would go into a negative balance: {0:0.00} is applied of {1:0.00}.", applied, amount));
            }
        }

        /// <summary>
        /// The stored amount of the object, or null when no object of that type has the id.
        /// </summary>
        private decimal? GetStoredAmount(Guid objectId, int objectType, int amountFieldId)
        {
            // Only the one id and its amount field are requested.
            ObjectListResult result = _requestManager.ObjectListRequest(new ObjectListRequest
            {
                ObjectIds = new List<Guid> { objectId },
                ObjectType = objectType,
                Fields = new List<int> { amountFieldId }
            });
            // Null means no object of this type was found, which lets the caller move on to the
            // next type through ??.
            if (result == null || result.Objects.CollectionIsNullOrEmpty())
            {
                return null;
            }
            // Only the first object returned is read, and text that does not parse counts as 0.
            return MesaUtilsBase.ParseDecimal(result.Objects[0].GetDataValue(amountFieldId), 0);
        }

        /// <summary>
        /// The sum of the amounts of the stored objects of the type that name the payment.
        /// </summary>
        private decimal GetStoredAmountsApplied(Guid paymentId, int objectType, int paymentFieldId, int amountFieldId)
        {
            // No id filter is sent, so every object of the type is fetched and then filtered here
            // by the payment field. The cost grows with the total number of such objects.
            ObjectListResult result = _requestManager.ObjectListRequest(new ObjectListRequest
            {
                ObjectType = objectType,
                Fields = new List<int> { paymentFieldId, amountFieldId }
            });
            if (result == null || result.Objects == null)
            {
                return 0;
            }
            // Only objects whose payment field parses to paymentId are summed, and amounts that do
            // not parse count as 0.
            return result.Objects
                .Where(x => MesaUtilsBase.ParseGuid(x.GetDataValue(paymentFieldId)) == paymentId)
                .Sum(x => MesaUtilsBase.ParseDecimal(x.GetDataValue(amountFieldId), 0));
        }

        #endregion
    }

    public class BillingHelperSettings
    {
        /// <summary>
        /// This is filled once by the BillingHelper constructor.
        /// </summary>
        public MainBillingSettings MainSettings { get; set; }
    }

    /// <summary>
    /// Server settings that decide how billing posts to accounting.
    /// </summary>
    public class MainBillingSettings
    {
        /// <summary>
        /// These come from the server setting named by Constants.INCLUDEACCOUNTING and default to
        /// false.
        /// </summary>
        public bool IncludeAccounting { get; set; }
        /// <summary>
        /// This comes from the "AccountingTurnedOn" server setting and defaults to false.
        /// </summary>
        public bool AccountingTurnedOn { get; set; }
        /// <summary>
        /// The billable's field that names its client.
        /// </summary>
        public int BillableObjectClientField { get; set; }
    }
}
