/*
 * Defines a sample client whose overridden properties return fixed Dutch name, company, address,
 * VAT and billing values. The client has no link to orders or invoices. Every overridden setter
 * routes to an empty method, so assigning to those properties leaves the returned values
 * unchanged.
 */
using System.Windows.Forms;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;
using Autofac;
using Norlania.Library;
using Norlania.Library.DataTypes;

namespace ZenvaVex.Forms.SettingsGui.LayoutSettings
{
  /// <summary>
  /// Reads of the overridden properties never use the base client's stored values, so the sample
  /// shows the same data whatever was assigned to it.
  /// </summary>
  class ExampleClient : Client
  {
    // Dummy object bevat nu geen relaties met orders/facturen en dergelijke.
    public ExampleClient() : base() { }
    #region Property overrides
    public override Language Language
    {
      get { return Language.NL; }
      set { DoNothing(); }
    }

    public override Gender Gender
    {
      get { return Gender.Male; }
      set { DoNothing(); }
    }
    
    public override string FirstName
    {
      get { return "Donald"; }
      set { DoNothing(); }
    }

    public override string CompanyPrefix
    {
      get { return string.Empty; }
      set { DoNothing(); }
    }

    public override string CompanyName
    {
      get { return "Donald Hondenuitlaatservice"; }
      set { DoNothing(); }
    }
    public override string Surname
    {
      get { return "Duck"; }
      set { DoNothing(); }
    }

    public override string Number
    {
      get { return "1602"; }
      set { DoNothing(); }
    }
    /// <summary>
    /// The address and VAT properties override only the getter. Whatever a base setter does with an
    /// assignment, reading still returns these constants.
    /// </summary>
    public override string StreetName
    {
      get { return "Dorpsstraat"; }
    }
    public override string StreetNumber
    {
      get { return "1"; }
    }
    public override string City
    {
      get { return "DUCKSTAD"; }
    }
    public override string PostalCode
    {
      get { return "1000 AA"; }
    }
    public override string VatNumber
    {
      get
      {
        return "NL123456789B01";
      }
    }
    public override bool SendPdfInvoice{
      get
      {
        return true;
      }
      set
      {
        DoNothing();
      }
    }
    public override string BillingEmailAddress
    {
      get
      {

        return "donald@duckstad.example";
      }
      set
      {
        DoNothing();
      }
    }
    public override string BillingCCEmailAddress
    {
      get
      {
        return string.Empty;
      }
      set
      {
        DoNothing();
      }
    }
    public override string BillingBCCEmailAddress
    {
      get
      {
        return string.Empty;
      }
      set
      {
        DoNothing();
      }
    }
    /// <summary>
    /// Empty body. The setters call it so that each override accepts the assignment and discards
    /// the value.
    /// </summary>
    private void DoNothing()
    {
    }
    #endregion
  }
}
