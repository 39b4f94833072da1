/*
 * Small value structs that bundle an id with a filter value so the pair travels as one object,
 * such as a link label Tag handed to a tab-selecting method.
 */
using System;
using Norlania.Library.DataTypes;
using UriosCommon.DatabaseLayer.Enumerations;

namespace ZenvaVex.Tabs
{
  public struct CaseGuidAndIsBilled
  {
    public Guid CaseGuid;
    /// <summary>
    /// Undefined or No as passed from the summary links, telling the receiving tab which billing
    /// state to filter on.
    /// </summary>
    public NoPartialYes IsBilled;

    public CaseGuidAndIsBilled(Guid caseGuid, NoPartialYes isBilled)
    {
      this.CaseGuid = caseGuid;
      this.IsBilled = isBilled;
    }
  }

  public struct ClientGuidAndCasePhase
  {
    public Guid ClientGuid;
    public CasePhase CasePhase;

    public ClientGuidAndCasePhase(Guid clientGuid, CasePhase casePhase)
    {
      this.ClientGuid = clientGuid;
      this.CasePhase = casePhase;
    }
  }

  public struct LawyerAndDate
  {
    public Guid LawyerId;
    public DateTime FromDate;
    public DateTime ToDate;

    public LawyerAndDate(Guid lawyerId, DateTime date)
    {
      this.LawyerId = lawyerId;
      this.FromDate = date;
      // With this constructor ToDate stays at the default DateTime, DateTime.MinValue.
      this.ToDate = new DateTime();
    }

    public LawyerAndDate(Guid lawyerId, DateTime fromDate, DateTime toDate)
    {
      this.LawyerId = lawyerId;
      this.FromDate = fromDate;
      this.ToDate = toDate;
    }
  }
}
