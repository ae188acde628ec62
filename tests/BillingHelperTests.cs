/*
 * Exercises BillingHelper against an InMemoryServer that Seed fills, then checks each result by
 * reading stored objects, field values, allocations, links and Plaid matches back from that
 * server. xUnit builds a new instance of this class for every test, so each test starts from the
 * seeded objects only. NewDeposit builds a matter deposit that tests turn into credits, trust
 * deposits or edits, and Save stores it and fails the test on any error text. The constants below
 * are the object types and field ids that Seed registers as settings, and the assertions read
 * fields by these same ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domain.GalreTec;
using MesaUtilities;
using MesaUtilities.VendorModels;
using ServerStandIn;
using Xunit;

namespace Tests
{
    /// <summary>
    /// BillingHelper's jobs through the server stand-in, on a client, a matter billed to it and two
    /// open invoices of the matter.
    /// </summary>
    public class BillingHelperTests
    {
        /// <summary>
        /// Field wiring set up by Seed: deposits keep their matter in field 30 and credits in field
        /// 31, matters keep their client in field 40, and invoices keep their matter in field 50.
        /// </summary>
        private const int ClientType = 5;
        private const int MatterType = 6;
        private const int DepositMatterField = 30;
        private const int CreditMatterField = 31;
        private const int MatterClientField = 40;
        private const int InvoiceMatterField = 50;

        /// <summary>
        /// The field initializer runs before the constructor, so Seed can fill this server before
        /// the helper is built over it.
        /// </summary>
        private readonly InMemoryServer _server = new InMemoryServer();
        private readonly BillingHelper _helper;
        private readonly Guid _clientId;
        private readonly Guid _matterId;
        private readonly Guid _invoice1;
        private readonly Guid _invoice2;

        public BillingHelperTests()
        {
            Seed(_server, out _clientId, out _matterId, out _invoice1, out _invoice2);
            // The helper is given the seeded server, so every helper call in a test reads and
            // writes the same objects the assertions inspect.
            _helper = new BillingHelper(_server);
        }

        /// <summary>
        /// The payment settings, a client, a matter billed to it and its invoices of 250 and 400.
        /// </summary>
        internal static void Seed(InMemoryServer server, out Guid clientId, out Guid matterId, out Guid invoice1, out Guid invoice2)
        {
            // These lookups name the matter field that holds the client and the invoice field that
            // holds the matter; the first deposit test depends on the client lookup to find the
            // client from the matter alone.
            server.SetServerSetting("BillableClientLookup", MatterClientField);
            server.SetServerSetting("InvoiceBillableLookup", InvoiceMatterField);
            // Deposit and credit objects link to the matter through different fields, which is why
            // the deposit and credit tests read DepositMatterField and CreditMatterField
            // respectively.
            server.SetSettings(new PaymentSettings
            {
                ClientEnabled = true,
                ClientObjectType = ClientType,
                BillableObjectEnabled = true,
                BillableObjectType = MatterType,
                BillableObjectFieldId = DepositMatterField,
                CreditBillableObjectFieldId = CreditMatterField
            });
            clientId = server.AddObject(ClientType, "Smith & Co");
            // GetFieldId maps the plain field number to the id used for the matter type, and the
            // client link is stored as the Guid's string form.
            matterId = server.AddObject(MatterType, "Smith v. Jones", new CBKeyValuePair(MatterType.GetFieldId(MatterClientField), clientId.ToString()));
            // The two invoices total 650, the matter's starting AR balance: applying 300 leaves
            // 350, and a 50 credit leaves 600.
            invoice1 = server.AddInvoice("INV-1", matterId, 250, true, new DateTime(2026, 10, 1));
            invoice2 = server.AddInvoice("INV-2", matterId, 400, true, new DateTime(2026, 11, 1));
        }

        /// <summary>
        /// Builds an unsaved deposit on the matter with account 7 and no client, so saving it makes
        /// the helper read the client from the matter; tests change flags and ids before saving.
        /// </summary>
        private PaymentCredit NewDeposit(decimal amount, params PaymentCreditDistribution[] distributions)
        {
            return new PaymentCredit
            {
                BillableObjectId = _matterId,
                DateReceived = new DateTime(2026, 12, 1),
                Amount = amount,
                AccountId = 7,
                PaymentCreditType = "Check",
                ReferenceNumber = "1052",
                Notes = "December",
                Distributions = distributions.ToList()
            };
        }

        /// <summary>
        /// Starts with a null error and fails the test if SavePaymentCredit sets one; the returned
        /// id is the key the stored object has in _server.Objects.
        /// </summary>
        private Guid Save(PaymentCredit payment)
        {
            string error = null;
            Guid id = _helper.SavePaymentCredit(payment, ref error);
            Assert.Null(error);
            return id;
        }

        /// <summary>
        /// Counts every stored object of the type, including any created by Seed, so assertions on
        /// types Seed also creates would include those objects.
        /// </summary>
        private List<StoredObject> Stored(int objectType)
        {
            return _server.Objects.Values.Where(x => x.ObjectType == objectType).ToList();
        }

        #region Payments and credits

        [Fact]
        public void ANewDepositIsSavedWithItsDistributionsAndPaysTheInvoices()
        {
            // 250 pays the first invoice in full and 50 goes to the second, leaving 350 of its 400
            // open; the matter balance drops from 650 to 350.
            Guid id = Save(NewDeposit(300,
                new PaymentCreditDistribution { InvoiceId = _invoice1, Amount = 250 },
                new PaymentCreditDistribution { InvoiceId = _invoice2, Amount = 50 }));

            Assert.Equal((int)CBObjectTypes.DepositObject, _server.Objects[id].ObjectType);
            Assert.Equal("300", _server.Value(id, (int)DepositTypeFields.Amount));
            Assert.Equal("7", _server.Value(id, (int)DepositTypeFields.AccountId));
            Assert.Equal(_matterId.ToString(), _server.Value(id, DepositMatterField));
            // No client was given: it is read from the matter.
            Assert.Equal(_clientId.ToString(), _server.Value(id, (int)CBFieldList.DepositObjectAssociationIdField));
            List<StoredObject> distributions = Stored((int)CBObjectTypes.PaymentDistributionType);
            Assert.Equal(2, distributions.Count);
            Assert.All(distributions, x => Assert.Equal(id.ToString(), x.Get((int)PaymentDistributionTypeFields.PaymentId)));
            // One allocation is recorded per distribution.
            Assert.Equal(2, _server.Allocations.Count);
            Assert.Equal(350, _server.GetBillableArBalance(_matterId));
            // Only the partly paid second invoice is still offered for a new payment.
            Assert.Single(_server.GetNewPayment(_matterId, false).Invoices);
        }

        [Fact]
        public void ACreditIsSavedWithCreditedDistributionsAndNoAccount()
        {
            PaymentCredit credit = NewDeposit(50, new PaymentCreditDistribution { IsCredit = true, InvoiceId = _invoice2, Amount = 50 });
            // IsCredit makes the helper store a CreditObject linked through CreditMatterField, and
            // the client is given here instead of being read from the matter.
            credit.IsCredit = true;
            credit.ClientId = _clientId;

            Guid id = Save(credit);

            Assert.Equal((int)CBObjectTypes.CreditObject, _server.Objects[id].ObjectType);
            Assert.Equal(_matterId.ToString(), _server.Value(id, CreditMatterField));
            // NewDeposit set AccountId 7, yet the credit stores no account value.
            Assert.Null(_server.Value(id, (int)DepositTypeFields.AccountId));
            // Credit distributions are stored as a separate object type that carries the amount
            // applied and the matter id.
            StoredObject distribution = Assert.Single(Stored((int)CBObjectTypes.CreditedPaymentDistributionType));
            Assert.Equal("50", distribution.Get((int)CreditedPaymentDistributionTypeFields.AmountApplied));
            Assert.Equal(_matterId.ToString(), distribution.Get((int)CreditedPaymentDistributionTypeFields.BillableId));
            // The 50 credit lowers the balance from 650 to 600.
            Assert.Equal(600, _server.GetBillableArBalance(_matterId));
        }

        [Fact]
        public void ATrustDepositSavesItsTransactionAndKeepsItsId()
        {
            PaymentCredit trust = NewDeposit(500);
            trust.PaymentCreditTypeCategory = PaymentTypeCategories.Trust;
            trust.TrustAccountId = 12;
            // Only the retainer deposit sets IsRetainerAccount and a liability account, so the two
            // transactions differ in those fields.
            PaymentCredit retainer = NewDeposit(80);
            retainer.PaymentCreditTypeCategory = PaymentTypeCategories.Trust;
            retainer.IsRetainerAccount = true;
            retainer.TrustAccountId = 14;
            retainer.LiabilityAccountId = 15;

            Guid trustId = Save(trust);
            Guid retainerId = Save(retainer);

            // Saving writes the new transaction's id both into the deposit's TransactionId field
            // and back onto the PaymentCredit object, and this line checks that the two agree.
            Guid transactionId = _server.Value(trustId, (int)DepositTypeFields.TransactionId).ParseGuid();
            Assert.Equal(trust.TransactionId, transactionId);
            Assert.Equal("Deposit", _server.Value(transactionId, (int)GlEntryTransactionTypeFields.TransactionType));
            Assert.Equal("500", _server.Value(transactionId, (int)GlEntryTransactionTypeFields.Credit));
            Assert.Equal("12", _server.Value(transactionId, (int)GlEntryTransactionTypeFields.TrustAccountId));
            Assert.Equal(trustId.ToString(), _server.Value(transactionId, (int)GlEntryTransactionTypeFields.PaymentId));
            // Booleans are stored as their ToString text, "False" or "True".
            Assert.Equal("False", _server.Value(transactionId, (int)GlEntryTransactionTypeFields.IsRetainer));
            Guid retainerTransactionId = _server.Value(retainerId, (int)DepositTypeFields.TransactionId).ParseGuid();
            Assert.Equal("True", _server.Value(retainerTransactionId, (int)GlEntryTransactionTypeFields.IsRetainer));
            Assert.Equal("15", _server.Value(retainerTransactionId, (int)GlEntryTransactionTypeFields.LiabilityAccountId));
        }

        [Fact]
        public void AnEditRewritesTheDepositButAReconciledOneOnlyItsNotesAndReference()
        {
            PaymentCredit payment = NewDeposit(300, new PaymentCreditDistribution { InvoiceId = _invoice1, Amount = 250 });
            Guid id = Save(payment);
            // An extra object is created only so the second save can be shown deleting the ids
            // listed in ToBeDeleted.
            Guid unwanted = _server.AddObject(MatterType, "to delete");

            payment.Amount = 260;
            payment.ToBeDeleted = new List<Guid> { unwanted };
            Save(payment);
            // Once IsReconciled is set, the save keeps the stored amount of 260 and ignores 255,
            // while the new notes are still written.
            payment.IsReconciled = true;
            payment.Amount = 255;
            payment.Notes = "Reconciled";
            Save(payment);

            Assert.False(_server.Objects.ContainsKey(unwanted));
            Assert.Equal("260", _server.Value(id, (int)DepositTypeFields.Amount));
            Assert.Equal("Reconciled", _server.Value(id, (int)DepositTypeFields.Notes));
            // Saving the same PaymentCredit three times still leaves a single distribution object,
            // so re-saving does not add copies.
            Assert.Single(Stored((int)CBObjectTypes.PaymentDistributionType));
        }

        [Fact]
        public void UnallocatedRowsAreSavedWithTheirTrustAndRetainerTransactions()
        {
            Guid prepaidObject = _server.AddObject(MatterType, "Prepaid");
            // The prepaid object's default account 33 is what GetPaymentsUnallocated reports for
            // its row, since that row was given no AccountId.
            _server.DefaultPrepaidAccounts[prepaidObject] = 33;
            // Unallocated rows are told apart by the enum's description text, which is stored in
            // ObjectType.
            string retainerBalance = PaymentUnallocatedObjectType.MatterRetainerBalance.GetEnumDescription();
            string trustBalance = PaymentUnallocatedObjectType.TrustBalance.GetEnumDescription();
            // 400 splits into 100 applied to the first invoice, 200 to the retainer, 50 to trust
            // and 50 to the prepaid object, so nothing is left over.
            PaymentCredit payment = NewDeposit(400, new PaymentCreditDistribution { InvoiceId = _invoice1, Amount = 100 });
            payment.PaymentsUnallocated.Add(new PaymentUnallocated { ObjectType = retainerBalance, Amount = 200, TrustMatterId = _matterId, AccountId = 20, LiabilityAccountId = 21 });
            payment.PaymentsUnallocated.Add(new PaymentUnallocated { ObjectType = trustBalance, Amount = 50, TrustMatterId = _matterId, AccountId = 12 });
            payment.PaymentsUnallocated.Add(new PaymentUnallocated { ObjectType = "Prepaid", Amount = 50, ObjectId = prepaidObject });

            Guid id = Save(payment);

            PaymentUnallocated[] rows = _helper.GetPaymentsUnallocated(id);
            Assert.Equal(3, rows.Length);
            // For the retainer and trust rows, the stored row's ObjectId is the id of the
            // transaction created for that row.
            Guid retainerTransaction = rows.Single(x => x.ObjectType == retainerBalance).ObjectId.Value;
            Assert.Equal("True", _server.Value(retainerTransaction, (int)GlEntryTransactionTypeFields.IsRetainer));
            Assert.Equal("21", _server.Value(retainerTransaction, (int)GlEntryTransactionTypeFields.LiabilityAccountId));
            Assert.Equal("Unapplied payment fully applied to retainer", _server.Value(retainerTransaction, (int)GlEntryTransactionTypeFields.Notes));
            Guid trustTransaction = rows.Single(x => x.ObjectType == trustBalance).ObjectId.Value;
            Assert.Equal("False", _server.Value(trustTransaction, (int)GlEntryTransactionTypeFields.IsRetainer));
            Assert.Equal("Unapplied payment fully applied to trust", _server.Value(trustTransaction, (int)GlEntryTransactionTypeFields.Notes));
            // The trust transaction is linked to the matter.
            Assert.Contains(Tuple.Create(trustTransaction, true, _matterId), _server.Links);
            Assert.Equal(33, rows.Single(x => x.ObjectType == "Prepaid").AccountId);
            // Queried by matter instead of by payment, two of the three rows come back; only the
            // retainer and trust rows were given the matter as TrustMatterId.
            Assert.Equal(2, _helper.GetPaymentsUnallocated(null, matterId: _matterId).Length);
        }

        [Fact]
        public void APaymentThatAppliesMoreThanItsAmountIsRefused()
        {
            string error = null;
            // The distribution of 150 exceeds the payment of 100, so the helper returns Guid.Empty
            // with the formatted error and stores no deposit.
            Guid id = _helper.SavePaymentCredit(NewDeposit(100, new PaymentCreditDistribution { InvoiceId = _invoice1, Amount = 150 }), ref error);

            Assert.Equal(Guid.Empty, id);
            Assert.Equal("The amount applied (150.00) exceeds the amount of the payment (100.00).", error);
            Assert.Empty(Stored((int)CBObjectTypes.DepositObject));

            // From the payment processor the payment is saved, and the balance check then throws.
            Exception thrown = Assert.Throws<Exception>(() => _helper.SavePaymentCredit(NewDeposit(100, new PaymentCreditDistribution { InvoiceId = _invoice1, Amount = 150 }), ref error, fromPaymentProcessor: true));
            // Assert.Throws matches the exact exception type, so the helper must throw Exception
            // itself and not a subclass.
            Assert.Contains("negative balance", thrown.Message);
        }

        #endregion

        #region Vendor bill payments

        [Fact]
        public void AVendorBillPaymentIsSavedWithDetailsUnallocatedRowAndCheck()
        {
            Guid vendorId = _server.AddObject(ClientType, "Office Lease LLC");
            Guid bill1 = _server.AddVendorBill("BILL-1", vendorId, 300);
            Guid bill2 = _server.AddVendorBill("BILL-2", vendorId, 200);
            Guid prepaidObject = _server.AddObject(MatterType, "Prepaid rent");
            _server.DefaultPrepaidAccounts[prepaidObject] = 44;
            // 450 is made up of 300 and 100 to the two bills plus 50 unallocated to the prepaid
            // object.
            VendorBillPayment payment = new VendorBillPayment
            {
                VendorId = vendorId,
                AccountId = 40,
                HasBankAccount = true,
                ReferenceNumber = "2001",
                VendorBillPaymentType = VendorBillPaymentType.Check.ToString(),
                DateReceived = new DateTime(2026, 12, 2),
                Amount = 450,
                Notes = "Rent",
                Distributions = { new VendorBillPaymentDistribution { VendorBillId = bill1, Amount = 300 }, new VendorBillPaymentDistribution { VendorBillId = bill2, Amount = 100 } },
                VendorBillPaymentsUnallocated = { new VendorBillPaymentUnallocated { Amount = 50, ObjectId = prepaidObject } }
            };
            string error = null;

            _helper.SaveVendorBillPayment(payment, ref error);

            // SaveVendorBillPayment fills payment.Id and payment.CheckId on the object passed in,
            // and the assertions read both from it.
            Assert.Equal(vendorId.ToString(), _server.Value(payment.Id, (int)VendorBillPaymentFieldEnum.VendorId));
            Assert.Equal(2, Stored((int)CBObjectType.VendorBillPaymentDetail).Count(x => x.Get((int)VendorBillPaymentDetailFieldEnum.VendorBillPaymentId) == payment.Id.ToString()));
            Assert.Equal(2, _server.VendorBillAllocations.Count);
            // The first bill was paid its full 300, so the server refuses even one more unit
            // allocated to it.
            Assert.False(_server.ValidateVendorBillAutoAllocations(new[] { new VendorBillPaymentDistribution { VendorBillId = bill1, Amount = 1 } }));
            Assert.Equal(payment.CheckId.ToString(), _server.Value(payment.Id, (int)VendorBillPaymentFieldEnum.CheckId));
            // The payment and its check each store the other's id.
            Assert.Equal(payment.Id.ToString(), _server.Value(payment.CheckId, (int)CheckFieldEnum.VendorBillPaymentId));
            Assert.Equal("2001", _server.Value(payment.CheckId, (int)CheckFieldEnum.Checknumber));
            // The check carries the whole payment amount, 450, not just the part applied to bills.
            Assert.Equal("450", _server.Value(payment.CheckId, (int)CheckFieldEnum.CheckPayableAmount));
            VendorBillPaymentUnallocated row = Assert.Single(_helper.GetVendorbillPaymentsUnallocated(payment.Id));
            // The unallocated row reports the prepaid object's default account, 44.
            Assert.Equal(44, row.AccountId);
            // With a null payment id, the rows are looked up by vendor instead.
            Assert.Single(_helper.GetVendorbillPaymentsUnallocated(null, vendorId));
        }

        [Fact]
        public void AVendorBillPaymentTheServerCannotAllocateIsRefusedBeforeAnySave()
        {
            Guid vendorId = _server.AddObject(ClientType, "Office Lease LLC");
            Guid bill = _server.AddVendorBill("BILL-1", vendorId, 300);
            // 350 is applied to a bill of 300; unlike the payment-processor deposit, this save
            // throws before anything is stored.
            VendorBillPayment payment = new VendorBillPayment { VendorId = vendorId, Amount = 350, Distributions = { new VendorBillPaymentDistribution { VendorBillId = bill, Amount = 350 } } };
            string error = null;

            Exception thrown = Assert.Throws<Exception>(() => _helper.SaveVendorBillPayment(payment, ref error));

            Assert.Contains("unable to fully allocate the amount of this payment", thrown.Message);
            Assert.Empty(Stored((int)CBObjectType.VendorBillPayment));
        }

        #endregion

        #region Checks

        [Fact]
        public void ACheckIsPrintedWhenItHasNoNumberAndItsBankMatchIsKept()
        {
            // The date is passed as text; a check given a number is not marked for printing, and a
            // Plaid transaction id records a bank match.
            Guid numbered = _helper.SaveCheck(Guid.Empty, "2026-12-03", 40, 125.5m, clientId: _clientId, notes: "Refund", checknumber: "1052", plaidTransactionId: "plaid-1");
            Guid unnumbered = _helper.SaveCheck(Guid.Empty, "2026-12-03", 40, 20m);

            Assert.Equal("125.5", _server.Value(numbered, (int)CheckFieldEnum.CheckPayableAmount));
            Assert.Equal(_clientId.ToString(), _server.Value(numbered, (int)CheckFieldEnum.ClientId));
            Assert.Equal("False", _server.Value(numbered, (int)CheckFieldEnum.ToBePrinted));
            Assert.Equal("True", _server.Value(unnumbered, (int)CheckFieldEnum.ToBePrinted));
            // Only the check saved with a Plaid id gets a match, recorded against the check's
            // account 40 and pointing at the check's Guid.
            PlaidMatchModel match = Assert.Single(_server.PlaidMatches);
            Assert.Equal(40, match.MatchedAccountId);
            Assert.Equal(numbered, match.CBObjects[0].GuidId);
            // An empty Plaid id makes the call return false and adds no match.
            Assert.False(_helper.SavePlaidTransactionMatch("", numbered, (int)CBObjectType.Check));
            Assert.Single(_server.PlaidMatches);
        }

        [Fact]
        public void AReconciledCheckKeepsItsDateAndAmount()
        {
            Guid checkId = _helper.SaveCheck(Guid.Empty, "2026-12-03", 40, 125m, checknumber: "1052");

            // The reconciled save takes the number, memo, Plaid id and payee name from its
            // arguments; the check's date and amount keep the values from the first save.
            _helper.SaveReconciledCheck(new CheckObjectModel { CheckGuid = checkId, CheckNumber = "1053", Memo = "Corrected", PlaidTransactionId = "plaid-2" }, "Smith & Co");

            Assert.Equal("1053", _server.Value(checkId, (int)CheckFieldEnum.Checknumber));
            Assert.Equal("Smith & Co", _server.Value(checkId, (int)CheckFieldEnum.CheckPayableTo));
            Assert.Equal("125", _server.Value(checkId, (int)CheckFieldEnum.CheckPayableAmount));
            Assert.Equal("2026-12-03", _server.Value(checkId, (int)CheckFieldEnum.CheckDate));
            // The match for a reconciled check is stored with account -999, not the check's
            // account 40.
            Assert.Equal(-999, Assert.Single(_server.PlaidMatches).MatchedAccountId);
        }

        [Fact]
        public void ATrustDistributionGetsACheckOnItsAccountAndADepositKeepsItsCheck()
        {
            AccountTransaction distribution = new AccountTransaction { TransactionType = TrustTransactionTypes.OperatingDistribution.GetEnumDescription(), MatterId = _matterId, TrustAccountId = 12, DebitAmount = 75, PostedDate = new DateTime(2026, 12, 4) };
            // SaveTransaction returns an object whose ID string is parsed back to a Guid and set
            // on the distribution so that its check can refer to it.
            distribution.TransactionId = _helper.SaveTransaction(distribution, "Fees").ID.ParseGuid();
            Guid earlierCheck = Guid.NewGuid();
            // A deposit that already carries a TrustCheckGuid gets that Guid back and no new
            // check.
            AccountTransaction deposit = new AccountTransaction { TransactionType = TrustTransactionTypes.Deposit.GetEnumDescription(), TrustCheckGuid = earlierCheck };

            Guid checkId = _helper.SaveTrustTransactionCheck(distribution, true, "3001", "Fees");

            // The check's account comes from TrustAccountId 12 and its amount from DebitAmount 75.
            Assert.Equal("12", _server.Value(checkId, (int)CheckFieldEnum.CheckAccountId));
            Assert.Equal("75", _server.Value(checkId, (int)CheckFieldEnum.CheckPayableAmount));
            Assert.Equal(distribution.TransactionId.ToString(), _server.Value(checkId, (int)CheckFieldEnum.TrustTransactionId));
            Assert.Equal(earlierCheck, _helper.SaveTrustTransactionCheck(deposit));
            // Only one check exists after both calls, showing that the deposit call created none.
            Assert.Single(Stored((int)CBObjectType.Check));
        }

        [Fact]
        public void VoidingACheckClearsItsLineItemsAndVoidsItsTransaction()
        {
            Guid transactionId = _helper.SaveTransaction(new AccountTransaction { TransactionType = TrustTransactionTypes.TrustDistribution.GetEnumDescription(), MatterId = _matterId, TrustAccountId = 12, DebitAmount = 90 }, "Rent").ID.ParseGuid();
            Guid checkId = _helper.SaveCheck(Guid.Empty, "2026-12-05", 12, 90, trustTransactionId: transactionId, notes: "Rent", checknumber: "3002");
            int lineItem = (int)CBObjectType.LineItem;
            // One line item points at the check, the other has a check amount but no check link.
            Guid billedLine = _server.AddObject(lineItem, "billed", new CBKeyValuePair(lineItem.GetFieldId((int)LineItemFieldEnum.CheckAmount), "90"), new CBKeyValuePair(lineItem.GetFieldId((int)LineItemFieldEnum.CheckId), checkId.ToString()));
            Guid plainLine = _server.AddObject(lineItem, "plain", new CBKeyValuePair(lineItem.GetFieldId((int)LineItemFieldEnum.CheckAmount), "90"));

            // Only the first line item is passed with an invoice id; after voiding it keeps its 90
            // and loses its check link, while the other has its amount zeroed.
            _helper.VoidCheckRecord(checkId, transactionId, new List<LineItemModel> { new LineItemModel { ID = billedLine.ToString(), InvoiceId = _invoice1 }, new LineItemModel { ID = plainLine.ToString() } });

            Assert.Equal(Guid.Empty, _server.Value(billedLine, (int)LineItemFieldEnum.CheckId).ParseGuid());
            Assert.Equal("90", _server.Value(billedLine, (int)LineItemFieldEnum.CheckAmount));
            Assert.Equal("0.00", _server.Value(plainLine, (int)LineItemFieldEnum.CheckAmount));
            // Voiding writes lowercase "true" and amounts as "0.00", unlike the "True" and "False"
            // text written by the save paths.
            Assert.Equal("true", _server.Value(transactionId, (int)TransactionFieldEnum.IsVoid));
            Assert.Equal("0.00", _server.Value(transactionId, (int)TransactionFieldEnum.Debit));
            Assert.Equal("true", _server.Value(checkId, (int)CheckFieldEnum.IsVoid));
            Assert.Equal("0.00", _server.Value(checkId, (int)CheckFieldEnum.CheckPayableAmount));
            // The check's existing notes are kept after the void prefix.
            Assert.Equal("*** VOIDED *** Rent", _server.Value(checkId, (int)CheckFieldEnum.Notes));
        }

        [Fact]
        public void VoidingACheckWithNoTransactionDeletesTheObjectItWasWrittenFor()
        {
            Guid vendorPayment = _server.AddObject((int)CBObjectType.VendorBillPayment, "payment");
            Guid checkId = _helper.SaveCheck(Guid.Empty, "2026-12-05", 40, 60, vendorBillPaymentId: vendorPayment, notes: "Lease");

            // With no transaction to void, voiding deletes the vendor bill payment the check was
            // saved for and still prefixes the check's notes.
            _helper.VoidCheckRecord(checkId, null);

            Assert.False(_server.Objects.ContainsKey(vendorPayment));
            Assert.Equal("*** VOIDED *** Lease", _server.Value(checkId, (int)CheckFieldEnum.Notes));
        }

        #endregion
    }
}
