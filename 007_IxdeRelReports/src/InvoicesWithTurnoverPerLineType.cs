/*
 * Builds a landscape turnover report for a chosen date range, splitting each invoice's line
 * amounts into turnover categories. ReadData has to run before GenerateDocument, because it fills
 * _invoicesWithTurnovers, which GenerateDocument and AddLegenda then read. Each invoice line is
 * classified by TurnoverTypeFactory into one of the shared TurnoverType instances and added into a
 * per-invoice dictionary that starts with every type at zero. The document gets one table per
 * sender GUID, each showing only the types that are non-zero on some invoice in that table,
 * followed by a legend explaining every column.
 */
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
	public class InvoicesWithTurnoverPerLineType : ManagementReportAbstract
	{
		private const int _dateColWidth = 90;

		private const int _invoiceNumColWidth = 80;

		private const int _totalColWidth = 80;

		private const int _turnoverTypeColWidth = 80;

		/// <summary>
		/// Set by ReadData and used there to pick whether invoices are filtered and grouped by
		/// company, by employee, or not at all.
		/// </summary>
		private Configuration.CompanyStructure _companyStructure;

		/// <summary>
		/// Null when no senders were answered or the structure is the zero enum value; otherwise
		/// the ids of the answered senders, used as the filter in ReadData.
		/// </summary>
		private List<Guid> _senderIds;

		/// <summary>
		/// One entry per invoice, in the query's date-then-number order, and each entry's
		/// dictionary holds every TurnoverType; null until ReadData has run.
		/// </summary>
		private List<InvoiceWithTurnovers> _invoicesWithTurnovers;

		/// <summary>
		/// The default answer is evaluated when the report object is created, so it is January 1 of
		/// that year; together with EndDate it forms an inclusive range.
		/// </summary>
		public ReportQuestion<DateTime> StartDate = new ReportQuestion<DateTime>
		{
			Question = "Vanaf",
			Answer = new DateTime(DateTime.Today.Year, 1, 1),
			QuestionType = QuestionTypeEnum.Date
		};

		public ReportQuestion<DateTime> EndDate = new ReportQuestion<DateTime>
		{
			Question = "Tot en met",
			Answer = new DateTime(DateTime.Today.Year, 12, 31),
			QuestionType = QuestionTypeEnum.Date
		};

		public InvoicesWithTurnoverPerLineType()
		{
			_title = "Omzet: Per type omzet";
			_description = "Toont alle omzet voor in een opgegeven periode gesplitst naar type omzet (honorarium, verschotten, voorschotten, etc.). Dit rapport kan bijvoorbeeld erg handig zijn om de omzet in het boekhoudpakket te matchen met de omzet in Urios.";
			// Senders comes from the base class; its TypedAnswer is read both in ReadData and when
			// naming sender headings.
			_questions = new List<ReportQuestion>
			{
				StartDate,
				EndDate,
				Senders
			};
		}

		protected override void GenerateDocument()
		{
			BaseReport.SetA4Landscape(_document, 1.0);
			_document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));
			// Grouping keeps invoices of one sender together; when the company structure matches
			// neither branch in ReadData, every SenderGuid is Guid.Empty, so there is a single
			// group and no heading.
			foreach (IGrouping<Guid, InvoiceWithTurnovers> item in from invoice in _invoicesWithTurnovers
				group invoice by invoice.SenderGuid)
			{
				if (item.Key != Guid.Empty)
				{
					// First throws if the GUID is not among the answered senders, so this relies
					// on ReadData having filtered by those same sender ids.
					_document.Blocks.Add(ReportParagraphs.H1(Senders.TypedAnswer.First((ILetterSender sender) => sender.Id == item.Key).FullName));
				}
				_document.Blocks.Add(CreateEmployeeTable(item.ToList()));
			}
			// The legend sits after all sender tables, once.
			AddLegenda();
		}

		private void AddLegenda()
		{
			_document.Blocks.Add(ReportParagraphs.H1("Legenda kolommen"));
			Table table = CreateLegendaTable(100);
			table.RowGroups[0].Rows.Add(CreateLegendaRow("Datum", "Declaratiedatum"));
			table.RowGroups[0].Rows.Add(CreateLegendaRow("Decl.nr.", "Declaratienummer"));
			table.RowGroups[0].Rows.Add(CreateLegendaRow("Totaal", "Declaratietotaal inclusief btw"));
			table.RowGroups[0].Rows.Add(CreateLegendaRow("Btw", "Btw"));
			// Visible types are taken across all invoices here, so the legend can list a column
			// that appears in only one sender's table.
			foreach (TurnoverType item in GetVisibleTurnoverTypes(_invoicesWithTurnovers))
			{
				table.RowGroups[0].Rows.Add(CreateLegendaRow(item.ColumnTitle, item.ColumnDescription));
			}
			_document.Blocks.Add(table);
		}

		private Table CreateEmployeeTable(List<InvoiceWithTurnovers> invoicesWithTurnovers)
		{
			// The same list instance is passed to the header, data, footer and total rows, which
			// keeps every row's cells aligned with the header's columns.
			List<TurnoverType> visibleTurnoverTypes = GetVisibleTurnoverTypes(invoicesWithTurnovers);
			Table table = CreateNewTable(visibleTurnoverTypes);
			foreach (InvoiceWithTurnovers invoicesWithTurnover in invoicesWithTurnovers)
			{
				TableRow value = CreateNewRow(invoicesWithTurnover, visibleTurnoverTypes);
				table.RowGroups[0].Rows.Add(value);
			}
			// The footer repeats the column titles below the data with a top line, and the total
			// row comes after it.
			table.RowGroups[0].Rows.Add(CreateFooterRow(visibleTurnoverTypes));
			table.RowGroups[0].Rows.Add(CreateTotalRow(invoicesWithTurnovers, visibleTurnoverTypes));
			return table;
		}

		/// <summary>
		/// The cells are date, invoice number, total, VAT, then one amount per visible type,
		/// matching the column order built in CreateNewTable.
		/// </summary>
		private TableRow CreateNewRow(InvoiceWithTurnovers invoiceWithTurnovers, IEnumerable<TurnoverType> visibleTurnoverTypes)
		{
			TableRow tableRow = new TableRow();
			tableRow.Cells.Add(new TableCell(ReportParagraphs.Standard(NorlaniaToStringConverter.DateToString(invoiceWithTurnovers.InvoiceDate))));
			tableRow.Cells.Add(new TableCell(ReportParagraphs.Standard(invoiceWithTurnovers.InvoiceNumber)));
			tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(invoiceWithTurnovers.InvoiceTotal))));
			tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(invoiceWithTurnovers.TotalVatAmount))));
			foreach (TurnoverType visibleTurnoverType in visibleTurnoverTypes)
			{
				// The lookup cannot miss a key, because every InvoiceWithTurnovers dictionary is
				// seeded with all TurnoverType instances and visible types come from those same
				// keys.
				tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(invoiceWithTurnovers.AmountPerTuronverType[visibleTurnoverType]))));
			}
			return tableRow;
		}

		private TableRow CreateFooterRow(IEnumerable<TurnoverType> visibleTurnoverTypes)
		{
			TableRow tableRow = new TableRow();
			// Two empty cells keep the titles under the total, VAT and type columns, leaving the
			// date and number columns blank.
			tableRow.Cells.Add(new TableCell());
			tableRow.Cells.Add(new TableCell());
			tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Totaal")));
			tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Btw")));
			foreach (TurnoverType visibleTurnoverType in visibleTurnoverTypes)
			{
				tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(visibleTurnoverType.ColumnTitle)));
			}
			WpfDocument.Elements.SetTopLine(tableRow);
			return tableRow;
		}

		/// <summary>
		/// Sums run over only this sender's invoices. For example, invoices with totals 121 and
		/// 60.50 give a total cell of 181.50, and each type column sums that type's amounts the
		/// same way.
		/// </summary>
		private TableRow CreateTotalRow(List<InvoiceWithTurnovers> invoicesWithTurnovers, IEnumerable<TurnoverType> visibleTurnoverTypes)
		{
			TableRow tableRow = new TableRow();
			tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Totaal")));
			tableRow.Cells.Add(new TableCell(ReportParagraphs.Standard(string.Empty)));
			// InvoiceTotal comes from the invoice record, while the type columns come from line
			// amounts, so the columns need not add up to this figure.
			tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(invoicesWithTurnovers.Sum((InvoiceWithTurnovers invoice) => invoice.InvoiceTotal)))));
			tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(invoicesWithTurnovers.Sum((InvoiceWithTurnovers invoice) => invoice.TotalVatAmount)))));
			foreach (TurnoverType visibleTurnoverType in visibleTurnoverTypes)
			{
				tableRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(invoicesWithTurnovers.Sum((InvoiceWithTurnovers invoice) => invoice.AmountPerTuronverType[visibleTurnoverType])))));
			}
			return tableRow;
		}

		/// <summary>
		/// Builds a table with a single row group whose first row is the header. All later rows are
		/// appended to RowGroups[0], so that group has to exist before any caller adds rows.
		/// </summary>
		private Table CreateNewTable(IEnumerable<TurnoverType> visibleTurnoverTypes)
		{
			Table table = new Table
			{
				CellSpacing = 0.0
			};
			TableRow tableRow = new TableRow();
			table.RowGroups.Add(new TableRowGroup());
			// Widths are literal here: 90 for the date and 80 for every other column, including
			// each turnover type column.
			table.Columns.Add(new TableColumn
			{
				Width = new GridLength(90.0)
			});
			tableRow.Cells.Add(CreateHeaderCell("Datum", alignRight: false));
			table.Columns.Add(new TableColumn
			{
				Width = new GridLength(80.0)
			});
			tableRow.Cells.Add(CreateHeaderCell("Decl.nr.", alignRight: false));
			table.Columns.Add(new TableColumn
			{
				Width = new GridLength(80.0)
			});
			tableRow.Cells.Add(CreateHeaderCell("Totaal", alignRight: true));
			table.Columns.Add(new TableColumn
			{
				Width = new GridLength(80.0)
			});
			tableRow.Cells.Add(CreateHeaderCell("Btw", alignRight: true));
			foreach (TurnoverType visibleTurnoverType in visibleTurnoverTypes)
			{
				table.Columns.Add(new TableColumn
				{
					Width = new GridLength(80.0)
				});
				tableRow.Cells.Add(CreateHeaderCell(visibleTurnoverType.ColumnTitle, alignRight: true));
			}
			table.RowGroups[0].Rows.Add(tableRow);
			table.CellSpacing = 0.0;
			return table;
		}

		/// <summary>
		/// A type counts as visible when at least one invoice has a non-zero net amount for it. For
		/// example, if invoice A has Fee 100 and invoice B has Fee 50 and OfficeCosts 5, the result
		/// holds Fee and OfficeCosts only. An invoice whose Fee lines of +10 and -10 net to zero
		/// does not make Fee visible.
		/// </summary>
		private List<TurnoverType> GetVisibleTurnoverTypes(IEnumerable<InvoiceWithTurnovers> invoiceWithTurnovers)
		{
			return (from type in (from invoice in invoiceWithTurnovers
					from amount in invoice.AmountPerTuronverType
					where amount.Value != decimal.Zero
					select amount).Select((KeyValuePair<TurnoverType, decimal> amounts) => amounts.Key).Distinct()
				select type).ToList();
		}

		protected override void ReadData()
		{
			_companyStructure = Configuration.Instance.GetCompanyStructure();
			// Comparing with 0 tests for the enum's zero value; in that case, or with no answered
			// senders, _senderIds stays null.
			if (Senders.TypedAnswer != null && _companyStructure != 0)
			{
				_senderIds = Senders.TypedAnswer.Select((ILetterSender sender) => sender.Id).ToList();
			}
			else
			{
				_senderIds = null;
			}
			List<InvoiceLineDto> list = new List<InvoiceLineDto>();
			// The transaction is committed in the finally block, so it is closed even when the
			// query or the mapping throws.
			try
			{
				Norlania.DataAccess.DataCommands.DataCommandFactory.Instance.BeginTransaction();
				using (IDbSelectCommand dbSelectCommand = new SelectDataCommand())
				{
					// Listing two tables and joining them through the first where clause gives one
					// result row per invoice line, repeating the invoice fields on each row.
					dbSelectCommand.TableName = "Invoices, InvoiceLines";
					dbSelectCommand.AddField("InvoicesNumber");
					dbSelectCommand.AddField("InvoicesDate");
					dbSelectCommand.AddField("InvoiceLinesType");
					dbSelectCommand.AddField("InvoiceLinesDescription");
					dbSelectCommand.AddField("InvoiceLinesAmount");
					dbSelectCommand.AddField("InvoiceLinesVatPercentage");
					dbSelectCommand.AddField("InvoicesTotal");
					dbSelectCommand.Where.AddWhere("InvoicesGUID=InvoiceLinesInvoiceGUID");
					dbSelectCommand.Where.AddWhere("InvoicesIsConcept", false);
					dbSelectCommand.Where.AddWhere("InvoicesIsDeleted", false);
					// Both bounds are inclusive, so invoices dated on StartDate or EndDate are
					// included.
					dbSelectCommand.Where.AddWhere("InvoicesDate", StartDate.TypedAnswer, DbFieldComparer.GreaterThanOrEqual);
					dbSelectCommand.Where.AddWhere("InvoicesDate", EndDate.TypedAnswer, DbFieldComparer.LesserThanOrEqual);
					// The chosen GUID column is both filtered on and exposed under the alias
					// SenderGUID, so the reader below can read a single column name in every
					// branch.
					if (_companyStructure == Configuration.CompanyStructure.Organisation)
					{
						dbSelectCommand.Where.AddWhere("InvoicesCompanyGUID", _senderIds);
						dbSelectCommand.AddFieldAs("InvoicesCompanyGUID", "SenderGUID");
					}
					else if (_companyStructure == Configuration.CompanyStructure.Individual)
					{
						dbSelectCommand.Where.AddWhere("InvoicesEmployeeGUID", _senderIds);
						dbSelectCommand.AddFieldAs("InvoicesEmployeeGUID", "SenderGUID");
					}
					else
					{
						// When neither structure applies there is no sender filter, and every row
						// gets an empty GUID as SenderGUID, which GenerateDocument treats as "no
						// heading".
						dbSelectCommand.AddFieldAs(Norlania.DataAccess.DataCommands.DataCommandFactory.Instance.ConvertToSqlValue(Guid.Empty, compactGuids: true), "SenderGUID");
					}
					dbSelectCommand.AddOrderByField("InvoicesDate");
					dbSelectCommand.AddOrderByField("InvoicesNumber");
					dbSelectCommand.Execute();
					while (dbSelectCommand.Read())
					{
						list.Add(new InvoiceLineDto
						{
							InvoiceNumber = dbSelectCommand.GetString("InvoicesNumber"),
							InvoiceDate = dbSelectCommand.GetDateTime("InvoicesDate"),
							SenderGuid = dbSelectCommand.GetGuid("SenderGUID"),
							InvoiceTotal = dbSelectCommand.GetDecimal("InvoicesTotal"),
							InvoiceLineAmount = dbSelectCommand.GetDecimal("InvoiceLinesAmount"),
							InvoiceLineDescription = dbSelectCommand.GetString("InvoiceLinesDescription"),
							InvoiceLineType = (LineType)dbSelectCommand.GetInteger("InvoiceLinesType"),
							InvoiceLinesVatPercentage = dbSelectCommand.GetDecimal("InvoiceLinesVatPercentage")
						});
					}
					ITurnoverTypeFactory turnoverTypeFactory = new TurnoverTypeFactory();
					// Rows are grouped per invoice on number, date, total and sender together, so
					// two rows with the same number but a different total or sender form separate
					// entries.
					_invoicesWithTurnovers = (from invoice in list
						group invoice by new
						{
							invoice.InvoiceNumber,
							invoice.InvoiceDate,
							invoice.InvoiceTotal,
							invoice.SenderGuid
						}).Select(line =>
						{
							InvoiceWithTurnovers invoiceWithTurnovers = new InvoiceWithTurnovers(turnoverTypeFactory);
							invoiceWithTurnovers.AddTurnovers(line);
							invoiceWithTurnovers.InvoiceNumber = line.Key.InvoiceNumber;
							invoiceWithTurnovers.InvoiceDate = line.Key.InvoiceDate;
							invoiceWithTurnovers.InvoiceTotal = line.Key.InvoiceTotal;
							invoiceWithTurnovers.SenderGuid = line.Key.SenderGuid;
							// VAT is computed per line as the stored VAT percentage value times
							// the line amount, and then summed over the invoice's lines.
							invoiceWithTurnovers.TotalVatAmount = line.Sum((InvoiceLineDto x) => x.InvoiceLinesVatPercentage * x.InvoiceLineAmount);
							return invoiceWithTurnovers;
						}).ToList();
				}
			}
			finally
			{
				Norlania.DataAccess.DataCommands.DataCommandFactory.Instance.CommitTransaction();
			}
		}

		/// <summary>
		/// Instances are compared by reference when used as dictionary keys, since no equality
		/// override is defined, so only these static instances should be used as keys.
		/// </summary>
		public class TurnoverType
		{
			public static readonly TurnoverType Fee = new TurnoverType("Hon.", "Honorarium op basis van uurtarief of vaste prijs");

			public static readonly TurnoverType Discount = new TurnoverType("Mut.", "Mutatie/korting op het honorarium, of een creditering ter afboeking van honorarium");

			public static readonly TurnoverType OfficeCosts = new TurnoverType("K.k.", "Kantoorkosten");

			public static readonly TurnoverType SalaryTrialLawyer = new TurnoverType("Procur.", "Procureurssalaris");

			public static readonly TurnoverType ClientContribution = new TurnoverType("Eig.bijdr", "Eigen bijdrage in een toevoegingsdossier");

			public static readonly TurnoverType CouncilOfLegalAid = new TurnoverType("RvR", "Vergoeding van Raad voor Rechtsbijstand minus de eigen bijdrage en proceskostenvergoeding.");

			public static readonly TurnoverType SuccessionFee = new TurnoverType("Opvolg.", "Opvolgingsvergoeding in een toevoegingsdossier");

			public static readonly TurnoverType DisbursementsNoTax = new TurnoverType("Onb.vers.", "Onbelaste verschotten");

			public static readonly TurnoverType DisbursementsTaxable = new TurnoverType("Bel.vers.", "Belaste verschotten");

			public static readonly TurnoverType Retainer = new TurnoverType("Voorschot", "Voorschot");

			public static readonly TurnoverType DeductedRetainer = new TurnoverType("Ver.voors.", "Verrekening voorschot");

			public static readonly TurnoverType Other = new TurnoverType("Overig", "Overig, onbekend, ongerubriceerd. Bijvoorbeeld in rekening gebrachte proceskostenvergoeding.");

			public string ColumnTitle { get; private set; }

			public string ColumnDescription { get; private set; }

			public TurnoverType(string columnTitle, string columnDescription)
			{
				ColumnTitle = columnTitle;
				ColumnDescription = columnDescription;
			}

			public override string ToString()
			{
				return ColumnTitle;
			}

			/// <summary>
			/// Returns a new list on each call, holding the 12 shared instances;
			/// InvoiceWithTurnovers relies on it to seed every key.
			/// </summary>
			public static List<TurnoverType> GetAllTurnoverTypes()
			{
				return new List<TurnoverType>
				{
					Fee,
					Discount,
					OfficeCosts,
					SalaryTrialLawyer,
					ClientContribution,
					CouncilOfLegalAid,
					SuccessionFee,
					DisbursementsNoTax,
					DisbursementsTaxable,
					Retainer,
					DeductedRetainer,
					Other
				};
			}
		}

		public interface ITurnoverTypeFactory
		{
			TurnoverType GetTurnoverType(InvoiceLineDto line);
		}

		public class TurnoverTypeFactory : ITurnoverTypeFactory
		{
			/// <summary>
			/// Maps a line to its category mainly by its LineType; the Fee case also checks the
			/// description, and any line type not listed falls through to Other.
			/// </summary>
			public TurnoverType GetTurnoverType(InvoiceLineDto line)
			{
				switch (line.InvoiceLineType)
				{
				case LineType.Fee:
					// A fee line is plain Fee unless its description is one of the two marker
					// strings, in which case it is counted as Discount.
					if (line.InvoiceLineDescription != "[%t.+reduction%]" && line.InvoiceLineDescription != "[%t.+amount%]")
					{
						return TurnoverType.Fee;
					}
					if (line.InvoiceLineDescription == "[%t.+reduction%]" || line.InvoiceLineDescription == "[%t.+amount%]")
					{
						return TurnoverType.Discount;
					}
					break;
				case LineType.OfficeCosts:
					return TurnoverType.OfficeCosts;
				case LineType.SalaryTrialLawyers:
					return TurnoverType.SalaryTrialLawyer;
				case LineType.ClientContribution:
					return TurnoverType.ClientContribution;
				// All seven legal aid line types are merged into one column.
				case LineType.LegalAidContribution:
				case LineType.LegalAidContributionManual:
				case LineType.LegalAidCost:
				case LineType.LegalAidMaxPIOD:
				case LineType.LegalAidRapportageFee:
				case LineType.LegalAidSpecRateFee:
				case LineType.LegalAidSucRateFee:
					return TurnoverType.CouncilOfLegalAid;
				case LineType.SuccessionFee:
					return TurnoverType.SuccessionFee;
				case LineType.NoTaxDutchDisbursements:
					return TurnoverType.DisbursementsNoTax;
				case LineType.TaxableDutchDisbursements:
					return TurnoverType.DisbursementsTaxable;
				case LineType.Retainer:
					return TurnoverType.Retainer;
				case LineType.CreditRetainer:
					return TurnoverType.DeductedRetainer;
				}
				return TurnoverType.Other;
			}
		}

		/// <summary>
		/// Holds the invoice-level fields shared by the raw line DTO and the per-invoice aggregate.
		/// </summary>
		public class InvoiceWithTurnoversBase
		{
			public DateTime InvoiceDate { get; set; }

			public string InvoiceNumber { get; set; }

			public decimal InvoiceTotal { get; set; }

			public Guid SenderGuid { get; set; }
		}

		/// <summary>
		/// Holds one row of the query result: the invoice fields repeated, plus one line's type,
		/// description, amount and VAT percentage.
		/// </summary>
		public class InvoiceLineDto : InvoiceWithTurnoversBase
		{
			public LineType InvoiceLineType { get; set; }

			public string InvoiceLineDescription { get; set; }

			public decimal InvoiceLineAmount { get; set; }

			public decimal InvoiceLinesVatPercentage { get; set; }
		}

		/// <summary>
		/// Aggregates one invoice; its amounts per type are filled by AddTurnovers, while the
		/// header fields and TotalVatAmount are set by ReadData afterwards.
		/// </summary>
		public class InvoiceWithTurnovers : InvoiceWithTurnoversBase
		{
			private readonly ITurnoverTypeFactory _turnoverTypeFactory;

			public Dictionary<TurnoverType, decimal> AmountPerTuronverType { get; private set; }

			public decimal TotalVatAmount { get; set; }

			public InvoiceWithTurnovers(ITurnoverTypeFactory turnoverTypeFactory)
			{
				_turnoverTypeFactory = turnoverTypeFactory;
				// Seeds every type with zero, so the += in AddTurnovers and the lookups in the
				// report rows never hit a missing key.
				AmountPerTuronverType = (from type in TurnoverType.GetAllTurnoverTypes()
					select type).ToDictionary((TurnoverType type) => type, (TurnoverType type) => decimal.Zero);
			}

			/// <summary>
			/// Adds each line's amount to its category, and negative amounts lower the sum. For
			/// example, lines Fee 100, Fee 50 and OfficeCosts 7.5 give Fee 150 and OfficeCosts 7.5,
			/// with every other type left at 0.
			/// </summary>
			public void AddTurnovers(IEnumerable<InvoiceLineDto> lines)
			{
				foreach (InvoiceLineDto line in lines)
				{
					TurnoverType key = _turnoverTypeFactory.GetTurnoverType(line);
					AmountPerTuronverType[key] += line.InvoiceLineAmount;
				}
			}
		}
	}
}
