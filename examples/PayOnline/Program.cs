// Plays the online payment page: a client pays a matter's bills and its trust replenishment by
// card, through the LawPay gateway stand-in (or the Stripe stand-in), and the payment is recorded
// on the server stand-in.
//   dotnet run --project examples/PayOnline -- 550 [stripe]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Domain.GalreTec;
using LawPayStandIn;
using MesaUtilities;
using MesaUtilities.InvoiceModels;
using ServerStandIn;
using Stripe;

namespace PayOnline
{
    public static class Program
    {
        private const int ClientType = 5;
        private const int MatterType = 6;
        private const int MatterClientField = 40;
        private const int InvoiceMatterField = 50;

        public static int Main(string[] args)
        {
            decimal amount = decimal.Parse(args.Length > 0 ? args[0] : "550", CultureInfo.InvariantCulture);
            // Only a second argument that is exactly "stripe" picks the Stripe branch, and any
            // other value takes the gateway branch.
            bool stripe = args.Length > 1 && args[1] == "stripe";

            InMemoryServer server = new InMemoryServer();
            server.SetServerSetting("BillableClientLookup", MatterClientField);
            server.SetServerSetting("InvoiceBillableLookup", InvoiceMatterField);
            server.SetSettings(new PaymentSettings { ClientEnabled = true, ClientObjectType = ClientType, BillableObjectEnabled = true, BillableObjectType = MatterType });
            server.ObjectTypes[(int)ConnectiveObject.Invoice] = new List<SchemaObject> { new SchemaObject { Name = "Invoices", SingularName = "Invoice" } };
            Guid clientId = server.AddObject(ClientType, "Smith & Co");
            // The matter stores its client's Guid as text under the key built from
            // MatterClientField, which links the matter to its client.
            Guid matterId = server.AddObject(MatterType, "Smith v. Jones", new CBKeyValuePair(MatterType.GetFieldId(MatterClientField), clientId.ToString()));
            server.AddInvoice("INV-1", matterId, 250, true, new DateTime(2026, 10, 1));
            Guid invoiceId = server.AddInvoice("INV-2", matterId, 150, true, new DateTime(2026, 11, 1));
            server.TrustAccounts[matterId] = new List<InvoiceTrustModel> { new InvoiceTrustModel { TrustAccountId = 3, IsDefault = true, TrustReplenishmentRequired = 150 } };

            using (LawPayGateway gateway = new LawPayGateway("sk_test_firm"))
            {
                PaymentToProcess payment = new PaymentToProcess { AmountInDollars = amount, MainInvoiceId = invoiceId.ToString() };
                if (stripe)
                {
                    // The firm's Stripe account is its trust account: bills are paid out of trust.
                    server.SetServerSetting("Stripe_UserId", "acct_firm");
                    server.SetSettings(new StripeSettings { UserId = "acct_firm", UserPublicKey = "pk_firm", UseTrustAccount = true });
                    server.SetSettings(new PaymentProcessorSettings { ActiveProcessor = PaymentProcessor.Stripe, GeneralSettings = new GeneralPaymentSettings() });
                    // Only Token is set on this branch, and Token2 stays null.
                    payment.Token = StripeCardForm.IssueToken("4242424242424242", "Visa");
                }
                else
                {
                    // Operating and trust accounts, and a 3% fee on what pays bills.
                    OnlinePaymentProcessor.LawPayBaseUrl = gateway.BaseUrl;
                    gateway.AddAccount("operating");
                    gateway.AddAccount("trust");
                    LawPayKeys keys = new LawPayKeys { PublicKey = "pk_firm", SecretKeyTest = "sk_test_firm" };
                    // The same keys are stored both alone and inside LawPaySettings at the next
                    // line.
                    server.SetSettings(keys);
                    server.SetSettings(new LawPaySettings { IsAuthorized = true, Keys = keys });
                    server.SetSettings(new PaymentProcessorSettings
                    {
                        ActiveProcessor = PaymentProcessor.LawPay,
                        GeneralSettings = new GeneralPaymentSettings { LawPaySettings = new LawPaySettings { OperatingAccountTest = "operating", TrustAccountTest = "trust" } }
                    });
                    server.SetServerSetting("PaymentProcessor_ApplyConvenienceFee", true);
                    // The rate is a fraction, so 0.03 means 3 percent.
                    server.SetServerSetting("PaymentProcessor_ConvenienceFeeRate", 0.03m);
                    server.SetServerSetting("PaymentProcessor_ConvenienceFeeApplyOptions", 1);
                    server.SetStoredAccountSetting(matterId, DefaultAccountSettings.CreditCardConvenienceIncome, 41);
                    payment.Token = gateway.IssueToken("4111111111111111", "VISA", "Ann Smith");
                    // A second token is issued for the trust account's charge, separate from the
                    // first.
                    payment.Token2 = gateway.IssueToken("4111111111111111", "VISA", "Ann Smith");
                }

                OnlinePaymentProcessor processor = new OnlinePaymentProcessor(server);
                try
                {
                    // Result blocks until the task finishes. A failure in it arrives wrapped in an
                    // AggregateException, which the catch below handles.
                    ConvFeeDetails quote = processor.GetConvFeeDetailsForPayment(payment).Result;
                    Console.WriteLine("Fee quote on {0:0.00}: {1:0.00} ({2})", amount, quote.TotalConvenienceFeeWithTax, quote.ApplyOption);

                    OnlinePaymentReceipt receipt = processor.ChargeCard(payment).Result;
                    Console.WriteLine("Receipt: {0}, {1} ending {2}, reference {3}", receipt.ProcessedBy, receipt.PaymentMethod, receipt.LastFourOfCardNumber, receipt.ReferenceNumber);
                    foreach (OnlinePaymentReceiptLine line in receipt.Lines)
                    {
                        Console.WriteLine("  {0,-45} {1,10:0.00}", line.Description, line.Amount);
                    }
                    Console.WriteLine("  {0,-45} {1,10:0.00}", "Total", receipt.TotalChargeAmount);
                }
                catch (AggregateException ex)
                {
                    // Only the first inner exception's message is printed, and the program exits
                    // with code 1 without listing any charges.
                    Console.WriteLine("Refused: {0}", ex.InnerException.Message);
                    return 1;
                }

                foreach (GatewayCharge charge in gateway.Charges)
                {
                    // Charges are kept in cents, so an amount of 55000 prints as 550.00.
                    Console.WriteLine("LawPay charged {0:0.00} to its {1} account", charge.Amount / 100m, charge.AccountId);
                }
                // StripeChargeService.Charges is static, so it lists the charges recorded by that
                // service in this process.
                foreach (StripeCharge charge in StripeChargeService.Charges)
                {
                    Console.WriteLine("Stripe charged {0:0.00} to account {1}", charge.Amount / 100m, charge.ConnectAccountId);
                }
                Console.WriteLine("The server recorded:");
                foreach (StoredObject stored in server.Objects.Values)
                {
                    if (stored.ObjectType == (int)CBObjectTypes.DepositObject)
                    {
                        Console.WriteLine("  payment {0}: {1} by {2}, fee {3}", stored.Name, stored.Get((int)DepositTypeFields.Amount), stored.Get((int)DepositTypeFields.PaymentCreditType), stored.Get((int)DepositTypeFields.ConvenienceFee));
                    }
                    else if (stored.ObjectType == (int)CBObjectTypes.PaymentDistributionType)
                    {
                        // The distribution stores its invoice's Guid as text, and that Guid is
                        // parsed and looked up among the server's objects to print the invoice's
                        // name.
                        Console.WriteLine("    applied {0} to {1}", stored.Get((int)PaymentDistributionTypeFields.Amount), server.Objects[MesaUtilsBase.ParseGuid(stored.Get((int)PaymentDistributionTypeFields.InvoiceId))].Name);
                    }
                    else if (stored.ObjectType == (int)CBObjectTypes.GlEntryTransactionType)
                    {
                        Console.WriteLine("  trust {0} of {1} to account {2}", stored.Get((int)GlEntryTransactionTypeFields.TransactionType), stored.Get((int)GlEntryTransactionTypeFields.Credit), stored.Get((int)GlEntryTransactionTypeFields.TrustAccountId));
                    }
                }
                Console.WriteLine("  open balance of the matter: {0:0.00}", server.GetBillableArBalance(matterId));
                // Single throws unless exactly one processor log item was stored.
                MesaUtilities.EntityFramework.PaymentProcessorLogItem log = server.Entities.OfType<MesaUtilities.EntityFramework.PaymentProcessorLogItem>().Single();
                Console.WriteLine("  log: {0} {1}, charged {2}, recorded {3}", log.ProcessorName, log.AccountTypeName, log.ChargeWasSuccessful, log.TorlaroUpdated);
            }
            return 0;
        }
    }
}
