/*
 * Takes a card payment against an invoice, works out how the money splits between open bills and
 * trust or retainer replenishments, charges it through Stripe or LawPay, and then records payment
 * credits and trust deposits. ChargeCard drives the sequence: ValidatePayment gathers bill,
 * account and settings data into a PaymentProcessingDetails record, SendToPaymentProcessor charges
 * the card and returns a receipt, and AddChargeToTorlaro posts the result, with SaveLog persisting
 * a log item at the end or on failure. The _log field is shared by these steps and replaced at the
 * start of each ChargeCard call, so every step appends to the current charge's record.
 * GetConvFeeDetailsForPayment repeats most of the split to preview the convenience fee without
 * charging, and the static GetSettings resolves the active processor, its account types and, for
 * LawPay, the field and country requirements read from the merchant endpoint.
 */
namespace Domain.GalreTec
{
    #region Usings
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Stripe;
    using System.Threading.Tasks;
    using RestSharp;
    using RestSharp.Authenticators;
    using MesaUtilities;
    using Newtonsoft.Json;
    using MesaUtilities.InvoiceModels;
    using MesaUtilities.EntityFramework;
    #endregion

    /// <summary>
    ///     Helper class for processing online payments (ie via Stripe)
    /// </summary>
    public class OnlinePaymentProcessor
    {
        #region Fields (2)

        /// <summary>
        /// Set once by the constructor and used for every settings read, object lookup, balance
        /// query and entity save in the instance methods; the static GetSettings receives its own
        /// request manager as a parameter instead.
        /// </summary>
        private ICBRequestManager _requestManager;
        /// <summary>
        /// Platform-level Stripe API key that SendToStripe picks when the resolved settings are
        /// live; STRIPE_TEST_KEY is picked otherwise. The merchant's own Stripe account is
        /// addressed separately, through the connect account id read from the Stripe_UserId server
        /// setting.
        /// </summary>
        private const string STRIPE_LIVE_KEY = "<STRIPE_LIVE_SECRET_KEY>";
        private const string STRIPE_TEST_KEY = "<STRIPE_TEST_SECRET_KEY>";

        /// <summary>
        /// The LawPay gateway's base address; the merchant, charge and void requests are built on it.
        /// </summary>
        public static string LawPayBaseUrl { get; set; } = "https://api.chargeio.com/v1";

        #endregion fields

        #region Instance members (18)

        /// <summary>
        /// One log record per charge attempt: ValidatePayment fills the amounts, bill id and
        /// processor names, ChargeCard sets the success flags, AddChargeToTorlaro and
        /// CreateTrustTransaction append to Messages, and SaveLog persists it. The initializer
        /// gives a non-null log even to methods called outside ChargeCard.
        /// </summary>
        private MesaUtilities.EntityFramework.PaymentProcessorLogItem _log = new MesaUtilities.EntityFramework.PaymentProcessorLogItem();
        #region Constructors (1)

        /// <summary>
        /// Only stores the request manager; nothing is read or validated until a method runs.
        /// </summary>
        public OnlinePaymentProcessor(ICBRequestManager requestManager)
        {
            _requestManager = requestManager;
        }

        #endregion Constructors

        #region Methods (11)

        // Public Methods (1) 

        /// <summary>
        /// Charge the card submitted using the MainInvoice id (workflow invoice)
        /// </summary>
        /// <param name="payment"></param>
        /// <returns></returns>
        public async Task<OnlinePaymentReceipt> ChargeCard(PaymentToProcess payment)
        {
            // The order is fixed: validate, charge the card, then record the payment. Nothing is
            // written to the books until the gateway accepts the charge. A failure after the
            // charge leaves the log with ChargeWasSuccessful true and TorlaroUpdated false, which
            // is the trace of a card charged but not recorded.
            try
            {
                // A fresh log per call, so amounts and messages from an earlier charge made with
                // the same instance are not carried into this record.
                _log = new MesaUtilities.EntityFramework.PaymentProcessorLogItem();
                // Throws ArgumentNullException or ValidationException for bad input or amounts
                // that do not fit the open balances; the catch below logs the message and rethrows
                // before any card is charged.
                PaymentProcessingDetails details = await ValidatePayment(payment);

                // Chooses Stripe or LawPay from the settings. The LawPay path can make two charges
                // (operating and trust) and voids the first if the second fails, so a throw from
                // here means no charge is meant to stand.
                OnlinePaymentReceipt receipt = await SendToPaymentProcessor(payment, details);

                // Reached only when the processor call returned a receipt without throwing, so
                // this flag marks the point after which the customer has been charged.
                _log.ChargeWasSuccessful = true;

                // AddChargeToTorlaro catches save failures and appends them to the log, so
                // reaching the next line does not prove every payment credit and trust deposit was
                // stored.
                AddChargeToTorlaro(details, receipt.Date, receipt.CardholderName);
                _log.TorlaroUpdated = true;

                // SaveLog swallows its own errors, so a failure to store the log cannot turn a
                // completed charge into an exception for the caller.
                SaveLog();

                return receipt;
            }
            catch (Exception ex)
            {
                // Appended to whatever the earlier steps wrote, so the saved record shows both how
                // far the call got and why it stopped.
                _log.Messages += string.Format(" Exception: {0}", ex.Message);
                SaveLog();
                // A bare throw keeps the original exception type and stack, so callers can still
                // tell a ValidationException from a LawPayException.
                throw;
            }
        }


        /// <summary>
        /// Previews the convenience fee for a payment without charging or logging. It repeats
        /// ValidatePayment's split of the amount into bill and replenishment parts, but skips the
        /// token check, the balance and overpayment limits and the AllowOverpaymentsToTrust
        /// setting, so with several accounts the trust amount fed to the fee rules is the
        /// replenishment total rather than the leftover.
        /// </summary>
        public async Task<ConvFeeDetails> GetConvFeeDetailsForPayment(PaymentToProcess payment)
        {
            PaymentProcessingDetails details = new PaymentProcessingDetails();
            ConvFeeDetails convFeeDetailForPayment = new ConvFeeDetails();
            // Read before the null check below; it only matters once the bill's posted flag is
            // known.
            bool usePrebills = _requestManager.GetServerSettingBool(Mesa.MesaSysSettingsKeys.UsePrebills, false);

            if (payment == null)
            { throw new ArgumentNullException("payment", "Invalid payment details specified."); }

            if (payment.AmountInDollars <= 0)
            { throw new ValidationException("Please enter a valid payment amount."); }
            details.CurrentBillId = MesaUtilsBase.ParseGuid(payment.MainInvoiceId);

            // Fills balance, name, billable, client and posted flag from the invoice. If the
            // lookup returns no object these stay at their defaults, so BillableId stays
            // Guid.Empty and the check below forces pay-only-this-invoice.
            GetCurrentBillDetails(ref details);

            // With prebills on, an unposted bill is refused; with prebills off the posted flag is
            // ignored.
            if (usePrebills && !details.CurrentBillIsPosted)
            { throw new ValidationException("Cannot apply payment to a pre bill"); }

            // Writes back into the caller's PaymentToProcess, so an invoice without a billable is
            // paid on its own even if the caller asked for the whole balance.
            if (details.BillableId == Guid.Empty)
            { payment.PayOnlyThisInvoice = true; }

            // Chosen by GetDefaultTrustAccount: the billable's configured account if present, else
            // the account flagged as default, else null.
            details.TrustAccount = GetDefaultTrustAccount(details.BillableId, details.CurrentBillId);
            bool multipleAccounts = false;
            details.TrustAccountsForReplenishment = TrustAccountsForReplenishment(details.BillableId, details.CurrentBillId);
            details.RetainerAccountsForReplenishment = RetainerAccountsForReplenishment(details.BillableId, details.CurrentBillId);
            // Multiple accounts means more than one replenishment in total, e.g. one trust and one
            // retainer account each needing money gives true, while a single trust account gives
            // false.
            if (details.TrustAccountsForReplenishment.Count() + details.RetainerAccountsForReplenishment.Count() > 1)
            {
                multipleAccounts = true;
            }

            details.hasMultipleAccounts = multipleAccounts;

            // Totals stay at zero when a list is empty, which the single-account selection below
            // relies on.
            if (details.TrustAccountsForReplenishment.Count() > 0)
            {
                details.TotalTrustReplenishmentRequired = details.TrustAccountsForReplenishment.Sum(x => x.TrustReplenishmentRequired);
            }

            if (details.RetainerAccountsForReplenishment.Count() > 0)
            {
                details.TotalRetainerReplenishmentRequired = details.RetainerAccountsForReplenishment.Sum(x => x.TrustReplenishmentRequired);
            }

            // With at most one replenishment, TrustOrRetainerAccountOnBill becomes that one
            // account; with none it stays null. Trust is tested first, but only one of the two
            // totals can be positive here.
            if (!multipleAccounts)
            {
                if (details.TotalTrustReplenishmentRequired > 0)
                {
                    details.TrustOrRetainerAccountOnBill = details.TrustAccountsForReplenishment.FirstOrDefault();
                }
                else if (details.TotalRetainerReplenishmentRequired > 0)
                {
                    details.TrustOrRetainerAccountOnBill = details.RetainerAccountsForReplenishment.FirstOrDefault();
                }
            }
            // Passing false for includeRequiredFields skips the LawPay merchant lookup for
            // required fields, which only a checkout form needs.
            details.Settings = await GetSettings(_requestManager, false, details.CurrentBillId);

            details.OperatingChargeAmount = 0;
            // TotalChargeAmount is the full amount the payer entered; the rest of the method
            // decides how it divides.
            details.TotalChargeAmount = payment.AmountInDollars;
            details.BillsToPay = new List<PaymentCreditDistribution>();

            // Paying only this invoice sends the whole amount to the current bill, which makes
            // TrustChargeAmount zero below.
            if (payment.PayOnlyThisInvoice)
            {
                details.BillsToPay.Add(
                                new PaymentCreditDistribution
                                {
                                    InvoiceId = details.CurrentBillId,
                                    Amount = payment.AmountInDollars
                                });

                details.OperatingChargeAmount = payment.AmountInDollars;
            }
            else
            {
                // Otherwise the amount is spread over the billable's open invoices; GetBillsToPay
                // caps what it uses at the AR balance.
                decimal arBalance = _requestManager.GetBillableArBalance(details.BillableId);
                decimal totalPaid;
                // totalPaid is what actually landed on invoices, e.g. AR 300 with a 500 payment
                // gives 300 here and 200 left for trust.
                details.BillsToPay = GetBillsToPay(details.BillableId, arBalance, payment.AmountInDollars, out totalPaid);
                details.OperatingChargeAmount = totalPaid;
            }
            // Whatever the bills did not take becomes the trust-side amount, e.g. 500 − 300 = 200.
            details.TrustChargeAmount = payment.AmountInDollars - details.OperatingChargeAmount;

            // With several accounts, retainer replenishments are tracked in AmountToOperating and
            // trust replenishments in AmountToDepositToTrust, each at its full total.
            if (multipleAccounts)
            {
                if (details.Settings.AccountType == PaymentProcessorAccountType.Trust)
                {
                    details.AmountToOperating = details.TotalRetainerReplenishmentRequired;
                    details.AmountToDepositToTrust = details.TotalTrustReplenishmentRequired;
                }
                else if (details.Settings.AccountType == PaymentProcessorAccountType.Both)
                {
                    // For a Both merchant the replenishments only count when money is left after
                    // the bills; a payment fully used by bills leaves both at zero.
                    details.AmountToOperating = details.TrustChargeAmount > 0 ? details.TotalRetainerReplenishmentRequired : 0;
                    details.AmountToDepositToTrust = details.TrustChargeAmount > 0 ? details.TotalTrustReplenishmentRequired : 0;
                }

            }

            // With one replenishment or none, the target depends on the account kind and the
            // merchant type; an Operating merchant sets neither amount.
            if (!multipleAccounts)

            {
                // A retainer on a Trust merchant takes the whole entered amount as
                // AmountToOperating, bill portion included.
                if (details.TrustOrRetainerAccountOnBill != null && details.TrustOrRetainerAccountOnBill.IsRetainer && details.Settings.AccountType == PaymentProcessorAccountType.Trust)
                {
                    details.AmountToOperating = details.TotalChargeAmount;
                }
                else if (details.TrustOrRetainerAccountOnBill != null && details.TrustOrRetainerAccountOnBill.IsRetainer && details.Settings.AccountType == PaymentProcessorAccountType.Both)
                {
                    // A retainer on a Both merchant takes only what is left after the bills.
                    details.AmountToOperating = details.TrustChargeAmount;
                }
                else if (details.Settings.AccountType == PaymentProcessorAccountType.Trust)
                {
                    // A trust replenishment, or none, on a Trust merchant counts the whole entered
                    // amount as a trust deposit.
                    details.AmountToDepositToTrust = details.TotalChargeAmount;
                }
                else if (details.Settings.AccountType == PaymentProcessorAccountType.Both)
                {
                    // On a Both merchant only the leftover after bills goes to trust, e.g. 500
                    // entered, 300 to bills, 200 deposited.
                    details.AmountToDepositToTrust = details.TrustChargeAmount;
                }
            }

            // Runs last because the TrustAndRetainerReplenishments and BillPayments fee options
            // read the operating and replenishment amounts set above.
            ConvFeeCalculations(payment, ref details);

            // Only fee figures leave this method; the rest of the computed split is discarded.
            convFeeDetailForPayment.TotalConvenienceFeeWithTax = details.TotalConvenienceFeeWithTax;
            convFeeDetailForPayment.ConvenienceFee = details.ConvenienceFee;
            convFeeDetailForPayment.ConvenienceFeeTax = details.ConvenienceFeeTax;
            // The apply option is returned as its enum description text, not the enum value.
            convFeeDetailForPayment.ApplyOption = MesaUtilsBase.GetEnumDescription(details.option);
            return convFeeDetailForPayment;
        }

