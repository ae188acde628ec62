using System;

namespace Domain.GalreTec
{
    public enum PaymentProcessor
    {
        /// <summary>
        /// No processor, or one whose settings are incomplete.
        /// </summary>
        Unknown = 0
        ,
        Stripe = 1
        ,
        LawPay = 2
    }

    /// <summary>
    /// Which merchant accounts take the money: Both is Operating plus Trust.
    /// </summary>
    [Flags]
    public enum PaymentProcessorAccountType
    {
        Operating = 0x1
        ,
        Trust = 0x2
        ,
        Both = Operating | Trust
    }

    /// <summary>
    /// A payment submitted by the web page: the amount, the invoice it is for and the card tokens
    /// (Token2 for the trust account's charge).
    /// </summary>
    public class PaymentToProcess
    {
        public decimal AmountInDollars { get; set; }
        public string MainInvoiceId { get; set; }
        public bool PayOnlyThisInvoice { get; set; }
        public string Token { get; set; }
        public string Token2 { get; set; }
    }

    /// <summary>
    /// The online payment settings of an invoice's matter or client, or of the firm.
    /// </summary>
    public class PaymentProcessorSettings
    {
        public PaymentProcessor ActiveProcessor { get; set; }
        public PaymentProcessorAccountType AccountType { get; set; }
        public bool IsLive { get; set; }
        public string PublicKey { get; set; }
        /// <summary>
        /// The card fields the gateway asks for, e.g. "postal_code" or "country".
        /// </summary>
        public string[] RequiredFields { get; set; } = new string[] { };
        public string[] AllowedCountries { get; set; }
        public string CompanyInfo { get; set; }
        public string CompanyLogo { get; set; }
        public bool OnlyMakePaymentsFromTrust { get; set; }
        public GeneralPaymentSettings GeneralSettings { get; set; }
    }

    public class GeneralPaymentSettings
    {
        /// <summary>
        /// Money beyond what is owed may be taken and placed in trust.
        /// </summary>
        public bool AllowOverpaymentsToTrust { get; set; }
        public LawPaySettings LawPaySettings { get; set; }
    }

    /// <summary>
    /// The firm's connected Stripe account.
    /// </summary>
    public class StripeSettings
    {
        public string UserId { get; set; }
        public string UserPublicKey { get; set; }
        public bool IsLive { get; set; }
        public bool UseTrustAccount { get; set; }
        public bool ValidateZipCode { get; set; }
        public string CompanyName { get; set; }
        public string CompanyLogo { get; set; }
    }

    /// <summary>
    /// The firm's LawPay merchant: its keys and its operating and trust accounts, live and test.
    /// </summary>
    public class LawPaySettings
    {
        public bool IsAuthorized { get; set; }
        public bool IsLive { get; set; }
        public LawPayKeys Keys { get; set; }
        public string OperatingAccountLive { get; set; }
        public string TrustAccountLive { get; set; }
        public string OperatingAccountTest { get; set; }
        public string TrustAccountTest { get; set; }
        public bool OnlyMakePaymentsFromTrust { get; set; }
        public string CompanyName { get; set; }
        public string CompanyLogo { get; set; }
    }

    public class LawPayKeys
    {
        public string PublicKey { get; set; }
        public string SecretKeyLive { get; set; }
        public string SecretKeyTest { get; set; }
    }

    /// <summary>
    /// A payment refused before any card is charged; its message is meant for the payer.
    /// </summary>
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message)
        {
        }
    }
}
