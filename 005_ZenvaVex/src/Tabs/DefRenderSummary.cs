/*
 * Builds a read-only summary of one case as labels and link labels in a scrollable panel.
 * RenderSummary either re-posts itself to the panel's UI thread or clears the panel and writes the
 * sections in a fixed order: case name, time and disbursement details, parties, insolvency data,
 * open agenda items, memos, extra fields and hour alarms. CaseId must be set before rendering;
 * while it is Guid.Empty only a "no case selected" line appears. Each link label stores in its Tag
 * the value its click handler later casts back (a Guid, a CaseGuidAndIsBilled or the Case itself),
 * and the handlers open the matching editor, report or tab.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.DataAccess.AbstractClasses;
using Norlania.GUI;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using ZenvaVex.Commands;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.Converters;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.DataQueryReaders;
using UriosCommon.DatabaseLayer.Enumerations;
using IxdeRel.Reports;
using WPFExtensions.Forms.FlowDocumentGui;

namespace ZenvaVex.Tabs
{
  internal class DefRenderSummary
  {
    /// <summary>
    /// Its DoWork runs RenderSummary, and its CancellationPending flag is polled between sections
    /// and inside the client loop so a pending cancel stops further output.
    /// </summary>
    private BackgroundWorker _renderSummaryWorker;
    private ScrollableNorlaniaControlBox _summaryGroup;
    /// <summary>
    /// Id of the case to summarise; Guid.Empty is the "nothing selected" state tested in
    /// RenderSummary.
    /// </summary>
    private Guid _caseId = Guid.Empty;

    public DefRenderSummary(ScrollableNorlaniaControlBox summaryGroup)
    {
      this._summaryGroup = summaryGroup;
      this._renderSummaryWorker = new BackgroundWorker();
      this._renderSummaryWorker.DoWork += new DoWorkEventHandler(this.OnSummaryDoWork);
    }

    /// <summary>
    /// DoWork runs off the UI thread; RenderSummary detects that through InvokeRequired and moves
    /// the drawing onto the panel's thread.
    /// </summary>
    private void OnSummaryDoWork(object sender, DoWorkEventArgs e)
    {
      this.RenderSummary();
    }

    public void RenderSummary()
    {
      if (this._summaryGroup == null)
        return;
      // BeginInvoke queues this same method on the control's thread and returns at once; that
      // second call sees InvokeRequired false and takes the drawing branch.
      if (this._summaryGroup.InvokeRequired)
      {
        this._summaryGroup.BeginInvoke(new MethodInvoker(this.RenderSummary));
      }
      else
      {
        // Clearing first makes every render replace the previous summary instead of appending to
        // it.
        this._summaryGroup.Clear();
        if (this._caseId == Guid.Empty)
        {
          this._summaryGroup.AddBoldLabel("Geen dossier geselecteerd.");
        }
        else
        {
          // A new Case is constructed from the stored id on each render, and every section method
          // below reads from this one instance.
          Case referencingCase = new Case(this._caseId);
          this._summaryGroup.AddBoldLabel(referencingCase.Name);
          // Each check lets a cancel request stop rendering after the section just drawn; sections
          // already added stay visible in the panel.
          if (this._renderSummaryWorker.CancellationPending)
            return;
          this.SummaryActivities(referencingCase);
          if (this._renderSummaryWorker.CancellationPending)
            return;
          this.SummaryClients(referencingCase);
          if (this._renderSummaryWorker.CancellationPending)
            return;
          this.SummaryRecofa(referencingCase);
          if (this._renderSummaryWorker.CancellationPending)
            return;
          this.SummaryAgendaItems(referencingCase);
          if (this._renderSummaryWorker.CancellationPending)
            return;
          this.SummaryMemo(referencingCase);
          if (this._renderSummaryWorker.CancellationPending)
            return;
          this.SummaryExtraFields(referencingCase);
          if (this._renderSummaryWorker.CancellationPending)
            return;
          this.SummaryHourAlarms(referencingCase);
        }
      }
    }

    private void SummaryClients(Case c)
    {
      // The heading depends on the case type, and disciplinary cases return here so no party
      // section is drawn at all.
      switch (c.CaseType)
      {
        case CaseType.Judicial:
          this._summaryGroup.AddUnderlineLabel(Environment.NewLine + "Curandus");
          break;
        case CaseType.General:
          this._summaryGroup.AddUnderlineLabel(Environment.NewLine + "Advocaat");
          break;
        case CaseType.Disciplinary:
          return;
        default:
          this._summaryGroup.AddUnderlineLabel(Environment.NewLine + "Relatie(s)");
          break;
      }
      ICollection<IClientRelationship> allPartyRelationships = c.GetAllPartyRelationships();
      // With no relationships the section shows just "geen" under its heading.
      if (allPartyRelationships.Count == 0)
      {
        this._summaryGroup.AddLabel("geen");
      }
      else
      {
        // The foreach casts each IClientRelationship to Case.ClientRelationship, so an element of
        // another implementing type would throw InvalidCastException.
        foreach (Case.ClientRelationship clientRelationship in allPartyRelationships)
        {
          if (this._renderSummaryWorker.CancellationPending)
            return;
          string text = string.Empty;
          // For a company the company name comes first; for example, a company with a director
          // whose surname is filled in gives "company name", a line break, then the director's
          // full name.
          if (clientRelationship.Client.IsCompany)
          {
            text += clientRelationship.Client.CompanyFullName;
            // The director line needs a non-empty surname, while the contact-person branch needs
            // both the relationship and its ContactPerson to be non-null; other company types show
            // only the company name.
            if (clientRelationship.Client.Type == ClientType.RechtspersoonMetDirecteur && clientRelationship.Client.Surname.Length > 0)
            {
              text += Environment.NewLine;
              text += clientRelationship.Client.FullName;
            }
            else if (clientRelationship.Client.Type == ClientType.RechtspersoonMetContactpersoon && clientRelationship.Relationship?.ContactPerson != null)
            {
              text += Environment.NewLine;
              text += clientRelationship.Relationship.ContactPerson.FullName;
            }
          }
          else
            text += clientRelationship.Client.FullName;
          LinkLabel clientLabel = new LinkLabel();
          clientLabel.Text = text;
          // OnEditClientClick casts this Tag back to a Guid to open the client editor.
          clientLabel.Tag = clientRelationship.Relationship.ClientId;
          clientLabel.Click += new EventHandler(this.OnEditClientClick);
          this._summaryGroup.AddControl(clientLabel);
          // Per-client unbilled time appears only for relationships with a percentage above zero
          // and only for users with full or own-case permission.
          if (clientRelationship.Relationship.Percentage > 0.0M && (MainForm.Instance.CurrentUserPermissions == LawyerPermission.FullyAllowed || MainForm.Instance.CurrentUserPermissions == LawyerPermission.OnlyOwnCases))
          {
            int nonBilledMinutes = SumQueries.SumNonBilledActivities(clientRelationship.Relationship.ClientId, c.Id);
            this._summaryGroup.AddLabel("Te declareren: " + GlobalMethods.FormatDuration(nonBilledMinutes) + " uur");
          }
        }
      }
    }

    private void SummaryActivities(Case c)
    {
      // The whole Details section is hidden from users with any other permission level.
      if (MainForm.Instance.CurrentUserPermissions != LawyerPermission.FullyAllowed && MainForm.Instance.CurrentUserPermissions != LawyerPermission.OnlyOwnCases)
        return;
      this._summaryGroup.AddUnderlineLabel(Environment.NewLine + "Details");
      // First and last activity links are added only when the case has an activity other than
      // Activity.Undefined.
      if (c.FirstActivity != Activity.Undefined)
      {
        LinkLabel linkLabel = new LinkLabel();
        linkLabel.Text = "Eerste tijdregel: " + c.FirstActivity.Date.ToShortDateString();
        linkLabel.Tag = c.FirstActivity.Id;
        linkLabel.Click += new EventHandler(this.OnShowActivityClick);
        this._summaryGroup.AddControl(linkLabel);
      }
      if (c.LastActivity != Activity.Undefined)
      {
        LinkLabel linkLabel = new LinkLabel();
        linkLabel.Text = "Laatste tijdregel: " + c.LastActivity.Date.ToShortDateString();
        linkLabel.Tag = c.LastActivity.Id;
        linkLabel.Click += new EventHandler(this.OnShowActivityClick);
        this._summaryGroup.AddControl(linkLabel);
      }
      LinkLabel totalTimeLink = new LinkLabel();
      totalTimeLink.Text = "Totaal tijd: " + GlobalMethods.FormatDuration(c.CalculateTotalTime()) + " uur";
      // The total link carries NoPartialYes.Undefined and the to-be-billed link carries No, so the
      // activities tab opened by OnShowActivitiesClick receives the case id together with that
      // billing value.
      totalTimeLink.Tag = new CaseGuidAndIsBilled(c.Id, NoPartialYes.Undefined);
      totalTimeLink.Click += new EventHandler(this.OnShowActivitiesClick);
      int nonBilledMinutes = SumQueries.SumNonBilledActivities(Guid.Empty, c.Id);
      LinkLabel nonBilledTimeLink = new LinkLabel();
      nonBilledTimeLink.Text = "Te declareren tijd: " + GlobalMethods.FormatDuration(nonBilledMinutes) + " uur";
      nonBilledTimeLink.Tag = new CaseGuidAndIsBilled(c.Id, NoPartialYes.No);
      nonBilledTimeLink.Click += new EventHandler(this.OnShowActivitiesClick);
      LinkLabel disbursementsLink = new LinkLabel();
      disbursementsLink.Text = "Aantal verschotten: " + c.CalculateAmountOfDisbursements();
      disbursementsLink.Tag = new CaseGuidAndIsBilled(c.Id, NoPartialYes.Undefined);
      disbursementsLink.Click += new EventHandler(this.OnShowDisbursementsClick);
      LinkLabel nonBilledDisbursementsLink = new LinkLabel();
      nonBilledDisbursementsLink.Text = "Te decl. verschotten: " + c.CalculateAmountOfNonBilledDisbursements();
      nonBilledDisbursementsLink.Tag = new CaseGuidAndIsBilled(c.Id, NoPartialYes.No);
      nonBilledDisbursementsLink.Click += new EventHandler(this.OnShowDisbursementsClick);
      // The four links are built first and then added in this order: total time, unbilled time,
      // disbursement count, unbilled disbursement count.
      this._summaryGroup.AddControl(totalTimeLink);
      this._summaryGroup.AddControl(nonBilledTimeLink);
      this._summaryGroup.AddControl(disbursementsLink);
      this._summaryGroup.AddControl(nonBilledDisbursementsLink);
      // The escrow balance appears only when the third-party payment module is enabled and
      // CalculateTotalEscrowAmount returns a value; a null result adds nothing.
      if (!Configuration.Instance.ModuleThirdPartyPaymentAdministration)
        return;
      decimal? escrowAmount = c.CalculateTotalEscrowAmount();
      if (!escrowAmount.HasValue)
        return;
      LinkLabel escrowLink = new LinkLabel();
      escrowLink.Text = "Saldo derdengeld: " + NorlaniaToStringConverter.MoneyToPrintableString(escrowAmount.Value);
      escrowLink.Tag = c.Id;
      escrowLink.Click += new EventHandler(this.OnShowEscrowAmountClick);
      this._summaryGroup.AddControl(escrowLink);
    }

    private void SummaryRecofa(Case c)
    {
      // The insolvency section, including reports and retainer requests, exists only for judicial
      // cases.
      if (c.CaseType != CaseType.Judicial)
        return;
      this._summaryGroup.AddUnderlineLabel(Environment.NewLine + "Insolventie");
      this._summaryGroup.AddLabel("Uitspraak: " + c.DateOfVerdict.ToShortDateString());
      this._summaryGroup.AddLabel("Faill.nr.: " + c.InsolvencyNumber);
      this._summaryGroup.AddLabel("Rechtbank: " + c.Court);
      this._summaryGroup.AddLabel("Rechter-com.: " + c.RechterCommissaris);
      RecofaReportList recofaReportList = new RecofaReportList();
      recofaReportList.ReadByCaseId(c.Id);
      // Each report link reads "number) begin t/m end", e.g. "2) 01-03 t/m 31-05" in the short
      // date format, and its Tag holds the report id for OnShowReportClick.
      if (recofaReportList.Count > 0)
      {
        this._summaryGroup.AddUnderlineLabel("Verslagen");
        foreach (RecofaReport recofaReport in recofaReportList)
        {
          LinkLabel linkLabel = new LinkLabel();
          linkLabel.Text = recofaReport.Number + ") " + recofaReport.BeginDate.ToShortDateString() + " t/m " + recofaReport.EndDate.ToShortDateString();
          linkLabel.Tag = recofaReport.Id;
          linkLabel.Click += new EventHandler(this.OnShowReportClick);
          this._summaryGroup.AddControl(linkLabel);
        }
      }
      RecofaRetainerRequestList retainerRequests = new RecofaRetainerRequestList();
      retainerRequests.ReadByCaseId(c.Id);
      // The retainer-request subheading and links are skipped when no requests exist for the case.
      if (retainerRequests.Count <= 0)
        return;
      this._summaryGroup.AddUnderlineLabel("Voorschotverzoeken");
      foreach (RecofaRetainerRequest retainerRequest in retainerRequests)
      {
        LinkLabel linkLabel = new LinkLabel();
        linkLabel.Text = NorlaniaToStringConverter.DateToString(retainerRequest.Date) + " " + GlobalMethods.MoneyToPrintableStringWithCurrencySymbol(retainerRequest.TotalSalary);
        linkLabel.Tag = retainerRequest.Id;
        linkLabel.Click += new EventHandler(this.OnShowRetainerRequestClick);
        this._summaryGroup.AddControl(linkLabel);
      }
    }

    private void SummaryMemo(Case c)
    {
      // When the case has no memos this returns before the activity memos are examined, so those
      // are not listed either.
      if (c == null || !c.HasMemos)
        return;
      this._summaryGroup.AddUnderlineLabel(Environment.NewLine + "Memo");
      LinkLabel memoLink = new LinkLabel();
      memoLink.Text = c.Memo;
      memoLink.Tag = c.Id;
      memoLink.Click += new EventHandler(this.OnShowMemoClick);
      this._summaryGroup.AddControl(memoLink);
      this._summaryGroup.AddEmptyLine();
      // This query is deferred: it is evaluated once by Count and again by the ordering in the
      // loop, keeping only activities whose memo is not blank.
      IEnumerable<Activity> activitiesWithMemo = c.Activities.Where(a => !string.IsNullOrWhiteSpace(a.Memo));
      int memoCount = activitiesWithMemo.Count();
      if (memoCount <= 0)
        return;
      LinkLabel memoCountLink = new LinkLabel();
      memoCountLink.Text = string.Format("{0} tijdregelmemo's", memoCount);
      // The Tag is the Case object itself, because OnShowActivityMemosClick passes it to the
      // ActivityMemosReport.
      memoCountLink.Tag = c;
      memoCountLink.Click += new EventHandler(this.OnShowActivityMemosClick);
      this._summaryGroup.AddControl(memoCountLink);
      this._summaryGroup.AddEmptyLine();
      // At most the five newest activity memos by date are listed, each as a link followed by the
      // memo text and an empty line.
      foreach (Activity activity in activitiesWithMemo.OrderByDescending(a => a.Date).Take(5))
      {
        LinkLabel activityMemoLink = new LinkLabel();
        activityMemoLink.Text = activity.Date.ToShortDutchDate() + " " + activity.Description;
        activityMemoLink.Tag = activity.Id;
        activityMemoLink.Click += new EventHandler(this.OnShowActivityMemoClick);
        this._summaryGroup.AddControl(activityMemoLink);
        this._summaryGroup.AddLabel(activity.Memo);
        this._summaryGroup.AddEmptyLine();
      }
    }

    private void SummaryExtraFields(Case c)
    {
      // The section is skipped entirely when CaseLogic reports that no extra fields exist.
      if (!CaseLogic.ExtraFieldsExist)
        return;
      IDictionary<ExtraField, string> extraFieldValues = c.ExtraFieldValues;
      this._summaryGroup.AddUnderlineLabel(Environment.NewLine + "Extra velden");
      // A field with a non-blank Categories string is kept only when that string contains the
      // case's category id as text; fields with blank Categories are always kept, and the result
      // is sorted by field name.
      foreach (KeyValuePair<ExtraField, string> keyValuePair in extraFieldValues.Where(field =>
      {
        if (!string.IsNullOrWhiteSpace(field.Key.Categories))
          return field.Key.Categories.Contains(c.CategoryId.ToString());
        return true;
      }).OrderBy(extraField => extraField.Key.Name))
      {
        // Blank values are shown as "(leeg)", others through ExtraFieldConverter's formatting for
        // that field.
        if (string.IsNullOrWhiteSpace(keyValuePair.Value))
          this._summaryGroup.AddLabel(keyValuePair.Key.Name + ": (leeg)");
        else
          this._summaryGroup.AddLabel(keyValuePair.Key.Name + ": " + ExtraFieldConverter.ExtraFieldValueFormatter(keyValuePair.Key, keyValuePair.Value));
      }
    }

    private void SummaryHourAlarms(Case c)
    {
      HourAlarmFilter hourAlarmFilter = new HourAlarmFilter();
      hourAlarmFilter.CaseId = c.Id;
      HourAlarmList hourAlarmList = new HourAlarmList();
      hourAlarmList.ReadList(hourAlarmFilter);
      if (hourAlarmList.Count == 0)
        return;
      this._summaryGroup.AddUnderlineLabel(Environment.NewLine + "Urenmelders");
      foreach (HourAlarm hourAlarm in hourAlarmList)
      {
        string limitText = string.Empty;
        string startText = string.Empty;
        string remainderText = string.Empty;
        // An hour limit takes precedence over a salary limit; when neither is positive the limit
        // and remainder texts stay empty, yet the labels below are still added.
        if (hourAlarm.Hours > 0.0M)
        {
          limitText = hourAlarm.Hours.ToString("0.0") + " uur";
          int minutes = c.CalculateTotalTime(hourAlarm.StartDate);
          // Minutes logged since the start date are turned into hours and compared with the limit;
          // e.g. 10 hours and 540 minutes give "nog 1.0 uur", while 660 minutes give a negative
          // value and "gepasseerd".
          remainderText = (double) hourAlarm.Hours - (double) minutes / 60.0 >= 0.0 ? "nog " + ((double) hourAlarm.Hours - (double) minutes / 60.0).ToString("0.0") + " uur" : "gepasseerd";
        }
        else if (hourAlarm.Salary > 0.0M)
        {
          // The net salary earned on the case from the start date up to today is compared with the
          // limit; e.g. a limit of 500 and a net salary of 320 show "nog 180.00 euro".
          decimal netSalary = InvoiceLogic.CalculateNetSalaryForCase(hourAlarm.StartDate, DateTime.Today, c.Id);
          limitText = hourAlarm.Salary.ToString("0.00") + " euro";
          remainderText = hourAlarm.Salary - netSalary >= 0.0M ? "nog " + (hourAlarm.Salary - netSalary).ToString("0.00") + " euro" : "gepasseerd";
        }
        // The "vanaf" text is added only when the start date passes ValidDate.
        if (hourAlarm.StartDate.ValidDate())
          startText = startText + "vanaf " + hourAlarm.StartDate.ToShortDutchDate();
        this._summaryGroup.AddLabel(limitText + " " + startText);
        if (!string.IsNullOrEmpty(hourAlarm.Message))
          this._summaryGroup.AddLabel(hourAlarm.Message.Trim());
        this._summaryGroup.AddLabel(remainderText);
      }
    }

    private void SummaryAgendaItems(Case c)
    {
      if (c == null)
        return;
      // Open agenda items are sorted by date and then by start time before being listed.
      IEnumerable<Deadline> openItems = c.OpenAgendaItems.OrderBy(item => item.Date).ThenBy(item => item.StartTime);
      if (!openItems.Any())
        return;
      this._summaryGroup.AddLabel(Environment.NewLine);
      this._summaryGroup.AddUnderlineLabel("Te doen");
      foreach (Deadline deadline in openItems)
      {
        LinkLabel linkLabel = new LinkLabel();
        linkLabel.Text = deadline.DateTimeAndDescription;
        linkLabel.Tag = deadline.Id;
        linkLabel.Click += new EventHandler(this.OnShowDeadlineClick);
        this._summaryGroup.AddControl(linkLabel);
      }
    }

    private void OnShowEscrowAmountClick(object sender, EventArgs e)
    {
      // Clicks from any sender that is not a Label are ignored; the Tag must be the case Guid set
      // in SummaryActivities.
      if (!(sender is Label label))
        return;
      ActivityCommands.EditCase((Guid) label.Tag, false, true);
    }

    private void OnShowActivityClick(object sender, EventArgs e)
    {
      if (!(sender is LinkLabel linkLabel))
        return;
      ActivityCommands.EditActivity((Guid) linkLabel.Tag);
    }

    private void OnShowMemoClick(object sender, EventArgs e)
    {
      if (!(sender is Label label))
        return;
      // The same EditCase call as the escrow link but with the two flags swapped.
      ActivityCommands.EditCase((Guid) label.Tag, true, false);
    }

    private void OnShowActivityMemoClick(object sender, EventArgs e)
    {
      if (!(sender is LinkLabel linkLabel))
        return;
      ActivityCommands.EditActivity((Guid) linkLabel.Tag, true);
    }

    private void OnShowActivityMemosClick(object sender, EventArgs e)
    {
      // Only a LinkLabel whose Tag is a Case, as set in SummaryMemo, opens the activity memos
      // report.
      if (!(sender is LinkLabel linkLabel) || !(linkLabel.Tag is Case tag))
        return;
      new ViewDocumentWindow(new ActivityMemosReport()
      {
        Case = tag
      }).ShowReport();
    }

    private void OnEditClientClick(object sender, EventArgs e)
    {
      if (!(sender is LinkLabel linkLabel))
        return;
      ClientCommands.EditClient((Guid) linkLabel.Tag);
    }

    private void OnShowActivitiesClick(object sender, EventArgs e)
    {
      if (!(sender is LinkLabel linkLabel))
        return;
      // The Tag must be a CaseGuidAndIsBilled, as set on the time links in SummaryActivities; the
      // tab receives both the case id and the billing filter.
      MainForm.Instance.SelectActivitiesTab((CaseGuidAndIsBilled) linkLabel.Tag);
    }

    private void OnShowDisbursementsClick(object sender, EventArgs e)
    {
      if (!(sender is LinkLabel linkLabel))
        return;
      MainForm.Instance.SelectDisbursementsTab((CaseGuidAndIsBilled) linkLabel.Tag);
    }

    private void OnShowReportClick(object sender, EventArgs e)
    {
      // This handler and the next cast sender and Tag directly with no type check; they are
      // attached only to the report and retainer links built in SummaryRecofa, whose Tags hold
      // Guids.
      RecofaReportCommands.ShowReport((Guid) ((LinkLabel) sender).Tag);
    }

    private void OnShowRetainerRequestClick(object sender, EventArgs e)
    {
      RecofaReportCommands.ShowRetainerRequest((Guid) ((LinkLabel) sender).Tag);
    }

    private void OnShowDeadlineClick(object sender, EventArgs e)
    {
      if (!(sender is Label label))
        return;
      DeadlineCommands.EditDeadline((Guid) label.Tag);
    }

    /// <summary>
    /// Setting the id only stores it; nothing is drawn until RenderSummary is called or the worker
    /// runs.
    /// </summary>
    public Guid CaseId
    {
      get
      {
        return this._caseId;
      }
      set
      {
        this._caseId = value;
      }
    }
  }
}