        #endregion methods

        #endregion

        #region Static members (7)

        /// <summary>
        /// Working record for one payment, filled by ValidatePayment or the fee preview and then
        /// read and changed during charging and posting. GetLawPayReceipt sets the reference
        /// numbers, and AddChargeToTorlaro lowers the amounts and removes entries from the
        /// replenishment lists as it deposits them.
        /// </summary>
        private class PaymentProcessingDetails
        {
            public string BillTypeSingularName { get; set; }
            public string BillTypePluralName { get; set; }
            public Guid BillableId { get; set; }
            public Guid ClientId { get; set; }
            public Guid CurrentBillId { get; set; }
            public string CurrentBillName { get; set; }
            public decimal CurrentBillBalance { get; set; }
            public bool CurrentBillIsPosted { get; set; }
            /// <summary>
            /// Required replenishment of the default account, or 0 when there is no default
            /// account.
            /// </summary>
            public decimal TrustReplenishment => (TrustAccount != null) ? TrustAccount.TrustReplenishmentRequired : 0.0m;
            public InvoiceTrustModel TrustAccount { get; set; }
            /// <summary>
            /// Holds only accounts with a positive required replenishment, as filtered by
            /// TrustAccountsForReplenishment.
            /// </summary>
            public List<InvoiceTrustModel> TrustAccountsForReplenishment { get; set; }
            public List<InvoiceTrustModel> RetainerAccountsForReplenishment { get; set; }
            public InvoiceTrustModel TrustOrRetainerAccountOnBill { get; set; }
            public decimal TotalTrustReplenishmentRequired { get; set; }
            public decimal TotalRetainerReplenishmentRequired { get; set; }
            /// <summary>
            /// True when the trust and retainer lists together hold more than one account; drives
            /// the split rules in validation, charging and posting.
            /// </summary>
            public bool hasMultipleAccounts { get; set; }
            public string ChargeDescription { get; set; }
            public PaymentProcessorSettings Settings { get; set; }
            public List<PaymentCreditDistribution> BillsToPay { get; set; }
            /// <summary>
            /// Portion of the payment applied to invoices; equals the whole amount when paying only
            /// the current invoice.
            /// </summary>
            public decimal OperatingChargeAmount { get; set; }
            public decimal TrustChargeAmount { get; set; } // amount to be deposited into Trust Account still owing on the bill
            public decimal TotalChargeAmount { get; set; }  // amount entered by user

            public decimal AmountToDepositToTrust { get; set; } //Other Replenishmens on bill will be split in workflow
            public decimal AmountToOperating { get; set; }  // Other Replenishments on bill will be split in workflow

            /// <summary>
            /// Set by GetLawPayReceipt only; on the Stripe path these stay null, so notes get no
            /// reference suffix and the payment credit has no reference number.
            /// </summary>
            public string PaymentReferenceNumber { get; set; }
            public string TrustReferenceNumber { get; set; }
            /// <summary>
            /// Fee including tax, set by ConvFeeCalculations and rounded down to cents; it stays 0
            /// when fees are off.
            /// </summary>
            public decimal TotalConvenienceFeeWithTax { get; set; }
            public int ConvenienceFeeAccountId { get; set; }
            public decimal ConvenienceFeeTax { get; set; }
            public int ConvenienceFeeTaxAccountId { get; set; }
            public bool ApplyConvenienceFee { get; set; }
            public bool IsConvenienceFeeTaxable { get; set; }
            /// <summary>
            /// The fee without its tax, e.g. a total of 10.00 with tax 0.50 gives 9.50; when the
            /// fee is not taxable the whole total counts as fee.
            /// </summary>
            public decimal ConvenienceFee
            {
                get
                {
                    if (IsConvenienceFeeTaxable)
                    {
                        return TotalConvenienceFeeWithTax - ConvenienceFeeTax;
                    }
                    return TotalConvenienceFeeWithTax;
                }
            }
            /// <summary>
            /// Set by ConvFeeCalculations; any stored value other than BillPayments or
            /// TrustAndRetainerReplenishments becomes Both.
            /// </summary>
            public ConvFeeApplyOptions option { get; set; }
        }
        #region Methods (9)

        // Public Methods (2) 

        

        /// <summary>
        /// Static method to GetSettings for online payments.
        /// </summary>
        /// <param name="requestManager"></param>
        /// <param name="includeRequiredFields">Set to false if request manager doesn't have all fields for required fields</param>
        /// <param name="invoiceId"></param>
        /// <returns></returns>
        public static async Task<PaymentProcessorSettings> GetSettings(ICBRequestManager requestManager, bool includeRequiredFields = true, Guid? invoiceId = null)
        {
            // Stays null only until GetObjectSettings returns; the processor branches below then
            // adjust that object.
            PaymentProcessorSettings ret = null;

            List<int> fieldsToLoad = new List<int>();

            // Lookup field ids are gathered only for a real invoice id; a missing or non-positive
            // setting adds nothing, and the client field is only looked up once the billable field
            // is configured.
            if (invoiceId.HasValue && invoiceId.Value != Guid.Empty)
            {
                int billableLookupField = requestManager.GetServerSettingInt("InvoiceBillableLookup", -1);
                int clientLookupField = -1;

                if (billableLookupField > 0)
                {
                    fieldsToLoad.Add(billableLookupField);
                    clientLookupField = requestManager.GetServerSettingInt("BillableClientLookup", -1);

                    if (clientLookupField > 0)
                    {
                        fieldsToLoad.Add(clientLookupField);
                    }
                }
            }

            // Settings are loaded for the invoice together with the lookup fields collected above;
            // with no invoice id the field array is empty.
            ret = requestManager.GetObjectSettings<PaymentProcessorSettings>(invoiceId, fieldsToLoad.ToArray());
            // A Stripe merchant needs both a connected user id and a public key; missing either
            // turns the processor into Unknown, which SendToPaymentProcessor refuses.
            if (ret.ActiveProcessor == PaymentProcessor.Stripe)
            {
                StripeSettings settings = requestManager.GetServerSettings<StripeSettings>();
                ret.PublicKey = settings.UserPublicKey;

                if (string.IsNullOrEmpty(settings.UserId) || string.IsNullOrEmpty(ret.PublicKey))
                {
                    ret.ActiveProcessor = PaymentProcessor.Unknown;
                }
                else
                {
                    ret.IsLive = settings.IsLive;
                    // Stripe settings give either Trust or Operating, never both, so a Stripe
                    // merchant cannot split a payment across two accounts.
                    if (settings.UseTrustAccount)
                    {
                        ret.AccountType = PaymentProcessorAccountType.Trust;
                    }
                    else
                    {
                        ret.AccountType = PaymentProcessorAccountType.Operating;
                    }

                    // With zip validation on, the checkout must collect postal_code; otherwise
                    // RequiredFields keeps what the object settings loaded.
                    if (settings.ValidateZipCode)
                    {
                        ret.RequiredFields = new string[] { "postal_code" };
                    }

                    ret.CompanyInfo = settings.CompanyName;
                    ret.CompanyLogo = settings.CompanyLogo;
                }
            }
            else if (ret.ActiveProcessor == PaymentProcessor.LawPay)
            {
                LawPaySettings settings = requestManager.GetServerSettings<LawPaySettings>();

                // An unauthorized LawPay connection is reported as Unknown, the same as a Stripe
                // merchant missing its keys.
                if (!settings.IsAuthorized)
                {
                    ret.ActiveProcessor = PaymentProcessor.Unknown;
                }
                else
                {
                    ret.PublicKey = settings.Keys.PublicKey;
                    ret.IsLive = settings.IsLive;

                    // Live and test modes read separate account ids and secret keys but follow the
                    // same steps.
                    if (ret.IsLive)
                    {
                        // Flags are OR-ed in, so configuring both a trust and an operating account
                        // sets both bits.
                        if (!string.IsNullOrEmpty(ret.GeneralSettings.LawPaySettings.TrustAccountLive))
                        {
                            ret.AccountType |= PaymentProcessorAccountType.Trust;
                        }

                        if (!string.IsNullOrEmpty(ret.GeneralSettings.LawPaySettings.OperatingAccountLive))
                        {
                            ret.AccountType |= PaymentProcessorAccountType.Operating;
                        }

                        // Trust-only mode replaces whatever was combined above with Trust alone.
                        if (settings.OnlyMakePaymentsFromTrust)
                        {
                           ret.AccountType=  PaymentProcessorAccountType.Trust;
                        }

                        // Required fields come from the merchant's accounts through a live
                        // request; callers that pass false keep the loaded value.
                        if (includeRequiredFields)
                        {
                            ret.RequiredFields = await GetLawPayRequiredFields(settings.Keys.SecretKeyLive, ret.GeneralSettings.LawPaySettings.TrustAccountLive, ret.GeneralSettings.LawPaySettings.OperatingAccountLive);
                        }

                        // Allowed countries are fetched only when the country field is required,
                        // costing a second merchant request.
                        if (ret.RequiredFields.Contains("country"))
                        {
                            ret.AllowedCountries = await GetLawPayAllowedCountries(settings.Keys.SecretKeyLive, ret.GeneralSettings.LawPaySettings.TrustAccountLive, ret.GeneralSettings.LawPaySettings.OperatingAccountLive);
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(ret.GeneralSettings.LawPaySettings.TrustAccountTest))
                        {
                            ret.AccountType |= PaymentProcessorAccountType.Trust;
                        }

                        if (!string.IsNullOrEmpty(ret.GeneralSettings.LawPaySettings.OperatingAccountTest))
                        {
                            ret.AccountType |= PaymentProcessorAccountType.Operating;
                        }
                        if (settings.OnlyMakePaymentsFromTrust)
                        {
                            ret.AccountType =  PaymentProcessorAccountType.Trust;
                        }
                        if (includeRequiredFields)
                        {
                            ret.RequiredFields = await GetLawPayRequiredFields(settings.Keys.SecretKeyTest, ret.GeneralSettings.LawPaySettings.TrustAccountTest, ret.GeneralSettings.LawPaySettings.OperatingAccountTest);
                        }

                        if (ret.RequiredFields.Contains("country"))
                        {
                            ret.AllowedCountries = await GetLawPayAllowedCountries(settings.Keys.SecretKeyTest, ret.GeneralSettings.LawPaySettings.TrustAccountTest, ret.GeneralSettings.LawPaySettings.OperatingAccountTest);
                        }
                    }

                    // Company name, logo and trust-only flag are copied only for an authorized
                    // LawPay merchant.
                    ret.CompanyInfo = settings.CompanyName;
                    ret.CompanyLogo = settings.CompanyLogo;
                    ret.OnlyMakePaymentsFromTrust = settings.OnlyMakePaymentsFromTrust;
                }
            }

            return ret;
        }

        // Private Methods (7) 

        private static async Task<string[]> GetLawPayRequiredFields(string secretKey, string account1, string account2)
        {
            // Reads the merchant record over HTTP GET; the secret key is sent as the basic-auth
            // user name with an empty password.
            RestRequest request = new RestRequest(Method.GET);

            RestClientTls12 client = new RestClientTls12(LawPayBaseUrl + "/merchant");
            client.Authenticator = new HttpBasicAuthenticator(secretKey, string.Empty);

            var result = await client.ExecuteTaskAsync(request);

            if (MesaUtilsBase.IsSuccessStatusCode(result.StatusCode))
            {
                // The merchant body is deserialized only after a success status; error bodies go
                // to the exception instead.
                LawPayMerchantDetails merchantDetails = JsonConvert.DeserializeObject<LawPayMerchantDetails>(result.Content);

                // Each merchant account whose id matches one of the two configured ids contributes
                // its comma-split field list; accounts with an empty list are skipped.
                if (!MesaUtilsBase.CollectionIsNullOrEmpty(merchantDetails.MerchantAccounts))
                {
                    string[] account1Fields = new string[] { };
                    string[] account2Fields = new string[] { };

                    for (int i = 0; i < merchantDetails.MerchantAccounts.Count; i++)
                    {
                        LawPayProcessingAccount account = merchantDetails.MerchantAccounts[i];
                        if (!string.IsNullOrEmpty(account.RequiredFieldsString))
                        {
                            if (account.ID == account1)
                            {
                                // Split is on commas only, so any spaces around names stay part of
                                // each field name.
                                account1Fields = account.RequiredFieldsString.Split(',');
                            }
                            else if (account.ID == account2)
                            {
                                account2Fields = account.RequiredFieldsString.Split(',');
                            }
                        }
                    }

                    // Union drops duplicates, e.g. "name,postal_code" and "postal_code,country"
                    // give name, postal_code, country.
                    return account1Fields.Union(account2Fields).ToArray();
                }
            }
            else
            {
                // A failed request throws LawPayException with the status and body when a body
                // came back, or with the transport error and exception when it did not.
                if (!string.IsNullOrEmpty(result.Content))
                {
                    throw new LawPayException("loading LawPay configuration", (int)result.StatusCode, result.Content);
                }
                else
                {
                    throw new LawPayException("loading LawPay configuration", result.ErrorMessage, result.ErrorException);
                }
            }

            // A successful call with no merchant accounts yields an empty array rather than null.
            return new string[] { };
        }
        

