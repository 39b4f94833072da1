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
  /// <summary>
  /// Renders the case summary into a scrollable box; the box is cleared and rebuilt on each render
  /// and is owned by the caller.
  /// </summary>
  internal class DefRenderSummary
  {
    private BackgroundWorker _renderSummaryWorker;
    private ScrollableNorlaniaControlBox _summaryGroup;
    private Guid _caseId = Guid.Empty;

    public DefRenderSummary(ScrollableNorlaniaControlBox summaryGroup)
    {
      this._summaryGroup = summaryGroup;
      this._renderSummaryWorker = new BackgroundWorker();
      // The worker is only used for its CancellationPending flag and DoWork hookup; no
      // RunWorkerCompleted or progress handler is attached.
      this._renderSummaryWorker.DoWork += new DoWorkEventHandler(this.OnSummaryDoWork);
    }

    private void OnSummaryDoWork(object sender, DoWorkEventArgs e)
    {
      // DoWork runs on a pool thread, so this call always re-enters through BeginInvoke below and
      // the building itself happens on the UI thread.
      this.RenderSummary();
    }

    public void RenderSummary()
    {
      if (this._summaryGroup == null)
        return;
      // Controls may only be touched on the thread that created them; BeginInvoke queues the same
      // method there and returns at once without waiting.
      if (this._summaryGroup.InvokeRequired)
      {
        this._summaryGroup.BeginInvoke((Delegate) new MethodInvoker(this.RenderSummary));
      }
      else
      {
        // Clearing first means a render for a new case never leaves entries from the previous case
        // behind.
        this._summaryGroup.Clear();
        // An empty id means no case is selected; only a notice is shown and no case is loaded.
        if (this._caseId == Guid.Empty)
        {
          this._summaryGroup.AddBoldLabel("Geen dossier geselecteerd.");
        }
        else
        {
          // The case is loaded from its id on every render, so the summary reflects current data
          // rather than an earlier snapshot.
          Case referencingCase = new Case(this._caseId);
          this._summaryGroup.AddBoldLabel(referencingCase.Name);
          // Cancellation is checked between sections, so a cancelled render stops with the
          // sections built so far left on screen.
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
      // The section heading depends on the case type; disciplinary cases show no parties at all,
      // not even the "geen" line.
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
      if (allPartyRelationships.Count == 0)
      {
        this._summaryGroup.AddLabel("geen");
      }
      else
      {
        // The explicit cast in the foreach assumes every relationship is a
        // Case.ClientRelationship; any other implementation throws InvalidCastException here.
        foreach (Case.ClientRelationship clientRelationship in (IEnumerable<IClientRelationship>) allPartyRelationships)
        {
          if (this._renderSummaryWorker.CancellationPending)
            return;
          string text = string.Empty;
          if (clientRelationship.Client.IsCompany)
          {
            text += clientRelationship.Client.CompanyFullName;
            // For a company with a director, the director's name is added on a second line only
            // when a surname is filled in.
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
          // The tag holds the client id so the click handler can open that client's editor.
          clientLabel.Tag = (object) clientRelationship.Relationship.ClientId;
          clientLabel.Click += new EventHandler(this.OnEditClientClick);
          this._summaryGroup.AddControl((Control) clientLabel);
          // Unbilled time for a party is shown only for parties with a share above zero and only
          // to users allowed to see time data.
          if (clientRelationship.Relationship.Percentage > 0.0M && (MainForm.Instance.CurrentUserPermissions == LawyerPermission.FullyAllowed || MainForm.Instance.CurrentUserPermissions == LawyerPermission.OnlyOwnCases))
          {
            int num = SumQueries.SumNonBilledActivities(clientRelationship.Relationship.ClientId, c.Id);
            string str = "Te declareren: " + GlobalMethods.FormatDuration(num) + " uur";
            this._summaryGroup.AddLabel(str);
          }
        }
      }
    }

    private void SummaryActivities(Case c)
    {
      // Users without full or own-case permission see no time, disbursement or escrow figures at
      // all.
      if (MainForm.Instance.CurrentUserPermissions != LawyerPermission.FullyAllowed && MainForm.Instance.CurrentUserPermissions != LawyerPermission.OnlyOwnCases)
        return;
      this._summaryGroup.AddUnderlineLabel(Environment.NewLine + "Details");
      // Activity.Undefined marks a case without time entries, so the first and last entry links
      // are skipped.
      if (c.FirstActivity != Activity.Undefined)
      {
        LinkLabel linkLabel = new LinkLabel();
        linkLabel.Text = "Eerste tijdregel: " + ((ActivityOrDisbursement<ActivityClient>) c.FirstActivity).Date.ToShortDateString();
        linkLabel.Tag = (object) ((ActivityOrDisbursement<ActivityClient>) c.FirstActivity).Id;
        linkLabel.Click += new EventHandler(this.OnShowActivityClick);
        this._summaryGroup.AddControl((Control) linkLabel);
      }
      if (c.LastActivity != Activity.Undefined)
      {
        LinkLabel linkLabel = new LinkLabel();
        linkLabel.Text = "Laatste tijdregel: " + ((ActivityOrDisbursement<ActivityClient>) c.LastActivity).Date.ToShortDateString();
        linkLabel.Tag = (object) ((ActivityOrDisbursement<ActivityClient>) c.LastActivity).Id;
        linkLabel.Click += new EventHandler(this.OnShowActivityClick);
        this._summaryGroup.AddControl((Control) linkLabel);
      }
      LinkLabel linkLabel1 = new LinkLabel();
      linkLabel1.Text = "Totaal tijd: " + GlobalMethods.FormatDuration(c.CalculateTotalTime()) + " uur";
      // Undefined as the billed state shows all entries; No limits the opened tab to unbilled
      // ones.
      linkLabel1.Tag = (object) new CaseGuidAndIsBilled(c.Id, NoPartialYes.Undefined);
      linkLabel1.Click += new EventHandler(this.OnShowActivitiesClick);
      // An empty client id sums unbilled time over all parties of the case, unlike the per-party
      // sum in SummaryClients.
      int num = SumQueries.SumNonBilledActivities(Guid.Empty, c.Id);
      LinkLabel linkLabel2 = new LinkLabel();
      linkLabel2.Text = "Te declareren tijd: " + GlobalMethods.FormatDuration(num) + " uur";
      linkLabel2.Tag = (object) new CaseGuidAndIsBilled(c.Id, NoPartialYes.No);
      linkLabel2.Click += new EventHandler(this.OnShowActivitiesClick);
      LinkLabel linkLabel3 = new LinkLabel();
      linkLabel3.Text = "Aantal verschotten: " + (object) c.CalculateAmountOfDisbursements();
      linkLabel3.Tag = (object) new CaseGuidAndIsBilled(c.Id, NoPartialYes.Undefined);
      linkLabel3.Click += new EventHandler(this.OnShowDisbursementsClick);
      LinkLabel linkLabel4 = new LinkLabel();
      linkLabel4.Text = "Te decl. verschotten: " + (object) c.CalculateAmountOfNonBilledDisbursements();
      linkLabel4.Tag = (object) new CaseGuidAndIsBilled(c.Id, NoPartialYes.No);
      linkLabel4.Click += new EventHandler(this.OnShowDisbursementsClick);
      this._summaryGroup.AddControl((Control) linkLabel1);
      this._summaryGroup.AddControl((Control) linkLabel2);
      this._summaryGroup.AddControl((Control) linkLabel3);
      this._summaryGroup.AddControl((Control) linkLabel4);
      // The escrow balance appears only when the third-party payment module is on and the case
      // yields a balance; a null result hides the line.
      if (!Configuration.Instance.ModuleThirdPartyPaymentAdministration)
        return;
      decimal? nullable = c.CalculateTotalEscrowAmount();
      if (!nullable.HasValue)
        return;
      LinkLabel linkLabel5 = new LinkLabel();
      linkLabel5.Text = "Saldo derdengeld: " + NorlaniaToStringConverter.MoneyToPrintableString(nullable.Value);
      linkLabel5.Tag = (object) c.Id;
      linkLabel5.Click += new EventHandler(this.OnShowEscrowAmountClick);
      this._summaryGroup.AddControl((Control) linkLabel5);
    }

    private void SummaryRecofa(Case c)
    {
      // Insolvency details, reports and retainer requests apply only to judicial cases.
      if (c.CaseType != CaseType.Judicial)
        return;
      this._summaryGroup.AddUnderlineLabel(Environment.NewLine + "Insolventie");
      this._summaryGroup.AddLabel("Uitspraak: " + c.DateOfVerdict.ToShortDateString());
      this._summaryGroup.AddLabel("Faill.nr.: " + c.InsolvencyNumber);
      this._summaryGroup.AddLabel("Rechtbank: " + c.Court);
      this._summaryGroup.AddLabel("Rechter-com.: " + c.RechterCommissaris);
      RecofaReportList recofaReportList = new RecofaReportList();
      recofaReportList.ReadByCaseId(c.Id);
      if (((EntityList<RecofaReport>) recofaReportList).Count > 0)
      {
        this._summaryGroup.AddUnderlineLabel("Verslagen");
        foreach (RecofaReport recofaReport in (EntityList<RecofaReport>) recofaReportList)
        {
          LinkLabel linkLabel = new LinkLabel();
          linkLabel.Text = recofaReport.Number + ") " + recofaReport.BeginDate.ToShortDateString() + " t/m " + (object) recofaReport.EndDate.ToShortDateString();
          linkLabel.Tag = (object) recofaReport.Id;
          linkLabel.Click += new EventHandler(this.OnShowReportClick);
          this._summaryGroup.AddControl((Control) linkLabel);
        }
      }
      RecofaRetainerRequestList byCaseId = new RecofaRetainerRequestList();
      byCaseId.ReadByCaseId(c.Id);
      // With no retainer requests the method ends without a heading.
      if (((EntityList<RecofaRetainerRequest>) byCaseId).Count <= 0)
        return;
      this._summaryGroup.AddUnderlineLabel("Voorschotverzoeken");
      foreach (RecofaRetainerRequest retainerRequest in (EntityList<RecofaRetainerRequest>) byCaseId)
      {
        LinkLabel linkLabel = new LinkLabel();
        linkLabel.Text = NorlaniaToStringConverter.DateToString(retainerRequest.Date) + " " + GlobalMethods.MoneyToPrintableStringWithCurrencySymbol(retainerRequest.TotalSalary);
        linkLabel.Tag = (object) retainerRequest.Id;
        linkLabel.Click += new EventHandler(this.OnShowRetainerRequestClick);
        this._summaryGroup.AddControl((Control) linkLabel);
      }
    }

    private void SummaryMemo(Case c)
    {
      // The case memo block and the activity memo lines both depend on HasMemos; without it,
      // activity memos are not shown either.
      if (c == null || !c.HasMemos)
        return;
      this._summaryGroup.AddUnderlineLabel(Environment.NewLine + "Memo");
      LinkLabel linkLabel = new LinkLabel();
      linkLabel.Text = c.Memo;
      linkLabel.Tag = (object) c.Id;
      linkLabel.Click += new EventHandler(this.OnShowMemoClick);
      this._summaryGroup.AddControl((Control) linkLabel);
      this._summaryGroup.AddEmptyLine();
      // Only activities whose memo has visible text are counted and listed.
      IEnumerable<Activity> source = c.Activities.Where<Activity>((Func<Activity, bool>) (a => !string.IsNullOrWhiteSpace(a.Memo)));
      int num1 = source.Count<Activity>();
      if (num1 <= 0)
        return;
      LinkLabel linkLabel1 = new LinkLabel();
      linkLabel1.Text = string.Format("{0} tijdregelmemo's", (object) num1);
      // The tag holds the whole case, not its id, because the report needs the case object.
      linkLabel1.Tag = (object) c;
      linkLabel1.Click += new EventHandler(this.OnShowActivityMemosClick);
      this._summaryGroup.AddControl((Control) linkLabel1);
      this._summaryGroup.AddEmptyLine();
      // At most the five newest activity memos are listed in full; the count link above opens the
      // full report.
      foreach (Activity activity in source.OrderByDescending<Activity, DateTime>((Func<Activity, DateTime>) (a => a.Date)).Take<Activity>(5))
      {
        LinkLabel linkLabel2 = new LinkLabel();
        linkLabel2.Text = activity.Date.ToShortDutchDate() + " " + activity.Description;
        linkLabel2.Tag = (object) activity.Id;
        linkLabel2.Click += new EventHandler(this.OnShowActivityMemoClick);
        this._summaryGroup.AddControl((Control) linkLabel2);
        this._summaryGroup.AddLabel(activity.Memo);
        this._summaryGroup.AddEmptyLine();
      }
    }

    private void SummaryExtraFields(Case c)
    {
      // The heading is skipped only when no extra fields are defined at all; a case with no
      // matching fields still gets the heading.
      if (!CaseLogic.ExtraFieldsExist)
        return;
      IDictionary<ExtraField, string> extraFieldValues = c.ExtraFieldValues;
      this._summaryGroup.AddUnderlineLabel(Environment.NewLine + "Extra velden");
      foreach (KeyValuePair<ExtraField, string> keyValuePair in ((IEnumerable<KeyValuePair<ExtraField, string>>) extraFieldValues).Where<KeyValuePair<ExtraField, string>>((Func<KeyValuePair<ExtraField, string>, bool>) (field =>
      {
        // A field with a category list shows only when that list contains this case's category id
        // as text; a field without categories applies to every category.
        if (!string.IsNullOrWhiteSpace(field.Key.Categories))
          return field.Key.Categories.Contains(c.CategoryId.ToString());
        return true;
      })).OrderBy<KeyValuePair<ExtraField, string>, string>((Func<KeyValuePair<ExtraField, string>, string>) (extraField => extraField.Key.Name)))
      {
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
      hourAlarmList.ReadList((IDataFilter) hourAlarmFilter);
      if (((EntityList<HourAlarm>) hourAlarmList).Count == 0)
        return;
      this._summaryGroup.AddUnderlineLabel(Environment.NewLine + "Urenmelders");
      foreach (HourAlarm hourAlarm in (EntityList<HourAlarm>) hourAlarmList)
      {
        string str1 = string.Empty;
        string str2 = string.Empty;
        string str3 = string.Empty;
        // Hour alarms take precedence; the fee limit is used only when no hours are set, and an
        // alarm with neither shows empty lines.
        if (hourAlarm.Hours > 0.0M)
        {
          str1 = hourAlarm.Hours.ToString("0.0") + " uur";
          // Time is counted from the alarm's start date in minutes, hence the division by 60
          // below. For example, 10 hours set and 450 minutes logged gives "nog 2.5 uur".
          int num = c.CalculateTotalTime(new DateTime?(hourAlarm.StartDate));
          // A negative remainder means the limit has been exceeded, shown as "gepasseerd" instead
          // of a number.
          str3 = (double) hourAlarm.Hours - (double) num / 60.0 >= 0.0 ? "nog " + ((double) hourAlarm.Hours - (double) num / 60.0).ToString("0.0") + " uur" : "gepasseerd";
        }
        else if (hourAlarm.Salary > 0.0M)
        {
          // Net fees are counted from the alarm's start date up to today.
          decimal a = InvoiceLogic.CalculateNetSalaryForCase(hourAlarm.StartDate, DateTime.Today, c.Id);
          str1 = hourAlarm.Salary.ToString("0.00") + " euro";
          str3 = hourAlarm.Salary - a >= 0.0M ? "nog " + (hourAlarm.Salary - a).ToString("0.00") + " euro" : "gepasseerd";
        }
        // The start date is shown only when it is a valid date.
        if (hourAlarm.StartDate.ValidDate())
          str2 = str2 + "vanaf " + hourAlarm.StartDate.ToShortDutchDate();
        this._summaryGroup.AddLabel(str1 + " " + str2);
        if (!string.IsNullOrEmpty(hourAlarm.Message))
          this._summaryGroup.AddLabel(hourAlarm.Message.Trim());
        this._summaryGroup.AddLabel(str3);
      }
    }

    private void SummaryAgendaItems(Case c)
    {
      if (c == null)
        return;
      // Open to-dos are listed by date, then by start time within the same day.
      IEnumerable<Deadline> source = c.OpenAgendaItems.OrderBy<Deadline, DateTime>((Func<Deadline, DateTime>) (item => item.Date)).ThenBy<Deadline, DateTime>((Func<Deadline, DateTime>) (item => item.StartTime));
      if (!source.Any<Deadline>())
        return;
      this._summaryGroup.AddLabel(Environment.NewLine);
      this._summaryGroup.AddUnderlineLabel("Te doen");
      foreach (Deadline deadline in source)
      {
        LinkLabel linkLabel = new LinkLabel();
        linkLabel.Text = deadline.DateTimeAndDescription;
        linkLabel.Tag = (object) deadline.Id;
        linkLabel.Click += new EventHandler(this.OnShowDeadlineClick);
        this._summaryGroup.AddControl((Control) linkLabel);
      }
    }

    private void OnShowEscrowAmountClick(object sender, EventArgs e)
    {
      // The tag holds the case id; the flags passed here open the case editor in a different mode
      // from the memo link.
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
      if (!(sender is LinkLabel linkLabel) || !(linkLabel.Tag is Case tag))
        return;
      new ViewDocumentWindow((BaseReport) new ActivityMemosReport()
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
      MainForm.Instance.SelectActivitiesTab((CaseGuidAndIsBilled) linkLabel.Tag);
    }

    private void OnShowDisbursementsClick(object sender, EventArgs e)
    {
      if (!(sender is LinkLabel linkLabel))
        return;
      MainForm.Instance.SelectDisbursementsTab((CaseGuidAndIsBilled) linkLabel.Tag);
    }

    /// <summary>
    /// These handlers cast without a type check, so they may only be attached to LinkLabels whose
    /// tag is a Guid.
    /// </summary>
    private void OnShowReportClick(object sender, EventArgs e)
    {
      RecofaReportCommands.ShowReport((Guid) ((LinkLabel) sender).Tag);
    }

    private void OnShowRetainerRequestClick(object sender, EventArgs e)
    {
      RecofaReportCommands.ShowRetainerRequest((Guid) ((LinkLabel) sender).Tag);
    }

    private void OnShowDeadlineClick(object sender, EventArgs e)
    {
      if (!(sender is Label))
        return;
      DeadlineCommands.EditDeadline((Guid) ((Label) sender).Tag);
    }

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
