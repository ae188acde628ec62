/*
 * Saves vendor bill payments and the records attached to them through _requestManager, and writes
 * check records for vendor payments and trust transactions. SaveVendorBillPayment is the main
 * path. It builds a key/value field collection and inserts a new payment to get an Id. It then
 * saves distributions, unallocations and the check against that Id, and writes the payment fields
 * a second time. SavePaymentUnallocated does similar work for client payments, turning retainer
 * and trust unallocations into saved transactions. SaveCheck and SaveReconciledCheck both end in
 * SavePlaidTransactionMatch, and VoidCheckRecord marks a check and its transaction void.
 */
using MesaUtilities;
using MesaUtilities.InvoiceModels;
using MesaUtilities.VendorModels;
using Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Domain.GalreTec
{
    public partial class BillingHelper
    {
        /// <summary>
        /// Prepares and saves each unallocation row of a client payment. Rows aimed at a retainer
        /// or trust balance get a transaction saved, and their ObjectId is replaced by that
        /// transaction's id. Other rows only get a default prepaid account when none is set. Locked
        /// rows are passed over unless unlockUnallocation is true, but they are still saved with
        /// the list at the end.
        /// </summary>
        private void SavePaymentUnallocated(PaymentSettings settings, PaymentCredit pcObject, bool unlockUnallocation = false)
        {
            // These enum descriptions are the strings stored in ObjectType, so rows are sorted
            // into retainer, trust or other by comparing against them.
            string retainerUnallocationString = MesaUtilsBase.GetEnumDescription(PaymentUnallocatedObjectType.MatterRetainerBalance);
            string trustUnallocationString = MesaUtilsBase.GetEnumDescription(PaymentUnallocatedObjectType.TrustBalance);

            foreach (PaymentUnallocated tmpResult in pcObject.PaymentsUnallocated)
            {
                // Unlocked rows are always rewritten; a locked row is rewritten only when the
                // caller passes unlockUnallocation.
                if (!tmpResult.IsUnallocationLocked || unlockUnallocation)
                {
                    // Every processed row takes the payment's Id and received date, so the
                    // transaction saved below is dated on the payment date.
                    tmpResult.PaymentId = pcObject.Id;
                    tmpResult.EntryDate = pcObject.DateReceived;

                    // A default prepaid account is looked up only for rows that are neither
                    // retainer nor trust, point at an object and have no account yet.
                    if (!tmpResult.AccountId.HasValue && tmpResult.ObjectId.HasValue && tmpResult.ObjectType != retainerUnallocationString &&
                        tmpResult.ObjectType != trustUnallocationString)
                    {
                        tmpResult.AccountId = _requestManager.GetDefaultPrepaidAccountForObject(tmpResult.ObjectId.Value);
                    }
                    if (tmpResult.ObjectType == retainerUnallocationString || tmpResult.ObjectType == trustUnallocationString)
                    {
                        // A missing ObjectId becomes Guid.Empty and is passed as the first
                        // argument to SaveTransaction.
                        Guid tmpObjectId = !tmpResult.ObjectId.HasValue ? Guid.Empty : tmpResult.ObjectId.Value;

                        string matterTransType = MesaUtilsBase.GetEnumDescription(TrustTransactionTypes.MatterPayment);
                        // A negative amount switches the type to the refund type; the same sign
                        // test splits the amount into debit or credit below.
                        if (tmpResult.Amount < 0)
                            matterTransType = MesaUtilsBase.GetEnumDescription(TrustTransactionTypes.RefundMatterPayment);

                        string balanceType = tmpResult.ObjectType == retainerUnallocationString ? "retainer" : "trust";
                        // The text says "partially" when this is the only unallocation row on the
                        // payment and "fully" otherwise; e.g. a single trust row gives "Unapplied
                        // payment partially applied to trust".
                        string unapplied = pcObject.PaymentsUnallocated.Count == 1 ? "partially" : "fully";
                        string description = $"Unapplied payment {unapplied} applied to {balanceType}";

                        // The amount is split by sign: 250 gives debit 250 and credit 0, while
                        // -250 gives debit 0 and credit 250.
                        decimal debitAmount = tmpResult.Amount < 0 ? 0 : tmpResult.Amount;
                        decimal creditAmount = tmpResult.Amount < 0 ? -1 * tmpResult.Amount : 0;

                        var oldTransactionId = Guid.Empty;
                        // When unlocking a negative row, the existing object id is kept as
                        // oldTransactionId and cleared on the row, so SaveTransaction receives
                        // Guid.Empty instead of the old transaction's id.
                        if (tmpResult.Amount < 0 && unlockUnallocation)
                        {
                            oldTransactionId = tmpObjectId;
                            tmpResult.ObjectId = Guid.Empty;
                            tmpObjectId = Guid.Empty;
                        }
                        CBObjectData insertedTransaction = null;

                        // Retainer rows pass the payment's AccountId, the row's LiabilityAccountId
                        // and true; trust rows pass null for these and false. Both branches read
                        // AccountId.Value, so these rows need AccountId set beforehand, and
                        // retainer rows also need LiabilityAccountId.
                        if (balanceType == "retainer")
                        {
                            insertedTransaction = this.SaveTransaction(tmpObjectId, matterTransType, tmpResult.TrustMatterId, null,
                                tmpResult.EntryDate, debitAmount, creditAmount, pcObject.PaymentCreditType, null, description, "",
                                null, null, tmpResult.AccountId.Value.ToString(), null, pcObject.AccountId, "", tmpResult.LiabilityAccountId.Value, true);
                        }
                        else
                        {
                            insertedTransaction = this.SaveTransaction(tmpObjectId, matterTransType, tmpResult.TrustMatterId, null,
                                tmpResult.EntryDate, debitAmount, creditAmount, pcObject.PaymentCreditType, null, description, "",
                                null, null, tmpResult.AccountId.Value.ToString(), null, null, "", null, false);
                        }

                        // In the same unlock-and-negative case, the new transaction's ID is
                        // written into a field of the old transaction record, tying the
                        // replacement to the one it follows.
                        if (tmpResult.Amount < 0 && unlockUnallocation)
                        {
                            _requestManager.SaveObject(oldTransactionId, (int)CBObjectType.Transaction, new CBKeyValuePair(MesaUtilsBase.GetFieldId((int)CBObjectType.Transaction, (int)PaymentUnallocatedFieldEnum.TrustTransactionId), insertedTransaction.ID));
                        }

                        // The row's ObjectId now points at the saved transaction, which is also
                        // linked to the payment's BillableObjectId.
                        if (insertedTransaction != null && !string.IsNullOrEmpty(insertedTransaction.ID))
                        {
                            tmpObjectId = MesaUtilsBase.ParseGuid(insertedTransaction.ID);
                            tmpResult.ObjectId = tmpObjectId;
                            _requestManager.LinkObjects(tmpObjectId, true, pcObject.BillableObjectId);
                        }
                    }
                    // A row that was a trust deposit and is not now a retainer row, or was a
                    // retainer deposit and is not now a trust row, has its previous object deleted
                    // when PrevObjectId holds a non-empty id.
                    if ((tmpResult.ObjectType != retainerUnallocationString && tmpResult.WasTrustDeposit) ||
                        (tmpResult.ObjectType != trustUnallocationString && tmpResult.WasRetainerDeposit))
                    {

                        if (tmpResult.PrevObjectId.HasValue && tmpResult.PrevObjectId.Value != Guid.Empty)
                        {
                            _requestManager.DeleteObject(tmpResult.PrevObjectId.Value);
                        }
                    }
                }
            }

            // Saves the whole list in one call, with the locked rows that were passed over still
            // included.
            _requestManager.SavePaymentsUnallocated(pcObject.PaymentsUnallocated, true, true);
        }

        /// <summary>
        /// Vendor counterpart of SavePaymentUnallocated with no transactions created. Unlocked rows
        /// take the payment Id and date. They get a default prepaid account when they have an
        /// ObjectId but no AccountId. Locked rows are left as they are but still saved with the
        /// list.
        /// </summary>
        private void SaveVendorBillPaymentUnallocated(VendorBillPaymentSettings settings, VendorBillPayment pcObject)
        {
            foreach (var tmpResult in pcObject.VendorBillPaymentsUnallocated)
            {
                if (!tmpResult.IsUnallocationLocked)
                {
                    tmpResult.PaymentId = pcObject.Id;
                    tmpResult.EntryDate = pcObject.DateReceived;

                    if (!tmpResult.AccountId.HasValue)
                    {
                        if (tmpResult.ObjectId.HasValue)
                        {
                            tmpResult.AccountId = _requestManager.GetDefaultPrepaidAccountForObject(tmpResult.ObjectId.Value);
                        }
                    }
                }
            }

            _requestManager.SaveVendorBillPaymentsUnallocated(pcObject.VendorBillPaymentsUnallocated, true);
        }

        /// <summary>
        /// Pass-through to _requestManager; the optional client and matter filters are passed on as
        /// given, null included.
        /// </summary>
        public PaymentUnallocated[] GetPaymentsUnallocated(Guid? paymentId, Guid? clientId = null, Guid? matterId = null)
        {
            return _requestManager.GetPaymentsUnallocated(paymentId, clientId, matterId);
        }

        public VendorBillPaymentUnallocated[] GetVendorbillPaymentsUnallocated(Guid? paymentId, Guid? vendorId = null)
        {
            return _requestManager.GetVendorBillPaymentsUnallocated(paymentId, vendorId);
        }

        /// <summary>
        /// Inserts or updates a vendor bill payment or credit and the records tied to it, returning
        /// the same object with Id, CheckId and distribution Ids filled in. A new payment is saved
        /// once to obtain its Id. Distributions, deleted and current unallocations and the check
        /// are then saved against that Id. Finally the payment is saved again, with a field list
        /// that may by then include CheckId.
        /// </summary>
        public VendorBillPayment SaveVendorBillPayment(VendorBillPayment pcObject, ref string errorMsg)
        {
            VendorBillPaymentSettings settings = GetVendorBillPaymentSettings();
            bool isNew = true;
            CBKeyValuePairCollection fieldCollection = new CBKeyValuePairCollection();
            // -999 is the same value SavePlaidTransactionMatch takes by default for no matched
            // account; it is replaced by the payment's AccountId whenever the account field is
            // written.
            var vendorPaymentAccountId = -999;

            CBObjectInfo cbInfo = new CBObjectInfo()
            {
                ObjectType = (int)CBObjectType.VendorBillPayment
            };

            // Credits are stored as a separate object type, which also changes the field id used
            // for the payment type below.
            if (pcObject.IsCredit)
            {
                cbInfo.ObjectType = (int)CBObjectType.VendorBillPaymentCredit;
            }

            // When distributions exist, the request manager must confirm they can fully allocate
            // the payment; otherwise an exception is thrown before anything is saved.
            if (!pcObject.Distributions.CollectionIsNullOrEmpty())
            {
                if (!_requestManager.ValidateVendorBillAutoAllocations(pcObject.Distributions.ToArray()))
                {
                    throw new Exception("Unable to save payment. Torlaro is unable to fully allocate the amount of this payment.");
                }
            }

            // A non-empty Id means an update. The id goes on cbInfo, and every id in ToBeDeleted
            // is deleted before the fields are written.
            if (pcObject.Id != Guid.Empty)
            {
                cbInfo.ObjectId = pcObject.Id.ToString();
                isNew = false;
                if (pcObject.ToBeDeleted != null)
                {
                    foreach (var itemId in pcObject.ToBeDeleted)
                    {
                        _requestManager.DeleteObject(itemId);
                    }
                }
            }

            // The vendor field id is built from the VendorBill object type and most other ids from
            // VendorBillPayment, whatever cbInfo.ObjectType is; only the payment type field
            // follows cbInfo.ObjectType.
            fieldCollection.Add(new CBKeyValuePair() { Key = MesaUtilsBase.GetFieldId((int)CBObjectType.VendorBill, (int)(VendorBillPaymentFieldEnum.VendorId)), Value = pcObject.VendorId.ToString() });

            // The account is written for every payment, and for a credit only when it is not cash
            // basis and its AccountId is not -999.
            if (!pcObject.IsCredit ||
                (pcObject.IsCredit && !pcObject.IsCashBasis && pcObject.AccountId != -999))
            {
                fieldCollection.Add(new CBKeyValuePair() { Key = MesaUtilsBase.GetFieldId((int)CBObjectType.VendorBillPayment, (int)(VendorBillPaymentFieldEnum.AccountId)), Value = pcObject.AccountId.ToString() });
                vendorPaymentAccountId = pcObject.AccountId;
            }

            // An unset date (DateTime.MinValue) is saved as an empty string, and the same string
            // is reused as DatePaid on each distribution.
            string toSaveDate = pcObject.DateReceived == DateTime.MinValue ? string.Empty : pcObject.DateReceived.ToIsoString();

            fieldCollection.Add(new CBKeyValuePair() { Key = MesaUtilsBase.GetFieldId((int)CBObjectType.VendorBillPayment, (int)(VendorBillPaymentFieldEnum.DatePaid)), Value = toSaveDate });
            // Invariant culture keeps "." as the decimal separator, e.g. 1234.5 is written as
            // "1234.5" whatever the server locale.
            fieldCollection.Add(new CBKeyValuePair() { Key = MesaUtilsBase.GetFieldId((int)CBObjectType.VendorBillPayment, (int)(VendorBillPaymentFieldEnum.Amount)), Value = pcObject.Amount.ToString(CultureInfo.InvariantCulture) });

            int vendorBillPaymentTypeFieldId = (int)VendorBillPaymentFieldEnum.VendorBillPaymentType;
            if (pcObject.IsCredit)
            {
                vendorBillPaymentTypeFieldId = (int)VendorBillPaymentCreditFieldEnum.VendorBillPaymentType;
            }

            fieldCollection.Add(new CBKeyValuePair()
            {
                Key = MesaUtilsBase.GetFieldId(cbInfo.ObjectType, vendorBillPaymentTypeFieldId),
                Value = string.IsNullOrEmpty(pcObject.VendorBillPaymentType) ? string.Empty : pcObject.VendorBillPaymentType
            });

            fieldCollection.Add(new CBKeyValuePair() { Key = MesaUtilsBase.GetFieldId((int)CBObjectType.VendorBillPayment, (int)(VendorBillPaymentFieldEnum.ReferenceNumber)), Value = string.IsNullOrEmpty(pcObject.ReferenceNumber) ? string.Empty : pcObject.ReferenceNumber });
            fieldCollection.Add(new CBKeyValuePair() { Key = MesaUtilsBase.GetFieldId((int)CBObjectType.VendorBillPayment, (int)(VendorBillPaymentFieldEnum.Memo)), Value = string.IsNullOrEmpty(pcObject.Notes) ? string.Empty : pcObject.Notes });

            // Only checks can be queued for printing, so ToBePrinted is forced to false for every
            // other payment type before it is saved and later passed to the check.
            if (pcObject.VendorBillPaymentType != VendorBillPaymentType.Check.ToString())
            {
                pcObject.ToBePrinted = false;
            }
            fieldCollection.Add(new CBKeyValuePair() { Key = MesaUtilsBase.GetFieldId((int)CBObjectType.VendorBillPayment, (int)(VendorBillPaymentFieldEnum.ToBePrinted)), Value = pcObject.ToBePrinted.ToString() });

            // New payments are inserted here first so distributions, unallocations and the check
            // can reference the Id; if the insert returns null, Id stays empty and the block below
            // is skipped.
            if (isNew)
            {
                CBObjectData insertedObjectData = _requestManager.SaveObject(cbInfo, fieldCollection);

                if (insertedObjectData != null)
                {
                    pcObject.Id = new Guid(insertedObjectData.ID);
                    cbInfo.ObjectId = pcObject.Id.ToString();
                }
            }

            if (pcObject.Id != Guid.Empty)
            {
                // Distributions are saved first, and their DatePaid is the same date string as the
                // payment's.
                this.SaveVendorBillPaymentDistributions(ref pcObject, toSaveDate, isNew);


                // Unallocations the caller removed are deleted before the remaining ones are
                // saved.
                if (pcObject.PaymentsUnallocatedDeletedIds != null && pcObject.PaymentsUnallocatedDeletedIds.Count() > 0)
                {
                    foreach (var vbpUnallocationId in pcObject.PaymentsUnallocatedDeletedIds)
                    {
                        _requestManager.DeleteVendorBillPaymentUnallocated(vbpUnallocationId);
                    }
                }

                if (pcObject.VendorBillPaymentsUnallocated.Count > 0)
                {
                    SaveVendorBillPaymentUnallocated(settings, pcObject);
                }

                // A check is saved when the payment has a bank account and a reference number, or
                // already has a CheckId; the reference number becomes the check number.
                if ((pcObject.HasBankAccount && !string.IsNullOrEmpty(pcObject.ReferenceNumber)) || pcObject.CheckId != Guid.Empty)
                {
                    pcObject.CheckId = SaveVendorBillPaymentCheck(pcObject);
                }
                // CheckId is appended to fieldCollection so the second save below writes it onto
                // the payment.
                if (pcObject.CheckId != Guid.Empty)
                {
                    fieldCollection.Add(new CBKeyValuePair() { Key = MesaUtilsBase.GetFieldId((int)CBObjectType.VendorBillPayment, (int)(VendorBillPaymentFieldEnum.CheckId)), Value = pcObject.CheckId.ToString() });
                }

                CBObjectData results;
                if (!isNew)
                {
                    // For an existing payment with a negative Amount or TotalPrepaidAmount, only
                    // the reference number and memo fields are sent; the other fields in
                    // fieldCollection are left out of this save.
                    if (pcObject.Amount < 0 || pcObject.TotalPrepaidAmount < 0)
                    {
                        CBKeyValuePairCollection fieldCollectionFew = new CBKeyValuePairCollection();
                        CBKeyValuePair tmpReferenceField = fieldCollection.Where(x => x.Key == MesaUtilsBase.GetFieldId(cbInfo.ObjectType, (int)VendorBillPaymentFieldEnum.ReferenceNumber))
                                                                          .FirstOrDefault();
                        CBKeyValuePair tmpMemoField = fieldCollection.Where(x => x.Key == MesaUtilsBase.GetFieldId(cbInfo.ObjectType, (int)VendorBillPaymentFieldEnum.Memo))
                                                                          .FirstOrDefault();

                        fieldCollectionFew.Add(tmpReferenceField);
                        fieldCollectionFew.Add(tmpMemoField);
                        results = _requestManager.SaveObject(cbInfo, fieldCollectionFew);
                    }
                    else
                    {
                        results = _requestManager.SaveObject(cbInfo, fieldCollection);
                    }
                }
                else
                {
                    // cbInfo now carries the inserted Id, so this second save updates the record
                    // just created, adding CheckId when present.
                    results = _requestManager.SaveObject(cbInfo, fieldCollection);
                }

                // Only payments, not credits, are matched, with results.Name used as the matched
                // object's name.
                if (cbInfo.ObjectType == (int)CBObjectType.VendorBillPayment)
                {
                    this.SavePlaidTransactionMatch(pcObject.PlaidTransactionId, pcObject.Id,
                        (int)CBObjectType.VendorBillPayment, results.Name, vendorPaymentAccountId);
                }

                // Credit balancing runs only when neither amount is negative, the same condition
                // that chose the full field save for updates.
                if (pcObject.Amount >= 0 && pcObject.TotalPrepaidAmount >= 0)
                {
                    EnsureVendorBillPaymentCreditsInBalance(pcObject.Id);
                }
            }

            return pcObject;
        }

        /// <summary>
        /// Maps a vendor payment onto SaveCheck. The payment's date, account, amount, vendor and
        /// notes become the check's, and ReferenceNumber becomes the check number. An empty CheckId
        /// makes SaveCheck insert a new check.
        /// </summary>
        public Guid SaveVendorBillPaymentCheck(VendorBillPayment billPayment)
        {
            return SaveCheck(checkId: billPayment.CheckId, checkDate: billPayment.DateReceived.ToIsoString(),
                accountId: billPayment.AccountId, amount: billPayment.Amount, vendorId: billPayment.VendorId,
                vendorBillPaymentId: billPayment.Id, notes: billPayment.Notes, canSaveCheckNumber: true,
                checknumber: billPayment.ReferenceNumber, toBePrinted: billPayment.ToBePrinted);
        }

        /// <summary>
        /// Saves a check only for operating or trust distribution transactions and returns its id.
        /// For other types it returns the transaction's existing TrustCheckGuid, and it returns
        /// Guid.Empty for null input or when no check id is set.
        /// </summary>
        public Guid SaveTrustTransactionCheck(AccountTransaction transaction, bool canSaveCheckNumber = false,
            string checkNumber = "", string notes = "")
        {
            Guid checkId = Guid.Empty;

            if (transaction != null)
            {
                // The check amount is the debit when it is positive, else the credit; e.g. debit 0
                // and credit 75 gives 75.
                decimal amount = transaction.DebitAmount > 0 ? transaction.DebitAmount : transaction.CreditAmount;

                if (transaction.TrustCheckGuid.HasValue && transaction.TrustCheckGuid != null &&
                    transaction.TrustCheckGuid != Guid.Empty)
                {
                    checkId = (Guid)transaction.TrustCheckGuid;
                }

                if (transaction.TransactionType == MesaUtilsBase.GetEnumDescription(TrustTransactionTypes.OperatingDistribution) ||
                    transaction.TransactionType == MesaUtilsBase.GetEnumDescription(TrustTransactionTypes.TrustDistribution))
                {
                    // The check's account is looked up from the stored transaction by its id
                    // rather than taken from the model.
                    int accountId = 0;
                    int liabilityAccountId = 0;

                    _requestManager.GetTrustTransactionAccounts(transaction.TransactionId,
                        out accountId, out liabilityAccountId);

                    // If TrustCheckToBePrinted is null, SaveCheck derives the print flag from
                    // canSaveCheckNumber and checkNumber.
                    checkId = SaveCheck(checkId: checkId, checkDate: transaction.PostedDate.ToIsoString(),
                        accountId: accountId, amount: amount,
                        trustTransactionId: transaction.TransactionId, notes: notes, canSaveCheckNumber: canSaveCheckNumber,
                        checknumber: checkNumber, toBePrinted: transaction.TrustCheckToBePrinted);

                }
            }

            return checkId;
        }

        /// <summary>
        /// Saves each distribution as a payment detail, or as a credit detail for credit
        /// distributions. The returned id is written back onto the distribution. The full list then
        /// goes to SaveVendorBillPaymentAllocations in one call.
        /// </summary>
        private void SaveVendorBillPaymentDistributions(ref VendorBillPayment pcObject, string paymentDateToSave, bool isNew)
        {
            foreach (var distribution in pcObject.Distributions)
            {
                CBKeyValuePairCollection fieldCollection = new CBKeyValuePairCollection();

                CBObjectInfo infoObject = new CBObjectInfo()
                {
                    ObjectType = (int)CBObjectType.VendorBillPaymentDetail
                };

                // On a new payment every distribution is inserted, even one that carries an Id; on
                // an update a non-empty Id targets the existing detail.
                if (!isNew && distribution.Id != Guid.Empty)
                {
                    infoObject.ObjectId = distribution.Id.ToString();
                }

                if (distribution.IsCredit)
                {
                    infoObject.ObjectType = (int)CBObjectType.VendorBillPaymentCreditDetail;
                }

                // The parent-link field differs by detail type and so uses infoObject.ObjectType;
                // the other fields are always keyed by the payment detail type.
                int fieldId = distribution.IsCredit ? (int)VendorBillPaymentCreditDetailFieldEnum.VendorBillPaymentCreditId : (int)VendorBillPaymentDetailFieldEnum.VendorBillPaymentId;

                fieldCollection.Add(new CBKeyValuePair() { Key = MesaUtilsBase.GetFieldId(infoObject.ObjectType, fieldId), Value = pcObject.Id.ToString() });
                fieldCollection.Add(new CBKeyValuePair() { Key = MesaUtilsBase.GetFieldId((int)CBObjectType.VendorBillPaymentDetail, (int)VendorBillPaymentDetailFieldEnum.VendorBillId), Value = distribution.VendorBillId.ToString() });
                fieldCollection.Add(new CBKeyValuePair() { Key = MesaUtilsBase.GetFieldId((int)CBObjectType.VendorBillPaymentDetail, (int)VendorBillPaymentDetailFieldEnum.Amount), Value = distribution.Amount.ToString(CultureInfo.InvariantCulture) });
                fieldCollection.Add(new CBKeyValuePair() { Key = MesaUtilsBase.GetFieldId((int)CBObjectType.VendorBillPaymentDetail, (int)VendorBillPaymentDetailFieldEnum.DatePaid), Value = paymentDateToSave });
                // Each detail is sent with SkipAutoAllocation set to True, and the allocations for
                // all distributions are saved together after the loop.
                fieldCollection.Add(new CBKeyValuePair { Key = "SkipAutoAllocation", Value = "True" });

                var results = this._requestManager.SaveObject(infoObject, fieldCollection);

                // The stored id replaces the distribution's Id, so the allocation save and any
                // later update refer to the saved detail.
                distribution.Id = results.ID.ParseGuid();
                // A distribution drawn from an unallocated amount is tied to that unallocation by
                // id.
                if (distribution.VendorBillPaymentUnallocatedId.HasValue)
                {
                    _requestManager.SetUnallocatedIdForVendorBillPaymentDistribution(distribution.Id, distribution.VendorBillPaymentUnallocatedId.Value);
                }
            }
            if (pcObject.Distributions.Count() > 0)
            {
                this._requestManager.SaveVendorBillPaymentAllocations(pcObject.Distributions.ToArray());
            }
        }
        #region Check

        /// <summary>
        /// Inserts a check when checkId is empty, else updates it, and returns the stored id. Each
        /// optional link (vendor, client, transfer, vendor payment, trust transaction, refund) is
        /// sent only when it holds a non-empty Guid. Address and payable-to are sent only when
        /// non-empty.
        /// </summary>
        public Guid SaveCheck(Guid checkId, string checkDate, int accountId, decimal amount,
            Guid? vendorId = null, Guid? clientId = null, Guid? trustBankTransferId = null,
            Guid? vendorBillPaymentId = null, Guid? trustTransactionId = null, Guid? refundId = null,
            string notes = "", bool canSaveCheckNumber = true, string checknumber = "",
            string address = "", bool showOnRegister = false, string plaidTransactionId = "",
            bool? toBePrinted = null, string payableTo = null)
        {
            // Creating the field collection with the data to be updated
            CBKeyValuePairCollection fieldCollection = new CBKeyValuePairCollection();

            CBObjectInfo infoObject = new CBObjectInfo()
            {
                ObjectType = (int)CBObjectType.Check
            };
            if (checkId != Guid.Empty)
            {
                infoObject.ObjectId = checkId.ToString();
            }

            fieldCollection.Add((int)CBObjectType.Check, (int)CheckFieldEnum.CheckDate, checkDate);

            if (vendorId.HasValue && vendorId.Value != Guid.Empty)
            {
                fieldCollection.Add((int)CBObjectType.Check, (int)CheckFieldEnum.VendorId, vendorId.Value.ToString());
            }

            if (clientId.HasValue && clientId.Value != Guid.Empty)
            {
                fieldCollection.Add((int)CBObjectType.Check, (int)CheckFieldEnum.ClientId, clientId.Value.ToString());
            }

            if (trustBankTransferId.HasValue && trustBankTransferId.Value != Guid.Empty)
            {
                fieldCollection.Add((int)CBObjectType.Check, (int)CheckFieldEnum.TrustBankTransferId, trustBankTransferId.Value.ToString());
            }

            if (vendorBillPaymentId.HasValue && vendorBillPaymentId.Value != Guid.Empty)
            {
                fieldCollection.Add((int)CBObjectType.Check, (int)CheckFieldEnum.VendorBillPaymentId, vendorBillPaymentId.Value.ToString());
            }

            if (trustTransactionId.HasValue && trustTransactionId.Value != Guid.Empty)
            {
                fieldCollection.Add((int)CBObjectType.Check, (int)CheckFieldEnum.TrustTransactionId, trustTransactionId.Value.ToString());
            }

            if (refundId.HasValue && refundId.Value != Guid.Empty)
            {
                fieldCollection.Add((int)CBObjectType.Check, (int)CheckFieldEnum.RefundId, refundId.Value.ToString());
            }

            fieldCollection.Add((int)CBObjectType.Check, (int)CheckFieldEnum.CheckAccountId, accountId.ToString());

            // Null notes are stored as an empty string.
            fieldCollection.Add((int)CBObjectType.Check, (int)CheckFieldEnum.Notes, notes ?? "");

            fieldCollection.Add((int)CBObjectType.Check, (int)CheckFieldEnum.ShowOnRegister, showOnRegister.ToString());


            // When canSaveCheckNumber is false the number field is not sent at all.
            if (canSaveCheckNumber)
            {
                fieldCollection.Add((int)CBObjectType.Check, (int)CheckFieldEnum.Checknumber, checknumber);
            }

            // Without an explicit flag, a check is queued for printing when it has no number to
            // save. For example, (true, "1042") gives false, while (true, "") or
            // canSaveCheckNumber false gives true.
            if (toBePrinted == null)
            {
                toBePrinted = !canSaveCheckNumber || string.IsNullOrEmpty(checknumber);
            }

            fieldCollection.Add((int)CBObjectType.Check, (int)CheckFieldEnum.ToBePrinted, toBePrinted.ToString());

            if (!string.IsNullOrEmpty(address))
            {
                fieldCollection.Add((int)CBObjectType.Check, (int)CheckFieldEnum.CheckPayableToAddress, address);
            }

            fieldCollection.Add((int)CBObjectType.Check, (int)CheckFieldEnum.CheckPayableAmount, amount.ToString(CultureInfo.InvariantCulture));

            if (!string.IsNullOrEmpty(payableTo))
            {
                fieldCollection.Add((int)CBObjectType.Check, (int)CheckFieldEnum.CheckPayableTo, payableTo);
            }

            // This is for Plaid Integration.  PlaidTransactionId may be null for non-Plaid checks.            
            CBObjectData results = this._requestManager.SaveObject(infoObject, fieldCollection);

            // SavePlaidTransactionMatch does nothing for the default empty plaidTransactionId, so
            // non-matched checks just return the saved id.
            Guid savedCheckId = results.ID.ParseGuid();
            this.SavePlaidTransactionMatch(plaidTransactionId, savedCheckId,
                (int)CBObjectType.Check, results.Name, accountId);

            return results.ID.ParseGuid();
        }

        /// <summary>
        /// Writes only notes, check number, print flag and, when given, address and payable-to;
        /// date, amount and account are not sent. An empty CheckGuid inserts a new check with just
        /// these fields. The match call passes -999 as the account id.
        /// </summary>
        public Guid SaveReconciledCheck(CheckObjectModel checkModel, string payableTo)
        {
            CBKeyValuePairCollection fieldCollection = new CBKeyValuePairCollection();
            var checkAccountId = -999;
            CBObjectInfo infoObject = new CBObjectInfo()
            {
                ObjectType = (int)CBObjectType.Check
            };
            if (checkModel.CheckGuid != Guid.Empty)
            {
                infoObject.ObjectId = checkModel.CheckGuid.ToString();
            }

            fieldCollection.Add((int)CBObjectType.Check, (int)CheckFieldEnum.Notes, checkModel.Memo ?? "");
            fieldCollection.Add((int)CBObjectType.Check, (int)CheckFieldEnum.Checknumber, checkModel.CheckNumber);
            fieldCollection.Add((int)CBObjectType.Check, (int)CheckFieldEnum.ToBePrinted, checkModel.ToBePrinted.ToString());

            if (!string.IsNullOrEmpty(checkModel.Address))
            {
                fieldCollection.Add((int)CBObjectType.Check, (int)CheckFieldEnum.CheckPayableToAddress, checkModel.Address);
            }

            if (!string.IsNullOrEmpty(payableTo))
            {
                fieldCollection.Add((int)CBObjectType.Check, (int)CheckFieldEnum.CheckPayableTo, payableTo);
            }

            // This is for Plaid Integration.  PlaidTransactionId may be null for non-Plaid checks.            
            CBObjectData results = this._requestManager.SaveObject(infoObject, fieldCollection);

            Guid savedCheckId = results.ID.ParseGuid();
            this.SavePlaidTransactionMatch(checkModel.PlaidTransactionId, savedCheckId,
                (int)CBObjectType.Check, results.Name, checkAccountId);

            return results.ID.ParseGuid();
        }

        /// <summary>
        /// Returns false without any request when plaidTransactionId is null or empty. Otherwise it
        /// sends a match holding the one object and returns the request manager's result.
        /// </summary>
        public bool SavePlaidTransactionMatch(string plaidTransactionId, Guid objectId,
            int objectType, string objectName = "", int matchedAccountId = -999)
        {
            bool result = false;

            if (!string.IsNullOrEmpty(plaidTransactionId))
            {
                var plaidMatchModel = new PlaidMatchModel()
                {
                    PlaidTransactionId = plaidTransactionId,
                    MatchedAccountId = matchedAccountId,
                    CBObjects = new List<NameGuidType>() {
                        new NameGuidType(){
                            GuidId = objectId,
                            Type = objectType,
                            Name = objectName
                        }
                    }
                };
                result = _requestManager.AcceptPlaidTransactionMatch(plaidMatchModel);
            }
            return result;
        }

        /// <summary>
        /// Voids a check in a fixed order: listed line items first, then the linked transaction,
        /// then the check itself, then the check's linked object when it differs from that
        /// transaction.
        /// </summary>
        public void VoidCheckRecord(Guid checkId, Guid? transactionId, List<LineItemModel> lineItems = null)
        {
            if (lineItems != null)
            {
                foreach (var item in lineItems)
                {
                    List<CBKeyValuePair> lineItemFields = new List<CBKeyValuePair>();
                    // CheckAmount is reset to 0.00 only on line items whose InvoiceId fails
                    // IsGuidValid(true).
                    if (!item.InvoiceId.IsGuidValid(true))
                    {
                        lineItemFields.Add(new CBKeyValuePair()
                        {
                            Key = MesaUtilsBase.GetFieldId((int)CBObjectType.LineItem, (int)LineItemFieldEnum.CheckAmount),
                            Value = "0.00"
                        });
                    }
                    lineItemFields.Add(new CBKeyValuePair()
                    {
                        Key = MesaUtilsBase.GetFieldId((int)CBObjectType.LineItem, (int)LineItemFieldEnum.CheckId),
                        Value = "0.00"
                    });

                    _requestManager.SaveObject(new Guid(item.ID), (int)CBObjectType.LineItem, lineItemFields.ToArray());
                }
            }

            // Checking if the check is linked to a transaction
            if (transactionId != null && transactionId != Guid.Empty)
            {
                // The transaction is marked void and both credit and debit are set to 0.00.
                List<CBKeyValuePair> transactionFields = new List<CBKeyValuePair>();
                transactionFields.Add(new CBKeyValuePair()
                {
                    Key = MesaUtilsBase.GetFieldId((int)CBObjectType.Transaction, (int)TransactionFieldEnum.IsVoid),
                    Value = "true"
                });
                transactionFields.Add(new CBKeyValuePair()
                {
                    Key = MesaUtilsBase.GetFieldId((int)CBObjectType.Transaction, (int)TransactionFieldEnum.Credit),
                    Value = "0.00"
                });
                transactionFields.Add(new CBKeyValuePair()
                {
                    Key = MesaUtilsBase.GetFieldId((int)CBObjectType.Transaction, (int)TransactionFieldEnum.Debit),
                    Value = "0.00"
                });
                _requestManager.SaveObject(transactionId.Value, (int)CBObjectType.Transaction, transactionFields.ToArray());
            }

            // The check is read before it is changed so its memo survives after the prefix; e.g.
            // memo "Rent" becomes "*** VOIDED *** Rent", and a null memo gives just the prefix.
            CheckObjectModel checkModel = _requestManager.GetCheckObject(checkId);
            List<CBKeyValuePair> fieldList = new List<CBKeyValuePair>();
            fieldList.Add(new CBKeyValuePair()
            {
                Key = MesaUtilsBase.GetFieldId((int)CBObjectType.Check, (int)CheckFieldEnum.IsVoid),
                Value = "true"
            });
            fieldList.Add(new CBKeyValuePair()
            {
                Key = MesaUtilsBase.GetFieldId((int)CBObjectType.Check, (int)CheckFieldEnum.CheckPayableAmount),
                Value = "0.00"
            });
            fieldList.Add(new CBKeyValuePair()
            {
                Key = MesaUtilsBase.GetFieldId((int)CBObjectType.Check, (int)CheckFieldEnum.Notes),
                Value = string.Concat("*** VOIDED *** ", checkModel.Memo)
            });
            _requestManager.SaveObject(checkId, (int)CBObjectType.Check, fieldList.ToArray());

            // The linked object is deleted only when it is set, non-empty and not the transaction
            // voided above, which is kept.
            if (checkModel.LinkedObjectId != null)
            {
                if (checkModel.LinkedObjectId != Guid.Empty)
                {
                    if (checkModel.LinkedObjectId != transactionId)
                    {
                        _requestManager.DeleteObject(checkModel.LinkedObjectId.Value);
                    }
                }
            }
        }

        #endregion Check
    }
}