        /// <summary>
        /// Method to get allowed countries for both accounts
        /// </summary>
        /// <param name="secretKey"></param>
        /// <param name="account1"></param>
        /// <param name="account2"></param>
        /// <returns></returns>
        private static async Task<string[]> GetLawPayAllowedCountries(string secretKey, string account1, string account2)
        {
            // Same merchant request as GetLawPayRequiredFields, read for the allowed-country lists
            // instead of the required fields.
            RestRequest request = new RestRequest(Method.GET);

            RestClientTls12 client = new RestClientTls12(LawPayBaseUrl + "/merchant");
            client.Authenticator = new HttpBasicAuthenticator(secretKey, string.Empty);

            var result = await client.ExecuteTaskAsync(request);

            if (MesaUtilsBase.IsSuccessStatusCode(result.StatusCode))
            {
                LawPayMerchantDetails merchantDetails = JsonConvert.DeserializeObject<LawPayMerchantDetails>(result.Content);

                if (!MesaUtilsBase.CollectionIsNullOrEmpty(merchantDetails.MerchantAccounts))
                {
                    string[] account1Fields = new string[] { };
                    string[] account2Fields = new string[] { };

                    for (int i = 0; i < merchantDetails.MerchantAccounts.Count; i++)
                    {
                        LawPayProcessingAccount account = merchantDetails.MerchantAccounts[i];
                        if (!string.IsNullOrEmpty(account.AllowedCountries))
                        {
                            if (account.ID == account1)
                            {
                                // Each matching account's country list is split on commas; the two
                                // lists are then merged without duplicates.
                                account1Fields = account.AllowedCountries.Split(',');
                            }
                            else if (account.ID == account2)
                            {
                                account2Fields = account.AllowedCountries.Split(',');
                            }
                        }
                    }

                    return account1Fields.Union(account2Fields).ToArray();
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(result.Content))
                {
                    throw new LawPayException("loading LawPay configuration", (int)result.StatusCode, result.Content);
                }
                else
                {
                    throw new LawPayException("loading LawPay configuration", result.ErrorMessage, result.ErrorException);
                }
            }

            // A successful response without merchant accounts returns no countries.
            return new string[] { };
        }

