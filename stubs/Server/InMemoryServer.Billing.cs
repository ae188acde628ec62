// Stand-in for the program's server behind ICBRequestManager (see InMemoryServer.cs): its billing
// part. Invoices and vendor bills are stored objects whose balance reads net of what is allocated
// to them; allocations, unallocated rows, bank-feed matches and QuickBooks sends are kept.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MesaUtilities;
using MesaUtilities.InvoiceModels;
using MesaUtilities.VendorModels;

namespace ServerStandIn
{
    public partial class InMemoryServer
    {
        /// <summary>
        /// The balance field of invoices and vendor bills; it reads net of what is allocated.
        /// </summary>
        public const int BalanceField = (int)InvoiceLookupType.Balance;

        /// <summary>
        /// The issue date of an invoice, a field of the server's that the program reads through
        /// GetNewPayment only.
        /// </summary>
        public const int IssueDateField = 1003;

        #region What it holds

        /// <summary>
        /// Saved allocations by distribution id.
        /// </summary>
        public Dictionary<Guid, PaymentCreditDistribution> Allocations { get; } = new Dictionary<Guid, PaymentCreditDistribution>();

        public Dictionary<Guid, VendorBillPaymentDistribution> VendorBillAllocations { get; } = new Dictionary<Guid, VendorBillPaymentDistribution>();

        public Dictionary<Guid, PaymentUnallocated> PaymentsUnallocated { get; } = new Dictionary<Guid, PaymentUnallocated>();

        public Dictionary<Guid, VendorBillPaymentUnallocated> VendorBillPaymentsUnallocated { get; } = new Dictionary<Guid, VendorBillPaymentUnallocated>();

        /// <summary>
        /// The unallocated row set on each distribution, by distribution id.
        /// </summary>
        public Dictionary<Guid, Guid> UnallocatedIdsOfDistributions { get; } = new Dictionary<Guid, Guid>();

        /// <summary>
        /// Trust and retainer accounts by billable, with the replenishment each asks for.
        /// </summary>
        public Dictionary<Guid, List<InvoiceTrustModel>> TrustAccounts { get; } = new Dictionary<Guid, List<InvoiceTrustModel>>();

        /// <summary>
        /// The prepaid account of an object, by object id.
        /// </summary>
        public Dictionary<Guid, int> DefaultPrepaidAccounts { get; } = new Dictionary<Guid, int>();

        public List<PlaidMatchModel> PlaidMatches { get; } = new List<PlaidMatchModel>();

        /// <summary>
        /// Objects sent to QuickBooks: type, id and notes.
        /// </summary>
        public List<Tuple<int, Guid, string>> QuickbooksSends { get; } = new List<Tuple<int, Guid, string>>();

        #endregion

        #region Seeding

        /// <summary>
        /// Stores an invoice of the billable; the billable goes in the field the server setting
        /// "InvoiceBillableLookup" names.
        /// </summary>
        public Guid AddInvoice(string name, Guid billableId, decimal balance, bool posted, DateTime issueDate)
        {
            int invoiceType = (int)ConnectiveObject.Invoice;
            return AddObject(invoiceType, name,
                new CBKeyValuePair(invoiceType.GetFieldId(GetServerSettingInt("InvoiceBillableLookup", -1)), billableId.ToString()),
                new CBKeyValuePair(invoiceType.GetFieldId(BalanceField), balance.ToString(CultureInfo.InvariantCulture)),
                new CBKeyValuePair(invoiceType.GetFieldId((int)InvoiceLookupType.Posted), posted.ToString()),
                new CBKeyValuePair(invoiceType.GetFieldId(IssueDateField), issueDate.ToIsoString()));
        }

        public Guid AddVendorBill(string name, Guid vendorId, decimal balance)
        {
            int billType = (int)CBObjectType.VendorBill;
            return AddObject(billType, name,
                new CBKeyValuePair(billType.GetFieldId((int)VendorBillPaymentFieldEnum.VendorId), vendorId.ToString()),
                new CBKeyValuePair(billType.GetFieldId(BalanceField), balance.ToString(CultureInfo.InvariantCulture)));
        }

        #endregion

        #region Billing

        public decimal GetBillableArBalance(Guid billableId)
        {
            return OpenInvoices(billableId).Sum(x => OpenBalance(x));
        }

