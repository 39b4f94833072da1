/*
 * Provides two sample invoice lines: an hourly activity and a disbursement. Both are built from
 * constructor values plus fixed data, dated today and carrying empty ids. The activity computes
 * its amount from its hour rate and minutes. Both take their VAT rate from Vat.GetDefaultRate for
 * the current date, so the rate shown follows the default that applies on the day the code runs.
 */
using System;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;
using Autofac;
using Norlania.Library;
using Norlania.Library.DataTypes;


namespace ZenvaVex.Forms.SettingsGui.LayoutSettings
{
  #region Example objects
  class ExampleInvoicedActivity : InvoicedActivity
  {
    int _dayOrder;
    int _duration;
    decimal _factor;
    string _description;
    decimal _hourRate;
    string _employeeName;

    /// <summary>
    /// Factor and RateFactor both return the factor passed here. ClientFactor and
    /// OfficeCostsPercentage are fixed at one.
    /// </summary>
    public ExampleInvoicedActivity(int dayOrder, int duration, decimal factor, string description, decimal hourRate, string employeeName)
    {
      _dayOrder = dayOrder;
      _duration = duration;
      _factor = factor;
      _description = description;
      _hourRate = hourRate;
      _employeeName = employeeName;
    }

    public override Guid ActivityId
    {
      get { return Guid.Empty; }
    }

    public override Case Case
    {
      // Each read builds a new Case object, so two reads match in content but are separate
      // instances.
      get { return new Case() { Name = "Duck / Geluk", Number = "0001" }; }
    }

    public override Guid CaseId
    {
      get { return Guid.Empty; }
    }

    public override decimal HourFee
    {
      get { return _hourRate; }
    }

    public override int Duration
    {
      get { return _duration; }
    }

    public override decimal ClientFactor
    {
      get { return decimal.One; }
    }

    public override decimal Amount
    {
      // Duration is in minutes, and the decimal cast keeps the fraction. E.g. rate 120 for 90
      // minutes gives 120 * 1.5 = 180; integer division would give 90 / 60 = 1 and so 120.
      get { return this.HourFee * ((decimal)this.Duration / 60); }
    }

    public override decimal VatPercentage
    {
      get { return Vat.GetDefaultRate(this.Date); }
    }

    public override DateTime Date
    {
      get { return DateTime.Today; }
    }

    public override int DayOrder
    {
      get { return _dayOrder; }
    }

    public override Employee Employee
    {
      // A new Employee is created on each read, with an empty short name and the full name from
      // the constructor.
      get { return new Employee() { ShortName = string.Empty, FullName = _employeeName }; }
    }

    public override Guid EmployeeId
    {
      get { return Guid.Empty; }
    }

    public override decimal Factor
    {
      get { return  _factor; }
    }

    public override decimal OfficeCostsPercentage
    {
      get { return decimal.One; }
    }

    public override decimal RateFactor
    {
      get { return _factor; }
    }

    public override string Description
    {
      get { return _description; }
    }

    public override decimal TravelingCostPerKm
    {
      get { return decimal.Zero; }
    }

  }

  class ExampleInvoicedDisbursement : InvoicedDisbursement
  {
    decimal _amount;
    bool _vat;
    string _description;

    public ExampleInvoicedDisbursement(string description, decimal amount, bool vat)
    {
      _description = description;
      _amount = amount;
      _vat = vat;
    }
    public override DateTime Date
    {
      get { return DateTime.Today; }
    }

    public override decimal Amount
    {
      get { return _amount; }
    }

    /// <summary>
    /// Amount and AmountInvoiced both return the constructor amount, so the sample disbursement
    /// counts as invoiced in full.
    /// </summary>
    public override decimal AmountInvoiced
    {
      get { return _amount; }
    }

    public override Case Case
    {
      get { return new Case() { Name = "Duck / Geluk", Number = "0001" }; }
    }

    public override Guid CaseId
    {
      get { return Guid.Empty; }
    }

    public override Guid DisbursementId
    {
      get { return Guid.Empty; }
    }

    public override Guid DebetInvoiceId
    {
      get { return Guid.Empty; }
    }

    public override string Description
    {
      get { return _description; }
    }

    public override decimal VatPercentage
    {
      // The vat flag picks today's default rate or zero. E.g. a disbursement created with vat
      // false shows no VAT at all.
      get { return _vat ? Vat.GetDefaultRate(this.Date) : decimal.Zero; }
    }

  }
  #endregion
}
