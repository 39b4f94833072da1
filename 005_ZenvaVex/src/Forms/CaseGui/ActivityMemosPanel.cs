/*
 * Shows a case's most recent non-blank activity memos, newest first, each under a date link that
 * opens that activity for editing, plus a link that opens a report of all memos. ReadProperties
 * builds the rows and parks the case in the print link's Tag. The print click handler casts that
 * Tag back to find the case to report on.
 */
using Norlania.Library.DataTypes;
using System;
using System.Windows.Forms;
using System.Linq;
using ZenvaVex.Commands;
using UriosCommon.BusinessLayer.Entities;
using IxdeRel.Reports;
using WPFExtensions.Forms.FlowDocumentGui;
using Norlania.GUI;

namespace ZenvaVex.Forms.CaseGui
{
	class ActivityMemosPanel : CaseWizardPanel
	{
		private ScrollableNorlaniaControlBox _activityMemoGroup;
		private LinkLabel _labelPrintMemos;

		/// <summary>
		/// Caps the number of rows ReadProperties builds; the group caption shows the same number.
		/// </summary>
		private const int _maxMemos = 20;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ActivityMemosPanel()
		{
			_activityMemoGroup = new ScrollableNorlaniaControlBox();
			_activityMemoGroup.Caption = $"Laatste {_maxMemos} tijdregelmemo's";
			_activityMemoGroup.Width = Width;
			// Leaves a strip at the bottom for the print link, which sits just below the group and
			// is anchored to the bottom so both stay aligned when the panel resizes.
			_activityMemoGroup.Height = Height - _y25;

			_activityMemoGroup.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			Controls.Add(_activityMemoGroup);

			_labelPrintMemos = new LinkLabel();
			_labelPrintMemos.Left = 0;
			_labelPrintMemos.Top = _activityMemoGroup.Bottom + _y10;
			_labelPrintMemos.Text = "Toon of print alle memo's";
			_labelPrintMemos.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			_labelPrintMemos.Click += OnPrintMemosClick;
			_labelPrintMemos.AutoSize = true;

			Controls.Add(_labelPrintMemos);
		}

		/// <summary>
		/// Method to write the properties of the case panel.
		/// </summary>
		/// <param name="c">case</param>
		public override void WriteProperties(Case c)
		{
		}

		/// <summary>
		/// Writes nothing back: the panel only displays memos.
		/// </summary>
		public override void ReadProperties(Case c)
		{
			// insert activities up to a maximum
			bool hasMemos = false;
			_labelPrintMemos.Tag = c;

			// Blank memos are dropped before sorting and taking, so they never use up one of the
			// limited slots.
			foreach (Activity a in c.Activities
									.Where(a => !string.IsNullOrWhiteSpace(a.Memo))
									.OrderByDescending(a => a.Date)
									.Take(_maxMemos))
			{
				LinkLabel datelabel = new LinkLabel();
				datelabel.Text = a.Date.ToShortDutchDate();
				// The activity Id travels in the Tag; OnShowActivityClick unboxes it as a Guid.
				datelabel.Tag = a.Id;
				datelabel.Click += OnShowActivityClick;
				_activityMemoGroup.AddControl(datelabel);

				Label memolabel = new Label();
				memolabel.Text = a.Memo;
				_activityMemoGroup.AddControl(memolabel);

				_activityMemoGroup.AddEmptyLine();

				hasMemos = true;
			}
			// With no memos there is nothing to print, so a placeholder message replaces the list
			// and the print link is hidden.
			if (!hasMemos)
			{
				_activityMemoGroup.AddLabel("Er zijn (nog) geen tijdregelmemo's ingevoerd in dit dossier.");
				_labelPrintMemos.Visible = false;
			}
		}

		private void OnShowActivityClick(object sender, EventArgs e)
		{
			LinkLabel label = sender as LinkLabel;
			if (label == null)
				return;

			ActivityCommands.EditActivity((Guid)label.Tag, true);
		}

		private void OnPrintMemosClick(object sender, EventArgs e)
		{
			LinkLabel label = sender as LinkLabel;
			if (label == null)
				return;

			GenerateMemoDocument((Case)label.Tag);
		}

		private void GenerateMemoDocument(Case c)
		{
			new ViewDocumentWindow(new ActivityMemosReport { Case = c }).ShowReport();
		}
	}
}