        /// <summary>
        /// A payment of the billable dated today, with its open invoices oldest first.
        /// </summary>
        public PaymentCredit GetNewPayment(Guid billableId, bool noDistributions)
        {
            return new PaymentCredit
            {
                BillableObjectId = billableId,
                DateReceived = DateTime.Today,
                Invoices = OpenInvoices(billableId).Select(x => new PaymentInvoice
                {
                    Id = x.Id,
                    IssueDate = MesaUtilsBase.ParseDate(x.Get(IssueDateField)),
                    AmountBalance = OpenBalance(x),
                    IsPosted = MesaUtilsBase.ParseBoolean(x.Get((int)InvoiceLookupType.Posted), false)
                }).ToList()
            };
        }

        public List<InvoiceTrustModel> GetTrustAccountsWithCalculatedBal(Guid billableId, Guid invoiceId, bool allAccounts, bool trustAccounts)
        {
            List<InvoiceTrustModel> accounts;
            if (!TrustAccounts.TryGetValue(billableId, out accounts))
            {
                return new List<InvoiceTrustModel>();
            }
            return accounts.Where(x => allAccounts || x.IsRetainer != trustAccounts).ToList();
        }

        public void GetTrustTransactionAccounts(Guid transactionId, out int accountId, out int liabilityAccountId)
        {
            StoredObject transaction = FindObject(transactionId);
            accountId = MesaUtilsBase.ParseInteger(transaction.Get((int)GlEntryTransactionTypeFields.TrustAccountId), 0);
            liabilityAccountId = MesaUtilsBase.ParseInteger(transaction.Get((int)GlEntryTransactionTypeFields.LiabilityAccountId), 0);
        }

        /// <summary>
        /// The stored check; its linked object is the first of its trust transaction, vendor bill
        /// payment, refund and trust bank transfer that is set.
        /// </summary>
        public CheckObjectModel GetCheckObject(Guid checkId)
        {
            StoredObject check = FindObject(checkId);
            Guid linkedId = new[] { CheckFieldEnum.TrustTransactionId, CheckFieldEnum.VendorBillPaymentId, CheckFieldEnum.RefundId, CheckFieldEnum.TrustBankTransferId }
                .Select(x => check.Get((int)x).ParseGuid())
                .FirstOrDefault(x => x != Guid.Empty);
            return new CheckObjectModel
            {
                CheckGuid = check.Id,
                CheckNumber = check.Get((int)CheckFieldEnum.Checknumber),
                Memo = check.Get((int)CheckFieldEnum.Notes),
                Address = check.Get((int)CheckFieldEnum.CheckPayableToAddress),
                ToBePrinted = MesaUtilsBase.ParseBoolean(check.Get((int)CheckFieldEnum.ToBePrinted), false),
                PlaidTransactionId = PlaidMatches.Where(x => x.CBObjects.Any(o => o.GuidId == checkId)).Select(x => x.PlaidTransactionId).FirstOrDefault(),
                LinkedObjectId = linkedId == Guid.Empty ? (Guid?)null : linkedId
            };
        }

        public void SavePaymentDistributionAllocations(PaymentCreditDistribution[] distributions)
        {
            foreach (PaymentCreditDistribution distribution in distributions)
            {
                Allocations[distribution.Id] = distribution;
            }
        }

        public void SetUnallocatedIdForBillingPaymentDistribution(Guid distributionId, Guid paymentUnallocatedId)
        {
            UnallocatedIdsOfDistributions[distributionId] = paymentUnallocatedId;
        }

        /// <summary>
        /// The rows of the payment, of the matter, and of payments that name the client.
        /// </summary>
        public PaymentUnallocated[] GetPaymentsUnallocated(Guid? paymentId, Guid? clientId, Guid? matterId)
        {
            return PaymentsUnallocated.Values
                .Where(x => x.PaymentId == paymentId || x.TrustMatterId == matterId || (clientId.HasValue && NamesObject(x.PaymentId, clientId.Value)))
                .ToArray();
        }

        /// <summary>
        /// Stores the rows, giving new ones an id; deleteMissing removes the other stored rows of
        /// their payments. The trust transactions of the rows are saved by the caller.
        /// </summary>
        public void SavePaymentsUnallocated(List<PaymentUnallocated> paymentsUnallocated, bool deleteMissing, bool saveTransactions)
        {
            SaveRows(PaymentsUnallocated, paymentsUnallocated, deleteMissing, x => x.PaymentId, x => x.Id = x.Id == Guid.Empty ? Guid.NewGuid() : x.Id);
        }

        public void DeletePaymentUnallocated(Guid paymentUnallocatedId)
        {
            PaymentsUnallocated.Remove(paymentUnallocatedId);
        }