        /// <summary>
        /// Reports whether a payment on this invoice may overpay into trust. It returns false when
        /// the only replenishment is a retainer, when the default account is a retainer or missing,
        /// when no LawPay trust account exists for the current mode, or when the settings lack the
        /// Trust flag. Every failing check is evaluated; none returns early.
        /// </summary>
        public async Task<bool> ValidateOverpaymentsToTrust(Guid invoiceId, PaymentProcessorSettings settings)
        {
            // Starts true and is cleared by any failing check below; later checks still run after
            // one has failed.
            bool ret = true;

            PaymentProcessingDetails details = new PaymentProcessingDetails();

            // Only the invoice id is needed; bill data, replenishment lists and the default
            // account are loaded here as in ValidatePayment.
            details.CurrentBillId = invoiceId;

            GetCurrentBillDetails(ref details);
            bool multipleAccounts = false;

            details.TrustAccountsForReplenishment = TrustAccountsForReplenishment(details.BillableId, details.CurrentBillId);
            details.RetainerAccountsForReplenishment = RetainerAccountsForReplenishment(details.BillableId, details.CurrentBillId);

            // Same rule as elsewhere: more than one trust or retainer replenishment counts as
            // multiple accounts.
            if (details.TrustAccountsForReplenishment.Count() + details.RetainerAccountsForReplenishment.Count() > 1)
            {
                multipleAccounts = true;
            }

            if (details.TrustAccountsForReplenishment.Count() > 0)
            {
                details.TotalTrustReplenishmentRequired = details.TrustAccountsForReplenishment.Sum(x => x.TrustReplenishmentRequired);
            }

            if (details.RetainerAccountsForReplenishment.Count() > 0)
            {
                details.TotalRetainerReplenishmentRequired = details.RetainerAccountsForReplenishment.Sum(x => x.TrustReplenishmentRequired);
            }

            // With one replenishment or none, the account on the bill is that replenishment, or
            // null when nothing needs money.
            if (!multipleAccounts)
            {
                if (details.TotalTrustReplenishmentRequired > 0)
                {
                    details.TrustOrRetainerAccountOnBill = details.TrustAccountsForReplenishment.FirstOrDefault();
                }
                else if (details.TotalRetainerReplenishmentRequired > 0)
                {
                    details.TrustOrRetainerAccountOnBill = details.RetainerAccountsForReplenishment.FirstOrDefault();
                }
            }
            details.TrustAccount = GetDefaultTrustAccount(details.BillableId, details.CurrentBillId);

            // A single retainer replenishment rules out overpayment, matching the retainer
            // overpayment check in ValidatePayment.
            if (!multipleAccounts && details.TrustOrRetainerAccountOnBill != null && details.TrustOrRetainerAccountOnBill.IsRetainer)
            {
                ret = false;
            }

            // With no replenishment at all, the overpayment would land in the default account, so
            // a missing or retainer default account rules it out.
            if (!multipleAccounts && details.TrustOrRetainerAccountOnBill == null && (details.TrustAccount == null || details.TrustAccount.IsRetainer))
            {
                ret = false;
            }

            // && binds tighter than ||, so this reads as: live mode without a live trust account,
            // or test mode without a test trust account.
            if (settings.IsLive && string.IsNullOrEmpty(settings.GeneralSettings.LawPaySettings.TrustAccountLive) || !settings.IsLive && string.IsNullOrEmpty(settings.GeneralSettings.LawPaySettings.TrustAccountTest))
            {
                ret = false;
            }

            // Tests the Trust flag inside AccountType rather than comparing for equality, so any
            // type carrying that flag passes.
            if (!MesaUtilities.MesaUtilsBase.EnumHasSetting((int)settings.AccountType, PaymentProcessorAccountType.Trust))
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Perform preliminary validation on the submitted payment to ensure all required
        /// objects are present.
        /// </summary>
        /// <returns>Details of the payment to be processed</returns>
        private async Task<PaymentProcessingDetails> ValidatePayment(PaymentToProcess payment)
        {
            PaymentProcessingDetails ret = new PaymentProcessingDetails();
            // Read before the null check; it only matters after the bill's posted flag is loaded.
            bool usePrebills = _requestManager.GetServerSettingBool(Mesa.MesaSysSettingsKeys.UsePrebills, false);
            if (payment == null)
            { throw new ArgumentNullException("payment", "Invalid payment details specified."); }

            if (payment.AmountInDollars <= 0)
            { throw new ValidationException("Please enter a valid payment amount."); }
            // Logged before the remaining checks, so a rejected attempt still records the amount
            // tried.
            _log.TotalAmount = payment.AmountInDollars;

            // The first token pays the operating or single account; the LawPay two-account path
            // needs Token2 as well, checked in SendToLawPay.
            if (string.IsNullOrEmpty(payment.Token))
            { throw new ArgumentNullException("token", "Missing payment token information."); }

            // The first entry of the invoice object type list supplies the singular and plural
            // names used in the error messages below.
            SchemaObject billingType = _requestManager.GetObjectTypeList(true, (int)ConnectiveObject.Invoice)[0];
            ret.BillTypeSingularName = billingType.SingularName;
            ret.BillTypePluralName = billingType.Name;
            ret.CurrentBillId = MesaUtilsBase.ParseGuid(payment.MainInvoiceId);
            // An id that yields Guid.Empty is refused here, before any bill lookup.
            if (ret.CurrentBillId == Guid.Empty)
            { throw new ValidationException(string.Format("Unable to determine the {0} to pay.", ret.BillTypeSingularName.ToLower())); }
            _log.BillId = ret.CurrentBillId;

            // Fills balance, name, billable, client and posted flag; a bill with no billable then
            // falls back to paying only this invoice.
            GetCurrentBillDetails(ref ret);
            if (usePrebills && !ret.CurrentBillIsPosted)
            { throw new ValidationException("Cannot apply payment to a pre bill"); }
            if (ret.BillableId == Guid.Empty)
            { payment.PayOnlyThisInvoice = true; }
            ret.TrustAccount = GetDefaultTrustAccount(ret.BillableId, ret.CurrentBillId);
            bool multipleAccounts = false;
            ret.TrustAccountsForReplenishment = TrustAccountsForReplenishment(ret.BillableId, ret.CurrentBillId);
            ret.RetainerAccountsForReplenishment = RetainerAccountsForReplenishment(ret.BillableId, ret.CurrentBillId);
            if (ret.TrustAccountsForReplenishment.Count() + ret.RetainerAccountsForReplenishment.Count() > 1)
            {
                multipleAccounts = true;
            }

            ret.hasMultipleAccounts = multipleAccounts;

            if (ret.TrustAccountsForReplenishment.Count() > 0)
            {
                ret.TotalTrustReplenishmentRequired = ret.TrustAccountsForReplenishment.Sum(x => x.TrustReplenishmentRequired);
            }

            if (ret.RetainerAccountsForReplenishment.Count() > 0)
            {
                ret.TotalRetainerReplenishmentRequired = ret.RetainerAccountsForReplenishment.Sum(x => x.TrustReplenishmentRequired);
            }

            if (!multipleAccounts)
            {
                if (ret.TotalTrustReplenishmentRequired > 0)
                {
                    ret.TrustOrRetainerAccountOnBill = ret.TrustAccountsForReplenishment.FirstOrDefault();
                }
                else if (ret.TotalRetainerReplenishmentRequired > 0)
                {
                    ret.TrustOrRetainerAccountOnBill = ret.RetainerAccountsForReplenishment.FirstOrDefault();
                }
            }
            // Settings are resolved through the invoice so object-level settings apply; required
            // fields are not fetched.
            ret.Settings = await GetSettings(_requestManager, false, ret.CurrentBillId);
            // This flag decides whether money beyond what is owed may be accepted and placed in
            // trust.
            bool overpaymentsToTrust = ret.Settings.GeneralSettings.AllowOverpaymentsToTrust;
            _log.ProcessorName = ret.Settings.ActiveProcessor.ToString();
            _log.AccountTypeName = ret.Settings.AccountType.ToString();
            // Used as the Stripe charge description and as the receipt's bill description for both
            // processors.
            ret.ChargeDescription = string.Format("Payment for {0}", ret.CurrentBillName);

            ret.OperatingChargeAmount = 0;
            ret.TotalChargeAmount = payment.AmountInDollars;
            ret.BillsToPay = new List<PaymentCreditDistribution>();

            // Paying a single invoice can never exceed its balance, e.g. a 250 payment on a bill
            // with 200 owing is refused, even when overpayments to trust are allowed.
            if (payment.PayOnlyThisInvoice)
            {

                if (payment.AmountInDollars > ret.CurrentBillBalance)
                {
                    throw new ValidationException(
                                string.Format("Unable to process your payment.  The payment amount exceeds the {0}'s current balance of {1:C2}.",
                                    ret.BillTypeSingularName.ToLower(), ret.CurrentBillBalance));
                }

                ret.BillsToPay.Add(
                                new PaymentCreditDistribution
                                {
                                    InvoiceId = ret.CurrentBillId,
                                    Amount = payment.AmountInDollars
                                });

                // The whole amount is applied to the current bill, so TrustChargeAmount computes
                // to zero below.
                ret.OperatingChargeAmount = payment.AmountInDollars;
            }
            else
            {
                decimal arBalance = _requestManager.GetBillableArBalance(ret.BillableId);
                // Total owed is the AR balance plus every replenishment; a negative AR balance (a
                // credit) is treated as zero rather than reducing the total.
                decimal totalPaymentRequired = 0.0m;
                if (arBalance > 0)
                {
                    // E.g. AR 300 plus trust 200 plus retainer 100 gives 600 required.
                    totalPaymentRequired = arBalance + ret.TotalTrustReplenishmentRequired + ret.TotalRetainerReplenishmentRequired;
                }
                else
                {
                    // E.g. AR −50 with replenishments of 300 gives 300, not 250.
                    totalPaymentRequired = ret.TotalTrustReplenishmentRequired + ret.TotalRetainerReplenishmentRequired;
                }
                // Nothing owed and nothing to replenish means there is nothing to pay, whatever
                // the overpayment setting.
                if (totalPaymentRequired <= 0)
                {
                    throw new ValidationException(string.Format("There are no outstanding {0} to pay.", ret.BillTypePluralName.ToLower()));
                }

                // Amounts above the total are refused unless overpayments to trust are allowed.
                if (payment.AmountInDollars > totalPaymentRequired && !overpaymentsToTrust)
                {
                    throw new ValidationException(
                                string.Format("Unable to process your payment.  The payment amount exceeds the outstanding balance of {0:C2}.",
                                    totalPaymentRequired));
                }
                decimal totalPaid;
                // Bills take at most the AR balance; what they do not take becomes the trust-side
                // amount.
                ret.BillsToPay = GetBillsToPay(ret.BillableId, arBalance, payment.AmountInDollars, out totalPaid);
                ret.OperatingChargeAmount = totalPaid;
            }


            // With several replenishments, the money left after bills must cover them exactly, or
            // at least cover them when overpayments are allowed. E.g. bills 300 and replenishments
            // 200 and 100: paying 550 leaves 250 and is refused, 600 passes, and 700 passes only
            // with overpayments.
            if (multipleAccounts && !payment.PayOnlyThisInvoice)
            {
                if ((!overpaymentsToTrust && payment.AmountInDollars - ret.OperatingChargeAmount != ret.TotalTrustReplenishmentRequired + ret.TotalRetainerReplenishmentRequired)
                    || (overpaymentsToTrust && payment.AmountInDollars - ret.OperatingChargeAmount < ret.TotalTrustReplenishmentRequired + ret.TotalRetainerReplenishmentRequired))
                {
                    throw new ValidationException(
                                "Unable to process your payment. Partial payments cannot be split among replenishments.");
                }
            }

            // A lone retainer replenishment cannot take more than it needs, e.g. a 150 leftover
            // against a 100 retainer replenishment is refused.
            if (!multipleAccounts && overpaymentsToTrust && ret.TrustOrRetainerAccountOnBill != null && ret.TrustOrRetainerAccountOnBill.IsRetainer)
            {
                if ((payment.AmountInDollars - ret.OperatingChargeAmount > ret.TotalTrustReplenishmentRequired + ret.TotalRetainerReplenishmentRequired))
                {
                    throw new ValidationException(
                                "Unable to process your payment. Overpayments cannot be made to retainer accounts.");
                }
            }

            // E.g. 600 entered with 300 to bills gives 300 for trust and retainer.
            ret.TrustChargeAmount = payment.AmountInDollars - ret.OperatingChargeAmount;

            
            if (multipleAccounts)
            {
                // On a Trust merchant the retainer total is tracked separately, and the trust
                // deposit is either the trust total or, with overpayments, all leftover not owed
                // to retainers.
                if (ret.Settings.AccountType == PaymentProcessorAccountType.Trust)
                {
                    ret.AmountToOperating = ret.TotalRetainerReplenishmentRequired;
                    if (!overpaymentsToTrust)
                    {
                        ret.AmountToDepositToTrust = ret.TotalTrustReplenishmentRequired;
                    }
                    else
                    {
                        // E.g. leftover 400 with retainers 100 gives 300 for trust, though the
                        // trust replenishments may total only 200; AddChargeToTorlaro sends the
                        // excess to the default account.
                        ret.AmountToDepositToTrust = ret.TrustChargeAmount - ret.TotalRetainerReplenishmentRequired;

                    }
                }
                else if (ret.Settings.AccountType == PaymentProcessorAccountType.Both)
                {
                    // A Both merchant uses the same rules but only when money remains after the
                    // bills; otherwise both amounts are zero.
                    ret.AmountToOperating = ret.TrustChargeAmount > 0 ? ret.TotalRetainerReplenishmentRequired : 0;
                    if (!overpaymentsToTrust)
                    {
                        ret.AmountToDepositToTrust = ret.TrustChargeAmount > 0 ? ret.TotalTrustReplenishmentRequired : 0;
                    }
                    else
                    {
                        ret.AmountToDepositToTrust = ret.TrustChargeAmount > 0 ? ret.TrustChargeAmount - ret.TotalRetainerReplenishmentRequired : 0;

                    }

                }

            }
            // Logged before the single-account assignments below, so the log shows the bill and
            // trust split, not the deposit targets.
            _log.OperatingAmount = ret.OperatingChargeAmount;
            _log.TrustAmount = ret.TrustChargeAmount;
            // With one replenishment or none the targets follow the same rules as
            // GetConvFeeDetailsForPayment.
            if (!multipleAccounts)
            {
                // A retainer on a Trust merchant takes the whole entered amount, bill portion
                // included.
                if (ret.TrustOrRetainerAccountOnBill != null && ret.TrustOrRetainerAccountOnBill.IsRetainer && ret.Settings.AccountType == PaymentProcessorAccountType.Trust)
                {
                    ret.AmountToOperating = ret.TotalChargeAmount;
                }
                else if (ret.TrustOrRetainerAccountOnBill != null && ret.TrustOrRetainerAccountOnBill.IsRetainer && ret.Settings.AccountType == PaymentProcessorAccountType.Both)
                {
                    ret.AmountToOperating = ret.TrustChargeAmount;
                }
                else if (ret.Settings.AccountType == PaymentProcessorAccountType.Trust)
                {
                    // On a Trust merchant the whole amount is counted as a trust deposit, since
                    // the card money lands in trust and bills are later paid from it.
                    ret.AmountToDepositToTrust = ret.TotalChargeAmount;
                }
                else if (ret.Settings.AccountType == PaymentProcessorAccountType.Both)
                {
                    ret.AmountToDepositToTrust = ret.TrustChargeAmount;
                }
            }

            // Any money bound for trust or a retainer requires a merchant whose account type
            // carries the Trust flag.
            if (ret.TrustChargeAmount > 0 || ret.AmountToDepositToTrust > 0 || ret.AmountToOperating > 0)
            {
                // Thrown before any charge, so an Operating-only merchant cannot take
                // replenishment money.
                if (!MesaUtilities.MesaUtilsBase.EnumHasSetting((int)ret.Settings.AccountType, PaymentProcessorAccountType.Trust))
                { throw new ValidationException("This merchant is not setup to accept Trust payments.  Please contact them if you wish to replenish your trust account."); }

                // A leftover with no replenishment to receive it is refused unless overpayments to
                // trust are allowed.
                if (!ret.hasMultipleAccounts && ret.TrustChargeAmount > 0 && ret.TrustOrRetainerAccountOnBill == null && !overpaymentsToTrust)
                { throw new ValidationException("Unable to determine the trust or retainer replenishment to add your payment to."); }

                if (ret.hasMultipleAccounts && ret.TrustChargeAmount > 0 && ret.TrustAccountsForReplenishment.Count() == 0 && ret.RetainerAccountsForReplenishment.Count() == 0 && !overpaymentsToTrust)
                { throw new ValidationException("Unable to determine the trust or retainer replenishment to add your payment to."); }

                // A Trust merchant, or a payment with no replenishment on the bill, needs a
                // default trust account for the deposit; without one the payment is refused.
                if ((ret.Settings.AccountType == PaymentProcessorAccountType.Trust || !ret.hasMultipleAccounts && ret.TrustOrRetainerAccountOnBill == null) && ret.TrustAccount == null)
                { throw new ValidationException("Unable to determine the trust or retainer account to add your payment to."); }


            }
            // The fee is computed last because the BillPayments and TrustAndRetainerReplenishments
            // options read the amounts worked out above.
            ConvFeeCalculations(payment, ref ret);





            // The returned details carry the full split and the fee, ready for
            // SendToPaymentProcessor and AddChargeToTorlaro.
            return ret;
        }

        private async Task<OnlinePaymentReceipt> SendToPaymentProcessor(PaymentToProcess payment, PaymentProcessingDetails details)
        {
            // Unknown, which GetSettings sets for an unconfigured merchant, and any other value
            // fall through to the exception below.
            if (details.Settings.ActiveProcessor == PaymentProcessor.Stripe)
            {
                // The Stripe call is synchronous; only the LawPay path awaits network requests.
                return SendToStripe(details, payment);
            }
            else if (details.Settings.ActiveProcessor == PaymentProcessor.LawPay)
            {
                return await SendToLawPay(details, payment);
            }
            throw new Exception("This merchant has not authorized credit card transactions.");
        }

        /// <summary>
        /// Charge the card submitted through Stripe
        /// </summary>
        private OnlinePaymentReceipt SendToStripe(PaymentProcessingDetails details, PaymentToProcess payment)
        {
            // Only TotalChargeAmount is charged, e.g. 125.50 becomes 12550 cents; GetLines
            // likewise lists a convenience fee only for LawPay.
            StripeChargeCreateOptions chargeOptions = new StripeChargeCreateOptions
            {
                Amount = (int)(details.TotalChargeAmount * 100), // Stripe amount is in cents
                Currency = "usd",
                Description = details.ChargeDescription,
                SourceTokenOrExistingSourceId = payment.Token
            };

            // The connected merchant account that receives the charge, passed as the connect
            // account id in the request options.
            string userId = _requestManager.GetServerSetting("Stripe_UserId");

            string apiKey;
            if (details.Settings.IsLive)
            {
                apiKey = STRIPE_LIVE_KEY;

            }
            else
            {
                apiKey = STRIPE_TEST_KEY;
            }
            StripeRequestOptions requestOptions = new StripeRequestOptions
            {
                ApiKey = apiKey,
                StripeConnectAccountId = userId
            };

            StripeChargeService chargeService = new StripeChargeService();

            // apply ssl 1.2 for stripe
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

            // ServicePointManager.SecurityProtocol, set just above, is a process-wide static, so
            // it affects every later HTTP connection. Errors from Create propagate to ChargeCard's
            // catch.
            StripeCharge charge = chargeService.Create(chargeOptions, requestOptions);

            // A charge returned with a failure message is turned into an exception, so ChargeCard
            // never records it.
            if (!string.IsNullOrEmpty(charge.FailureMessage))
            { throw new Exception(charge.FailureMessage); }

            // Card details are read through null-conditionals, so a source without card data
            // leaves them null. No cardholder name or reference number is set, so
            // AddChargeToTorlaro gets a null payee name for Stripe payments.
            return new OnlinePaymentReceipt
            {
                ProcessedBy = PaymentProcessor.Stripe,
                Date = charge.Created,
                BillDescription = details.ChargeDescription,
                LastFourOfCardNumber = charge.Source?.Card?.Last4,
                 PaymentMethod = charge.Source?.Card?.Brand,
                CurrentBillId = details.CurrentBillId,
                Lines = GetLines(details),
                CompanyLogo = details.Settings.CompanyLogo
            };
        }

        /// <summary>
        /// Builds receipt lines from the split: bill money, trust money and, for LawPay, the fee.
        /// </summary>
        private List<OnlinePaymentReceiptLine> GetLines(PaymentProcessingDetails details)
        {
            List<OnlinePaymentReceiptLine> lines = new List<OnlinePaymentReceiptLine>();

            // A split payment on a merchant that is not Both shows as one combined line, e.g. 300
            // to bills and 200 to trust on a Trust merchant gives a single 500 line; a Both
            // merchant gets two lines.
            if (details.TrustChargeAmount > 0 && details.OperatingChargeAmount > 0 && details.Settings.AccountType != PaymentProcessorAccountType.Both)
            {
                lines.Add(new OnlinePaymentReceiptLine { Description = "Outstanding Balance and Trust Replenishment", Amount = details.TotalChargeAmount });
            }
            else
            {
                if (details.OperatingChargeAmount > 0)
                {
                    lines.Add(new OnlinePaymentReceiptLine { Description = "Outstanding Balance", Amount = details.OperatingChargeAmount });
                }

                if (details.TrustChargeAmount > 0)
                {
                    lines.Add(new OnlinePaymentReceiptLine { Description = "Trust Replenishment", Amount = details.TrustChargeAmount });
                }
            }

            // The fee line appears only for LawPay, matching the charges, where only LawPay adds
            // the fee to the amount sent.
            if (details.TotalConvenienceFeeWithTax > 0 && details.Settings.ActiveProcessor == PaymentProcessor.LawPay)
            {
                lines.Add(new OnlinePaymentReceiptLine { Description = "Convenience Fee", Amount = details.TotalConvenienceFeeWithTax });
            }

            return lines;
        }

        private async Task<OnlinePaymentReceipt> SendToLawPay(PaymentProcessingDetails details, PaymentToProcess payment)
        {
            // Secret keys are read from server settings at charge time, separate from the LawPay
            // settings GetSettings used.
            LawPayKeys secretKeys = _requestManager.GetServerSettings<LawPayKeys>();

            string secretKey = string.Empty;
            string singleAccount = string.Empty;
            string operatingAccount = string.Empty;
            string trustAccount = string.Empty;
            bool multipleAccounts = details.hasMultipleAccounts;
            bool onlyTrustAccountSetup = false;
            // Account choice: only a trust account configured makes it the single account and
            // marks trust-only; only an operating account makes that the single account; both
            // configured means two charges. With neither, singleAccount stays empty and the final
            // else throws.
            if (details.Settings.IsLive)
            {
                secretKey = secretKeys.SecretKeyLive;
                if (string.IsNullOrEmpty(details.Settings.GeneralSettings.LawPaySettings.OperatingAccountLive))
                {
                    singleAccount = details.Settings.GeneralSettings.LawPaySettings.TrustAccountLive;
                    onlyTrustAccountSetup = true;
                }
                else if (string.IsNullOrEmpty(details.Settings.GeneralSettings.LawPaySettings.TrustAccountLive))
                {
                    singleAccount = details.Settings.GeneralSettings.LawPaySettings.OperatingAccountLive;
                }
                else
                {
                    operatingAccount = details.Settings.GeneralSettings.LawPaySettings.OperatingAccountLive;
                    trustAccount = details.Settings.GeneralSettings.LawPaySettings.TrustAccountLive;
                }


            }
            else
            {
                secretKey = secretKeys.SecretKeyTest;
                if (string.IsNullOrEmpty(details.Settings.GeneralSettings.LawPaySettings.OperatingAccountTest))
                {
                    singleAccount = details.Settings.GeneralSettings.LawPaySettings.TrustAccountTest;
                    onlyTrustAccountSetup = true;
                }
                else if (string.IsNullOrEmpty(details.Settings.GeneralSettings.LawPaySettings.TrustAccountTest))
                {
                    singleAccount = details.Settings.GeneralSettings.LawPaySettings.OperatingAccountTest;
                }
                else
                {
                    operatingAccount = details.Settings.GeneralSettings.LawPaySettings.OperatingAccountTest;
                    trustAccount = details.Settings.GeneralSettings.LawPaySettings.TrustAccountTest;
                }
            }

            // A missing secret key for the current mode stops the payment before any request is
            // sent.
            if (string.IsNullOrEmpty(secretKey))
            {
                throw new Exception("This merchant has not authorized credit card transactions.");
            }

            // Two-account merchants must be typed Both, or Trust when trust-only mode is on; any
            // other combination is refused as misconfigured.
            if (!string.IsNullOrEmpty(operatingAccount) && !string.IsNullOrEmpty(trustAccount))
            {
                if (details.Settings.AccountType != PaymentProcessorAccountType.Both)
                {
                    if (!details.Settings.OnlyMakePaymentsFromTrust)
                    {
                        throw new Exception("This merchant is not properly configured to process credit card transactions.");
                    }
                }
                if (details.Settings.OnlyMakePaymentsFromTrust)
                {
                    if (details.Settings.AccountType != PaymentProcessorAccountType.Trust)
                    {
                        throw new Exception("This merchant is not properly configured to process credit card transactions.");
                    }
                }

                // The trust charge uses a second token, so both tokens are checked before the
                // first charge is made.
                if (string.IsNullOrEmpty(payment.Token2))
                {
                    throw new Exception("Unable to process payment to trust.");
                }
                // One replenishment or none: the account on the bill decides how the amount
                // divides between the two charges.
                if (!multipleAccounts)
                {
                    LawPayCharge operating1Charge = null;


                    // In trust-only mode without a retainer, the operating charge carries just the
                    // fee; a zero fee makes SendToLawPay skip it and return null.
                    if (details.Settings.OnlyMakePaymentsFromTrust && (details.TrustOrRetainerAccountOnBill == null || !details.TrustOrRetainerAccountOnBill.IsRetainer))
                    {
                        operating1Charge = await SendToLawPay(secretKey, payment.Token, operatingAccount, details.TotalConvenienceFeeWithTax);
                    }
                    else if (details.TrustOrRetainerAccountOnBill != null && details.TrustOrRetainerAccountOnBill.IsRetainer)
                    {
                        // A retainer on the bill sends everything, bills and replenishment plus
                        // fee, to the operating account, and no trust charge is made.
                        operating1Charge = await SendToLawPay(secretKey, payment.Token, operatingAccount, details.TotalChargeAmount + details.TotalConvenienceFeeWithTax);
                    }
                    else
                    {
                        // Otherwise the bill portion plus fee goes to operating, e.g. 300 + 15 =
                        // 315, and the trust leftover is charged separately below.
                        operating1Charge = await SendToLawPay(secretKey, payment.Token, operatingAccount, details.OperatingChargeAmount + details.TotalConvenienceFeeWithTax);
                    }

                    LawPayCharge trust1Charge = null;
                    // The trust charge sits in a try so that its failure voids the operating
                    // charge already made before the error is rethrown.
                    try
                    {
                        if (details.Settings.OnlyMakePaymentsFromTrust && (details.TrustOrRetainerAccountOnBill == null || !details.TrustOrRetainerAccountOnBill.IsRetainer))
                        {
                            // Trust-only mode charges the whole entered amount to the trust
                            // account.
                            trust1Charge = await SendToLawPay(secretKey, payment.Token2, trustAccount, details.TotalChargeAmount);
                        }
                        else if (details.TrustOrRetainerAccountOnBill == null || !details.TrustOrRetainerAccountOnBill.IsRetainer)
                        {
                            trust1Charge = await SendToLawPay(secretKey, payment.Token2, trustAccount, details.TrustChargeAmount);
                        }

                        // Building the receipt is inside the try too, so an error there also voids
                        // the operating charge.
                        return GetLawPayReceipt(details, operating1Charge, trust1Charge);
                    }
                    catch (Exception)
                    {
                        // A null operating charge (zero amount, nothing sent) has nothing to void.
                        if (operating1Charge != null)
                        {
                            await VoidLawPayTransaction(secretKey, operating1Charge.Id, "Voiding operating charge because trust charge failed.");
                        }

                        throw;
                    }

                }
                else
                {

                    LawPayCharge operating1Charge = null;
                    // With several accounts the default account decides: if it is not a retainer
                    // and trust-only mode is on, operating carries only the fee.
                    if (details.Settings.OnlyMakePaymentsFromTrust && !details.TrustAccount.IsRetainer)
                    {
                        operating1Charge = await SendToLawPay(secretKey, payment.Token, operatingAccount, details.TotalConvenienceFeeWithTax);
                    }
                    else
                    {
                        // Otherwise operating takes bills, retainer replenishments and fee, e.g.
                        // 300 + 100 + 18 = 418.
                        operating1Charge = await SendToLawPay(secretKey, payment.Token, operatingAccount, details.OperatingChargeAmount + details.AmountToOperating + details.TotalConvenienceFeeWithTax);
                    }

                    LawPayCharge trust1Charge = null;
                    try
                    {
                        // The trust charge is skipped when the default account is a retainer; then
                        // the trust-side money has already gone through operating.
                        if (details.Settings.OnlyMakePaymentsFromTrust && !details.TrustAccount.IsRetainer)
                        {
                            trust1Charge = await SendToLawPay(secretKey, payment.Token2, trustAccount, details.TotalChargeAmount);
                        }
                        else if (!details.TrustAccount.IsRetainer)
                        {
                            // Takes AmountToDepositToTrust, e.g. 200 for the trust replenishments,
                            // or the whole leftover minus retainers when overpayments are allowed.
                            trust1Charge = await SendToLawPay(secretKey, payment.Token2, trustAccount, details.AmountToDepositToTrust);

                        }

                        return GetLawPayReceipt(details, operating1Charge, trust1Charge);
                    }
                    catch (Exception)
                    {
                        if (operating1Charge != null)
                        {
                            await VoidLawPayTransaction(secretKey, operating1Charge.Id, "Voiding operating charge because trust charge failed.");
                        }

                        throw;
                    }
                }
            }
            else if (!string.IsNullOrEmpty(singleAccount))
            {
                // A lone operating account cannot take trust money; this check runs before the
                // account-type checks.
                if (details.TrustChargeAmount > 0 && !onlyTrustAccountSetup)
                {
                    throw new ValidationException("This merchant is not setup to accept Trust payments.  Please contact them if you wish to replenish your trust account.");
                }

                // A lone trust account must come with a Trust merchant type, and a lone operating
                // account with an Operating type.
                if (onlyTrustAccountSetup && details.Settings.AccountType != PaymentProcessorAccountType.Trust)
                {
                    throw new Exception("This merchant is not properly configured to process credit card transactions.");
                }

                if (!onlyTrustAccountSetup && details.Settings.AccountType != PaymentProcessorAccountType.Operating)
                {
                    throw new Exception("This merchant is not properly configured to process credit card transactions.");
                }

                // A trust-only setup cannot carry a convenience fee, since the fee would land in
                // trust.
                if (onlyTrustAccountSetup && details.Settings.AccountType == PaymentProcessorAccountType.Trust && details.TotalConvenienceFeeWithTax > 0)
                {
                    throw new Exception("This merchant needs to setup an Operating Account in order to process Credit Card Convenience Fee.");
                }

                // The whole entered amount plus fee goes to the single account in one charge.
                LawPayCharge operating1Charge = await SendToLawPay(secretKey, payment.Token, singleAccount, details.TotalChargeAmount + details.TotalConvenienceFeeWithTax);

                return GetLawPayReceipt(details, operating1Charge, null);

            }
            else
            {
                // Neither a key-checked account pair nor a single account could be found for the
                // current mode.
                throw new Exception("Unable to determine the account to use for this transaction.");
            }
        }

        private OnlinePaymentReceipt GetLawPayReceipt(PaymentProcessingDetails details, LawPayCharge charge1, LawPayCharge charge2)
        {
            // The operating charge supplies card details and date when it exists; otherwise the
            // trust charge does.
            LawPayCharge charge = null;
            if (charge1 != null)
            {
                charge = charge1;
            }
            else
            {
                charge = charge2;
            }

            OnlinePaymentReceipt ret = new OnlinePaymentReceipt
            {
                ProcessedBy = PaymentProcessor.LawPay,
                BillDescription = details.ChargeDescription,
                CurrentBillId = details.CurrentBillId,
                LastFourOfCardNumber = charge.PaymentMethod.CardNumber,
                CompanyLogo = details.Settings.CompanyLogo,
                PaymentMethod = charge.PaymentMethod.CardType,
                Lines = GetLines(details),
                CardholderName = charge.PaymentMethod.CardholderName
            };


            // With two charges each reference is kept, and the receipt shows both codes as "A, B".
            if (charge1 != null && charge2 != null)
            {
                details.PaymentReferenceNumber = charge1.AuthorizationCode;
                details.TrustReferenceNumber = charge2.AuthorizationCode;
                ret.ReferenceNumber = string.Format("{0}, {1}", charge1.AuthorizationCode, charge2.AuthorizationCode);
            }
            else
            {
                // With one charge its code becomes both references, so trust deposit notes carry
                // the same code as the payment credit.
                details.PaymentReferenceNumber = charge.AuthorizationCode;
                details.TrustReferenceNumber = charge.AuthorizationCode;
                ret.ReferenceNumber = charge.AuthorizationCode;
            }

            // Falls back to the current UTC time when LawPay returns no creation date.
            if (charge.CreateDate.HasValue)
            {
                ret.Date = charge.CreateDate.Value;
            }
            else
            {
                ret.Date = DateTime.UtcNow;
            }

            return ret;
        }

        private async Task<LawPayCharge> SendToLawPay(string secretKey, string token, string accountId, decimal amountInDollars)
        {
            // A zero or negative amount sends nothing and returns null; callers treat null as no
            // charge, e.g. GetLawPayReceipt uses the other charge and the void step is skipped.
            if (amountInDollars > 0)
            {
                RestRequest request = new RestRequest(Method.POST);

                // The token, target account and dollar amount go in the JSON body of a POST to the
                // charges endpoint.
                LawPayChargeRequest chargeRequest = new LawPayChargeRequest(token, accountId, amountInDollars);
                request.AddJsonBody(chargeRequest);

                RestClientTls12 client = new RestClientTls12(LawPayBaseUrl + "/charges");
                client.Authenticator = new HttpBasicAuthenticator(secretKey, string.Empty);

                var result = await client.ExecuteTaskAsync(request);

                // A non-success status becomes a LawPayException carrying the status and response
                // body.
                if (!MesaUtilsBase.IsSuccessStatusCode(result.StatusCode))
                {
                    throw new LawPayException("charging your card", (int)result.StatusCode, result.Content);
                }

                return JsonConvert.DeserializeObject<LawPayCharge>(result.Content);
            }

            return null;
        }

        private async Task<bool> VoidLawPayTransaction(string secretKey, string transactionid, string reference = "")
        {
            // Both checks run before any request; a missing id or key throws instead of returning
            // false.
            if (string.IsNullOrEmpty(transactionid))
            {
                throw new ArgumentNullException("transactionid", "Unable to void the transaction without an ID.");
            }

            if (string.IsNullOrEmpty(secretKey))
            {
                throw new Exception("This merchant has not authorized credit card transactions.");
            }

            // The void endpoint takes the transaction id in its path.
            string url = string.Format("{0}/transactions/{1}/void", LawPayBaseUrl, transactionid);

            RestRequest request = new RestRequest(Method.POST);
            // With a reference, the JSON body carries it; without one, only a JSON Content-Type
            // header is added and no body is sent.
            if (!string.IsNullOrEmpty(reference))
            {
                request.AddJsonBody(new { reference = reference });
            }
            else
            {
                request.AddHeader("Content-Type", "application/json");
            }

            RestClientTls12 client = new RestClientTls12(url);
            client.Authenticator = new HttpBasicAuthenticator(secretKey, string.Empty);



            var result = await client.ExecuteTaskAsync(request);

            if (!MesaUtilsBase.IsSuccessStatusCode(result.StatusCode))
            {
                throw new LawPayException("voiding a transaction", (int)result.StatusCode, result.Content);
            }

            // Returns true on success and throws otherwise, so callers never see false.
            return true;
        }

        /// <summary>
        /// Adds the submitted payment via a new payment posted and applied to the
        /// submitted invoice
        /// </summary>
        /// <param name="details"></param>
        private void AddChargeToTorlaro(PaymentProcessingDetails details, DateTime paymentDate, string cardHolderName)
        {
            // A new billing helper per call; its settings decide whether trust deposits also post
            // to a bank account.
            BillingHelper billingHelper = new BillingHelper(_requestManager);

            // E.g. "Payment through LawPay."; reference numbers are appended per deposit below.
            string transactionNote = string.Format("Payment through {0}.", details.Settings.ActiveProcessor.ToString());

            // On a Trust merchant the card money arrives in trust, so the bill portion is first
            // deposited into the default trust account and later paid out by a trust-transfer
            // payment credit.
            if (details.Settings.AccountType == PaymentProcessorAccountType.Trust && details.OperatingChargeAmount > 0)
            {
                // Add a deposit to the matter's default trust account
                string transactionType = MesaUtilsBase.GetEnumDescription(TrustTransactionTypes.Deposit);
                string transactionNotes = transactionNote;
                if (!string.IsNullOrEmpty(details.TrustReferenceNumber))
                {
                    transactionNotes += " Reference #: " + details.TrustReferenceNumber;
                }

                int? bankAccountId = null;
                // If using accounting and the subsystem is turned on, post the transaction to the bank account
                // also, which should be linked to a Payment Processor
                if (billingHelper.Settings.MainSettings.IncludeAccounting && billingHelper.Settings.MainSettings.AccountingTurnedOn)
                {
                    // The retainer check below runs second, so a retainer default account
                    // overrides this value even when accounting is off.
                    bankAccountId = -2;
                }
                if (details.TrustAccount.IsRetainer)
                {
                    bankAccountId = -1;
                }
                decimal amountToUse = details.OperatingChargeAmount;
                // The default account's own replenishment is folded into this deposit, taken off
                // the amount to split and removed from its list, so the loops below do not deposit
                // it a second time.
                if (details.hasMultipleAccounts)
                {
                    // E.g. bills 300, default trust account needing 200, another trust account
                    // needing 100, AmountToDepositToTrust 300: the deposit becomes 500,
                    // AmountToDepositToTrust drops to 100, and only the other account remains in
                    // the list.
                    decimal ownReplenishment;
                    if (details.RetainerAccountsForReplenishment.Where(x => x.TrustAccountId == details.TrustAccount.TrustAccountId).Any())
                    {
                        ownReplenishment = details.RetainerAccountsForReplenishment.Where(x => x.TrustAccountId == details.TrustAccount.TrustAccountId).Sum(x => x.TrustReplenishmentRequired);
                        amountToUse = amountToUse + ownReplenishment;
                        details.AmountToOperating = details.AmountToOperating - ownReplenishment;
                        details.RetainerAccountsForReplenishment.RemoveAll(x => x.TrustAccountId == details.TrustAccount.TrustAccountId);
                    }
                    else if (details.TrustAccountsForReplenishment.Where(x => x.TrustAccountId == details.TrustAccount.TrustAccountId).Any())
                    {
                        ownReplenishment = details.TrustAccountsForReplenishment.Where(x => x.TrustAccountId == details.TrustAccount.TrustAccountId).Sum(x => x.TrustReplenishmentRequired);
                        amountToUse = amountToUse + ownReplenishment;
                        details.AmountToDepositToTrust = details.AmountToDepositToTrust - ownReplenishment;
                        details.TrustAccountsForReplenishment.RemoveAll(x => x.TrustAccountId == details.TrustAccount.TrustAccountId);
                    }
                }
                else
                {
                    // With one replenishment, if it belongs to the default account its amount
                    // replaces the deposit and is zeroed, so the single-replenishment branches
                    // below skip it.
                    if (details.RetainerAccountsForReplenishment.Where(x => x.TrustAccountId == details.TrustAccount.TrustAccountId).Any())
                    {
                        amountToUse = details.AmountToOperating;
                        details.AmountToOperating = 0;
                    }
                    else if (details.TrustAccountsForReplenishment.Where(x => x.TrustAccountId == details.TrustAccount.TrustAccountId).Any())
                    {
                        // On a Trust merchant AmountToDepositToTrust already equals the whole
                        // entered amount, so this one deposit covers bills and replenishment, e.g.
                        // 500.
                        amountToUse = details.AmountToDepositToTrust;
                        details.AmountToDepositToTrust = 0;
                    }
                    else if (!details.RetainerAccountsForReplenishment.Any() && !details.TrustAccountsForReplenishment.Any())
                    {
                        // With no replenishment at all the whole payment, bills and any
                        // overpayment, goes to the default account in one deposit.
                        amountToUse = details.OperatingChargeAmount + details.TrustChargeAmount;
                    }
                }
                // CreateTrustTransaction logs and swallows save errors, so later deposits and the
                // payment credit are still attempted.
                CreateTrustTransaction(
                                billingHelper,
                                transactionType,
                                details.BillableId,
                                paymentDate,
                                details.TrustAccount.TrustAccountId,
                                cardHolderName,
                                amountToUse,
                                bankAccountId,
                                transactionNotes,
                                methodType: "Credit Card");
            }

            // Each remaining trust replenishment gets its full required amount, and anything left
            // of AmountToDepositToTrust goes to the default account.
            if (details.hasMultipleAccounts)
            {
                if (details.AmountToDepositToTrust > 0)
                {
                    decimal amountUsed = 0.0m;
                    foreach (InvoiceTrustModel replenishment in details.TrustAccountsForReplenishment)
                    {
                        string transactionType = MesaUtilsBase.GetEnumDescription(TrustTransactionTypes.Deposit);
                        string transactionNotes = transactionNote;
                        if (!string.IsNullOrEmpty(details.TrustReferenceNumber))
                        {
                            transactionNotes += " Reference #: " + details.TrustReferenceNumber;
                        }

                        int? bankAccountId = null;
                        // If using accounting and the subsystem is turned on, post the transaction to the bank account
                        // also, which should be linked to a Payment Processor
                        if (billingHelper.Settings.MainSettings.IncludeAccounting && billingHelper.Settings.MainSettings.AccountingTurnedOn)
                        {
                            bankAccountId = -2;
                        }
                        CreateTrustTransaction(
                                        billingHelper,
                                        transactionType,
                                        details.BillableId,
                                        paymentDate,
                                        replenishment.TrustAccountId,
                                        cardHolderName,
                                        replenishment.TrustReplenishmentRequired,
                                        bankAccountId,
                                        transactionNotes,
                                        methodType: "Credit Card");

                        // Totals the deposits made, e.g. 200 + 100 = 300 against a 350 deposit
                        // amount leaves 50 for the default account below.
                        amountUsed = amountUsed + replenishment.TrustReplenishmentRequired;

                    }
                    // Only an amount above the listed replenishments, such as an allowed
                    // overpayment, reaches this extra deposit.
                    if (amountUsed < details.AmountToDepositToTrust)
                    {
                        string transactionType = MesaUtilsBase.GetEnumDescription(TrustTransactionTypes.Deposit);
                        string transactionNotes = transactionNote;
                        if (!string.IsNullOrEmpty(details.TrustReferenceNumber))
                        {
                            transactionNotes += " Reference #: " + details.TrustReferenceNumber;
                        }

                        int? bankAccountId = null;
                        // If using accounting and the subsystem is turned on, post the transaction to the bank account
                        // also, which should be linked to a Payment Processor
                        if (billingHelper.Settings.MainSettings.IncludeAccounting && billingHelper.Settings.MainSettings.AccountingTurnedOn)
                        {
                            bankAccountId = -2;
                        }
                        CreateTrustTransaction(
                                        billingHelper,
                                        transactionType,
                                        details.BillableId,
                                        paymentDate,
                                        details.TrustAccount.TrustAccountId,
                                        cardHolderName,
                                        details.AmountToDepositToTrust - amountUsed,
                                        bankAccountId,
                                        transactionNotes,
                                        methodType: "Credit Card");
                    }
                }

                if (details.AmountToOperating > 0)
                {
                    // Each retainer replenishment is deposited at its full required amount and
                    // marked as a retainer transaction.
                    foreach (var replenishment in details.RetainerAccountsForReplenishment)
                    {
                        string transactionType = MesaUtilsBase.GetEnumDescription(TrustTransactionTypes.Deposit);
                        string transactionNotes = transactionNote;
                        if (!string.IsNullOrEmpty(details.TrustReferenceNumber))
                        {
                            transactionNotes += " Reference #: " + details.TrustReferenceNumber;
                        }

                        int? bankAccountId = null;
                        // Retainer deposits use a different bank account id than trust deposits
                        // when accounting is on; with accounting off none is set.
                        if (billingHelper.Settings.MainSettings.IncludeAccounting && billingHelper.Settings.MainSettings.AccountingTurnedOn)
                        {
                            bankAccountId = -1;
                        }

                        CreateTrustTransaction(
                                        billingHelper,
                                        transactionType,
                                        details.BillableId,
                                        paymentDate,
                                        replenishment.TrustAccountId,
                                        cardHolderName,
                                        replenishment.TrustReplenishmentRequired,
                                        bankAccountId,
                                        transactionNotes,
                                        isRetainer: true,
                                        methodType: "Credit Card");
                    }
                }

            }
            else if (details.AmountToDepositToTrust > 0 && details.TrustOrRetainerAccountOnBill != null && !details.TrustOrRetainerAccountOnBill.IsRetainer) // Single Replenishment
            {
                // Add a deposit to the matter's default trust account
                string transactionType = MesaUtilsBase.GetEnumDescription(TrustTransactionTypes.Deposit);
                string transactionNotes = transactionNote;
                if (!string.IsNullOrEmpty(details.TrustReferenceNumber))
                {
                    transactionNotes += " Reference #: " + details.TrustReferenceNumber;
                }

                int? bankAccountId = null;
                // If using accounting and the subsystem is turned on, post the transaction to the bank account
                // also, which should be linked to a Payment Processor
                if (billingHelper.Settings.MainSettings.IncludeAccounting && billingHelper.Settings.MainSettings.AccountingTurnedOn)
                {
                    bankAccountId = -2;
                }
                // The deposit goes to the replenishment's own account, which may differ from the
                // default account.
                CreateTrustTransaction(
                                billingHelper,
                                transactionType,
                                details.BillableId,
                                paymentDate,
                                details.TrustOrRetainerAccountOnBill.TrustAccountId,
                                cardHolderName,
                                details.AmountToDepositToTrust,
                                bankAccountId,
                                transactionNotes,
                                methodType: "Credit Card");
            }
            else if (details.TrustOrRetainerAccountOnBill != null && details.TrustOrRetainerAccountOnBill.IsRetainer && details.AmountToOperating > 0)
            {
                string transactionType = MesaUtilsBase.GetEnumDescription(TrustTransactionTypes.Deposit);
                string transactionNotes = transactionNote;
                if (!string.IsNullOrEmpty(details.TrustReferenceNumber))
                {
                    transactionNotes += " Reference #: " + details.TrustReferenceNumber;
                }

                int? bankAccountId = null;
                if (billingHelper.Settings.MainSettings.IncludeAccounting && billingHelper.Settings.MainSettings.AccountingTurnedOn)
                {
                    bankAccountId = -1;
                }

                // The retainer on the bill receives AmountToOperating, which the single-account
                // rules set from the entered amount or its leftover.
                CreateTrustTransaction(
                                billingHelper,
                                transactionType,
                                details.BillableId,
                                paymentDate,
                                details.TrustOrRetainerAccountOnBill.TrustAccountId,
                                cardHolderName,
                                details.AmountToOperating,
                                bankAccountId,
                                transactionNotes,
                                isRetainer: true,
                                methodType: "Credit Card");
            }
            else if (details.AmountToDepositToTrust > 0) // no trust replenishment at all but seems to need replenishment, maybe loaded the invoice that is no longer unbilled
            {
                // Add a deposit to the matter's default trust account
                string transactionType = MesaUtilsBase.GetEnumDescription(TrustTransactionTypes.Deposit);
                string transactionNotes = transactionNote;
                if (!string.IsNullOrEmpty(details.TrustReferenceNumber))
                {
                    transactionNotes += " Reference #: " + details.TrustReferenceNumber;
                }

                int? bankAccountId = null;
                // If using accounting and the subsystem is turned on, post the transaction to the bank account
                // also, which should be linked to a Payment Processor
                if (billingHelper.Settings.MainSettings.IncludeAccounting && billingHelper.Settings.MainSettings.AccountingTurnedOn)
                {
                    bankAccountId = -2;
                }
                // Falls back to the default trust account when no replenishment account can take
                // the deposit.
                CreateTrustTransaction(
                                billingHelper,
                                transactionType,
                                details.BillableId,
                                paymentDate,
                                details.TrustAccount.TrustAccountId,
                                cardHolderName,
                                details.AmountToDepositToTrust,
                                bankAccountId,
                                transactionNotes,
                                methodType: "Credit Card");
            }

            // The bill portion becomes one payment credit distributed over the invoices
            // GetBillsToPay chose.
            if (details.OperatingChargeAmount > 0)
            {
                PaymentCredit payment = new PaymentCredit
                {
                    DateReceived = paymentDate,
                    BillableObjectId = details.BillableId,
                    ClientId = details.ClientId,
                    Amount = details.OperatingChargeAmount,
                    Notes = transactionNote,
                    Distributions = details.BillsToPay,
                    ReferenceNumber = details.PaymentReferenceNumber
                };

                // Each distribution gets the payment date; this changes the BillsToPay objects in
                // details itself.
                foreach (PaymentCreditDistribution d in payment.Distributions)
                {
                    d.DistributionDate = payment.DateReceived;
                }

                // Operating and Both merchants record a card payment against the payment account
                // configured on the billable, or failing that the client, with −1 when neither
                // setting parses.
                if (details.Settings.AccountType == PaymentProcessorAccountType.Operating
                    || details.Settings.AccountType == PaymentProcessorAccountType.Both)
                {
                    payment.PaymentCreditType = "Credit Card";
                    int paymentAccountId = -1;

                    if (details.BillableId != Guid.Empty)
                    {
                        paymentAccountId = MesaUtilsBase.ParseInteger(_requestManager.GetObjectThenSystemSetting(
                            details.BillableId, "AccountingSettings", "PaymentAccountId"), -1);

                    }
                    else if (details.ClientId != Guid.Empty)
                    {
                        paymentAccountId = MesaUtilsBase.ParseInteger(_requestManager.GetObjectThenSystemSetting(
                            details.ClientId, "AccountingSettings", "PaymentAccountId"), -1);
                    }

                    payment.AccountId = paymentAccountId;

                    // The fee and its tax are added to the credit amount, e.g. bills 300, fee 9.50
                    // and tax 0.50 give 310.
                    if (details.ApplyConvenienceFee && details.ConvenienceFee > 0)
                    {
                        payment.ConvenienceFee = details.ConvenienceFee;
                        payment.ConvenienceFeeAccountId = details.ConvenienceFeeAccountId;
                        payment.Amount += details.ConvenienceFee;
                        if (details.IsConvenienceFeeTaxable && details.ConvenienceFeeTax > 0)
                        {
                            payment.ConvenienceFeeTax = details.ConvenienceFeeTax;
                            payment.ConvenienceFeeTaxAccountId = details.ConvenienceFeeTaxAccountId;
                            payment.Amount += payment.ConvenienceFeeTax;
                        }
                    }
                }
                else if (details.TrustAccount.IsRetainer && details.Settings.AccountType == PaymentProcessorAccountType.Trust)
                {
                    // On a Trust merchant with a retainer default account, the bills are paid by a
                    // transfer out of that retainer, posted to its liability account.
                    payment.PaymentCreditType = "Retainer Account";
                    payment.PaymentCreditTypeCategory = PaymentTypeCategories.TrustTransfer;
                    payment.TrustAccountId = details.TrustAccount.TrustAccountId;
                    payment.AccountId = details.TrustAccount.LiabilityAccountId;
                }
                else if (details.Settings.AccountType == PaymentProcessorAccountType.Trust)
                {
                    // On a Trust merchant the bills are paid by transfer from the default trust
                    // account deposited into above.
                    payment.PaymentCreditType = "Trust Account";
                    payment.PaymentCreditTypeCategory = PaymentTypeCategories.TrustTransfer;
                    payment.TrustAccountId = details.TrustAccount.TrustAccountId;
                    payment.AccountId = -5;
                }
                // SavePaymentCredit can report failure through the error string or by throwing;
                // both routes end in the catch, which logs and continues.
                string error = "";
                Guid savedPaymentId = Guid.Empty;
                try
                {
                    savedPaymentId = billingHelper.SavePaymentCredit(payment, ref error, fromPaymentProcessor: true);
                    if (!string.IsNullOrEmpty(error))
                    {
                        throw new Exception(error);
                    }
                    string paymentInfoString = GetPaymentInfoString(payment, savedPaymentId);
                    _log.Messages += string.Format(" SavePaymentCredit success. PaymentCredit Info: {0}\n", paymentInfoString);
                }
                catch (Exception ex)
                {
                    // savedPaymentId shows whether a record was created before the failure, so the
                    // log tells a partial save from no save.
                    string wasSaved = savedPaymentId == Guid.Empty ? "NO" : "YES";
                    string paymentInfoString = GetPaymentInfoString(payment, savedPaymentId);
                    _log.Messages += string.Format(" SavePaymentCredit Exception. Successful creation? {0}; PaymentCredit Info: {1}; Message: {2}\n", wasSaved, paymentInfoString, ex.Message);
                }

                // Auto send to QuickBooks Online, if set
                if (string.IsNullOrEmpty(error) && _requestManager.GetServerSettingBool("QuickBooks_AutoPaymentToQuickBooks", false))
                {
                    try
                    {
                        // Push failures are ignored, so a payment already stored is never undone
                        // by the export.
                        _requestManager.QuickbooksAdd((int)ConnectiveObject.PaymentCredit, payment.Id, "");
                    }
                    catch
                    {
                        // Do nothing
                    }
                }
            }
            // The fee needs its own credit when no card payment credit carried it: either no money
            // went to bills, or the bill credit was a trust transfer.
            if (details.TotalConvenienceFeeWithTax > 0)
            {
                if (details.OperatingChargeAmount <= 0 || details.Settings.AccountType == PaymentProcessorAccountType.Trust)
                {
                    // A client-level credit with no billable and no distributions; its amount is
                    // the whole fee including tax, e.g. 10.00.
                    PaymentCredit paymentConv = new PaymentCredit
                    {
                        DateReceived = paymentDate,
                        ClientId = details.ClientId,
                        Amount = details.TotalConvenienceFeeWithTax,
                        Notes = transactionNote,
                        ReferenceNumber = details.PaymentReferenceNumber
                    };
                    paymentConv.PaymentCreditType = "Credit Card";
                    int paymentAccountId = -1;


                    if (details.ClientId != Guid.Empty)
                    {
                        paymentAccountId = MesaUtilsBase.ParseInteger(_requestManager.GetObjectThenSystemSetting(
                            details.ClientId, "AccountingSettings", "PaymentAccountId"), -1);
                    }

                    // Only the client's payment account setting is consulted here, since this
                    // credit has no billable.
                    paymentConv.AccountId = paymentAccountId;

                    // Fee and tax are recorded on the credit but not added to its amount, which
                    // already holds the full total.
                    if (details.ApplyConvenienceFee && details.ConvenienceFee > 0)
                    {
                        paymentConv.ConvenienceFee = details.ConvenienceFee;
                        paymentConv.ConvenienceFeeAccountId = details.ConvenienceFeeAccountId;
                        if (details.IsConvenienceFeeTaxable && details.ConvenienceFeeTax > 0)
                        {
                            paymentConv.ConvenienceFeeTax = details.ConvenienceFeeTax;
                            paymentConv.ConvenienceFeeTaxAccountId = details.ConvenienceFeeTaxAccountId;
                        }
                    }

                    string error = "";
                    Guid savedPaymentId = Guid.Empty;
                    try
                    {
                        savedPaymentId = billingHelper.SavePaymentCredit(paymentConv, ref error, fromPaymentProcessor: true);
                        if (!string.IsNullOrEmpty(error))
                        {
                            throw new Exception(error);
                        }

                        string paymentInfoString = GetPaymentInfoString(paymentConv, savedPaymentId);
                        _log.Messages += string.Format(" SavePaymentCredit success. PaymentCredit Info: {0}\n", paymentInfoString);
                    }
                    catch (Exception ex)
                    {
                        string wasSaved = savedPaymentId == Guid.Empty ? "NO" : "YES";
                        string paymentInfoString = GetPaymentInfoString(paymentConv, savedPaymentId);
                        _log.Messages += string.Format(" SavePaymentCredit Exception. Successful creation? {0}; PaymentCredit Info: {1}; Message: {2}\n", wasSaved, paymentInfoString, ex.Message);
                    }

                    // Auto send to QuickBooks Online, if set
                    if (string.IsNullOrEmpty(error) && _requestManager.GetServerSettingBool("QuickBooks_AutoPaymentToQuickBooks", false))
                    {
                        try
                        {
                            _requestManager.QuickbooksAdd((int)ConnectiveObject.PaymentCredit, paymentConv.Id, "");
                        }
                        catch
                        {
                            // Do nothing
                        }
                    }
                }
            }
        }

        private bool CreateTrustTransaction(BillingHelper bhelper, string transactionType, Guid matterId, DateTime postedDate
                                                , int trustAccountId, string payTo = "", decimal creditAmount = 0, int? bankAccountId = null
                                                , string notes = "", bool isRetainer = false, string methodType = "Credit Card")
        {
            // Returns true only when SaveTransaction returned without throwing; either way a line
            // is added to the log's messages.
            CBObjectData transactionObj = null;
            bool wasSaved = false;
            AccountTransaction transaction = null;
            try
            {
                transaction = new AccountTransaction()
                {
                    TransactionType = transactionType,
                    MatterId = matterId,
                    PostedDate = postedDate,
                    CreditAmount = creditAmount,
                    MethodType = methodType,
                    TrustAccountId = trustAccountId,
                    BankAccountId = bankAccountId,
                    PayTo = payTo,
                    IsRetainerTrustAccount = isRetainer
                };
                transactionObj = bhelper.SaveTransaction(transaction, notes);
                wasSaved = true;
                string transactionInfoString = GetTrustTransactionInfoString(transaction, transactionObj);
                _log.Messages += string.Format(" SaveTransaction success. Transaction Info: {0}\n", transactionInfoString);
            }
            catch (Exception ex)
            {
                // A save can fail after an object came back, so the log records whether a
                // non-empty id exists.
                string wasSavedStr = transactionObj != null && MesaUtilsBase.ParseGuid(transactionObj.ID) != Guid.Empty ? "YES" : "NO";
                string transactionInfoString = GetTrustTransactionInfoString(transaction, transactionObj);
                _log.Messages += string.Format(" SaveTransaction Exception. Successful creation? {0}; Transaction Info: {1}; Message: {2}\n", wasSavedStr, transactionInfoString, ex.Message);
            }
            return wasSaved;
        }

        private string GetTrustTransactionInfoString(AccountTransaction t, CBObjectData transactionObj)
        {
            // A transaction that was never built logs as empty.
            if (t == null)
            {
                return string.Empty;
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            string id = string.Empty;
            // The id is shown only when it parses to a non-empty guid.
            if (transactionObj != null && MesaUtilsBase.ParseGuid(transactionObj.ID) != Guid.Empty)
            {
                id = transactionObj.ID;
            }
            // Amounts are formatted as currency and dates in ISO form for the log.
            sb.AppendFormat("ID {0}, TransactionType {1}, MatterId {2}, PostedDate {3}, CreditAmount {4}", id, t.TransactionType, t.MatterId, DateMethods.ToIsoString(t.PostedDate), t.CreditAmount.ToString("C"));
            sb.AppendFormat(", TrustAccountId {0}, BankAccountId {1}, PayTo {2}, IsRetainerTrustAccount? {3}", t.TrustAccountId, t.BankAccountId, t.PayTo, t.IsRetainerTrustAccount ? "YES" : "NO");

            return sb.ToString();
        }

        private string GetPaymentInfoString(PaymentCredit p, Guid savedPaymentId)
        {
            if (p == null)
            {
                return string.Empty;
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // An unsaved payment logs with a blank id.
            string id = savedPaymentId == Guid.Empty ? string.Empty : savedPaymentId.ToString();
            sb.AppendFormat("ID {0}, DateReceived {1}, ClientId {2}, BillableObjectId {3}, Amount {4}", id, DateMethods.ToIsoString(p.DateReceived), p.ClientId, p.BillableObjectId, p.Amount.ToString("C"));
            string hasDistributions = MesaUtilsBase.CollectionIsNullOrEmpty(p.Distributions) ? "NO" : "YES";
            sb.AppendFormat(", Has Distributions? {0}", hasDistributions);
            sb.AppendFormat(", ReferenceNumber {0}, PaymentCreditType {1}, AccountId {2}, PaymentCreditTypeCategory {3}", p.ReferenceNumber, p.PaymentCreditType, p.AccountId, p.PaymentCreditTypeCategory.ToString());
            sb.AppendFormat(", TrustAccountId {0}, Notes {1}", p.TrustAccountId, p.Notes);
            // Fee fields are included only when a fee or tax was recorded on the credit.
            if (p.ConvenienceFee != 0 || p.ConvenienceFeeTax != 0)
            {
                sb.AppendFormat(", ConvenienceFee {0}, ConvenienceFeeAccountId {1}, ConvenienceFeeTax {2}, ConvenienceFeeTaxAccountId {3}", p.ConvenienceFee.ToString("C"), p.ConvenienceFeeAccountId, p.ConvenienceFeeTax.ToString("C"), p.ConvenienceFeeTaxAccountId);
            }

            return sb.ToString();
        }

        private void GetCurrentBillDetails(ref OnlinePaymentProcessor.PaymentProcessingDetails details)
        {
            // Lookup field ids come from server settings; a PaymentClientType of 4 reads the
            // bill-to contact field, any other value the bill-to company field.
            int billableLookupField = _requestManager.GetServerSettingInt("InvoiceBillableLookup", -1);
            int clientType = _requestManager.GetServerSettingInt("PaymentClientType", -1);
            int clientLookupField = -1;
            if (clientType == 4)
            { clientLookupField = _requestManager.GetServerSettingInt("Invoice_BillToContactField", -1); }
            else
            { clientLookupField = _requestManager.GetServerSettingInt("Invoice_BillToCompanyField", -1); }
            // Requests one invoice with its balance, billable lookup, client lookup and posted
            // flag; unconfigured lookups are requested as −1.
            ObjectListRequest request = new ObjectListRequest
            {
                ObjectIds = new List<Guid> { details.CurrentBillId },
                ObjectType = (int)ConnectiveObject.Invoice,
                Fields = new List<int> { (int)InvoiceLookupType.Balance, billableLookupField, clientLookupField, (int)InvoiceLookupType.Posted }
            };

            ObjectListResult results = _requestManager.ObjectListRequest(request);

            // When nothing comes back, details are left as they were, which keeps BillableId and
            // ClientId at Guid.Empty.
            if (results != null
                && !MesaUtilities.MesaUtilsBase.CollectionIsNullOrEmpty(results.Objects))
            {
                BasicObject currentBill = results.Objects[0];
                // Values that do not parse fall back to 0 for the balance and false for the posted
                // flag.
                details.CurrentBillBalance = MesaUtilsBase.ParseDecimal(currentBill.GetDataValue((int)InvoiceLookupType.Balance), 0);
                details.CurrentBillName = currentBill.Name;
                details.BillableId = MesaUtilsBase.ParseGuid(currentBill.GetDataValue(billableLookupField));
                details.ClientId = MesaUtilsBase.ParseGuid(currentBill.GetDataValue(clientLookupField));
                details.CurrentBillIsPosted = MesaUtilsBase.ParseBoolean(currentBill.GetDataValue((int)InvoiceLookupType.Posted), false);
            }
        }

        /// <summary>
        /// Determine which bills/invoices to pay for a specific payment.
        /// </summary>
        /// <param name="billableId"></param>
        /// <param name="paymentAmount"></param>
        /// <returns></returns>
        private List<PaymentCreditDistribution> GetBillsToPay(Guid billableId, decimal arBalance, decimal paymentAmount, out decimal totalPaid)
        {
            // Nothing is distributed when the AR balance or the payment is zero or negative;
            // totalPaid is then 0.
            totalPaid = 0;
            List<PaymentCreditDistribution> ret = new List<PaymentCreditDistribution>();
            if (arBalance > 0 && paymentAmount > 0)
            {
                // The payment never covers more than the AR balance, e.g. AR 300 and payment 500
                // distributes 300.
                decimal amountToDistribute = Math.Min(arBalance, paymentAmount);
                bool paymentFromNewToOld = _requestManager.GetServerSettingBool("PaymentProcessor_PayNewToOld", false);
                bool usePrebills = _requestManager.GetServerSettingBool(Mesa.MesaSysSettingsKeys.UsePrebills, false);
                // Open invoices come from a new payment built for the billable.
                PaymentCredit newPayment = _requestManager.GetNewPayment(billableId, noDistributions: false);
                if (!MesaUtilsBase.CollectionIsNullOrEmpty(newPayment.Invoices))
                {
                    if (usePrebills) // Remove unposted bills from the calculation
                    {
                        newPayment.Invoices.RemoveAll(x => !x.IsPosted);
                    }

                    if (newPayment.Invoices.Count > 0)
                    {
                        if (paymentFromNewToOld)
                        {
                            // With the setting on, the newest invoices are paid first; otherwise
                            // the returned order is kept.
                            newPayment.Invoices = newPayment.Invoices.OrderByDescending(i => i.IssueDate).ToList();
                        }

                        decimal amountToPayToInvoice = 0;
                        PaymentInvoice invoice;
                        for (int i = 0; i < newPayment.Invoices.Count; i++)
                        {
                            // E.g. invoices owing 100 and 250 with 300 to distribute: the first
                            // gets 100, leaving 200; the second gets 200, leaving 0, and the loop
                            // stops.
                            invoice = newPayment.Invoices[i];
                            if (amountToDistribute >= invoice.AmountBalance)
                            {
                                amountToPayToInvoice = invoice.AmountBalance;
                            }
                            else
                            {
                                amountToPayToInvoice = amountToDistribute;
                            }

                            // Invoices with a zero or credit balance produce a non-positive amount
                            // and are skipped.
                            if (amountToPayToInvoice > 0)
                            {
                                totalPaid = totalPaid + amountToPayToInvoice;
                                amountToDistribute -= amountToPayToInvoice;
                                ret.Add(new PaymentCreditDistribution
                                {
                                    InvoiceId = invoice.Id,
                                    Amount = amountToPayToInvoice
                                });
                            }

                            // The amount to distribute only falls by what each invoice took, so it
                            // should not go below zero.
                            if (amountToDistribute < 0)
                            {
                                throw new Exception("Error calculating bills to pay.");
                            }

                            if (amountToDistribute == 0)
                            {
                                // Amount to distribute has been reached
                                break;
                            }
                        }
                    }
                }
            }
            // If the invoices owe less than the cap, totalPaid is smaller than the cap and the
            // rest becomes the trust-side amount.
            return ret;
        }

        public static decimal GetTrustReplenishment(ICBRequestManager requestManager, Guid billableId, Guid invoiceId)
        {
            // A temporary instance reuses the default account lookup; the result is that account's
            // required replenishment, or 0 when there is no default account.
            OnlinePaymentProcessor processor = new OnlinePaymentProcessor(requestManager);
            InvoiceTrustModel replenishment = processor.GetDefaultTrustAccount(billableId, invoiceId);

            if (replenishment != null)
            {
                return replenishment.TrustReplenishmentRequired;
            }

            return 0.0m;
        }

        private InvoiceTrustModel GetDefaultTrustAccount(Guid billableId, Guid invoiceId)
        {
            // Accounts come with calculated balances; an empty or null list means there is no
            // default account.
            List<InvoiceTrustModel> accounts = _requestManager.GetTrustAccountsWithCalculatedBal(billableId, invoiceId, true, false);
            if (!MesaUtilsBase.CollectionIsNullOrEmpty(accounts))
            {
                int trustAccountId;
                InvoiceTrustModel selectedAccount = null;
                // A trust account id set on the billable takes priority; a missing or non-numeric
                // setting falls back to the account flagged as default.
                if (int.TryParse(_requestManager.GetObjectSetting(billableId, "PaymentProcessor", "TorlaroTrustAccountToUse"), out trustAccountId))
                {
                    selectedAccount = accounts.FirstOrDefault(x => x.TrustAccountId == trustAccountId);
                }

                if (selectedAccount == null)
                {
                    selectedAccount = accounts.FirstOrDefault(x => x.IsDefault);
                }

                if (selectedAccount != null)
                {
                    return selectedAccount;
                }
            }


            // Null when the list is empty or neither the configured id nor a default flag matches.
            return null;
        }

        private List<InvoiceTrustModel> TrustAccountsForReplenishment(Guid billableId, Guid invoiceId)
        {
            // Same query as the retainer list but with a different final flag; null entries are
            // dropped.
            List<InvoiceTrustModel> unprocessedAccounts = _requestManager.GetTrustAccountsWithCalculatedBal(billableId, invoiceId, false, true);

            List<InvoiceTrustModel> invoiceReplenishment = new List<InvoiceTrustModel>();
            if (!MesaUtilsBase.CollectionIsNullOrEmpty(unprocessedAccounts))
            {
                foreach (var replenishment in unprocessedAccounts)
                {
                    if (replenishment != null)
                    {
                        invoiceReplenishment.Add(replenishment);
                    }
                }
            }
            // Only accounts that still need money are returned, so a fully funded account is never
            // a replenishment target.
            return invoiceReplenishment.Where(x => x.TrustReplenishmentRequired > 0).ToList();
        }

        private List<InvoiceTrustModel> RetainerAccountsForReplenishment(Guid billableId, Guid invoiceId)
        {
            // Mirror of TrustAccountsForReplenishment with the last flag false; the same null and
            // positive-amount filtering applies.
            List<InvoiceTrustModel> unprocessedAccounts = _requestManager.GetTrustAccountsWithCalculatedBal(billableId, invoiceId, false, false);

            List<InvoiceTrustModel> invoiceReplenishment = new List<InvoiceTrustModel>();
            if (!MesaUtilsBase.CollectionIsNullOrEmpty(unprocessedAccounts))
            {
                foreach (var replenishment in unprocessedAccounts)
                {
                    if (replenishment != null)
                    {
                        invoiceReplenishment.Add(replenishment);
                    }
                }
            }
            return invoiceReplenishment.Where(x => x.TrustReplenishmentRequired > 0).ToList();
        }

        private void ConvFeeCalculations(PaymentToProcess payment, ref PaymentProcessingDetails ret)
        {
            // Fee settings are read from the billable, falling back to system settings; the
            // minimum amount is server-wide. Unparsable values become false or 0.
            ret.ApplyConvenienceFee = MesaUtilsBase.ParseBoolean(_requestManager.GetObjectThenSystemSetting(ret.BillableId, "PaymentProcessor", "ApplyConvenienceFee"), false);
            ret.IsConvenienceFeeTaxable = MesaUtilsBase.ParseBoolean(_requestManager.GetObjectThenSystemSetting(ret.BillableId, "PaymentProcessor", "IsCreditCardConvenienceFeeTaxable"), false);
            decimal convFeeRate = MesaUtilsBase.ParseDecimal(_requestManager.GetObjectThenSystemSetting(ret.BillableId, "PaymentProcessor", "ConvenienceFeeRate"), 0);
            decimal convFeeTaxRate = MesaUtilsBase.ParseDecimal(_requestManager.GetObjectThenSystemSetting(ret.BillableId, "PaymentProcessor", "ConvenienceFeeTaxRate"), 0);
            decimal convFeeMinAmt = MesaUtilsBase.ParseDecimal(_requestManager.GetServerSetting("PaymentProcessor_MinAmountToHaveConvFeeApplied"), 0);
            int fromOption = MesaUtilsBase.ParseInteger(_requestManager.GetObjectThenSystemSetting(ret.BillableId, "PaymentProcessor", "ConvenienceFeeApplyOptions"), 0);

            // Stored option values other than BillPayments and TrustAndRetainerReplenishments fall
            // to Both, including a missing setting parsed as 0.
            switch (fromOption)
            {
                case (int)ConvFeeApplyOptions.BillPayments:
                    ret.option = ConvFeeApplyOptions.BillPayments;
                    break;
                case (int)ConvFeeApplyOptions.TrustAndRetainerReplenishments:
                    ret.option = ConvFeeApplyOptions.TrustAndRetainerReplenishments;
                    break;
                default:
                    ret.option = ConvFeeApplyOptions.Both;
                    break;

            }

            if (ret.ApplyConvenienceFee)
            {
                if (ret.option == ConvFeeApplyOptions.Both)
                {
                    // The minimum is exclusive: the base must exceed it. E.g. rate 0.03, payment
                    // 500 and minimum 0 give 15.00.
                    if (convFeeMinAmt < payment.AmountInDollars)
                    {
                        ret.TotalConvenienceFeeWithTax = payment.AmountInDollars * convFeeRate;
                    }
                }

                if (ret.option == ConvFeeApplyOptions.BillPayments)
                {
                    // Only the bill portion counts, e.g. 300 applied to bills at 0.03 gives 9.00.
                    if (convFeeMinAmt < ret.OperatingChargeAmount)
                    {
                        ret.TotalConvenienceFeeWithTax = ret.OperatingChargeAmount * convFeeRate;
                    }
                }

                if (ret.option == ConvFeeApplyOptions.TrustAndRetainerReplenishments)
                {
                    // With several accounts the base is retainer plus trust money, e.g. (100 +
                    // 200) × 0.03 = 9.00.
                    if (ret.hasMultipleAccounts)
                    {
                        if (convFeeMinAmt < ret.AmountToOperating + ret.AmountToDepositToTrust)
                        {
                            ret.TotalConvenienceFeeWithTax = (ret.AmountToOperating + ret.AmountToDepositToTrust) * convFeeRate;
                        }
                    }
                    else if (ret.TrustAccount != null && ret.TrustAccount.IsRetainer && convFeeMinAmt < ret.AmountToOperating)
                    {
                        ret.TotalConvenienceFeeWithTax = ret.AmountToOperating * convFeeRate;
                    }
                    else if (convFeeMinAmt < ret.AmountToDepositToTrust)
                    {
                        ret.TotalConvenienceFeeWithTax = ret.AmountToDepositToTrust * convFeeRate;
                    }
                }

                if (ret.TotalConvenienceFeeWithTax > 0)
                {
                    // Rounded down to cents, e.g. 333.33 × 0.03 = 9.9999 gives 9.99.
                    ret.TotalConvenienceFeeWithTax = MesaUtilsBase.RoundDecimalDown(ret.TotalConvenienceFeeWithTax, 2);
                }

                // Account ids are read whenever fees are on, even if the fee works out to zero.
                ret.ConvenienceFeeAccountId = _requestManager.GetStoredAccountSetting(ret.BillableId, DefaultAccountSettings.CreditCardConvenienceIncome);
                if (ret.IsConvenienceFeeTaxable)
                {
                    ret.ConvenienceFeeTaxAccountId = _requestManager.GetStoredAccountSetting(ret.BillableId, DefaultAccountSettings.CreditCardConvenienceTax);

                    // Tax is taken from the fee total and rounded up, e.g. 9.99 × 0.05 = 0.4995
                    // gives 0.50; ConvenienceFee then subtracts it from the total.
                    ret.ConvenienceFeeTax = MesaUtilsBase.RoundDecimalUp(ret.TotalConvenienceFeeWithTax * convFeeTaxRate, 2);
                }

                // A zero fee, such as a base below the minimum, switches fees off so no credit
                // carries fee fields.
                if (ret.TotalConvenienceFeeWithTax == 0)
                {
                    ret.ApplyConvenienceFee = false;
                }
            }
        }

        private void SaveLog()
        {
            try
            {
                if(_log != null)
                {
                    // Keeps a timestamp already set and otherwise stamps the current UTC time.
                    if(!_log.timestamp.HasValue)
                    {
                        _log.timestamp = DateTime.UtcNow;
                    }
                    // Any save error is swallowed, so logging cannot fail a charge or hide the
                    // exception ChargeCard rethrows.
                    _requestManager.SaveEntity<PaymentProcessorLogItem>(_log);
                }
            }
            catch
            {
                // Do nothing
            }
        }
        #endregion
        #endregion
    }
}
