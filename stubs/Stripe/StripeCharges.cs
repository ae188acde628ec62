// Stand-in for the old Stripe.net charge API and for Stripe's service behind it; the registry
// serves only Stripe.net 53, which lacks these types. Charges are kept in memory, and only
// tokens issued by StripeCardForm can be charged.
using System;
using System.Collections.Generic;

namespace Stripe
{
    public class StripeChargeCreateOptions
    {
        /// <summary>
        /// In cents.
        /// </summary>
        public int Amount { get; set; }
        public string Currency { get; set; }
        public string Description { get; set; }
        public string SourceTokenOrExistingSourceId { get; set; }
    }

    public class StripeRequestOptions
    {
        public string ApiKey { get; set; }
        public string StripeConnectAccountId { get; set; }
    }

    public class StripeCard
    {
        public string Last4 { get; set; }
        public string Brand { get; set; }
    }

    public class StripeSource
    {
        public StripeCard Card { get; set; }
    }

    public class StripeCharge
    {
        public string Id { get; set; }
        public int Amount { get; set; }
        public string Currency { get; set; }
        public string Description { get; set; }
        public string ConnectAccountId { get; set; }
        public DateTime Created { get; set; }
        public StripeSource Source { get; set; }
        public string FailureMessage { get; set; }
    }

    /// <summary>
    /// Plays the card form in the payer's browser: turns a card into a token for one charge.
    /// </summary>
    public static class StripeCardForm
    {
        internal static readonly Dictionary<string, StripeCard> Tokens = new Dictionary<string, StripeCard>();

        public static string IssueToken(string cardNumber, string brand)
        {
            string token = "tok_" + Guid.NewGuid().ToString("N");
            lock (Tokens)
            {
                Tokens[token] = new StripeCard { Last4 = cardNumber.Substring(cardNumber.Length - 4), Brand = brand };
            }
            return token;
        }
    }

    public class StripeChargeService
    {
        /// <summary>
        /// Every charge made, failed ones included.
        /// </summary>
        public static readonly List<StripeCharge> Charges = new List<StripeCharge>();

        /// <summary>
        /// Charges the card behind the token once; a token it did not issue, or one already used,
        /// gives a charge with a FailureMessage.
        /// </summary>
        public StripeCharge Create(StripeChargeCreateOptions options, StripeRequestOptions requestOptions)
        {
            StripeCharge charge = new StripeCharge
            {
                Id = "ch_" + Guid.NewGuid().ToString("N"),
                Amount = options.Amount,
                Currency = options.Currency,
                Description = options.Description,
                ConnectAccountId = requestOptions.StripeConnectAccountId,
                Created = DateTime.UtcNow
            };

            StripeCard card;
            lock (StripeCardForm.Tokens)
            {
                if (StripeCardForm.Tokens.TryGetValue(options.SourceTokenOrExistingSourceId ?? string.Empty, out card))
                {
                    StripeCardForm.Tokens.Remove(options.SourceTokenOrExistingSourceId);
                }
            }

            if (string.IsNullOrEmpty(requestOptions.ApiKey))
            {
                charge.FailureMessage = "No API key provided.";
            }
            else if (card == null)
            {
                charge.FailureMessage = "No such token: " + options.SourceTokenOrExistingSourceId;
            }
            else if (options.Amount <= 0)
            {
                charge.FailureMessage = "Amount must be at least 1 cent.";
            }
            else
            {
                charge.Source = new StripeSource { Card = card };
            }

            lock (Charges)
            {
                Charges.Add(charge);
            }
            return charge;
        }
    }
}