        /// <summary>
        /// True when each bill is stored and its open balance covers what the distributions apply
        /// to it.
        /// </summary>
        public bool ValidateVendorBillAutoAllocations(VendorBillPaymentDistribution[] distributions)
        {
            return distributions.GroupBy(x => x.VendorBillId).All(bill => Objects.ContainsKey(bill.Key)
                && bill.Sum(x => x.Amount) <= OpenBalance(Objects[bill.Key]) + bill.Where(x => VendorBillAllocations.ContainsKey(x.Id)).Sum(x => VendorBillAllocations[x.Id].Amount));
        }

        public void SaveVendorBillPaymentAllocations(VendorBillPaymentDistribution[] distributions)
        {
            foreach (VendorBillPaymentDistribution distribution in distributions)
            {
                VendorBillAllocations[distribution.Id] = distribution;
            }
        }

        public void SetUnallocatedIdForVendorBillPaymentDistribution(Guid distributionId, Guid vendorBillPaymentUnallocatedId)
        {
            UnallocatedIdsOfDistributions[distributionId] = vendorBillPaymentUnallocatedId;
        }

        /// <summary>
        /// The rows of the payment, and of payments that name the vendor.
        /// </summary>
        public VendorBillPaymentUnallocated[] GetVendorBillPaymentsUnallocated(Guid? paymentId, Guid? vendorId)
        {
            return VendorBillPaymentsUnallocated.Values
                .Where(x => x.PaymentId == paymentId || (vendorId.HasValue && NamesObject(x.PaymentId, vendorId.Value)))
                .ToArray();
        }

        /// <summary>
        /// Stores the rows as SavePaymentsUnallocated does.
        /// </summary>
        public void SaveVendorBillPaymentsUnallocated(List<VendorBillPaymentUnallocated> paymentsUnallocated, bool deleteMissing)
        {
            SaveRows(VendorBillPaymentsUnallocated, paymentsUnallocated, deleteMissing, x => x.PaymentId, x => x.Id = x.Id == Guid.Empty ? Guid.NewGuid() : x.Id);
        }

        public void DeleteVendorBillPaymentUnallocated(Guid vendorBillPaymentUnallocatedId)
        {
            VendorBillPaymentsUnallocated.Remove(vendorBillPaymentUnallocatedId);
        }

        public int GetDefaultPrepaidAccountForObject(Guid objectId)
        {
            int accountId;
            return DefaultPrepaidAccounts.TryGetValue(objectId, out accountId) ? accountId : 0;
        }

        public bool AcceptPlaidTransactionMatch(PlaidMatchModel match)
        {
            PlaidMatches.Add(match);
            return true;
        }

        public void QuickbooksAdd(int objectType, Guid objectId, string notes)
        {
            QuickbooksSends.Add(Tuple.Create(objectType, objectId, notes));
        }

        /// <summary>
        /// The stored invoices of the billable with an open balance, oldest first.
        /// </summary>
        private IEnumerable<StoredObject> OpenInvoices(Guid billableId)
        {
            int billableField = GetServerSettingInt("InvoiceBillableLookup", -1);
            return Objects.Values
                .Where(x => x.ObjectType == (int)ConnectiveObject.Invoice && x.Get(billableField).ParseGuid() == billableId && OpenBalance(x) > 0)
                .OrderBy(x => MesaUtilsBase.ParseDate(x.Get(IssueDateField)))
                .ToList();
        }

        /// <summary>
        /// The stored balance of an invoice or bill less what is allocated to it.
        /// </summary>
        private decimal OpenBalance(StoredObject bill)
        {
            decimal allocated = Allocations.Values.Where(x => x.InvoiceId == bill.Id).Sum(x => x.Amount)
                + VendorBillAllocations.Values.Where(x => x.VendorBillId == bill.Id).Sum(x => x.Amount);
            return MesaUtilsBase.ParseDecimal(bill.Get(BalanceField), 0) - allocated;
        }

        /// <summary>
        /// Stores the rows under their ids (keepId gives a new row one); deleteMissing first
        /// removes the stored rows of their payments.
        /// </summary>
        private static void SaveRows<T>(Dictionary<Guid, T> stored, List<T> rows, bool deleteMissing, Func<T, Guid> paymentIdOf, Func<T, Guid> keepId)
        {
            if (deleteMissing)
            {
                foreach (Guid id in stored.Where(x => rows.Any(r => paymentIdOf(r) == paymentIdOf(x.Value))).Select(x => x.Key).ToList())
                {
                    stored.Remove(id);
                }
            }
            foreach (T row in rows)
            {
                stored[keepId(row)] = row;
            }
        }

        private bool NamesObject(Guid objectId, Guid namedId)
        {
            StoredObject stored;
            return Objects.TryGetValue(objectId, out stored) && stored.Values.ContainsValue(namedId.ToString());
        }

        #endregion
    }
}
