using Norlania.BusinessLogic;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.InvoiceGui
{
	/// <summary>
	/// Shows the EditForm to create the distribution of the omset over the lawyers
	/// </summary>
	internal class EditDistribution
	{
		private Invoice _invoice;

		/// <summary>
		/// Initializes a new instance of the EditDistribution class.
		/// </summary>
		public EditDistribution()
		{
		}

		/// <summary>
		/// Gets or sets the Invoice object.
		/// </summary>
		/// <value>The Invoice object.</value>
		public Invoice Invoice
		{
			get { return _invoice; }
			set { _invoice = value; }
		}

		/// <summary>
		/// Creates the EditForm and shows it.
		/// </summary>
		public void Show()
		{
			// Opened outside wizard mode and without a delete button, because only the existing
			// invoice's distribution is edited.
			var distributionForm = new EditForm
			                       	{
			                       		InWizardMode = false,
			                       		ShowDeleteButton = false,
			                       		Caption = "Verdeel omzet",
										CaptionColor = Global.InvoiceColor,
			                       	};

			// Because the sizes are not standard, set them here.
			distributionForm.Height = distributionForm.DpiAwareY(600);
			distributionForm.Width = distributionForm.DpiAwareX(400);
			// The form passes this object to DistributionPanel.ReadProperties, which throws unless
			// it is a FinalInvoice.
			distributionForm.BusinessObject = _invoice;
			distributionForm.AddTab("Verdeel omzet", new DistributionPanel());

			// Modal, so the caller waits until the distribution is saved or cancelled.
			distributionForm.ShowDialog();
		}
	}
}
