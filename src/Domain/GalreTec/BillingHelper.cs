/*
 * Saves a payment or a credit, and the records that hang off it, through the request manager.
 * SavePaymentCredit validates the input and builds one key/value set whose field keys depend on
 * whether the object is a credit or a deposit. It creates a new object first so later records can
 * point at its id. It then writes any trust transaction, the distributions and the unallocated
 * amounts, and saves the main object's fields last. Edits in certain states resend only notes and
 * reference number. Deposits also get a transaction-match row, and most saves end with a balance
 * check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MesaUtilities;
using Models;
using System.Globalization;

namespace Domain.GalreTec
{
    public partial class BillingHelper
    {
        /// <summary>
        /// Performs every read, save and delete in this method; the method keeps no data of its own
        /// apart from writing ids back onto the passed objects.
        /// </summary>
        private readonly ICBRequestManager _requestManager;
        /// <summary>
        /// Only its MainSettings.BillableObjectClientField is read here, to find which field of a
        /// billable object holds its client; the other settings come from the request manager.
        /// </summary>
        private BillingHelperSettings _settings;

        /// <summary>
        /// Save Payment Credit
        /// </summary>
        /// <param name="pcObject"></param>
        /// <param name="errorMsg"></param>
        /// <param name="unlockUnallocation"></param>
        /// <param name="fromPaymentProcessor">Indicates whether the payment credit is being processed through the payment processor; a payment can only be processed by Stripe, so if this is false any check to verify if the pymt is processed by Stripe can be skipped</param>
        /// <returns></returns>
        public Guid SavePaymentCredit(PaymentCredit pcObject, ref string errorMsg, bool unlockUnallocation = false, bool fromPaymentProcessor = false)
        {
            // Becomes false once the incoming object has an id, which makes the flow an edit: no
            // early create, and a possibly restricted final save.
            var newPaymentCredit = true;
            var settings = _requestManager.GetPaymentSettings();
            var cbVals = new CBKeyValuePairCollection();
            var cbInfo = new CBObjectInfo();
            var debitClientFieldId = 0;
            // -999 means no debit account; it is replaced only when a deposit carries a real
            // AccountId and is passed on to the transaction-match save.
            var debitAccountId = -999;

            //PASSALONG_PAYMENTS
            if (!ValidatePaymentCredit(pcObject, ref errorMsg, fromPaymentProcessor) && !fromPaymentProcessor)
            {
                // With fromPaymentProcessor true, validation still runs and may fill errorMsg, but
                // a failure does not stop the save.
                return Guid.Empty;
            }

            if (pcObject.IsCredit)
            {
                cbInfo.ObjectType = (int)CBObjectTypes.CreditObject;
                // The client field is picked from the client object type: the tenant field when
                // clients are tenants, else the object association field; the deposit branch below
                // picks it the same way.
                debitClientFieldId = settings.ClientObjectType == (int)CBObjectTypes.TenantObject ? (int)CBFieldList.DepositTenantIdField : (int)CBFieldList.DepositObjectAssociationIdField;
            }
            else
            {
                cbInfo.ObjectType = (int)CBObjectTypes.DepositObject;
                debitClientFieldId = settings.ClientObjectType == (int)CBObjectTypes.TenantObject ? (int)CBFieldList.DepositTenantIdField : (int)CBFieldList.DepositObjectAssociationIdField;
            }

            if (pcObject.Id != Guid.Empty)
            {
                // Setting ObjectId makes every later SaveObject on cbInfo update this object
                // rather than create one.
                cbInfo.ObjectId = pcObject.Id.ToString();
                newPaymentCredit = false;

                if (pcObject.ToBeDeleted != null)
                {
                    // Deletions happen only on edits and before anything is written, so a failure
                    // later still leaves these ids deleted.
                    foreach (var id in pcObject.ToBeDeleted)
                    {
                        _requestManager.DeleteObject(id);
                    }
                }
            }

            //Add Client Id if client is enabled and it's been set.
            if (settings.ClientEnabled && pcObject.ClientId != Guid.Empty)
            {
                // The key comes from the client object type combined with the chosen field, not
                // from the credit or deposit type.
                cbVals.Add(new CBKeyValuePair { Key = settings.ClientObjectType.GetFieldId(debitClientFieldId), Value = pcObject.ClientId.ToString() });
            }

            //Add AccountId
            if (!pcObject.IsCredit && pcObject.AccountId != -999)
            {
                // Credits never store an AccountId; a deposit whose AccountId is -999 also stores
                // none.
                cbVals.Add(new CBKeyValuePair { Key = cbInfo.ObjectType.GetFieldId((int)DepositTypeFields.AccountId), Value = pcObject.AccountId.ToString() });
                debitAccountId = pcObject.AccountId;
            }

            //Add adjustment ID
            if (pcObject.ReversalId != Guid.Empty)
            {
                cbVals.Add(new CBKeyValuePair { Key = cbInfo.ObjectType.GetFieldId((int)DepositTypeFields.ReversalId), Value = pcObject.ReversalId.ToString() });
            }

            //Add adjusted PaymentCredit ID
            if (pcObject.ReversalOf != Guid.Empty)
            {
                cbVals.Add(new CBKeyValuePair { Key = cbInfo.ObjectType.GetFieldId((int)DepositTypeFields.ReversalOf), Value = pcObject.ReversalOf.ToString() });
            }

            //Add BillableObjectId
            if (settings.BillableObjectEnabled && pcObject.BillableObjectId != Guid.Empty)
            {
                var paymentFieldId = pcObject.IsCredit ? settings.CreditBillableObjectFieldId : settings.BillableObjectFieldId;
                // Credits and deposits keep the billable link in different configured fields, so
                // the field id comes from settings, not from the type enums.
                cbVals.Add(new CBKeyValuePair { Key = cbInfo.ObjectType.GetFieldId(paymentFieldId), Value = pcObject.BillableObjectId.ToString() });

                //The client object type will be required so we need to populate the client this way.
                if (pcObject.ClientId == Guid.Empty)
                {
                    var billableClientFieldId = _settings.MainSettings.BillableObjectClientField;
                    var clientId = string.Empty;
                    // Asks only for the client field of the single billable object, so the lookup
                    // returns at most that one value.
                    var listReq = new ObjectListRequest
                    {
                        ObjectIds = new List<Guid> { pcObject.BillableObjectId },
                        ObjectType = settings.BillableObjectType,
                        Fields = new List<int> { billableClientFieldId },
                    };
                    var listResult = _requestManager.ObjectListRequest(listReq);
                    if (listResult != null && listResult.Objects.Count > 0)
                    {
                        // With no result or an empty value clientId stays empty, and no client key
                        // is added.
                        clientId = listResult.Objects[0].GetDataValue(billableClientFieldId).ParseString();
                    }
                    if (!string.IsNullOrEmpty(clientId))
                    {
                        cbVals.Add(new CBKeyValuePair { Key = settings.ClientObjectType.GetFieldId(debitClientFieldId), Value = clientId });
                    }
                }
            }

            //Date Received
            var dateReceivedFieldId = pcObject.IsCredit ? (int)CreditTypeFields.CreditDate : (int)DepositTypeFields.DepositMade;
            // Credits store this date as CreditDate and deposits as DepositMade; the rest of the
            // fields below follow the same credit/deposit split.
            cbVals.Add(new CBKeyValuePair { Key = cbInfo.ObjectType.GetFieldId(dateReceivedFieldId), Value = pcObject.DateReceived.ToIsoString() });

            //Add Amount.
            var amountFieldId = pcObject.IsCredit ? (int)CreditTypeFields.Amount : (int)DepositTypeFields.Amount;
            // Invariant culture keeps '.' as the decimal separator, so 1234.5 is sent as "1234.5"
            // whatever the thread culture is.
            cbVals.Add(new CBKeyValuePair { Key = cbInfo.ObjectType.GetFieldId(amountFieldId), Value = pcObject.Amount.ToString(CultureInfo.InvariantCulture) });

            //Add Payment Credit Type
            var paymentCreditTypeFieldId = pcObject.IsCredit ? (int)CreditTypeFields.PaymentCreditType : (int)DepositTypeFields.PaymentCreditType;
            // Null becomes an empty string, so the key is always sent and an edit can clear a
            // stored value.
            cbVals.Add(new CBKeyValuePair { Key = cbInfo.ObjectType.GetFieldId(paymentCreditTypeFieldId), Value = string.IsNullOrEmpty(pcObject.PaymentCreditType) ? string.Empty : pcObject.PaymentCreditType });

            //Add Reference Number
            var refNumFieldId = pcObject.IsCredit ? (int)CreditTypeFields.ReferenceNumber : (int)DepositTypeFields.ReferenceNumber;
            cbVals.Add(new CBKeyValuePair { Key = cbInfo.ObjectType.GetFieldId(refNumFieldId), Value = string.IsNullOrEmpty(pcObject.ReferenceNumber) ? string.Empty : pcObject.ReferenceNumber });

            //Add notes
            var notesFieldId = pcObject.IsCredit ? (int)CreditTypeFields.Notes : (int)DepositTypeFields.Notes;
            // Notes and reference number are always in cbVals, which the restricted save further
            // down relies on when it looks them up again.
            cbVals.Add(new CBKeyValuePair { Key = cbInfo.ObjectType.GetFieldId(notesFieldId), Value = string.IsNullOrEmpty(pcObject.Notes) ? string.Empty : pcObject.Notes });

            //Add ConvenienceFee
            var convNormFieldId = pcObject.IsCredit ? (int)CreditTypeFields.ConvenienceFee : (int)DepositTypeFields.ConvenienceFee;
            cbVals.Add(new CBKeyValuePair { Key = cbInfo.ObjectType.GetFieldId(convNormFieldId), Value = pcObject.ConvenienceFee.ToString(CultureInfo.InvariantCulture) });

            //Add ConvenienceFeeAccountId
            var convAccFieldId = pcObject.IsCredit ? (int)CreditTypeFields.ConvenienceFeeAccountId : (int)DepositTypeFields.ConvenienceFeeAccountId;
            cbVals.Add(new CBKeyValuePair { Key = cbInfo.ObjectType.GetFieldId(convAccFieldId), Value = pcObject.ConvenienceFeeAccountId.ToString() });

            //Add ConvenienceFeeTax
            var convTaxFieldId = pcObject.IsCredit ? (int)CreditTypeFields.ConvenienceFeeTax : (int)DepositTypeFields.ConvenienceFeeTax;
            cbVals.Add(new CBKeyValuePair { Key = cbInfo.ObjectType.GetFieldId(convTaxFieldId), Value = pcObject.ConvenienceFeeTax.ToString(CultureInfo.InvariantCulture) });

            //Add ConvenienceFeeTaxAccountId
            var taxAccFieldId = pcObject.IsCredit ? (int)CreditTypeFields.ConvenienceFeeTaxAccountId : (int)DepositTypeFields.ConvenienceFeeTaxAccountId;
            cbVals.Add(new CBKeyValuePair { Key = cbInfo.ObjectType.GetFieldId(taxAccFieldId), Value = pcObject.ConvenienceFeeTaxAccountId.ToString() });

            //Save payment credit.
            CBObjectData paymentCreditSaved;
            if (newPaymentCredit)
            {
                // Only new objects are created here, to get an id before transactions and
                // distributions point at it; the full field set is saved again after them.
                paymentCreditSaved = _requestManager.SaveObject(cbInfo, cbVals);

                if (paymentCreditSaved != null)
                {
                    // The returned ID must be a GUID string, since the Guid constructor throws on
                    // any other format.
                    pcObject.Id = new Guid(paymentCreditSaved.ID);
                    cbInfo.ObjectId = pcObject.Id.ToString();
                }
            }

            // A new object whose create returned null keeps an empty id, so all follow-up work is
            // skipped and Guid.Empty is returned.
            if (pcObject.Id != Guid.Empty)
            {
                //Save the trust transaction
                CBObjectData savedTransaction;
                // Trust transactions belong only to deposits that have a payment type; credits and
                // typeless deposits leave any transaction alone.
                if (!pcObject.IsCredit && !string.IsNullOrEmpty(pcObject.PaymentCreditType))
                {
                    if (pcObject.PaymentCreditTypeCategory == PaymentTypeCategories.Trust)
                    {
                        //Depending on whether the amount is negative or positive we create a transaction as either a Trust Deposit or Trust Withdraw
                        var withdrawAmt = pcObject.Amount < 0 ? -1 * pcObject.Amount : 0;
                        var depositAmt = pcObject.Amount < 0 ? 0 : pcObject.Amount;
                        var transactionType = pcObject.Amount < 0 ? TrustTransactionTypes.Withdrawal.GetEnumDescription() : TrustTransactionTypes.Deposit.GetEnumDescription();
                        var oldTransactionId = Guid.Empty;

                        //This is an edit and the amount is negative so it looks like the user is trying to change a deposit to a withdraw. We can't do this because the transaction
                        //has some limitations in terms of they can't change the value of whether it's a withdraw or a deposit since the transaction source determines if the value is
                        //positive or negative so we need to switch the bp to use a reversal and create a negative amt depo
                        if (pcObject.Amount < 0 && !newPaymentCredit)
                        {
                            // Clearing the id makes SaveTransaction create a new transaction; the
                            // old one is kept only so it can be marked as reversed by the new one
                            // further down.
                            oldTransactionId = pcObject.TransactionId;
                            pcObject.TransactionId = Guid.Empty;
                        }

                        if (pcObject.IsRetainerAccount)
                        {
                            // Retainer accounts pass a zero withdraw and the full signed amount as
                            // deposit, together with the liability account and the retainer flag
                            // set to true.
                            savedTransaction = SaveTransaction(pcObject.TransactionId, transactionType, pcObject.BillableObjectId, null, pcObject.DateReceived, 0, pcObject.Amount, pcObject.PaymentCreditType, null, pcObject.Notes,
                                string.Empty, pcObject.Id, null, pcObject.TrustAccountId.ToString(), null, null, string.Empty, pcObject.LiabilityAccountId, true);
                        }
                        else
                        {
                            savedTransaction = SaveTransaction(pcObject.TransactionId, transactionType, pcObject.BillableObjectId, null, pcObject.DateReceived, withdrawAmt, depositAmt, pcObject.PaymentCreditType, null, pcObject.Notes,
                                string.Empty, pcObject.Id, null, pcObject.TrustAccountId.ToString(), null, null, string.Empty, null, pcObject.IsRetainerAccount);
                        }

                        if (pcObject.Amount < 0 && !newPaymentCredit)
                        {
                            // Points the old transaction's ReversalId at the one just created,
                            // which completes the switch from a deposit to a reversal.
                            _requestManager.SaveObject(oldTransactionId, (int)CBObjectTypes.GlEntryTransactionType, new CBKeyValuePair[]
                            {
                                new CBKeyValuePair(((int)CBObjectTypes.GlEntryTransactionType).GetFieldId((int)GlEntryTransactionTypeFields.ReversalId), savedTransaction.ID),
                            });
                        }

                        // True for new transactions and for the reversal case above; the new id is
                        // written onto the deposit so the next edit updates that transaction.
                        if (pcObject.TransactionId == Guid.Empty)
                        {
                            pcObject.TransactionId = new Guid(savedTransaction.ID);
                            // The deposit type's field is correct here because this branch is
                            // reached only when IsCredit is false.
                            _requestManager.SaveObject(pcObject.Id, cbInfo.ObjectType, new CBKeyValuePair[] { new CBKeyValuePair(((int)CBObjectTypes.DepositObject).GetFieldId((int)DepositTypeFields.TransactionId), pcObject.TransactionId.ToString()) });
                        }
                    }
                    else if (pcObject.TransactionId != Guid.Empty)
                    {
                        // A deposit whose type is no longer in the trust category loses the trust
                        // transaction it had.
                        _requestManager.DeleteObject(pcObject.TransactionId);
                    }
                }

                //Save the distributions
                if (pcObject.ReversalId == Guid.Empty && !pcObject.IsPastClosingDate)
                {
                    if (pcObject.Distributions.Count > 0)
                    {
                        foreach (var di in pcObject.Distributions)
                        {
                            // Locked distributions are not written one by one, but they are still
                            // part of the batch allocation save below.
                            if (!di.IsLocked)
                            {
                                var cbDValues = new CBKeyValuePairCollection();
                                var cbDObject = new CBObjectInfo();

                                var isNewPd = di.Id == Guid.Empty;
                                if (!di.IsCredit)
                                {
                                    cbDObject.ObjectType = (int)CBObjectTypes.PaymentDistributionType;
                                }
                                else
                                {
                                    cbDObject.ObjectType = (int)CBObjectTypes.CreditedPaymentDistributionType;
                                }

                                // An empty id creates a distribution; any other id updates the
                                // existing one.
                                if (!isNewPd)
                                {
                                    cbDObject.ObjectId = di.Id.ToString();
                                }

                                var paymentIdFieldId = di.IsCredit ? (int)CreditedPaymentDistributionTypeFields.PaymentId : (int)PaymentDistributionTypeFields.PaymentId;
                                cbDValues.Add(new CBKeyValuePair { Key = cbDObject.ObjectType.GetFieldId(paymentIdFieldId), Value = pcObject.Id.ToString() });

                                var invoiceIdFieldId = di.IsCredit ? (int)CreditedPaymentDistributionTypeFields.InvoiceId : (int)PaymentDistributionTypeFields.InvoiceId;
                                cbDValues.Add(new CBKeyValuePair { Key = cbDObject.ObjectType.GetFieldId(invoiceIdFieldId), Value = di.InvoiceId.ToString() });

                                var amountFieldTypeId = di.IsCredit ? (int)CreditedPaymentDistributionTypeFields.AmountApplied : (int)PaymentDistributionTypeFields.Amount;
                                cbDValues.Add(new CBKeyValuePair { Key = cbDObject.ObjectType.GetFieldId(amountFieldTypeId), Value = di.Amount.ToString(CultureInfo.InvariantCulture) });

                                var distributionDateTypeFieldId = di.IsCredit ? (int)CreditedPaymentDistributionTypeFields.DateApplied : (int)PaymentDistributionTypeFields.DistributionDate;

                                // An unlocked distribution date follows the payment's received
                                // date, so changing that date on an edit moves these dates with
                                // it.
                                if (!di.PaymentDistributionDateIsLocked)
                                {
                                    cbDValues.Add(new CBKeyValuePair { Key = cbDObject.ObjectType.GetFieldId(distributionDateTypeFieldId), Value = pcObject.DateReceived.ToIsoString() });
                                }

                                // Falls back to the payment's billable object when the
                                // distribution's is null or empty; GetValueOrDefault turns null
                                // into Guid.Empty first.
                                var billableIdValue = (di.BillableId.GetValueOrDefault() != Guid.Empty ? di.BillableId.Value : pcObject.BillableObjectId).ToString();
                                var billableIdFieldId = di.IsCredit ? (int)CreditedPaymentDistributionTypeFields.BillableId : (int)PaymentDistributionTypeFields.BillableId;
                                cbDValues.Add(new CBKeyValuePair { Key = cbDObject.ObjectType.GetFieldId(billableIdFieldId), Value = billableIdValue });

                                // This key is a fixed string sent beside the numeric field keys,
                                // not a field id from GetFieldId.
                                cbDValues.Add(new CBKeyValuePair { Key = "SkipAutoAllocation", Value = "True" });
                                //This method: SavePaymentDistributionAllocations can be called instead to save a list of them in a more efficient manner
                                var paymentDistributionSaved = _requestManager.SaveObject(cbDObject, cbDValues);
                                // The id is written back so later saves update this distribution,
                                // and so the batch call below and the unallocated link see real
                                // ids.
                                di.Id = paymentDistributionSaved.ID.ParseGuid();
                                if (di.PaymentUnallocatedId.HasValue)
                                {
                                    _requestManager.SetUnallocatedIdForBillingPaymentDistribution(di.Id, di.PaymentUnallocatedId.Value);
                                }
                            }
                        }

                        // Runs after the loop so every unlocked distribution already has its saved
                        // id when the whole list is sent.
                        _requestManager.SavePaymentDistributionAllocations(pcObject.Distributions.ToArray());
                    }

                    // Deletions run before SavePaymentUnallocated so removed entries are gone
                    // before the remaining ones are saved.
                    if (pcObject.PaymentsUnallocatedDeletedIds != null && pcObject.PaymentsUnallocatedDeletedIds.Count() > 0)
                    {
                        foreach (var id in pcObject.PaymentsUnallocatedDeletedIds)
                        {
                            _requestManager.DeletePaymentUnallocated(id);
                        }
                    }

                    if (pcObject.PaymentsUnallocated.Count > 0)
                    {
                        // unlockUnallocation is passed through unchanged; this method uses it
                        // nowhere else.
                        SavePaymentUnallocated(settings, pcObject, unlockUnallocation);
                    }
                }

                if (!newPaymentCredit)
                {
                    //There are certain cases where we don't need to save the guard cust variable to deposit type.
                    if (pcObject.IsReconciled || pcObject.IsDeposited ||
                        pcObject.TrustBankTransferId != Guid.Empty ||
                        pcObject.ReversalId != Guid.Empty ||
                        pcObject.IsPastClosingDate ||
                        pcObject.Amount < 0 ||
                        pcObject.TotalPrepaidAmount < 0 ||
                        (pcObject.IsTrustAccount && pcObject.TransactionPosted))
                    {
                        //Save the cust var that acts as the guard condition for the trigger
                        var savedGuardCV = new CBKeyValuePairCollection();

                        // Matches keys built from the same type and field ids as the earlier adds,
                        // so each lookup finds the pair added above.
                        var notesField = cbVals.FirstOrDefault(x => x.Key == cbInfo.ObjectType.GetFieldId(notesFieldId));
                        var refNumberField = cbVals.FirstOrDefault(x => x.Key == cbInfo.ObjectType.GetFieldId(refNumFieldId));
                        savedGuardCV.Add(notesField);
                        savedGuardCV.Add(refNumberField);
                        paymentCreditSaved = _requestManager.SaveObject(cbInfo, savedGuardCV);
                    }
                    //Data that can be saved and so no need to run the triggers - just save it all
                    else
                    {
                        paymentCreditSaved = _requestManager.SaveObject(cbInfo, cbVals);
                    }
                }
                else
                {
                    // For a new object this is the second save; cbInfo now holds the created id,
                    // so it updates rather than creates.
                    paymentCreditSaved = _requestManager.SaveObject(cbInfo, cbVals);
                }

                //Save to association table to track payment credits that are part of a plaid transaction match
                if (cbInfo.ObjectType == (int)CBObjectTypes.DepositObject)
                {
                    // paymentCreditSaved.Name is read without a null check, and only deposits are
                    // recorded in this association.
                    SavePlaidTransactionMatch(pcObject.PlaidTransactionId, pcObject.Id, cbInfo.ObjectType, paymentCreditSaved.Name, debitAccountId);
                }

                //Ensure that the recently saved payment credit doesn't cause the payment credits to go into a negative balance
                if (pcObject.ReversalId == Guid.Empty && !pcObject.IsPastClosingDate && pcObject.Amount >= 0 && pcObject.TotalPrepaidAmount >= 0)
                {
                    // Checked only for non-reversal payments within the closing date whose amount
                    // and total prepaid amount are both zero or more, matching most of the cases
                    // that take the full save above.
                    EnsurePaymentCreditsInBalance(pcObject.Id);
                }
            }

            // Returns the created or existing id, or Guid.Empty when validation stopped the save
            // or the create returned nothing.
            return pcObject.Id;
        }
    }
}
