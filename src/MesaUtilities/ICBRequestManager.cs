using System;
using System.Collections.Generic;
using MesaUtilities.InvoiceModels;
using MesaUtilities.VendorModels;

namespace MesaUtilities
{
    /// <summary>
    /// The client of the program's server: objects, settings, trust accounts and the payment
    /// records kept there. The program hands one to BillingHelper, OnlinePaymentProcessor and
    /// WordRequestManager.
    /// </summary>
    public interface ICBRequestManager
    {
        #region Objects

        /// <summary>
        /// Inserts the object when info.ObjectId is empty, else updates it, and answers its id
        /// and name.
        /// </summary>
        CBObjectData SaveObject(CBObjectInfo info, CBKeyValuePairCollection values);

        /// <summary>
        /// Updates the given fields of a stored object.
        /// </summary>
        CBObjectData SaveObject(Guid objectId, int objectType, params CBKeyValuePair[] values);

        void DeleteObject(Guid objectId);

        /// <summary>
        /// The asked fields of the asked objects; with no ObjectIds, of every object of the type.
        /// </summary>
        ObjectListResult ObjectListRequest(ObjectListRequest request);

        /// <summary>
        /// Links the object to another, e.g. a trust transaction to its matter.
        /// </summary>
        void LinkObjects(Guid objectId, bool isParent, Guid linkedObjectId);

        /// <summary>
        /// The object types of the schema that connect to the given class, e.g. the invoice types.
        /// </summary>
        List<SchemaObject> GetObjectTypeList(bool activeOnly, int connectiveObject);

        /// <summary>
        /// Objects of the type whose name holds the query ("*" for all); maxResults -1 means no
        /// limit.
        /// </summary>
        ListItem[] GetSuggestions(int objectType, string query, int maxResults, int startIndex);

        void SaveEntity<T>(T entity);

        #endregion

        #region Settings

        string GetServerSetting(string key);

        bool GetServerSettingBool(string key, bool defaultValue);

        int GetServerSettingInt(string key, int defaultValue);

        T GetServerSettings<T>();

        /// <summary>
        /// Settings kept on an object, e.g. group "PaymentProcessor", key
        /// "TorlaroTrustAccountToUse".
        /// </summary>
        string GetObjectSetting(Guid objectId, string group, string key);

        /// <summary>
        /// The object's setting, or the server's setting "group_key" when the object has none.
        /// </summary>
        string GetObjectThenSystemSetting(Guid objectId, string group, string key);

        /// <summary>
        /// Settings of an object, reading the objects it names through the given fields first.
        /// </summary>
        T GetObjectSettings<T>(Guid? objectId, int[] fieldsToLoad);

        PaymentSettings GetPaymentSettings();

        int GetStoredAccountSetting(Guid objectId, DefaultAccountSettings setting);

        int GetDefaultPrepaidAccountForObject(Guid objectId);

        #endregion

        #region Billing

        decimal GetBillableArBalance(Guid billableId);

        /// <summary>
        /// A new payment for the billable, with its open invoices.
        /// </summary>
        PaymentCredit GetNewPayment(Guid billableId, bool noDistributions);

        /// <summary>
        /// The billable's trust accounts: every account with allAccounts, else its trust
        /// (trustAccounts) or retainer accounts, with the replenishment the invoice asks for.
        /// </summary>
        List<InvoiceTrustModel> GetTrustAccountsWithCalculatedBal(Guid billableId, Guid invoiceId, bool allAccounts, bool trustAccounts);

        void GetTrustTransactionAccounts(Guid transactionId, out int accountId, out int liabilityAccountId);

        CheckObjectModel GetCheckObject(Guid checkId);

        void SavePaymentDistributionAllocations(PaymentCreditDistribution[] distributions);

        void SetUnallocatedIdForBillingPaymentDistribution(Guid distributionId, Guid paymentUnallocatedId);

        PaymentUnallocated[] GetPaymentsUnallocated(Guid? paymentId, Guid? clientId, Guid? matterId);

        void SavePaymentsUnallocated(List<PaymentUnallocated> paymentsUnallocated, bool deleteMissing, bool saveTransactions);

        void DeletePaymentUnallocated(Guid paymentUnallocatedId);

        bool ValidateVendorBillAutoAllocations(VendorBillPaymentDistribution[] distributions);

        void SaveVendorBillPaymentAllocations(VendorBillPaymentDistribution[] distributions);

        void SetUnallocatedIdForVendorBillPaymentDistribution(Guid distributionId, Guid vendorBillPaymentUnallocatedId);

        VendorBillPaymentUnallocated[] GetVendorBillPaymentsUnallocated(Guid? paymentId, Guid? vendorId);

        void SaveVendorBillPaymentsUnallocated(List<VendorBillPaymentUnallocated> paymentsUnallocated, bool deleteMissing);

        void DeleteVendorBillPaymentUnallocated(Guid vendorBillPaymentUnallocatedId);

        bool AcceptPlaidTransactionMatch(PlaidMatchModel match);

        void QuickbooksAdd(int objectType, Guid objectId, string notes);

        #endregion
    }
}
