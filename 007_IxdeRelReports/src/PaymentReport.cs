/*
 * Builds a payments report: for a chosen date range it reads every non-deleted payment of a listed
 * type, together with its invoice number, and prints one table per sender. ReadData fills
 * _paymentsList and must run before GenerateDocument, which groups that list by SenderId.
 * GenerateDocument also looks up sender names in the Senders answer. Each table has a header row,
 * one row per payment and a bold total row. Footnotes are added under a table when it holds Manual
 * or Synchronized payments, matching the asterisks that GetPaymentDateNote appends to their dates.
 */
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using System.Linq;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using System;
using System.Collections.Generic;
using UriosCommon.BusinessLayer.Entities.Lists;
using Norlania.Library.DataTypes;
using Norlania.DataAccess.AbstractClasses;
using UriosCommon;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Markup;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
	public class PaymentReport : ManagementReportAbstract
	{
		/// <summary>
		/// The default is January 1 of the year current when the report object is created.
		/// </summary>
		public ReportQuestion<DateTime> StartDate = new ReportQuestion<DateTime>
		{
			Question = "Vanaf",
			Answer = new DateTime(DateTime.Today.Year, 1, 1),
			QuestionType = QuestionTypeEnum.Date
		};

		/// <summary>
		/// The default is December 31 of the same year; ReadData uses this date as an inclusive
		/// upper bound.
		/// </summary>
		public ReportQuestion<DateTime> EndDate = new ReportQuestion<DateTime>
		{
			Question = "Tot en met",
			Answer = new DateTime(DateTime.Today.Year, 12, 31),
			QuestionType = QuestionTypeEnum.Date
		};

		private Configuration.CompanyStructure _companyStructure;
		/// <summary>
		/// This stays null when no senders are answered or the company structure is SingleCompany;
		/// in that case the switch in ReadData adds no sender filter.
		/// </summary>
		private List<Guid> _senderIds;

		public PaymentReport()
		{
			_title = "Debiteuren: Ontvangen betalingen";
			_description = "Dit rapport toont alle ontvangen betalingen in de opgegeven periode.";
			_questions = new List<ReportQuestion>
			{
				StartDate,
				EndDate,
				Senders
			};
		}

		#region Read data
		/// <summary>
		/// Filled by ReadData in PaymentsDate, InvoicesNumber order and consumed only by
		/// GenerateDocument.
		/// </summary>
		List<PaymentInformation> _paymentsList;
		private const string _indicativeDateMessage = "* Deze data zijn indicatief, gebaseerd op de dag dat op de opdracht 'Zet betaling voldaan' is geklikt.";
		private const string _synchronizedDateMessage = "** Deze data zijn indicatief, gebaseerd op de dag de betalingen zijn gesynchroniseerd met het boekhoudsysteem.";

		protected override void ReadData()
		{
			_paymentsList = new List<PaymentInformation>();

			_companyStructure = Configuration.Instance.GetCompanyStructure();

			// Sender ids are only collected when the structure distinguishes senders, because a
			// single company has nothing to filter on.
			if (Senders.TypedAnswer != null && _companyStructure != Configuration.CompanyStructure.SingleCompany)
				_senderIds = Senders.TypedAnswer.Select(sender => sender.Id).ToList();
			else
				_senderIds = null;

			using (var select = DataCommandFactory.Instance.GetSelectDataCommand())
			{
				// Both tables are listed without a join clause; the where condition added next
				// turns this into an inner join.
				select.TableName = "Payments, Invoices";

				select.AddField("PaymentsDate");
				select.AddField("InvoicesNumber");
				select.AddField("PaymentsMemo");
				select.AddField("PaymentsAmount");
				select.AddField("PaymentsType");

				select.Where.AddWhere("PaymentsInvoiceGUID=InvoicesGUID"); // inner join

				// The sender column depends on the structure: the company GUID, the employee GUID,
				// or a constant, so the reader can always ask for SenderGUID.
				switch (_companyStructure)
				{
					case Configuration.CompanyStructure.MultipleCompanies:
						select.Where.AddWhere("InvoicesCompanyGUID", _senderIds);

						select.AddFieldAs("InvoicesCompanyGUID", "SenderGUID");
						break;
					case Configuration.CompanyStructure.Employees:
						select.Where.AddWhere("InvoicesEmployeeGUID", _senderIds);

						select.AddFieldAs("InvoicesEmployeeGUID", "SenderGUID");
						break;
					default:
						// A constant Guid.Empty column puts every row into one group, so
						// GenerateDocument prints no sender heading.
						select.AddFieldAs(DataCommandFactory.Instance.ConvertToSqlValue(Guid.Empty, true), "SenderGUID");
						break;
				}

				select.Where.AddWhere("PaymentsDate", StartDate.TypedAnswer, DbFieldComparer.GreaterOrEqual);
				select.Where.AddWhere("PaymentsDate", EndDate.TypedAnswer, DbFieldComparer.LessOrEqual);

				// de declaratie en declaratie nummer moeten niet verwijderd zijn.
				select.Where.AddWhere("InvoicesIsDeleted=0");
				select.Where.AddWhere("PaymentsIsDeleted=0");

				// Dit rapport moet alleen de betalingen tonen.
				var paymentTypes = new List<PaymentType> { PaymentType.Manual, PaymentType.MarkPaid, PaymentType.Synchronized };
				// Payment types outside these three are left out of the report.
				select.Where.AddWhere("PaymentsType", paymentTypes);

				// The ordering also fixes group order later, because GroupBy keeps groups in order
				// of first appearance; the sender with the earliest payment is printed first.
				select.AddOrderByField("PaymentsDate");
				select.AddOrderByField("InvoicesNumber");

				select.Execute();

				while (select.Read())
				{
					// PaymentsType is stored as an integer and is cast back to the enum.
					var payment = new PaymentInformation
					{
						PaymentDate = select.GetDateTime("PaymentsDate"),
						InvoiceNumber = select.GetString("InvoicesNumber"),
						PaymentMemo = select.GetString("PaymentsMemo"),
						PaymentAmount = select.GetDecimal("PaymentsAmount"),
						PaymentType = (PaymentType)select.GetInteger("PaymentsType"),
						SenderId = select.GetGuid("SenderGUID")
					};

					_paymentsList.Add(payment);
				}
			}
		}
		#endregion

		#region Generate document
		protected override void GenerateDocument()
		{
			_document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));
			_document.Blocks.Add(CreatePeriodParagraph(StartDate.TypedAnswer, EndDate.TypedAnswer));

			foreach (var paymentgroup in _paymentsList.GroupBy(paymentInformation => paymentInformation.SenderId))
			{
				// Guid.Empty marks the single-company case, which has no heading; otherwise the
				// name comes from the first matching selected sender.
				if (paymentgroup.Key != Guid.Empty)
				{
					var sender = Senders.TypedAnswer.First(senderAuxiliary => senderAuxiliary.Id == paymentgroup.Key);

					_document.Blocks.Add(ReportParagraphs.H1(sender.FullName));
				}

				_document.Blocks.Add(CreatePaymentTable(paymentgroup));

				// Each footnote is printed at most once per group, and only if a row in the group
				// carries its marker.
				if (paymentgroup.Any(payment => payment.PaymentType == PaymentType.Manual))
				{
					_document.Blocks.Add(ReportParagraphs.Standard(_indicativeDateMessage));
				}

				if (paymentgroup.Any(payment => payment.PaymentType == PaymentType.Synchronized))
				{
					_document.Blocks.Add(ReportParagraphs.Standard(_synchronizedDateMessage));
				}
			}
		}

		/// <summary>
		/// The header, the payment rows and the total all go into the single row group created by
		/// CreateNewTable, in that order.
		/// </summary>
		private Table CreatePaymentTable(IEnumerable<PaymentInformation> paymentgroup)
		{
			Table paymentTable = CreateNewTable();

			foreach (var paymentInformation in paymentgroup)
			{
				TableRow paymentRow = CreateNewRow(paymentInformation);

				paymentTable.RowGroups[0].Rows.Add(paymentRow);
			}

			paymentTable.RowGroups[0].Rows.Add(CreateTotalRow(paymentgroup));

			return paymentTable;
		}

		/// <summary>
		/// The widths 100, 100, 300 and 100 must match the four cells that CreateNewRow and
		/// CreateTotalRow add per row.
		/// </summary>
		private Table CreateNewTable()
		{
			Table paymentTable = new Table() {CellSpacing = 0};
			TableRow headerRow = new TableRow();

			paymentTable.RowGroups.Add(new TableRowGroup());

			paymentTable.Columns.Add(new TableColumn { Width = new GridLength(100) });
			headerRow.Cells.Add(CreateHeaderCell("Datum", false));

			paymentTable.Columns.Add(new TableColumn { Width = new GridLength(100) });
			headerRow.Cells.Add(CreateHeaderCell("Declaratie", false));

			paymentTable.Columns.Add(new TableColumn { Width = new GridLength(300) });
			headerRow.Cells.Add(CreateHeaderCell("Memo", false));

			paymentTable.Columns.Add(new TableColumn { Width = new GridLength(100) });
			headerRow.Cells.Add(CreateHeaderCell("Bedrag", true));

			paymentTable.RowGroups[0].Rows.Add(headerRow);



			paymentTable.CellSpacing = 0;
			return paymentTable;
		}

		/// <summary>
		/// The date text gets "*" for Manual and "**" for Synchronized payments, tying each row to
		/// the footnotes under the table.
		/// </summary>
		private TableRow CreateNewRow(PaymentInformation paymentInformation)
		{
			string paymentDateText = NorlaniaToStringConverter.DateToString(paymentInformation.PaymentDate);
			paymentDateText += GetPaymentDateNote(paymentInformation.PaymentType);

			var row = new TableRow()
			{
				Cells =
				{
					new TableCell(ReportParagraphs.Standard(paymentDateText)),
					new TableCell(ReportParagraphs.Standard(paymentInformation.InvoiceNumber)),
					new TableCell(ReportParagraphs.Standard(paymentInformation.PaymentMemo)),
					new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(paymentInformation.PaymentAmount)))
				}
			};



			return row;
		}

		/// <summary>
		/// Other payment types, MarkPaid included, get no marker.
		/// </summary>
		private string GetPaymentDateNote(PaymentType paymentType)
		{
			switch (paymentType)
			{
				case PaymentType.Manual:
					return "*";

				case PaymentType.Synchronized:
					return "**";
			}

			return "";
		}

		/// <summary>
		/// Three empty cells keep the total under the amount column; for example, payments of 10.00
		/// and 25.50 give a bold 35.50 in the fourth cell.
		/// </summary>
		private TableRow CreateTotalRow(IEnumerable<PaymentInformation> payments)
		{
			TableRow totalRow = new TableRow();

			var totalAmount = payments.Sum(payment => payment.PaymentAmount);

			totalRow.Cells.Add(new TableCell());
			totalRow.Cells.Add(new TableCell());
			totalRow.Cells.Add(new TableCell());
			totalRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(totalAmount))));
			Elements.SetTopLine(totalRow);

			return totalRow;
		}

		/// <summary>
		/// Holds one row read from the query.
		/// </summary>
		private class PaymentInformation
		{
			public Guid SenderId { get; set; }
			public DateTime PaymentDate { get; set; }
			public string InvoiceNumber { get; set; }
			public string PaymentMemo { get; set; }
			public decimal PaymentAmount { get; set; }
			public PaymentType PaymentType { get; set; }
		}
	} 
	#endregion
}
