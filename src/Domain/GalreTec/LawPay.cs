using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Domain.GalreTec
{
    /// <summary>
    /// The merchant as the gateway describes it (GET merchant).
    /// </summary>
    public class LawPayMerchantDetails
    {
        [JsonProperty("merchant_accounts")]
        public List<LawPayProcessingAccount> MerchantAccounts { get; set; }
    }

    /// <summary>
    /// One merchant account; the required fields and allowed countries are comma-separated.
    /// </summary>
    public class LawPayProcessingAccount
    {
        [JsonProperty("id")]
        public string ID { get; set; }

        [JsonProperty("required_payment_fields")]
        public string RequiredFieldsString { get; set; }

        [JsonProperty("allowed_countries")]
        public string AllowedCountries { get; set; }
    }

    /// <summary>
    /// A charge to an account (POST charges): the card token, the account and the amount in cents.
    /// </summary>
    public class LawPayChargeRequest
    {
        [JsonProperty("method")]
        public string Method { get; set; }

        [JsonProperty("account_id")]
        public string AccountId { get; set; }

        [JsonProperty("amount")]
        public long Amount { get; set; }

        public LawPayChargeRequest(string token, string accountId, decimal amountInDollars)
        {
            Method = token;
            AccountId = accountId;
            Amount = (long)Math.Round(amountInDollars * 100, MidpointRounding.AwayFromZero);
        }
    }

    /// <summary>
    /// A charge the gateway made.
    /// </summary>
    public class LawPayCharge
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("authorization_code")]
        public string AuthorizationCode { get; set; }

        [JsonProperty("created")]
        public DateTime? CreateDate { get; set; }

        [JsonProperty("method")]
        public LawPayPaymentMethod PaymentMethod { get; set; }
    }

    /// <summary>
    /// The card a charge was made to; CardNumber holds only its last digits.
    /// </summary>
    public class LawPayPaymentMethod
    {
        [JsonProperty("number")]
        public string CardNumber { get; set; }

        [JsonProperty("card_type")]
        public string CardType { get; set; }

        [JsonProperty("name")]
        public string CardholderName { get; set; }
    }

    /// <summary>
    /// A request to the gateway that failed, with what was being done and what the gateway said.
    /// </summary>
    public class LawPayException : Exception
    {
        public LawPayException(string action, int statusCode, string content)
            : base(string.Format("There was an error {0} ({1}): {2}", action, statusCode, content))
        {
        }

        public LawPayException(string action, string errorMessage, Exception innerException)
            : base(string.Format("There was an error {0}: {1}", action, errorMessage), innerException)
        {
        }
    }
}
