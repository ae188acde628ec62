/*
 * Drives OnlinePaymentProcessor against an in-memory server and a local LawPay gateway, with
 * Stripe charges kept by its own card form and charge service types. The constructor points the
 * processor's static LawPay base URL at the gateway, gives it an operating and a trust account
 * with their required card fields, seeds a matter with two invoices and one default trust account,
 * and turns on LawPay with both accounts before the processor is built. The UseLawPay, UseStripe
 * and UseConvenienceFee helpers replace server settings mid-test, Payment builds a card payment on
 * the second invoice, and Stored and Log read back what the processor saved. Tests check the
 * charged amounts in cents, the deposits, distributions and trust transactions saved, the refusals
 * and the log entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Domain.GalreTec;
using LawPayStandIn;
using MesaUtilities;
using MesaUtilities.EntityFramework;
using MesaUtilities.InvoiceModels;
using ServerStandIn;
using Stripe;
using Xunit;

namespace Tests
{
    /// <summary>
    /// OnlinePaymentProcessor's jobs through the server and gateway stand-ins, on a matter with
    /// two open invoices (250 and 400) and a default trust account owing 150.
    /// </summary>
    public class OnlinePaymentProcessorTests : IDisposable
    {
        /// <summary>
        /// The gateway accepts calls only with this key; the settings test swaps in a wrong key to
        /// get a 401.
        /// </summary>
        private const string SecretKey = "sk_test_firm";

        private readonly InMemoryServer _server = new InMemoryServer();
        private readonly LawPayGateway _gateway = new LawPayGateway(SecretKey);
        private readonly OnlinePaymentProcessor _processor;
        private readonly Guid _matterId;
        private readonly Guid _invoice1;
        private readonly Guid _invoice2;

        public OnlinePaymentProcessorTests()
        {
            // Static, so it is set again for each test before any processor call.
            OnlinePaymentProcessor.LawPayBaseUrl = _gateway.BaseUrl;
            // The two accounts ask for different fields, and only the trust account limits
            // countries; the settings test expects the fields of both merged without duplicates.
            _gateway.AddAccount("operating", "cvv,postal_code");
            _gateway.AddAccount("trust", "cvv,country", "US,CA");

            // Registers the invoice object type's names with the server.
            _server.ObjectTypes[(int)ConnectiveObject.Invoice] = new List<SchemaObject> { new SchemaObject { Name = "Invoices", SingularName = "Invoice" } };
            Guid clientId;
            BillingHelperTests.Seed(_server, out clientId, out _matterId, out _invoice1, out _invoice2);
            // Trust account 3 with liability account 21 is the default and needs 150, so a full
            // payment on the matter is 650 of bills plus 150, or 800.
            _server.TrustAccounts[_matterId] = new List<InvoiceTrustModel>
            {
                new InvoiceTrustModel { TrustAccountId = 3, LiabilityAccountId = 21, IsDefault = true, TrustReplenishmentRequired = 150 }
            };
            UseLawPay("operating", "trust");
            // Built after the settings are in place.
            _processor = new OnlinePaymentProcessor(_server);
        }

        public void Dispose()
        {
            _gateway.Dispose();
        }

        /// <summary>
        /// A null trust account makes the merchant operating-only; onlyFromTrust sets
        /// OnlyMakePaymentsFromTrust.
        /// </summary>
        private void UseLawPay(string operatingAccount, string trustAccount, bool allowOverpayments = false, bool onlyFromTrust = false)
        {
            _server.SetSettings(new LawPaySettings { IsAuthorized = true, Keys = new LawPayKeys { PublicKey = "pk_firm", SecretKeyTest = SecretKey }, CompanyName = "Firm LLP", OnlyMakePaymentsFromTrust = onlyFromTrust });
            _server.SetSettings(new LawPayKeys { SecretKeyTest = SecretKey });
            _server.SetSettings(new PaymentProcessorSettings
            {
                ActiveProcessor = PaymentProcessor.LawPay,
                GeneralSettings = new GeneralPaymentSettings
                {
                    AllowOverpaymentsToTrust = allowOverpayments,
                    LawPaySettings = new LawPaySettings { OperatingAccountTest = operatingAccount, TrustAccountTest = trustAccount }
                }
            });
        }

        /// <summary>
        /// Pays against invoice 2, the 400 invoice, with test card tokens issued by the gateway, so
        /// receipts show 1111 as the last four; Token2 is the token for the trust charge.
        /// </summary>
        private PaymentToProcess Payment(decimal amount, bool secondToken = true)
        {
            return new PaymentToProcess
            {
                AmountInDollars = amount,
                MainInvoiceId = _invoice2.ToString(),
                Token = _gateway.IssueToken("4111111111111111", "VISA", "Ann Smith"),
                Token2 = secondToken ? _gateway.IssueToken("4111111111111111", "VISA", "Ann Smith") : null
            };
        }

        /// <summary>
        /// UseTrustAccount decides the account type GetSettings reports, and ValidateZipCode makes
        /// postal_code a required field.
        /// </summary>
        private void UseStripe(bool useTrustAccount)
        {
            _server.SetServerSetting("Stripe_UserId", "acct_firm");
            _server.SetSettings(new StripeSettings { UserId = "acct_firm", UserPublicKey = "pk_firm", UseTrustAccount = useTrustAccount, ValidateZipCode = true });
            _server.SetSettings(new PaymentProcessorSettings { ActiveProcessor = PaymentProcessor.Stripe, GeneralSettings = new GeneralPaymentSettings() });
        }

        /// <summary>
        /// Fee 3%, tax 13% of the fee, a 100 minimum, the matter's apply option (1 bills, 2 trust
        /// replenishments, 3 both, as the quote theory shows) and income and tax accounts 41 and
        /// 42, which appear on the deposit.
        /// </summary>
        private void UseConvenienceFee(int applyOption, bool taxable)
        {
            _server.SetServerSetting("PaymentProcessor_ApplyConvenienceFee", true);
            _server.SetServerSetting("PaymentProcessor_IsCreditCardConvenienceFeeTaxable", taxable);
            _server.SetServerSetting("PaymentProcessor_ConvenienceFeeRate", 0.03m);
            _server.SetServerSetting("PaymentProcessor_ConvenienceFeeTaxRate", 0.13m);
            _server.SetServerSetting("PaymentProcessor_MinAmountToHaveConvFeeApplied", 100);
            _server.SetObjectSetting(_matterId, "PaymentProcessor", "ConvenienceFeeApplyOptions", applyOption);
            _server.SetStoredAccountSetting(_matterId, DefaultAccountSettings.CreditCardConvenienceIncome, 41);
            _server.SetStoredAccountSetting(_matterId, DefaultAccountSettings.CreditCardConvenienceTax, 42);
        }

        private List<StoredObject> Stored(CBObjectTypes objectType)
        {
            return _server.Objects.Values.Where(x => x.ObjectType == (int)objectType).ToList();
        }

        /// <summary>
        /// Fails unless the last entity saved is the log item, so the log must be written after
        /// everything else.
        /// </summary>
        private PaymentProcessorLogItem Log()
        {
            return Assert.IsType<PaymentProcessorLogItem>(_server.Entities.Last());
        }

        #region ChargeCard

        [Fact]
        public async Task ALawPayPaymentToOneAccountPaysTheBillsAndIsRecorded()
        {
            // An operating-only merchant, so the 300 is charged with no trust part.
            UseLawPay("operating", null);

            OnlinePaymentReceipt receipt = await _processor.ChargeCard(Payment(300, secondToken: false));

            GatewayCharge charge = Assert.Single(_gateway.Charges);
            Assert.Equal("operating", charge.AccountId);
            // Amounts reach the gateway in cents: 300.00 becomes 30000.
            Assert.Equal(30000, charge.Amount);
            Assert.Equal(charge.AuthorizationCode, receipt.ReferenceNumber);
            Assert.Equal("1111", receipt.LastFourOfCardNumber);
            Assert.Equal(300, receipt.TotalChargeAmount);
            StoredObject deposit = Assert.Single(Stored(CBObjectTypes.DepositObject));
            Assert.Equal("300", deposit.Get((int)DepositTypeFields.Amount));
            // The 300 is spread over both invoices, for example 250 and 50, which leaves 650 - 300
            // = 350 owing.
            Assert.Equal(2, Stored(CBObjectTypes.PaymentDistributionType).Count);
            Assert.Equal(350, _server.GetBillableArBalance(_matterId));
            PaymentProcessorLogItem log = Log();
            Assert.True(log.ChargeWasSuccessful);
            Assert.True(log.TorlaroUpdated);
            Assert.Contains("SavePaymentCredit success", log.Messages);
        }

        [Fact]
        public async Task OperatingAndTrustAccountsAreChargedApartAndTheTrustDepositIsRecorded()
        {
            OnlinePaymentReceipt receipt = await _processor.ChargeCard(Payment(800));

            // 800 splits into 650 for both bills on the operating account and the 150
            // replenishment on the trust account, each charged separately in cents.
            Assert.Equal(new[] { "operating:65000", "trust:15000" }, _gateway.Charges.Select(x => x.AccountId + ":" + x.Amount));
            Assert.Equal(string.Join(", ", _gateway.Charges.Select(x => x.AuthorizationCode)), receipt.ReferenceNumber);
            Assert.Equal(new[] { "Outstanding Balance:650", "Trust Replenishment:150" }, receipt.Lines.Select(x => x.Description + ":" + x.Amount));
            // Only the 650 of bills becomes a deposit; the 150 goes in as a trust transaction
            // credited to account 3.
            StoredObject deposit = Assert.Single(Stored(CBObjectTypes.DepositObject));
            Assert.Equal("650", deposit.Get((int)DepositTypeFields.Amount));
            Assert.Equal(0, _server.GetBillableArBalance(_matterId));
            StoredObject transaction = Assert.Single(Stored(CBObjectTypes.GlEntryTransactionType));
            Assert.Equal("150", transaction.Get((int)GlEntryTransactionTypeFields.Credit));
            Assert.Equal("3", transaction.Get((int)GlEntryTransactionTypeFields.TrustAccountId));
            Assert.EndsWith("Reference #: " + _gateway.Charges[1].AuthorizationCode, transaction.Get((int)GlEntryTransactionTypeFields.Notes));
            Assert.Contains("SaveTransaction success", Log().Messages);
        }

        [Fact]
        public async Task AFailingTrustChargeVoidsTheOperatingChargeAndRecordsNothing()
        {
            PaymentToProcess payment = Payment(800);
            // A token the gateway never issued makes the second, trust charge fail with 422 after
            // the operating charge has gone through.
            payment.Token2 = "not-issued";

            LawPayException error = await Assert.ThrowsAsync<LawPayException>(() => _processor.ChargeCard(payment));

            Assert.Contains("charging your card (422)", error.Message);
            GatewayCharge operating = Assert.Single(_gateway.Charges);
            // The operating charge is voided, with the void reason shown.
            Assert.True(operating.Voided);
            Assert.Equal("Voiding operating charge because trust charge failed.", operating.VoidReference);
            Assert.Empty(Stored(CBObjectTypes.DepositObject));
            Assert.Empty(Stored(CBObjectTypes.GlEntryTransactionType));
            PaymentProcessorLogItem log = Log();
            Assert.False(log.ChargeWasSuccessful);
            Assert.Contains("Exception: " + error.Message, log.Messages);

            // Without a second token nothing is charged at all.
            payment = Payment(800, secondToken: false);
            // Without Token2, a payment that needs a trust charge throws a plain Exception before
            // charging, so there is still only one charge.
            await Assert.ThrowsAsync<Exception>(() => _processor.ChargeCard(payment));
            Assert.Single(_gateway.Charges);
        }

        private IEnumerable<string> TrustDeposits()
        {
            return Stored(CBObjectTypes.GlEntryTransactionType).Select(x => x.Get((int)GlEntryTransactionTypeFields.TrustAccountId) + ":" + x.Get((int)GlEntryTransactionTypeFields.Credit));
        }

        [Theory]
        [InlineData(false, "trust:88000")]
        [InlineData(true, "operating:88000")]
        public async Task ATrustMerchantDepositsEachReplenishmentOnceBesideTheBillsInTheDefaultAccount(bool retainers, string charge)
        {
            // Two trust accounts that both owe something, on a merchant that takes payments only
            // into trust: 650 + 150 + 80 = 880.
            UseLawPay("operating", "trust", onlyFromTrust: true);
            _server.TrustAccounts[_matterId][0].IsRetainer = retainers;
            _server.TrustAccounts[_matterId].Add(new InvoiceTrustModel { TrustAccountId = 4, LiabilityAccountId = 22, IsRetainer = retainers, TrustReplenishmentRequired = 80 });

            await _processor.ChargeCard(Payment(880));

            // When the accounts are not retainers, the whole 880 is charged to the trust account;
            // when they are, it goes to the operating account.
            Assert.Equal(new[] { charge }, _gateway.Charges.Select(x => x.AccountId + ":" + x.Amount));
            // The 650 of bills and the 150 replenishment go together into the default account 3 as
            // 800, and account 4 gets its 80 once.
            Assert.Equal(new[] { "3:800", "4:80" }, TrustDeposits());
        }

        [Fact]
        public async Task AnOverpaymentToTrustIsChargedToTheTrustAccountAndNeedsADefaultTrustAccount()
        {
            UseLawPay("operating", "trust", allowOverpayments: true);
            // No replenishment and no default account, so the 50 above the 650 of bills has
            // nowhere to go.
            _server.TrustAccounts[_matterId][0].TrustReplenishmentRequired = 0;
            _server.TrustAccounts[_matterId][0].IsDefault = false;
            await Refused(Payment(700), "Unable to determine the trust or retainer account to add your payment to.");

            _server.TrustAccounts[_matterId][0].IsDefault = true;
            await _processor.ChargeCard(Payment(700));

            // 700 = 650 of bills on the operating account plus 50 overpayment charged to the trust
            // account.
            Assert.Equal(new[] { "operating:65000", "trust:5000" }, _gateway.Charges.Select(x => x.AccountId + ":" + x.Amount));
            Assert.Equal(new[] { "3:50" }, TrustDeposits());
        }

        [Fact]
        public async Task TheConvenienceFeeIsChargedAndRecordedWithItsTax()
        {
            UseLawPay("operating", null);
            UseConvenienceFee(1, taxable: true);

            OnlinePaymentReceipt receipt = await _processor.ChargeCard(Payment(333.33m, secondToken: false));

            // 333.33 x 0.03 = 9.9999, rounded down to 9.99, of which 1.30 is tax (1.2987 rounded up).
            Assert.Equal(34332, Assert.Single(_gateway.Charges).Amount);
            Assert.Equal(new[] { "Outstanding Balance:333.33", "Convenience Fee:9.99" }, receipt.Lines.Select(x => x.Description + ":" + x.Amount));
            StoredObject deposit = Assert.Single(Stored(CBObjectTypes.DepositObject));
            Assert.Equal("343.32", deposit.Get((int)DepositTypeFields.Amount));
            // The fee is recorded without its tax: 9.99 - 1.30 = 8.69; the tax is stored as "1.3".
            Assert.Equal("8.69", deposit.Get((int)DepositTypeFields.ConvenienceFee));
            Assert.Equal("41", deposit.Get((int)DepositTypeFields.ConvenienceFeeAccountId));
            Assert.Equal("1.3", deposit.Get((int)DepositTypeFields.ConvenienceFeeTax));
            Assert.Equal("42", deposit.Get((int)DepositTypeFields.ConvenienceFeeTaxAccountId));
            Assert.Equal(650 - 333.33m, _server.GetBillableArBalance(_matterId));
        }

        [Fact]
        public async Task AStripePaymentIsChargedAndRecorded()
        {
            UseStripe(useTrustAccount: false);
            PaymentToProcess payment = Payment(250, secondToken: false);
            // A Stripe token replaces the LawPay one; the card ending 4242 shows on the receipt.
            payment.Token = StripeCardForm.IssueToken("4242424242424242", "Visa");

            OnlinePaymentReceipt receipt = await _processor.ChargeCard(payment);

            // The Stripe charge list is static, so Last() picks this test's charge among any from
            // other tests.
            StripeCharge charge = StripeChargeService.Charges.Last();
            Assert.Equal(25000, charge.Amount);
            // The charge goes to the connected account named by the Stripe_UserId setting.
            Assert.Equal("acct_firm", charge.ConnectAccountId);
            Assert.Equal("Payment for INV-2", charge.Description);
            Assert.Equal(PaymentProcessor.Stripe, receipt.ProcessedBy);
            Assert.Equal("4242", receipt.LastFourOfCardNumber);
            Assert.Equal("250", Assert.Single(Stored(CBObjectTypes.DepositObject)).Get((int)DepositTypeFields.Amount));
            Assert.Equal("Stripe", Log().ProcessorName);
            Assert.Empty(_gateway.Charges);
        }

        #endregion

        #region Refusals

        /// <summary>
        /// Accepts any exception type but requires the message in the error and in the log, and no
        /// charge or deposit; it works only in a test that has charged nothing before.
        /// </summary>
        private async Task Refused(PaymentToProcess payment, string message)
        {
            Exception error = await Assert.ThrowsAnyAsync<Exception>(() => _processor.ChargeCard(payment));
            Assert.Contains(message, error.Message);
            Assert.Empty(_gateway.Charges);
            Assert.Empty(Stored(CBObjectTypes.DepositObject));
            Assert.Contains(message, Log().Messages);
        }

        [Fact]
        public async Task APaymentWithNoAmountOrNoTokenIsRefused()
        {
            await Refused(Payment(0), "Please enter a valid payment amount.");
            PaymentToProcess payment = Payment(100);
            payment.Token = null;
            await Refused(payment, "Missing payment token information.");
        }

        [Fact]
        public async Task APaymentOverTheBalanceOrSplittingReplenishmentsIsRefused()
        {
            PaymentToProcess payment = Payment(401);
            payment.PayOnlyThisInvoice = true;
            // 401 is more than invoice 2's 400 when the payment may touch no other invoice.
            await Refused(payment, "exceeds the invoice's current balance of");
            // 801 is more than the 800 owed in bills and replenishment.
            await Refused(Payment(801), "exceeds the outstanding balance of");

            _server.TrustAccounts[_matterId].Add(new InvoiceTrustModel { TrustAccountId = 4, IsRetainer = true, TrustReplenishmentRequired = 50 });
            // With a second 50 replenishment, 750 covers the 650 of bills but only 100 of the 200
            // owed in replenishments, so it would have to be split between them.
            await Refused(Payment(750), "Partial payments cannot be split among replenishments.");
        }

        [Fact]
        public async Task APaymentOnAPreBillOrToTrustOfAnOperatingMerchantIsRefused()
        {
            UseLawPay("operating", null);
            // The 800 includes the 150 trust replenishment, which an operating-only merchant
            // cannot take.
            await Refused(Payment(800), "This merchant is not setup to accept Trust payments.");

            _server.SetServerSetting(Mesa.MesaSysSettingsKeys.UsePrebills, true);
            // A 90 invoice added while pre-bills are turned on.
            Guid preBill = _server.AddInvoice("PRE-3", _matterId, 90, false, new DateTime(2026, 12, 1));
            PaymentToProcess payment = Payment(90);
            payment.MainInvoiceId = preBill.ToString();
            await Refused(payment, "Cannot apply payment to a pre bill");
        }

        #endregion

        #region Quotes and settings

        [Theory]
        [InlineData(1, "BillPayments", 19.50)]
        [InlineData(2, "TrustAndRetainerReplenishments", 4.50)]
        [InlineData(3, "Both", 24.00)]
        [InlineData(2, "TrustAndRetainerReplenishments", 4.50, false)]
        public async Task TheFeeQuoteFollowsTheApplyOption(int applyOption, string applyOptionName, decimal fee, bool defaultTrustAccount = true)
        {
            // With 800 paid, 3% of the 650 of bills is 19.50, of the 150 replenishment 4.50, and
            // of both 24.00; no tax, so the total equals the fee.
            UseConvenienceFee(applyOption, taxable: false);
            // The last theory row shows the replenishment fee of 4.50 is still quoted when the
            // only trust account is not the default.
            _server.TrustAccounts[_matterId][0].IsDefault = defaultTrustAccount;

            ConvFeeDetails quote = await _processor.GetConvFeeDetailsForPayment(Payment(800));

            Assert.Equal(applyOptionName, quote.ApplyOption);
            Assert.Equal(fee, quote.TotalConvenienceFeeWithTax);
            Assert.Equal(fee, quote.ConvenienceFee);
            // Getting a quote saves nothing, not even a log entry.
            Assert.Empty(_server.Entities);
        }

        [Fact]
        public async Task TheQuoteHasNoFeeUnderTheMinimumAmount()
        {
            UseConvenienceFee(2, taxable: true);
            _server.TrustAccounts[_matterId][0].TrustReplenishmentRequired = 100;
            _server.SetServerSetting("PaymentProcessor_MinAmountToHaveConvFeeApplied", 100);

            // 750 is the 650 of bills plus the 100 replenishment; a replenishment of 100, equal to
            // the 100 minimum, draws no fee under option 2.
            ConvFeeDetails quote = await _processor.GetConvFeeDetailsForPayment(Payment(750));

            Assert.Equal(0, quote.TotalConvenienceFeeWithTax);
            Assert.Equal(0, quote.ConvenienceFeeTax);
        }

        [Fact]
        public async Task LawPaySettingsReadTheRequiredFieldsAndCountriesFromTheGateway()
        {
            // Both accounts are set up, so the type is Both and the required fields and allowed
            // countries come from the gateway's two accounts.
            PaymentProcessorSettings settings = await OnlinePaymentProcessor.GetSettings(_server, true, _invoice1);

            Assert.Equal(PaymentProcessor.LawPay, settings.ActiveProcessor);
            Assert.Equal(PaymentProcessorAccountType.Both, settings.AccountType);
            Assert.Equal("pk_firm", settings.PublicKey);
            Assert.Equal(new[] { "cvv", "country", "postal_code" }, settings.RequiredFields);
            Assert.Equal(new[] { "US", "CA" }, settings.AllowedCountries);
            Assert.Equal("Firm LLP", settings.CompanyInfo);

            UseLawPay("operating", "trust", onlyFromTrust: true);
            // Taking payments only into trust reports the type as Trust.
            Assert.Equal(PaymentProcessorAccountType.Trust, (await OnlinePaymentProcessor.GetSettings(_server, false)).AccountType);

            _server.SetSettings(new LawPaySettings { IsAuthorized = true, Keys = new LawPayKeys { SecretKeyTest = "sk_wrong" } });
            // The gateway's 401 reply comes back as a LawPayException.
            LawPayException error = await Assert.ThrowsAsync<LawPayException>(() => OnlinePaymentProcessor.GetSettings(_server));
            Assert.Contains("loading LawPay configuration (401)", error.Message);

            _server.SetSettings(new LawPaySettings { IsAuthorized = false });
            // An unauthorized LawPay setting gives no active processor.
            Assert.Equal(PaymentProcessor.Unknown, (await OnlinePaymentProcessor.GetSettings(_server)).ActiveProcessor);
        }

        [Fact]
        public async Task StripeSettingsGiveOneAccountTypeOrUnknown()
        {
            UseStripe(useTrustAccount: true);

            PaymentProcessorSettings settings = await OnlinePaymentProcessor.GetSettings(_server);

            Assert.Equal(PaymentProcessor.Stripe, settings.ActiveProcessor);
            Assert.Equal(PaymentProcessorAccountType.Trust, settings.AccountType);
            Assert.Equal(new[] { "postal_code" }, settings.RequiredFields);

            _server.SetSettings(new StripeSettings { UserPublicKey = "pk_firm" });
            // Stripe settings without a UserId give Unknown.
            Assert.Equal(PaymentProcessor.Unknown, (await OnlinePaymentProcessor.GetSettings(_server)).ActiveProcessor);
        }

        [Fact]
        public async Task OverpaymentsToTrustNeedATrustAccountAndNoLoneRetainer()
        {
            PaymentProcessorSettings settings = await OnlinePaymentProcessor.GetSettings(_server, false, _invoice1);
            // True with both accounts and a default trust account that is not a retainer.
            Assert.True(await _processor.ValidateOverpaymentsToTrust(_invoice1, settings));

            _server.TrustAccounts[_matterId][0].IsRetainer = true;
            // False when that account is a retainer.
            Assert.False(await _processor.ValidateOverpaymentsToTrust(_invoice1, settings));

            _server.TrustAccounts[_matterId][0].IsRetainer = false;
            UseLawPay("operating", null);
            settings = await OnlinePaymentProcessor.GetSettings(_server, false, _invoice1);
            // False for a merchant without a trust account.
            Assert.False(await _processor.ValidateOverpaymentsToTrust(_invoice1, settings));

            // A matter with no trust account at all.
            _server.TrustAccounts.Remove(_matterId);
            UseLawPay("operating", "trust");
            settings = await OnlinePaymentProcessor.GetSettings(_server, false, _invoice1);
            Assert.False(await _processor.ValidateOverpaymentsToTrust(_invoice1, settings));
        }

        [Fact]
        public void TheTrustReplenishmentIsTheMattersChosenOrDefaultAccounts()
        {
            _server.TrustAccounts[_matterId].Add(new InvoiceTrustModel { TrustAccountId = 4, TrustReplenishmentRequired = 80 });
            // With no account chosen, the default account's 150 is used, not the 80 owed on
            // account 4.
            Assert.Equal(150, OnlinePaymentProcessor.GetTrustReplenishment(_server, _matterId, _invoice1));

            _server.SetObjectSetting(_matterId, "PaymentProcessor", "TorlaroTrustAccountToUse", 4);
            // The matter's TorlaroTrustAccountToUse setting picks account 4, and with it 80.
            Assert.Equal(80, OnlinePaymentProcessor.GetTrustReplenishment(_server, _matterId, _invoice1));

            // A matter with no trust accounts gives 0.
            Assert.Equal(0, OnlinePaymentProcessor.GetTrustReplenishment(_server, Guid.NewGuid(), _invoice1));
        }

        #endregion
    }
}
