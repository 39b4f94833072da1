/*
 * Fixed sample reminder for previewing reminder layouts. It uses the same sample client as
 * ExampleInvoice, and its setters discard assigned values. Its only open invoice is a single
 * ExampleInvoice.
 */
using System;
using System.Collections.Generic;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.SettingsGui.LayoutSettings
{
	class ExampleReminder : Reminder
	{
        private Client _client = new ExampleClient();
		public ExampleReminder()
		{
			base.TotalAmount = base.CurrentTotalAmount;
		}

        public override Client Client
		{
			get
			{
                return _client;
			}
		}

        public override string Address
        {
            get { return _client.FullAddress; }
        }

		public override string IntroducingSentence
		{
			get { return "Uit onze administratie is gebleken dat onderstaande declaraties nog open staan."; }
			set { }
		}

        public override string GetClosingSentence()
		{
            return "Wij verzoeken u hierbij bovenstaande declaraties per ommegaande te betalen.";
		}

		public override DateTime Date
		{
			get { return DateTime.Today; }
			set { }
		}

		public override string YourReference
		{
			get { return "R123456"; }
			set { }
		}

        /// <summary>
        /// A List&lt;ExampleInvoice&gt; is returned as IEnumerable&lt;FinalInvoice&gt; through
        /// interface covariance. Each call creates a new sample invoice.
        /// </summary>
        public override IEnumerable<FinalInvoice> GetInvoices()
		{
			return new List<ExampleInvoice>
			{
				new ExampleInvoice(),
			};
		}
	}
}
