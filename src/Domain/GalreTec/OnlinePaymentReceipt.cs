/*
 * Holds the data shown on an online payment receipt: header fields, charge lines summed into a
 * total, and separate convenience fee figures.
 */
using MesaUtilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domain.GalreTec
{
	public class OnlinePaymentReceipt
	{
		public PaymentProcessor ProcessedBy { get; set; }
		public string PaymentMethod { get; set; }
		public string LastFourOfCardNumber { get; set; }
		public DateTime Date { get; set; }
		public Guid CurrentBillId { get; set; }
		public string BillDescription { get; set; }
		public string ReferenceNumber { get; set; }
		public string CompanyName { get; set; }
		public string CompanyLogo {get;set;}
		public List<OnlinePaymentReceiptLine> Lines { get; set; }
		/// <summary>
		/// Recomputed on each read from Lines; a null or empty list gives zero, and lines of 10.00
		/// and 2.50 give 12.50.
		/// </summary>
		public decimal TotalChargeAmount
		{
			get
			{
				if (MesaUtilsBase.CollectionIsNullOrEmpty(Lines))
				{
					return decimal.Zero;
				}

				return Lines.Sum(x => x.Amount);
			}
		}

		public string CardholderName { get; set; }


		/// <summary>
		/// Date starts as local time at construction, and Lines starts empty so lines can be added
		/// without a null check.
		/// </summary>
		public OnlinePaymentReceipt()
		{
			Date = DateTime.Now;
			CompanyLogo = "~/Content/images/CB_logo.png";
			Lines = new List<OnlinePaymentReceiptLine>();
		}
	}

	public class OnlinePaymentReceiptLine
	{
		public string Description{ get; set; }
		public decimal Amount { get; set; }
	}

	public class ConvFeeDetails
	{
		public decimal TotalConvenienceFeeWithTax { get; set; }
		public decimal ConvenienceFee { get; set; }
		public decimal ConvenienceFeeTax { get; set; }
		public string ApplyOption { get; set; }
	}
}
