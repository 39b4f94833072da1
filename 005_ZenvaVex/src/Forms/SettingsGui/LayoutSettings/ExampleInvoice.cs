/*
 * Fixed sample invoice, used to preview a layout without real data. Every overridden getter
 * returns a constant or builds fresh sample objects, and every setter throws the assigned value
 * away. The client, lines, activities and disbursements are all sample values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;

namespace ZenvaVex.Forms.SettingsGui.LayoutSettings
{
	class ExampleInvoice : FinalInvoice
	{
		/// <summary>
		/// ExampleClient provides both Client and the Address built from its FullAddress.
		/// </summary>
		private Client _client = new ExampleClient();

		public ExampleInvoice()
		{
		}

		public override Client Client
		{
			get
			{
                return _client;
			}
		}

        public string Address
        {
            get { return _client.FullAddress; }
        }

		public override string IntroducingSentence
		{
			get { return "Wegens voor u verrichte juridische werkzaamheden declareer ik u thans:"; }
			// An empty setter lets layout code assign a value without error while the preview
			// keeps its fixed text.
			set { }
		}

		public override string ClosingSentence
		{
			get { return "Wij verzoeken u de declaratie spoedig, doch binnen 14 dagen, te voldoen op onze rekening 1234567 bij de Duckstad Bank."; }
			set { }
		}

		public override IEnumerable<InvoiceLine> GetAllLines()
		{
			// When the stored setting is missing, false is used, which gives the generic
			// disbursement captions; true switches them to the specific items also listed in
			// InvoicedDisbursementsSorted.
			var invoiceDisbursementSpecification = Configuration.Instance.GetSettingAsBoolean("InvoiceDisbursementSpecification", false);
			return new List<InvoiceLine>
			{
                new InvoiceLine() { Description = "Honorarium", Amount = 1000, VatPercentage = Vat.GetDefaultRate(DateTime.Today), Type = LineType.Honorarium },
			    new InvoiceLine() { Description = (invoiceDisbursementSpecification ? "vertaalbureau" : "Belaste verschotten"), Amount = 150, VatPercentage = Vat.GetDefaultRate(DateTime.Today), Type = LineType.VerschottenHoog },
			    new InvoiceLine() { Description = (invoiceDisbursementSpecification ? "griffierecht" : "Onbelaste verschotten"), Amount = 96, VatPercentage = 0, Type = LineType.VerschottenLaag },
			};
		}

		public override decimal TotalAmount
		{
			get 
			{
				// The sum is recomputed from a fresh line list on every read. The formula treats
				// VatPercentage as a fraction: with 0.21 it gives 1000*1.21 + 150*1.21 + 96 =
				// 1487.5.
				return GetAllLines().Sum(line => line.Amount * (1 + line.VatPercentage));
			}
		}

		public override DateTime Date
		{
			get { return DateTime.Today; }
			set { }
		}

		public override string CaseNumbers
		{
			get { return "0001"; }
			set { }
		}

        public override string Concerning
        {
            get { return "Duck / Geluk"; }
            set { }
        }

		public override bool IsDebet
		{
			get { return true; }
			set { }
		}

		public override string YourReference
		{
			get { return "R123456"; }
			set { }
		}

        public override ICollection<InvoicedActivity> InvoicedActivitiesSorted
        {
            get
            {
                // A new list is built on every read, so changes made to a returned collection
                // never appear in later reads.
                return new List<InvoicedActivity>
			    {
				    new ExampleInvoicedActivity(1, 60, 1, "overleg", 180, "mr. Sylvester Slibber"),
				    new ExampleInvoicedActivity(1, 120, 0.75m, "opstellen verweer", 180, "mr. Sylvester Slibber"),
				    new ExampleInvoicedActivity(1, 60, 1, "overleg", 95, "mr. Anna de Wit"),
			    };
            }
        }

        public override ICollection<InvoicedDisbursement> InvoicedDisbursementsSorted
        {
            get
            {
                var invoicedDisbursements = new List<InvoicedDisbursement>();
                // Same names and amounts as the specified lines in GetAllLines, so both views of
                // the sample invoice agree.
                invoicedDisbursements.Add((new ExampleInvoicedDisbursement("vertaalbureau", 150, true)));
                invoicedDisbursements.Add((new ExampleInvoicedDisbursement("griffierecht", 96, false)));

                return invoicedDisbursements;
            }
        }
	}
}
