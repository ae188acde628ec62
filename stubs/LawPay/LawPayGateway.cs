// Stand-in for LawPay's card gateway, which cannot be reached here: a small HTTP server on
// loopback that answers the merchant, charge and void requests the program makes, under the JSON
// names of the program's own LawPay classes. It also plays the card form in the payer's browser
// by issuing card tokens. Its charges and voids are kept for reading back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Domain.GalreTec;
using Newtonsoft.Json;

namespace LawPayStandIn
{
    /// <summary>
    /// A charge the gateway made, and its void if it was voided.
    /// </summary>
    public class GatewayCharge
    {
        public string Id { get; set; }
        public string AccountId { get; set; }
        /// <summary>
        /// In cents.
        /// </summary>
        public long Amount { get; set; }
        public string Token { get; set; }
        public string AuthorizationCode { get; set; }
        public bool Voided { get; set; }
        public string VoidReference { get; set; }
    }

    /// <summary>
    /// The gateway, on a free port of 127.0.0.1 from its creation until it is disposed. It takes
    /// requests made with its one secret key, and charges each token it issued once, to an account
    /// it was given.
    /// </summary>
    public class LawPayGateway : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _secretKey;
        private readonly Dictionary<string, LawPayPaymentMethod> _tokens = new Dictionary<string, LawPayPaymentMethod>();

        #region Constructors

        public LawPayGateway(string secretKey)
        {
            _secretKey = secretKey;
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            BaseUrl = string.Format("http://127.0.0.1:{0}/v1", port);
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            Task.Run(Listen);
        }

        #endregion

        #region What it holds

        /// <summary>
        /// The address to give OnlinePaymentProcessor.LawPayBaseUrl.
        /// </summary>
        public string BaseUrl { get; }

        public List<LawPayProcessingAccount> Accounts { get; } = new List<LawPayProcessingAccount>();

        public List<GatewayCharge> Charges { get; } = new List<GatewayCharge>();

        #endregion

        #region Seeding

        /// <summary>
        /// Adds a merchant account; the required fields and allowed countries are comma-separated.
        /// </summary>
        public void AddAccount(string id, string requiredFields = null, string allowedCountries = null)
        {
            Accounts.Add(new LawPayProcessingAccount { ID = id, RequiredFieldsString = requiredFields, AllowedCountries = allowedCountries });
        }

        /// <summary>
        /// Turns a card into a token for one charge, as the card form in the payer's browser does.
        /// </summary>
        public string IssueToken(string cardNumber, string cardType, string cardholderName)
        {
            string token = Guid.NewGuid().ToString("N");
            lock (Charges)
            {
                _tokens[token] = new LawPayPaymentMethod { CardNumber = cardNumber.Substring(cardNumber.Length - 4), CardType = cardType, CardholderName = cardholderName };
            }
            return token;
        }

        #endregion

        #region Requests

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // Stopped
                    return;
                }

                object body;
                int status;
                lock (Charges)
                {
                    status = Answer(context.Request, out body);
                }
                byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private int Answer(HttpListenerRequest request, out object body)
        {
            string content = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            string[] path = request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).ToArray();

            if (!IsSecretKey(request.Headers["Authorization"]))
            {
                return Error(401, "unauthorized", "The secret key is not valid.", out body);
            }

            if (request.HttpMethod == "GET" && path.SequenceEqual(new[] { "merchant" }))
            {
                body = new LawPayMerchantDetails { MerchantAccounts = Accounts };
                return 200;
            }

            if (request.HttpMethod == "POST" && path.SequenceEqual(new[] { "charges" }))
            {
                return Charge(JsonConvert.DeserializeObject<LawPayChargeRequest>(content), out body);
            }

            if (request.HttpMethod == "POST" && path.Length == 3 && path[0] == "transactions" && path[2] == "void")
            {
                string reference = string.IsNullOrEmpty(content) ? null : (string)Newtonsoft.Json.Linq.JObject.Parse(content)["reference"];
                return Void(path[1], reference, out body);
            }

            return Error(404, "not_found", "No such resource.", out body);
        }

        /// <summary>
        /// Basic authentication with the secret key as the user name and no password.
        /// </summary>
        private bool IsSecretKey(string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Basic ", StringComparison.Ordinal))
            {
                return false;
            }
            string credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6)));
            return !string.IsNullOrEmpty(_secretKey) && credentials == _secretKey + ":";
        }

        private int Charge(LawPayChargeRequest request, out object body)
        {
            LawPayPaymentMethod card;
            if (request.Method == null || !_tokens.TryGetValue(request.Method, out card))
            {
                return Error(422, "card_token_invalid", "The card token is not valid or was used.", out body);
            }
            if (!Accounts.Any(x => x.ID == request.AccountId))
            {
                return Error(422, "merchant_account_not_found", "No such merchant account.", out body);
            }
            if (request.Amount <= 0)
            {
                return Error(422, "amount_invalid", "The amount must be positive.", out body);
            }

            _tokens.Remove(request.Method);
            GatewayCharge charge = new GatewayCharge
            {
                Id = Guid.NewGuid().ToString("N"),
                AccountId = request.AccountId,
                Amount = request.Amount,
                Token = request.Method,
                AuthorizationCode = (100000 + Charges.Count + 1).ToString()
            };
            Charges.Add(charge);

            body = new LawPayCharge { Id = charge.Id, AuthorizationCode = charge.AuthorizationCode, CreateDate = DateTime.UtcNow, PaymentMethod = card };
            return 200;
        }

        private int Void(string chargeId, string reference, out object body)
        {
            GatewayCharge charge = Charges.FirstOrDefault(x => x.Id == chargeId);
            if (charge == null)
            {
                return Error(404, "not_found", "No such transaction.", out body);
            }
            if (charge.Voided)
            {
                return Error(422, "transaction_already_voided", "The transaction was voided.", out body);
            }

            charge.Voided = true;
            charge.VoidReference = reference;
            body = new LawPayCharge { Id = charge.Id, AuthorizationCode = charge.AuthorizationCode };
            return 200;
        }

        private static int Error(int status, string code, string message, out object body)
        {
            body = new { messages = new[] { new { code = code, level = "error", message = message } } };
            return status;
        }

        #endregion

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
